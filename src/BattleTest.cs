using UnityEngine;

/// <summary>
/// Root of the battle test scene. While it is present, unit particles are parented to its Center
/// instead of the battle's unit container.
/// </summary>
public class BattleTest : MonoBehaviour
{
	public static BattleTest instance;

	public Transform Center;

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
