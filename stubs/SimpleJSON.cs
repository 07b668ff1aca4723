// Stand-in for SimpleJSON, over System.Text.Json: reading nodes by key, arrays and string values.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string json) => JSONNode.Wrap(JsonDocument.Parse(json).RootElement);
    }

    /// <summary>
    /// A missing key gives plain null here, while SimpleJSON gives a placeholder node that only
    /// compares equal to null.
    /// </summary>
    public class JSONNode
    {
        protected readonly JsonElement _element;

        protected JSONNode(JsonElement element)
        {
            _element = element;
        }

        /// <summary>
        /// A missing key, or a node that is not an object, gives null.
        /// </summary>
        public JSONNode this[string key] =>
            _element.ValueKind == JsonValueKind.Object && _element.TryGetProperty(key, out var value) ? Wrap(value) : null;

        public string Value => _element.ValueKind == JsonValueKind.String ? _element.GetString() : _element.GetRawText();

        public static implicit operator string(JSONNode node) => node?.Value;

        internal static JSONNode Wrap(JsonElement element) =>
            element.ValueKind == JsonValueKind.Array ? new JSONArray(element) : new JSONNode(element);
    }

    public class JSONArray : JSONNode, IEnumerable<JSONNode>
    {
        internal JSONArray(JsonElement element) : base(element)
        {
        }

        public IEnumerator<JSONNode> GetEnumerator() => _element.EnumerateArray().Select(Wrap).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
