/*
 * Reads a screen block header from a byte array at startPos: block type and size, then width,
 * height, rotate mode and bit mode. All six are unsigned 32-bit values read in that order.
 */
namespace solritor
{
	public struct NNS_NSC_SCREEN_HEADER
	{
		public uint BlockType; 
		public uint BlockSize; 
		public uint ScreenWidth; 
		public uint ScreenHeight; 
		public uint RotateMode; 
		public uint BitMode; 

		public NNS_NSC_SCREEN_HEADER( byte[] bytes, int startPos = 0 )
		{
			int len = 0; // 使わないので
			BlockType = Converter.GetUInt( bytes, startPos, ref len );
			BlockSize = Converter.GetUInt( bytes, startPos, ref len );
			ScreenWidth = Converter.GetUInt( bytes, startPos, ref len );
			ScreenHeight = Converter.GetUInt( bytes, startPos, ref len );
			RotateMode = Converter.GetUInt( bytes, startPos, ref len );
			BitMode = Converter.GetUInt( bytes, startPos, ref len );
		}

		/// <summary>
		/// Six 4-byte fields: 6×4 = 24 bytes.
		/// </summary>
		public static int SizeOf { get { return 		24; } }
	}
}
