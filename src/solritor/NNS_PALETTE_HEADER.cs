using System;

namespace solritor
{
    /// <summary>
    ///  色パレットのヘッダ
    /// </summary>
    public struct NNS_PALETTE_HEADER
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
        /// uint32で表現される PaletteSize
        /// </summary>
        public uint PaletteSize;

        /// <summary>
        /// Begins with the same 8-byte BlockType/BlockSize prefix as the common header, then adds
        /// PaletteSize.
        /// </summary>
        public NNS_PALETTE_HEADER(byte[] bytes, int startPos = 0)
        {
            int offset = 0;  // startPosの位置をbyte配列上で，offset =0 として配列を参照して行く．

            // Reads three uints at 0, 4 and 8, giving 12 bytes to match SizeOf.
            BlockType = Converter.GetUInt(bytes, startPos, ref offset);  // 0byteから			
            BlockSize = Converter.GetUInt(bytes, startPos, ref offset);  // 4byteから
            PaletteSize = Converter.GetUInt(bytes, startPos, ref offset);  // 8byteから

        }

        /// <summary>
        /// Must stay equal to the bytes consumed by the constructor.
        /// </summary>
        public static int SizeOf
        {
            //　sizeof (NNS_PALETTE_HEADER)
            get { return 12; }
        }
    }
}
