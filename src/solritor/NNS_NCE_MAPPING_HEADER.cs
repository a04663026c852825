using System;

namespace solritor
{
    /// <summary>
    ///  マッピング情報ヘッダー．BlockType，BlockSize，MappingMode，CompressionModeを持つ．
    /// </summary>
    public struct NNS_NCE_MAPPING_HEADER
    {
        /// <summary>
        /// uint32で表現される BlockType
        /// </summary>
        public uint BlockType;
        /// <summary>
        /// uint32で表現される BlockSize
        /// </summary>
        public uint BlockSize;
        /// <summary>
        ///  uint32で表現される MappingMode
        /// </summary>
        public uint MappingMode;

        /// <summary>
        /// uint32で表現される CompressionMode
        /// </summary>
        public uint CompressionMode;


        /// <summary>
        /// Four uints: the 8-byte prefix, then mapping mode and compression mode at bytes 8 and 12.
        /// </summary>
        public NNS_NCE_MAPPING_HEADER(byte[] bytes, int startPos = 0)
        {
            int offset = 0;  // startPosの位置をbyte配列上で，offset =0 として配列を参照して行く．

            BlockType = Converter.GetUInt(bytes, startPos, ref offset);  // 0byte
            BlockSize = Converter.GetUInt(bytes, startPos, ref offset);  // 4byte
            // The mode values are stored raw; interpreting them is left to the caller.
            MappingMode = Converter.GetUInt(bytes, startPos, ref offset);  // 8byte
            CompressionMode = Converter.GetUInt(bytes, startPos, ref offset);  // 12byte
        }

        /// <summary>
        /// 4 × 4 = 16 bytes, matching the four reads above.
        /// </summary>
        public static int SizeOf
        {
            get { return 16; }
        }
    }
}
