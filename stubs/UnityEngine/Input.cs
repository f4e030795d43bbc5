// Stand-in for Unity's engine: Input. There is no screen to touch here: no touches, keys or buttons
// are down, unless a test or the host puts touches in.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Touch
	{
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
	}

	public static class Input
	{
		internal static readonly List<Touch> sTouches = new List<Touch>();

		public static int touchCount { get { return sTouches.Count; } }
		public static Touch GetTouch(int index) { return sTouches[index]; }
	}
}
