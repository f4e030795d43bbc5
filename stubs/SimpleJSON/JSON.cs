// Stand-in for SimpleJSON (the JSON library for Unity): JSON.Parse, which reads JSON text into a
// node tree. The reading itself is handed on to System.Text.Json.
using System.Text;
using System.Text.Json;

namespace SimpleJSON
{
	public static class JSON
	{
		// Empty text gives a missing node (equal to null); text that is not JSON throws.
		public static JSONNode Parse(string aJSON)
		{
			if (string.IsNullOrWhiteSpace(aJSON))
				return new JSONLazyCreator(new JSONNode(), null);
			JsonDocumentOptions options = new JsonDocumentOptions();
			options.AllowTrailingCommas = true;
			options.CommentHandling = JsonCommentHandling.Skip;
			options.MaxDepth = 256;
			using (JsonDocument doc = JsonDocument.Parse(QuoteInnerQuotes(aJSON), options))
			{
				return Build(doc.RootElement);
			}
		}

		// A quote inside a text that is not followed by what may come after a text (a comma, a colon,
		// a closing bracket or the end) belongs to the text, as in the game's own literals.
		static string QuoteInnerQuotes(string text)
		{
			StringBuilder sb = new StringBuilder(text.Length);
			bool inText = false;
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (inText && c == '\\' && i + 1 < text.Length)
				{
					sb.Append(c).Append(text[++i]);
					continue;
				}
				if (c == '"')
				{
					if (!inText) inText = true;
					else
					{
						int next = i + 1;
						while (next < text.Length && char.IsWhiteSpace(text[next])) next++;
						if (next < text.Length && ",:}]".IndexOf(text[next]) < 0)
						{
							sb.Append("\\\"");
							continue;
						}
						inText = false;
					}
				}
				sb.Append(c);
			}
			return sb.ToString();
		}

		static JSONNode Build(JsonElement e)
		{
			switch (e.ValueKind)
			{
			case JsonValueKind.Object:
				JSONClass c = new JSONClass();
				foreach (JsonProperty p in e.EnumerateObject())
					c.Add(p.Name, Build(p.Value));
				return c;
			case JsonValueKind.Array:
				JSONArray a = new JSONArray();
				foreach (JsonElement item in e.EnumerateArray())
					a.Add(Build(item));
				return a;
			case JsonValueKind.String:
				return new JSONData(e.GetString());
			case JsonValueKind.Number:
				return new JSONData(e.GetRawText());
			case JsonValueKind.True:
				return new JSONData("true");
			case JsonValueKind.False:
				return new JSONData("false");
			default:
				return new JSONData(null);
			}
		}
	}
}
