using UnityEngine;
using SimpleJSON;

/// <summary>
/// The damage contest's home page above its quest list.
/// </summary>
public class DamageContestController : MonoBehaviour
{
	public GameObject homeContainer;

	public void RenderHome(JSONNode data) {
		VortexPanel.instance.currentState = VortexPanel.VortexState.DamageContestHome;
		Utils.Show(homeContainer);
	}
}
