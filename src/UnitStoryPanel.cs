/*
 * Shows a unit's story above the header. Show sets the localized text, downloads the unit's "info"
 * sprite, places it, and then fades the panel in. Hide fades the panel out and destroys it. Input
 * is blocked through LoadingPanel from the start of each transition until its fade finishes.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnitStoryPanel : MonoBehaviour {

	public UI2DSprite Image;

	public GameObject Console;
	public UILabel TextBox;
	public UIWidget Container;
	
	public UIPanel StoryScrollView;

	[HideInInspector] public ImageHelper imageHelper;

	float animateTime = 0.1f;

	private void Awake() {
		imageHelper = gameObject.GetComponent<ImageHelper>();
	}

	private void Start() {
		BringToTop();
	}

	/// <summary>
	/// Places this panel one step above the header and its scroll view two steps above, so both
	/// draw over the header.
	/// </summary>
	private void BringToTop() {
		int headerDepth = HeaderFooterPanel.instance.GetComponent<UIPanel>().depth;

		gameObject.GetComponent<UIPanel>().depth = headerDepth + 1;
		StoryScrollView.depth = headerDepth + 2;
	}

	public void Show(UnitData unitData) {
		LoadingPanel.instance.Block(true);
		SoundManager.SFX.Play(SoundManager.SFX.Menu);

		// Alpha starts at 0, so nothing is visible until the image is placed and the fade runs.
		gameObject.GetComponent<UIPanel>().alpha = 0;

		TextBox.text = Localization.Get("data_unit_story_" + unitData.ID);

		StartCoroutine(imageHelper.DownloadAndCache("unit/" + unitData.CodeName + ".unity3d", new List<string>() {"info"}, delegate(Dictionary<string, Sprite> aSprite) {
			Image.sprite2D = aSprite["info"];
			Image.MakePixelPerfect();

			// On the next frame, the console's top anchor offset is set to its own height, and
			// then the fade-in starts.
			Utils.DoNextFrame(() => {
				Console.GetComponent<UISprite>().topAnchor.absolute = Console.GetComponent<UISprite>().height;
	
				TweenAlpha.Begin(gameObject, animateTime * 2f, 1 ).SetOnFinished(() => {
					LoadingPanel.instance.Block(false);
				});
			});
		}));
		
	}

	public void Hide() {
		LoadingPanel.instance.Block(true);
		SoundManager.SFX.Play(SoundManager.SFX.Cancel);

		TweenAlpha.Begin(gameObject, animateTime, 0).SetOnFinished(() => {
			LoadingPanel.instance.Block(false);
			Utils.Hide(gameObject);
			Destroy(gameObject);
		});
	}

	/// <summary>
	/// Dropping the sprite reference before UnloadUnusedAssets lets the downloaded image be
	/// released.
	/// </summary>
	private void OnDestroy() {
		Image.sprite2D = null;

		Resources.UnloadUnusedAssets();
	}

	/// <summary>
	/// Runs the same steps as the download callback in Show.
	/// </summary>
	private void OnImageLoaded(Dictionary<string, Sprite> aSprite) {
		Image.sprite2D = aSprite["info"];
		Image.MakePixelPerfect();

		Utils.DoNextFrame(() => {
			Console.GetComponent<UISprite>().topAnchor.absolute = Console.GetComponent<UISprite>().height;

			TweenAlpha.Begin(gameObject, animateTime * 2f, 1 ).SetOnFinished(() => {
				LoadingPanel.instance.Block(false);
			});
		});
	}
}
