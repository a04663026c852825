using System;

namespace solritor
{
    /// <summary>
    /// キャラクタ属性を表すヘッダ
    /// </summary>
    public struct NNS_NCG_ATTRIBUTE_HEADER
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
        /// uint32で表現される CharWidth
        /// </summary>
        public uint CharWidth;

        /// <summary>
        /// uint32で表現される CharHeight
        /// </summary>
        public uint CharHeight;

        
        /// <summary>
        /// Same as the character header minus BitMode: four uints, 16 bytes.
        /// </summary>
        public NNS_NCG_ATTRIBUTE_HEADER(byte[] bytes, int startPos = 0)
        {
            int offset = 0;  // startPosの位置をbyte配列上で，offset =0 として配列を参照して行く．

            BlockType = Converter.GetUInt(bytes, startPos, ref offset);  // 0byte
            BlockSize = Converter.GetUInt(bytes, startPos, ref offset);  // 4byte
            // Width and height follow the 8-byte prefix, at bytes 8 and 12.
            CharWidth = Converter.GetUInt(bytes, startPos, ref offset);
            CharHeight = Converter.GetUInt(bytes, startPos, ref offset);

        }

        /// <summary>
        /// 4 × 4 = 16; the attribute data follows at startPos + 16.
        /// </summary>
        public static int SizeOf
        {
            //sizeof (NNS_NCG_ATTRIBUTE_HEADER)
            get { return 16; }
        }
    }
}
