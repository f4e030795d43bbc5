// Stand-in for SimpleJSON (the JSON library for Unity): JSON.Parse, which reads JSON text into a
// node tree. The reading itself is handed on to System.Text.Json.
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
			using (JsonDocument doc = JsonDocument.Parse(aJSON, options))
			{
				return Build(doc.RootElement);
			}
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
