/*
 * Hashes text with MD5 and returns the 16-byte digest as 32 uppercase hex characters.
 */
using System.Security.Cryptography;
using System.Text;

namespace BelriVo.FlexiCapture.Common.Security
{
    static class Md5HashProvider
    {
        

        public static string CreateMd5(string input)
        {   using(MD5 md5 = MD5.Create()) 
            {
                   // Characters outside ASCII become '?' before hashing, so inputs that differ
                   // only in such characters give the same hash.
                   byte[] inputBytes = Encoding.ASCII.GetBytes(input);
                    byte[] hashBytes = md5.ComputeHash(inputBytes);

               var sb = new StringBuilder();
                foreach (var hashByte in hashBytes)
                {
                    sb.Append(hashByte.ToString("X2"));
                }
                return sb.ToString();

            }

        }


    }

}
