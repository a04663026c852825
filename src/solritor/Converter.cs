/*
 * Reads numeric fields from a byte array in sequence: each Get method reads at startPos + offset
 * using BitConverter's machine byte order, then advances the caller's offset by the field width,
 * so the header structs walk a record by sharing one offset.
 */
using System;

namespace solritor
{
    /// <summary>
    /// byte配列から数値を読み出すクラス
    /// </summary>
    public sealed class Converter
    {

        // bytes[startPos + offset]からuintを読み出し，offsetを進める関数
        public static uint GetUInt(byte[] bytes, int startPos, ref int offset)
        {
            // Throws if fewer than 4 bytes remain, and offset then stays unchanged.
            uint ret = BitConverter.ToUInt32(bytes, startPos + offset);      // bytes[startPos +offset]からuint32の4バイト分の領域をuintに変換

            // For example, offset 0 becomes 4, so a following GetUShort reads startPos+4 and
            // startPos+5 and leaves offset at 6.
            offset += 4;

            return ret;
        }

        public static ushort GetUShort(byte[] bytes, int startPos, ref int offset)
        {
            ushort ret = BitConverter.ToUInt16(bytes, startPos + offset);    // bytes[startPos +offset]からuint16の2バイト分の領域をushortに変換．

            offset += 2;
            return ret;
        }
        public static int GetInt(byte[] bytes, int startPos, ref int offset)
        {
            int ret = BitConverter.ToInt32(bytes, startPos + offset);      // bytes[startPos +offset]からint32の4バイト分の領域をintに変換

            offset += 4;
            return ret;
        }

        public static short GetShort(byte[] bytes, int startPos, ref int offset)
        {
            short ret = BitConverter.ToInt16(bytes, startPos + offset);    // bytes[startPos +offset]からint16の2バイト分の領域をshortに変換．
            offset += 2;
            return ret;
        }
        public static float GetFloat(byte[] bytes, int startPos, ref int offset)
        {
            float ret = BitConverter.ToSingle(bytes, startPos + offset);    // bytes[startPos +offset]からfloat32の4バイト分の領域をfloatに変換
            offset += 4;
            return ret;
        }
        public static byte GetByte(byte[] bytes, int startPos, ref int offset)
        {
            byte ret = bytes[startPos + offset];    //byte配列から1byte分取る
            offset += 1;
            return ret;
        }
        public static string GetString(byte[] bytes, int startPos)
        {
            // Takes no offset and advances nothing; it renders every byte from startPos to the
            // array end as hyphen-separated hex pairs.
            return BitConverter.ToString(bytes, startPos);
        }
    }
}
