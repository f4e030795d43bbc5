using System.Collections;
using UnityEngine;

/// <summary>
/// Loads scenes behind the black cover. On entering "Main" it opens the page the player comes
/// back to: the quest map after a quest, the vortex after an event or a unit quest, the arena
/// after an arena fight, the home page otherwise.
/// </summary>
public class SceneController : MonoBehaviour
{
    public static SceneController instance;
    private bool paused;

    void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public void LoadLevel(string name)
    {
        LoadLevel(name, null);
    }

    public void LoadLevel(string name, string from)
    {
        StartCoroutine(_loadLevel(name, from));
    }

    private IEnumerator _loadLevel(string name, string from)
    {
        // A load asked for while a panel pauses the scene waits until the player is done with it.
        while (paused)
        {
            yield return null;
        }
        if (LoadingPanel.instance)
        {
            LoadingPanel.instance.ShowBlackBlock();
        }
        AsyncOperation async = Application.LoadLevelAsync(name);
        while (!async.isDone)
        {
            yield return null;
        }
        // One frame lets the new scene's objects wake and start.
        yield return null;

        if (name == "Main")
        {
            OpenMainPage(from);
        }
        else if (LoadingPanel.instance)
        {
            LoadingPanel.instance.Hide();
        }
    }

    private void OpenMainPage(string from)
    {
        switch (from == null ? string.Empty : from.ToLower())
        {
            case "quest":
                GameManager.instance.LoadQuestPanel();
                break;
            case "unit_quest":
            case "event":
            case "event_sp":
            case "event_damage_contest":
                GameManager.instance.LoadVortextPanel();
                break;
            case "arena":
                GameManager.instance.LoadArenaPanel();
                break;
            default:
                GameManager.instance.LoadHomePanel();
                break;
        }
    }

    public string CurrentSceneNameGet()
    {
        return Application.loadedLevelName;
    }

    /// <summary>
    /// Called while a full-screen panel (level up, new unit) covers the scene, Resume when it
    /// closes; a scene load asked for in between starts on Resume.
    /// </summary>
    public void Pause()
    {
        paused = true;
    }

    public void Resume()
    {
        paused = false;
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }
}
