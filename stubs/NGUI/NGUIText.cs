// Stand-in for NGUI (a Unity UI plug-in): NGUIText, its text layout settings.
// Written from the game's calls; not NGUI's code.
public static class NGUIText
{
	public enum Alignment
	{
		Automatic,
		Right,
	}
}
