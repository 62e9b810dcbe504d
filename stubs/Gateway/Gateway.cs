// Stand-in for the game server (not the server): answers the lives and area-claim calls over AMF.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.Json;
using System.Threading;
using Amf;

/// <summary>
/// Listens on a loopback prefix; lives come from a JSON state file read at each call.
/// </summary>
public class Gateway {
	HttpListener listener = new HttpListener();
	string stateFile;

	public Gateway(string prefix, string stateFile) {
		this.stateFile = stateFile;
		listener.Prefixes.Add(prefix);
	}

	/// <summary>Usage: Gateway PREFIX STATE_FILE, for example http://localhost:8085/gateway/ state.json</summary>
	public static void Main(string[] args) {
		Gateway gateway = new Gateway(args[0], args[1]);
		gateway.Start();
		Console.WriteLine("[Gateway] listening on " + args[0]);
		Thread.Sleep(Timeout.Infinite);
	}

	public void Start() {
		listener.Start();
		new Thread(() => {
			while (listener.IsListening) {
				try {
					Answer(listener.GetContext());
				} catch (HttpListenerException) {
				}
			}
		}) { IsBackground = true }.Start();
	}

	public void Stop() {
		listener.Close();
	}

	void Answer(HttpListenerContext context) {
		MemoryStream request = new MemoryStream();
		context.Request.InputStream.CopyTo(request);
		request.Position = 0;
		AmfReader reader = new AmfReader(request);
		MemoryStream reply = new MemoryStream();
		AmfWriter writer = new AmfWriter(reply);
		try {
			writer.WriteInt16(reader.ReadInt16());
			for (int n = reader.ReadInt16(); n > 0; n--) reader.ReadHeader();
			int bodies = reader.ReadInt16();
			writer.WriteInt16(0);
			writer.WriteInt16((short)bodies);
			for (; bodies > 0; bodies--) {
				AmfBody body = reader.ReadBody();
				writer.Write(new AmfBody { Target = body.Response + "/onResult", Response = "null", Content = Result(body) });
			}
		} catch (Exception) {
			context.Response.StatusCode = 404;
			context.Response.Close();
			return;
		}
		context.Response.ContentType = "application/x-amf";
		context.Response.Close(reply.ToArray(), false);
	}

	object Result(AmfBody body) {
		Amf3Object result = new Amf3Object();
		if (body.Target == "LiveService.getLives") {
			JsonElement state = JsonDocument.Parse(File.ReadAllText(stateFile)).RootElement;
			result.Properties["lives"] = state.GetProperty("lives").GetDouble();
			result.Properties["lifeSlots"] = state.GetProperty("lifeSlots").GetInt32();
			result.Properties["freeLives"] = state.GetProperty("freeLives").GetInt32();
		} else if (body.Target == "StoreService.claimArea") {
			int area = Convert.ToInt32(((Amf3Array)body.Content).DenseArray[0]);
			Amf3Array levels = new Amf3Array();
			for (int number = area * 13 - 12; number <= area * 13; number++) {
				Amf3Object level = new Amf3Object();
				level.Properties["number"] = number;
				level.Properties["area"] = area;
				levels.DenseArray.Add(level);
			}
			result.Properties["nextAreaLevels"] = levels;
		} else {
			throw new KeyNotFoundException(body.Target);
		}
		return result;
	}
}
