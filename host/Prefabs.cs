// The prefab layouts: prefabs are engine assets and are not written. Where a screen that a job opens
// can't run without the layout that the editor gave its prefab (an array or list the editor filled, a
// child found by name or by index, a page left inactive, a script of the game's own on a button or a
// row), the layout is given here: one method a prefab, marked with the path that Resources.Load takes.
// The layouts of each part of the game stand in a file of their own beside this one (Prefabs.*.cs).
using System;
using System.Reflection;
using UnityEngine;

namespace Host
{
	[AttributeUsage(AttributeTargets.Method)]
	sealed class PrefabAttribute : Attribute
	{
		public readonly string Path;
		public PrefabAttribute(string path) { Path = path; }
	}

	public static partial class Prefabs
	{
		public static void Register()
		{
			foreach (MethodInfo m in typeof(Prefabs).GetMethods(BindingFlags.Static | BindingFlags.NonPublic)) {
				PrefabAttribute prefab = m.GetCustomAttribute<PrefabAttribute>();
				if (prefab == null) continue;
				Action<GameObject> layout = (Action<GameObject>)m.CreateDelegate(typeof(Action<GameObject>));
				EngineHost.RegisterPrefab(prefab.Path, layout);
			}
		}
	}
}
