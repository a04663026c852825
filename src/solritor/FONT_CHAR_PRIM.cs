/*
 * Decodes fixed ten-byte glyph records from a byte array into public fields, one record at a time.
 * SetData stores the array, Seek decodes the record starting at a byte offset, and SeekByCharCode
 * binary-searches records by character code. The fields always hold whichever record was decoded
 * last.
 */
using UnityEngine;

namespace solritor
{
    public class FONT_CHAR_PRIM
    {
        public ushort charCode;
        public ushort posX;
        public ushort posY;
        public ushort sizeX;
        public ushort sizeY;


        /// <param name="bytes"></param>
        public void SetData(byte[] bytes)
        {
            bytes_ = bytes;
        }

        /// <param name="index"></param>
        public void Seek(int index)
        {
            if (bytes_ == null)
                return;
            
            // Each value is two bytes, low byte first. For example, bytes 0x41,0x00 give 65. Fewer
            // than ten bytes left after index throws IndexOutOfRangeException.
            charCode = (ushort)(bytes_[index++] + bytes_[index++] * 256);
            posX     = (ushort)(bytes_[index++] + bytes_[index++] * 256);
            posY     = (ushort)(bytes_[index++] + bytes_[index++] * 256);
            sizeX    = (ushort)(bytes_[index++] + bytes_[index++] * 256);
            sizeY    = (ushort)(bytes_[index++] + bytes_[index++] * 256);
        }

        /// <summary>
        /// 仅在表排序的情况下有效，通过charCode方式进行查询对应的
        /// </summary>
        /// <param name="_charCode"></param>
        /// <returns></returns>
        public bool SeekByCharCode(ushort _charCode)
        {
            if (bytes_ == null)
                return false;

            // Trailing bytes that do not form a whole record are ignored. For example, 25 bytes
            // give 2 records.
            int chCount = bytes_.Length / 10;
            if (chCount == 0)
                return false;

            int left  = 0;
            int right = chCount - 1;
            int mid;

            do 
            {
                mid = (left + right) >> 1;
                Seek(mid * 10);
                
                if (charCode == _charCode) return true;

                // The search is only correct if records are sorted ascending by charCode. On a
                // miss, the fields keep the last probed record.
                if (charCode < _charCode) {
                    left = mid + 1;
                } else {
                    right = mid - 1;
                }
            } while (right >= left);

            return false;
        }

        private byte[] bytes_;
    }
}
