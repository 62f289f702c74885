// Stand-in for the maker's altaTec.Security library: DES from the framework, cipher text as Base64.
using System;
using System.Security.Cryptography;
using System.Text;

namespace altaTec.Security
{
    public class eDESCryptography
    {
        private static readonly byte[] Key = Encoding.ASCII.GetBytes("eHtmlCtl");
        private static readonly byte[] IV = Encoding.ASCII.GetBytes("altaTec!");

        public string Encrypt(string text)
        {
            using (DES des = DES.Create())
            {
                byte[] input = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(des.CreateEncryptor(Key, IV).TransformFinalBlock(input, 0, input.Length));
            }
        }

        public string Decrypt(string text)
        {
            using (DES des = DES.Create())
            {
                byte[] input = Convert.FromBase64String(text);
                return Encoding.UTF8.GetString(des.CreateDecryptor(Key, IV).TransformFinalBlock(input, 0, input.Length));
            }
        }
    }
}
