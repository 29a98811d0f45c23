// Stand-in for the SimpleJSON library (no registry serves it): only the members its callers use,
// written from them, with the parsing handed to System.Text.Json.Nodes.
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON) => new JSONNode(JsonNode.Parse(aJSON));
    }

    public class JSONNode
    {
        // null for a missing key or a JSON null: such a node compares equal to null.
        internal readonly JsonNode node;

        internal JSONNode(JsonNode node) => this.node = node;

        public JSONNode this[string aKey] => new JSONNode((node as JsonObject)?[aKey]);
        public JSONNode this[int aIndex] => new JSONNode(node is JsonArray a && aIndex < a.Count ? a[aIndex] : null);
        public int Count => node is JsonArray a ? a.Count : 0;
        public bool AsBool => node?.GetValueKind() == JsonValueKind.True;
        public JSONArray AsArray => node is JsonArray ? new JSONArray(node) : null;

        public IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator()
        {
            if (node is JsonArray a)
                foreach (var item in a) yield return new KeyValuePair<string, JSONNode>(null, new JSONNode(item));
        }

        // Compact JSON text.
        public override string ToString() => node?.ToJsonString() ?? "null";

        // A string's value, any other node's JSON text.
        public static explicit operator string(JSONNode d) =>
            d?.node == null ? null : d.node.GetValueKind() == JsonValueKind.String ? d.node.GetValue<string>() : d.ToString();

        public static implicit operator JSONNode(KeyValuePair<string, JSONNode> aKeyValue) => aKeyValue.Value;

        public static bool operator ==(JSONNode a, object b) => b switch
        {
            null => a?.node == null,
            bool v => a?.node?.GetValueKind() == (v ? JsonValueKind.True : JsonValueKind.False),
            _ => (string)a == b.ToString()
        };

        public static bool operator !=(JSONNode a, object b) => !(a == b);
    }

    public class JSONArray : JSONNode
    {
        internal JSONArray(JsonNode node) : base(node) { }
    }
}
