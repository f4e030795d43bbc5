/*
 * Runs a scrolling notice ticker. Start registers the [img] and [link] tags and, only if notices
 * are enabled, starts a coroutine that loads three prefabs, waits a second and calls Refresh.
 * Refresh clears the container, fetches the notices, splits each text into text, link and image
 * pieces, and places them left to right from half the bar's width. It then tweens the container
 * left past its end, and the tween's finish calls Refresh again, so the ticker loops until the
 * instance is destroyed. Awake separately shows a sync warning child for guest logins.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class NoticeBarController : MonoBehaviour
{
    public static NoticeBarController instance;

    public Transform TextContainer;
    GameObject NoticeImagePrototype;
    GameObject NoticeLabelPrototype;
    GameObject NoticeLinkPrototype;

    /// <summary>
    /// Filled in Start with the keys "image" and "link"; SplitAndAdd reads both, so it cannot run
    /// before Start.
    /// </summary>
    private Dictionary<string, Tag> Tags = new Dictionary<string, Tag>();

    /// <summary>
    /// Cached in Awake so the async notice callback can use Unity's null check on destroyed objects
    /// to tell whether this bar still exists.
    /// </summary>
    GameObject SelfObject;

    /// <summary>
    /// Running x position for the next piece in the container's local space; after layout it also
    /// holds the total strip length used for the tween.
    /// </summary>
    int offset;

    void Awake()
    {
        instance = this;
        SelfObject = gameObject;

        if (PlayerPrefs.GetString("LoginType") == "guest")
        {
            // The FacebookSyncWarning child must exist under TextContainer, because Refresh also
            // relies on it when clearing the container.
            Utils.Show(transform.FindChild("TextContainer/FacebookSyncWarning").gameObject);
        }
        else
        {
            Utils.Hide(transform.FindChild("TextContainer/FacebookSyncWarning").gameObject);
        }
    }

    void Start()
    {
        Tags.Add("image", new Tag("[img]", "[/img]"));
        Tags.Add("link", new Tag("[link]", "[/link]"));

        if (GameManager.instance.GameData.NoticeEnable)
        {
            StartCoroutine(waitAndInit());
        }
    }

    private IEnumerator waitAndInit()
    {
        ResourceRequest requestImage = Resources.LoadAsync<GameObject>("Notice/NoticeImage");
        ResourceRequest requestNotice = Resources.LoadAsync<GameObject>("Notice/NoticeLabel");
        ResourceRequest requestLink = Resources.LoadAsync<GameObject>("Notice/NoticeLink");

        // All three loads are started before any wait, so they proceed together.
        yield return requestImage;
        yield return requestNotice;
        yield return requestLink;

        NoticeImagePrototype = requestImage.asset as GameObject;
        NoticeLabelPrototype = requestNotice.asset as GameObject;
        NoticeLinkPrototype = requestLink.asset as GameObject;

        // Fixed one-second delay before the first layout.
        yield return new WaitForSeconds(1);

        Init();
    }

    void Init()
    {
        // Anchors are resolved once at start rather than every frame, so they do not keep
        // resetting the position the scroll tween moves.
        TextContainer.GetComponent<UIWidget>().updateAnchors = UIRect.AnchorUpdate.OnStart;
        Refresh();
    }

    void Refresh()
    {
        if (TextContainer != null)
        {
            // Resets x to 0 and clears old pieces and the old tween before laying out again. The
            // sync warning is kept.
            TextContainer.localPosition = new Vector3(0, TextContainer.localPosition.y);
            Transform warning = TextContainer.FindChild("FacebookSyncWarning");
            warning.parent = null;
            Utils.RemoveAllChildren(TextContainer, true);
            warning.parent = TextContainer;
            DestroyImmediate(TextContainer.gameObject.GetComponent<TweenPosition>());
        }

        RequestHelper.sendRequest(ConfigUrl.Notice, data =>
        {
            if (SelfObject != null)
            {
                // Layout starts at half of this bar's widget width.
                offset = Mathf.CeilToInt(GetComponent<UIWidget>().width / 2);
                foreach (var item in data.AsArray)
                {
                    var Texts = SplitAndAdd(item["text"].AsString, new List<TextItem>());
                    foreach (var Text in Texts)
                    {
                        switch (Text.Type)
                        {
                            case "image":
                                var NoticeImage = (GameObject)Instantiate(NoticeImagePrototype);
                                // The texture download runs on GameManager's coroutine host, so it
                                // is tied to that object's lifetime rather than this bar's.
                                GameManager.instance.StartCoroutine(LoadImage(Text.Text, NoticeImage.GetComponent<UITexture>()));
                                NoticeImage.transform.parent = TextContainer;
                                NoticeImage.transform.localScale = Vector3.one;
                                NoticeImage.transform.localPosition = new Vector3(offset, 0);
                                // Images advance by a fixed 38 units, while labels and links
                                // advance by their widget width plus 2.
                                offset += 38;
                                break;

                            case "link":
                                var NoticeText = (GameObject)Instantiate(NoticeLinkPrototype);
                                NoticeText.GetComponent<NoticeLink>().SetLink(Text.Text);
                                NoticeText.transform.parent = TextContainer;
                                NoticeText.transform.localScale = Vector3.one;
                                NoticeText.transform.localPosition = new Vector3(offset, 0);
                                offset += NoticeText.GetComponent<UIWidget>().width + 2;
                                break;

                            default:
                            case "text":
                                var NoticeLink = (GameObject)Instantiate(NoticeLabelPrototype);
                                NoticeLink.GetComponent<UILabel>().text = Text.Text;
                                NoticeLink.transform.parent = TextContainer;
                                NoticeLink.transform.localScale = Vector3.one;
                                NoticeLink.transform.localPosition = new Vector3(offset, 0);
                                offset += NoticeLink.GetComponent<UIWidget>().width + 2;
                                break;
                        }
                    }

                    // A 250-unit gap separates consecutive notices.
                    offset += 250;
                }

                Utils.DoNextFrame(() =>
                {
                    if (TextContainer != null)
                    {
                        // Duration scales with strip length. With a bar 800 wide, one 200-wide
                        // label gives offset 400 + 202 + 250 = 852, so the tween lasts 852 / 800 *
                        // 10 = 10.65 seconds and ends at x = -1102.
                        TweenPosition.Begin(TextContainer.gameObject, (float)offset / GetComponent<UIWidget>().width * 10, new Vector3(-(offset + 250), TextContainer.localPosition.y))
                            .SetOnFinished(() =>
                            {
                                // instance is cleared in OnDestroy, so a destroyed bar does not
                                // restart the loop.
                                if (instance != null)
                                {
                                    instance.Refresh();
                                }
                            });
                    }
                });
            }
        });
    }

    /// <summary>
    /// Splits a notice into ordered pieces: text before the first image is split around its first
    /// link, then comes the image URL, then the remainder. The remainder recurses if it holds
    /// another full image tag pair and is otherwise split around one link. Empty pieces are
    /// skipped. For "a[link]b[/link]" the image split gives "", "" and the whole text, so the
    /// pieces are "a" as text and "b" as link.
    /// </summary>
    List<TextItem> SplitAndAdd(string text, List<TextItem> Texts)
    {
        var resultImage = Split(text, Tags["image"].Begin, Tags["image"].End);
        if (!string.IsNullOrEmpty(resultImage[0]))
        {
            var resultLink = Split(resultImage[0], Tags["link"].Begin, Tags["link"].End);
            if (!string.IsNullOrEmpty(resultLink[0]))
            {
                Texts.Add(new TextItem(resultLink[0], "text"));
            }
            if (!string.IsNullOrEmpty(resultLink[1]))
            {
                Texts.Add(new TextItem(resultLink[1], "link"));
            }
            if (!string.IsNullOrEmpty(resultLink[2]))
            {
                Texts.Add(new TextItem(resultLink[2], "text"));
            }
        }

        if (!string.IsNullOrEmpty(resultImage[1]))
        {
            Texts.Add(new TextItem(resultImage[1], "image"));
        }

        if (!string.IsNullOrEmpty(resultImage[2]))
        {
            if (resultImage[2].Contains(Tags["image"].Begin) && resultImage[2].Contains(Tags["image"].End))
            {
                Texts = SplitAndAdd(resultImage[2], Texts);
            }
            else
            {
                var resultLink = Split(resultImage[2], Tags["link"].Begin, Tags["link"].End);
                if (!string.IsNullOrEmpty(resultLink[0]))
                {
                    Texts.Add(new TextItem(resultLink[0], "text"));
                }
                if (!string.IsNullOrEmpty(resultLink[1]))
                {
                    Texts.Add(new TextItem(resultLink[1], "link"));
                }
                if (!string.IsNullOrEmpty(resultLink[2]))
                {
                    Texts.Add(new TextItem(resultLink[2], "text"));
                }
            }
        }

        return Texts;
    }

    /// <summary>
    /// Downloads the URL and assigns the resulting texture to the target once the request
    /// completes.
    /// </summary>
    IEnumerator LoadImage(string url, UITexture Image)
    {
        WWW www = new WWW(url);
        yield return www;

        Image.mainTexture = www.texture;
    }

    /// <summary>
    /// Returns the text before the first from tag, between the tags, and after the first to tag,
    /// with a missing tag counted as index 0. For example "ab[img]u[/img]cd" gives "ab", "u", "cd",
    /// and text with neither tag gives "", "" and the whole text.
    /// </summary>
    string[] Split(string text, string from, string to)
    {
        var resultBeginIndex = text.IndexOf(from);
        var resultBegin = resultBeginIndex + from.Length;
        if (resultBeginIndex < 0)
        {
            resultBeginIndex = 0;
            resultBegin = 0;
        }

        var resultEndIndex = text.IndexOf(to);
        var resultEnd = resultEndIndex + to.Length;
        if (resultEndIndex < 0)
        {
            resultEndIndex = 0;
            resultEnd = 0;
        }

        return new string[] {
                text.Substring(0, resultBeginIndex),
                text.Substring(resultBegin, resultEndIndex - resultBegin),
                text.Substring(resultEnd)
            };
    }

    /// <summary>
    /// Opens the menu if it is not already the current page, removes any PreparePanel, then shows
    /// the player info section.
    /// </summary>
    public void OnClickFBSyncWarning()
    {
        if (Navigation.instance.Current != Navigation.GamePage.Menu)
        {
            MenuPanel.instance.ShowMenu();
        }

        if (PreparePanel.instance != null)
            Destroy(PreparePanel.instance.gameObject);

        MenuPanel.instance.Show(MenuPanel.MenuState.PLAYER_INFO, false);
    }

    void OnDestroy()
    {
        instance = null;
    }

    /// <summary>
    /// Begin and end markers of one tag kind.
    /// </summary>
    struct Tag
    {
        public string Begin;
        public string End;

        public Tag(string begin, string end)
        {
            Begin = begin;
            End = end;
        }
    }

    /// <summary>
    /// Type is "text", "link" or "image"; Refresh treats any other value like text.
    /// </summary>
    struct TextItem
    {
        public string Text;
        public string Type;

        public TextItem(string text, string type)
        {
            Text = text;
            Type = type;
        }
    }
}
