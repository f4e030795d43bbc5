/*
 * Controls one ally slot in battle. Tapping the unit switches it between attack (raised) and guard
 * (lowered). With a full skill bar a tap selects or cancels a skill. During a charge a tap assigns
 * or returns an order number, and while an item is selected the tap uses the item on this unit.
 * SetState moves the widget, swaps the state indicators, starts or clears the ally's charge
 * particle and animation through BattleManager.AllyUnits, and advances either tutorial at certain
 * steps. Skill order numbers are shared with every DragableUnit through
 * BattleManager.currentSkillOrder, so returning one renumbers the others.
 */
using UnityEngine;

public class DragableUnit : MonoBehaviour
{
    public SpriteHelper BattleUnit;
    public GameObject AttackActive;
    public GameObject GuardActive;
    public GameObject GuardInActive0;
	public GameObject GuardInActive1;
    public GameObject GuardActive1;
    public GameObject ChargeActive;
    public GameObject KO;
    public GameObject SkillActive;
    public GameObject UnitSprite;
    public GameObject HPBar;
    public UIProgressBar HPProgressBar;
    public GameObject SkillBar;
    public UIProgressBar SkillProgressBar;
    public GameObject UnitBorder;
    public GameObject ChargeBorder;
    public GameObject UnitKOBorder;
    public GameObject Element;
    public GameObject SkillOrder;
    public UILabel SkillOrderLabel;
    public UIDragObject dragObject;
    public GameObject Block;

    /// <summary>
    /// Assigned at the end of SetState, so inside SetState it still holds the previous state.
    /// </summary>
    [HideInInspector]
    public GlobalEnum.BattleState battleState;
    [HideInInspector]
    public GlobalEnum.BattleControllState battleControllState;
    [HideInInspector]
    public int Position;
    [HideInInspector]
    public bool CanClick = true;
    /// <summary>
    /// Set by SetChargeReadyToUseSkill and cleared by UnsetChargeReadyToUseSkill. In CHARGE state
    /// it lets a tap take or return a skill order number.
    /// </summary>
    bool isChargeReadyToUseSkill = false;

    void Start()
    {
        string GameObjectName = transform.parent.parent.name;
        // Only the last character of the grandparent's name is parsed. A name ending in '3' gives
        // Position 2, and a name ending in a non-digit makes int.Parse throw.
        Position = int.Parse(GameObjectName.Substring((GameObjectName.Length - 1))) - 1;
        battleControllState = GlobalEnum.BattleControllState.NORMAL;

        // GuardInActive1 is shown only in arena and friend modes, the same modes in which SetState
        // checks GuardQuota before allowing a guard.
        switch (GameManager.instance.BattleMode)
        {
            case "arena":
            case "friend":
                Utils.Show(GuardInActive1);
                break;
        }
    }

    public void OnPress(bool isPress)
    {
        if (!CanClick) return;
        // Outside the scripted tutorial, taps count only while the attack button is showing.
        if (!TutorialController.instance && !BattleManager.instance.AttackButton.isShowing)
        {
            return;
        }

        // Acts on release only, so a drag is judged by where the unit ends up.
        if (isPress)
        {
            return;
        }

        // A selected item targets this unit instead of changing state. Paralysis blocks input only
        // when no item is selected.
        if(ItemContainer.instance)
        {
            if(ItemContainer.instance.CurrentIndex != -1)
            {
                ItemContainer.instance.Use(Position);
                return;
            }
        }
        if(battleControllState == GlobalEnum.BattleControllState.PARALYZE)
        {
            return;
        }


        // In a charge a tap takes the next shared number when the label reads '?', or gives its
        // number back. Example: units labelled 1, 2 and 3 with currentSkillOrder 4; returning 2
        // leaves 1, ?, 2 and currentSkillOrder 3. The unit's own label becomes '?' before the
        // loop, so the loop skips it.
        if (battleState == GlobalEnum.BattleState.CHARGE)
        {
            if (isChargeReadyToUseSkill)
            {
                if (SkillOrderLabel.text == "?")
                {
                    SkillOrderLabel.text = BattleManager.instance.currentSkillOrder.ToString();
                    BattleManager.instance.currentSkillOrder++;
                }
                else
                {
                    BattleManager.instance.currentSkillOrder--;
                    int deleteOrderIndex = int.Parse(SkillOrderLabel.text);
                    SkillOrderLabel.text = "?";
                    for(int i = 0; i < BattleManager.instance.DragableUnits.Count; i++)
                    {
                        if(BattleManager.instance.DragableUnits[i].SkillOrder.activeInHierarchy && (BattleManager.instance.DragableUnits[i].SkillOrderLabel.text != "?"))
                        {
                            UILabel label = BattleManager.instance.DragableUnits[i].SkillOrderLabel;
                            int currentNumber = int.Parse(label.text);
                            if(currentNumber > deleteOrderIndex)
                                label.text = (currentNumber - 1).ToString();
                        }
                    }
                }
            }
        }
        else
        {
            bool isSetToSkill = false;

            // A full bar is needed for any skill toggle; with a lower value the tap falls through
            // to attack or guard.
            if (SkillProgressBar.value >= 1f)
            {
                // In the tutorial the skill is chosen without checking the skill list or guard
                // position.
                if (TutorialController.instance)
                {
                    isSetToSkill = true;
                    SetToSkill();
                }
                else if (battleState == GlobalEnum.BattleState.SKILL)
                {
                    // Tapping a unit already in SKILL cancels it: its number is returned and
                    // higher numbers shift down. isSetToSkill stays false, so the unit then
                    // becomes attack or guard by its height.
                    BattleManager.instance.currentSkillOrder--;

                    BattleUnit.setAction("idle");

                    int deleteOrderIndex = int.Parse(SkillOrderLabel.text);
                    for (int i = 0; i < BattleManager.instance.DragableUnits.Count; i++)
                    {
                        if (BattleManager.instance.DragableUnits[i].SkillOrder.activeInHierarchy && (BattleManager.instance.DragableUnits[i].SkillOrderLabel.text != "?"))
                        {
                            UILabel label = BattleManager.instance.DragableUnits[i].SkillOrderLabel;
                            int currentNumber = int.Parse(label.text);
                            if (currentNumber > deleteOrderIndex)
                                label.text = (currentNumber - 1).ToString();
                        }
                    }
                }
                else if (battleControllState == GlobalEnum.BattleControllState.NORMAL)
                {
                    // In NORMAL control the army entry needs a non-empty active_skill array. A
                    // unit in GUARD qualifies only if it was dragged above y 0.
                    if(BattleManager.instance.playerData["army"][Position]["active_skill"].AsArray != null && BattleManager.instance.playerData["army"][Position]["active_skill"].AsArray.Count > 0)
                    {
                        if (battleState != GlobalEnum.BattleState.GUARD || transform.localPosition.y > 0)
                        {
                            isSetToSkill = true;
                            SetToSkill();
                        }
                    }
                }
            }

            if (!isSetToSkill)
            {	
                // Released below y 0 means guard; anywhere else means attack.
                if (transform.localPosition.y < 0)
                {
                    SetState(GlobalEnum.BattleState.GUARD);
                }
                else
                {
                    SetState(GlobalEnum.BattleState.ATTACK);
                }
            }           
        }
    }

    /// <summary>
    /// Outside the tutorial this also starts the charge animation and takes the next shared order
    /// number. In the tutorial no number is assigned.
    /// </summary>
    public void SetToSkill()
    {
        SetState(GlobalEnum.BattleState.SKILL);

        if (!TutorialController.instance)
        {
            BattleUnit.setAction("charge");
            SkillOrderLabel.text = BattleManager.instance.currentSkillOrder.ToString();
            BattleManager.instance.currentSkillOrder++;
        }

    }

    /// <summary>
    /// Shows the order badge with '?', the text OnPress treats as unassigned.
    /// </summary>
    public void SetChargeReadyToUseSkill()
    {
        isChargeReadyToUseSkill = true;
        Utils.Show(SkillOrder);
        SkillOrderLabel.text = "?";
    }

    /// <summary>
    /// Restores clicking and dragging. The ATTACK/default branch of SetState calls this.
    /// </summary>
    public void UnsetChargeReadyToUseSkill()
    {
        CanClick = true;
        isChargeReadyToUseSkill = false;
        dragObject.enabled = true;
    }

    public void ResetState()
    {
        ResetState(false);
    }

    /// <summary>
    /// Re-applies GUARD, or ATTACK for every other state, including SKILL, CHARGE and KO.
    /// </summary>
    public void ResetState(bool isForce)
    {
        if (battleState == GlobalEnum.BattleState.GUARD)
        {
            SetState(GlobalEnum.BattleState.GUARD, isForce);
        }
        else
        {
            SetState(GlobalEnum.BattleState.ATTACK, isForce);
        }
    }

    public void SetState(GlobalEnum.BattleState State)
    {
        SetState(State, false);
    }

    public void SetState(GlobalEnum.BattleState State, bool isForce)
    {
        // Offset for the raised and lowered positions: widget height divided by 11.5, floored.
        // Example: height 230 gives 20, so guard sits at y -20 and every other state at y 20.
        int YMove = Mathf.FloorToInt(gameObject.GetComponent<UIWidget>().height / 11.5f);
        switch (State)
        {
            case GlobalEnum.BattleState.CHARGE:
                // Dragging stays off until UnsetChargeReadyToUseSkill turns it back on.
                dragObject.enabled = false;
                transform.setPosition(y: (float)(YMove));
                Utils.Hide(AttackActive, GuardActive, GuardActive1, SkillActive, KO, UnitKOBorder, SkillOrder, UnitBorder);
                Utils.Show(ChargeActive, ChargeBorder);

                BattleManager.instance.AllyUnits[Position].spriteHelper.setAction("charge");
                // Each ally keeps at most one charge particle. One is loaded by element name only
                // when none is stored, and the callback stores it so ClearChargeParticle can
                // destroy it. The SKILL branch maps an empty element to 'none'; this branch uses
                // the element string as it is.
                if (BattleManager.instance.AllyUnits[Position].ChargeParticleObject == null)
                {
                    GameObject chargeParticleObject = Resources.Load<GameObject>("Battle/Particles/2D_charge_" + (string)BattleManager.instance.playerData["army"][Position]["element"]);
                    BattleManager.instance.AllyUnits[Position].ParticleSet(chargeParticleObject, new Vector2(0 , 20 - BattleManager.instance.AllyUnits[Position].Height), delegate(GameObject chargeParicleObj) {
                        UpdateChargeParticle(chargeParicleObj);
                    });
                }
                break;

            case GlobalEnum.BattleState.KO:
                transform.setPosition(y: (float)YMove);
                Utils.Hide(AttackActive, GuardActive, GuardActive1, SkillActive, SkillOrder, UnitBorder, ChargeActive, ChargeBorder);
                Utils.Show(KO, UnitKOBorder);
                if (!TutorialController.instance)
                {
                    ClearChargeParticle();
                }
                // KO empties both bars and activates Block.
                HPProgressBar.value = 0;
                SkillProgressBar.value = 0;
                Block.SetActive(true);
                break;

            case GlobalEnum.BattleState.GUARD:
                switch (GameManager.instance.BattleMode)
                {
                    case "arena":
                    case "friend":
                        // In arena and friend modes a guard needs GuardQuota above 0 for this
                        // slot. With none left the unit switches to ATTACK and returns, so
                        // battleState comes from that nested call.
                        if (BattleManager.instance.GuardQuota[Position] > 0)
                        {
                            Utils.Show(GuardActive1);
                        }
                        else
                        {
                            SetState(GlobalEnum.BattleState.ATTACK);
                            return;
                        }
                        break;
                }

                // Guarding at step 6 advances either tutorial to step 7; the Battle1Controller
                // path also needs its object active.
                if (BattleManager.instance && BattleManager.instance.BattleTutorial.CurrentStep == 6)
                {
                    BattleManager.instance.BattleTutorial.Show(7);
                }

                if (TutorialController.instance && TutorialController.instance.Battle1Controller.gameObject.activeSelf && TutorialController.instance.Battle1Controller.CurrentStep == 6)
                {
                    TutorialController.instance.Battle1Controller.Show(7);
                }

                transform.setPosition(y: (float)-YMove);
                Utils.Hide(ChargeActive, AttackActive, SkillActive, KO, SkillOrder, UnitKOBorder, ChargeBorder);
                Utils.Show(GuardActive, UnitBorder);
                // Tutorial mode leaves any charge particle in place.
                if (!TutorialController.instance)
                {
                    ClearChargeParticle();
                }
                break;

            case GlobalEnum.BattleState.SKILL:
                if (BattleManager.instance && BattleManager.instance.BattleTutorial.CurrentStep == 10)
                {
                    BattleManager.instance.BattleTutorial.Show(11);
                }

                if (TutorialController.instance && TutorialController.instance.Battle1Controller.gameObject.activeSelf && TutorialController.instance.Battle1Controller.CurrentStep == 10)
                {
                    TutorialController.instance.Battle1Controller.Show(11);
                }

                transform.setPosition(y: (float)YMove);
                Utils.Hide(ChargeActive, AttackActive, GuardActive, GuardActive1, KO, UnitKOBorder);
                Utils.Show(SkillActive, SkillOrder, UnitBorder, ChargeBorder);

                if (TutorialController.instance)
                {
                    if (TutorialController.instance.Battle1Controller.gameObject.activeSelf)
                    {
                        TutorialController.instance.Battle1Controller.ChargeNovice();
                    }
                }
                else
                {
                    BattleManager.instance.AllyUnits[Position].spriteHelper.setAction("charge");
                    if (BattleManager.instance.AllyUnits[Position].ChargeParticleObject == null)
                    {
                        GameObject chargeParticleObject = Resources.Load<GameObject>("Battle/Particles/2D_charge_" + ((string.IsNullOrEmpty(BattleManager.instance.playerData["army"][Position]["element"])) ? "none" : BattleManager.instance.playerData["army"][Position]["element"].AsString));
                        BattleManager.instance.AllyUnits[Position].ParticleSet(chargeParticleObject, new Vector2(0, 20 - BattleManager.instance.AllyUnits[Position].Height), delegate(GameObject chargeParicleObj){
                            UpdateChargeParticle(chargeParicleObj);
                        });
                    }
                }

                // Block stays active only when a unit moves from KO to SKILL without isForce; any
                // other previous state, or a forced call, clears it.
                Block.SetActive(battleState == GlobalEnum.BattleState.KO && !isForce);
                break;

            // Covers ATTACK and any unlisted state. Step 8 advances to step 9, and clearing the
            // ready flag restores clicking and dragging.
            default:
                if (BattleManager.instance && BattleManager.instance.BattleTutorial.CurrentStep == 8)
                {
                    BattleManager.instance.BattleTutorial.Show(9);
                }

                if (TutorialController.instance && TutorialController.instance.Battle1Controller.gameObject.activeSelf && TutorialController.instance.Battle1Controller.CurrentStep == 8)
                {
                    TutorialController.instance.Battle1Controller.Show(9);
                }

                transform.setPosition(y: (float)YMove);
                Utils.Hide(ChargeActive, GuardActive, GuardActive1, SkillActive, KO, SkillOrder, UnitKOBorder, ChargeBorder);
                Utils.Show(AttackActive, UnitBorder);
                if (!TutorialController.instance)
                {
                    ClearChargeParticle();
                }
                UnsetChargeReadyToUseSkill();
                break;
        }
        // Assigned last, so every branch above compares against the previous state.
        battleState = State;
    }

    public void SetSprite(Sprite _sprite)
    {
        UnitSprite.GetComponent<UI2DSprite>().sprite2D = _sprite;
    }

    /// <summary>
    /// Resets the ally to idle only when a particle exists, then destroys it and clears the
    /// reference so the next charge or skill loads a new one.
    /// </summary>
    public void ClearChargeParticle()
    {
        if (BattleManager.instance.AllyUnits[Position].ChargeParticleObject != null)
        {
            BattleManager.instance.AllyUnits[Position].spriteHelper.setAction("idle");

            Destroy(BattleManager.instance.AllyUnits[Position].ChargeParticleObject);
            BattleManager.instance.AllyUnits[Position].ChargeParticleObject = null;
        }
    }

    /// <summary>
    /// Callback from ParticleSet that records the spawned particle on the ally.
    /// </summary>
    public void UpdateChargeParticle(GameObject chargeParicleObj)
    {
        BattleManager.instance.AllyUnits[Position].ChargeParticleObject = chargeParicleObj;
    }
}
