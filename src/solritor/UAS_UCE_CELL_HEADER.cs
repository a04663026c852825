/*
 * Reads a block type, a block size and a cell count, all unsigned 32-bit, from a byte array at
 * startPos.
 */
namespace solritor
{
	public struct UAS_UCE_CELL_HEADER
	{
		public uint BlockType; 
		public uint BlockSize; 
		public uint Cells; 

		public UAS_UCE_CELL_HEADER( byte[] bytes, int startPos = 0 )
		{
			int len = 0; // 使わないので
			BlockType = Converter.GetUInt( bytes, startPos, ref len );
			BlockSize = Converter.GetUInt( bytes, startPos, ref len );
			Cells = Converter.GetUInt( bytes, startPos, ref len );
		}

		/// <summary>
		/// Three 4-byte fields: 4+4+4 = 12 bytes.
		/// </summary>
		public static int SizeOf { get { return 		12; } }
	}
}
