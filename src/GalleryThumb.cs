/*
 * One gallery thumbnail: shows its image and new marker, remembers its place in the parent's list,
 * and opens a GalleryPanel when selected. SetConfig must run before the thumbnail is selected.
 */
using System.Collections.Generic;
using UnityEngine;

public class GalleryThumb : MonoBehaviour
{
    public UI2DSprite UISprite;
    public GameObject NewIcon;

    int CurrentIndex;
    List<string> CGList;
    List<int> PageList;
    GameObject ParentGameObj;

    GlobalEnum.GalleryType CurrentType;


    public void SetNew()
    {
        SetNew(true);
    }
    public void SetNew(bool isNew)
    {
        if (isNew)
            Utils.Show(NewIcon);
        else
            Utils.Hide(NewIcon);
    }

    public void SetImage(Sprite sprite)
    {
        Utils.Show(UISprite.gameObject);
        this.UISprite.sprite2D = sprite;
    }

    public void SetConfig(GameObject gameObj, int index, List<string> allList, GlobalEnum.GalleryType type)
    {
        // CG entries have no page counts, so an empty list is passed.
        this.SetConfig(gameObj, index, allList, type, new List<int>());
    }

    public void SetConfig(GameObject gameObj, int index, List<string> allList, GlobalEnum.GalleryType type, List<int> pageList)
    {
        CurrentType = type;
        ParentGameObj = gameObj;
        CurrentIndex = index;
        CGList = allList;
        PageList = pageList;
    }

    public void OnSelectItem()
    {
        LoadingPanel.instance.ShowSmall();
        this.ParentGameObj.InstantiateEasy("Main/Menu/GalleryPanel", (galleryObject) =>
        {
            GalleryPanel galleryPanel = galleryObject.GetComponent<GalleryPanel>();
            // Anchors the viewer to the grandparent of the parent's transform, stretched with zero
            // offsets.
            galleryPanel.gameObject.GetComponent<UIPanel>().SetAnchor(this.ParentGameObj.transform.parent.parent.gameObject, 0, 0, 0, 0);
            galleryPanel.SetPathKey(CurrentIndex, CGList, PageList, CurrentType);
            galleryPanel.Show(() =>
            {
                // Runs once the viewer has loaded and faded in, and clears this thumbnail's
                // marker.
                SetNew(false);
            });
        });
    }
}
