/*
 * xUnit tests that check the public behavior of Encryption through its results alone: random
 * helpers, legacy byte encryption, SHA-256, password seeds and the keys made from them, prefixed
 * stored strings, star-hex Encrypt and Decrypt, and Digest formatting. Tests that need a seed
 * generate their own, so no test depends on another's output.
 */
using System;
using System.Text;
using Xunit;

namespace MD5lib.Tests
{
    public class EncryptionTests
    {
        /// <summary>
        /// xUnit builds a new test-class instance for each fact, so this object is not shared
        /// between tests.
        /// </summary>
        private readonly Encryption objEncryption = new Encryption();

        [Fact]
        public void RandomValuesStayInRange()
        {
            // The bound 10 is expected to be exclusive, giving values 0 through 9.
            int intValue = objEncryption.RandomInt32(10);
            double dblValue = objEncryption.RandomDouble();

            Assert.InRange(intValue, 0, 9);
            Assert.True(dblValue >= 0.0 && dblValue < 1.0);
            Assert.Equal(5, objEncryption.GenerateRandomBytes(5).Length);
            // A negative count must throw rather than return an empty array.
            Assert.Throws<ArgumentOutOfRangeException>(() => objEncryption.GenerateRandomBytes(-1));
        }

        [Fact]
        public void LegacyStringRoundTripsAndRejectsBadInput()
        {
            // Accented Latin and CJK characters check that the string's multibyte characters
            // survive the round trip.
            string strText = "Grüße, 世界";
            byte[] aryEncrypted = objEncryption.EncryptLegacyString(strText, "password");

            Assert.Equal(strText, objEncryption.DecryptLegacyString(aryEncrypted, "password"));
            Assert.Throws<ArgumentNullException>(() => objEncryption.EncryptLegacyString(null, "password"));
            Assert.Throws<ArgumentNullException>(() => objEncryption.EncryptLegacyString(strText, null));

            string strOther = null;
            try
            {
                // A wrong password may either throw or yield other text; both pass, because
                // strOther stays null when it throws.
                strOther = objEncryption.DecryptLegacyString(aryEncrypted, "another");
            }
            catch (Exception)
            {
            }

            Assert.NotEqual(strText, strOther);
        }

        [Fact]
        public void ComputeSha256HashesAndAnswersNullWithEmpty()
        {
            byte[] aryDigest = objEncryption.ComputeSha256(Encoding.ASCII.GetBytes("abc"));

            Assert.Equal("BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD", Convert.ToHexString(aryDigest));
            // Null input yields an empty array instead of an exception.
            Assert.Empty(objEncryption.ComputeSha256(null));
        }

        [Fact]
        public void PasswordEncryptionSeedIsFreshUppercaseHex()
        {
            bool blnFirstFallback;
            bool blnSecondFallback;
            string strFirst = objEncryption.GeneratePasswordEncryptionSeed(out blnFirstFallback);
            // The overload taking extra material must still produce a value distinct from the
            // plain call.
            string strSecond = objEncryption.GeneratePasswordEncryptionSeed("material", out blnSecondFallback);

            // 64 hex digits are 32 bytes, which matches the 32-byte key length checked in the next
            // test.
            Assert.Matches("^[0-9A-F]{64}$", strFirst);
            Assert.Matches("^[0-9A-F]{64}$", strSecond);
            Assert.NotEqual(strFirst, strSecond);
            Assert.NotEqual(strFirst, objEncryption.GeneratePasswordEncryptionSeed(out blnFirstFallback));
            // After the third call, blnFirstFallback reflects that call, not the first one.
            Assert.False(blnFirstFallback);
            Assert.False(blnSecondFallback);
        }

        [Fact]
        public void PasswordSeedToEncryptionKeyReadsHexAndBase64()
        {
            bool blnFallback;
            string strSeed = objEncryption.GeneratePasswordEncryptionSeed(out blnFallback);
            byte[] aryKey = objEncryption.PasswordSeedToEncryptionKey(strSeed);

            Assert.Equal(32, aryKey.Length);
            // The same 32 bytes given as base64 instead of hex must produce an identical key.
            Assert.Equal(aryKey, objEncryption.PasswordSeedToEncryptionKey(Convert.ToBase64String(Convert.FromHexString(strSeed))));
            Assert.Throws<ArgumentException>(() => objEncryption.PasswordSeedToEncryptionKey(""));
            // Sixteen zero bytes decode as valid base64 but are the wrong length, so the failure
            // is a FormatException, while an empty seed gives ArgumentException.
            Assert.Throws<FormatException>(() => objEncryption.PasswordSeedToEncryptionKey(Convert.ToBase64String(new byte[16])));
        }

        [Fact]
        public void StoredStringRoundTripsWithSeedAndKey()
        {
            bool blnFallback;
            string strSeed = objEncryption.GeneratePasswordEncryptionSeed(out blnFallback);
            byte[] aryKey = objEncryption.PasswordSeedToEncryptionKey(strSeed);
            string strStored = objEncryption.EncryptStoredString("secret", strSeed);

            Assert.StartsWith("WLENC1", strStored);
            // Encrypting the same text twice must give different output, so each call adds fresh
            // randomness, yet both outputs decrypt.
            Assert.NotEqual(strStored, objEncryption.EncryptStoredString("secret", strSeed));
            Assert.Equal("secret", objEncryption.DecryptStoredString(strStored, strSeed));
            // The byte-key overloads must round-trip exactly as the seed overloads do.
            Assert.Equal("secret", objEncryption.DecryptStoredString(objEncryption.EncryptStoredString("secret", aryKey), aryKey));
        }

        [Fact]
        public void StoredStringPassesThroughWhatItDoesNotHandle()
        {
            bool blnFallback;
            string strSeed = objEncryption.GeneratePasswordEncryptionSeed(out blnFallback);

            Assert.Null(objEncryption.EncryptStoredString(null, strSeed));
            Assert.Null(objEncryption.DecryptStoredString(null, strSeed));
            // A value that already carries the prefix comes back unchanged instead of being
            // encrypted again.
            Assert.Equal("WLENC1ABCD", objEncryption.EncryptStoredString("WLENC1ABCD", strSeed));
            // Input without the prefix is returned as is by decryption.
            Assert.Equal("plain", objEncryption.DecryptStoredString("plain", strSeed));
        }

        [Fact]
        public void StoredStringRejectsBadValuesSeedsAndKeys()
        {
            bool blnFallback;
            string strSeed = objEncryption.GeneratePasswordEncryptionSeed(out blnFallback);
            string strOtherSeed = objEncryption.GeneratePasswordEncryptionSeed(out blnFallback);
            string strStored = objEncryption.EncryptStoredString("secret", strSeed);
            char chrLast = strStored[strStored.Length - 1];
            // The last character is swapped between '0' and '1' (a '0' becomes '1', anything else
            // becomes '0'), so the string always changes.
            string strAltered = strStored.Substring(0, strStored.Length - 1) + (chrLast == '0' ? '1' : '0');

            // An unknown version prefix gives NotSupportedException, and a payload of 'Z'
            // characters gives FormatException.
            Assert.Throws<NotSupportedException>(() => objEncryption.DecryptStoredString("WLENC2" + strStored.Substring(6), strSeed));
            Assert.Throws<FormatException>(() => objEncryption.DecryptStoredString("WLENC1" + new string('Z', 60), strSeed));
            // Any exception is accepted for a tampered value or a wrong seed; only silent success
            // would fail.
            Assert.ThrowsAny<Exception>(() => objEncryption.DecryptStoredString(strAltered, strSeed));
            Assert.ThrowsAny<Exception>(() => objEncryption.DecryptStoredString(strStored, strOtherSeed));
            // A 16-byte key is rejected by both directions.
            Assert.Throws<ArgumentException>(() => objEncryption.EncryptStoredString("secret", new byte[16]));
            Assert.Throws<ArgumentException>(() => objEncryption.DecryptStoredString(strStored, new byte[16]));
        }

        [Fact]
        public void EncryptGivesStarHexThatDecryptReverses()
        {
            string strEncrypted = objEncryption.Encrypt("Hello", "key");

            Assert.Matches("^\\*[0-9a-fA-F]+$", strEncrypted);
            Assert.Equal("Hello", objEncryption.Decrypt(strEncrypted, "key"));
            Assert.Equal("Hello", objEncryption.Decrypt(strEncrypted.Substring(1), "key"));
        }

        [Fact]
        public void EncryptAndDecryptAnswerBadInputWithEmpty()
        {
            // Bad input returns "" instead of throwing: empty text or key, non-hex characters, or
            // a payload of only four bytes.
            Assert.Equal("", objEncryption.Encrypt("", "key"));
            Assert.Equal("", objEncryption.Encrypt("Hello", ""));
            Assert.Equal("", objEncryption.Decrypt("", "key"));
            Assert.Equal("", objEncryption.Decrypt("*00112233445566778899", ""));
            Assert.Equal("", objEncryption.Decrypt("*0011223344556677XYZW", "key"));
            Assert.Equal("", objEncryption.Decrypt("*00112233", "key"));
        }

        [Fact]
        public void TestEncryptionPasses()
        {
            Assert.True(objEncryption.TestEncryption());
        }

        [Fact]
        public void DigestPrintsItselfAsMd5Hex()
        {
            Digest objDigest = new Digest();
            // A new Digest prints its default words, and each word prints low byte first, so A =
            // 0xD98C1DD4 appears as D41D8CD9.
            Assert.Equal("0123456789ABCDEFFEDCBA9876543210", objDigest.ToString());

            objDigest.A = 0xD98C1DD4;
            objDigest.B = 0x04B2008F;
            objDigest.C = 0x980980E9;
            objDigest.D = 0x7E42F8EC;
            Assert.Equal("D41D8CD98F00B204E9800998ECF8427E", objDigest.ToString());
        }
    }
}
