/*
 * Builds an AMF request packet for a service method call and routes the reply to success or fail
 * handlers. parsePostData writes one header and one body, and parseResponse decodes the bytes
 * returned by the transport into an AMFResponse. Every instance shares a static header and a
 * response counter, and a custom header replaces the shared one for a single request.
 */
using System;
using System.IO;
using System.Diagnostics;

using Amf;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

public class AMFRequest : IRequest {
	/// <summary>
	/// Shared across instances: each serialization uses the current value as its response index and
	/// then advances it.
	/// </summary>
	protected static int _current = 1;
	private static string _gOperation = string.Empty;
	private static bool _gRequired = false;
	private static object _gHeaderData = null;

	/// <summary>
	/// Written as the packet's first 16-bit value.
	/// </summary>
	private int _type = 3;
	private string _cOperation;
	private bool _cRequired = false;
	private object _cHeaderData = null;
	private bool _customHeader = false;
	private string _service;
	private string _method;
	private object _bodyData;
	private AMFResponse _response = null;
	
	public event OnResponseDelegate successHandler;
	public event OnResponseDelegate failHandler;

	public AMFRequest(string service, string method, object data = null) {
		_service = service;
		_method = method;
		_bodyData = data;		
	}

	public static void addGlobalHeader(string operation, bool required, object data) {
		_gOperation = operation;
		_gRequired = required;
		_gHeaderData = data;
	}

	/// <summary>
	/// Setting the flag makes this request use its own header even when every argument is left at
	/// its default.
	/// </summary>
	public void addCustomHeader(string operation = "", bool required = false, object data = null) {
		_cOperation = operation;
		_cRequired = required;
		_cHeaderData = data;
		_customHeader = true;
	}

	public string prepareURL() {
		return string.Empty;
	}

	public bool handleError() {
		return true;
	}

	public byte[] parsePostData() {
		if(_service == null || _method == null)
			throw new UnityEngine.UnityException("Need to define propper caller");

		MemoryStream stream = new MemoryStream();
		AmfWriter writer = new AmfWriter(stream);

		// Configure Header 
		AmfHeader header = new AmfHeader();
		if(_customHeader) {
			header.Name = _cOperation;
			header.Required = _cRequired;
			header.Value = _cHeaderData;
		} else {
			header.Name = _gOperation;
			header.Required = _gRequired;
			header.Value = _gHeaderData;
		}

		// Configure body 
		AmfBody body = new AmfBody();
		// For service "User" and method "login" the target is "User.login"; the first request
		// serialized responds to "/1", the next to "/2".
		body.Target = _service + '.' + _method; 
		body.Response = '/' + _current.ToString();
		body.Content = _bodyData;

		writer.WriteInt16((short)_type);
		writer.WriteInt16(1);
		writer.Write(header);
		writer.WriteInt16(1);
		writer.Write(body);

		_current++;
		byte[] bytes = stream.ToArray();
		stream.Close();
		return bytes;
	}

	/// <summary>
	/// A non-null transport error or an exception while decoding goes to failHandler; the response
	/// object is reused across calls.
	/// </summary>
	public void parseResponse(byte[] data, string error) {
		if(error != null) {
			if(failHandler != null)
				failHandler(error);
			return;
		}
		if(_response == null)
			_response = new AMFResponse();
		try {
			_response.readData(data);
		} catch (Exception e) {			
			if(failHandler != null)
				failHandler(e.Message);
			return;
		}
		if(successHandler != null) {	
			successHandler(_response);
		}
	}

	public string service {
		get { return _service; }
		set { _service = value; }
	}

	public string method {
		get { return _method; }
		set { _method = value; }
	}

	public int type {
		get { return _type; }
		set { _type = value; }
	}

	public AMFResponse response {
		get { return _response; }
		set { _response = value; }
	}
}
