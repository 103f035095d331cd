// Working replacement of SimpleJSON on System.Text.Json: parse, ordered object/array access, lazy missing nodes, JSON text output.
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace SimpleJSON
{
	public static class JSON
	{
		public static JSONNode Parse(string aJSON)
		{
			var opts = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
			using (JsonDocument doc = JsonDocument.Parse(aJSON, opts))
				return JSONNode.from(doc.RootElement);
		}
	}

	public class JSONNode
	{
		enum Kind { Object, Array, String, Number, Bool, Null, Lazy }

		Kind kind;
		string text; // string value, or the literal of a number/bool
		List<KeyValuePair<string, JSONNode>> children;
		Dictionary<string, JSONNode> byKey;

		JSONNode(Kind k, string t = null) { kind = k; text = t; }

		internal static JSONNode from(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					var o = new JSONNode(Kind.Object) { children = new List<KeyValuePair<string, JSONNode>>(), byKey = new Dictionary<string, JSONNode>() };
					foreach (JsonProperty p in e.EnumerateObject())
					{
						JSONNode v = from(p.Value);
						int i = o.byKey.ContainsKey(p.Name) ? o.children.FindIndex(kv => kv.Key == p.Name) : -1;
						if (i >= 0) o.children[i] = new KeyValuePair<string, JSONNode>(p.Name, v); // later duplicate wins, keeps its place
						else o.children.Add(new KeyValuePair<string, JSONNode>(p.Name, v));
						o.byKey[p.Name] = v;
					}
					return o;
				case JsonValueKind.Array:
					var a = new JSONNode(Kind.Array) { children = new List<KeyValuePair<string, JSONNode>>() };
					foreach (JsonElement c in e.EnumerateArray()) a.children.Add(new KeyValuePair<string, JSONNode>("", from(c)));
					return a;
				case JsonValueKind.String: return new JSONNode(Kind.String, e.GetString());
				// The number's literal text is kept and written back unchanged, so 1.0 stays
				// "1.0". SimpleJSON stores a double and writes it reformatted, which gives "1".
				case JsonValueKind.Number: return new JSONNode(Kind.Number, e.GetRawText());
				case JsonValueKind.True: return new JSONNode(Kind.Bool, "true");
				case JsonValueKind.False: return new JSONNode(Kind.Bool, "false");
				default: return new JSONNode(Kind.Null);
			}
		}

		public JSONNode this[string aKey]
		{
			get
			{
				JSONNode n;
				if (byKey != null && byKey.TryGetValue(aKey, out n)) return n;
				return new JSONNode(Kind.Lazy);
			}
		}

		public JSONNode this[int aIndex]
		{
			get
			{
				if (children != null && aIndex >= 0 && aIndex < children.Count) return children[aIndex].Value;
				return new JSONNode(Kind.Lazy);
			}
		}

		public int Count { get { return children == null ? 0 : children.Count; } }

		public bool IsNull { get { return kind == Kind.Null; } }

		public int AsInt
		{
			get
			{
				double d;
				return (kind == Kind.String || kind == Kind.Number)
					&& double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (int)d : 0;
			}
		}

		public struct Enumerator
		{
			List<KeyValuePair<string, JSONNode>> list;
			int index;
			internal Enumerator(List<KeyValuePair<string, JSONNode>> l) { list = l; index = -1; }
			public bool MoveNext() { return list != null && ++index < list.Count; }
			public KeyValuePair<string, JSONNode> Current { get { return list[index]; } }
		}

		public Enumerator GetEnumerator() { return new Enumerator(children); }

		public override string ToString()
		{
			var sb = new StringBuilder();
			write(sb);
			return sb.ToString();
		}

		void write(StringBuilder sb)
		{
			switch (kind)
			{
				case Kind.Object:
				case Kind.Array:
					sb.Append(kind == Kind.Object ? '{' : '[');
					for (int i = 0; i < children.Count; i++)
					{
						if (i > 0) sb.Append(',');
						if (kind == Kind.Object) { escape(sb, children[i].Key); sb.Append(':'); }
						children[i].Value.write(sb);
					}
					sb.Append(kind == Kind.Object ? '}' : ']');
					break;
				case Kind.String: escape(sb, text); break;
				case Kind.Number:
				case Kind.Bool: sb.Append(text); break;
				default: sb.Append("null"); break;
			}
		}

		static void escape(StringBuilder sb, string s)
		{
			sb.Append('"');
			foreach (char c in s)
			{
				switch (c)
				{
					case '\\': sb.Append("\\\\"); break;
					case '"': sb.Append("\\\""); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					case '\b': sb.Append("\\b"); break;
					case '\f': sb.Append("\\f"); break;
					default:
						if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("X4"));
						else sb.Append(c);
						break;
				}
			}
			sb.Append('"');
		}

		// As in SimpleJSON, an explicit JSON null and a missing (lazy) node both compare equal to null.
		static bool isNullish(object o)
		{
			JSONNode n = o as JSONNode;
			return ReferenceEquals(o, null) || !ReferenceEquals(n, null) && (n.kind == Kind.Null || n.kind == Kind.Lazy);
		}

		public static bool operator ==(JSONNode a, object b)
		{
			if (ReferenceEquals(a, b)) return true;
			bool aNull = isNullish(a);
			return aNull ? isNullish(b) : !isNullish(b) && a.Equals(b);
		}

		public static bool operator !=(JSONNode a, object b) { return !(a == b); }
		public override bool Equals(object obj) { return ReferenceEquals(this, obj); }
		public override int GetHashCode() { return base.GetHashCode(); }
	}
}
