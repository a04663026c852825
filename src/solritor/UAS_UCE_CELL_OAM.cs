/*
 * Reads one 24-byte object entry from a byte array at startPos. It takes two signed 16-bit
 * positions and eight single-byte attributes, then SizeX and SizeY as signed 16-bit values. Two
 * more bytes follow, then an unsigned 16-bit CharName and a signed 16-bit character position pair.
 * Every value is kept raw, with no check or conversion.
 */
namespace solritor
{
	public struct UAS_UCE_CELL_OAM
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
		/// <summary>
		/// These are 16-bit fields placed between single-byte fields, so the read order must match
		/// the declaration order exactly.
		/// </summary>
		public short SizeX; 
		public short SizeY; 
		public byte Priority; 
		public byte ColorParam; 
		public ushort CharName; 
		public short CharPositionX; 
		public short CharPositionY; 

		public UAS_UCE_CELL_OAM( byte[] bytes, int startPos = 0 )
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
			SizeX = Converter.GetShort( bytes, startPos, ref len );
			SizeY = Converter.GetShort( bytes, startPos, ref len );
			Priority = Converter.GetByte( bytes, startPos, ref len );
			ColorParam = Converter.GetByte( bytes, startPos, ref len );
			CharName = Converter.GetUShort( bytes, startPos, ref len );
			CharPositionX = Converter.GetShort( bytes, startPos, ref len );
			CharPositionY = Converter.GetShort( bytes, startPos, ref len );
		}

		/// <summary>
		/// 2×2 + 8×1 + 2×2 + 2×1 + 2 + 2×2 = 24 bytes.
		/// </summary>
		public static int SizeOf { get { return 		24; } }
	}
}
