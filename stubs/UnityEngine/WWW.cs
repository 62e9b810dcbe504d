// Stand-in for the game engine's web request: a real request, done at once.
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;

namespace UnityEngine {
	public class WWW {
		static HttpClient client = new HttpClient(new HttpClientHandler { AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate }) { Timeout = System.TimeSpan.FromSeconds(20) };
		public byte[] bytes;
		public string error;
		public bool isDone = true;

		public WWW(string url) : this(url, null, null) {
		}

		public WWW(string url, WWWForm form) : this(url, form.data, new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }) {
		}

		/// <summary>GET without a body, POST with one; file:// is read from disk.</summary>
		public WWW(string url, byte[] postData, Dictionary<string, string> headers) {
			try {
				if (url.StartsWith("file://")) {
					bytes = File.ReadAllBytes(url.Substring(7));
					return;
				}
				HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
				if (postData != null) request.Content = new ByteArrayContent(postData);
				foreach (KeyValuePair<string, string> h in headers ?? new Dictionary<string, string>()) {
					if (h.Key == "Content-Type") request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
					else request.Headers.TryAddWithoutValidation(h.Key, h.Value);
				}
				using HttpResponseMessage response = client.Send(request);
				bytes = response.Content.ReadAsByteArrayAsync().Result;
				if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
			} catch (System.Exception e) {
				error = e.GetBaseException().Message;
			}
			if (error != null) Debug.LogWarning("[WWW] " + url + " failed: " + error);
		}

		public Texture2D textureNonReadable {
			// Only the size is read from the header and no pixels are loaded, unlike Unity, which
			// decodes the image.
			get { return bytes == null ? null : Texture2D.FromBytes(bytes); }
		}

		/// <summary>
		/// Only drops the downloaded bytes; Unity's Dispose also aborts a download still running.
		/// </summary>
		public void Dispose() {
			bytes = null;
		}
	}

	public class WWWForm {
		StringBuilder body = new StringBuilder();

		public void AddField(string fieldName, string value) {
			if (body.Length > 0) body.Append('&');
			body.Append(WebUtility.UrlEncode(fieldName)).Append('=').Append(WebUtility.UrlEncode(value));
		}

		public void AddField(string fieldName, int i) {
			AddField(fieldName, i.ToString());
		}

		public byte[] data {
			get { return Encoding.UTF8.GetBytes(body.ToString()); }
		}
	}
}
