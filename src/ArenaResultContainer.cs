using UnityEngine;
using SimpleJSON;

/// <summary>
/// The end of an arena fight. The first Show reports the result to the server; once it has
/// answered, BattleManager.RequestSent lets the win animation's tap through, and that tap's Show
/// opens the container. A loss opens it as soon as the server answers.
/// </summary>
public class ArenaResultContainer : MonoBehaviour
{
	public static ArenaResultContainer instance;

	public GameObject Container;
	public UILabel ResultLabel;

	private bool isSent = false;
	private bool isAnswered = false;
	private string Result;

	void Awake()
	{
		instance = this;
	}

	public void Show(string result)
	{
		Result = result;
		if (!isSent)
		{
			isSent = true;
			RequestHelper.sendRequest(ConfigUrl.ArenaResult, SendRequestComplete, new JSONClass() {
				{"json", new JSONClass() {
					{"enter_id", BattleManager.instance.DungeonEnterID},
					{"result", result},
					{"log", BattleManager.instance.aBattle.ToString()},
					{"lua_version", BattleManager.instance.IOProxy.LuaVersion.ToString()}
				}.ToString()}
			});
		}
		else if (isAnswered)
		{
			Render();
		}
	}

	private void SendRequestComplete(JSONNode data)
	{
		isAnswered = true;
		LoadingPanel.instance.Hide();
		if (BattleManager.instance != null)
		{
			BattleManager.instance.RequestSent = true;
		}
		if (Result == "lose")
		{
			Render();
		}
	}

	private void Render()
	{
		ResultLabel.text = Localization.Get(Result);
		Utils.Show(Container);
	}

	/// <summary>
	/// Back to the arena page.
	/// </summary>
	public void Close()
	{
		SceneController.instance.LoadLevel("Main", "arena");
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}
}
