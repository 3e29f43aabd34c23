using System.Security.Cryptography;

namespace Brimerel.IXVERIO.Infrastructure.Core.Helpers
{
    public static class DataIntegrity
    {
        /// <summary>
        /// MD5 digest decoded as text in the platform default encoding, so the result depends on
        /// that encoding.
        /// </summary>
        public static string GetHash(byte[] data)
        {
            using (var md5 = MD5.Create())
            {
                return System.Text.Encoding.Default.GetString(md5.ComputeHash(data)).Replace("-", string.Empty);
            }
        }
    }
}
