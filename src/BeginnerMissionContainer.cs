/*
 * Shows a scrollable list of beginner missions inside a container fitted to a tagged bar, with one
 * row per entry in the user's beginner mission data. Show anchors the container and calls Refresh
 * without the loading overlay. Refresh clears the grid, instantiates the prototype for each
 * mission id and lays the grid out on the next frame.
 */
using SimpleJSON;
using UnityEngine;

public class BeginnerMissionContainer : MonoBehaviour
{
    public GameObject Container;
    public UIScrollView ScrollView;
    public UIGrid Grid;
    public GameObject MissionItemPrototype;

    public void Show()
    {
        Utils.Show(Container);
        Transform Bar = GameObject.FindGameObjectWithTag("ContainerExcludeMenu").transform;
        // Top anchor at relative 1 and bottom anchor at relative 0 of the tagged object make the
        // container span that object's height.
        Container.GetComponent<UIWidget>().topAnchor.Set(Bar, 1f, 0f);
        Container.GetComponent<UIWidget>().bottomAnchor.Set(Bar, 0f, 0);
        Refresh(false);
               
    }

    public void Refresh(bool loading)
    {
        if (loading)
        {
            LoadingPanel.instance.ShowSmall();
        }
        Utils.ClearGrid(Grid);
        foreach (string id in GameManager.instance.UserObj.Mission["beginner"].AsObject.Keys)
        {
            JSONClass mission = GameManager.instance.UserObj.Mission["beginner"][id].AsObject;
            GameObject missionItem = GameObject.Instantiate(MissionItemPrototype) as GameObject;
            Grid.AddChild(missionItem.transform);
            missionItem.GetComponent<MissionItem>().Init("beginner", id);
        }
        // Layout waits one frame so the new children are in place before Reposition and
        // ResetPosition; the loading overlay is closed only here, after layout.
        Utils.DoNextFrame(delegate()
        {
            Grid.Reposition();
            ScrollView.ResetPosition();
            if (loading)
            {
                LoadingPanel.instance.Hide();
            }
        });
    }

    public void Hide()
    {
        Utils.Hide(Container);
    }
}
