/*
 * Reads a label index, a comment index and a cell count, all unsigned 32-bit, from a byte array at
 * startPos.
 */
namespace solritor
{
	public struct NNS_NCE_ANIM_PRIM
	{
		public uint CellAnimLabelIndex; 
		public uint CellAnimCmntIndex; 
		public uint Cells; 

		public NNS_NCE_ANIM_PRIM( byte[] bytes, int startPos = 0 )
		{
			int len = 0; // 使わないので
			CellAnimLabelIndex = Converter.GetUInt( bytes, startPos, ref len );
			CellAnimCmntIndex = Converter.GetUInt( bytes, startPos, ref len );
			Cells = Converter.GetUInt( bytes, startPos, ref len );
		}

		/// <summary>
		/// Three 4-byte fields: 4+4+4 = 12 bytes.
		/// </summary>
		public static int SizeOf { get { return 		12; } }
	}
}
