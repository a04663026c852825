/*
 * Reads one animation key from a byte array at startPos: two unsigned 16-bit values, then three
 * floats, then two signed 32-bit values, in declaration order through Converter.
 */
namespace solritor
{
	public struct NNS_NCE_ANIM_KEY
	{
		public ushort CellIndex; 
		public ushort WaitFrames; 
		public float CellAffineParamRot; 
		public float CellAffineParamScaleX; 
		public float CellAffineParamScaleY; 
		public int CellTranslocateX; 
		public int CellTranslocateY; 

		public NNS_NCE_ANIM_KEY( byte[] bytes, int startPos = 0 )
		{
			// One len counter is passed by ref to every read in turn, and its final value is
			// dropped when the constructor returns.
			int len = 0; // 使わないので
			CellIndex = Converter.GetUShort( bytes, startPos, ref len );
			WaitFrames = Converter.GetUShort( bytes, startPos, ref len );
			CellAffineParamRot = Converter.GetFloat( bytes, startPos, ref len );
			CellAffineParamScaleX = Converter.GetFloat( bytes, startPos, ref len );
			CellAffineParamScaleY = Converter.GetFloat( bytes, startPos, ref len );
			CellTranslocateX = Converter.GetInt( bytes, startPos, ref len );
			CellTranslocateY = Converter.GetInt( bytes, startPos, ref len );
		}

		/// <summary>
		/// Two ushorts, three floats and two ints: 2×2 + 3×4 + 2×4 = 24 bytes.
		/// </summary>
		public static int SizeOf { get { return 		24; } }
	}
}
