// Stand-in for SimpleJSON (the JSON library for Unity): JSONArray, a JSON array. Written from
// the game's callers.
using System.Collections.Generic;
using System.Text;

namespace SimpleJSON
{
	public class JSONArray : JSONNode
	{
		List<JSONNode> list = new List<JSONNode>();

		// Set where this array was read through a missing key: it joins that parent when first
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

		public override JSONNode this[int aIndex]
		{
			get
			{
				if (aIndex < 0 || aIndex >= list.Count)
					return new JSONLazyCreator(this, aIndex);
				return list[aIndex];
			}
			// An index past the end appends.
			set
			{
				if (aIndex < 0 || aIndex >= list.Count)
					Add(value);
				else
				{
					list[aIndex] = value ?? new JSONData(null);
					Joined();
				}
			}
		}

		public override JSONNode this[string aKey]
		{
			get { return new JSONLazyCreator(this, aKey); }
			set { Add(value); }
		}

		public override int Count { get { return list.Count; } }

		public override IEnumerable<JSONNode> Children
		{
			get
			{
				foreach (JSONNode n in list.ToArray())
					yield return n;
			}
		}

		public override void Add(string aKey, JSONNode aItem)
		{
			list.Add(aItem ?? new JSONData(null));
			Joined();
		}

		public void Insert(int aIndex, JSONNode aItem)
		{
			list.Insert(aIndex, aItem ?? new JSONData(null));
			Joined();
		}

		// True where an element holds that text.
		public bool Contain(string aValue)
		{
			foreach (JSONNode n in list)
			{
				if (n.Value == aValue)
					return true;
			}
			return false;
		}

		public override JSONNode Remove(int aIndex)
		{
			if (aIndex < 0 || aIndex >= list.Count)
				return null;
			JSONNode n = list[aIndex];
			list.RemoveAt(aIndex);
			return n;
		}

		// Removes the first element holding that text.
		public override JSONNode Remove(string aValue)
		{
			for (int i = 0; i < list.Count; i++)
			{
				if (list[i].Value == aValue)
					return Remove(i);
			}
			return null;
		}

		public override JSONArray AsArray { get { return this; } }

		internal override void WriteTo(StringBuilder sb)
		{
			// An empty one prints with two spaces inside, as the game compares it.
			if (list.Count == 0)
			{
				sb.Append("[  ]");
				return;
			}
			sb.Append('[');
			for (int i = 0; i < list.Count; i++)
			{
				if (i > 0)
					sb.Append(',');
				list[i].WriteTo(sb);
			}
			sb.Append(']');
		}
	}
}
