// Stand-in for SLua's LuaState, over the MoonSharp Lua interpreter: doString runs a chunk, the
// indexer reads a global (a Lua string as string, a number as double, a boolean as bool, nil as
// null), print goes to Debug.Log. A Lua error is handed to errorDelegate and thrown.
// `import` is there for scripts that start with it; it binds no C# types.
using System;
using MoonSharp.Interpreter;
using UnityEngine;

namespace SLua
{
	public class LuaState
	{
		public static Action<string> errorDelegate;

		private readonly Script script;

		public LuaState()
		{
			script = new Script(CoreModules.Preset_SoftSandbox);
			script.Options.DebugPrint = msg => Debug.Log(msg);
			script.Globals["import"] = (Action<string>)(name => { });
		}

		public object doString(string str, string chunkname = "chunk")
		{
			try
			{
				return ToObject(script.DoString(str, null, chunkname));
			}
			catch (InterpreterException e)
			{
				string msg = e.DecoratedMessage ?? e.Message;
				if (errorDelegate != null)
				{
					errorDelegate(msg);
				}
				throw new Exception(msg, e);
			}
		}

		public object this[string path]
		{
			get { return ToObject(script.Globals.Get(path)); }
		}

		private static object ToObject(DynValue value)
		{
			if (value == null || value.IsNil())
			{
				return null;
			}
			return value.ToObject();
		}
	}
}
