/*
 * Shows queued modal message boxes one at a time. Show and CheckRarity only append requests to a
 * list; Update takes the first waiting request when no box is open, sets the buttons, texts and
 * callbacks, and plays a scale-in animation. The confirm and cancel paths run the stored callback
 * and then animate the box out, and only when that finishes does the open flag clear so the next
 * request can appear. A static instance gives other objects, such as the yes button, access to the
 * panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MessageBoxPanel : MonoBehaviour
{
    public enum Type
    {
        OK,
        YesNo
    }

    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so it is null while no panel exists.
    /// </summary>
    public static MessageBoxPanel instance;

    public GameObject Overlay;
    public GameObject Container;
    public UILabel Caption;
    public UILabel Message;
    public GameObject OkButton;
    public GameObject YesButton;
    public GameObject NoButton;

    /// <summary>
    /// Gates Update: while true, queued requests wait; it is set when a request is shown and
    /// cleared at the end of the close animation or by CloseAndClean.
    /// </summary>
    [HideInInspector]
    public bool isMessageBoxOpen;
    public Action YesCallback;
    public Action NoCallback;

    private List<MessageBoxInput> Queue = new List<MessageBoxInput>();

    private class MessageBoxInput
    {
        public string head;
        public string body;
        public Type type;
        public Action yesCB;
        public Action noCB;
        public bool isOutline;

        public MessageBoxInput(string _head, string _body, Type _type, Action _yesCb, Action _noCb, bool _isOutline)
        {
            head = _head;
            body = _body;
            type = _type;
            yesCB = _yesCb;
            noCB = _noCb;
            isOutline = _isOutline;
        }
    }

    void Awake()
    {
        instance = this;
        // The container starts at zero scale so nothing is visible until _show scales it up.
        Container.transform.localScale = Vector3.zero;
    }

    // Update is called once per frame
    void Update()
    {
        if (!isMessageBoxOpen)
        {
            if (Queue.Count > 0)
            {
                isMessageBoxOpen = true;
                // Only the first queued item is used; the break right after Remove is what keeps
                // the loop from continuing over a list it has just changed.
                foreach (MessageBoxInput item in Queue)
                {
                    YesCallback = item.yesCB;
                    NoCallback = item.noCB;

                    switch (item.type)
                    {
                        case Type.OK:
                            OkButton.SetActive(true);
                            YesButton.SetActive(false);
                            NoButton.SetActive(false);
                            break;
                        case Type.YesNo:
                            OkButton.SetActive(false);
                            YesButton.SetActive(true);
                            NoButton.SetActive(true);
                            break;
                    }

                    Caption.text = item.head;
                    Message.text = item.body;
                    if (item.isOutline)
                    {
                        Message.color = Color.white;
                        Message.effectStyle = UILabel.Effect.Outline8;
                    }
                    else
                    {
                        Message.color = Color.black;
                        Message.effectStyle = UILabel.Effect.None;
                    }

                    StartCoroutine(_show());

                    Queue.Remove(item);
                    break;
                }
            }
        }
    }

    IEnumerator _show()
    {
        Utils.Show(Overlay, Container);
        // Overshoots to 1.1 over 0.2 seconds, then settles at 1 over 0.1 seconds.
        TweenScale.Begin(Container, 0.2f, Vector3.one * 1.1f);
        yield return new WaitForSeconds(0.2f);
        TweenScale.Begin(Container, 0.1f, Vector3.one);
    }

    public void Show(string body)
    {
        Show(string.Empty, body);
    }

    public void Show(string head, string body)
    {
        Show(head, body, Type.OK);
    }

    public void Show(string head, string body, Type type)
    {
        Show(head, body, type, null);
    }

    public void Show(string head, string body, Type type, Action yesCb)
    {
        Show(head, body, type, yesCb, null);
    }

    public void Show(string head, string body, Type type, Action yesCb, Action noCb)
    {
        Queue.Add(new MessageBoxInput(head, body, type, yesCb, noCb, false));
    }

    public void Show(string head, string body, Type type, Action yesCb, Action noCb, bool isOutline)
    {
        Queue.Add(new MessageBoxInput(head, body, type, yesCb, noCb, isOutline));
    }

    public void CheckRarity(Action cb)
    {
        Queue.Add(new MessageBoxInput(Localization.Get("warning"), Localization.Get("warning_use_high_rarity"), Type.YesNo, cb, null, false));
    }

    public void Close()
    {
        // The cancel callback runs before the close animation starts; a new Show call made from it
        // is queued and appears once this box has closed.
        if (NoCallback != null)
        {
            NoCallback();
        }

        StartCoroutine("_Close");
    }

    IEnumerator _Close()
    {
        SoundManager.SFX.Play(SoundManager.SFX.Cancel, false);

        // Callbacks are cleared at once so a second click during the 0.3 second animation does not
        // run them again; the open flag stays set until the box is hidden.
        if (isMessageBoxOpen)
        {
            YesCallback = null;
            NoCallback = null;
            TweenScale.Begin(Container, 0.1f, Vector3.one * 1.1f);
            yield return new WaitForSeconds(0.1f);

            TweenScale.Begin(Container, 0.2f, Vector3.zero);
            yield return new WaitForSeconds(0.2f);
            isMessageBoxOpen = false;
            Utils.Hide(Overlay, Container);
        }
        else
        {
            Utils.Hide(Overlay, Container);
        }
    }

    public void CallbackRun()
    {
        SoundManager.SFX.Play(SoundManager.SFX.OK);

        if (YesCallback != null)
        {
            YesCallback();
        }

        StartCoroutine("_Close");
    }

    /// <summary>
    /// Drops all queued requests and hides the box immediately, with no animation and without
    /// running either callback.
    /// </summary>
    public void CloseAndClean()
    {
        Queue.Clear();
        YesCallback = null;
        NoCallback = null;
        isMessageBoxOpen = false;
        Utils.Hide(Overlay, Container);
    }

    void OnDestroy()
    {
        instance = null;
    }
}
