/*
 * Runs a Unity UI panel that shows up to five equipped emblems and lets the player pick among
 * owned emblems, then saves the pick to the server. OnEnable and UpdateEquipedEmblem rebuild the
 * equipped and owned lists from GameManager's user object, then a coroutine downloads a sprite
 * bundle per equipped emblem and fills the slots. ShowEmblemList builds the grid and slides to the
 * select page, where Select only edits the local equipped list. Done sends that list, and on
 * success stores it on the user and reloads. The Main or Select state decides whether Back slides
 * back or closes the panel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using System;
using System.Linq;

public class EmblemPanel : MonoBehaviour
{
	/// <summary>
	/// Set in Awake and cleared in OnDestroy.
	/// </summary>
	public static EmblemPanel instance;

	public GameObject Container;
	public GameObject Background;
	public GameObject MainContainer;
	public GameObject SelectEmblemContainer;

	public UIWidget NavigationContainer;
	public UILabel NavigationLabel;
	public UIWidget ActionBarWidget;

	public GameObject ItemPrototype;

	public UIScrollView ScrollView;
	public UIGrid Grid;

	public UISprite[] EmblemSprite;
	public UI2DSprite[] EmblemImage;
	public GameObject[] TapHere;
	public ImageHelper imageHelper;

	private float animateTime = 0.1f;
	private List<Item> ownedEmblemList;
	/// <summary>
	/// Working selection that Select edits directly. UpdateEmblemData replaces it, so any unsaved
	/// toggles are lost whenever the data is rebuilt.
	/// </summary>
	private List<Item> equipedEmblemList = new List<Item>();
	private State currentState;
	private GameObject currentGameObject;

	/// <summary>
	/// RenderEquipedEmblem looks up Data.Rarity here, so only rarities 1 to 3 have a background
	/// sprite.
	/// </summary>
	private Dictionary<int, string> emblemBg = new Dictionary<int, string>() {
		{1, "emblem_bg_bronze"},
		{2, "emblem_bg_silver"},
		{3, "emblem_bg_gold"}
	};

	void Awake()
	{
		instance = this;
		GetComponent<UIPanel>().SetAnchor(GameManager.instance.GetReference());

		Utils.Hide(Container);

		// GetInt returns 0 when the pref is unset, so the screen is logged unless the pref holds
		// another value.
		if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0) {
			GoogleAnalyticsV4.instance.LogScreen("Emblem");
		}
	}

	private void UpdateEmblemData()
	{
		// Emblem holds storage keys into OItem.Items. Keys with no item, or whose item is not an
		// emblem, are skipped. The ID sort makes slot order follow emblem ID rather than equip
		// order.
		equipedEmblemList = new List<Item>();
		for (int i = 0; i < GameManager.instance.UserObj.Emblem.Count; i++)
		{
			if(GameManager.instance.UserObj.OItem.Items.ContainsKey(GameManager.instance.UserObj.Emblem[i].AsString)) {
				var item = GameManager.instance.UserObj.OItem.Items[GameManager.instance.UserObj.Emblem[i].AsString];
				if(item.Type == GlobalEnum.ItemType.EMBLEM ) {
					equipedEmblemList.Add(item);
				}
			}
		}
		equipedEmblemList.Sort(delegate(Item a, Item b) {
			return a.ID.CompareTo(b.ID);
		});
		// May hold several copies with the same ID; RenderEmblemList shows one row per ID.
		ownedEmblemList = GameManager.instance.UserObj.OItem.ListByType(GlobalEnum.ItemType.EMBLEM);
		ownedEmblemList.Sort(delegate(Item a, Item b) {
			return a.ID.CompareTo(b.ID);
		});
	}

	public void OnEnable()
	{
		var mainWidget = GameObject.FindGameObjectWithTag("StatusBarBackground").transform;
		NavigationContainer.bottomAnchor.Set(mainWidget, 0f, 0f);
		NavigationContainer.topAnchor.Set(mainWidget, 0f, 0f);

		var menuTransform = GameObject.FindGameObjectWithTag("MenuBarContainerBackground").transform;
		ActionBarWidget.bottomAnchor.Set(menuTransform, 1f, 0f);

		// Calls both halves of the back transition directly, resetting to Main without an
		// animation.
		UpdateEquipedEmblem();
		AnimateSelectToMainBefore();
		AnimateSelectToMainAfter();
	}

	public void UpdateEquipedEmblem() {
		UpdateEmblemData();
		GameManager.instance.StartCoroutine(LoadEquipEmblem ());
	}

	IEnumerator LoadEquipEmblem()
	{
		LoadingPanel.instance.ShowSmall ();
		Dictionary<string, Sprite> Sprites = new Dictionary<string, Sprite>();
		foreach( Item emblem in equipedEmblemList ){
			// For example, a name "Fire Star" gives the bundle "emblem/fire_star.unity3d" and the
			// codename "fire_star".
			var bundleUrl = "emblem/" + emblem.Name.ToLower().Replace( ' ', '_' ) + ".unity3d";
			var codename = emblem.Name.ToLower().Replace( ' ', '_' );
			// The yield waits for each download in turn. The callback keeps the first sprite per
			// codename, so equipped emblems sharing a name share one entry.
			yield return GameManager.instance.StartCoroutine( imageHelper.DownloadAndCache( bundleUrl, codename, sprites => {
				if( !Sprites.ContainsKey( codename ) ){
					Sprites.Add( codename, sprites[codename] );
				}
			} ) );
		}
		LoadingPanel.instance.Hide();
		RenderEquipedEmblem( Sprites );
	}

	private void RenderEquipedEmblem( Dictionary<string, Sprite> Sprites ){
		Utils.Show(Container);
		Utils.Show(Background);
		// i ends as the number of filled slots, and slots from i to 4 are cleared.
		int i = 0;
		foreach( Item emblem in equipedEmblemList ){
			EmblemSprite[i].spriteName = emblemBg[emblem.Data.Rarity];
			EmblemImage[i++].sprite2D = Sprites[emblem.Name.ToLower().Replace(' ', '_')];
		}
		for (int j = i ; j < 5 ; j++)
		{
			EmblemSprite[j].spriteName = string.Empty;
			EmblemImage[j].sprite2D = null;
		}
		Utils.Hide(TapHere);
		// Only the first empty slot gets the prompt, e.g. three equipped shows TapHere[3]. With
		// five equipped none is shown.
		if( i < 5 ){ Utils.Show(TapHere[i]); }
	}

	public void ShowAllEmblemList() {
		ShowEmblemList (null);
	}

	public void ShowEmblemList(GameObject item)
	{
		RenderEmblemList();

		PageController.instance.AnimateSubPageForword(MainContainer
			, SelectEmblemContainer
			, () => { AnimateMainToSelectBefore(); }, () => { AnimateMainToSelectAfter(); }
		);

		// Opening the list clears the new-emblem markers both locally and on the server.
		if( GameManager.instance.UserObj.NewEmblem.Count > 0 ){
			GameManager.instance.UserObj.NewEmblem = new List<string>();
			RequestHelper.sendRequest( ConfigUrl.ClearNewEmblem );
		}
	}

	private void RenderEmblemList()
	{
		// Holds the IDs already given a row, so each ID gets a single row.
		List<int> listedItem = new List<int>();
		Utils.ClearGrid(Grid);
		for (int i = 0; i < ownedEmblemList.Count; i++)
		{
			var item = ownedEmblemList[i];
			if (listedItem.Contains(item.ID))
			{
				continue;
			}
			listedItem.Add(item.ID);
			// Prefers an equipped copy, so the row's highlight and toggling refer to that
			// instance. For example, with owned [A at 0, A at 1 (equipped)], the row for A is
			// named "1".
			int index = ownedEmblemList.FindIndex(x => x.ID == ownedEmblemList[i].ID && equipedEmblemList.Contains(x));
			if (index >= 0) { item = ownedEmblemList[index]; } else { index = i; }
			GameObject newItem = Instantiate(ItemPrototype);
			Transform myTransform = newItem.transform;
			// Select parses this name back as an index into ownedEmblemList, so it must stay the
			// list index, not the item ID. With duplicates skipped, it is the index of the equipped
			// item carrying that ID, or of the first such item if none is equipped.
			newItem.name = index.ToString();
			newItem.GetComponent<UIOnClick>().onClick = new EventDelegate(this, "Select");
			newItem.GetComponent<UIOnClick>().Parameters = new UnityEngine.Object[] { newItem };
			newItem.GetComponent<ItemList>().Set(item.ID);
			newItem.GetComponent<ItemList>().SetEquiped(equipedEmblemList.Contains(item));
			Grid.AddChild(myTransform);
			myTransform.localScale = Vector3.one;
			newItem.GetComponent<UIDragScrollView>().scrollView = ScrollView;
		}
		Utils.Show(SelectEmblemContainer);
		Utils.AddLabelIfGridIsEmpty(Grid, Localization.Get("emblem"));
		Grid.Reposition();
	}

	private void AnimateMainToSelectBefore()
	{
		currentState = State.Select;
		NavigationLabel.text = Localization.Get("select_emblem");
	}

	private void AnimateMainToSelectAfter()
	{
		currentGameObject = SelectEmblemContainer;
	}

	private void AnimateSelectToMainBefore()
	{
		currentState = State.Main;
		NavigationLabel.text = Localization.Get("emblem");
	}

	private void AnimateSelectToMainAfter()
	{
		currentGameObject = MainContainer;
	}

	/// <summary>
	/// Reads the list index from the row's name. An item already in the selection is removed.
	/// Otherwise it is added while fewer than five are selected.
	/// </summary>
	public void Select(GameObject Item)
	{
		// Unselect
		if (equipedEmblemList.Contains(ownedEmblemList[int.Parse(Item.name)])) {
			SoundManager.SFX.Play(SoundManager.SFX.Cancel);
			Utils.Hide(Item.transform.FindChild("Equiped").gameObject);
			equipedEmblemList.Remove(ownedEmblemList[int.Parse(Item.name)]);
			return;
		}
		// Select
		if (equipedEmblemList.Count < 5) {
			SoundManager.SFX.Play(SoundManager.SFX.OK);
			Utils.Show(Item.transform.FindChild("Equiped").gameObject);
			equipedEmblemList.Add(ownedEmblemList[int.Parse(Item.name)]);
		} else {
			SoundManager.SFX.Play(SoundManager.SFX.Cancel);
			MessageBoxPanel.instance.Show(Localization.Get("error_cannot_select_more_than_var", new object[]{ "5" }));
		}
	}

	public void Done()
	{
		SoundManager.SFX.Play(SoundManager.SFX.OK);
		LoadingPanel.instance.Block(true);
		// Sends StorageID rather than ID, so the server knows which owned copy is equipped.
		JSONArray UpdateArray = new JSONArray();
		for (int i=0; i<equipedEmblemList.Count; i++) {
			UpdateArray.Add(equipedEmblemList[i].StorageID.ToString());
		}
		RequestHelper.sendRequest(ConfigUrl.EquipEmblem, data => {
			// The user's Emblem array is replaced only after the request succeeds.
			// UpdateEquipedEmblem then rebuilds from it, re-sorting by ID.
			GameManager.instance.UserObj.Emblem = UpdateArray;
			UpdateEquipedEmblem();
			LoadingPanel.instance.Block(false);
			Back();

			if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0) {
				GoogleAnalyticsV4.instance.LogScreen("EmblemEquip");
			}
		}, new JSONClass(){{"json", UpdateArray.ToString()}});
	}

	public void Back()
	{
		// currentState is set by the Before callbacks, and input stays blocked until the slide
		// back finishes.
		if (currentState == State.Select)
		{
			LoadingPanel.instance.Block(true);
			Utils.Show (MainContainer);
			PageController.instance.AnimateSubPageBackword(SelectEmblemContainer
				, MainContainer
				, () => {AnimateSelectToMainBefore();}
				, () => {AnimateSelectToMainAfter(); LoadingPanel.instance.Block(false);}
			);
		}
		else
		{
			Close();
		}
	}

	public void Close()
	{
		LoadingPanel.instance.Block(true);
		SoundManager.SFX.Play(SoundManager.SFX.Cancel);
		// Fades the panel to zero alpha over animateTime (0.1 s), then destroys it and returns to
		// the home panel.
		TweenAlpha tweenAlpha = TweenAlpha.Begin(gameObject, animateTime, 0f);
		tweenAlpha.SetOnFinished(new EventDelegate.Callback(() =>
		{
			LoadingPanel.instance.Block(false);
			Utils.Hide(gameObject);
			Destroy(gameObject);
			HomePanel.instance.Show();
		}));
	}

	private void OnDestroy()
	{
		// Drops the slot sprite references first, so UnloadUnusedAssets can free the downloaded
		// sprites.
		foreach (UI2DSprite spr in EmblemImage)
		{
			spr.sprite2D = null;
		}
		Resources.UnloadUnusedAssets();
		instance = null;
	}

	private enum State
	{
		Main,
		Select
	}
}
