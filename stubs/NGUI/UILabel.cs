// Stand-in for NGUI (a Unity UI plug-in): UILabel, a widget that shows a text.
// Written from the game's calls; not NGUI's code. It keeps its text and style and draws nothing.
using UnityEngine;

public class UILabel : UIWidget
{
	public enum Effect
	{
		None,
		Outline8,
	}

	string mText = "";

	public Effect effectStyle = Effect.None;
	public Color effectColor = Color.black;
	public NGUIText.Alignment alignment = NGUIText.Alignment.Automatic;
	public bool applyGradient = false;
	public Color gradientTop = Color.white;
	public Color gradientBottom = new Color(0.7f, 0.7f, 0.7f);
	public int fontSize = 16;
	public int spacingY = 0;
	public bool BBCodeBold = false;

	public string text
	{
		get { return mText; }
		set
		{
			// Setting a label, even to the text it has, redraws it.
			mText = value ?? "";
			MarkAsChanged();
		}
	}

	// Whether there is anything to draw: an enabled label with some text.
	public bool hasVertices
	{
		get { return enabled && mText.Length > 0; }
	}
}
