/*
 * Plays a chain-attack cut-in. Show fills the chain number label and an optional bonus label,
 * slides them in, and starts _show. _show displays frame1 and moves it, then swaps in frame2 with
 * a scaled, fading copy on subSprite, fades everything out and calls Hide. Hide deactivates the
 * container, sets isReady after 0.2 s and runs _waitHide. _waitHide keeps isShowing true until
 * particleDelay and hitCount are reported or DelayAfterHide passes, then for a further time
 * computed from them.
 */
using UnityEngine;
using System.Collections;

public class CutScene : MonoBehaviour
{
    public static CutScene instance;
    public GameObject Container;
    public GameObject BackgroundBlack;
    public UI2DSprite AnimationBackground;
    public UI2DSprite mainSprite;
    public UI2DSprite subSprite;
    public UILabel ChainNumberLabel;
    public UILabel ChainBonusLabel;
    public AudioClip SFX;

    [HideInInspector]
    public bool isShowing = false;
    [HideInInspector]
    public bool isReady = false;
    [HideInInspector]
    public float delayBetweenHit = 0.2f;
    [HideInInspector]
    public float setShowingTime = 0f;

    /// <summary>
    /// Both the longest wait for particleDelay and hitCount to arrive and the hold time used when
    /// the particle-based total is not positive.
    /// </summary>
    public float DelayAfterHide = 1.5f;
    public float delayAfterLastHit = 0.4f;

    private float _particleDelay;
    private bool _isParticleDelaySet = false;
    private float _hitCount;
    private bool _isHitCountSet = false;

    private bool waitForVariable;

    void Awake()
    {
        instance = this;
    }

	public void Show(Sprite frame1, Sprite frame2, int chainNumber, int chainBonus)
	{
		Show (frame1, frame2, chainNumber, chainBonus, false);
	}

	public void Show(Sprite frame1, Sprite frame2, int chainNumber, int chainBonus, bool flip)
	{
		isShowing = true;
		isReady = false;

		SoundManager.SFX.Play(SFX);

		Utils.Show(ChainNumberLabel.gameObject);
		// Chain numbers outside 1 to 6 keep the label's previous text. Chain 5 reads MAX only in
		// arena mode.
		switch (chainNumber)
		{
			case 1:
				ChainNumberLabel.text = "1st Chain";
				break;
			case 2:
				ChainNumberLabel.text = "2nd Chain";
				break;
			case 3:
				ChainNumberLabel.text = "3rd Chain";
				break;
			case 4:
				ChainNumberLabel.text = "4th Chain";
				break;
			case 5:
				if (GameManager.instance.BattleMode == "arena")
				{
					ChainNumberLabel.text = "MAX Chain";
				}
				else
				{
					ChainNumberLabel.text = "5th Chain";
				}
				break;
			case 6:
				ChainNumberLabel.text = "MAX Chain";
				break;
		}

		// The label starts at x 500 and tweens over 10/48 s to x -200, or to x -150 when
		// getGridScaleY is not 1.
		ChainNumberLabel.transform.localPosition = new Vector3(500, 292, 0);

		bool hasChainBonus;
		if (chainBonus > 0)
		{
			hasChainBonus = true;
			Utils.Show(ChainBonusLabel.gameObject);
			ChainBonusLabel.text = "Effective Bonus +" + chainBonus + "%";
			ChainBonusLabel.transform.localPosition = new Vector3(-575, -292, 0);
		}
		else
		{
			hasChainBonus = false;
			Utils.Hide(ChainBonusLabel.gameObject);
		}

		TweenPosition.Begin(ChainNumberLabel.gameObject, 10f / 48f, new Vector3((GameManager.instance.getGridScaleY == 1) ? -200 : -150, 200)).method = UITweener.Method.EaseOut;

		if (hasChainBonus)
		{
			// The bonus label starts its own slide 0.125 s after the chain label.
			Utils.DoNextSecs(0.125f, delegate { ShowChainBonus(); });
		}

		// flip passes -1, which mirrors the sprites through their x scale and reverses their
		// movement.
		StartCoroutine(_show(flip ? -1 : 1, frame1, frame2));
	}

	IEnumerator _show(int dir, Sprite frame1, Sprite frame2)
	{
		// Opens the window in which the particleDelay and hitCount setters accept values;
		// _waitHide closes it.
		waitForVariable = true;

		Utils.Hide(subSprite.gameObject);
		Utils.Show(Container, mainSprite.gameObject);
		TweenAlpha.Begin (BackgroundBlack, 1/100f, 1);
		TweenAlpha.Begin (mainSprite.gameObject, 1/100f, 1);
		mainSprite.sprite2D = frame1;
		mainSprite.MakePixelPerfect(false);
		mainSprite.SetDimensions(680, 305);
		mainSprite.transform.localPosition = Vector3.zero;
		mainSprite.transform.localScale = new Vector3(dir, 1);

		yield return null;
		// Waits for MyTween._iPosition to finish moving frame1 toward x 15 * dir before switching
		// frames.
		yield return StartCoroutine(MyTween._iPosition(mainSprite.gameObject, new Vector3(15 * dir, 0), false, 11));

		Utils.Hide(ChainNumberLabel.gameObject);
		Utils.Hide(ChainBonusLabel.gameObject);

		mainSprite.sprite2D = frame2;
		mainSprite.MakePixelPerfect(false);
		mainSprite.SetDimensions(680, 680);
		mainSprite.transform.localPosition = new Vector3(15 * dir, 0);
		mainSprite.transform.localScale = new Vector3(dir, 1);
		
		// subSprite is an identical copy of frame2 that grows to 1.5 times its size and fades out
		// over 0.3 s, while the main sprite fades out as well.
		subSprite.sprite2D = frame2;
		subSprite.MakePixelPerfect(false);
		subSprite.SetDimensions(680, 680);
		subSprite.transform.localPosition = new Vector3(15 * dir, 0);
		subSprite.transform.localScale = new Vector3(dir, 1);
		subSprite.alpha = 1;

		yield return null;
		Utils.Show(subSprite.gameObject);
		TweenScale.Begin(subSprite.gameObject, 0.3f, new Vector3(dir, 1) * 1.5f);
		TweenAlpha.Begin (subSprite.gameObject, 0.3f, 0);

		TweenAlpha.Begin (BackgroundBlack, 0.15f, 0);
		TweenAlpha.Begin (mainSprite.gameObject, 0.3f, 0);

		// Matches the 0.3 s fades before the unit container is shown again and Hide runs.
		yield return new WaitForSeconds(0.3f);
		if(BattleManager.instance != null)
		{
			Utils.Show(BattleManager.instance.UnitContainer.gameObject);
		}
		Hide();
	}

	[HideInInspector]
	public float particleDelay
	{
		get { return _particleDelay; }
		set 
		{
			if(waitForVariable)
			{
				_isParticleDelaySet = true;
				_particleDelay = value;
			}
		}
	}

	[HideInInspector]
	public float hitCount
	{
		get { return _hitCount; }
		set 
		{
			if(waitForVariable)
			{
				_isHitCountSet = true;
				_hitCount = value;
			}
		}
	}

    public void Hide()
    {
        Container.SetActive(false);

        Utils.DoNextSecs(0.2f, delegate { isReady = true; });

        StartCoroutine(_waitHide());
    }

    IEnumerator _waitHide()
    {
        float StartTime = Time.time;

        // Polls each frame until both values are set or DelayAfterHide seconds have passed.
        while ((!_isParticleDelaySet || !_isHitCountSet) && (Time.time - StartTime) < DelayAfterHide)
        {
            yield return null;
        }

        waitForVariable = false;

        float delay = (DelayAfterHide - (Time.time - StartTime));
        // Example: particleDelay 0.5, hitCount 3, delayBetweenHit 0.2 and delayAfterLastHit 0.4
        // give 0.5 + 0.6 + 0.4 = 1.5. If both values arrived 0.1 s after Hide, 1.4 s remain to
        // wait. When the total is 0 or less, the rest of DelayAfterHide is used instead.
        float delayFromParticle = (particleDelay + (hitCount * delayBetweenHit) + delayAfterLastHit);

        if (delayFromParticle > 0)
        {
            delay = delayFromParticle - (Time.time - StartTime);
        }

        particleDelay = 0;
        _isParticleDelaySet = false;

        hitCount = 0;
        _isHitCountSet = false;

        delayBetweenHit = 0;

        // A delay that is already used up still costs one frame before isShowing clears.
        if (delay <= 0)
        {
            yield return null;
        }
        else
        {

            yield return new WaitForSeconds(delay);
        }
        isShowing = false;
    }

    void ShowChainBonus()
    {
        TweenPosition.Begin(ChainBonusLabel.gameObject, 0.1667f, new Vector3((GameManager.instance.getGridScaleY == 1) ? 125 : 100, -200)).method = UITweener.Method.EaseOut;
    }

    /// <summary>
    /// Clears the static reference so callers do not reach a destroyed component.
    /// </summary>
    void OnDestroy()
    {
        instance = null;
    }
}
