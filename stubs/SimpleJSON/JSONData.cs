// Stand-in for SimpleJSON (the JSON library for Unity): JSONData, a single value (string, number,
// true/false) kept as its text. Written from the game's callers.
using System.Text;

namespace SimpleJSON
{
	public class JSONData : JSONNode
	{
		string data;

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

		public override string Value
		{
			get { return data; }
		}

		internal override void SetBare(string aText)
		{
			data = aText;
		}

		// Numbers and true/false are written as quoted strings too, as BattleManager's
		// JsonToLuaObject expects of every value.
		internal override void WriteTo(StringBuilder sb)
		{
			WriteString(sb, data);
		}
	}
}
