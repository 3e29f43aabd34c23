using System.Security.Cryptography;

namespace Brimerel.IXVERIO.Infrastructure.Core.Helpers
{
    public static class DataIntegrity
    {
        /// <summary>
        /// MD5 digest as upper-case hex, without separators.
        /// </summary>
        public static string GetHash(byte[] data)
        {
            using (var md5 = MD5.Create())
            {
                return System.BitConverter.ToString(md5.ComputeHash(data)).Replace("-", string.Empty);
            }
        }
    }
}
