/*
 * Switches a panel between an FAQ list and a tips list by fading one scroll view out and the other
 * in, and opens outside links from tip buttons. Each enable sets the buttons to the FAQ state,
 * lays out the FAQ table and both scroll views on the next frame, and loads the tip images in
 * order. Hide drops the loaded sprites, and the next enable loads them again.
 */
using UnityEngine;
using System.Collections;

public class FaqsContainer : MonoBehaviour
{
    public UIScrollView FaqScrollView;
    public UIScrollView TipsInfoScrollView;
    public UITable FaqTable;
    public UIButton FaqButton;
    public UIButton TipsInfoButton;
    public UI2DSprite[] TipsSprite;

    /// <summary>
    /// Indexed by the trailing digit of a tip button's name minus one; an empty entry means that
    /// button opens nothing.
    /// </summary>
    private string[] TipsUrl = new string[] {  
        "https://www.facebook.com/ExamplePageOne" ,
        "https://www.facebook.com/groups/example-group-1",
        "https://www.facebook.com/groups/example-group-2",
        "https://www.facebook.com/groups/example-group-3" ,
        "https://www.facebook.com/groups/example-group-4",
        string.Empty
    };

    /// <summary>
    /// Marks FAQ as the shown tab: its button is disabled and the tips button enabled.
    /// </summary>
    void OnStart()
    {
        FaqButton.isEnabled = false;
        TipsInfoButton.isEnabled = true;
    }

	void OnEnable () 
    {
        OnStart();
        Utils.DoNextFrame(() =>
        {
            FaqTable.Reposition();
            FaqScrollView.ResetPosition();
            TipsInfoScrollView.ResetPosition();
        });
        StartCoroutine(loadImage());
	}

    /// <summary>
    /// Loads tip_link_1, tip_link_2 and so on one at a time, so TipsSprite[0] gets tip_link_1; a
    /// missing resource leaves that sprite null.
    /// </summary>
    IEnumerator loadImage()
    {
        for (int i = 0; i < TipsSprite.Length; ++i)
        { 
            ResourceRequest request = Resources.LoadAsync<Sprite>("TipsAndInfo/tip_link_" + (i + 1));
            yield return request;
            TipsSprite[i].sprite2D = request.asset as Sprite;
        }
        
    }

    public void Hide()
    {
        foreach (UI2DSprite item in TipsSprite)
        {
            if (item)
            {
                item.sprite2D = null;
            }
        }
    }

    public void ShowFaq()
    {
        // Fades only while the tips view is visible (alpha at least 0.1); input stays blocked
        // across both 0.2-second fades, 0.4 seconds in all. The button states are set either way.
        if (TipsInfoScrollView.gameObject.GetComponent<UIPanel>().alpha >= 0.1F)
        {
            LoadingPanel.instance.Block(true);
            TweenAlpha.Begin(TipsInfoScrollView.gameObject, 0.2F, 0);
            Utils.DoNextSecs(0.2F, () =>
            {
                TweenAlpha.Begin(FaqScrollView.gameObject, 0.2F, 1);
                Utils.DoNextSecs(0.2F, () =>
                {
                    LoadingPanel.instance.Block(false);
                });
            });
        }
        FaqButton.isEnabled = false;
        TipsInfoButton.isEnabled = true;
    }

    public void ShowTipsInfo()
    {
        if (FaqScrollView.gameObject.GetComponent<UIPanel>().alpha >= 0.1F)
        {
            LoadingPanel.instance.Block(true);
            TweenAlpha.Begin(FaqScrollView.gameObject, 0.2F, 0); 
            Utils.DoNextSecs(0.2F, () =>
            {
                TweenAlpha.Begin(TipsInfoScrollView.gameObject, 0.2F, 1);
                Utils.DoNextSecs(0.2F, () =>
                {
                    LoadingPanel.instance.Block(false);
                });
            });
        }
        FaqButton.isEnabled = true;
        TipsInfoButton.isEnabled = false;
    }

    public void OpenLink(GameObject TipObj)
    {
        // A button named Tip3 gives index 2, so the name must end in a digit from 1 to 6 to fall
        // inside TipsUrl.
        int btnIndex = int.Parse(TipObj.name.Substring(TipObj.name.Length - 1)) -1 ;
        if (TipsUrl[btnIndex]!=string.Empty)
        {
            SoundManager.SFX.Play(SoundManager.SFX.OK, false);
            Application.OpenURL(TipsUrl[btnIndex]);
        }
    }



}
