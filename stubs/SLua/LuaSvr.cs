// Stand-in for SLua's LuaSvr: owns the Lua state the game runs its battle script in. init makes
// the state and calls back when it is ready (at once: there are no C# bindings to register).
using System;

namespace SLua
{
	public class LuaSvr
	{
		public LuaState luaState { get; private set; }

		public void init(Action<int> tick, Action complete)
		{
			luaState = new LuaState();
			if (tick != null)
			{
				tick(100);
			}
			if (complete != null)
			{
				complete();
			}
		}
	}
}
