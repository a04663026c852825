using System;

namespace solritor
{
    /// <summary>
    /// NNSファイルの共通ヘッダ．
    /// 最初の4バイトにBlockType，次の4バイトにBlockSizeが記述されている．
    /// </summary>
    public struct NNS_COMMON_HEADER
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
        /// NNSコンテナファイルの共通ヘッダ
        /// </summary>
        public NNS_COMMON_HEADER(byte[] bytes, int startPos = 0)
        {
            // Local offset starts at 0 so that startPos alone selects which block is parsed.
            int offset = 0;  // startPosの位置をbyte配列上で，offset =0 として配列を参照して行く．

            // BlockType and BlockSize are the first 8 bytes of every block header below, so this
            // struct can peek at any block.
            BlockType = Converter.GetUInt(bytes, startPos, ref offset);   // 共通ブロックタイプを意味する
            BlockSize = Converter.GetUInt(bytes, startPos, ref offset);  // 共通ヘッダは大きさが8バイト固定になっている． 
        }
        /// <summary>
        /// Two uint fields give 8 bytes; the next block data begins at startPos + 8.
        /// </summary>
        public static int SizeOf
        {
            //　sizeof (NNS_COMMON_HEADER)
            get { return 8; }
        }
    }
}
