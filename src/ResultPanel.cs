using UnityEngine;

/// <summary>
/// The result screen after a won quest, event or unit quest battle.
/// </summary>
public class ResultPanel : ParentResultPanel
{
	public static ResultPanel instance;

	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}
}
