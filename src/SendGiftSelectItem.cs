/*
 * Fills the gift grid with one row per free gift on enable while Changed is set. The flag clears
 * only after the row prefab has loaded and the grid is rebuilt.
 */
using UnityEngine;

using SimpleJSON;


public class SendGiftSelectItem : MonoBehaviour 
{
    public UIScrollView ScrollView;
    public UIGrid Grid;

    [HideInInspector]
    public bool Changed = true;

    private void OnEnable()
    {
        if (Changed)
        {
            Utils.LoadAsync("Main/Friend/FreeGiftRow", delegate(GameObject freeGiftRowPrototype)
            {
                Utils.ClearGrid(Grid);
                foreach (string key in GameManager.instance.FreeGiftData.ByID.Keys)
                {
                    GameObject obj = (GameObject)Instantiate(freeGiftRowPrototype);
                    FreeGiftRow script = obj.GetComponent<FreeGiftRow>();
                    script.SetInfo(GameManager.instance.FreeGiftData.ByID[key]);
                    Grid.AddChild(obj.transform);
                }
                Changed = false;
            });
        }
    }
}
