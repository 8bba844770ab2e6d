using System;
using System.Security.Cryptography;
using System.Text;

namespace Launchpad.LIB.Crypto
{
    public static class MD5
    {
        /// <summary>
        /// Both methods hash the ASCII bytes of the input, so their results describe the same hash;
        /// null input throws from GetBytes.
        /// </summary>
        public static String CreateHashString(String sSourceData)
        {
            //Create a byte array from source data.
            byte[] tmpSource = ASCIIEncoding.ASCII.GetBytes(sSourceData);

            //Compute hash based on source data.
            byte[] tmpHash = new MD5CryptoServiceProvider().ComputeHash(tmpSource);

            return ByteArrayToString(tmpHash);
        }

        public static byte[] CreateHashByteArray(String sSourceData)
        {
            //Create a byte array from source data.
            byte[] tmpSource = ASCIIEncoding.ASCII.GetBytes(sSourceData);

            //Compute hash based on source data.
            return new MD5CryptoServiceProvider().ComputeHash(tmpSource);
        }

        private static String ByteArrayToString(byte[] arrInput)
        {
            int i;
            StringBuilder sOutput = new StringBuilder(arrInput.Length);
            for (i = 0; i < arrInput.Length; i++)
            {
                // X2 writes each byte as two uppercase hex digits, e.g. 0x0A becomes "0A", so a
                // 16-byte MD5 hash gives 32 characters.
                sOutput.Append(arrInput[i].ToString("X2"));
            }
            return sOutput.ToString();
        }
    }
}
