/*
 * Runs a command-line demo that encrypts the first argument with the second as key, then decrypts
 * it. It then encrypts the same text under a freshly generated seed, decrypts it, and prints the
 * SHA-256 of its UTF-8 bytes in hex.
 */
using System;
using System.Text;

namespace MD5lib.Example
{
    public static class Program
    {
        public static int Main(string[] aryArgs)
        {
            // Both text and key are required; with fewer than two arguments the program prints
            // usage and exits with code 1 before any encryption runs.
            if (aryArgs.Length < 2)
            {
                Console.WriteLine("Usage: dotnet run --project example -- <text> <key>");
                return 1;
            }

            string strText = aryArgs[0];
            string strKey = aryArgs[1];
            Encryption objEncryption = new Encryption();

            string strEncrypted = objEncryption.Encrypt(strText, strKey);
            Console.WriteLine("Encrypt:             " + strEncrypted);
            Console.WriteLine("Decrypt:             " + objEncryption.Decrypt(strEncrypted, strKey));

            bool blnFallback;
            // The seed is generated on each run, so the stored-string line differs between runs
            // even for the same text.
            string strSeed = objEncryption.GeneratePasswordEncryptionSeed(out blnFallback);
            string strStored = objEncryption.EncryptStoredString(strText, strSeed);
            Console.WriteLine("Seed:                " + strSeed);
            Console.WriteLine("EncryptStoredString: " + strStored);
            Console.WriteLine("DecryptStoredString: " + objEncryption.DecryptStoredString(strStored, strSeed));

            byte[] aryHash = objEncryption.ComputeSha256(Encoding.UTF8.GetBytes(strText));
            Console.WriteLine("SHA-256:             " + Convert.ToHexString(aryHash));
            return 0;
        }
    }
}
