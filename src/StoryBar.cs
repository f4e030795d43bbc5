/*
 * Holds one cutscene entry's label, ID and type, and replays it when pressed. Set must run before
 * PlayButton, which loads the plot panel and then starts the cutscene through the entry point that
 * matches the type.
 */
using UnityEngine;
using System;

public class StoryBar: MonoBehaviour
{
        public UILabel QuestNameLabel;
        int _cutsceneID;
        string Type;

        public void Set(string name, int cutsceneID, string type)
        {
                QuestNameLabel.text = name;
                _cutsceneID = cutsceneID;
                Type = type;
        }

        public void PlayButton()
        {
                Loader.plotPanel(HeaderFooterPanel.instance.gameObject, delegate() {
                        // Only "event" goes to InitEvent; "dungeon" or any other value, including
                        // null, uses Init.
                        switch(Type)
                        {
                                case "event":
                                        PlotPanel.instance.InitEvent(_cutsceneID);
                                        break;
                                default:
                                        PlotPanel.instance.Init(_cutsceneID);
                                        break;
                        }
                });
        }
}
