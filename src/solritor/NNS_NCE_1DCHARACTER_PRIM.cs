/*
 * Reads one unsigned 32-bit value from a byte array at startPos; SizeOf reports its 4-byte width.
 */
namespace solritor
{
	public struct NNS_NCE_1DCHARACTER_PRIM
	{
		public uint CharSize; 

		public NNS_NCE_1DCHARACTER_PRIM( byte[] bytes, int startPos = 0 )
		{
			int len = 0; // 使わないので
			CharSize = Converter.GetUInt( bytes, startPos, ref len );
		}

		public static int SizeOf { get { return 		4; } }
	}
}
