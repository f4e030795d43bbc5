// Stand-in for Unity's engine: UnityEngine.UI.Text, a text on Unity's own UI (not NGUI).
// Written from the game's calls; it keeps its text and draws nothing.
namespace UnityEngine.UI
{
	public class Text : MonoBehaviour
	{
		string m_Text = "";

		public string text
		{
			get { return m_Text; }
			set { m_Text = value ?? ""; }
		}
	}
}
