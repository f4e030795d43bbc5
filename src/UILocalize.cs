using UnityEngine;

/// <summary>
/// Localize widget works easiest when your localization entries are named passing the widget name.
/// Alternatively you can specify a key directly, or even change the value within the widget from
/// another script, properly registering it with the localization manager.
/// </summary>

[AddComponentMenu("NGUI/UI/Localize")]
[RequireComponent(typeof(UIWidget))]
[ExecuteInEditMode]
public class UILocalize : MonoBehaviour
{
	public bool printDebug = false;
	/// <summary>
	/// Localization key. If left empty, the label's text will be used as the key.
	/// </summary>

	public string key;

	/// <summary>
	/// Localize the widget on every enable, the first before Start too, so a language changed while
	/// it was off shows once it is back.
	/// </summary>

	void OnEnable()
	{
		if (printDebug)
		{
			Debug.LogError("OnEnable 01");
		}
		

		if (printDebug)
		{
			Debug.LogError("OnEnable 03");
		}
		

		if (printDebug)
		{
			Debug.LogError("OnEnable 04");
		}
		

		OnLocalize();
	}

	/// <summary>
	/// Localize the widget on start.
	/// </summary>

	void Start()
	{

		if (printDebug)
		{
			Debug.LogError("Start 01");
		}
		

		if (printDebug)
		{
			Debug.LogError("Start 03");
		}
		

		OnLocalize();
	}

	void OnLocalize ()
	{
		if (printDebug)
		{
			Debug.LogError("OnLocalize 01");
		}
		

		// If no key was specified, use the widget's text as the localization key
        if (string.IsNullOrEmpty(key))
        {
			if (printDebug)
			{
				Debug.LogError("OnLocalize 02");
			}
			

            UILabel lbl = GetComponent<UILabel>();

			if (lbl != null)
			{
				if (printDebug)
				{
					Debug.LogError("OnLocalize 03");
				}
				

				// The label text is stored as the key, so later calls look up this same key even
				// after the text has been replaced by its translation.
				key = lbl.text;
			}
        }
		
		// If we still don't have a key, leave the value as blank
		if (printDebug)
		{
			Debug.LogError("OnLocalize 04");
		}
		
		
		
		if (!string.IsNullOrEmpty(key))
        {
			if (printDebug)
			{
				Debug.LogError("OnLocalize 05 key: " + key);
			}
			

			// Passing through the value setter means an empty lookup result leaves the widget
			// unchanged.
			value = Localization.Get(key);
        }
		
	}

	/// <summary>
	/// Localize the widget with the specified value.
	/// </summary>

	public string value { set {
		if (printDebug)
		{
			Debug.LogError("OnSetValue 01 value: " + value);
		}
		

		// A null or empty value changes nothing, so the widget keeps its current text or sprite.
		if (!string.IsNullOrEmpty(value))
        {
			UIWidget wid = GetComponent<UIWidget>();
			UILabel lbl = wid as UILabel;
			UISprite sp = wid as UISprite;

			if (lbl != null)
			{
				// Input fields should have their values set, not labels
				UIInput input = NGUITools.FindInParents<UIInput>(lbl.gameObject);

				// Only the input's own label gets the value as default text; other labels inside
				// an input are set directly.
				if (input != null && input.label == lbl)
				{
					input.defaultText = value;
				}
				else
				{
					lbl.text = value;
				}
			}
			else if (sp != null)
			{
				// Buttons should have their background updated as well
				UIButton btn = NGUITools.FindInParents<UIButton>(sp.gameObject);

				// Only a button tinting this sprite gets its normal sprite swapped, so its state
				// changes keep the localized image.
				if (btn != null && btn.tweenTarget == sp.gameObject)
				{
					btn.normalSprite = value;
				}

				sp.spriteName = value;
				// Resizes the widget to the new sprite's pixel size.
				sp.MakePixelPerfect();
			}
			
		}

	} }
}
