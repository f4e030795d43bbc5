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
	/// Only "chat" is accepted, and it draws nothing yet; other types throw, and the message shows
	/// JSON[0] rather than the type.
	/// </summary>
	private void Render(JSONNode data)
	{
		switch ((string)data["Type"])
		{
		case "chat":
			break;
		default:
			throw new UnityException("Undefined Type:" + (string)JSON[0]);
		}
	}
}
