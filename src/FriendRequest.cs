/*
 * Builds a grid of pending friend rows: first rows from the Requests list, tagged "request", then
 * rows from the Invites list, tagged "invite", which decides each row's buttons and remove call.
 * As with the friend list, rows are rebuilt only while Changed is set.
 */
using UnityEngine;
using SimpleJSON;

public class FriendRequest : MonoBehaviour
{
    public UIGrid Grid;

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
            Utils.LoadAsync("Main/Friend/FriendRequestRow", delegate(GameObject rowPrototype)
            {
                Utils.ClearGrid(Grid);

                foreach (Friend.Request request in GameManager.instance.UserObj.OFriend.Requests)
                {
                    GameObject gameObject = (GameObject)GameObject.Instantiate(rowPrototype);
                    gameObject.GetComponent<FriendRequestRow>().SetInfo(request, "request");
                    Grid.AddChild(gameObject.transform);
                }

                foreach (Friend.Request request in GameManager.instance.UserObj.OFriend.Invites)
                {
                    GameObject gameObject = (GameObject)GameObject.Instantiate(rowPrototype);
                    gameObject.GetComponent<FriendRequestRow>().SetInfo(request, "invite");
                    Grid.AddChild(gameObject.transform);
                }

				Changed = false;
                // Repositioning is deferred one frame, both after a rebuild and when nothing
                // changed.
                Utils.DoNextFrame(Grid.Reposition);
            });
        }
        else
        {
            Utils.DoNextFrame(Grid.Reposition);
        }

    }
}
