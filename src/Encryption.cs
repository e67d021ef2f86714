using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Encoders;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text;
using System.Threading;
using Microsoft.Win32;

namespace MD5lib
{
    public class Encryption
    {
        private static readonly byte[] FixedSalt = Encoding.UTF8.GetBytes("StaticSalt123");
        public const string StoredStringEncryptionPrefix = "WLENC";
        public const string StoredStringEncryptionHeader = "WLENC1";
        private const int PasswordSeedByteSize = 32;
        private const int PasswordNonceByteSize = 12;
        private const int PasswordAuthenticationTagBitSize = 128;
        private const string PasswordKeyContext = "Winlink stored string encryption key version 1";
        private static int intCompatibilitySequence;
        private const int NonceByteSize = 8;
        private const int KeyBitSize = 128;
        private const int Iterations = 10000;
        private const string LegacyEncryptionSalt = "Copyright (c) TalriDex, Inc.";
        private const int LegacyEncryptionIterations = 1000;
        private const int LegacyEncryptionIvByteSize = 16;
        private const int LegacyEncryptionKeyByteSize = 32;


        public int RandomInt32(int intMaxValue = 100000000)
        {
            Random objRandom = new SecureRandom();
            return objRandom.Next(intMaxValue);
        }

        public double RandomDouble()
        {
            Random objRandom = new SecureRandom();
            return objRandom.NextDouble();
        }

        public byte[] GenerateRandomBytes(int intByteCount)
        {
            if (intByteCount < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(intByteCount));
            }

            byte[] aryRandomBytes = new byte[intByteCount];
            Random objRandom = new SecureRandom();
            objRandom.NextBytes(aryRandomBytes);
            return aryRandomBytes;
        }

        /// <summary>
        /// Encrypts a Unicode string with AES-CBC and PKCS#7 padding, using the
        /// legacy PBKDF2-derived key and IV. The result is decrypted with
        /// DecryptLegacyString.
        /// </summary>
        /// <param name="strPlainText">Plain text value to encrypt.</param>
        /// <param name="strSecretKey">Legacy password used to derive the PBKDF2 key and IV.</param>
        /// <returns>The encrypted PKCS#7 block-cipher output bytes.</returns>
        public byte[] EncryptLegacyString(string strPlainText, string strSecretKey)
        {
            if (strPlainText == null)
            {
                throw new ArgumentNullException(nameof(strPlainText));
            }

            byte[] aryIv = null;
            byte[] aryKey = null;
            byte[] aryPlainText = Encoding.Unicode.GetBytes(strPlainText);
            byte[] aryOutput = null;

            try
            {
                DeriveLegacyEncryptionParameters(strSecretKey, out aryIv, out aryKey);
                PaddedBufferedBlockCipher objCipher = new PaddedBufferedBlockCipher(new CbcBlockCipher(new AesEngine()), new Pkcs7Padding());
                objCipher.Init(true, new ParametersWithIV(new KeyParameter(aryKey), aryIv));

                aryOutput = new byte[objCipher.GetOutputSize(aryPlainText.Length)];
                int intLength = objCipher.ProcessBytes(aryPlainText, 0, aryPlainText.Length, aryOutput, 0);
                intLength += objCipher.DoFinal(aryOutput, intLength);

                byte[] aryResult = new byte[intLength];
                Buffer.BlockCopy(aryOutput, 0, aryResult, 0, intLength);
                return aryResult;
            }
            finally
            {
                Array.Clear(aryPlainText, 0, aryPlainText.Length);

                if (aryIv != null)
                {
                    Array.Clear(aryIv, 0, aryIv.Length);
                }

                if (aryKey != null)
                {
                    Array.Clear(aryKey, 0, aryKey.Length);
                }

                if (aryOutput != null)
                {
                    Array.Clear(aryOutput, 0, aryOutput.Length);
                }
            }
        }

        /// <summary>
        /// Decrypts bytes produced by the legacy Winlink encryption routine.
        /// </summary>
        /// <param name="aryEncryptedBytes">Legacy encrypted bytes to decrypt.</param>
        /// <param name="strSecretKey">Legacy password used to derive the PBKDF2 key and IV.</param>
        /// <returns>The decrypted Unicode string.</returns>
        public string DecryptLegacyString(byte[] aryEncryptedBytes, string strSecretKey)
        {
            if (aryEncryptedBytes == null)
            {
                throw new ArgumentNullException(nameof(aryEncryptedBytes));
            }

            byte[] aryIv = null;
            byte[] aryKey = null;
            byte[] aryOutput = null;

            try
            {
                DeriveLegacyEncryptionParameters(strSecretKey, out aryIv, out aryKey);
                PaddedBufferedBlockCipher objCipher = new PaddedBufferedBlockCipher(new CbcBlockCipher(new AesEngine()), new Pkcs7Padding());
                objCipher.Init(false, new ParametersWithIV(new KeyParameter(aryKey), aryIv));

                aryOutput = new byte[objCipher.GetOutputSize(aryEncryptedBytes.Length)];
                int intLength = objCipher.ProcessBytes(aryEncryptedBytes, 0, aryEncryptedBytes.Length, aryOutput, 0);
                intLength += objCipher.DoFinal(aryOutput, intLength);

                return Encoding.Unicode.GetString(aryOutput, 0, intLength);
            }
            finally
            {
                if (aryIv != null)
                {
                    Array.Clear(aryIv, 0, aryIv.Length);
                }

                if (aryKey != null)
                {
                    Array.Clear(aryKey, 0, aryKey.Length);
                }

                if (aryOutput != null)
                {
                    Array.Clear(aryOutput, 0, aryOutput.Length);
                }
            }
        }

        /// <summary>
        /// Derives the legacy IV and AES key by splitting a 384-bit PBKDF2-SHA1
        /// output derived from the password and the UTF-16 encoded legacy salt.
        /// </summary>
        /// <param name="strSecretKey">Legacy password text converted to UTF-8 with PKCS#5.</param>
        /// <param name="aryIv">The first 16 bytes of the legacy derived output.</param>
        /// <param name="aryKey">The following 32 bytes of the legacy derived output.</param>
        private void DeriveLegacyEncryptionParameters(string strSecretKey, out byte[] aryIv, out byte[] aryKey)
        {
            if (strSecretKey == null)
            {
                throw new ArgumentNullException(nameof(strSecretKey));
            }

            byte[] aryPasswordBytes = PbeParametersGenerator.Pkcs5PasswordToUtf8Bytes(strSecretKey.ToCharArray());
            byte[] arySalt = Encoding.Unicode.GetBytes(LegacyEncryptionSalt);
            byte[] aryDerived = null;

            try
            {
                Pkcs5S2ParametersGenerator objGenerator = new Pkcs5S2ParametersGenerator(new Sha1Digest());
                objGenerator.Init(aryPasswordBytes, arySalt, LegacyEncryptionIterations);
                aryDerived = ((KeyParameter)objGenerator.GenerateDerivedMacParameters(384)).GetKey();

                aryIv = new byte[LegacyEncryptionIvByteSize];
                aryKey = new byte[LegacyEncryptionKeyByteSize];
                Buffer.BlockCopy(aryDerived, 0, aryIv, 0, aryIv.Length);
                Buffer.BlockCopy(aryDerived, aryIv.Length, aryKey, 0, aryKey.Length);
            }
            finally
            {
                Array.Clear(aryPasswordBytes, 0, aryPasswordBytes.Length);
                Array.Clear(arySalt, 0, arySalt.Length);

                if (aryDerived != null)
                {
                    Array.Clear(aryDerived, 0, aryDerived.Length);
                }
            }
        }

        /// <summary>
        /// Computes the SHA-256 digest of a byte array. A null input returns an
        /// empty array.
        /// </summary>
        /// <param name="aryInput">Source bytes to hash.</param>
        /// <returns>The 32-byte SHA-256 digest of the supplied source material.</returns>
        public byte[] ComputeSha256(byte[] aryInput)
        {
            if (aryInput == null)
            {
                return new byte[0];
            }

            Sha256Digest objDigest = new Sha256Digest();
            objDigest.BlockUpdate(aryInput, 0, aryInput.Length);
            byte[] aryDigest = new byte[objDigest.GetDigestSize()];
            objDigest.DoFinal(aryDigest, 0);
            return aryDigest;
        }

        /// <summary>
        /// Generates a fresh random password-encryption seed from cryptographic
        /// random bytes and the supplemental material. If the random source fails,
        /// system-derived compatibility material is used instead.
        /// </summary>
        /// <param name="strSupplementalMaterial">Additional caller-derived material included in the hash.</param>
        /// <param name="blnCompatibilityFallbackUsed">Whether the compatibility source material was used.</param>
        /// <returns>A 64-character uppercase hexadecimal seed.</returns>
        public string GeneratePasswordEncryptionSeed(string strSupplementalMaterial, out bool blnCompatibilityFallbackUsed)
        {
            byte[] aryMaterial = GeneratePasswordRandomMaterial(strSupplementalMaterial, out blnCompatibilityFallbackUsed);

            try
            {
                if (aryMaterial == null || aryMaterial.Length != PasswordSeedByteSize)
                {
                    throw new InvalidOperationException("MD5lib could not generate a valid password-encryption seed.");
                }

                return Hex.ToHexString(aryMaterial).ToUpperInvariant();
            }
            finally
            {
                if (aryMaterial != null)
                {
                    Array.Clear(aryMaterial, 0, aryMaterial.Length);
                }
            }
        }

        /// <summary>
        /// Generates a fresh random password-encryption seed without supplemental material.
        /// </summary>
        /// <param name="blnCompatibilityFallbackUsed">Whether the compatibility source material was used.</param>
        /// <returns>A 64-character uppercase hexadecimal seed.</returns>
        public string GeneratePasswordEncryptionSeed(out bool blnCompatibilityFallbackUsed)
        {
            return GeneratePasswordEncryptionSeed("", out blnCompatibilityFallbackUsed);
        }

        /// <summary>
        /// Derives a 256-bit AES-GCM key from a stored password-encryption seed.
        /// The seed format is 64 hexadecimal characters (also accepted
        /// as Base64), and the key is the SHA-256 digest of a fixed product
        /// context and the decoded seed bytes.
        /// </summary>
        /// <param name="strStoredSeed">Stored password-encryption seed.</param>
        /// <returns>A 32-byte encryption key.</returns>
        public byte[] PasswordSeedToEncryptionKey(string strStoredSeed)
        {
            if (string.IsNullOrEmpty(strStoredSeed))
            {
                throw new ArgumentException("The password-encryption seed is empty.", nameof(strStoredSeed));
            }

            byte[] arySeed = null;
            byte[] aryContext = Encoding.UTF8.GetBytes(PasswordKeyContext);
            byte[] aryMaterial = null;

            try
            {
                if (strStoredSeed.Length == PasswordSeedByteSize * 2 && IsHexString(strStoredSeed))
                {
                    arySeed = Hex.Decode(strStoredSeed);
                }
                else
                {
                    arySeed = Convert.FromBase64String(strStoredSeed);
                }

                if (arySeed.Length != PasswordSeedByteSize)
                {
                    throw new FormatException("The password-encryption seed must contain exactly 32 bytes.");
                }

                aryMaterial = new byte[aryContext.Length + arySeed.Length];
                Buffer.BlockCopy(aryContext, 0, aryMaterial, 0, aryContext.Length);
                Buffer.BlockCopy(arySeed, 0, aryMaterial, aryContext.Length, arySeed.Length);
                return ComputeSha256(aryMaterial);
            }
            finally
            {
                if (arySeed != null)
                {
                    Array.Clear(arySeed, 0, arySeed.Length);
                }

                if (aryMaterial != null)
                {
                    Array.Clear(aryMaterial, 0, aryMaterial.Length);
                }
            }
        }

        /// <summary>
        /// Encrypts a string with AES-256-GCM and marks it with the WLENC prefix.
        /// The stored value is WLENC1 + hex(nonce + ciphertext + authentication tag),
        /// with a fresh random nonce for each call.
        /// </summary>
        /// <param name="strPlainText">Value to protect. Null and already encrypted values are not modified.</param>
        /// <param name="strStoredSeed">Stored password-encryption seed.</param>
        /// <returns>The encrypted stored value.</returns>
        public string EncryptStoredString(string strPlainText, string strStoredSeed)
        {
            if (strPlainText == null)
            {
                return null;
            }

            if (strPlainText.StartsWith(StoredStringEncryptionPrefix, StringComparison.Ordinal))
            {
                return strPlainText;
            }

            byte[] aryKey = PasswordSeedToEncryptionKey(strStoredSeed);

            try
            {
                return EncryptStoredString(strPlainText, aryKey);
            }
            finally
            {
                Array.Clear(aryKey, 0, aryKey.Length);
            }
        }

        /// <summary>
        /// Encrypts a string with a caller-owned, already-derived key.
        /// </summary>
        /// <param name="strPlainText">Value to protect. Null and already encrypted values are not modified.</param>
        /// <param name="aryEncryptionKey">Exactly 32 key bytes derived with PasswordSeedToEncryptionKey(string).</param>
        /// <returns>The encrypted stored value.</returns>
        public string EncryptStoredString(string strPlainText, byte[] aryEncryptionKey)
        {
            if (strPlainText == null)
            {
                return null;
            }

            if (strPlainText.StartsWith(StoredStringEncryptionPrefix, StringComparison.Ordinal))
            {
                return strPlainText;
            }

            byte[] aryKey = CopyPasswordEncryptionKey(aryEncryptionKey);
            byte[] aryPlainText = null;
            byte[] aryNonceMaterial = null;
            byte[] aryNonce = null;
            byte[] aryOutput = null;
            byte[] aryPayload = null;

            try
            {
                aryPlainText = Encoding.UTF8.GetBytes(strPlainText);
                bool blnPasswordSeedFallbackUsed;
                aryNonceMaterial = GeneratePasswordRandomMaterial(StoredStringEncryptionHeader, out blnPasswordSeedFallbackUsed);
                aryNonce = new byte[PasswordNonceByteSize];
                Buffer.BlockCopy(aryNonceMaterial, 0, aryNonce, 0, aryNonce.Length);

                GcmBlockCipher objCipher = new GcmBlockCipher(new AesEngine());
                byte[] aryAssociatedData = Encoding.UTF8.GetBytes(StoredStringEncryptionHeader);
                objCipher.Init(true, new AeadParameters(new KeyParameter(aryKey), PasswordAuthenticationTagBitSize, aryNonce, aryAssociatedData));

                aryOutput = new byte[objCipher.GetOutputSize(aryPlainText.Length)];
                int intLength = objCipher.ProcessBytes(aryPlainText, 0, aryPlainText.Length, aryOutput, 0);
                intLength += objCipher.DoFinal(aryOutput, intLength);

                aryPayload = new byte[aryNonce.Length + intLength];
                Buffer.BlockCopy(aryNonce, 0, aryPayload, 0, aryNonce.Length);
                Buffer.BlockCopy(aryOutput, 0, aryPayload, aryNonce.Length, intLength);
                return StoredStringEncryptionHeader + Hex.ToHexString(aryPayload).ToUpperInvariant();
            }
            finally
            {
                if (aryKey != null)
                {
                    Array.Clear(aryKey, 0, aryKey.Length);
                }

                if (aryPlainText != null)
                {
                    Array.Clear(aryPlainText, 0, aryPlainText.Length);
                }

                if (aryNonceMaterial != null)
                {
                    Array.Clear(aryNonceMaterial, 0, aryNonceMaterial.Length);
                }

                if (aryNonce != null)
                {
                    Array.Clear(aryNonce, 0, aryNonce.Length);
                }

                if (aryOutput != null)
                {
                    Array.Clear(aryOutput, 0, aryOutput.Length);
                }

                if (aryPayload != null)
                {
                    Array.Clear(aryPayload, 0, aryPayload.Length);
                }
            }
        }

        /// <summary>
        /// Decrypts a stored AES-256-GCM value and returns values without the
        /// WLENC prefix unchanged. Values with an unsupported encryption version
        /// throw NotSupportedException.
        /// </summary>
        /// <param name="strStoredValue">Stored value to reverse.</param>
        /// <param name="strStoredSeed">Stored password-encryption seed.</param>
        /// <returns>The original value.</returns>
        public string DecryptStoredString(string strStoredValue, string strStoredSeed)
        {
            if (strStoredValue == null)
            {
                return null;
            }

            if (!strStoredValue.StartsWith(StoredStringEncryptionPrefix, StringComparison.Ordinal))
            {
                return strStoredValue;
            }

            if (!strStoredValue.StartsWith(StoredStringEncryptionHeader, StringComparison.Ordinal))
            {
                throw new NotSupportedException("The stored string uses an unsupported Winlink encryption version.");
            }

            byte[] aryKey = PasswordSeedToEncryptionKey(strStoredSeed);

            try
            {
                return DecryptStoredString(strStoredValue, aryKey);
            }
            finally
            {
                Array.Clear(aryKey, 0, aryKey.Length);
            }
        }

        /// <summary>
        /// Decrypts a stored value with a caller-owned, already-derived key.
        /// </summary>
        /// <param name="strStoredValue">Stored value to reverse.</param>
        /// <param name="aryEncryptionKey">Exactly 32 key bytes derived with PasswordSeedToEncryptionKey(string).</param>
        /// <returns>The original value.</returns>
        public string DecryptStoredString(string strStoredValue, byte[] aryEncryptionKey)
        {
            if (strStoredValue == null)
            {
                return null;
            }

            if (!strStoredValue.StartsWith(StoredStringEncryptionPrefix, StringComparison.Ordinal))
            {
                return strStoredValue;
            }

            if (!strStoredValue.StartsWith(StoredStringEncryptionHeader, StringComparison.Ordinal))
            {
                throw new NotSupportedException("The stored string uses an unsupported Winlink encryption version.");
            }

            byte[] aryKey = CopyPasswordEncryptionKey(aryEncryptionKey);
            byte[] aryPayload = null;
            byte[] aryNonce = null;
            byte[] aryCipherTextAndTag = null;
            byte[] aryOutput = null;

            try
            {
                string strHex = strStoredValue.Substring(StoredStringEncryptionHeader.Length);
                int intMinimumHexLength = (PasswordNonceByteSize + PasswordAuthenticationTagBitSize / 8) * 2;

                if (strHex.Length < intMinimumHexLength || strHex.Length % 2 != 0 || !IsHexString(strHex))
                {
                    throw new FormatException("The encrypted stored string has an invalid hexadecimal format.");
                }

                aryPayload = Hex.Decode(strHex);
                aryNonce = new byte[PasswordNonceByteSize];
                aryCipherTextAndTag = new byte[aryPayload.Length - aryNonce.Length];
                Buffer.BlockCopy(aryPayload, 0, aryNonce, 0, aryNonce.Length);
                Buffer.BlockCopy(aryPayload, aryNonce.Length, aryCipherTextAndTag, 0, aryCipherTextAndTag.Length);

                GcmBlockCipher objCipher = new GcmBlockCipher(new AesEngine());
                byte[] aryAssociatedData = Encoding.UTF8.GetBytes(StoredStringEncryptionHeader);
                objCipher.Init(false, new AeadParameters(new KeyParameter(aryKey), PasswordAuthenticationTagBitSize, aryNonce, aryAssociatedData));

                aryOutput = new byte[objCipher.GetOutputSize(aryCipherTextAndTag.Length)];
                int intLength = objCipher.ProcessBytes(aryCipherTextAndTag, 0, aryCipherTextAndTag.Length, aryOutput, 0);
                intLength += objCipher.DoFinal(aryOutput, intLength);
                return Encoding.UTF8.GetString(aryOutput, 0, intLength);
            }
            finally
            {
                if (aryKey != null)
                {
                    Array.Clear(aryKey, 0, aryKey.Length);
                }

                if (aryPayload != null)
                {
                    Array.Clear(aryPayload, 0, aryPayload.Length);
                }

                if (aryNonce != null)
                {
                    Array.Clear(aryNonce, 0, aryNonce.Length);
                }

                if (aryCipherTextAndTag != null)
                {
                    Array.Clear(aryCipherTextAndTag, 0, aryCipherTextAndTag.Length);
                }

                if (aryOutput != null)
                {
                    Array.Clear(aryOutput, 0, aryOutput.Length);
                }
            }
        }

        /// <summary>
        /// Validates that a caller-derived key is exactly 32 bytes long and
        /// copies it into a private buffer that can be cleared after use.
        /// </summary>
        private byte[] CopyPasswordEncryptionKey(byte[] aryEncryptionKey)
        {
            if (aryEncryptionKey == null)
            {
                throw new ArgumentNullException(nameof(aryEncryptionKey));
            }

            if (aryEncryptionKey.Length != PasswordSeedByteSize)
            {
                throw new ArgumentException("The password-encryption key must contain exactly 32 bytes.", nameof(aryEncryptionKey));
            }

            byte[] aryCopy = new byte[PasswordSeedByteSize];
            Buffer.BlockCopy(aryEncryptionKey, 0, aryCopy, 0, PasswordSeedByteSize);
            return aryCopy;
        }

        /// <summary>
        /// Hashes 32 cryptographically random bytes together with the UTF-8
        /// supplemental material using SHA-256. If random generation fails, the
        /// compatibility material is returned instead.
        /// </summary>
        /// <param name="strSupplementalMaterial">Additional caller-derived material included in the hash.</param>
        /// <param name="blnCompatibilityFallbackUsed">Whether the compatibility source material was used.</param>
        /// <returns>The raw SHA-256 digest.</returns>
        private byte[] GeneratePasswordRandomMaterial(string strSupplementalMaterial, out bool blnCompatibilityFallbackUsed)
        {
            blnCompatibilityFallbackUsed = false;
            byte[] aryRandom = null;
            byte[] aryMaterial = null;
            byte[] aryBuffer = null;

            try
            {
                aryRandom = GenerateRandomBytes(PasswordSeedByteSize);
                aryMaterial = Encoding.UTF8.GetBytes(strSupplementalMaterial ?? "");
                aryBuffer = new byte[aryRandom.Length + aryMaterial.Length];
                Buffer.BlockCopy(aryRandom, 0, aryBuffer, 0, aryRandom.Length);
                Buffer.BlockCopy(aryMaterial, 0, aryBuffer, aryRandom.Length, aryMaterial.Length);
                return ComputeSha256(aryBuffer);
            }
            catch (Exception)
            {
                blnCompatibilityFallbackUsed = true;
                return GeneratePasswordCompatibilityMaterial(strSupplementalMaterial);
            }
            finally
            {
                if (aryRandom != null)
                {
                    Array.Clear(aryRandom, 0, aryRandom.Length);
                }

                if (aryMaterial != null)
                {
                    Array.Clear(aryMaterial, 0, aryMaterial.Length);
                }

                if (aryBuffer != null)
                {
                    Array.Clear(aryBuffer, 0, aryBuffer.Length);
                }
            }
        }

        /// <summary>
        /// Builds fallback material from time, counter, environment, registry,
        /// process, assembly and network-adapter values plus timing samples,
        /// and hashes it with SHA-256.
        /// </summary>
        private byte[] GeneratePasswordCompatibilityMaterial(string strSupplementalMaterial)
        {
            StringBuilder objSource = new StringBuilder();
            objSource.Append("Winlink compatibility random material version 1|");
            objSource.Append(DateTime.UtcNow.Ticks.ToString(CultureInfo.InvariantCulture)).Append("|");
            objSource.Append(Environment.TickCount.ToString(CultureInfo.InvariantCulture)).Append("|");
            objSource.Append(Stopwatch.GetTimestamp().ToString(CultureInfo.InvariantCulture)).Append("|");
            objSource.Append(Interlocked.Increment(ref intCompatibilitySequence).ToString(CultureInfo.InvariantCulture)).Append("|");
            objSource.Append(strSupplementalMaterial ?? "").Append("|");

            try
            {
                objSource.Append(Environment.MachineName).Append("|");
                objSource.Append(Environment.UserDomainName).Append("|");
                objSource.Append(Environment.UserName).Append("|");
                objSource.Append(Environment.OSVersion.VersionString).Append("|");
                objSource.Append(Environment.ProcessorCount.ToString(CultureInfo.InvariantCulture)).Append("|");
            }
            catch (Exception)
            {
            }

            try
            {
                object objMachineGuid = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Cryptography", "MachineGuid", "");
                if (objMachineGuid != null)
                {
                    objSource.Append(objMachineGuid.ToString()).Append("|");
                }
            }
            catch (Exception)
            {
            }

            try
            {
                Process objProcess = Process.GetCurrentProcess();
                objSource.Append(objProcess.Id.ToString(CultureInfo.InvariantCulture)).Append("|");
                objSource.Append(objProcess.StartTime.ToUniversalTime().Ticks.ToString(CultureInfo.InvariantCulture)).Append("|");
                objSource.Append(objProcess.WorkingSet64.ToString(CultureInfo.InvariantCulture)).Append("|");
                objSource.Append(Thread.CurrentThread.ManagedThreadId.ToString(CultureInfo.InvariantCulture)).Append("|");
                objSource.Append(GC.GetTotalMemory(false).ToString(CultureInfo.InvariantCulture)).Append("|");
            }
            catch (Exception)
            {
            }

            try
            {
                Assembly objAssembly = Assembly.GetEntryAssembly();
                if (objAssembly != null && !string.IsNullOrEmpty(objAssembly.Location))
                {
                    objSource.Append(File.GetLastWriteTimeUtc(objAssembly.Location).Ticks.ToString(CultureInfo.InvariantCulture)).Append("|");
                    objSource.Append(new FileInfo(objAssembly.Location).Length.ToString(CultureInfo.InvariantCulture)).Append("|");
                }

                objSource.Append(AppDomain.CurrentDomain.BaseDirectory).Append("|");
            }
            catch (Exception)
            {
            }

            try
            {
                List<string> objAddresses = new List<string>();
                foreach (NetworkInterface objInterface in NetworkInterface.GetAllNetworkInterfaces())
                {
                    string strPhysicalAddress = objInterface.GetPhysicalAddress().ToString();
                    if (!string.IsNullOrEmpty(strPhysicalAddress))
                    {
                        objAddresses.Add(strPhysicalAddress);
                    }
                }

                objAddresses.Sort(StringComparer.Ordinal);
                foreach (string strAddress in objAddresses)
                {
                    objSource.Append(strAddress).Append("|");
                }
            }
            catch (Exception)
            {
            }

            for (int intIndex = 1; intIndex <= 32; intIndex++)
            {
                Thread.SpinWait(1000 + (intIndex * 37));
                objSource.Append(Stopwatch.GetTimestamp().ToString(CultureInfo.InvariantCulture)).Append("|");
            }

            byte[] aryMaterial = Encoding.UTF8.GetBytes(objSource.ToString());
            try
            {
                return ComputeSha256(aryMaterial);
            }
            finally
            {
                Array.Clear(aryMaterial, 0, aryMaterial.Length);
            }
        }

        /// <summary>
        /// Encrypts UTF-8 text bytes by using AES/SIC (also known as CTR) with no MAC.
        /// The key is a 128-bit PBKDF2 key derived from the key argument, and a
        /// random 8-byte nonce is prepended to the ciphertext.
        /// </summary>
        /// <param name="plainText">Text to be encoded</param>
        /// <param name="EncryptionKey">Key argument used to derive the encryption key</param>
        /// <returns>string containing a hex encrypted text string preceded by "*"</returns>
        public string Encrypt(string plainText, string EncryptionKey)
        {
            if (plainText == null || plainText == "" || EncryptionKey == null || EncryptionKey == "")
            {
                return "";
            }
            // Derive the key
            byte[] key = DeriveKey(EncryptionKey);

            // Convert the plainText string to bytes
            byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);

            // Generate a random 64-bit nonce (used as the IV for the CTR counter block)
            byte[] nonce = new byte[NonceByteSize];
            new SecureRandom().NextBytes(nonce);

            // Initialize the AES-CTR cipher
            BufferedBlockCipher cipher = new BufferedBlockCipher(new SicBlockCipher(new AesEngine()));
            cipher.Init(true, new ParametersWithIV(new KeyParameter(key), nonce));

            // Encrypt the data
            byte[] encryptedBytes = new byte[cipher.GetOutputSize(plainTextBytes.Length)];
            int processed = cipher.ProcessBytes(plainTextBytes, 0, plainTextBytes.Length, encryptedBytes, 0);
            processed += cipher.DoFinal(encryptedBytes, processed);

            // Combine nonce and encrypted data
            byte[] completeCipher = new byte[nonce.Length + processed];
            Buffer.BlockCopy(nonce, 0, completeCipher, 0, nonce.Length);
            Buffer.BlockCopy(encryptedBytes, 0, completeCipher, nonce.Length, processed);

            // Convert the nonce + encrypted data to a hex string
            return "*" + Hex.ToHexString(completeCipher);
        }

        /// <summary>
        /// Decodes a string encoded with AES/SIC (also known as CTR) with no MAC.
        /// </summary>
        /// <param name="hexInput">Hex String representing encrypted content that might also be prefixed with the Asterisk *</param>
        /// <param name="EncryptionKey">Key argument used to derive the encryption key</param>
        /// <returns>string containing decrypted plaintext</returns>
        
        public string Decrypt(string hexInput, string EncryptionKey)
        {
            if (hexInput == null || hexInput == "" || EncryptionKey == null || EncryptionKey == "")
            {
                return "";
            }
            //AES/SIC ie CTR Mode: Stream Cipher
            // Derive the key
            byte[] key = DeriveKey(EncryptionKey);

            // Strip the optional asterisk prefix.
            if (hexInput[0] == '*')
            {
                hexInput = hexInput.Substring(1);
            }
            if (hexInput.Length < NonceByteSize * 2 || hexInput.Length % 2 != 0 || !IsHexString(hexInput))
            {
                return "";
            }
            byte[] completeCipher = Hex.Decode(hexInput);
            
            // Extract the nonce and encrypted data
            byte[] nonce = new byte[NonceByteSize];
            byte[] encryptedBytes = new byte[completeCipher.Length - NonceByteSize];
            Buffer.BlockCopy(completeCipher, 0, nonce, 0, NonceByteSize);
            Buffer.BlockCopy(completeCipher, NonceByteSize, encryptedBytes, 0, encryptedBytes.Length);

            // Initialize the AES-CTR cipher
            BufferedBlockCipher cipher = new BufferedBlockCipher(new SicBlockCipher(new AesEngine()));
            cipher.Init(false, new ParametersWithIV(new KeyParameter(key), nonce));

            // Decrypt the data
            byte[] plainTextBytes = new byte[cipher.GetOutputSize(encryptedBytes.Length)];
            int processed = cipher.ProcessBytes(encryptedBytes, 0, encryptedBytes.Length, plainTextBytes, 0);
            processed += cipher.DoFinal(plainTextBytes, processed);

            // Convert the decrypted bytes to a string
            return Encoding.UTF8.GetString(plainTextBytes, 0, processed);
        }

        private bool IsHexString(string value)
        {
            for (int intIndex = 0; intIndex < value.Length; intIndex++)
            {
                char chrValue = value[intIndex];
                if (!(chrValue >= '0' && chrValue <= '9') &&
                    !(chrValue >= 'A' && chrValue <= 'F') &&
                    !(chrValue >= 'a' && chrValue <= 'f'))
                {
                    return false;
                }
            }

            return true;
        }


        private byte[] DeriveKey(string EncryptionKey)
        {
            Pkcs5S2ParametersGenerator PBKDF2 = new Pkcs5S2ParametersGenerator();
            byte[] passwordBytes = PbeParametersGenerator.Pkcs5PasswordToUtf8Bytes(EncryptionKey.ToCharArray());
            PBKDF2.Init(passwordBytes, FixedSalt, Iterations);
            // Extract 128-bit key (16 bytes)
            return ((KeyParameter)PBKDF2.GenerateDerivedParameters("AES", KeyBitSize)).GetKey();
        }

        public bool TestEncryption()
        {
            string plainText = "Hello, Bouncy Castle!";
            string key = "My secret key";
            string encryptedText = Encrypt(plainText, key);
            string decryptedText = Decrypt(encryptedText, key);

            if (decryptedText == plainText)
            {
                return true; // Test passed
            }
            return false; // Test failed
        }
    }

    public sealed class Digest
    {
        public UInt32 A;
        public UInt32 B;
        public UInt32 C;
        public UInt32 D;

        public Digest()
        {
            A = 0x67452301;
            B = 0xEFCDAB89;
            C = 0x98BADCFE;
            D = 0x10325476;
            //Use when first creating the Digest
        }

        public override string ToString()
        {
            return MD5Helper.ReverseByte(A).ToString("X8") + MD5Helper.ReverseByte(B).ToString("X8") + MD5Helper.ReverseByte(C).ToString("X8") + MD5Helper.ReverseByte(D).ToString("X8");
        }
    } //END OF Digest Class
}
