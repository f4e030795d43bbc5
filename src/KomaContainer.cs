/*
 * Builds the koma gallery. Each Show instantiates a scroll panel as this object's child, reads the
 * unlock data, and fills the grid with thumbnails or placeholders, regular slots first and event
 * slots after. Unlock strings carry the page count after an underscore. AllKomaList keeps only the
 * names and AllKomaPageList the counts at the same indices, and both are handed to every thumbnail
 * for GalleryPanel. galleryThumbs is in AllKomaList order. Disabling destroys the scroll panel, so
 * the next Show builds a fresh one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class KomaContainer : MonoBehaviour
{
    int MaxKomaCount;
    int MaxEventKomaCount;
    List<String> KomaList;
    List<String> EventKomaList;
    List<String> AllKomaList;
    List<String> KomaNewList;
    List<String> EventKomaNewList;
    List<int> AllKomaPageList;
    GameObject[] ThumbIcon;
    UIScrollView ScrollView;
    UIGrid Grid;

    [HideInInspector]
    public List<GalleryThumb> galleryThumbs = new List<GalleryThumb>();
    GameObject ThumbPrototype;
    GameObject ThumbUnknownPrototype;

    public static KomaContainer instance;
    void Awake()
    {
        instance = this;
    }

    public void Show()
    {
        LoadingPanel.instance.ShowSmall();
        GameManager.instance.StartCoroutine(Render());
    }

    public void Hide()
    {
        Utils.Hide(this.gameObject);
    }

    IEnumerator Render()
    {

        ResourceRequest request = Resources.LoadAsync<GameObject>("Main/KomaPanel");
        yield return request;
        // A new panel is made on every Show, and OnDisable removes it.
        Transform ScrollViewTrans = ((GameObject)Instantiate(request.asset as GameObject)).transform;

        ScrollViewTrans.parent = this.transform;
        ScrollViewTrans.localScale = Vector3.one;
        ScrollViewTrans.localPosition = Vector3.zero;

        ScrollView = ScrollViewTrans.GetComponent<UIScrollView>();
        ScrollView.panel.SetAnchor(this.gameObject, 0, 0, 0, 0);

        // The grid must be the panel's first child.
        Grid = ScrollViewTrans.GetChild(0).GetComponent<UIGrid>();

        Utils.ClearGrid(Grid);

        galleryThumbs.Clear();

        MaxKomaCount = GameManager.instance.GameData.MaxKoma;
        MaxEventKomaCount = GameManager.instance.GameData.MaxEventKoma;

        KomaList = GameManager.instance.UserObj.KomaUnlock;
        EventKomaList = GameManager.instance.UserObj.EventKomaUnlock;

        // Copied so that the in-place edits below leave KomaList alone; KomaList still holds the
        // suffixed strings, which the new-list checks compare against.
        AllKomaList = new List<String>(KomaList.Merge(EventKomaList));
        AllKomaPageList = new List<int>();
        for (int i = 0; i < AllKomaList.Count; i++)
        {
            // abc_3 gives the name abc and 3 pages, and xyz gives xyz and 1 page. The text after
            // the first underscore must be an integer.
            string[] KomaPathKey = AllKomaList[i].Split('_');
            AllKomaList[i] = KomaPathKey[0].Trim();
            if (KomaPathKey.Length > 1)
            {
                AllKomaPageList.Add(int.Parse(KomaPathKey[1]));
            }
            else
            {
                AllKomaPageList.Add(1);
            }
        }

        KomaNewList = GameManager.instance.UserObj.KomaNew;
        EventKomaNewList = GameManager.instance.UserObj.EventKomaNew;

        ThumbIcon = new GameObject[MaxKomaCount + MaxEventKomaCount];

        // Runs on the game manager, so the build goes on even if this object is disabled partway
        // through.
        GameManager.instance.StartCoroutine(CreateGalleryThumb());
    }

    IEnumerator CreateGalleryThumb()
    {
        // The prototypes are loaded once and reused across Show calls until OnDestroy clears them.
        if (ThumbPrototype == null && ThumbUnknownPrototype == null)
        {
            ResourceRequest requestGalleryThumb = Resources.LoadAsync<GameObject>("Main/Menu/GalleryThumb");
            ResourceRequest requestGalleryUnknown = Resources.LoadAsync<GameObject>("Main/Menu/GalleryUnknown");
            yield return requestGalleryThumb;
            yield return requestGalleryUnknown;
            ThumbPrototype = requestGalleryThumb.asset as GameObject;
            ThumbUnknownPrototype = requestGalleryUnknown.asset as GameObject;
        }


        ImageHelper imageHelper = new ImageHelper();
        Dictionary<string, Sprite> aThumb = new Dictionary<string, Sprite>();
        // Thumbnails are keyed by the stripped name.
        yield return GameManager.instance.StartCoroutine(imageHelper.DownloadAndCache("general/komas.unity3d", AllKomaList, null, (Dictionary<string, Sprite> Sprites) =>
        {
            aThumb = Sprites;
        }));

        // Same slot layout as the CG gallery: regular unlocks from slot 0, event unlocks from
        // MaxKomaCount, placeholders everywhere else.
        for (int i = 0; i < ThumbIcon.Length; i++)
        {
            if (i < KomaList.Count)
            {
                ThumbIcon[i] = (GameObject)Instantiate(ThumbPrototype);
                GalleryThumb Thumb = ThumbIcon[i].GetComponent<GalleryThumb>();
                Thumb.SetImage(aThumb[AllKomaList[i]]);
                Thumb.SetNew(KomaNewList.Contains(KomaList[i]));
                Thumb.SetConfig(this.gameObject, i, this.AllKomaList, GlobalEnum.GalleryType.Koma, this.AllKomaPageList);
                this.galleryThumbs.Add(Thumb);
            }
            else if (i >= MaxKomaCount && (i - MaxKomaCount) < EventKomaList.Count)
            {
                ThumbIcon[i] = (GameObject)Instantiate(ThumbPrototype);
                GalleryThumb Thumb = ThumbIcon[i].GetComponent<GalleryThumb>();
                // Event slot MaxKomaCount + j maps to AllKomaList index KomaList.Count + j; with 4
                // regular unlocks and MaxKoma 8, slot 9 maps to 5.
                Thumb.SetImage(aThumb[AllKomaList[KomaList.Count + i - MaxKomaCount]]);
                Thumb.SetNew(EventKomaNewList.Contains(EventKomaList[i - MaxKomaCount]));
                Thumb.SetConfig(this.gameObject, KomaList.Count + i - MaxKomaCount, this.AllKomaList, GlobalEnum.GalleryType.Koma, this.AllKomaPageList);
                this.galleryThumbs.Add(Thumb);
            }
            else
            {
                ThumbIcon[i] = (GameObject)Instantiate(ThumbUnknownPrototype);
            }

            Grid.AddChild(ThumbIcon[i].transform);
            ThumbIcon[i].transform.localScale = Vector3.one;

        }
        LoadingPanel.instance.Hide();

        yield return null;
        Grid.Reposition();
        PageController.instance.EndWaitBeforeAnimate();
        yield return null;
        yield return null;
        ScrollView.ResetPosition();
    }

    void OnDisable()
    {
        // Removes the panel made by Render, which is the first child.
        Destroy(transform.GetChild(0).gameObject);
    }

    void OnDestroy()
    {
        instance = null;

        ThumbPrototype = null;
        ThumbUnknownPrototype = null;
    }
}
