using System;

namespace solritor
{
    /// <summary>
    /// キャラクタ・ブロックのリンク情報を表すヘッダ．
    /// </summary>
    public struct NNS_NCG_LINK_HEADER
    {
        /// <summary>
        ///  Byte 0-3: uint32 型 BlockTypeを表す．
        /// </summary>
        public uint BlockType;
        /// <summary>
        /// Byte 4-7: uint32で表現される BlockSize
        /// </summary>
        public uint BlockSize;

        
        /// <summary>
        /// Only the 8-byte common prefix; the link data follows directly after it.
        /// </summary>
        public NNS_NCG_LINK_HEADER(byte[] bytes, int startPos = 0)
        {
            int offset = 0;  // startPosの位置をbyte配列上で，offset =0 として配列を参照して行く．

            // Two uints read from startPos and startPos + 4.
            BlockType = Converter.GetUInt(bytes, startPos, ref offset);  // 0byte			
            BlockSize = Converter.GetUInt(bytes, startPos, ref offset);  // 4byte

        }

        /// <summary>
        /// The same 8 bytes as NNS_COMMON_HEADER.
        /// </summary>
        public static int SizeOf
        {
            //　sizeof (NNS_NCG_LINK_HEADER)
            get { return 8; }
        }
    }
}
