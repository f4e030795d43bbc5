using UnityEngine;
using SimpleJSON;

/// <summary>
/// The result screen after a won special event battle; it also shows the event points that the
/// win request answered with.
/// </summary>
public class SpecialEventResultPanel : ParentResultPanel
{
	public static SpecialEventResultPanel instance;

	void Awake()
	{
		instance = this;
	}

	/// <summary>
	/// Without an answer (the battle test's fake proxy) the event points stay hidden.
	/// </summary>
	public void RenderEventPoint(JSONNode data)
	{
		if (data == null || data["event_point"] == null)
		{
			Utils.Hide(EventPoint);
			return;
		}
		Utils.Show(EventPoint);
		EventPoint.GetComponentInChildren<UILabel>().text = "+" + Utils.NumberFormat(data["event_point"].AsInt);
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}
}
