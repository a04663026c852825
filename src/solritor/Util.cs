/*
 * Collects static helpers: AES string encryption and decryption, a stable string hash, Shift_JIS
 * byte counting, full-width digit narrowing, enum parsing, and recursive layer and sprite-alpha
 * setters over a GameObject tree. EncryptStr and DecryptStr both build their cipher through
 * CreateAes, so they match only when given the same id, key and isSalted. In the salted form, the
 * IV travels as the first 16 bytes of the payload.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace solritor
{
	public static class Util
	{
		/// <summary>
		/// 文字列を暗号化して Base64 で返す（AES-256-CBC, 鍵は SHA-256(id + "$" + key)）.
		/// isSalted が true なら毎回ランダムな IV を先頭 16 バイトに付ける. false なら IV も鍵から作るので,
		/// 同じ入力からは同じ結果になる（識別子づくり用）.
		/// </summary>
		public static string EncryptStr(string plain, string id, string key, bool isSalted)
		{
			using (Aes aes = CreateAes(id, key, isSalted)) {
				using (ICryptoTransform enc = aes.CreateEncryptor()) {
					byte[] src = Encoding.UTF8.GetBytes(plain);
					byte[] body = enc.TransformFinalBlock(src, 0, src.Length);
					if (!isSalted) {
						return Convert.ToBase64String(body);
					}
					// Example: a 5-byte UTF-8 text pads to one 16-byte block, so the salted result
					// holds 32 bytes, the IV followed by the cipher block.
					byte[] dst = new byte[16 + body.Length];
					aes.IV.CopyTo(dst, 0);
					body.CopyTo(dst, 16);
					return Convert.ToBase64String(dst);
				}
			}
		}

		/// <summary>
		/// EncryptStr の逆. 鍵違い・壊れたデータなど復号できない時は "".
		/// </summary>
		public static string DecryptStr(string cipher, string id, string key, bool isSalted)
		{
			try {
				byte[] src = Convert.FromBase64String(cipher);
				// Passing false yields the key-derived IV, which salted input then replaces with
				// its stored 16 bytes.
				using (Aes aes = CreateAes(id, key, false)) {
					int ofs = 0;
					if (isSalted) {
						byte[] iv = new byte[16];
						// Input shorter than 16 bytes throws here, and the catch below turns that
						// into "".
						Array.Copy(src, iv, 16);
						aes.IV = iv;
						ofs = 16;
					}
					using (ICryptoTransform dec = aes.CreateDecryptor()) {
						byte[] dst = dec.TransformFinalBlock(src, ofs, src.Length - ofs);
						// 不正な UTF-8 は例外にして鍵違いを検出する.
						return new UTF8Encoding(false, true).GetString(dst);
					}
				}
			}
			catch (Exception) {
				// Bad Base64, a wrong key, bad padding and invalid UTF-8 all end here.
				return "";
			}
		}

		static Aes CreateAes(string id, string key, bool isRandomIv)
		{
			Aes aes = Aes.Create();
			aes.Mode = CipherMode.CBC;
			aes.Padding = PaddingMode.PKCS7;
			using (SHA256 sha = SHA256.Create()) {
				// For example, id "a" and key "b" hash the text "a$b"; SHA-256 gives 32 bytes,
				// which is an AES-256 key.
				aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes((id ?? "") + "$" + (key ?? "")));
			}
			if (isRandomIv) {
				aes.GenerateIV();
			}
			else {
				using (MD5 md5 = MD5.Create()) {
					// MD5 gives 16 bytes, exactly one AES block, as the IV needs.
					aes.IV = md5.ComputeHash(aes.Key);
				}
			}
			return aes;
		}

		/// <summary>
		/// 文字列のハッシュ値（FNV-1a 32bit. 実行環境によらず同じ値）.
		/// </summary>
		public static int GetStrHash(string str)
		{
			uint hash = 2166136261u;
			if (str != null) {
				for (int i = 0; i < str.Length; i++) {
					// Mixes in each UTF-16 code unit, not each UTF-8 byte; a null string keeps the
					// starting basis. The multiplication wraps in uint.
					hash = (hash ^ str[i]) * 16777619u;
				}
			}
			// The cast keeps the bits, so the result can be negative.
			return (int)hash;
		}

		/// <summary>
		/// Shift_JIS にした時のバイト数.
		/// </summary>
		public static int GetStrSjisLength(string str)
		{
			return String.Sjis.GetByteCount(str);
		}

		/// <summary>
		/// 全角数字（０～９）を半角にする.
		/// </summary>
		public static string StrConvNarrowNum(string str)
		{
			if (str == null) {
				return null;
			}
			char[] chars = str.ToCharArray();
			for (int i = 0; i < chars.Length; i++) {
				if (chars[i] >= '\uFF10' && chars[i] <= '\uFF19') {
					// For example, U+FF13 becomes '3'; all other characters are left unchanged.
					chars[i] = (char)(chars[i] - '\uFF10' + '0');
				}
			}
			return new string(chars);
		}

		/// <summary>
		/// 文字列を列挙値に変換する.
		/// </summary>
		public static bool TryParseEnum<T>(string str, bool ignoreCase, out T result) where T : struct
		{
			// Enum.TryParse also accepts numeric strings, including numbers that name no member of
			// T.
			return Enum.TryParse<T>(str, ignoreCase, out result);
		}

		/// <summary>
		/// obj とその子孫すべてのレイヤーを設定.
		/// </summary>
		public static void SetLayer(GameObject obj, int layer)
		{
			obj.layer = layer;
			Transform trf = obj.transform;
			for (int i = 0; i < trf.childCount; i++) {
				SetLayer(trf.GetChild(i).gameObject, layer);
			}
		}

		/// <summary>
		/// obj とその子孫の SpriteRenderer のアルファを設定（色は保持）.
		/// </summary>
		public static void SetSpriteAlpha(GameObject obj, float alpha)
		{
			SetSpriteAlphaImpl(obj.transform, alpha);
		}

		public static void SetSpriteAlphaImpl(GameObject obj, float alpha)
		{
			SetSpriteAlphaImpl(obj.transform, alpha);
		}

		public static void SetSpriteAlphaImpl(Transform trf, float alpha)
		{
			SpriteRenderer sprRend = trf.GetComponent<SpriteRenderer>();
			// Objects without a SpriteRenderer are skipped, but their children are still visited.
			if (sprRend) {
				Color col = sprRend.color;
				col.a = alpha;
				sprRend.color = col;
			}
			for (int i = 0; i < trf.childCount; i++) {
				SetSpriteAlphaImpl(trf.GetChild(i), alpha);
			}
		}
	}
}

// End of file.
