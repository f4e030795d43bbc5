/*
 * Full-screen viewer for one gallery item: either a single CG image, or a stack of koma pages with
 * pinch zoom. SetPathKey must be called before Show, because Show reads the stored type to choose
 * the container and the load path. Loading ends with a fade-in and a single call of the callback
 * given to Show. NextCG and PrevCG step through the shared list and wrap around. Viewing an item
 * clears its thumbnail's new marker and, for items still listed as new, sends a seen request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GalleryPanel : MonoBehaviour
{
    public UI2DSprite Image;
    public GameObject CgContainer;
    public GameObject KomaContainerObject;
    public UITable KomaTable;
    public UIScrollView KomaScrollView;
    public Transform KomaGroupButton;
    public GameObject CgGroupButton;

    int CurrentIndex;
    List<String> CGList;
    List<int> PageList;
    GlobalEnum.GalleryType CurrentType;
    Action showCB;

    float animateTime = 0.1f;

    float currentScale = 1;

    // Use this for initialization
    void Start()
    {
        BringToTop();
    }


    /// <summary>
    /// Pinch zoom for koma pages. difference is positive when the fingers move closer: a previous
    /// distance of 250 and a current one of 200 give 0.5, so the scale drops by 0.5. The result is
    /// clamped between 1 and 2.
    /// </summary>
    void Update()
    {

        if (Input.touchCount == 2)
        {
            Touch touchZero = Input.GetTouch(0);
            Touch touchOne = Input.GetTouch(1);

            Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
            Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;

            float prevMagnitude = (touchZeroPrevPos - touchOnePrevPos).magnitude;
            float currentMagnitude = (touchZero.position - touchOne.position).magnitude;

            float difference = (prevMagnitude - currentMagnitude) * 0.01f;

            float beforeScale = currentScale;
            currentScale = Mathf.Min(2, Mathf.Max(1, currentScale - difference));

            if (beforeScale != currentScale)
            {
                var childs = KomaTable.GetChildList();
                foreach (var item in childs)
                {
                    // Matches only the instantiated page prefabs, so the group button added to the
                    // same table keeps its size.
                    if (item.name == "KomaObject(Clone)")
                    {
                        item.localScale = Vector3.one * currentScale;
                    }
                }
                KomaTable.Reposition();
            }


        }
    }

    /// <summary>
    /// Places this panel one depth above the header/footer panel, and the koma scroll view one
    /// above that.
    /// </summary>
    void BringToTop()
    {
        int depth = HeaderFooterPanel.instance.GetComponent<UIPanel>().depth;
        this.gameObject.GetComponent<UIPanel>().depth = depth + 1;
        KomaScrollView.panel.depth = depth + 2;
    }

    public void Show(Action cb)
    {
        this.showCB = cb;

        // Starts hidden; the load coroutine fades it to 1 once the content is in place.
        this.gameObject.GetComponent<UIPanel>().alpha = 0;
        SoundManager.SFX.Play(SoundManager.SFX.OK, false);

        if (CurrentType == GlobalEnum.GalleryType.CG)
        {
            Utils.Show(CgContainer);
            Utils.Hide(KomaContainerObject);
        }
        else
        {
            Utils.Hide(CgContainer);
            Utils.Show(KomaContainerObject);
        }
        LoadImage();

    }


    public void Hide()
    {
        Utils.TweenHide(this.gameObject, animateTime, true);
        SoundManager.SFX.Play(SoundManager.SFX.Cancel, false);
    }

    /// <summary>
    /// index is a position in allList; pageList gives the page count for each entry and is empty
    /// for CGs.
    /// </summary>
    public void SetPathKey(int index, List<String> allList, List<int> pageList, GlobalEnum.GalleryType type)
    {
        CurrentIndex = index;
        CGList = allList;
        CurrentType = type;
        PageList = pageList;
    }

    public void LoadImage()
    {
        LoadImage(true);
    }

    /// <summary>
    /// true shows the small loader used on first open; false shows a black block, used when
    /// stepping between items.
    /// </summary>
    public void LoadImage(bool isShowLoadingSmall)
    {
        if (isShowLoadingSmall)
            LoadingPanel.instance.ShowSmall();
        else
            LoadingPanel.instance.ShowBlackBlock();

        if (CurrentType == GlobalEnum.GalleryType.CG)
            StartCoroutine(LoadCG());
        else
            StartCoroutine(LoadKoma());
    }

    public void TriggerUI()
    {
        if (CgGroupButton.activeSelf)
            Utils.TweenHide(CgGroupButton, animateTime);
        else
            Utils.TweenShow(CgGroupButton, animateTime);
    }

    public void NextCG()
    {
        SoundManager.SFX.Play(SoundManager.SFX.Menu);
        // Wraps around: with 5 entries, index 4 goes to 0.
        if (CurrentIndex + 1 <= CGList.Count - 1)
        {
            CurrentIndex++;
        }
        else
        {
            CurrentIndex = 0;
        }

        LoadImage(false);
    }

    public void PrevCG()
    {
        SoundManager.SFX.Play(SoundManager.SFX.Menu);
        if (CurrentIndex - 1 >= 0)
        {
            CurrentIndex--;
        }
        else
        {
            // From index 0 this goes to the last entry.
            CurrentIndex = CGList.Count - 1;
        }

        LoadImage(false);
    }

    IEnumerator LoadCG()
    {
        // Uses the CG gallery's thumbnail list, whose order matches the indices of CGList.
        GalleryContainer.instance.galleryThumbs[CurrentIndex].SetNew(false);


        ImageHelper imageHelper = new ImageHelper();
        yield return StartCoroutine(imageHelper.DownloadAndCache("cg/" + CGList[CurrentIndex] + ".unity3d", new List<string>() { CGList[CurrentIndex] }, (aSprite) =>
        {

            // The seen request is sent only while the CG is in either new list.
            if (GameManager.instance.UserObj.CGNew.Contains(CGList[CurrentIndex]) || GameManager.instance.UserObj.EventCGNew.Contains(CGList[CurrentIndex]))
            {
                RequestHelper.sendRequest(ConfigUrl.GetUserSeenCG(CGList[CurrentIndex]));
            }

            Image.sprite2D = aSprite[CGList[CurrentIndex]];
            // Hiding the loader, the fade-in and the one-time callback all run on the next frame.
            Utils.DoNextFrame(() =>
            {
                LoadingPanel.instance.Hide();
                TweenAlpha.Begin(this.gameObject, animateTime * 2, 1);
                if (showCB != null)
                {
                    showCB();
                }
                showCB = null;
            });
        }));
    }

    List<GalleryThumb> galleryThumbs
    {
        get
        {
            // Koma thumbnails are found through whichever page opened the viewer; any other page
            // yields null.
            switch (Navigation.instance.Current)
            {
                case Navigation.GamePage.Menu:
                    return KomaContainer.instance.galleryThumbs;
                case Navigation.GamePage.Vortex:
                    return VortexPanel.instance.vortexContainer.galleryThumbs;
                case Navigation.GamePage.Quest:
                    return QuestPanel.instance.mapController.galleryThumbs;
                default:
                    return null;
            }
        }
    }

    IEnumerator LoadKoma()
    {
        galleryThumbs[CurrentIndex].SetNew(false);
 
        KomaScrollView.ResetPosition();
        Transform scrollViewTrans = KomaScrollView.transform;
        // The group button is moved out of the table before the table is cleared, and added back
        // after the last page so it sits below the pages.
        KomaGroupButton.parent = scrollViewTrans;

        Utils.ClearTable(KomaTable);
        ResourceRequest request = Resources.LoadAsync<GameObject>("Main/Menu/KomaObject");
        yield return request;
        GameObject KomaPrefab = request.asset as GameObject;

        // An entry abc with 3 pages loads abc_1, abc_2 and abc_3, while a one-page entry loads abc
        // with no suffix. The pages load one after another.
        for (int i = 0; i < PageList[CurrentIndex]; i++)
        {
            GameObject KomaObj = (GameObject)Instantiate(KomaPrefab);
            UITexture KomaImage = KomaObj.gameObject.GetComponent<UITexture>();
            KomaObj.gameObject.GetComponent<UIDragScrollView>().scrollView = KomaScrollView;

            KomaTable.AddChild(KomaObj.transform);

            string pathKey = CGList[CurrentIndex];

            if (PageList[CurrentIndex] > 1)
            {
                pathKey += "_" + (i + 1);
            }
            WWW www = new WWW(ConfigGame.AssetUrl + "koma/" + pathKey.Trim() + ".png");
            yield return www;

            if (string.IsNullOrEmpty(www.error))
            {
                KomaImage.mainTexture = www.texture;
                KomaImage.MakePixelPerfect();
                KomaTable.Reposition();
            }
            else
            {
                // A failed page closes the viewer, and the callback from Show is never called.
                Debug.LogError("Cannot load koma image error: " + www.error + " \nURL: " + www.url);
                LoadingPanel.instance.Hide();
                Hide();
                yield break;
            }
        }

        String fullPathKey;
        // Rebuilds the unlock key in the form the user data stores it, for example abc_3 for three
        // pages, to check it against the new lists.
        if (PageList[CurrentIndex] > 1)
            fullPathKey = CGList[CurrentIndex] + "_" + PageList[CurrentIndex];
        else
            fullPathKey = CGList[CurrentIndex];

        if (GameManager.instance.UserObj.KomaNew.Contains(fullPathKey) || GameManager.instance.UserObj.EventKomaNew.Contains(fullPathKey))
        {
            RequestHelper.sendRequest(ConfigUrl.GetUserSeenKoma(fullPathKey));
        }

        KomaTable.AddChild(KomaGroupButton);
        KomaGroupButton.localScale = Vector3.one;

        yield return null;
        KomaScrollView.ResetPosition();
        LoadingPanel.instance.Hide();
        TweenAlpha.Begin(this.gameObject, animateTime * 2, 1);
        if (showCB != null)
        {
            showCB();
        }
        showCB = null;

    }

    void OnDestroy()
    {
        // Refreshes the koma badges on whichever of these panels exists, using the counts of new
        // komas.
        if (VortexPanel.instance)
            VortexPanel.instance.vortexContainer.KomaNotificationIcon.SetActive(GameManager.instance.UserObj.KomaNew.Count + GameManager.instance.UserObj.EventKomaNew.Count > 0);

        if (QuestPanel.instance)
            QuestPanel.instance.mapController.KomaNotificationIcon.SetActive(GameManager.instance.UserObj.KomaNew.Count + GameManager.instance.UserObj.EventKomaNew.Count > 0);

        // Drops the sprite reference before unloading unused assets.
        Image.sprite2D = null;
        Resources.UnloadUnusedAssets();
    }

}
