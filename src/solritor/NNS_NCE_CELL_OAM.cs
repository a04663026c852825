/*
 * Reads one 20-byte object entry from a byte array at startPos: two signed 16-bit positions, then
 * twelve single-byte attributes, then two unsigned 16-bit values. Each byte field keeps its raw
 * value, and no flag or mode is checked or converted here.
 */
namespace solritor
{
	public struct NNS_NCE_CELL_OAM
	{
		public short PositionX; 
		public short PositionY; 
		public byte RsMode; 
		public byte RsParam; 
		public byte HFlip; 
		public byte VFlip; 
		public byte RsDEnable; 
		public byte ObjMode; 
		public byte Mosaic; 
		public byte ColorMode; 
		public byte Shape; 
		public byte Size; 
		public byte Priority; 
		public byte ColorParam; 
		public ushort CharName; 
		/// <summary>
		/// Read so that the entry covers its full width; no other member of this struct uses it.
		/// </summary>
		public ushort _Dummy; 

		public NNS_NCE_CELL_OAM( byte[] bytes, int startPos = 0 )
		{
			int len = 0; // 使わないので
			PositionX = Converter.GetShort( bytes, startPos, ref len );
			PositionY = Converter.GetShort( bytes, startPos, ref len );
			RsMode = Converter.GetByte( bytes, startPos, ref len );
			RsParam = Converter.GetByte( bytes, startPos, ref len );
			HFlip = Converter.GetByte( bytes, startPos, ref len );
			VFlip = Converter.GetByte( bytes, startPos, ref len );
			RsDEnable = Converter.GetByte( bytes, startPos, ref len );
			ObjMode = Converter.GetByte( bytes, startPos, ref len );
			Mosaic = Converter.GetByte( bytes, startPos, ref len );
			ColorMode = Converter.GetByte( bytes, startPos, ref len );
			Shape = Converter.GetByte( bytes, startPos, ref len );
			Size = Converter.GetByte( bytes, startPos, ref len );
			Priority = Converter.GetByte( bytes, startPos, ref len );
			ColorParam = Converter.GetByte( bytes, startPos, ref len );
			CharName = Converter.GetUShort( bytes, startPos, ref len );
			_Dummy = Converter.GetUShort( bytes, startPos, ref len );
		}

		/// <summary>
		/// Two shorts, twelve bytes and two ushorts: 2×2 + 12×1 + 2×2 = 20 bytes.
		/// </summary>
		public static int SizeOf { get { return 		20; } }
	}
}
