using System;

namespace solritor
{
    /// <summary>
    ///  セルマッピング情報を表すヘッダー
    /// </summary>	
    public struct NNS_NCE_CELL_HEADER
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
        ///  uint32で表現される Cells
        /// </summary>
        public uint Cells;


        /// <summary>
        /// Three uints: the 8-byte prefix plus a cell count, 12 bytes in all.
        /// </summary>
        public NNS_NCE_CELL_HEADER(byte[] bytes, int startPos = 0)
        {
            int offset = 0;  // startPosの位置をbyte配列上で，offset =0 として配列を参照して行く．

            BlockType = Converter.GetUInt(bytes, startPos, ref offset);  // 0byte
            BlockSize = Converter.GetUInt(bytes, startPos, ref offset);  // 4byte
            // Cells is read without a range check, so zero or a huge count passes through.
            Cells = Converter.GetUInt(bytes, startPos, ref offset);
        }

        /// <summary>
        /// 3 × 4 = 12; cell records follow at startPos + 12.
        /// </summary>
        public static int SizeOf
        {
            get { return 12; }
        }
    }
}
