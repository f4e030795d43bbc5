using SimpleJSON;
using UnityEngine;

public class PlotController : MonoBehaviour
{
	public JSONArray JSON;

	public UILabel SpeakerName;

	public UILabel Message;

	public UISprite Left, Center, Right, BG;

	public void SetUP(JSONNode data)
	{
		JSON = data.AsArray;
	}

	/// <summary>
	/// "chat" draws nothing yet; "credit" loads the credits over the story; other types throw, and
	/// the message shows JSON[0] rather than the type.
	/// </summary>
	public void Render(JSONNode data)
	{
		switch ((string)data["Type"])
		{
		case "chat":
			break;
		case "credit":
			Utils.InstantiateEasy(PlotPanel.instance.gameObject, "Quest/CreditPanel", (GameObject Panel) => {
				Panel.GetComponent<UIPanel>().depth = PlotPanel.instance.GetComponent<UIPanel>().depth + 1;
			});
			break;
		default:
			throw new UnityException("Undefined Type:" + (string)JSON[0]);
		}
	}
}
