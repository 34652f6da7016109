using System;
using System.Text;

namespace Valvilio
{
	/// <summary>
	/// Binary reader/writer over Read/Write(IntPtr, int). Everything is little-endian with no
	/// padding: bool and byte 1 byte, short 2, int/uint/float 4, double 8; a string is an int32
	/// UTF-8 byte count (-1 for null) and the bytes; Vec2/Vec3/Orient are 2/3/3 doubles, the
	/// ...Float forms 3 floats; Mat4 is 16 doubles _11.._44; Color4 is 4 doubles r, g, b, a.
	/// </summary>
	public abstract class ZipUtil
	{
		public abstract bool IsValid { get; }
		public abstract int Position { get; set; }
		public abstract int Length { get; }
		public abstract void Close();
		public abstract int Write(IntPtr ptr, int bytes);
		public abstract int Read(IntPtr ptr, int bytes);

		/// <summary>
		/// Reads n bytes; past the end the missing bytes stay 0.
		/// </summary>
		unsafe byte[] ReadBytes(int n)
		{
			byte[] data = new byte[n];
			if (n <= 0)
				return data;
			fixed (byte* p = data)
			{
				for (int done = 0, got; done < n; done += got)
				{
					got = Read((IntPtr)(p + done), n - done);
					if (got <= 0)
						break;
				}
			}
			return data;
		}
		unsafe void WriteBytes(byte[] data)
		{
			if (data == null || data.Length == 0)
				return;
			fixed (byte* p = data)
				Write((IntPtr)p, data.Length);
		}
		static byte[] LE(byte[] b)
		{
			if (!BitConverter.IsLittleEndian)
				Array.Reverse(b);
			return b;
		}
		byte[] ReadLE(int n) => LE(ReadBytes(n));

		public bool ReadBool() { return ReadByte() != 0; }
		public byte ReadByte() { return ReadBytes(1)[0]; }
		public ushort ReadShort() { return BitConverter.ToUInt16(ReadLE(2), 0); }
		public int ReadInt() { return BitConverter.ToInt32(ReadLE(4), 0); }
		public uint ReadUInt() { return BitConverter.ToUInt32(ReadLE(4), 0); }
		public float ReadFloat() { return BitConverter.ToSingle(ReadLE(4), 0); }
		public double ReadDouble() { return BitConverter.ToDouble(ReadLE(8), 0); }
		public string ReadString()
		{
			int n = ReadInt();
			return n < 0 ? null : Encoding.UTF8.GetString(ReadBytes(n));
		}
		/// <summary>
		/// A zero-terminated 8-bit string, each byte one character.
		/// </summary>
		public string ReadStringSZ()
		{
			StringBuilder sb = new StringBuilder();
			while (Position < Length)
			{
				byte c = ReadByte();
				if (c == 0)
					break;
				sb.Append((char)c);
			}
			return sb.ToString();
		}
		/// <summary>
		/// All the bytes from Position to the end.
		/// </summary>
		public byte[] ReadBuffer() { return ReadBytes(Math.Max(0, Length - Position)); }
		public Vec2 ReadVec2() { return new Vec2(ReadDouble(), ReadDouble()); }
		public Vec3 ReadVec3() { return new Vec3(ReadDouble(), ReadDouble(), ReadDouble()); }
		public Vec3 ReadVec3Float() { return new Vec3(ReadFloat(), ReadFloat(), ReadFloat()); }
		public Orient ReadOrient() { return new Orient(ReadDouble(), ReadDouble(), ReadDouble()); }
		public Orient ReadOrientFloat() { return new Orient(ReadFloat(), ReadFloat(), ReadFloat()); }
		public Mat4 ReadMat4()
		{
			return new Mat4
			{
				_11 = ReadDouble(), _12 = ReadDouble(), _13 = ReadDouble(), _14 = ReadDouble(),
				_21 = ReadDouble(), _22 = ReadDouble(), _23 = ReadDouble(), _24 = ReadDouble(),
				_31 = ReadDouble(), _32 = ReadDouble(), _33 = ReadDouble(), _34 = ReadDouble(),
				_41 = ReadDouble(), _42 = ReadDouble(), _43 = ReadDouble(), _44 = ReadDouble()
			};
		}
		public Color4 ReadColor4() { return new Color4(ReadDouble(), ReadDouble(), ReadDouble(), ReadDouble()); }
		/// <summary>
		/// One packed file: its name as ReadString, an int32 length, then the raw bytes.
		/// </summary>
		public byte[] ExtractFile(out string name)
		{
			name = ReadString();
			return ReadBytes(ReadInt());
		}

		public void WriteBool(bool v) { WriteByte(v ? (byte)1 : (byte)0); }
		public void WriteByte(byte v) { WriteBytes(new byte[] { v }); }
		public void WriteInt(int v) { WriteBytes(LE(BitConverter.GetBytes(v))); }
		public void WriteUInt(uint v) { WriteBytes(LE(BitConverter.GetBytes(v))); }
		public void WriteFloat(float v) { WriteBytes(LE(BitConverter.GetBytes(v))); }
		public void WriteDouble(double v) { WriteBytes(LE(BitConverter.GetBytes(v))); }
		public void WriteString(string v)
		{
			if (v == null)
			{
				WriteInt(-1);
				return;
			}
			byte[] b = Encoding.UTF8.GetBytes(v);
			WriteInt(b.Length);
			WriteBytes(b);
		}
		/// <summary>
		/// The raw bytes, with no length prefix (ReadBuffer reads to the end).
		/// </summary>
		public void WriteBuffer(byte[] v) { WriteBytes(v); }
		public void WriteVec2(Vec2 v) { WriteDouble(v.x); WriteDouble(v.y); }
		public void WriteVec3(Vec3 v) { WriteDouble(v.x); WriteDouble(v.y); WriteDouble(v.z); }
		public void WriteVec3Float(Vec3 v) { WriteFloat((float)v.x); WriteFloat((float)v.y); WriteFloat((float)v.z); }
		public void WriteOrient(Orient v) { WriteDouble(v.pitch); WriteDouble(v.yaw); WriteDouble(v.roll); }
		public void WriteOrientFloat(Orient v) { WriteFloat((float)v.pitch); WriteFloat((float)v.yaw); WriteFloat((float)v.roll); }
		public void WriteMat4(Mat4 v)
		{
			foreach (double d in (double[])v)
				WriteDouble(d);
		}
		public void WriteColor4(Color4 v) { WriteDouble(v.r); WriteDouble(v.g); WriteDouble(v.b); WriteDouble(v.a); }
	}
}
