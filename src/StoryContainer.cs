/*
 * Lists the story acts each time the object is enabled. After the ActBar prefab loads
 * asynchronously, the grid is cleared and one bar is added per act, then one extra event bar if
 * the user has completed any cutscene events.
 */
using UnityEngine;

public class StoryContainer : MonoBehaviour
{
        public UIScrollView ScrollView;
        public UIGrid Grid;

        void OnEnable()
        {
                Render();
        }

        void Render()
        {
                Utils.LoadAsync("Map/ActBar", delegate(GameObject ActBarPrototype) {
                        Utils.ClearGrid(Grid);

                        foreach(ActData actData in GameManager.instance.ActData.ByID.Values)
                        {
                                GameObject newActBarObj = GameObject.Instantiate(ActBarPrototype) as GameObject;
                                Grid.AddChild(newActBarObj.transform);

                                // An act counts as unlocked once the user has reached its first
                                // dungeon; MaxDungeonID 10 unlocks an act starting at 10 but not
                                // one starting at 11.
                                newActBarObj.GetComponent<ActBar>().SetInfo(actData, (GameManager.instance.UserObj.Dungeon.MaxDungeonID >= actData.MinDungeonID));
                        }

                        if (GameManager.instance.UserObj.CompleteCutsceneEvent.Count > 0)
                        {
                                GameObject newActBarObj = GameObject.Instantiate(ActBarPrototype) as GameObject;
                                Grid.AddChild(newActBarObj.transform);
                                newActBarObj.GetComponent<ActBar>().SetEvent();
                        }
                });
        }

        public void Hide()
        {
                Utils.Hide(gameObject);
        }
}
