using System;

namespace solritor
{
    /// <summary>
    /// キャラクタ・ブロックのヘッダ．キャラクタの幅，高さ，ビットモードを持つ．
    /// </summary>
    public struct NNS_NCG_CHARACTER_HEADER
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
        /// uint32で表現される BitMode
        /// </summary>
        public uint BitMode;

        
        /// <summary>
        /// Five consecutive uints: the common 8-byte prefix, then width, height and bit mode.
        /// </summary>
        public NNS_NCG_CHARACTER_HEADER(byte[] bytes, int startPos = 0)
        {
            int offset = 0;  // startPosの位置をbyte配列上で，offset =0 として配列を参照して行く．

            // Reads start at startPos + 0, 4, 8, 12 and 16; the buffer needs 20 bytes from
            // startPos.
            BlockType = Converter.GetUInt(bytes, startPos, ref offset);
            BlockSize = Converter.GetUInt(bytes, startPos, ref offset);
            CharWidth = Converter.GetUInt(bytes, startPos, ref offset);
            CharHeight = Converter.GetUInt(bytes, startPos, ref offset);
            // BitMode is stored raw; nothing here checks its value.
            BitMode = Converter.GetUInt(bytes, startPos, ref offset);

        }

        /// <summary>
        /// 5 × 4 = 20 bytes; keep this in step if a field is added.
        /// </summary>
        public static int SizeOf
        {
            //　sizeof (NNS_NCG_CHARACTER_HEADER)
            get { return 20; }
        }
    }

}
