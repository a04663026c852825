/*
 * Wraps a byte array in a memory stream and reads little-endian integers, floats and
 * length-prefixed ASCII strings from it. Every read advances one shared position, which the seek
 * methods can also move to an absolute offset, by a relative amount, or forward to an alignment
 * boundary.
 */
using System;
using System.IO;
using System.Text;

namespace Pelrania
{
	/// <summary>
	/// バイナリリーダー
	/// </summary>
	public class BinaryReader
	{
		private System.IO.BinaryReader	_reader;

		public BinaryReader( byte[] bytes )
		{
			_reader			= new System.IO.BinaryReader( new MemoryStream( bytes ) );
		}

		public ulong ReadU64()
		{
			return _reader.ReadUInt64();
		}

		public uint ReadU32()
		{
			return _reader.ReadUInt32();
		}

		public ushort ReadU16()
		{
			return _reader.ReadUInt16();
		}

		public long ReadS64()
		{
			return _reader.ReadInt64();
		}

		public int ReadS32()
		{
			return _reader.ReadInt32();
		}

		public short ReadS16()
		{
			return _reader.ReadInt16();
		}

		public sbyte ReadS8()
		{
			return _reader.ReadSByte();
		}

		public double ReadDouble()
		{
			return _reader.ReadDouble();
		}

		public float ReadFloat()
		{
			return _reader.ReadSingle();
		}

		public string ReadStringData()
		{
			int				w		= this.ReadU16();
			// A 16-bit length comes first. Zero yields null; otherwise that many bytes are decoded
			// as ASCII and trailing NUL characters are trimmed, so a 4-byte field holding "ab\0\0"
			// reads as "ab".
			return ( w > 0 ) ? System.Text.Encoding.ASCII.GetString( _reader.ReadBytes( w ) ).TrimEnd( STRING_TERMINATOR ) : null;
		}

		public long GetPosition()								// 現在の位置を取得.
		{
			return _reader.BaseStream.Position;
		}

		public void SetPosition( long position )				// 現在の位置を設定.
		{
			_reader.BaseStream.Position	= position;
		}

		public void Seek( long position )						// 現在の位置から指定のシーク.
		{
			_reader.BaseStream.Seek( position, System.IO.SeekOrigin.Current );
		}

		public void SeekToPosition( long position )						// 先頭から指定の位置へシーク.
		{
			_reader.BaseStream.Seek( position, System.IO.SeekOrigin.Begin );
		}

		public void SeekToAlignment( int align )				// 位置を合わせる.
		{
			// Example: at position 13 with align 4, 13 % 4 is 1, so the move is 3 and the stream
			// lands on 16; an already aligned position moves 0.
			long			move	= _reader.BaseStream.Position % align;
			if( move > 0 ) move = align - move;

			this.Seek( move );
		}

		public long Length
		{
			get { return _reader.BaseStream.Length; }
		}

		private const char	STRING_TERMINATOR	= '\0';
	}
}
