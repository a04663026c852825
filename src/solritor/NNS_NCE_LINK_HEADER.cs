/*
 * Reads a block type and a block size, both unsigned 32-bit, from a byte array at startPos; the
 * record is 4+4 = 8 bytes.
 */
namespace solritor
{
	public struct NNS_NCE_LINK_HEADER
	{
		public uint BlockType; 
		public uint BlockSize; 

		public NNS_NCE_LINK_HEADER( byte[] bytes, int startPos = 0 )
		{
			int len = 0; // 使わないので
			BlockType = Converter.GetUInt( bytes, startPos, ref len );
			BlockSize = Converter.GetUInt( bytes, startPos, ref len );
		}

		public static int SizeOf { get { return 		8; } }
	}
}
