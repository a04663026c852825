/*
 * Reads one unsigned 32-bit object count from a byte array at startPos; its width is 4 bytes.
 */
namespace solritor
{
	public struct NNS_NCE_CELL_PRIM
	{
		public uint OBJs; 

		public NNS_NCE_CELL_PRIM( byte[] bytes, int startPos = 0 )
		{
			int len = 0; // 使わないので
			OBJs = Converter.GetUInt( bytes, startPos, ref len );
		}

		public static int SizeOf { get { return 		4; } }
	}
}
