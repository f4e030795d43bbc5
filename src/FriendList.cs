/*
 * Shows the player's accepted friends in a grid, with a capacity count and an Edit/Done toggle
 * that shows or hides each row's remove button. Rows are rebuilt only when Changed is true, which
 * FriendPanel.FriendListChanged sets. Otherwise, enabling the list just resets the toggle to
 * Normal.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class FriendList : MonoBehaviour
{
    enum State
    {
        Normal,
        Edit
    }
    public UIButton Button;
    public UILabel ButtonLabel;

    public UILabel CapacityLabel;

    public UIScrollView ScrollView;
    public UIGrid Grid;
    /// <summary>
    /// Only SetState writes this, so ButtonClick flips between the two values.
    /// </summary>
    State CurrentState;

    [HideInInspector]
    public bool Changed = true;

    void OnEnable()
    {
        Render();
    }

    public void Render()
    {
        if (Changed)
        {
            // Written as friend count over slot limit, e.g. 12 friends with 50 slots shows
            // "12/50".
            CapacityLabel.text = GameManager.instance.UserObj.OFriend.Friends.Count + "/" + GameManager.instance.UserObj.OFriend.SlotMax;

            Utils.LoadAsync("Main/Friend/FriendListRow", delegate(GameObject rowPrototype)
            {
                // Old rows are cleared inside the callback, so the grid is rebuilt from the
                // current Friends keys each time.
                Utils.ClearGrid(Grid);

                foreach (string key in GameManager.instance.UserObj.OFriend.Friends.Keys)
                {
                    Friend.Accepted row = GameManager.instance.UserObj.OFriend.GetFriend(key);
                    GameObject gameObject = (GameObject)GameObject.Instantiate(rowPrototype);
                    gameObject.GetComponent<FriendListRow>().SetInfo(row);
                    Grid.AddChild(gameObject.transform);
                }

                Changed = false;
                // Repeated here so rows created in this callback also get their remove buttons
                // hidden, whatever its order relative to the call below.
                SetState(State.Normal);
            });
        }
        SetState(State.Normal);
    }

    public void ButtonClick()
    {
        SoundManager.SFX.Play(SoundManager.SFX.OK);

        switch (CurrentState)
        {
            case State.Normal:
                SetState(State.Edit);
                break;

            case State.Edit:
                SetState(State.Normal);
                break;
        }
    }

    void SetState(State state)
    {
        switch (state)
        {
            case State.Normal:
                Button.normalSprite = "button_100x60_white";
                Button.pressedSprite = "button_100x60_white_down";

                ButtonLabel.color = Color.black;
                ButtonLabel.BBCodeBold = false;
                ButtonLabel.text = Localization.Get("edit");

                RemoveButton(false);

                break;

            case State.Edit:
                Button.normalSprite = "button_100x60_blue";
                Button.pressedSprite = "button_100x60_blue_down";

                ButtonLabel.color = Color.white;
                ButtonLabel.BBCodeBold = true;
                ButtonLabel.text = Localization.Get("done");

                RemoveButton(true);

                break;
        }
        CurrentState = state;
    }

    /// <summary>
    /// Applies show or hide to the remove button of every row now in the grid; each child must
    /// carry a FriendListRow.
    /// </summary>
    void RemoveButton(bool show)
    {
        List<Transform> list = Grid.GetChildList();
        foreach(Transform entry in list)
        {
            entry.GetComponent<FriendListRow>().SetRemoveButton(show);
        }
    }
}
