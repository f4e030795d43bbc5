/*
 * Exposes one panel through a static instance set on Awake and cleared on destroy; Show and Hide
 * toggle its Container.
 */
using UnityEngine;

public class QuestTutorialPanel : MonoBehaviour {
	public static QuestTutorialPanel instance;
	public GameObject Container;
	public UISprite Village;
	public UISprite Dungeon2;
	
	void Awake()
	{  
		instance = this;
	}
	
	public void Show()
	{
		Utils.Show (Container);
	}

	public void Hide()
	{
		Utils.Hide (Container);
	}
	
	void OnDestroy() {
		instance = null;		
	}
}
