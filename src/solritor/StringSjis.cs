using System.Text;

namespace solritor
{
	public partial class String
	{
		// Shift_JIS（コードページ 932. Mono では I18N.CJK が担う）.
		internal static readonly Encoding Sjis = Encoding.GetEncoding(932);

		/// <summary>
		/// src の先頭 len 文字を Shift_JIS に変換する. dst が null なら bytes に必要なバイト数だけを返し,
		/// そうでなければ dst に書き込んで bytes に書いたバイト数を返す.
		/// </summary>
		public static void ConvertUnicodeToSjis(byte[] dst, ref int bytes, string src, ref int len)
		{
			if (dst == null) {
				bytes = Sjis.GetByteCount(src.ToCharArray(), 0, len);
			}
			else {
				bytes = Sjis.GetBytes(src, 0, len, dst, 0);
			}
		}
	}
}

// End of file.
