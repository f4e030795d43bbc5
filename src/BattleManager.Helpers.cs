/*
 * Replays battle-log entries, drives screen shakes and menu visibility, and releases battle
 * resources. statusRemove and statusDamage each apply one entry to the AllyUnits or EnemyUnits
 * slot named by position, then call logRun with the incremented currentLogIndex, so each entry
 * hands control to the next. HideChildsByName and ShowChildsByName share HiddenNames and work as a
 * pair, hide first. Shake keeps at most one shake coroutine, hosted on GameManager.instance and
 * held in ShakeCoroutine, which each shake clears when it ends. OnDestroy calls Clean, which drops
 * references and destroys ScreenContainer children before unloading unused assets.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public partial class BattleManager : MonoBehaviour
{
    /// <summary>
    /// PLAYERINPUT and atk are aliases of READY, so all three equal 0 and compare equal, while WAIT
    /// is 1; a switch can't list two of the aliases as separate cases.
    /// </summary>
    public enum TurnState
    {
        READY = 0, WAIT, PLAYERINPUT = READY, atk = READY
    };

    /// <summary>
    /// Constructors that omit values default the border to black and the font size to 35.
    /// </summary>
    public struct LabelTheme
    {
        public Color TopColor;
        public Color BottomColor;
        public Color BorderColor;
        public int FontSize;

        public LabelTheme(Color topColor, Color bottomColor)
        {
            this.TopColor = topColor;
            this.BottomColor = bottomColor;
            this.BorderColor = Color.black;
            this.FontSize = 35;
        }

        public LabelTheme(Color topColor, Color bottomColor, Color borderColor)
        {
            this.TopColor = topColor;
            this.BottomColor = bottomColor;
            this.BorderColor = borderColor;
            this.FontSize = 35;
        }

        public LabelTheme(Color topColor, Color bottomColor, int fontSize)
        {
            this.TopColor = topColor;
            this.BottomColor = bottomColor;
            this.BorderColor = Color.black;
            this.FontSize = fontSize;
        }

        public LabelTheme(Color topColor, Color bottomColor, Color borderColor, int fontSize)
        {
            this.TopColor = topColor;
            this.BottomColor = bottomColor;
            this.BorderColor = borderColor;
            this.FontSize = fontSize;
        }
    }

    public class MyObject
    {
        public int ID;
        public int Count;
        public MyObject(int id, int count)
        {
            ID = id; Count = count;
        }
    }

    /// <summary>
    /// Count totals keyed by ID; each ID appears at most once as long as entries are added only
    /// through Add.
    /// </summary>
    public class MyList
    {
        public List<MyObject> List = new List<MyObject>();

        public MyList()
        {

        }

        /// <summary>
        /// A linear search merges into an existing ID, so Add(7,2) then Add(7,3) leaves one entry
        /// with Count 5, not two entries.
        /// </summary>
        public void Add(int id, int count)
        {
            bool add = false;
            foreach (var o in List)
            {
                if (o.ID == id)
                {
                    o.Count += count;
                    add = true;
                    break;
                }
            }
            if (!add)
                List.Add(new MyObject(id, count));
        }

        /// <summary>
        /// Totals every Count; 0 for an empty list, and 6 after the example above plus Add(9,1).
        /// </summary>
        public int sum
        {
            get
            {
                int total = 0;
                foreach (var o in List)
                {
                    total += o.Count;
                }
                return total;
            }
        }

        /// <summary>
        /// Writes one object per entry with the same type tag, and id and count as strings.
        /// </summary>
        public JSONArray ToJSON(string type)
        {
            JSONArray json = new JSONArray();
            foreach (var o in List)
            {
                json.Add(new JSONClass() {
                    {"type", type},
                    {"id", o.ID.ToString()},
                    {"count", o.Count.ToString()}
                });
            }
            return json;
        }
    }

    /// <summary>
    /// Applies a status-removal entry: removes each listed status from the unit at its position,
    /// then fully resets any unit whose removals reached its starting status count. The count pass
    /// reads all six slots of the side, so each must be non-null.
    /// </summary>
    void statusRemove(JSONNode action)
    {
        if (action["player"].AsString == "p1")
        {
            // The snapshot is taken before any removal, so the comparison below uses the starting
            // count, not the shrinking one.
            Dictionary<int, int> count = new Dictionary<int, int>();
            for (int i = 0; i < 6; i++)
            {
                count.Add(i, AllyUnits[i].aStatus.Count);
            }

            Dictionary<int, int> statusToRemoveCount = new Dictionary<int, int>();

            foreach (JSONNode _action in action["aAction"].AsArray)
            {
                // statusToRemoveCount tallies removals per position; the ++ below throws
                // KeyNotFoundException unless the key is already present.
                Utils.AddIfNotExist<int, int>(statusToRemoveCount, _action["position"].AsInt);
                statusToRemoveCount[_action["position"].AsInt]++;

                AllyUnits[_action["position"].AsInt].StatusRemove((string)_action["status"]);
            }

            //reset other status to default (MUTE, GUARD, etc)
            foreach (int position in statusToRemoveCount.Keys)
            {
                // Example: position 3 started with 2 statuses and this entry removes 2, so 2 >= 2
                // and the parameterless StatusRemove also runs; removing only 1 skips it.
                if (statusToRemoveCount[position] >= count[position])
                {
                    AllyUnits[position].StatusRemove();
                }
            }
        }
        else if (action["player"].AsString == "p2")
        {
            Dictionary<int, int> count = new Dictionary<int, int>();
            for (int i = 0; i < 6; i++)
            {
                count.Add(i, EnemyUnits[i].aStatus.Count);
            }

            Dictionary<int, int> statusToRemoveCount = new Dictionary<int, int>();

            foreach (JSONNode _action in action["aAction"].AsArray)
            {
                Utils.AddIfNotExist<int, int>(statusToRemoveCount, _action["position"].AsInt);
                statusToRemoveCount[_action["position"].AsInt]++;

                EnemyUnits[_action["position"].AsInt].StatusRemove((string)_action["status"]);
            }

            //reset other status to default (MUTE, GUARD, etc)
            foreach (int position in statusToRemoveCount.Keys)
            {
                if (statusToRemoveCount[position] >= count[position])
                {
                    EnemyUnits[position].StatusRemove();
                }
            }
        }
        else
            Utils.SendErrorToServer("Cannot find player: " + action["player"].AsString + ",  action: " + action.ToString());
        // Runs after every branch, an unknown player included, so the log always advances by one
        // entry.
        logRun(++currentLogIndex);
    }

    /// <summary>
    /// Only poison entries act: allies lose HP through UpdateUnitBattlingResources with the hp key,
    /// enemies through UpdateEnemyHP, each given the damage negated. The unit also records the
    /// damage through PoisonDamageSet. Other statuses are skipped.
    /// </summary>
    IEnumerator statusDamage(JSONNode action)
    {
        if (action["player"].AsString == "p1")
        {
            foreach (JSONNode _action in action["aAction"].AsArray)
            {
                if (_action["status"].AsString == "poison")
                {
                    // Damage is read as a float for the HP change here and as an int for
                    // PoisonDamageSet below.
                    UpdateUnitBattlingResources(_action["position"].AsInt, "hp", -1f * _action["damage"].AsFloat);

                    AllyUnits[_action["position"].AsInt].PoisonDamageSet(_action["damage"].AsInt);
                }
            }
        }
        else if (action["player"].AsString == "p2")
        {
            foreach (JSONNode _action in action["aAction"].AsArray)
            {
                if (_action["status"].AsString == "poison")
                {
                    UpdateEnemyHP(_action["position"].AsInt, -1f * _action["damage"].AsFloat);

                    EnemyUnits[_action["position"].AsInt].PoisonDamageSet(_action["damage"].AsInt);
                }
            }
        }
        else
            Utils.SendErrorToServer("Cannot find player: " + action["player"].AsString + ",  action: " + action.ToString());

        // Peeks at the next entry: back-to-back statusDamage entries run without pause, and only
        // the last of a run waits one second.
        if (log[(currentLogIndex + 1)] != null && log[(currentLogIndex + 1)].AsObject != null && log[(currentLogIndex + 1)]["type"].AsString == "statusDamage")
        {
            //langsung
        }
        else
        {
            //delay 1 detik utk menampilkan efek terkini
            yield return new WaitForSeconds(1);
        }
        logRun(++currentLogIndex);
    }

    /// <summary>
    /// Turns a SimpleJSON node into Lua table-constructor text, choosing the form by the first
    /// character of its serialized text. Example: {"hp":"120","tags":["a"]} becomes
    /// {hp=120,tags={'a'}}, with object keys left unquoted. Empty text or any other leading
    /// character gives nil.
    /// </summary>
    string JsonToLuaObject(JSONNode _node)
    {
        string w = _node.ToString();
        if (w.Length <= 0) return "nil";
        switch (w[0])
        {
            case '"':
                {
                    if (w == "\"null\"") { return "nil"; }
                    try
                    {
                        // long.Parse serves only as a test: "-42" passes and is emitted unquoted,
                        // while "4.2" or "abc" throws and falls to the single-quoted form.
                        long.Parse((string)_node);
                        return (string)_node;
                    }
                    catch
                    {
                        return w.Replace("\"", "'");
                    }
                }
            case '[':
                {
                    System.Text.StringBuilder sb = new System.Text.StringBuilder("{", w.Length * 2);
                    StringBuilderConcat SBC = (StringBuilderConcat)sb;
                    JSONArray _arr = _node.AsArray;
                    int i = _arr.Count;
                    for (int j = 0; j < i; j++)
                    {
                        SBC += JsonToLuaObject(_arr[j]);
                        if (j < i - 1) SBC += ",";
                    }
                    return (SBC + "}").ToString();
                }
            case '{':
                {
                    System.Text.StringBuilder sb = new System.Text.StringBuilder("{", w.Length * 2);
                    StringBuilderConcat SBC = (StringBuilderConcat)sb;
                    int i = 0;
                    JSONClass _obj = _node.AsObject;
                    int j = _obj.Count;
                    foreach (string key in _obj.Keys)
                    {
                        SBC += key + "=" + JsonToLuaObject(_obj[key]);
                        // i counts keys written so far, so no comma follows the last of the j keys
                        // and an empty object gives {}.
                        if (++i < j)
                            SBC += ",";
                    }
                    return (SBC + "}").ToString();
                }
        }

        return "nil";
    }

    /// <summary>
    /// Reads or writes a public field of this object by name through reflection. If reading throws,
    /// as it does when GetField returns null for an unknown name, it falls back to a public
    /// GameManager method of that name, returned as a MethodInfo, or null. The setter has no
    /// fallback, so an unknown name throws.
    /// </summary>
    public object this[string propertyName]
    {
        get
        {
            try { return GetType().GetField(propertyName).GetValue(this); }
            catch
            {
                try { return typeof(GameManager).GetMethod(propertyName); }
                catch { return null; }
            }
        }
        set { GetType().GetField(propertyName).SetValue(this, value); }
    }

    /// <summary>
    /// During tutorial step 2 this advances the tutorial to step 3 instead of opening the item
    /// container.
    /// </summary>
    public void ShowItemContainer()
    {
        SoundManager.SFX.Play(SoundManager.SFX.Menu);
        if (BattleTutorial.CurrentStep == 2)
        {
            BattleTutorial.Show(3);
        }
        else
        {
            itemContainer.Show();
        }
    }

    /// <summary>
    /// Records only children that were found and active, and replaces any earlier record, so a
    /// second call before ShowChildsByName loses the first call's names and those children stay
    /// hidden.
    /// </summary>
    public void HideChildsByName(params string[] names)
    {
        HiddenNames = new List<string>();
        Transform t = ScreenContainer.transform;
        foreach (string _name in names)
        {
            Transform _t = t.FindChild(_name);
            if (_t != null && _t.gameObject.activeSelf)
            {
                HiddenNames.Add(_name);
                Utils.Hide(_t.gameObject);
            }
        }
    }

    /// <summary>
    /// Reshows only names recorded by the last HideChildsByName: hiding A and an already inactive
    /// B, then showing A and B, reshows A alone. HiddenNames must already be set, since Contains is
    /// called on it.
    /// </summary>
    public void ShowChildsByName(params string[] names)
    {
        Transform t = ScreenContainer.transform;
        foreach (string _name in names)
        {
            if (HiddenNames.Contains(_name))
            {
                Utils.Show(t.FindChild(_name).gameObject);
            }
        }
        HiddenNames = new List<string>();
    }

    public void ShowMenuButton()
    {
        // The buttons change only while the menu button's object is active.
        if (MenuButton.gameObject.activeSelf)
        {
            MenuButton.isEnabled = true;
            ItemButton.GetComponent<UIButton>().isEnabled = true;
        }
    }

    public void HideMenuButton()
    {
        if (MenuButton.gameObject.activeSelf)
        {
            MenuButton.isEnabled = false;
            ItemButton.GetComponent<UIButton>().isEnabled = false;
        }
    }

    /// <summary>
    /// Measures with Time.realtimeSinceStartup, so the wait ignores Time.timeScale; a time of 0 or
    /// less ends at once.
    /// </summary>
    IEnumerator WaitForRealSeconds(float time)
    {
        float start = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup < start + time)
        {
            yield return null;
        }
    }

    /// <summary>
    /// p1 gives dir 1 and pushes Center toward negative x, p2 gives -1 and toward positive x. An
    /// unknown attacker or type throws before any new coroutine starts.
    /// </summary>
    public void Shake(string attacker, string type)
    {
        // Caches the resting position so every shake returns to the same point.
        if (originalUnitContainerPosition == Vector3.zero)
        {
            originalUnitContainerPosition = Center.localPosition;
        }

        // A stopped shake leaves Center offset, but each shake sets absolute positions from the
        // cached origin, so the next one corrects it. The stop must go to GameManager.instance
        // because that is where the coroutine runs.
        if (ShakeCoroutine != null)
        {
            GameManager.instance.StopCoroutine(ShakeCoroutine);
        }

        int dir = 1;

        switch(attacker)
        {
            case "p1":
                dir = 1;
                break;
            case "p2":
                dir = -1;
                break;
            default:
                throw new Exception("Unknown attacker: " + attacker);
        }

        switch(type)
        {
            case "attack":
                ShakeCoroutine = GameManager.instance.StartCoroutine(ShakeAttack(dir));
                break;
            case "guard":
                ShakeCoroutine = GameManager.instance.StartCoroutine(ShakeGuard(dir));
                break;
            case "critical":
                ShakeCoroutine = GameManager.instance.StartCoroutine(ShakeCritical(dir));
                break;
            case "skill":
                ShakeCoroutine = GameManager.instance.StartCoroutine(ShakeSkill(dir));
                break;
            default:
                throw new Exception("Unknown type: " + type);
        }
    }

    /// <summary>
    /// Two frames of 1/24 s: for p1, x sits 15 then 7.5 below the origin, then returns; for p2 the
    /// signs flip.
    /// </summary>
    IEnumerator ShakeAttack(int dir)
    {
        Center.localPosition = new Vector3(originalUnitContainerPosition.x - 15*dir, originalUnitContainerPosition.y);
        yield return new WaitForSeconds(1f / 24f);
        Center.localPosition = new Vector3(originalUnitContainerPosition.x - 7.5f*dir, originalUnitContainerPosition.y);
        yield return new WaitForSeconds(1f / 24f);
        Center.localPosition = originalUnitContainerPosition;
        ShakeCoroutine = null;
    }

    /// <summary>
    /// Same steps as ShakeAttack at a third of the size: 5, then 2.5.
    /// </summary>
    IEnumerator ShakeGuard(int dir)
    {
        Center.localPosition = new Vector3(originalUnitContainerPosition.x - 5*dir, originalUnitContainerPosition.y);
        yield return new WaitForSeconds(1f / 24f);
        Center.localPosition = new Vector3(originalUnitContainerPosition.x - 2.5f*dir, originalUnitContainerPosition.y);
        yield return new WaitForSeconds(1f / 24f);
        Center.localPosition = originalUnitContainerPosition;
        ShakeCoroutine = null;
    }

    /// <summary>
    /// Six offset frames, about a quarter second. A term like - -10*dir adds 10*dir, so for p1 the
    /// second frame sits at x+10, y-10.
    /// </summary>
    IEnumerator ShakeCritical(int dir)
    {
        Center.localPosition = new Vector3(originalUnitContainerPosition.x - 20*dir, originalUnitContainerPosition.y);
        yield return new WaitForSeconds(1f / 24f);
        Center.localPosition = new Vector3(originalUnitContainerPosition.x - -10*dir, originalUnitContainerPosition.y - 10);
        yield return new WaitForSeconds(1f / 24f);
        Center.localPosition = new Vector3(originalUnitContainerPosition.x - 10*dir, originalUnitContainerPosition.y + 10);
        yield return new WaitForSeconds(1f / 24f);
        Center.localPosition = new Vector3(originalUnitContainerPosition.x, originalUnitContainerPosition.y + 5);
        yield return new WaitForSeconds(1f / 24f);
        Center.localPosition = new Vector3(originalUnitContainerPosition.x - -10*dir, originalUnitContainerPosition.y);
        yield return new WaitForSeconds(1f / 24f);
        Center.localPosition = new Vector3(originalUnitContainerPosition.x - -5*dir, originalUnitContainerPosition.y);
        yield return new WaitForSeconds(1f / 24f);
        Center.localPosition = originalUnitContainerPosition;
        ShakeCoroutine = null;
    }

    /// <summary>
    /// Ten offset frames, about 0.42 s, the longest shake.
    /// </summary>
    IEnumerator ShakeSkill(int dir)
    {
        Center.localPosition = new Vector3(originalUnitContainerPosition.x - 20*dir, originalUnitContainerPosition.y);
        yield return new WaitForSeconds(1f / 24f);
        Center.localPosition = new Vector3(originalUnitContainerPosition.x - -10*dir, originalUnitContainerPosition.y - 10);
        yield return new WaitForSeconds(1f / 24f);
        Center.localPosition = new Vector3(originalUnitContainerPosition.x - 20*dir, originalUnitContainerPosition.y + 10);
        yield return new WaitForSeconds(1f / 24f);
        Center.localPosition = new Vector3(originalUnitContainerPosition.x, originalUnitContainerPosition.y + 10);
        yield return new WaitForSeconds(1f / 24f);
        Center.localPosition = new Vector3(originalUnitContainerPosition.x - -20*dir, originalUnitContainerPosition.y + 10);
        yield return new WaitForSeconds(1f / 24f);
        Center.localPosition = new Vector3(originalUnitContainerPosition.x - -5*dir, originalUnitContainerPosition.y);
        yield return new WaitForSeconds(1f / 24f);
        Center.localPosition = new Vector3(originalUnitContainerPosition.x - 10*dir, originalUnitContainerPosition.y - 10);
        yield return new WaitForSeconds(1f / 24f);
        Center.localPosition = new Vector3(originalUnitContainerPosition.x - 2.5f*dir, originalUnitContainerPosition.y - 2.5f);
        yield return new WaitForSeconds(1f / 24f);
        Center.localPosition = new Vector3(originalUnitContainerPosition.x - -5*dir, originalUnitContainerPosition.y + 5);
        yield return new WaitForSeconds(1f / 24f);
        Center.localPosition = new Vector3(originalUnitContainerPosition.x - -2.5f*dir, originalUnitContainerPosition.y + 2.5f);
        yield return new WaitForSeconds(1f / 24f);
        Center.localPosition = originalUnitContainerPosition;
        ShakeCoroutine = null;
    }

    /// <summary>
    /// Returns 0 for names not in ParticleDelay. It also writes the value to
    /// CutScene.instance.particleDelay, so every lookup changes that setting.
    /// </summary>
    private float delay(string particleName)
    {
        var _delay = 0f;//particle default delay
        if (ParticleDelay.ContainsKey(particleName))
            _delay = ParticleDelay[particleName];
        CutScene.instance.particleDelay = _delay;
        return _delay;
    }

    /// <summary>
    /// Clears the static instance, then drops references before unloading, since UnloadUnusedAssets
    /// frees only assets nothing still references.
    /// </summary>
    void OnDestroy()
    {
        instance = null;
        GuestImage = null;
        if (inventorySprites != null)
        {
            inventorySprites.Clear();
            inventorySprites = null;
        }
        Clean();

        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Cleans the object pool if present, destroys the tutorial panel, clears particle and sprite
    /// caches and each unit's textures, and destroys the listed ScreenContainer children; missing
    /// children are skipped.
    /// </summary>
    public void Clean()
    {
        if (MyObjectPool.instance != null)
        {
            MyObjectPool.instance.Clean();
        }
        Destroy(GameObject.Find("BattleTutorialPanel"));
        if (defaultParticles != null)
        {
            defaultParticles.Clear();
            defaultParticles = null;
        }
        if (skillParticles != null)
        {
            skillParticles.Clear();
            skillParticles = null;
        }
        preloadedParticle = null;
        UnitGetR = null;
        UnitGetSR = null;
        UnitGetSSR = null;
        UnitDropSprites = null;
        MoneyIcon = null;
        StarDustIcon = null;
        ItemIcon = null;
        UnitIcon = null;
        UnitRarityGetIcon = null;
        MoneyRewardIcon = null;
        StardustRewardIcon = null;
        UnitRewardIcon = null;
        ItemRewardIcon = null;
        BackgroundNormal = null;
        BackgroundBlur = null;
        foreach (var ally in AllyUnits)
        {
            if (ally != null)
            {
                if (ally.spriteHelper != null)
                {
                    ally.spriteHelper.Textures.Clear();
                    ally.spriteHelper.Clear(true, true);
                }
                ally.StatusIcon = null;
                ally.TargetImage = null;
            }
        }
        foreach (var enemy in EnemyUnits)
        {
            if (enemy != null)
            {
                if (enemy.spriteHelper != null)
                {
                    enemy.spriteHelper.Textures.Clear();
                    enemy.spriteHelper.Clear(true, true);
                }
                enemy.StatusIcon = null;
            }
        }
        if (itemDropSprites != null)
        {
            itemDropSprites.Clear();
        }
        // Includes every name BattleMenuPanel hides and shows, plus the reward, background and
        // game-over containers.
        string[] purgeNames = {
            "RewardContainer",
            "EnemyHpContainer",
            "BackgroundPanel",
            "BossHPContainer",
            "GameOvertPanel",
            "BattleMenuContainer",
            "ActionButtonContainer",
            "DragableUnitContainer",
            "UnitContainer",
            "DamageContainer",
            "SpeedLine",
            "CutSceneContainer",
            "ItemContainer",
            "DragableUnitBackground"
        };
        Transform t = ScreenContainer.transform;
        foreach (string _name in purgeNames)
        {
            Transform _t = t.FindChild(_name);
            if (_t != null)
            {
                Destroy(_t.gameObject);
            }
        }
        Resources.UnloadUnusedAssets();
    }

    private class _param
    {
        public SpriteSheet spriteSheet;
        public bool isAlly;
        public bool isFriend;
        public AudioClip damageClip;
        public AudioClip deadClip;
        public _param(SpriteSheet _spritesheets, bool _isAlly, bool _isFriend, AudioClip _damageClip, AudioClip _deadClip)
        {
            spriteSheet = _spritesheets;
            isAlly = _isAlly;
            isFriend = _isFriend;
            damageClip = _damageClip;
            deadClip = _deadClip;
        }
    }

    public List<string> getP1P2Particle()
    {
        return P1P2Particle;
    }

    /// <summary>
    /// Names in multiSizeParticles use HighTexture only for quality high and LowTexture for any
    /// other value, so medium gives Battle/Particles/LowTexture/ plus the name. Callers must check
    /// for off first, since it throws.
    /// </summary>
    private string getParticlePath(string particleName)
    {
        if (particleQuality == "off")
            throw new Exception("Must not get particle path if particleQuality is off.");
        else if (multiSizeParticles.Contains(particleName))
        {
            if (particleQuality == "high")
                return "Battle/Particles/HighTexture/" + particleName;
            else
                return "Battle/Particles/LowTexture/" + particleName;
        }
        else
            return "Battle/Particles/" + particleName;
    }

    /// <summary>
    /// The flag is set before recycling; all six slots on both sides must be non-null.
    /// </summary>
    private void DestroyAllParticle()
    {
        isDestroyAllParticle = true;
        for (int i = 0; i < 6; i++)
        {
            AllyUnits[i].RecycleParticle();
            EnemyUnits[i].RecycleParticle();
        }
    }
}
