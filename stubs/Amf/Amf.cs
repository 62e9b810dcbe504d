// Stand-in for the AMF library: a small working AMF0 writer and reader, with AMF3 arrays and objects after the 0x11 marker.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Amf {
	public class AmfHeader {
		public string Name;
		public bool Required;
		public object Value;
	}

	public class AmfBody {
		public string Target;
		public string Response;
		public object Content;
	}

	public class Amf3Array {
		public List<object> DenseArray = new List<object>();
	}

	public class Amf3Object {
		public Dictionary<string, object> Properties = new Dictionary<string, object>();
	}

	public static class Resolver {
		/// <summary>Walks the objects' properties by name along the path.</summary>
		public static object Resolve(object content, string[] path) {
			foreach (string name in path) content = ((Amf3Object)content).Properties[name];
			return content;
		}
	}

	public class AmfWriter {
		Stream stream;

		public AmfWriter(Stream stream) {
			this.stream = stream;
		}

		public void WriteInt16(short value) {
			stream.WriteByte((byte)(value >> 8));
			stream.WriteByte((byte)value);
		}

		public void Write(AmfHeader header) {
			WriteUtf(header.Name);
			stream.WriteByte(header.Required ? (byte)1 : (byte)0);
			WriteInt32(-1);
			WriteValue(header.Value);
		}

		public void Write(AmfBody body) {
			WriteUtf(body.Target);
			WriteUtf(body.Response);
			WriteInt32(-1);
			WriteValue(body.Content);
		}

		void WriteInt32(int value) {
			WriteInt16((short)(value >> 16));
			WriteInt16((short)value);
		}

		void WriteUtf(string value) {
			byte[] bytes = Encoding.UTF8.GetBytes(value ?? string.Empty);
			WriteInt16((short)bytes.Length);
			stream.Write(bytes, 0, bytes.Length);
		}

		void WriteDouble(double value) {
			byte[] bytes = BitConverter.GetBytes(value);
			if (BitConverter.IsLittleEndian) Array.Reverse(bytes);
			stream.Write(bytes, 0, 8);
		}

		/// <summary>AMF0: null, bool, number, string; arrays and objects go as AMF3.</summary>
		void WriteValue(object value) {
			if (value == null) {
				stream.WriteByte(0x05);
			} else if (value is bool b) {
				stream.WriteByte(0x01);
				stream.WriteByte(b ? (byte)1 : (byte)0);
			} else if (value is string s) {
				stream.WriteByte(0x02);
				WriteUtf(s);
			} else if (value is Amf3Array || value is Amf3Object) {
				stream.WriteByte(0x11);
				WriteAmf3(value);
			} else {
				stream.WriteByte(0x00);
				WriteDouble(Convert.ToDouble(value));
			}
		}

		void WriteAmf3(object value) {
			if (value == null) {
				stream.WriteByte(0x01);
			} else if (value is bool b) {
				stream.WriteByte(b ? (byte)0x03 : (byte)0x02);
			} else if (value is int i && i >= -(1 << 28) && i < (1 << 28)) {
				stream.WriteByte(0x04);
				WriteU29(i & 0x1FFFFFFF);
			} else if (value is string s) {
				stream.WriteByte(0x06);
				WriteAmf3String(s);
			} else if (value is Amf3Array array) {
				stream.WriteByte(0x09);
				WriteU29((array.DenseArray.Count << 1) | 1);
				WriteAmf3String(string.Empty);
				foreach (object item in array.DenseArray) WriteAmf3(item);
			} else if (value is Amf3Object obj) {
				stream.WriteByte(0x0A);
				WriteU29(0x0B);
				WriteAmf3String(string.Empty);
				foreach (KeyValuePair<string, object> p in obj.Properties) {
					WriteAmf3String(p.Key);
					WriteAmf3(p.Value);
				}
				WriteAmf3String(string.Empty);
			} else {
				stream.WriteByte(0x05);
				WriteDouble(Convert.ToDouble(value));
			}
		}

		void WriteAmf3String(string value) {
			byte[] bytes = Encoding.UTF8.GetBytes(value);
			WriteU29((bytes.Length << 1) | 1);
			stream.Write(bytes, 0, bytes.Length);
		}

		void WriteU29(int value) {
			if (value < 0x80) {
				stream.WriteByte((byte)value);
			} else if (value < 0x4000) {
				stream.WriteByte((byte)((value >> 7) | 0x80));
				stream.WriteByte((byte)(value & 0x7F));
			} else if (value < 0x200000) {
				stream.WriteByte((byte)((value >> 14) | 0x80));
				stream.WriteByte((byte)(((value >> 7) & 0x7F) | 0x80));
				stream.WriteByte((byte)(value & 0x7F));
			} else {
				stream.WriteByte((byte)((value >> 22) | 0x80));
				stream.WriteByte((byte)(((value >> 15) & 0x7F) | 0x80));
				stream.WriteByte((byte)(((value >> 8) & 0x7F) | 0x80));
				stream.WriteByte((byte)value);
			}
		}
	}

	/// <summary>Reads what AmfWriter writes; throws on anything else.</summary>
	public class AmfReader {
		BinaryReader reader;

		public AmfReader(Stream stream) {
			reader = new BinaryReader(stream);
		}

		public short ReadInt16() {
			byte[] b = ReadBytes(2);
			return (short)((b[0] << 8) | b[1]);
		}

		public AmfHeader ReadHeader() {
			AmfHeader header = new AmfHeader { Name = ReadUtf(), Required = reader.ReadByte() != 0 };
			ReadBytes(4);
			header.Value = ReadValue();
			return header;
		}

		public AmfBody ReadBody() {
			AmfBody body = new AmfBody { Target = ReadUtf(), Response = ReadUtf() };
			ReadBytes(4);
			body.Content = ReadValue();
			return body;
		}

		byte[] ReadBytes(int count) {
			byte[] b = reader.ReadBytes(count);
			if (b.Length < count) throw new EndOfStreamException("AMF data ends too soon");
			return b;
		}

		string ReadUtf() {
			return Encoding.UTF8.GetString(ReadBytes((ushort)ReadInt16()));
		}

		double ReadDouble() {
			byte[] b = ReadBytes(8);
			if (BitConverter.IsLittleEndian) Array.Reverse(b);
			return BitConverter.ToDouble(b, 0);
		}

		object ReadValue() {
			byte marker = reader.ReadByte();
			switch (marker) {
				case 0x00: return ReadDouble();
				case 0x01: return reader.ReadByte() != 0;
				case 0x02: return ReadUtf();
				case 0x05: return null;
				case 0x11: return ReadAmf3();
				// Any other AMF0 type, such as objects, arrays or dates, throws here, though the
				// AMF0 format defines them.
				default: throw new InvalidDataException("unknown AMF0 marker " + marker);
			}
		}

		object ReadAmf3() {
			byte marker = reader.ReadByte();
			switch (marker) {
				case 0x01: return null;
				case 0x02: return false;
				case 0x03: return true;
				case 0x04: int i = ReadU29(); return (i << 3) >> 3;
				case 0x05: return ReadDouble();
				case 0x06: return ReadAmf3String();
				case 0x09:
					Amf3Array array = new Amf3Array();
					int count = ReadInline();
					// Arrays with named entries throw here, though the AMF3 format allows them
					// ahead of the dense part.
					if (ReadAmf3String().Length > 0) throw new InvalidDataException("associative AMF3 arrays are not read");
					for (int n = 0; n < count; n++) array.DenseArray.Add(ReadAmf3());
					return array;
				case 0x0A:
					// Typed, sealed or externalizable objects throw here, though the AMF3 format
					// allows all three.
					if (ReadU29() != 0x0B || ReadAmf3String().Length > 0) throw new InvalidDataException("only dynamic anonymous AMF3 objects are read");
					Amf3Object obj = new Amf3Object();
					for (string key = ReadAmf3String(); key.Length > 0; key = ReadAmf3String()) obj.Properties[key] = ReadAmf3();
					return obj;
				default: throw new InvalidDataException("unknown AMF3 marker " + marker);
			}
		}

		int ReadInline() {
			int u = ReadU29();
			// Reference entries throw here, though the AMF3 format lets writers use them for
			// repeated strings and objects. Data from a full AMF3 writer can therefore fail to
			// read.
			if ((u & 1) == 0) throw new InvalidDataException("AMF3 references are not read");
			return u >> 1;
		}

		string ReadAmf3String() {
			return Encoding.UTF8.GetString(ReadBytes(ReadInline()));
		}

		int ReadU29() {
			int value = 0;
			for (int n = 0; n < 3; n++) {
				byte b = reader.ReadByte();
				if ((b & 0x80) == 0) return (value << 7) | b;
				value = (value << 7) | (b & 0x7F);
			}
			return (value << 8) | reader.ReadByte();
		}
	}
}
