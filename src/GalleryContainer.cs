/*
 * Builds the CG gallery grid with one slot for each possible regular and event CG, showing a
 * downloaded thumbnail when the CG is unlocked and a placeholder otherwise. Show starts a render,
 * Render takes the counts and unlock lists from the game manager, and createGalleryThumb loads the
 * prefabs and thumbnails, fills the grid and hides the loader. galleryThumbs holds the thumbnails
 * in AllCGList order, which GalleryPanel indexes with its current CG index. MustRender blocks
 * another build until Show sets it again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GalleryContainer : MonoBehaviour
{
    public static GalleryContainer instance;
    [HideInInspector]
    public GameObject[] ThumbIcon;

    int MaxCGCount, MaxEventCGCount;
    List<String> CGList, EventCGList, AllCGList;
    List<String> CGNewList, EventCGNewList;


    public UIScrollView ScrollView;
    public UIGrid Grid;

    /// <summary>
    /// Cleared at the end of each build; while it is false, Render does nothing.
    /// </summary>
    [HideInInspector]
    public bool MustRender = true;
    [HideInInspector]
    public List<GalleryThumb> galleryThumbs = new List<GalleryThumb>();


    private void Awake()
    {
        instance = this;
    }

    public void Show()
    {
        this.MustRender = true;
        LoadingPanel.instance.ShowSmall();
        Render();
    }

    public void Hide()
    {
        Utils.Hide(this.gameObject);
        if (ScrollView != null)
        {
            galleryThumbs.Clear();
            Utils.ClearGrid(Grid);
        }
    }

    void Render()
    {
        if (this.MustRender)
        {
            galleryThumbs.Clear();
            
            MaxCGCount = GameManager.instance.GameData.MaxCG;
            MaxEventCGCount = GameManager.instance.GameData.MaxEventCG;

            CGList = GameManager.instance.UserObj.CGUnlock;
            EventCGList = GameManager.instance.UserObj.EventCGUnlock;
            // AllCGList holds the unlocked regular CGs, then the unlocked event CGs.
            AllCGList = CGList.Merge(EventCGList);
            CGNewList = GameManager.instance.UserObj.CGNew;
            EventCGNewList = GameManager.instance.UserObj.EventCGNew;

            ThumbIcon = new GameObject[MaxCGCount + MaxEventCGCount];

            // Runs on the game manager, so the build goes on even if this object is deactivated
            // meanwhile.
            GameManager.instance.StartCoroutine(this.createGalleryThumb());
        }
    }

    IEnumerator createGalleryThumb()
    {

        ResourceRequest requestThumb = Resources.LoadAsync<GameObject>("Main/Menu/GalleryThumb");
        ResourceRequest requestUnknown = Resources.LoadAsync<GameObject>("Main/Menu/GalleryUnknown");
  

        Dictionary<string, Sprite> aThumb = new Dictionary<string, Sprite>();
        // Waits for the thumbnail bundle before the prefab loads; aThumb is keyed by CG name.
        yield return GameManager.instance.StartCoroutine(new ImageHelper().DownloadAndCache("general/cg_thumbs.unity3d", this.AllCGList, null, (_aThumb) =>
        {
            aThumb = _aThumb;
        }));

        yield return requestThumb;
        yield return requestUnknown;
        GameObject thumbPrototype = requestThumb.asset as GameObject;
        GameObject thumbUnknownPrototype = requestUnknown.asset as GameObject;
        

        Utils.ClearGrid(Grid);
        // Regular slots come first and event slots start at MaxCGCount. With MaxCG 10, MaxEventCG
        // 5, 3 regular and 2 event unlocks, slots 0-2 are regular, 3-9 placeholders, 10-11 event
        // and 12-14 placeholders.
        for (int i = 0; i < ThumbIcon.Length; i++)
        {
            if (i < CGList.Count)
            {
                ThumbIcon[i] = (GameObject)Instantiate(thumbPrototype);
                GalleryThumb Thumb = ThumbIcon[i].GetComponent<GalleryThumb>();

                Thumb.SetImage(aThumb[AllCGList[i]]);
                Thumb.SetNew(CGNewList.Contains(CGList[i]));
                Thumb.SetConfig(this.gameObject, i, this.AllCGList, GlobalEnum.GalleryType.CG);
                this.galleryThumbs.Add(Thumb);
            }
            else if (i >= MaxCGCount && (i - MaxCGCount) < EventCGList.Count)
            {
                ThumbIcon[i] = (GameObject)Instantiate(thumbPrototype);
                GalleryThumb Thumb = ThumbIcon[i].GetComponent<GalleryThumb>();
                // In that example, slot 10 maps to AllCGList index 3 + 10 - 10 = 3, the first
                // event CG, which keeps thumbnail order and list index in step; event CGs are also
                // passed as GalleryType.CG.
                Thumb.SetImage(aThumb[AllCGList[CGList.Count + i - MaxCGCount]]);
                Thumb.SetNew(EventCGNewList.Contains(EventCGList[i - MaxCGCount]));
                Thumb.SetConfig(this.gameObject, CGList.Count + i - MaxCGCount, this.AllCGList, GlobalEnum.GalleryType.CG);
                this.galleryThumbs.Add(Thumb);
            }
            else
            {
                // Placeholders get no GalleryThumb and are not added to galleryThumbs.
                ThumbIcon[i] = (GameObject)Instantiate(thumbUnknownPrototype);
            }

            Grid.AddChild(ThumbIcon[i].transform);
            ThumbIcon[i].transform.localScale = Vector3.one;
        }
        PageController.instance.EndWaitBeforeAnimate();
        // Two frames pass before the grid is repositioned and the scroll view reset.
        yield return null;
        yield return null;
        Grid.Reposition();
        ScrollView.ResetPosition();

        LoadingPanel.instance.Hide();

        this.MustRender = false;
        
    }

    void OnDestroy()
    {
        instance = null;
    }
}
