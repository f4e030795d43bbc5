/*
 * Each time this object is enabled, creates a full popup under the UI root, anchors its title bar
 * and container to the object tagged SizeReferenceContainer, and shows it in the configured state.
 * Closing the popup destroys it and goes back one navigation step.
 */
using UnityEngine;

public class GamePopupFullCreator : MonoBehaviour
{
    private GameObject GamePopupFull;
    public GlobalEnum.GamePopupFullState type;
    void OnEnable()
    {
        this.gameObject.InstantiateEasy("Main/GamePopupFull", (prefab) => {
            this.GamePopupFull = prefab;
            prefab.transform.parent = GameManager.instance.UIRoot.transform;

            GamePopupFull GamePopupFull = prefab.GetComponent<GamePopupFull>();

            GameObject Container = GamePopupFull.Container;

            GameObject SizeReferenceContainer = GameObject.FindGameObjectWithTag("SizeReferenceContainer");
            GamePopupFull.TitleBar.GetComponent<UISprite>().SetAnchor(SizeReferenceContainer);
            // The container spans the reference horizontally, 2 units wider on each side.
            Container.GetComponent<UIWidget>().SetAnchor(SizeReferenceContainer, -2, 0, 2, 0);

            Container.transform.localScale = Vector3.one;

            GamePopupFull.Show(type, () =>
            {
                Destroy(this.GamePopupFull);
                Navigation.instance.BackButton();
            });
        });
    }
}
