/*
 * A post to send: its url and the form data.
 */
using UnityEngine;

public class FBPostRequest {
	public string Url;
	public WWWForm Data;

	public FBPostRequest(string url, WWWForm data) {
		Url = url;
		Data = data;
	}
}
