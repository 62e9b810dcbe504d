using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Posts each request to the url with the headers and hands the answer back to the request.
/// </summary>
public class RemoteManager : MonoBehaviour {
	public string url;
	private Dictionary<string, string> _headers = new Dictionary<string, string>();

	public void AddHeader(string name, string value) {
		_headers[name] = value;
	}

	public void Call(IRequest request) {
		StartCoroutine(DoCall(request));
	}

	private IEnumerator DoCall(IRequest request) {
		WWW www = new WWW(url, request.parsePostData(), _headers);
		yield return www;
		request.parseResponse(www.bytes, www.error);
	}
}
