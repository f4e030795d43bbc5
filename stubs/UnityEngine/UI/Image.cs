// Stand-in for Unity's engine: UnityEngine.UI.Image, a picture on Unity's own UI (not NGUI).
// Written from the game's calls; it keeps its sprite and draws nothing.
namespace UnityEngine.UI
{
	public class Image : MonoBehaviour
	{
		public Sprite sprite;
	}
}
