using System.Collections.Generic;
using System.IO;

using Amf;

/// <summary>
/// Reads one AMF message; body is its first body. Throws on data it cannot read.
/// </summary>
public class AMFResponse {
	public int version;
	public List<AmfHeader> headers = new List<AmfHeader>();
	public List<AmfBody> bodies = new List<AmfBody>();

	public void readData(byte[] data) {
		AmfReader reader = new AmfReader(new MemoryStream(data));
		version = reader.ReadInt16();
		headers.Clear();
		for (int n = reader.ReadInt16(); n > 0; n--)
			headers.Add(reader.ReadHeader());
		bodies.Clear();
		for (int n = reader.ReadInt16(); n > 0; n--)
			bodies.Add(reader.ReadBody());
	}

	public AmfBody body {
		get { return bodies.Count > 0 ? bodies[0] : null; }
	}
}
