// Stand-in for an HMI device's DataSharing server: byte helpers for its wire format
// (integers little- or big-endian, DS strings as a big-endian UTF-16 code-unit count and UTF-16BE text).
using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;

namespace RemoteDevice
{
    /// <summary>Builds one message.</summary>
    class DsWriter
    {
        readonly MemoryStream ms = new MemoryStream();
        public int Length => (int)ms.Length;
        public byte[] ToArray() => ms.ToArray();
        public DsWriter U8(int v) { ms.WriteByte((byte)v); return this; }
        public DsWriter Bytes(byte[] b) { ms.Write(b, 0, b.Length); return this; }
        public DsWriter U16LE(int v) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(b, (ushort)v); ms.Write(b); return this; }
        public DsWriter U16BE(int v) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16BigEndian(b, (ushort)v); ms.Write(b); return this; }
        public DsWriter I32LE(long v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteUInt32LittleEndian(b, (uint)v); ms.Write(b); return this; }
        public DsWriter I32BE(long v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteUInt32BigEndian(b, (uint)v); ms.Write(b); return this; }
        public DsWriter Str(string s) { U16BE(s.Length); return Bytes(Encoding.BigEndianUnicode.GetBytes(s)); }
        public DsWriter StrArray(params string[] a) { U16BE(a.Length); foreach (var s in a) Str(s); return this; }
        public DsWriter Block(DsWriter w) { U16BE(w.Length); return Bytes(w.ToArray()); }
    }

    /// <summary>Reads fields from one received payload.</summary>
    class DsReader
    {
        readonly byte[] b;
        int pos;
        public DsReader(byte[] bytes) { b = bytes; }
        public int Remaining => b.Length - pos;
        public byte[] Take(int n) { if (n < 0 || n > Remaining) throw new EndOfStreamException(); var r = b.AsSpan(pos, n).ToArray(); pos += n; return r; }
        public byte U8() => Take(1)[0];
        public ushort U16BE() => BinaryPrimitives.ReadUInt16BigEndian(Take(2));
        public int I32BE() => BinaryPrimitives.ReadInt32BigEndian(Take(4));
        public string Str() => Encoding.BigEndianUnicode.GetString(Take(U16BE() * 2));
    }
}
