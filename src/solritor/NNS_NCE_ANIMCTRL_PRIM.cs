/*
 * Reads a loop mode and a loop start frame as unsigned 32-bit values, then a speed as a float,
 * from a byte array at startPos.
 */
namespace solritor
{
	public struct NNS_NCE_ANIMCTRL_PRIM
	{
		public uint CellAnimLoopMode; 
		public uint CellAnimLoopStartFrame; 
		public float CellAnimSpeed; 

		public NNS_NCE_ANIMCTRL_PRIM( byte[] bytes, int startPos = 0 )
		{
			int len = 0; // 使わないので
			CellAnimLoopMode = Converter.GetUInt( bytes, startPos, ref len );
			CellAnimLoopStartFrame = Converter.GetUInt( bytes, startPos, ref len );
			CellAnimSpeed = Converter.GetFloat( bytes, startPos, ref len );
		}

		/// <summary>
		/// Two uints and one float: 4+4+4 = 12 bytes.
		/// </summary>
		public static int SizeOf { get { return 		12; } }
	}
}
