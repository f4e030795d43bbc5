/*
 * Marks the language that is saved in PlayerPrefs under "Language" each time the language list is
 * enabled.
 */
using System.Collections.Generic;
using UnityEngine;

public class SettingLanguageContainer: MonoBehaviour
{
        public UIGrid Grid;

        void OnEnable()
        {
                List<Transform> gridChildList = Grid.GetChildList();
                foreach(Transform child in gridChildList)
                {
                        // Matching is by exact object name, so every grid child needs a "Check"
                        // child and must be named like the stored value.
                        if (child.name == PlayerPrefs.GetString("Language"))
                        {
                                Utils.Show(child.FindChild("Check").gameObject);
                        }
                        else
                        {
                                Utils.Hide(child.FindChild("Check").gameObject);
                        }
                }
        }
}
