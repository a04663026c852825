using System;

namespace solritor
{
    /// <summary>
    /// パレット・データのヘッダ．パレットカラー数とパレット数を持つ．
    /// </summary>
    public struct NNS_NCL_PALETTE_HEADER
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
        /// uint32で表現される PaletteColorNumber
        /// </summary>
        public uint PaletteColorNumber;

        /// <summary>
        /// uint32で表現される PaletteNumber
        /// </summary>
        public uint PaletteNumber;

        /// <summary>
        /// Four uints: the 8-byte prefix, then color count and palette count.
        /// </summary>
        public NNS_NCL_PALETTE_HEADER(byte[] bytes, int startPos = 0)
        {
            int offset = 0;  // startPosの位置をbyte配列上で，offset =0 として配列を参照して行く．

            BlockType = Converter.GetUInt(bytes, startPos, ref offset);  // 0byte			
            BlockSize = Converter.GetUInt(bytes, startPos, ref offset);  // 4byte
            // Both counts are stored raw, so a zero or oversized value passes through unchecked.
            PaletteColorNumber = Converter.GetUInt(bytes, startPos, ref offset);  // パレットカラーの数
            PaletteNumber = Converter.GetUInt(bytes, startPos, ref offset);  // パレット数
        }

        /// <summary>
        /// 4 × 4 = 16 bytes; palette entries begin at startPos + 16.
        /// </summary>
        public static int SizeOf
        {
            //　sizeof (NNS_NCL_PALETTE_HEADER)
            get { return 16; }
        }
    }
}
