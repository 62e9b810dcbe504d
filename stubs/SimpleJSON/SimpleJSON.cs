// Stand-in for the SimpleJSON library: Parse, keys and the string cast, handed on to System.Text.Json.
using System.Text.Json;

namespace SimpleJSON {
	public static class JSON {
		public static JSONNode Parse(string text) {
			return new JSONNode(JsonDocument.Parse(text).RootElement);
		}
	}

	public class JSONNode {
		JsonElement element;

		internal JSONNode(JsonElement element) {
			this.element = element;
		}

		/// <summary>A missing key gives a node whose string is null.</summary>
		public JSONNode this[string key] {
			get {
				JsonElement child = default;
				if (element.ValueKind == JsonValueKind.Object) element.TryGetProperty(key, out child);
				return new JSONNode(child);
			}
		}

		public static explicit operator string(JSONNode node) {
			switch (node.element.ValueKind) {
				case JsonValueKind.Undefined:
				case JsonValueKind.Null:
					return null;
				case JsonValueKind.String:
					return node.element.GetString();
				default:
					return node.element.GetRawText();
			}
		}
	}
}
