/*
 * Shows only the first tutorial page on enable; Show switches to one given page.
 */
using UnityEngine;

public class BattleTutorialContainer : MonoBehaviour
{
	public GameObject[] Tutorials;

	private void OnEnable()
	{
		Utils.Show(Tutorials);
		Show(Tutorials[0]);
	}

	public void Show(GameObject Tutorial)
	{
		Utils.Hide(Tutorials);
		Utils.Show(Tutorial);
	}
}
