/*
 * Runs UI page transitions from a single instance that Awake publishes and OnDestroy clears: whole
 * pages cross-fade, sub-pages slide sideways, and popups shrink away before being destroyed. Every
 * transition blocks input through LoadingPanel while it runs and for BlockTime after. A main-page
 * switch waits until PageLoaded turns true, normally through PageLoadCompleted, so the incoming
 * page must report ready after AnimateMainPage is called or the switch keeps waiting with input
 * blocked. Forward slides are held the same way while StartWaitBeforeAnimate has cleared isFinish,
 * until EndWaitBeforeAnimate sets it again.
 */
using UnityEngine;
using System;
using System.Collections;

public class PageController : MonoBehaviour {

  public static PageController instance;

  public float AnimationTime;
  /// <summary>
  /// Extra seconds input stays blocked after a transition ends.
  /// </summary>
  private float BlockTime = 0.3f;

  private GameObject CurrentPage;

  [HideInInspector]
  public bool PageLoaded = false;

  /// <summary>
  /// Starts true, so forward slides run at once unless a caller opens the wait with
  /// StartWaitBeforeAnimate.
  /// </summary>
  private bool isFinish = true;

  void Awake() {
    instance = this;
  }

  public void AnimateMainPage(GameObject NextPage) {
    AnimateMainPage(NextPage, () => {});
  }
  public void AnimateMainPage(GameObject NextPage, Action cb) {
    StartCoroutine(_animateMainPage(NextPage, cb));
  }

  private IEnumerator _animateMainPage(GameObject NextPage, Action cb) {
    LoadingPanel.instance.Block(true);
    // Reset before waiting, so a ready signal from an earlier page can't skip this wait;
    // PageLoadCompleted has to come after this point.
    PageLoaded = false;
    // The small loader appears only when a page is being replaced, not for the very first page.
    if (CurrentPage != null) {
      LoadingPanel.instance.ShowSmall();
    }
    // The home panel keeps its alpha, so it stays visible while loading; every other page starts
    // invisible and fades in below.
    if (NextPage.name != "HomePanel(Clone)") {
      NextPage.GetComponent<UIPanel>().alpha = 0f;
    }
    NextPage.GetComponent<UIPanel>().depth = 3;
    float waitTime = 0f;
    while (!PageLoaded) {
      waitTime += Time.deltaTime;
      yield return null;
    }

    // The old page and navigation fade out together; the next page gets its depth and fade only
    // after that finishes.
    if (CurrentPage) {
      TweenAlpha.Begin(CurrentPage, AnimationTime, 0f).method = UITweener.Method.EaseOut;
      TweenAlpha.Begin(Navigation.instance.Container, AnimationTime, 0f).method = UITweener.Method.EaseOut;
      yield return new WaitForSeconds(AnimationTime);
      if (CurrentPage && CurrentPage.name == "MenuPanel" && NextPage.name != "HomePanel(Clone)") {
        MenuPanel.instance.HideAllController();
      }
    }

    // Final stacking is old page 3, navigation 4, new page 5, so the new page covers navigation;
    // for pages outside the branch below, navigation is then raised to 6 and faded in on top.
    if (CurrentPage != null) {
      CurrentPage.GetComponent<UIPanel>().depth = 3;
    }
    Navigation.instance.panel.depth = 4;
    NextPage.GetComponent<UIPanel>().depth = 5;
    TweenAlpha.Begin(NextPage, AnimationTime, 1f).method = UITweener.Method.EaseOut;
    // Home, quest and vortex pages leave navigation at depth 4, under the page, and don't fade it
    // in.
    if (NextPage.name == "HomePanel(Clone)" || NextPage.name == "QuestPanel(Clone)" || NextPage.name == "VortexPanel(Clone)") {

    } else {
      Navigation.instance.panel.depth = 6;
      Utils.Show(Navigation.instance.Container);
      TweenAlpha.Begin(Navigation.instance.Container, AnimationTime, 1f).method = UITweener.Method.EaseOut;
    }
    CurrentPage = NextPage;
    yield return new WaitForSeconds(AnimationTime);
    // Home and quest hide navigation once the fade-in ends. With AnimationTime 0.4 the sequence
    // after loading is a 0.4 s fade-out, a 0.4 s fade-in, cb, one frame, loader hidden, then 0.3 s
    // more before input unblocks.
    if (NextPage.name == "HomePanel(Clone)" || NextPage.name == "QuestPanel(Clone)") {
      Navigation.instance.Hide();
    }
    cb();
    yield return null;
    LoadingPanel.instance.Hide();
    yield return new WaitForSeconds(BlockTime);
    LoadingPanel.instance.Block(false);
  }

  public void StartWaitBeforeAnimate() {
    isFinish = false;
  }

  public void EndWaitBeforeAnimate() {
    isFinish = true;
  }

  /// <summary>
  /// Fades obj out, runs CB while it is invisible so content can change unseen, then fades it back
  /// in; unlike the other transitions it doesn't block input.
  /// </summary>
  public void AnimateInnerPage(GameObject obj, Action CB) {
    TweenAlpha.Begin(obj, AnimationTime, 0f);
    Utils.DoNextSecs(AnimationTime, () => {
      CB();
      TweenAlpha.Begin(obj, AnimationTime, 1f);
    });
  }

  public void AnimateSubPageForword(GameObject From, GameObject To) {
    StartCoroutine(_animateSubPageForword(From, To, () => {}, () => {}));
  }

  public void AnimateSubPageForword(GameObject From, GameObject To, Action BeforeCB, Action AfterCB) {
    StartCoroutine(_animateSubPageForword(From, To, BeforeCB, AfterCB));
  }

  private IEnumerator _animateSubPageForword(GameObject From, GameObject To, Action BeforeCB, Action AfterCB) {
    while (!isFinish) {
      yield return null;
    }
    Transform FromTransform = From.transform;
    Transform ToTransform = To.transform;
    float tempX = FromTransform.localPosition.x;
    LoadingPanel.instance.Block(true);
    int offset;
    // Slide distance is the outgoing page's width plus 100: a 720-wide widget gives 820, so From
    // ends at x -820 and To starts at x 820. With neither a UIWidget nor a UIPanel the offset is 0
    // and only the fade shows.
    if (From.GetComponent<UIWidget>() != null) {
      UIWidget _uiWidget = From.GetComponent<UIWidget>();
      offset = _uiWidget.width + 100;
    } else if (From.GetComponent<UIPanel>() != null) {
      UIPanel _uiPanel = From.GetComponent<UIPanel>();
      offset = (int)_uiPanel.width + 100;
    } else {
      offset = 0;
    }
    // Zero-length tweens snap both pages to their start positions; the one-frame yield lets them
    // land before the real slides begin.
    TweenPosition.Begin(From, 0f, new Vector3(0f, FromTransform.localPosition.y));
    TweenPosition.Begin(To, 0f, new Vector3(offset, ToTransform.localPosition.y));
    yield return null;
    

    Utils.Show(To);

    UIWidget ToWidget = To.GetComponent<UIWidget>();
    if (ToWidget != null) {
      ToWidget.alpha = 1;
    } else {
      UIPanel ToPanel = To.GetComponent<UIPanel>();
      if (ToPanel != null) {
        ToPanel.alpha = 1;
      }
    }

    TweenPosition _tweenPositionFrom = TweenPosition.Begin(From, AnimationTime, new Vector3(-offset, FromTransform.localPosition.y));
    _tweenPositionFrom.method = UITweener.Method.EaseOut;
    TweenPosition _tweenPositionTo = TweenPosition.Begin(To, AnimationTime, new Vector3(0f, ToTransform.localPosition.y));
    _tweenPositionTo.method = UITweener.Method.EaseOut;

    // To starts just under full opacity and fades to 1 while it slides.
    if (ToWidget != null) {
      ToWidget.alpha = 0.95f;
      TweenAlpha.Begin(To, AnimationTime, 1f).method = UITweener.Method.EaseOut;
    } else {
      UIPanel ToPanel = To.GetComponent<UIPanel>();
      if (ToPanel != null)
      {
        ToPanel.alpha = 0.95f;
        TweenAlpha.Begin(To, AnimationTime, 1f).method = UITweener.Method.EaseOut;
      }
    }
    BeforeCB();
    yield return new WaitForSeconds(AnimationTime);
    AfterCB();

    // After the slide, From is snapped back to x 0 and hidden so it sits in place when next shown.
    _tweenPositionFrom = TweenPosition.Begin(From, 0f, new Vector3(0f, FromTransform.localPosition.y));
    Utils.Hide(From);
    yield return new WaitForSeconds(BlockTime);

    LoadingPanel.instance.Block(false);
  }

  public void AnimateSubPageBackword(GameObject From, GameObject To, Action BeforeCB, Action AfterCB) {
    StartCoroutine(_animateSubPageBackword(new GameObject[]{From}, To, BeforeCB, AfterCB));
  }

  public void AnimateSubPageBackword(GameObject[] From, GameObject To, Action BeforeCB, Action AfterCB) {
    StartCoroutine(_animateSubPageBackword(From, To, BeforeCB, AfterCB));
  }

  private IEnumerator _animateSubPageBackword(GameObject[] From, GameObject To, Action BeforeCB, Action AfterCB) {
    TweenPosition[] _tweenPositionFrom = new TweenPosition[From.Length];
    LoadingPanel.instance.Block(true);
    int i = 0;
    // The offset comes from the first outgoing page's UIWidget only, so From[0] needs one; every
    // outgoing page moves right by that same distance while To comes in from the left.
    int offset = From[0].GetComponent<UIWidget>().width + 100;
    for (i=0; i<From.Length; i++) {
      _tweenPositionFrom[i] = TweenPosition.Begin(From[i], 0f, new Vector3(0f, From[i].transform.localPosition.y));
    }
    TweenPosition.Begin(To, 0f, new Vector3(-offset, To.transform.localPosition.y));
    yield return null;
    // The snap tweens are destroyed after their frame, so the TweenPosition.Begin calls below
    // attach fresh ones for the slide.
    for (i=0; i<_tweenPositionFrom.Length; i++) {
      DestroyImmediate(_tweenPositionFrom[i]);
    }

    Utils.Show(To);

    for (i=0; i<From.Length; i++) {
      // Outgoing pages already destroyed are skipped when the slide starts.
      if (From[i]) {
        _tweenPositionFrom[i] = TweenPosition.Begin(From[i], AnimationTime, new Vector3(offset, From[i].transform.localPosition.y));
        _tweenPositionFrom[i].method = UITweener.Method.EaseOut;
      }
    }
    TweenPosition _tweenPositionTo = TweenPosition.Begin(To, AnimationTime, new Vector3(0f, To.transform.localPosition.y));
    _tweenPositionTo.method = UITweener.Method.EaseOut;
    UIWidget ToWidget = To.GetComponent<UIWidget>();
    if (ToWidget != null) {
      ToWidget.alpha = 0.95f;
      TweenAlpha.Begin(To, AnimationTime, 1f).method = UITweener.Method.EaseOut;
    } else {
      UIPanel ToPanel = To.GetComponent<UIPanel>();
      if (ToPanel != null)
      {
        ToPanel.alpha = 0.95f;
        TweenAlpha.Begin(To, AnimationTime, 1f).method = UITweener.Method.EaseOut;
      }
    }
    BeforeCB();
    yield return new WaitForSeconds(AnimationTime);
    AfterCB();
    // Opacity is set to exactly 1 once the slide and AfterCB are done.
    if (ToWidget != null) {
      ToWidget.alpha = 1;
    } else {
      UIPanel ToPanel = To.GetComponent<UIPanel>();
      if (ToPanel != null) {
        ToPanel.alpha = 1;
      }
    }

    for (i=0; i<From.Length; i++) {
      _tweenPositionFrom[i] = TweenPosition.Begin(From[i], 0f, new Vector3(0f, From[i].transform.localPosition.y));
      Utils.Hide(From[i]);
    }
    
    yield return new WaitForSeconds(BlockTime);
    LoadingPanel.instance.Block(false);
  }

  public void Close(GameObject obj, GameObject Container) {
    LoadingPanel.instance.Block(true);
    // Pops Container to 1.1 times the grid scale over 0.1 s, shrinks it to zero over 0.25 s, then
    // unblocks input and destroys obj, which may be a different object from Container.
    TweenScale.Begin(Container, 0.1f, Vector3.one * GameManager.instance.getGridScaleY * 1.1f).method = UITweener.Method.EaseOut;
    Utils.DoNextSecs(0.1f, () => {
      TweenScale.Begin(Container, 0.25f, Vector3.zero).method = UITweener.Method.EaseOut;
      Utils.DoNextSecs(0.25f, () => {
        LoadingPanel.instance.Block(false);
        Destroy(obj);
      });
    });
  }

  /// <summary>
  /// Releases the wait in a running main-page switch.
  /// </summary>
  public void PageLoadCompleted() {
    PageLoaded = true;
  }

  void OnDestroy() {
    instance = null;
  }

}
