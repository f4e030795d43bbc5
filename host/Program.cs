// The start: stands where Unity's player stands. It starts the game-server stand-in, registers the
// scene table, loads the first scene and runs frames on typed commands (README).
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace Host
{
	public static class Program
	{
		static GameServer.Server server;

		public static int Main(string[] args)
		{
			Boot();
			TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
			string line;
			while ((line = input.ReadLine()) != null) {
				if (!Execute(line, Console.Out)) break;
			}
			server?.Dispose();
			return 0;
		}

		/// Starts the server stand-in unless WWW_PROXY names one, sets the environment, registers the
		/// scenes and loads the first one.
		public static void Boot()
		{
			if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("WWW_PROXY"))) {
				server = new GameServer.Server();
				Environment.SetEnvironmentVariable("WWW_PROXY", server.Start());
			}
			if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PLAYERPREFS_FILE"))) {
				Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", Path.Combine(Path.GetTempPath(), "playerprefs-" + Guid.NewGuid().ToString("N") + ".json"));
			}
			Scenes.Register();
			Prefabs.Register();
			EngineHost.LoadScene(Scenes.First);
		}

		/// Runs one command line; false on quit.
		public static bool Execute(string line, TextWriter output)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#")) return true;
			string[] words = line.Split(' ', 2);
			string rest = words.Length > 1 ? words[1].Trim() : "";
			switch (words[0]) {
			case "frames":
				EngineHost.Frames(int.Parse(rest));
				break;
			case "wait":
				EngineHost.Seconds(float.Parse(rest, System.Globalization.CultureInfo.InvariantCulture));
				break;
			case "click":
				Click(rest, output);
				EngineHost.Frame();
				break;
			case "send": {
				string[] parts = SplitPath(rest, 3);
				Send(parts[0], parts.Length > 1 ? parts[1] : "", parts.Length > 2 ? parts[2] : null, output);
				EngineHost.Frame();
				break;
			}
			case "type": {
				string[] parts = SplitPath(rest, 2);
				GameObject go = Find(parts[0], output);
				if (go != null) go.GetComponent<UIInput>().value = parts.Length > 1 ? parts[1] : "";
				EngineHost.Frame();
				break;
			}
			case "tree":
				output.Write(Tree(rest.Length > 0 ? Find(rest, output) : null));
				break;
			case "quit":
				return false;
			default:
				output.WriteLine("unknown command: " + words[0]);
				break;
			}
			return true;
		}

		/// The path and the words after it: the path is the longest run of leading words that names
		/// an object, so that a path may hold spaces ("UI Root/...").
		static string[] SplitPath(string rest, int count)
		{
			string[] words = rest.Split(' ');
			for (int n = words.Length; n > 1; n--) {
				string path = string.Join(" ", words, 0, n);
				if (Resolve(path) != null) {
					string tail = string.Join(" ", words, n, words.Length - n);
					if (tail.Length == 0) return new[] { path };
					return count == 2 ? new[] { path, tail } : new[] { path }.Concat(tail.Split(' ', 2)).ToArray();
				}
			}
			return rest.Split(' ', count);
		}

		static GameObject Find(string path, TextWriter output)
		{
			GameObject go = Resolve(path);
			if (go == null) output.WriteLine("not found: " + path);
			return go;
		}

		/// An active object by path, as GameObject.Find takes it, where NAME#N picks the Nth (from 1)
		/// of several objects with that name.
		public static GameObject Resolve(string path)
		{
			if (!path.Contains('#')) return GameObject.Find(path);
			string[] parts = path.Trim('/').Split('/');
			int first;
			string name = Numbered(parts[0], out first);
			IEnumerable<GameObject> candidates = path.StartsWith("/") ? EngineHost.Roots : EngineHost.Roots.SelectMany(Subtree);
			foreach (GameObject start in candidates.Where(go => go.name == name && go.activeInHierarchy).Skip(first - 1).Take(first > 1 ? 1 : int.MaxValue)) {
				Transform t = start.transform;
				for (int i = 1; i < parts.Length && t != null; i++) {
					int n;
					string child = Numbered(parts[i], out n);
					t = Enumerable.Range(0, t.childCount).Select(t.GetChild)
						.Where(c => c.name == child && c.gameObject.activeInHierarchy).Skip(n - 1).FirstOrDefault();
				}
				if (t != null) return t.gameObject;
			}
			return null;
		}

		static string Numbered(string part, out int n)
		{
			int hash = part.LastIndexOf('#');
			n = 1;
			if (hash < 0 || !int.TryParse(part.Substring(hash + 1), out n)) return part;
			return part.Substring(0, hash);
		}

		static IEnumerable<GameObject> Subtree(GameObject go)
		{
			yield return go;
			for (int i = 0; i < go.transform.childCount; i++)
				foreach (GameObject c in Subtree(go.transform.GetChild(i).gameObject)) yield return c;
		}

		/// NGUI's OnClick, as a touch sends it: a button whose isEnabled is false takes no touch.
		static void Click(string path, TextWriter output)
		{
			GameObject go = Find(path, output);
			if (go == null) return;
			if (go.GetComponents<UIButton>().Any(b => !b.isEnabled)) {
				output.WriteLine("disabled: " + path);
				return;
			}
			go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		}

		/// Calls the method on each script of the object that has one taking these arguments, each
		/// read as the parameter's type: a number, true/false, an enum member, text, or a PATH for a
		/// GameObject or a component.
		static void Send(string path, string method, string args, TextWriter output)
		{
			GameObject go = Find(path, output);
			if (go == null) return;
			string[] words = string.IsNullOrEmpty(args) ? new string[0] : args.Split(' ');
			bool called = false;
			foreach (MonoBehaviour script in go.GetComponents<MonoBehaviour>()) {
				for (Type type = script.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType) {
					object[] values = null;
					// The overload that takes as many arguments as there are words first.
					MethodInfo m = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.OrderBy(c => c.GetParameters().Length == words.Length ? 0 : 1).ThenByDescending(c => c.GetParameters().Length)
						.FirstOrDefault(c => c.Name == method && !c.IsGenericMethodDefinition && (values = Arguments(c.GetParameters(), words)) != null);
					if (m == null) continue;
					EngineHost.Call(script, m, values);
					called = true;
					break;
				}
			}
			if (!called) output.WriteLine("no method: " + method + " on " + path);
		}

		/// The words read as the parameters' values, a missing optional one its default; the last
		/// parameter takes the rest of the words. Null where they don't fit.
		static object[] Arguments(ParameterInfo[] ps, string[] words)
		{
			if (words.Length > ps.Length && ps.Length == 0) return null;
			object[] values = new object[ps.Length];
			for (int i = 0; i < ps.Length; i++) {
				if (i >= words.Length) {
					if (!ps[i].IsOptional) return null;
					values[i] = ps[i].DefaultValue;
					continue;
				}
				string word = i == ps.Length - 1 ? string.Join(" ", words, i, words.Length - i) : words[i];
				if (!Argument(ps[i].ParameterType, word, out values[i])) return null;
			}
			return values;
		}

		static bool Argument(Type type, string word, out object value)
		{
			value = null;
			CultureInfo inv = CultureInfo.InvariantCulture;
			if (type == typeof(string)) { value = word; return true; }
			if (type == typeof(bool)) {
				bool b;
				if (!bool.TryParse(word, out b)) return false;
				value = b;
				return true;
			}
			if (type.IsEnum) {
				if (!Enum.IsDefined(type, word)) return false;
				value = Enum.Parse(type, word);
				return true;
			}
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) {
				GameObject go = Resolve(word);
				if (go == null) return false;
				value = type == typeof(GameObject) ? go : go.GetComponent(type);
				return value != null;
			}
			if (type.IsPrimitive || type == typeof(decimal)) {
				double d;
				if (!double.TryParse(word, NumberStyles.Float, inv, out d)) return false;
				try { value = Convert.ChangeType(d, type, inv); } catch (OverflowException) { return false; }
				return true;
			}
			return false;
		}

		/// The active hierarchy with each label's text and each button's state.
		public static string Tree(GameObject from = null)
		{
			StringBuilder sb = new StringBuilder();
			if (from != null) Print(from.transform, 0, sb);
			else foreach (GameObject root in EngineHost.Roots) Print(root.transform, 0, sb);
			return sb.ToString();
		}

		static void Print(Transform t, int depth, StringBuilder sb)
		{
			if (!t.gameObject.activeSelf) return;
			sb.Append(' ', depth * 2).Append(t.name);
			// GetComponents, unlike GetComponent on a blank object, adds nothing.
			foreach (UILabel label in t.GetComponents<UILabel>()) sb.Append(" \"").Append(label.text).Append('"');
			foreach (UIButton button in t.GetComponents<UIButton>()) sb.Append(button.isEnabled ? " [button]" : " [button disabled]");
			sb.AppendLine();
			for (int i = 0; i < t.childCount; i++) Print(t.GetChild(i), depth + 1, sb);
		}
	}
}
