// Stand-in for the JSONObject library: read-only access to parsed JSON, handed on to System.Text.Json.
using System.Collections.Generic;
using System.Text.Json;

public class JSONObject {
	JsonElement element;

	public JSONObject(string text) : this(JsonDocument.Parse(text).RootElement) {
	}

	JSONObject(JsonElement element) {
		this.element = element;
	}

	public JSONObject this[string key] {
		get { return element.TryGetProperty(key, out JsonElement child) ? new JSONObject(child) : null; }
	}

	public List<JSONObject> list {
		get {
			List<JSONObject> items = new List<JSONObject>();
			foreach (JsonElement item in element.EnumerateArray()) items.Add(new JSONObject(item));
			return items;
		}
	}

	public float n {
		get { return element.GetSingle(); }
	}
}
