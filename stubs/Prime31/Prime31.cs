// Stand-in for the social network's plug-in (no sign-in service): one player's graph read from the JSON file named by FB_GRAPH_FILE.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Prime31 {
	public enum HTTPVerb {
		GET,
		POST
	}

	public class P31Error {
		public string message;
	}

	public class FacebookMeResult {
		public string id;
		public string first_name;
	}

	public class FacebookShareContent {
		public string contentURL;
		public string quote;
	}

	public enum FacebookGameRequestActionType {
		Send
	}

	public class FacebookGameRequestContent {
		public FacebookGameRequestActionType requestActionType;
		public List<string> recipients;
		public string title;
		public string message;
		public string data;
		public bool frictionlessRequestsEnabled;
		public string objectId;
	}

	public static class FacebookManager {
		public static Action sessionOpenedEvent;
		public static Action<P31Error> loginFailedEvent;
		public static Action preLoginSucceededEvent;
		public static Action<object> graphRequestCompletedEvent;
		public static Action<P31Error> graphRequestFailedEvent;
	}

	public static class FacebookAndroid {
		static string token;
		static List<object> permissions = new List<object>();
		internal static Dictionary<string, object> graph;

		/// <summary>
		/// Does nothing here, while the plug-in's init starts the native Facebook SDK.
		/// </summary>
		public static void init(bool printDebugOutput) {
		}

		/// <summary>Opens a session on the graph file, or raises loginFailedEvent saying why not.</summary>
		public static void loginWithReadPermissions(string[] perms) {
			// Login only reads the graph file and opens no sign-in dialog, unlike the plug-in,
			// which runs Facebook's native login.
			string file = Environment.GetEnvironmentVariable("FB_GRAPH_FILE");
			string why = null;
			if (string.IsNullOrEmpty(file) || !File.Exists(file)) {
				why = "no graph file: set FB_GRAPH_FILE";
			} else {
				graph = (Dictionary<string, object>)Json.ToObject(JsonDocument.Parse(File.ReadAllText(file)).RootElement);
				if (!graph.ContainsKey("me")) why = "the graph file has no 'me'";
			}
			if (why != null) {
				if (FacebookManager.loginFailedEvent != null) FacebookManager.loginFailedEvent(new P31Error { message = why });
				return;
			}
			// The token is a random string, not a Facebook access token.
			token = Guid.NewGuid().ToString("N");
			permissions = new List<object>(perms);
			if (FacebookManager.sessionOpenedEvent != null) FacebookManager.sessionOpenedEvent();
		}

		public static bool isSessionValid() {
			return token != null;
		}

		public static string getAccessToken() {
			return token ?? string.Empty;
		}

		public static List<object> getSessionPermissions() {
			return permissions;
		}

		public static void logout() {
			token = null;
			permissions = new List<object>();
		}

		public static void showFacebookShareDialog(FacebookShareContent content) {
			// The share dialog is only printed to the console; nothing is shared.
			Console.WriteLine("[FacebookAndroid] share dialog: " + content.contentURL + " \"" + content.quote + "\"");
		}

		public static void showGameRequestDialog(FacebookGameRequestContent content) {
			// The game request is only printed to the console; nothing is sent.
			Console.WriteLine("[FacebookAndroid] game request dialog to " + string.Join(",", content.recipients) + ": object id '" + content.objectId + "', data " + content.data);
		}
	}

	public class Facebook {
		public static Facebook instance = new Facebook();

		public void graphRequest(string path, HTTPVerb verb, Action<string, object> completionHandler) {
			graphRequest(path, verb, null, completionHandler);
		}

		/// <summary>Answers the graph's value for the path; a POST with method delete removes it.</summary>
		public void graphRequest(string path, HTTPVerb verb, Dictionary<string, object> parameters, Action<string, object> completionHandler) {
			// The query string is dropped and the path is looked up among the file's top-level
			// keys. The plug-in instead calls the Facebook Graph API over the network.
			string key = path.TrimStart('/').Split('?')[0];
			Dictionary<string, object> graph = FacebookAndroid.graph;
			if (graph == null || !FacebookAndroid.isSessionValid() || !graph.ContainsKey(key)) {
				P31Error error = new P31Error { message = "graph request failed: no '" + key + "' in the session's graph" };
				if (FacebookManager.graphRequestFailedEvent != null) FacebookManager.graphRequestFailedEvent(error);
				completionHandler(error.message, null);
				return;
			}
			object result = graph[key];
			if (verb == HTTPVerb.POST && parameters != null && "delete".Equals(parameters["method"])) {
				graph.Remove(key);
				result = new Dictionary<string, object> { { "success", true } };
			}
			if (FacebookManager.graphRequestCompletedEvent != null) FacebookManager.graphRequestCompletedEvent(result);
			completionHandler(null, result);
		}

		public void getMe(Action<string, FacebookMeResult> completionHandler) {
			graphRequest("me", HTTPVerb.GET, (error, obj) => completionHandler(error, error == null ? Json.decodeObject<FacebookMeResult>(obj, null) : null));
		}
	}

	public static class Json {
		static JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

		/// <summary>Maps a decoded JSON object (a dictionary) onto T; any other object has no keys to map.</summary>
		public static T decodeObject<T>(object jsonObject, string rootElement) {
			if (rootElement != null) jsonObject = ((Dictionary<string, object>)jsonObject)[rootElement];
			if (!(jsonObject is Dictionary<string, object>)) jsonObject = new Dictionary<string, object>();
			return JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(jsonObject, options), options);
		}

		/// <summary>JSON objects become Dictionary&lt;string, object&gt;, arrays List&lt;object&gt;.</summary>
		internal static object ToObject(JsonElement e) {
			switch (e.ValueKind) {
				case JsonValueKind.Object:
					Dictionary<string, object> map = new Dictionary<string, object>();
					foreach (JsonProperty p in e.EnumerateObject()) map[p.Name] = ToObject(p.Value);
					return map;
				case JsonValueKind.Array:
					List<object> list = new List<object>();
					foreach (JsonElement item in e.EnumerateArray()) list.Add(ToObject(item));
					return list;
				case JsonValueKind.String:
					return e.GetString();
				case JsonValueKind.Number:
					return e.GetDouble();
				case JsonValueKind.True:
				case JsonValueKind.False:
					return e.GetBoolean();
				default:
					return null;
			}
		}
	}
}
