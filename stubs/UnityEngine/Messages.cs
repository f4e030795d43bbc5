// Stand-in for Unity's engine: the script messages, found by name on the component's type (private
// ones too) and called through reflection; exceptions are logged and counted, never thrown on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Messages
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		static readonly Dictionary<Type, Dictionary<string, MethodInfo[]>> sCache = new Dictionary<Type, Dictionary<string, MethodInfo[]>>();
		static readonly object sLock = new object();

		// The methods of that name declared by the most derived type that has any.
		internal static MethodInfo[] Find(Type type, string name)
		{
			lock (sLock)
			{
				Dictionary<string, MethodInfo[]> byName;
				if (!sCache.TryGetValue(type, out byName)) { byName = new Dictionary<string, MethodInfo[]>(); sCache[type] = byName; }
				MethodInfo[] found;
				if (byName.TryGetValue(name, out found)) return found;
				found = null;
				for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				{
					List<MethodInfo> l = null;
					foreach (MethodInfo m in t.GetMethods(Flags))
					{
						if (m.Name != name || m.IsGenericMethodDefinition || m.GetParameters().Length > 1) continue;
						if (l == null) l = new List<MethodInfo>();
						l.Add(m);
					}
					if (l != null) { found = l.ToArray(); break; }
				}
				byName[name] = found;
				return found;
			}
		}

		static MethodInfo Pick(MethodInfo[] methods, object value, bool hasValue)
		{
			MethodInfo zero = null, one = null;
			foreach (MethodInfo m in methods)
			{
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 0) { if (zero == null) zero = m; }
				else if (value == null || ps[0].ParameterType.IsInstanceOfType(value))
				{
					if (one == null) one = m;
				}
			}
			if (hasValue && one != null) return one;
			return zero ?? one;
		}

		// Calls the method; returns what it returned (null for void or on an exception).
		internal static object InvokeByName(object target, string name, object value, bool hasValue)
		{
			MethodInfo[] ms = Find(target.GetType(), name);
			if (ms == null) return null;
			MethodInfo m = Pick(ms, value, hasValue);
			if (m == null) return null;
			return Call(target, m, value);
		}

		internal static object Call(object target, MethodInfo m, object value)
		{
			ParameterInfo[] ps = m.GetParameters();
			object[] args = null;
			if (ps.Length == 1)
			{
				Type pt = ps[0].ParameterType;
				if (value == null && pt.IsValueType) value = Activator.CreateInstance(pt);
				args = new object[] { value };
			}
			try
			{
				return m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				EngineHost.ReportException(e.InnerException ?? e, target as Object);
				return null;
			}
			catch (ArgumentException e)
			{
				EngineHost.ReportException(e, target as Object);
				return null;
			}
		}

		// Sends a message to one component: true when it has such a method. IEnumerator results of a
		// MonoBehaviour run as coroutines, as the engine does for Start and sent messages.
		internal static bool Send(Component c, string name, object value, bool hasValue)
		{
			MethodInfo[] ms = Find(c.GetType(), name);
			if (ms == null) return false;
			MethodInfo m = Pick(ms, value, hasValue);
			if (m == null) return false;
			object r = Call(c, m, value);
			IEnumerator e = r as IEnumerator;
			MonoBehaviour mb = c as MonoBehaviour;
			if (e != null && mb != null && typeof(IEnumerator).IsAssignableFrom(m.ReturnType)) Scheduler.Start(mb, e, null);
			return true;
		}

		internal static bool SendToObject(GameObject go, string name, object value, bool hasValue)
		{
			if (!Object.IsAlive(go) || !go.activeInHierarchy) return false;
			bool received = false;
			foreach (Component c in go.mComponents.ToArray())
			{
				if (!Object.IsAlive(c) || !(c is MonoBehaviour)) continue;
				received |= Send(c, name, value, hasValue);
			}
			return received;
		}
	}
}
