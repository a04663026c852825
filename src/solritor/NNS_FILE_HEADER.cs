using System;

namespace solritor
{
    /// <summary>
    /// NNSコンテナファイルの最初の16byteデータは、
    /// NNSコンテナファイルのヘッダを解釈するための
    /// 情報を含んでいるので，構造体を用いて表現する．
    /// </summary>
    public struct NNS_FILE_HEADER
    {
        /// <summary>
        /// uint32で表現される FormatID
        /// </summary>
        public UInt32 FormatID;

        /// <summary>
        /// uint16で表現される ByteOrderMark
        /// </summary>
        public UInt16 ByteOrderMark;

        /// <summary>
        /// uint16で表現される FormatVersion
        /// </summary>
        public UInt16 FormatVersion;

        /// <summary>
        /// Byte 8 - 11: uint32 型．ファイルの大きさは、バイト単位を表す数値データを指します。
        /// </summary>
        public UInt32 FileSize;

        /// <summary>
        /// Byte 12-13: uint16 型．  ヘッダーの大きさを示す。
        /// </summary>
        public UInt16 HeaderSize;

        /// <summary>
        /// Byte 14-15 uint16 型． NNSコンテナファイルにあるデータ・ブロック数を表す。
        /// </summary>
        public UInt16 DataBlocks;

        /// <summary>
        /// NNSコンテナファイルのファイルヘッダー 16Byteの情報
        /// </summary>
        public NNS_FILE_HEADER(byte[] bytes, int startPos = 0)
        {
            // Every field is read relative to startPos, so several headers can be parsed from one
            // file buffer by passing each block's start.
            int offset = 0;  // startPosの位置をbyte配列上で，offset =0 として配列を参照して行く．

            // Field order fixes the layout: 4+2+2+4+2+2 bytes = 16, which must match SizeOf.
            FormatID = Converter.GetUInt(bytes, startPos, ref offset);                   // bytes[0] から4バイトを参照してFormatIDに格納
            ByteOrderMark = Converter.GetUShort(bytes, startPos, ref offset);            // bytes[4] から2バイトを参照してByteOrderMarkに格納
            FormatVersion = Converter.GetUShort(bytes, startPos, ref offset);            //　bytes[6]から2バイトを参照してFormatVersionに格納
            // FileSize is taken as stored; nothing here checks it against the array length.
            FileSize = Converter.GetUInt(bytes, startPos, ref offset);                   // bytes[8]から4バイトを参照してFileSizeに格納
            HeaderSize = Converter.GetUShort(bytes, startPos, ref offset);                // bytes[12]から2バイトを参照してHeadersSizeに格納
            // DataBlocks tells how many blocks follow the header; it is not validated here.
            DataBlocks = Converter.GetUShort(bytes, startPos, ref offset);               // bytes[14]から2バイトを参照してDataBlocksに格納
        }

        /// <summary>
        /// このNNSコンテナファイルのファイルヘッダ構造体の定義で表現される大きさ
        /// </summary>
        public static int SizeOf
        {
            //　sizeof (NNS_FILE_HEADER)
            get { return 16; }
        }

    }
}
