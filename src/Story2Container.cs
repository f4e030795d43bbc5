/*
 * Builds the scrollable list of replayable cutscenes, either for one act's dungeons or for
 * completed events. Every bar is made from StoryBarPrototype, hooked to the shared ScrollView, and
 * tagged "dungeon" or "event" so StoryBar knows which player to use. Both render paths clear the
 * grid first and reposition it a frame later.
 */
using UnityEngine;

public class Story2Container : MonoBehaviour
{
        public UIScrollView ScrollView;
        public UIGrid Grid;
        public GameObject StoryBarPrototype;

        public void Render(ActData actData)
        {
                Utils.ClearGrid(Grid);

                // The range is inclusive at both ends, and dungeons above the user's MaxDungeonID
                // are skipped; with act range 5–9 and MaxDungeonID 7, dungeons 5, 6 and 7 get
                // bars.
                for(int i = actData.MinDungeonID; i<=actData.MaxDungeonID; i++) {
                        if (GameManager.instance.UserObj.Dungeon.MaxDungeonID >= i)
                        {
                                DungeonData dungeonData = GameManager.instance.DungeonData.get(i);
                                int storyID = 0;
                                if (dungeonData.PostCutsceneID > 0)
                                {
                                        storyID = dungeonData.PostCutsceneID;
                                }
                                // Tested after the post cutscene, so a pre cutscene wins when both
                                // exist; Pre 4 and Post 6 gives storyID 4.
                                if (dungeonData.PreCutsceneID > 0)
                                {
                                        storyID = dungeonData.PreCutsceneID;
                                }
                                if (storyID > 0)
                                {
					// Cutscene 2 is never listed itself; it becomes two bars, cutscene 1 under the
					// dungeon name and cutscene 3 under its localized name.
					if(storyID == 2){
						CreateStoryBar(dungeonData.Name, 1);
						CreateStoryBar(Localization.Get("data_cutscene_name_3"), 3);
					}
					else
						CreateStoryBar(dungeonData.Name, storyID);
                                }
                        }
                }

                Utils.DoNextFrame(Grid.Reposition);
        }

        void CreateStoryBar(string name, int cutsceneID)
        {
                Transform t = Instantiate(StoryBarPrototype).transform;
                Grid.AddChild(t);
                // Reset to unit scale after parenting so the bar is not resized by the grid's
                // transform.
                t.localScale = Vector3.one;
                t.GetComponent<UIDragScrollView>().scrollView = ScrollView;
                t.GetComponent<StoryBar>().Set(name, cutsceneID, "dungeon");
        }

        public void RenderEvent()
        {
                Utils.ClearGrid(Grid);

                // Bars follow the order of the user's completed-event collection, and their names
                // come from localization keys built from each ID.
                foreach(int eventID in GameManager.instance.UserObj.CompleteCutsceneEvent) {
                        CreateEventStoryBar(Localization.Get("data_cutscene_event_name_"+eventID), eventID);
                }

                Utils.DoNextFrame(Grid.Reposition);
        }

        void CreateEventStoryBar(string name, int cutsceneID)
        {
                Transform t = Instantiate(StoryBarPrototype).transform;
                Grid.AddChild(t);
                t.localScale = Vector3.one;
                t.GetComponent<UIDragScrollView>().scrollView = ScrollView;
                t.GetComponent<StoryBar>().Set(name, cutsceneID, "event");
        }

        public void Hide()
        {
                Utils.Hide(gameObject);
        }
}
