/*
 * Plays a fixed fade sequence and then destroys its own object. Awake zeroes the alpha of the
 * background, logo and message and starts the chain, and each tween's onFinished starts the next
 * step. The background fades in over 3 s, the logo fades in over 5 s and out over 3 s, and the
 * message fades in over 3 s and out over 5 s. One second later the object is destroyed, and
 * OnDestroy re-enables clicks on PlotPanel and calls its Hook.
 */
using UnityEngine;

public class CreditPanel : MonoBehaviour
{
    public UIWidget Message;
    public UISprite Logo;
    public UISprite BG;

    void Awake()
    {
        BG.alpha = 0;
        Logo.alpha = 0;
        Message.alpha = 0;
        Begin();

    }

    void Hide()
    {
        Utils.DoNextSecs(1, delegate
        {
            Destroy(gameObject);
        });
    }

    void OnDestroy()
    {
        PlotPanel.instance.CanClick = true;
        PlotPanel.instance.Hook();
    }

    void Begin()
    {
        //BG
        TweenAlpha tweenAlpha = BG.gameObject.AddComponent<TweenAlpha>();
        tweenAlpha.style = UITweener.Style.Once;
        tweenAlpha.duration = 3f;
        tweenAlpha.from = 0;
        tweenAlpha.to = 1;
        tweenAlpha.onFinished.Add(new EventDelegate(ShowLogo));
        // Both delegates run when the background fade ends, so PlotPanel.UpdateBG runs while the
        // logo starts fading in.
        tweenAlpha.onFinished.Add(new EventDelegate(PlotPanel.instance.UpdateBG));
        tweenAlpha.PlayForward();
    } 
    void ShowLogo()
    {
        //Logo
        TweenAlpha tweenAlpha = Logo.gameObject.AddComponent<TweenAlpha>();
        tweenAlpha.style = UITweener.Style.Once;
        tweenAlpha.duration = 5;
        tweenAlpha.from = 0;
        tweenAlpha.to = 1;
        tweenAlpha.onFinished.Add(new EventDelegate(HideLogo));
        tweenAlpha.PlayForward();
    }

    void HideLogo()
    {
        // Reuses the tween added by ShowLogo, so PlayReverse fades from 1 back to 0. Its callbacks
        // are cleared first; otherwise finishing the reverse would run HideLogo again.
        TweenAlpha tweenAlpha = Logo.GetComponent<TweenAlpha>();
        tweenAlpha.duration = 3;
        tweenAlpha.onFinished.Clear();
        tweenAlpha.onFinished.Add(new EventDelegate(ShowMessage));
        tweenAlpha.PlayReverse();
    }

    void ShowMessage()
    {
        //Message
        TweenAlpha tweenAlpha = Message.gameObject.AddComponent<TweenAlpha>();
        tweenAlpha.style = UITweener.Style.Once;
        tweenAlpha.duration = 3;
        tweenAlpha.from = 0;
        tweenAlpha.to = 1;
        tweenAlpha.onFinished.Add(new EventDelegate(HideMessage));
        tweenAlpha.PlayForward();
    }

    void HideMessage()
    {
        TweenAlpha tweenAlpha = Message.GetComponent<TweenAlpha>();
        tweenAlpha.duration = 5;
        tweenAlpha.onFinished.Clear();
        tweenAlpha.onFinished.Add(new EventDelegate(Hide));
        tweenAlpha.PlayReverse();
    }

}
