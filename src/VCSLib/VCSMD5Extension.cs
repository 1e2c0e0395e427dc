/*
 * ComputeWithFile hashes a file's contents as a stream. HexString reads the Hash property that a
 * computation leaves behind, so it must be called after one.
 */
namespace Ralleria.VOCALOID.VCSLib
{
    using System;
    using System.IO;
    using System.Security.Cryptography;

    public static class VCSMD5Extension
    {
        public static byte[] ComputeWithFile(this MD5 md5, string path)
        {
            using (var stream = File.OpenRead(path))
            {
                return md5.ComputeHash(stream);
            }
        }

        /// <summary>
        /// 最後に計算したハッシュの小文字16進文字列
        /// </summary>
        public static string HexString(this MD5 md5)
        {
            return VCSCrypto.hex(md5.Hash);
        }
    }
}
