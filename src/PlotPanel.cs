using System;
using SimpleJSON;
using UnityEngine;

/// <summary>
/// A story cutscene: its lines come from the server, each touch shows the next one, and the last
/// touch marks the cutscene complete and closes the panel. A credit line runs the credits over the
/// story first. OnDestroyCb runs when it closes.
/// </summary>
public class PlotPanel : MonoBehaviour
{
    public static PlotPanel instance;

    public PlotController Controller;

    [HideInInspector]
    public bool CanClick = false;
    public Action OnDestroyCb = () => { };
    public Action TempCB = () => { };

    private int CutsceneID;
    private bool isEvent;
    private int Index;

    void Awake()
    {
        instance = this;
    }

    public void Init(int id)
    {
        Load(id, false);
    }

    public void InitEvent(int id)
    {
        Load(id, true);
    }

    private void Load(int id, bool _isEvent)
    {
        CutsceneID = id;
        isEvent = _isEvent;
        Index = 0;
        CanClick = false;
        LoadingPanel.instance.ShowSmall();
        RequestHelper.sendRequest(isEvent ? ConfigUrl.GetCutsceneEvent(id) : ConfigUrl.GetCutscene(id), (JSONNode data) =>
        {
            Controller.SetUP(data["plot"]);
            LoadingPanel.instance.Hide();
            CanClick = true;
            Hook();
        });
    }

    public void OnClick()
    {
        if (!CanClick)
        {
            return;
        }
        Index++;
        Hook();
    }

    /// <summary>
    /// Shows the current line, or ends the cutscene after the last one.
    /// </summary>
    public void Hook()
    {
        if (Controller.JSON == null || Index >= Controller.JSON.Count)
        {
            Finish();
            return;
        }
        JSONNode line = Controller.JSON[Index];
        Controller.Render(line);
        if (line["Type"].AsString == "credit")
        {
            // The credits take the touch; when they end, CreditPanel gives it back and shows the next line.
            CanClick = false;
            Index++;
            return;
        }
        Controller.SpeakerName.text = line["name"].AsString;
        Controller.Message.text = line["message"].AsString;
        UpdateBG();
    }

    /// <summary>
    /// Sets the background of the current line, kept from the line before when it names none.
    /// </summary>
    public void UpdateBG()
    {
        if (Controller.JSON == null || Index >= Controller.JSON.Count)
        {
            return;
        }
        string bg = Controller.JSON[Index]["bg"].AsString;
        if (bg != string.Empty)
        {
            Controller.BG.spriteName = bg;
        }
    }

    private void Finish()
    {
        CanClick = false;
        RequestHelper.sendRequest(isEvent ? ConfigUrl.CompleteCutsceneEvent(CutsceneID) : ConfigUrl.CompleteCutscene(CutsceneID), (JSONNode data) =>
        {
            Destroy(gameObject);
        });
    }

    void OnDestroy()
    {
        instance = null;
        OnDestroyCb();
    }
}
