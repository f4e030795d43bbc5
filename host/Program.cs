// The start: stands where Unity's player stands. It starts the game-server stand-in, registers the
// scene table, loads the first scene and runs frames on typed commands (README).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
				Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", Path.Combine(Path.GetTempPath(), "playerprefs-" + Environment.ProcessId + ".json"));
			}
			Scenes.Register();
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
				Send(rest, "OnClick", null, output);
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
				if (GameObject.Find(path) != null) {
					string tail = string.Join(" ", words, n, words.Length - n);
					if (tail.Length == 0) return new[] { path };
					return count == 2 ? new[] { path, tail } : new[] { path }.Concat(tail.Split(' ', 2)).ToArray();
				}
			}
			return rest.Split(' ', count);
		}

		static GameObject Find(string path, TextWriter output)
		{
			GameObject go = GameObject.Find(path);
			if (go == null) output.WriteLine("not found: " + path);
			return go;
		}

		static void Send(string path, string method, string arg, TextWriter output)
		{
			GameObject go = Find(path, output);
			if (go == null) return;
			if (arg == null) go.SendMessage(method, SendMessageOptions.DontRequireReceiver);
			else go.SendMessage(method, arg, SendMessageOptions.DontRequireReceiver);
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
