// Stand-in for SimpleJSON (the JSON library for Unity): JSONNode, the base of every node of a
// parsed or built JSON tree. Written from the game's callers.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
	public class JSONNode : IEnumerable
	{
		public virtual JSONNode this[string aKey]
		{
			// Reading a key of a plain value gives a missing node here (equal to null, writable
			// through); SimpleJSON's base node gives null itself.
			get { return new JSONLazyCreator(this, aKey); }
			set { }
		}

		public virtual JSONNode this[int aIndex]
		{
			get { return new JSONLazyCreator(this, aIndex); }
			set { }
		}

		public virtual string Value
		{
			get { return string.Empty; }
		}

		public virtual int Count { get { return 0; } }

		public virtual IEnumerable<JSONNode> Children { get { yield break; } }

		public virtual void Add(string aKey, JSONNode aItem) { }

		public virtual void Add(JSONNode aItem) { Add(null, aItem); }

		public virtual JSONNode Remove(string aKey) { return null; }

		public virtual JSONNode Remove(int aIndex) { return null; }

		// A node that is not there: a missing key, or a container read through one and not yet
		// written to. It compares equal to null.
		internal virtual bool IsMissing { get { return false; } }

		public virtual JSONArray AsArray { get { return this as JSONArray; } }

		public virtual JSONClass AsObject { get { return this as JSONClass; } }

		public string AsString
		{
			get { return Value; }
		}

		public int AsInt
		{
			get
			{
				int i;
				if (int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
					return i;
				// Unlike SimpleJSON, which gives 0 for any text int.TryParse rejects, a number
				// with a fraction or exponent falls through to here and is cut toward zero: "3.7"
				// gives 3, "-2.5" gives -2.
				double d;
				if (double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) && d >= int.MinValue && d <= int.MaxValue)
					return (int)d;
				return 0;
			}
			set { SetBare(value.ToString(CultureInfo.InvariantCulture)); }
		}

		public long AsLong
		{
			get
			{
				long l;
				if (long.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out l))
					return l;
				double d;
				if (double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) && d >= long.MinValue && d <= long.MaxValue)
					return (long)d;
				return 0;
			}
		}

		public float AsFloat
		{
			get
			{
				float f;
				if (float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out f))
					return f;
				return 0f;
			}
		}

		public double AsDouble
		{
			get
			{
				double d;
				if (double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
					return d;
				return 0.0;
			}
		}

		// "true"/"false" in any casing, or a number that is not zero.
		public bool AsBool
		{
			get
			{
				bool b;
				if (bool.TryParse(Value, out b))
					return b;
				double d;
				if (double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
					return d != 0;
				return false;
			}
			set { SetBare(value ? "true" : "false"); }
		}

		internal virtual void SetBare(string aText) { }

		public IEnumerator<JSONNode> GetEnumerator()
		{
			foreach (JSONNode n in Children)
				yield return n;
		}

		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

		public static JSONNode Parse(string aJSON)
		{
			return JSON.Parse(aJSON);
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			WriteTo(sb);
			return sb.ToString();
		}

		internal virtual void WriteTo(StringBuilder sb) { }

		internal static void WriteString(StringBuilder sb, string s)
		{
			sb.Append('"');
			foreach (char c in s)
			{
				switch (c)
				{
				case '"': sb.Append("\\\""); break;
				case '\\': sb.Append("\\\\"); break;
				case '\n': sb.Append("\\n"); break;
				case '\r': sb.Append("\\r"); break;
				case '\t': sb.Append("\\t"); break;
				case '\b': sb.Append("\\b"); break;
				case '\f': sb.Append("\\f"); break;
				default:
					if (c < ' ')
						sb.Append("\\u").Append(((int)c).ToString("x4"));
					else
						sb.Append(c);
					break;
				}
			}
			sb.Append('"');
		}

		public static implicit operator JSONNode(string s)
		{
			return s == null ? null : new JSONData(s);
		}

		public static implicit operator string(JSONNode d)
		{
			return ReferenceEquals(d, null) ? null : d.Value;
		}

		/// <summary>
		/// Here a string compares with the node's text, so node == "abc" is true where Value is
		/// "abc"; SimpleJSON's == compares references only, apart from a missing node equalling
		/// null.
		/// </summary>
		public static bool operator ==(JSONNode a, object b)
		{
			if (ReferenceEquals(a, b))
				return true;
			bool aNull = ReferenceEquals(a, null) || a.IsMissing;
			if (b == null)
				return aNull;
			JSONNode bNode = b as JSONNode;
			if (bNode is not null)
				return aNull && bNode.IsMissing;
			string bString = b as string;
			if (bString != null)
				return !ReferenceEquals(a, null) && a.Value == bString;
			return false;
		}

		public static bool operator !=(JSONNode a, object b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return this == obj;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}

	// What a missing key or index reads as. Reading through it keeps giving missing nodes;
	// writing through it puts the written node into the parent, making the missing parents on
	// the way.
	internal class JSONLazyCreator : JSONNode
	{
		JSONNode owner;
		string key;
		int index = -1;
		JSONNode made;

		public JSONLazyCreator(JSONNode aOwner, string aKey)
		{
			owner = aOwner;
			key = aKey;
		}

		public JSONLazyCreator(JSONNode aOwner, int aIndex)
		{
			owner = aOwner;
			index = aIndex;
		}

		internal override bool IsMissing { get { return made is null || made.IsMissing; } }

		internal void Attach(JSONNode aNode)
		{
			made = aNode;
			if (key != null)
				owner[key] = aNode;
			else
				owner[index] = aNode;
		}

		T Make<T>() where T : JSONNode, new()
		{
			T t = made as T;
			if (t is null)
			{
				t = new T();
				Attach(t);
			}
			return t;
		}

		public override JSONNode this[string aKey]
		{
			get { return made is not null ? made[aKey] : new JSONLazyCreator(this, aKey); }
			set { Make<JSONClass>()[aKey] = value; }
		}

		public override JSONNode this[int aIndex]
		{
			get { return made is not null ? made[aIndex] : new JSONLazyCreator(this, aIndex); }
			set { Make<JSONArray>()[aIndex] = value; }
		}

		public override string Value
		{
			get { return made is not null ? made.Value : string.Empty; }
		}

		internal override void SetBare(string aText) { Make<JSONData>().SetBare(aText); }

		public override int Count { get { return made is not null ? made.Count : 0; } }

		public override IEnumerable<JSONNode> Children
		{
			get { return made is not null ? made.Children : new JSONNode[0]; }
		}

		public override void Add(string aKey, JSONNode aItem)
		{
			if (string.IsNullOrEmpty(aKey))
				Make<JSONArray>().Add(aItem);
			else
				Make<JSONClass>().Add(aKey, aItem);
		}

		public override JSONNode Remove(string aKey) { return made is not null ? made.Remove(aKey) : null; }

		public override JSONNode Remove(int aIndex) { return made is not null ? made.Remove(aIndex) : null; }

		// An empty container that joins the parent when first written to.
		public override JSONArray AsArray
		{
			get
			{
				if (made is not null)
					return made.AsArray;
				JSONArray a = new JSONArray();
				a.pending = this;
				return a;
			}
		}

		public override JSONClass AsObject
		{
			get
			{
				if (made is not null)
					return made.AsObject;
				JSONClass c = new JSONClass();
				c.pending = this;
				return c;
			}
		}

		internal override void WriteTo(StringBuilder sb)
		{
			if (made is not null)
				made.WriteTo(sb);
		}
	}
}
