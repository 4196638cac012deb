/*
 * MD5 of a file's contents as lower-case hex, the form the update server sends in its MD5 header.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Garvanex.Infrastructure.Utililities
{
    public static class HashHelper
    {
        public static string GetMd5HashFromFile(string path)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(path))
            {
                var builder = new StringBuilder();
                foreach (var b in md5.ComputeHash(stream))
                    builder.Append(b.ToString("x2"));
                return builder.ToString();
            }
        }
    }
}
