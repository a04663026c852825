/*
 * Reads a loop mode, a loop start frame, a float speed and an unsigned key count from a byte array
 * at startPos, in that order.
 */
namespace solritor
{
	public struct UAS_UCE_ANIM_PRIM
	{
		public uint AnimLoopMode; 
		public uint AnimLoopStartFrame; 
		public float AnimSpeed; 
		public uint Keys; 

		public UAS_UCE_ANIM_PRIM( byte[] bytes, int startPos = 0 )
		{
			int len = 0; // 使わないので
			AnimLoopMode = Converter.GetUInt( bytes, startPos, ref len );
			AnimLoopStartFrame = Converter.GetUInt( bytes, startPos, ref len );
			AnimSpeed = Converter.GetFloat( bytes, startPos, ref len );
			Keys = Converter.GetUInt( bytes, startPos, ref len );
		}

		/// <summary>
		/// Three uints and one float: 4+4+4+4 = 16 bytes.
		/// </summary>
		public static int SizeOf { get { return 		16; } }
	}
}
