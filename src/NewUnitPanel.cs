/*
 * Shows units or jobs the player has just obtained, one queue entry at a time, with a summon
 * cut-scene for summoned entries and an info card for each result. Show fills a queue and, outside
 * the tutorial, a list of summon results. RenderFirst then starts LoadImage, which downloads each
 * distinct info sprite before Render pops the first entry. Render either plays SummonAnimation or
 * fills the info card, and Hide, reached from the end of the animation or from the click and skip
 * handlers, renders the next entry until the queue is empty. Then a summary grid appears if more
 * than one summon result was collected; otherwise the panel clears the particle camera and resumes
 * the scene or destroys itself, and OnDestroy hands control to the next pending panel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class NewUnitPanel : MonoBehaviour
{
	/// <summary>
	/// One pending screen: the unit or job ID, which screen to play for it, and the enhancement
	/// level shown as a "+N" label on the info card.
	/// </summary>
	private class Queue
	{
		public int ID;
		public QueueType Type;
        public int plus;
        public Queue(int id, QueueType type, int _plus)
        {
			ID = id;
			Type = type;
            plus = _plus;
		}
	}
	/// <summary>
	/// One summon result kept for the summary grid, with whether it was new and its enhancement
	/// level.
	/// </summary>
	private class GetUnit
	{
		public int ID;
		public bool IsNew;
        public int EnhanceLevel;
        public GetUnit(int id, bool isNew, int enhanceLevel)
        {
			ID = id;
			IsNew = isNew;
            EnhanceLevel = enhanceLevel;
		}
	}
    /// <summary>
    /// Rarity bounds per summon type, used by SummonAnimation to decide whether a decoy animation
    /// plays before the real one.
    /// </summary>
    private class MinMax
    {
        public int min;
        public int max;
        public MinMax(int _min, int _max)
        {
            min = _min;
            max = _max;
        }
    }

    /// <summary>
    /// SummonFirstTime plays the full build-up; Summon goes straight to the reveal. NewUnit and
    /// NormalUnit both show the info card and differ only in the new icon and unlock row for units.
    /// </summary>
    private enum QueueType {
		SummonFirstTime,
		Summon,
		NewUnit,
		NormalUnit,
	}

	/// <summary>
	/// Chooses whether queue IDs are looked up in UnitData or JobData, which also changes the
	/// bundle path and the sprite key used.
	/// </summary>
	public enum Type {
		Unit,
		Job
	}

	private BetterList<Queue> Queues = new BetterList<Queue>();
	private List<GetUnit> aGet = new List<GetUnit>();
	/// <summary>
	/// Tint per rarity, indexed by rarity - 1, so rarities 1 to 6 map to three colours in pairs.
	/// </summary>
	private Color[] BackgroundTint = new Color[] { new Color(0, 1, 1), new Color(0, 1, 1), new Color(219f / 255f, 207f / 255f, 138f / 255f), new Color(219f / 255f, 207f / 255f, 138f / 255f), new Color(136f / 255f, 161f / 255f, 202f / 255f), new Color(136f / 255f, 161f / 255f, 202f / 255f) };
	/// <summary>
	/// Filled by LoadImage, keyed by unit code name or, for jobs, by the gender-specific sprite
	/// name; Render and TweenUnitImage read from it.
	/// </summary>
	private Dictionary<string, Sprite> InfoSprites = new Dictionary<string, Sprite>();
	
    public static NewUnitPanel instance;
    
    public Type type;
    public GameObject Container;
    public GameObject Star1, Star2, Star3, Star4, Star5, Star6;
    public GameObject InfoContainer;
    public UISprite Rarity;
    public UILabel NameLabel, PlusLabel;
    public GameObject UnlockContainer;
    public GameObject NewIcon;
    public GameObject SaveToAlbumButton;
    public GameObject SkipButton;
    public GameObject Background;
    public UI2DSprite MonochrmeBackground;
    public GameObject TextBox;
    public UILabel TextLabel;
    public UISprite OverlayWhite;
    public GameObject SummaryPanel;
    public UIGrid SummaryGrid;
    public ImageHelper imageHelper;
    public GameObject FireworkParticle1;
    public GameObject FireworkParticle2;
    public GameObject[] BackgroundParticle;

    [HideInInspector]
    public bool isShowing = false;
    private int LastID;
    /// <summary>
    /// Shared sprite object under the particle camera, created by the first LoadImageComplete and
    /// reused until HideFromBackground clears the camera and nulls it.
    /// </summary>
    private GameObject UnityImage = null;
    private Queue CurrentQueue;
    private string CurrentCodename = "";
    private int CurrentID = 0;
	private int fireworkCount = 0;
	private Coroutine fireworkCoroutine = null;
	/// <summary>
	/// True only while an info card is fully built, so background clicks cannot advance half-built
	/// screens.
	/// </summary>
	private bool CanClick = false;
	/// <summary>
	/// Lets the first RenderFirst call load and render; Reset clears it, so later calls need force.
	/// </summary>
	private bool isFirst = true;
	/// <summary>
	/// Runs once after the images load and is then replaced by an empty action.
	/// </summary>
	public System.Action afterLoadCb = ()=>{};
    /// <summary>
    /// Gate for the summon cut-scene: SummonAnimation waits while it is true, and a background
    /// click sets it false.
    /// </summary>
    private bool WaitClick = true;
    /// <summary>
    /// Keyed by GameManager.lastSummonType. A decoy can play only when the unit's rarity exceeds
    /// min and min is below max, so "sr" and "ssr" never get one.
    /// </summary>
    private Dictionary<string, MinMax> kicks = new Dictionary<string, MinMax>(){
        {"honorx1", new MinMax(2, 6)},
        {"honorx10", new MinMax(2, 6)},
        {"rarex1", new MinMax(3, 6)},
        {"rarex10", new MinMax(4, 6)},
        {"sr", new MinMax(4, 4)},
        {"ssr", new MinMax(5, 5)},
    };
    private System.Action AfterDestroy = ()=>{};

    /// <summary>
    /// Registers the singleton and pauses the scene until Hide or OnDestroy resumes it.
    /// </summary>
    void Awake()
    {
        instance = this;
        SceneController.instance.Pause();
        Utils.Hide(SummaryPanel);
    }

    /// <summary>
    /// A summoned result adds two queue entries: the cut-scene, then the info card. The cut-scene
    /// is SummonFirstTime only when the queue was empty, so in a multi-summon only the first result
    /// plays the full build-up. Non-summon calls queue only the card.
    /// </summary>
    public void Show(int ID, bool isNew, bool fromSummon, int enhanceLevel) {
        if (fromSummon) {
			if (Queues.size > 0) {
				Queues.Add(new Queue(ID, QueueType.Summon, enhanceLevel));
			} else {
				Queues.Add(new Queue(ID, QueueType.SummonFirstTime, enhanceLevel));
			}
            if (!TutorialController.instance)
            {
                aGet.Add (new GetUnit (ID, isNew, enhanceLevel));
            }
		}

		if (isNew) {
			Queues.Add(new Queue(ID, QueueType.NewUnit, enhanceLevel));
		} else {
			Queues.Add(new Queue(ID, QueueType.NormalUnit, enhanceLevel));
		}
        
		// Only a summon call starts loading here; otherwise rendering waits for a RenderFirst
		// call.
		if (!isShowing && fromSummon) { 
			this.RenderFirst();
		}
    }

    /// <summary>
    /// Drops all pending entries and summary results and disarms RenderFirst until it is called
    /// with force.
    /// </summary>
    public void Reset()
    {
		isFirst = false;
		Queues.Clear();
        aGet.Clear();
	}

    public void RenderFirst()
    {
        this.RenderFirst(false);
    }

	public void RenderFirst(bool force)
	{
		if (isFirst || force)
		{
			isFirst = false;
        	StartCoroutine(LoadImage());
		}
	}

	/// <summary>
	/// Downloads the info sprite for each distinct code name in the queue, one at a time, so Render
	/// can look sprites up synchronously. The codenames list keeps each name to one download, since
	/// Dictionary.Add throws on a repeated key. Afterwards it hides the loading indicator, shows
	/// the particle camera letterboxed to the grid width, runs afterLoadCb once and renders the
	/// first entry.
	/// </summary>
	private IEnumerator LoadImage() {
		LoadingPanel.instance.ShowSmall();
		InfoSprites.Clear();

		var codenames = new List<string> ();

		foreach (Queue queue in Queues) {
			switch (type) {
				case Type.Unit:
					UnitData unit = GameManager.instance.UnitData.get (queue.ID);
					if (!codenames.Contains (unit.CodeName)) {
						codenames.Add (unit.CodeName);
						yield return null;
						yield return StartCoroutine (imageHelper.DownloadAndCache (
							"unit/" + unit.CodeName + ".unity3d",
							new List<string>{ "info" },
							(aSprite) => {
								InfoSprites.Add (unit.CodeName, aSprite ["info"]);
							}
						));
					}
					break;
				case Type.Job:
					JobData job = GameManager.instance.JobData.get (queue.ID);
					if (!codenames.Contains (job.CodeName)) {
						codenames.Add (job.CodeName);
						yield return null;
						yield return StartCoroutine (imageHelper.DownloadAndCache (
							"character/" + job.GetSpriteName (GameManager.instance.UserObj.Character.Gender) + ".unity3d",
							new List<string>{ "info" },
							(aSprite) => {
								InfoSprites.Add (job.GetSpriteName (GameManager.instance.UserObj.Character.Gender), aSprite ["info"]);
							}
						));
					}
					break;
			}
		}

        yield return null;

		LoadingPanel.instance.Hide ();
        Utils.Show(GameManager.instance.ParticleCameraForword);
        
		float gridScaleY = GameManager.instance.getGridScaleY;
		// Centres a viewport gridScaleY wide; for example, 0.8 gives x = 0.1 and width 0.8.
		GameManager.instance.ParticleCameraForword.GetComponent<Camera>().rect = new Rect((1f - gridScaleY) / 2, 0, gridScaleY, 1);
		afterLoadCb ();
		afterLoadCb = ()=>{};

        Render();
	}

	/// <summary>
	/// Pops the next queue entry and builds its screen, or calls Hide when the queue is empty.
	/// Clicks stay disabled until an info card is complete.
	/// </summary>
	private void Render() {
		CanClick = false;
        Utils.Show(Container);

        if (Queues.size > 0)
        {
            CurrentQueue = Queues.Shift();

            switch (CurrentQueue.Type)
            {
                // Summon entries hide the card widgets and play the cut-scene; its end renders the
                // paired card.
                case QueueType.SummonFirstTime:
				case QueueType.Summon :
                    {
                        UnitData unit = GameManager.instance.UnitData.get(CurrentQueue.ID);
                        
                        Utils.Show(Background);
						Utils.Hide(new GameObject[] { Rarity.gameObject, TextBox, InfoContainer, SkipButton, UnlockContainer, SaveToAlbumButton });
                        
						// Label index is rarity - 1 but never below 1: rarities 1 and 2 both use
						// label 1, and rarity 5 uses 4.
						Rarity.spriteName = "unit_rarity_label_" + Mathf.Max(1, unit.Rarity - 1);
						Rarity.MakePixelPerfect();
						// Parked to the right; TweenRarity later slides it to x = 0.
						Rarity.transform.localPosition = new Vector3(700, 400, 0);
						Rarity.transform.localScale = Vector3.one * GameManager.instance.getGridScaleY;
                        
                        StartCoroutine(SummonAnimation(unit, CurrentQueue.Type == QueueType.SummonFirstTime));

						// Queues the review prompt after the home screen loads, only while it is
						// not completed. It fires the first time for a player below level 10
						// getting rarity 5 or higher. Later, after one or two earlier prompts, it
						// fires for rarity 4 or higher once the stored lastReviewPanel timestamp
						// is more than 259200 behind now.
						if (PlayerPrefs.GetInt ("reviewAppComplete", 0) == 0) {
							bool isPop = false;
                            if (GameManager.instance.UserObj.Level < 10 && unit.Rarity >= 5 && PlayerPrefs.GetInt("reviewAppCount",0)==0) {
								isPop = true;
							} else if (unit.Rarity >= 4 && PlayerPrefs.GetInt("reviewAppCount",0)>0 && PlayerPrefs.GetInt("reviewAppCount",0) < 3 && Utils.Timestamp() - double.Parse(PlayerPrefs.GetString("lastReviewPanel","0")) > 259200) {
                                isPop = true;
							}

							if (isPop) {
								GameManager.instance.AfterLoadHome.Add(GameManager.instance.LoadReviewPanel);
							}
						}

                        break;
                    }
				case QueueType.NewUnit :
				case QueueType.NormalUnit :
					{
						// Collects display data from UnitData or JobData; job names and heights
						// depend on the player character's gender.
						int ID = CurrentQueue.ID;
						int rarity = 0;
						string Name = string.Empty, CodeName = string.Empty, IconCodeName = string.Empty;
                        int height = 0;

						switch (type) {
							case Type.Unit:
								UnitData unit = GameManager.instance.UnitData.get(CurrentQueue.ID);
								rarity = unit.Rarity;
								Name = unit.Name;
								CodeName = unit.CodeName;
								IconCodeName = unit.CodeName;
                                height = unit.Height;

								if (CurrentQueue.Type == QueueType.NormalUnit) {
									Utils.Hide(new GameObject[] { UnlockContainer, NewIcon });
								} else {
									// The unlock row appears only for new units that have at least
									// one quest.
									if (GameManager.instance.UnitData.get(CurrentQueue.ID).Quest.Length > 0) {
										Utils.Show(UnlockContainer);
									} else {
										Utils.Hide(UnlockContainer);
									}
									Utils.Show(NewIcon);
								}
								break;
							case Type.Job:
								JobData job = GameManager.instance.JobData.get(CurrentQueue.ID);
								rarity = job.Rarity;
								if (GameManager.instance.UserObj.Character.Gender == GlobalEnum.Gender.MALE) {
									Name = job.MName;
                                    height = job.MHeight;
								} else {
									Name = job.FName;
                                    height = job.FHeight;
								}
								CodeName = job.CodeName;
								IconCodeName = job.GetSpriteName (GameManager.instance.UserObj.Character.Gender);
								Utils.Hide(UnlockContainer);
								Utils.Show(NewIcon);
								break ;
						}

						HideAllStar ();
						
                        Utils.Hide(new GameObject[] { Background, Rarity.gameObject, TextBox });
                        // The indexer resolves "Star" + rarity to the public StarN field, so
                        // rarity must be 1 to 6; rarity 4 shows Star4.
                        Utils.Show(new GameObject[] { InfoContainer, SkipButton, SaveToAlbumButton, (GameObject)this["Star" + rarity.ToString()]});

                        // Save and skip buttons stay only once cutscene 149 is in the player's
                        // completed list. The warning label follows the Facebook login state, and
                        // the bubble shows only for units not yet shared.
                        if (GameManager.instance.UserObj.CompleteCutscene.Contains(149))
                        {
                            SaveToAlbumButton.transform.FindChild("WarningLabel").gameObject.SetActive(Facebook.Unity.FB.IsLoggedIn);
                            SaveToAlbumButton.transform.FindChild("Bubble").gameObject.SetActive(type == Type.Unit && !GameManager.instance.UserObj.OUnit.Unlock(ID).IsShared);
                        }
                        else
                        {
                            Utils.Hide(new GameObject[] { SaveToAlbumButton, SkipButton });
                        }

						NameLabel.text = Name;

                        // Enhancement level 3 shows "+3"; zero or less leaves the label empty.
                        if (CurrentQueue.plus > 0)
                        {
                            PlusLabel.text = "+" + CurrentQueue.plus.ToString();
                        }
                        else
                        {
                            PlusLabel.text = string.Empty;
                        }

                        // Remembered for SaveToAlbum, which posts these values.
                        CurrentCodename = CodeName;
                        CurrentID = ID;

						// InfoSprites must already hold this key from LoadImage, otherwise the
						// lookup throws.
						LoadImageComplete (InfoSprites [IconCodeName], rarity, height);
                        
                        LastID = CurrentQueue.ID;
                        isShowing = true;
						// Only now can a background click advance to the next entry.
						CanClick = true;

                        break;
                    }
            }
        }
        else
        {
            Hide();
        }
    }

	/// <summary>
	/// On the first call it creates the shared image together with the rarity's background
	/// particle. Both are parented to the particle camera, with the image on layer 8 drawn at
	/// sorting order 2. Later calls only swap the sprite and keep the first background. The panel
	/// background then tweens to the rarity tint over 0.25 seconds.
	/// </summary>
	private void LoadImageComplete(Sprite sprite, int rarity, int height) {
		if (UnityImage == null) {
			GameObject newBgParticle = Instantiate (BackgroundParticle [rarity - 1]) as GameObject;
			UnityImage = new GameObject ("UnityImage");
			Transform BgTransform = newBgParticle.transform;
			Transform UnityImageTransform = UnityImage.transform;
			UnityImageTransform.parent = GameManager.instance.ParticleCameraForword.transform;
			UnityImageTransform.localScale = Vector3.one * 100f;
			UnityImageTransform.localPosition = new Vector3 (0, 75, 0);
			UnityImage.layer = 8;
			BgTransform.parent = GameManager.instance.ParticleCameraForword.transform;
			BgTransform.localScale = Vector3.one;

			SpriteRenderer unitImageSpriteRenderer = UnityImage.AddComponent<SpriteRenderer> ();
			unitImageSpriteRenderer.sprite = sprite;
			unitImageSpriteRenderer.sortingOrder = 2;
			BgTransform.localPosition = Vector3.zero;
		} else {
			UnityImage.GetComponent<SpriteRenderer> ().sprite = sprite;
		}

        TweenColor.Begin(MonochrmeBackground.gameObject, 0.25f, BackgroundTint[rarity - 1]);
	}

	/// <summary>
	/// Spawns fireworks at random points every 0.5 to 1 seconds. The post-increment lets counts 0
	/// to 4 pass, so at most five appear, and it stops early once the instance is gone.
	/// </summary>
	private IEnumerator RandomFirework() {
		while ((bool)instance && fireworkCount++ < 5) {
			Transform Firework = (Instantiate (FireworkParticle1) as GameObject).transform;
			Firework.parent = GameManager.instance.ParticleCameraForword.transform;
			Firework.localScale = Vector3.one;
			Firework.localPosition = new Vector3 (Random.Range (-200f, 200f), Random.Range (0f, 300f), 0);
			yield return new WaitForSeconds (Random.Range (0.5f, 1f));
		}
	}

	/// <summary>
	/// Plays a summon: the full build-up when isFirst, then the reveal, ending in Hide so the queue
	/// moves on to the paired info card. The isFirst parameter hides the field of the same name.
	/// </summary>
	private IEnumerator SummonAnimation(UnitData unit, bool isFirst) {

		SoundManager.BGM.Play(SoundManager.BGM.Summon, true, true);

        OverlayWhite.alpha = 0;

        isShowing = true;

        if (isFirst)
        {
			ResourceRequest requestTwirlyPlasmaCloud = Resources.LoadAsync<GameObject>("Main/Summon/TwirlyPlasmaCloud");
			yield return requestTwirlyPlasmaCloud;
			GameObject _particle = Instantiate(requestTwirlyPlasmaCloud.asset as GameObject) as GameObject;
            _particle.transform.parent = GameManager.instance.ParticleCameraForword.transform;
			_particle.transform.localScale = Vector3.one;
			_particle.transform.localPosition = Vector3.zero;
			yield return new WaitForSeconds(0.5f);
            
			// A 10% chance of a decoy animation of lower rarity first. With "rarex10" (4, 6) and a
			// rarity 6 unit, the integer Random.Range(4, 5) excludes the top, so anime_4 plays.
			// With a rarity 5 unit the range is (4, 4), and Unity returns 4.
			if (unit.Rarity > kicks[GameManager.instance.lastSummonType].min && kicks[GameManager.instance.lastSummonType].min < kicks[GameManager.instance.lastSummonType].max && Random.value < 0.1f)
			{
				ResourceRequest requestAnimationKick = Resources.LoadAsync<GameObject>("Main/Summon/anime_" + Random.Range(kicks[GameManager.instance.lastSummonType].min, unit.Rarity - 1));
				yield return requestAnimationKick;
				Transform rolloKickedAnimation = (Instantiate(requestAnimationKick.asset as GameObject) as GameObject).transform;
				rolloKickedAnimation.parent = Container.transform;
                rolloKickedAnimation.localScale = Vector3.one * GameManager.instance.getGridScaleY;
				rolloKickedAnimation.localPosition = new Vector3(325 * GameManager.instance.getGridScaleY, -75 * GameManager.instance.getGridScaleY, 0);
				yield return new WaitForSeconds(1.5f);

				Utils.Show(TextBox);
	            TextBox.GetComponent<UISprite>().alpha = 1;

				yield return new WaitForSeconds(1);

				// Waits for a background click, then sets WaitClick back to true so the real
				// animation below waits for another click.
				while (WaitClick) {
					yield return null;
				}
				WaitClick = true;
				StartCoroutine(KickedRolloAnimation(rolloKickedAnimation.gameObject));
			}
            
            ResourceRequest requestAnimation = Resources.LoadAsync<GameObject>("Main/Summon/anime_" + unit.Rarity.ToString());
			yield return requestAnimation;
            Transform rolloAnimation = (Instantiate(requestAnimation.asset as GameObject) as GameObject).transform;
            rolloAnimation.parent = Container.transform;
            rolloAnimation.localScale = Vector3.one * GameManager.instance.getGridScaleY;
            rolloAnimation.localPosition = new Vector3(325 * GameManager.instance.getGridScaleY, -75 * GameManager.instance.getGridScaleY, 0);
            yield return new WaitForSeconds(1.5f);

            Utils.Show(TextBox);
            yield return new WaitForSeconds(1);

            // WaitClick is not reset after this wait, so later background clicks reach the
            // CanClick branch of HideFromBackground.
            while (WaitClick)
            {
                yield return null;
            }

            // Warp transition: a white circle grows to 20 times its size and fades in, the white
            // overlay fades in and the particle camera zooms in, while the idle animation and text
            // box fade out.
            ResourceRequest requestUnitOverlayWhiteCircle = Resources.LoadAsync<GameObject>("Main/Unit/UnitOverlayWhiteCircle");
			yield return requestUnitOverlayWhiteCircle;
			GameObject Effect = Instantiate(requestUnitOverlayWhiteCircle.asset as GameObject) as GameObject;
			Effect.name = "Effect";
			Effect.GetComponent<UISprite>().alpha = 0;
			Effect.transform.parent = transform;
			Effect.transform.localScale = Vector3.zero;
			Effect.transform.localPosition = Vector3.zero;
			TweenScale.Begin(Effect, 0.5f, Vector3.one * 20).method = UITweener.Method.EaseOut;
			TweenAlpha.Begin(Effect, 0.5f, 1).method = UITweener.Method.EaseOut;
			
			Utils.Show(OverlayWhite.gameObject);
			TweenAlpha.Begin(OverlayWhite.gameObject, 0.5f, 1);

			TweenWarp (0.5f);
			
			TweenAlpha.Begin(rolloAnimation.FindChild("idle_1").gameObject, 0.1f, 0).method = UITweener.Method.EaseOut;
			TweenAlpha.Begin(TextBox, 0.1f, 0).method = UITweener.Method.EaseOut;

            SoundManager.SFX.Play(SoundManager.SFX.Warp);

			// After one second the build-up objects are destroyed, and the camera, overlay and
			// scale are restored before the reveal.
			yield return new WaitForSeconds(1);
            Destroy(_particle);
            Destroy(rolloAnimation.gameObject);
            Destroy(Effect);

			ResetWarp();

			OverlayWhite.alpha = 0;
			transform.localScale = Vector3.one;
		}

        Utils.Hide(Background);
        // Reveal effect: rarity 3 or less uses the normal variant; higher uses the rare one.
        ResourceRequest requestPowerUpB = Resources.LoadAsync<GameObject>("Main/Summon/powerUpB_summon_" + (unit.Rarity <= 3 ? "normal" : "rare"));
		yield return requestPowerUpB;
		GameObject powerUpB = Instantiate(requestPowerUpB.asset as GameObject) as GameObject;
		powerUpB.transform.parent = GameManager.instance.ParticleCameraForword.transform;
		powerUpB.transform.localScale = Vector3.one;
		powerUpB.transform.localPosition = Vector3.zero;
		yield return new WaitForSeconds(0.66f);

        CurrentCodename = unit.CodeName;
        CurrentID = unit.ID;
        
        LastID = CurrentQueue.ID;

		StartCoroutine(TweenUnitImage(unit.Rarity, unit.Height));

        yield return new WaitForSeconds(1.25f);
        Utils.Show(Rarity.gameObject);
        
        // Waits 10 frames and checks that Rarity still exists before sliding it in; rarity above 4
        // adds fireworks.
        Utils.DoNextFrame(10, () => {
			if (Rarity != null) {
				TweenRarity (unit.Rarity > 4);
			}
		});

        yield return new WaitForSeconds(1.25f);

        // Ends the cut-scene by advancing the queue, which renders the paired info card next.
        if (CurrentQueue.Type == QueueType.Summon || CurrentQueue.Type == QueueType.SummonFirstTime)
        {
            Hide();
        }
    }

	/// <summary>
	/// Starts the camera zoom without waiting for it.
	/// </summary>
	private void TweenWarp(float time) {
		StartCoroutine (_tweenWarp (time));
	}

	/// <summary>
	/// Shrinks the orthographic size by one unit per second, stopping after time seconds or near
	/// zero; the Max keeps it positive. From the size of 1 that ResetWarp restores, 0.5 seconds
	/// brings it to about 0.5.
	/// </summary>
	private IEnumerator _tweenWarp(float time) {
		float totalTime = 0;
		Camera mCamera = GameManager.instance.ParticleCameraForword.GetComponent<Camera> ();
		while (totalTime < time && mCamera.orthographicSize > 0.00001f) {
			mCamera.orthographicSize = Mathf.Max(0.000001f, mCamera.orthographicSize - Time.deltaTime);
			totalTime += Time.deltaTime;
			yield return null;
		}
	}

	private void ResetWarp() {
		Camera mCamera = GameManager.instance.ParticleCameraForword.GetComponent<Camera> ();
		mCamera.orthographicSize = 1f;
	}

	/// <summary>
	/// Sets the label's height to 400 times the grid scale and slides it to x = 0 over 0.3 seconds.
	/// With randomFirework, a fresh firework run replaces any running one after the slide.
	/// </summary>
	private void TweenRarity(bool randomFirework) {
		Rarity.transform.localPosition = new Vector3(Rarity.transform.localPosition.x, 400 * GameManager.instance.getGridScaleY);
		TweenPosition.Begin(Rarity.gameObject, 0.3f, new Vector3(0, 400 * GameManager.instance.getGridScaleY)).method = UITweener.Method.EaseOut;

		if (randomFirework) {
			Utils.DoNextSecs(0.3f, () => {
				if (fireworkCoroutine != null) {
					StopCoroutine(fireworkCoroutine);
				}
				fireworkCount = 0;
				fireworkCoroutine = StartCoroutine (RandomFirework ());
			});
		}
	}

    /// <summary>
    /// Keeps the decoy for half a second, triggers its blow-away animation, and removes it a second
    /// later.
    /// </summary>
    private IEnumerator KickedRolloAnimation(GameObject rolloKickedAnimation)
    {
        yield return new WaitForSeconds(0.5f);
        rolloKickedAnimation.GetComponent<RolloAnimation>().HitBlowAway();
        yield return new WaitForSeconds(1f);
        Destroy(rolloKickedAnimation);
    }

	/// <summary>
	/// Loads the flash shader, then fades the image in over 0.84 seconds at full flash. It adds a
	/// firework above rarity 3 and fades the flash out over 0.3 seconds. Each material change is
	/// followed by toggling the object inactive and active.
	/// </summary>
	private IEnumerator TweenUnitImage(int rarity, int height) {
        ResourceRequest request = Resources.LoadAsync<Shader>("Battle/DefaultColorFlash");
        yield return request;
        LoadImageComplete(InfoSprites[CurrentCodename], rarity, height);
        float time = 0;

        SpriteRenderer unityImageSprite = UnityImage.GetComponent<SpriteRenderer>();
        unityImageSprite.material = new Material(request.asset as Shader);
        unityImageSprite.material.SetFloat("_FlashAmount", 1f);
        UnityImage.SetActive(false);
        UnityImage.SetActive(true);

		while (time < 0.84f) {
			unityImageSprite.color = new Color (1, 1, 1, time / 0.84f);
			time += Time.deltaTime;
			yield return null;
		}

		if (rarity > 3)
        {
            Transform Firework2 = (Instantiate(FireworkParticle2) as GameObject).transform;
            Firework2.parent = GameManager.instance.ParticleCameraForword.transform;
            Firework2.localScale = Vector3.one;
            Firework2.localPosition = new Vector3(0, -250);
        }

        unityImageSprite.color = Color.white;

        time = 0.3f;

        while (time > 0)
        {
            unityImageSprite.material.SetFloat("_FlashAmount", time / 0.3f);
            UnityImage.SetActive(false);
            UnityImage.SetActive(true);
            time -= Time.deltaTime;
            yield return null;
        }

        unityImageSprite.material.SetFloat("_FlashAmount", 0f);
        UnityImage.SetActive(false);
        UnityImage.SetActive(true);

        // A copy drawn above the image at sorting order 3 grows by a factor of 1 + 3 times the
        // frame time each frame and fades out over 0.3 seconds, then is destroyed.
        Transform UnityImage2 = (Instantiate(UnityImage) as GameObject).transform;
        UnityImage2.transform.parent = UnityImage.transform;
        UnityImage2.transform.localScale = Vector3.one;
        UnityImage2.transform.localPosition = Vector3.zero;
        SpriteRenderer unityImage2Sprite = UnityImage2.gameObject.GetComponent<SpriteRenderer>();
        unityImage2Sprite.sortingOrder = 3;

        time = 0.3f;

        while (time > 0)
        {
            UnityImage2.transform.localScale *= 1 + Time.deltaTime * 3;
			// Rises as it grows, scaled by (5 / height)^1.75: a height of 5 gives factor 1 and a
			// height of 10 about 0.3, so taller images move less.
			UnityImage2.transform.localPosition = new Vector3(0, (UnityImage2.transform.localScale.y - 1) * Mathf.Pow(5f / height, 1.75f));
            unityImage2Sprite.color = new Color(1, 1, 1, time / 0.3f);
            time -= Time.deltaTime;
            yield return null;
        }

        Destroy(UnityImage2.gameObject);
	}

    /// <summary>
    /// Advances to the next entry while any remain. With an empty queue, more than one summon
    /// result shows the summary instead. Otherwise the panel clears the particle camera and either
    /// resumes the scene during the tutorial or destroys itself, leaving the resume to OnDestroy.
    /// </summary>
    public void Hide()
    {
        if (Queues.size > 0)
        {
            Render();
        }
        else {
			if (aGet.Count > 1) {
                StartCoroutine(ShowSummaryPanel());
			}
			else {
                isShowing = false;
            	Utils.Hide(Container);
            	Utils.RemoveAllChildren(GameManager.instance.ParticleCameraForword.transform, true);
            	if (TutorialController.instance) {
                	SceneController.instance.Resume ();
            	} else {
                	Destroy(gameObject);
            	}
            }
        }
    }

	/// <summary>
	/// Blocks input, clears and hides the particle camera and unloads unused assets, then fills the
	/// grid with one icon per summon result. Icons come from IconManager when it exists; otherwise
	/// they are grouped by code name so one batched load fills every icon of the same unit. aGet is
	/// emptied afterwards, so a later Hide goes to cleanup.
	/// </summary>
	private IEnumerator ShowSummaryPanel() {
		LoadingPanel.instance.Block(true);

		Utils.RemoveAllChildren(GameManager.instance.ParticleCameraForword.transform, true);
		Utils.Hide (GameManager.instance.ParticleCameraForword);
		yield return Resources.UnloadUnusedAssets();

		Utils.Show (SummaryPanel);

		var aUrl = new List<string>();
		var usedName = new List<string>();
		var aSprites = new Dictionary<string, List<UI2DSprite>>();

		ResourceRequest requestUnitIcon = Resources.LoadAsync<GameObject>("Unit");
		yield return requestUnitIcon;
		Utils.ClearGrid(SummaryGrid);
		for (int i=0; i<aGet.Count; i++) {
			GameObject Icon = Instantiate(requestUnitIcon.asset as GameObject) as GameObject;
			UnitIcon unitIcon = Icon.GetComponent<UnitIcon>();
			unitIcon.CanClick = false;
			SummaryGrid.AddChild(Icon.transform);
			UnitData unit = GameManager.instance.UnitData.get(aGet[i].ID);
			if (aGet[i].IsNew) {
				unitIcon.SetNew();
			}
			unitIcon.setBorder(unit.Element);
			unitIcon.setStar(unit.Rarity);
			unitIcon.setEnhance (aGet [i].EnhanceLevel, true);
			if (IconManager.instance != null) {
				unitIcon.Image.sprite2D = IconManager.instance.Get (unit.CodeName, "unit");
			} else {
				aUrl.Add (unit.BundleName);
				usedName.Add (unit.CodeName);
				aSprites.AddIfNotExist (unit.CodeName, new List<UI2DSprite> ());
				aSprites [unit.CodeName].Add (unitIcon.Image);
			}
		}

		if (aUrl.Count > 0) {
			imageHelper.Load (aUrl.ToArray(), usedName,null,(aSprite) => {
				ItemHelper.SetImage<UI2DSprite>(aSprite, aSprites);
			});
		}

		SummaryGrid.Reposition();

		aGet.Clear();
		LoadingPanel.instance.Block(false);
	}

	/// <summary>
	/// Forwards loaded sprites to the UI2DSprite lists keyed by code name.
	/// </summary>
	private void SetImage(Dictionary<string, Sprite> aSprite, Dictionary<string, List<UI2DSprite>> aSprites) {
		ItemHelper.SetImage<UI2DSprite>(aSprite, aSprites);
	}

    /// <summary>
    /// Background click. While WaitClick is set, it only clears it. Once an info card allows
    /// clicks, it clears the particle camera and drops the image so the next card recreates it. If
    /// the current entry is a summon entry, it also removes the following queue entry, then stops
    /// all coroutines and advances.
    /// </summary>
    public void HideFromBackground()
    {
        if (WaitClick) {
            WaitClick = false;
        }
		else if (CanClick) {
			Utils.RemoveAllChildren(GameManager.instance.ParticleCameraForword.transform, true);
			UnityImage = null;
			SoundManager.SFX.Play(SoundManager.SFX.Collect);
			if (CurrentQueue.Type == QueueType.Summon || CurrentQueue.Type == QueueType.SummonFirstTime) {
				Queues.Shift();
			}
			StopAllCoroutines();
			Hide ();
		}
    }

    /// <summary>
    /// Drops every pending entry, so Hide goes straight to the summary or cleanup.
    /// </summary>
    public void HideFromSkipButton()
    {
        SoundManager.SFX.Play(SoundManager.SFX.OK);
        StopAllCoroutines();
        Queues.Clear();
        Hide();
    }

	private void HideAllStar () {
		Utils.Hide(new GameObject[] { Star1, Star2, Star3, Star4, Star5, Star6 });
	}

    /// <summary>
    /// Shows loading and waits two frames, then, when logged in to Facebook, asks for publish
    /// permission and posts the current type, ID, code name and access token. On success the
    /// message box's OK advances like a background click, and the share bubble is hidden for units.
    /// Without a login the player is offered an account sync, and declining hides the loading
    /// indicator.
    /// </summary>
    public void SaveToAlbum()
    {
        LoadingPanel.instance.ShowSmall();
        SoundManager.SFX.Play(SoundManager.SFX.OK);
        Utils.DoNextFrame(2, () => {
			if (Facebook.Unity.FB.IsLoggedIn)
			{
				StartCoroutine(Utils.FbLoginPublish(() => {
					var sendPost = new JSONClass();
					sendPost["type"] = type.ToString().ToLower();
					sendPost["id"] = CurrentID.ToString();
					sendPost["codename"] = CurrentCodename;
					sendPost["access_token"] = GameManager.instance.FBAccessToken;

					RequestHelper.sendRequest(ConfigUrl.PathUserAlbumSave, (data) => {
						MessageBoxPanel.instance.Show(string.Empty, Localization.Get("save_success"), MessageBoxPanel.Type.OK, HideFromBackground);
						if (type == Type.Unit) {
							SaveToAlbumButton.transform.FindChild("Bubble").gameObject.SetActive(false);
						}
						
						LoadingPanel.instance.Hide();
						if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0) {
								GoogleAnalyticsV4.instance.LogScreen("SaveAlbum");
						}
					}, sendPost);
				}));
			}
			else
			{
				MessageBoxPanel.instance.Show(string.Empty, Localization.Get("you_wanna_sync_account_now"), MessageBoxPanel.Type.YesNo, () => 
				{
					Utils.StartSyncFacebook(LoadingPanel.instance.Hide, () => {});
				}, LoadingPanel.instance.Hide);
			}
		});
    }

    /// <summary>
    /// Loads the home screen and queues the menu to open on the player info page, unblocking input
    /// once it shows.
    /// </summary>
    private void ShowPlayerInfo()
    {
        LoadingPanel.instance.Block(true);
        GameManager.instance.LoadHomePanel();
        GameManager.instance.AfterLoadHome.Add(MenuPanel.instance.ShowMenu);
        MenuPanel.instance.AfterShowMenu = () =>
        {
            MenuPanel.instance.Show("PlayerInfoContainer");
            LoadingPanel.instance.Block(false);
        };
    }

    /// <summary>
    /// Looks up a public field of this panel by name, such as Star3. When no such field exists, the
    /// null FieldInfo throws and the getter falls back to a public GameManager method's MethodInfo,
    /// or null. The setter has no fallback.
    /// </summary>
    public object this[string propertyName]
    {
        get
        {
            try {
                return this.GetType().GetField(propertyName).GetValue(this);
            }
            catch {
                try {  
                    return typeof(GameManager).GetMethod(propertyName);
                }
                catch {
                    return null;
                }
            }
        }
        set {
            this.GetType().GetField(propertyName).SetValue(this, value);
        }
    }

    /// <summary>
    /// Clears the singleton, then passes control to the first pending panel among level-up, unit
    /// quest clear and plot. Only the plot and default branches clean the particle camera and
    /// resume the scene, and only the default branch restores the previous music. AfterDestroy runs
    /// last in every case.
    /// </summary>
    void OnDestroy()
    {
		instance = null;
		OverlayWhite = null;
        if (LevelUpPanel.instance != null)
        {
            LevelUpPanel.instance.Show();
        }
        else if (UnitQuestClearPanel.instance != null)
        {
            UnitQuestClearPanel.instance.Show();
        }
        else if (PlotPanel.instance != null)
        {
            PlotPanel.instance.TempCB();
            PlotPanel.instance.TempCB = () => { };
            Utils.RemoveAllChildren(GameManager.instance.ParticleCameraForword.transform, true);
            Resources.UnloadUnusedAssets();
			Utils.Hide (GameManager.instance.ParticleCameraForword);
            SceneController.instance.Resume();
        }
        else
        {
			SoundManager.BGM.RestoreClip();
            SceneController.instance.Resume();
            Utils.RemoveAllChildren(GameManager.instance.ParticleCameraForword.transform, true);
            Resources.UnloadUnusedAssets();
			Utils.Hide (GameManager.instance.ParticleCameraForword);
        }

        AfterDestroy();
    }

}
