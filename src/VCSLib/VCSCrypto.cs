/*
 * Helpers that build authentication values. Each hash helper creates and disposes its own
 * algorithm object per call, so calls share no state. The hex helper is also used by the MD5
 * extension.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Ralleria.VOCALOID.VCSLib
{
    /// <summary>
    /// 認証ヘッダ用の符号化とハッシュ。文字列はUTF-8、16進は小文字
    /// </summary>
    public static class VCSCrypto
    {
        public static string Base64Encode(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        public static string sha256HexString(string text)
        {
            using (var sha = SHA256.Create())
            {
                return hex(sha.ComputeHash(Encoding.UTF8.GetBytes(text)));
            }
        }

        public static string hmacsha256HexString(string text, string key)
        {
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key)))
            {
                return hex(hmac.ComputeHash(Encoding.UTF8.GetBytes(text)));
            }
        }

        internal static string hex(byte[] bytes)
        {
            // BitConverter gives 'AB-01-FF', and removing the dashes and lowering the case gives
            // 'ab01ff'. That is two characters per byte, so a SHA-256 digest becomes 64
            // characters.
            return BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
        }
    }
}
