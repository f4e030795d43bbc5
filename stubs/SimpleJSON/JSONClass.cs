// Stand-in for SimpleJSON (the JSON library for Unity): JSONClass, a JSON object whose keys keep
// the order they were added in. Written from the game's callers.
using System.Collections.Generic;
using System.Text;

namespace SimpleJSON
{
	public class JSONClass : JSONNode
	{
		List<string> order = new List<string>();
		Dictionary<string, JSONNode> dict = new Dictionary<string, JSONNode>();

		// Set where this object was read through a missing key: it joins that parent when first
		// written to.
		internal JSONLazyCreator pending;

		void Joined()
		{
			if (pending is not null)
			{
				JSONLazyCreator p = pending;
				pending = null;
				p.Attach(this);
			}
		}

		internal override bool IsMissing { get { return pending is not null; } }

		public override JSONNode this[string aKey]
		{
			get
			{
				JSONNode n;
				if (aKey != null && dict.TryGetValue(aKey, out n))
					return n;
				return new JSONLazyCreator(this, aKey);
			}
			set { Add(aKey, value); }
		}

		public override JSONNode this[int aIndex]
		{
			get
			{
				if (aIndex < 0 || aIndex >= order.Count)
					return new JSONLazyCreator(this, aIndex);
				return dict[order[aIndex]];
			}
			set
			{
				if (aIndex < 0 || aIndex >= order.Count)
					return;
				dict[order[aIndex]] = value ?? new JSONData(null);
				Joined();
			}
		}

		public override int Count { get { return order.Count; } }

		public override IEnumerable<JSONNode> Children
		{
			get
			{
				foreach (string k in order.ToArray())
					yield return dict[k];
			}
		}

		public IEnumerable<string> Keys { get { return order.ToArray(); } }

		public string FirstKey { get { return order.Count > 0 ? order[0] : null; } }

		public JSONNode FirstValue { get { return order.Count > 0 ? dict[order[0]] : new JSONLazyCreator(this, 0); } }

		public bool HasKey(string aKey)
		{
			return aKey != null && dict.ContainsKey(aKey);
		}

		// An existing key keeps its place and takes the new value; a key-less item gets a fresh key.
		public override void Add(string aKey, JSONNode aItem)
		{
			if (aKey == null)
				aKey = System.Guid.NewGuid().ToString();
			if (!dict.ContainsKey(aKey))
				order.Add(aKey);
			dict[aKey] = aItem ?? new JSONData(null);
			Joined();
		}

		public void AddIfNotExists(string aKey, JSONNode aItem)
		{
			if (!HasKey(aKey))
				Add(aKey, aItem);
		}

		public override JSONNode Remove(string aKey)
		{
			JSONNode n;
			if (aKey == null || !dict.TryGetValue(aKey, out n))
				return null;
			dict.Remove(aKey);
			order.Remove(aKey);
			return n;
		}

		public override JSONClass AsObject { get { return this; } }

		internal override void WriteTo(StringBuilder sb)
		{
			// An empty one prints with two spaces inside, as the game compares it.
			if (order.Count == 0)
			{
				sb.Append("{  }");
				return;
			}
			sb.Append('{');
			for (int i = 0; i < order.Count; i++)
			{
				if (i > 0)
					sb.Append(',');
				WriteString(sb, order[i]);
				sb.Append(':');
				dict[order[i]].WriteTo(sb);
			}
			sb.Append('}');
		}
	}
}
