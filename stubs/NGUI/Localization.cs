// Stand-in for NGUI (a Unity UI plug-in): Localization, the table of texts by key and language.
// Written from the game's calls; not NGUI's code. The table is a CSV: its first row is `KEY` then the
// language names, each other row a key then its text in each language. Until the game loads one, the
// table comes from Resources ("Localization", src/Resources/Localization.txt). Get gives the first
// language's text where the chosen one has none, and the key itself where the table has none at all;
// Get with arguments puts them in the text's {0}, {1}, ...
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class Localization
{
	static string[] mLanguages;
	static Dictionary<string, string[]> mDictionary;
	static int mLanguageIndex = -1;
	static string mWanted;

	public static string language
	{
		get
		{
			Ensure();
			return mLanguageIndex >= 0 ? mLanguages[mLanguageIndex] : null;
		}
		set
		{
			Ensure();
			if (mLanguages == null || string.IsNullOrEmpty(value)) return;
			mWanted = value;
			int index = System.Array.IndexOf(mLanguages, value);
			// A language the table doesn't have leaves the current one, until a loaded table has it.
			if (index < 0 || index == mLanguageIndex) return;
			mLanguageIndex = index;
			Relocalize();
		}
	}

	public static bool LoadCSV(TextAsset asset)
	{
		return asset != null && LoadCSV(asset.bytes);
	}

	public static bool LoadCSV(byte[] bytes)
	{
		return Load(bytes, true);
	}

	static bool Load(byte[] bytes, bool relocalize)
	{
		if (bytes == null) return false;
		string text = Encoding.UTF8.GetString(bytes);
		if (text.Length > 0 && text[0] == '\uFEFF') text = text.Substring(1);
		List<List<string>> rows = ParseCSV(text);
		if (rows.Count == 0 || rows[0].Count < 2 || rows[0][0] != "KEY") return false;

		string previous = mLanguageIndex >= 0 ? mLanguages[mLanguageIndex] : null;
		mLanguages = rows[0].GetRange(1, rows[0].Count - 1).ToArray();
		mDictionary = new Dictionary<string, string[]>();
		for (int r = 1; r < rows.Count; r++)
		{
			List<string> row = rows[r];
			if (row.Count == 0 || string.IsNullOrEmpty(row[0])) continue;
			string[] values = new string[mLanguages.Length];
			for (int i = 0; i < values.Length; i++) values[i] = i + 1 < row.Count ? row[i + 1] : null;
			mDictionary[row[0]] = values;
		}
		int keep = mWanted != null ? System.Array.IndexOf(mLanguages, mWanted) : -1;
		if (keep < 0 && previous != null) keep = System.Array.IndexOf(mLanguages, previous);
		mLanguageIndex = keep >= 0 ? keep : 0;
		if (relocalize) Relocalize();
		return true;
	}

	public static string Get(string key)
	{
		Ensure();
		if (key == null) return null;
		string[] values;
		if (mDictionary != null && mLanguageIndex >= 0 && mDictionary.TryGetValue(key, out values))
		{
			string v = values[mLanguageIndex];
			if (!string.IsNullOrEmpty(v)) return v;
			// A text the chosen language lacks is the first language's.
			if (!string.IsNullOrEmpty(values[0])) return values[0];
		}
		return key;
	}

	// The text's {0}, {1}, ... take the arguments in order ("var_days_left" with the days).
	public static string Get(string key, params object[] args)
	{
		string text = Get(key);
		if (text == null || args == null || args.Length == 0) return text;
		return string.Format(text, args);
	}

	public static bool Exists(string key)
	{
		Ensure();
		return key != null && mDictionary != null && mDictionary.ContainsKey(key);
	}

	static void Ensure()
	{
		if (mDictionary != null) return;
		// Loaded once only: a missing table isn't looked for again on every call.
		mDictionary = new Dictionary<string, string[]>();
		TextAsset asset = Resources.Load<TextAsset>("Localization");
		if (asset == null || !Load(asset.bytes, false)) mDictionary = new Dictionary<string, string[]>();
	}

	// Every active object hears OnLocalize, so what shows a text looks it up again.
	static void Relocalize()
	{
		foreach (GameObject go in Object.FindObjectsOfType<GameObject>())
		{
			if (go.transform.parent == null) go.BroadcastMessage("OnLocalize", SendMessageOptions.DontRequireReceiver);
		}
	}

	// Fields split by commas; a field in double quotes may hold commas, line breaks and doubled quotes.
	static List<List<string>> ParseCSV(string text)
	{
		List<List<string>> rows = new List<List<string>>();
		List<string> row = new List<string>();
		StringBuilder field = new StringBuilder();
		bool quoted = false;
		bool any = false;
		for (int i = 0; i < text.Length; i++)
		{
			char c = text[i];
			if (quoted)
			{
				if (c == '"')
				{
					if (i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
					else quoted = false;
				}
				else field.Append(c);
				continue;
			}
			switch (c)
			{
				case '"':
					quoted = true;
					any = true;
					break;
				case ',':
					row.Add(field.ToString());
					field.Length = 0;
					any = true;
					break;
				case '\r':
					break;
				case '\n':
					if (any || field.Length > 0) row.Add(field.ToString());
					if (row.Count > 0) rows.Add(row);
					row = new List<string>();
					field.Length = 0;
					any = false;
					break;
				default:
					field.Append(c);
					any = true;
					break;
			}
		}
		if (any || field.Length > 0) row.Add(field.ToString());
		if (row.Count > 0) rows.Add(row);
		return rows;
	}
}
