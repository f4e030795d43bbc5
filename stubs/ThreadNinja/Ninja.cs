// Stand-in for CielaSpike Thread Ninja's Ninja: the values a routine started with
// StartCoroutineAsync yields to move to the main loop (JumpToUnity) or back to a worker thread
// (JumpBack).
namespace CielaSpike
{
	public static class Ninja
	{
		public static readonly object JumpToUnity = new object();
		public static readonly object JumpBack = new object();
	}
}
