// Stand-in for SimpleJSON (the JSON library for Unity): JSONData, a single value (string, number,
// true/false) kept as its text. Written from the game's callers.
using System.Text;

namespace SimpleJSON
{
	public class JSONData : JSONNode
	{
		string data;
		// Numbers and true/false are written bare, everything else as a quoted string.
		bool bare;

		public JSONData()
		{
			data = string.Empty;
		}

		// A null string reads as the text "null", as a JSON null does.
		public JSONData(string aData)
		{
			data = aData ?? "null";
		}

		public JSONData(int aData)
		{
			AsInt = aData;
		}

		public JSONData(bool aData)
		{
			AsBool = aData;
		}

		internal static JSONData Bare(string aText)
		{
			JSONData d = new JSONData(aText);
			d.bare = true;
			return d;
		}

		public override string Value
		{
			get { return data; }
		}

		internal override void SetBare(string aText)
		{
			data = aText;
			bare = true;
		}

		internal override void WriteTo(StringBuilder sb)
		{
			if (bare)
				sb.Append(data);
			else
				WriteString(sb, data);
		}
	}
}
