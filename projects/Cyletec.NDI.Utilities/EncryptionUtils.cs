/*
 * Turns strong-name key blobs into RSA objects and uses them to sign, verify, encrypt and decrypt
 * byte arrays, and also encrypts and decrypts with AES. Key material comes in through a file path,
 * raw bytes or an assembly's public key, and each path ends in GetRSAParameters, which checks the
 * blob's magic with CheckMagic and cuts fixed offsets out with BlockCopy. AsymmetricEncrypt and
 * DoAsymmetricDecrypt share the BLOCK_SIZE chunking, so the 128-byte blocks written by one are
 * split back the same way by the other. The AES methods keep no state between calls, so the same
 * key and IV must be supplied on both sides.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

namespace Cyletec.NDI.Utilities
{
    /// <summary>
    /// RSA helpers that read strong-name key blobs, plus AES with PKCS7 padding.
    /// </summary>
    public class EncryptionUtils
    {
        /// <summary>
        /// The private constructor means no instance can be made; every member is static.
        /// </summary>
        private EncryptionUtils() { }

        /// <summary>
        /// Plaintext chunk size for RSA encryption; each chunk becomes one 128-byte block with a
        /// 1024-bit key.
        /// </summary>
        public static readonly int BLOCK_SIZE = 64;
        /// <summary>
        /// XML form of an RSA key with only a modulus and exponent, so a key built from it can
        /// verify and encrypt but cannot sign or decrypt.
        /// </summary>
        public const string PublicKey =
"<RSAKeyValue>" +
"<Modulus>zHsgV4bgB2Zr240Dp2AqJujuollsXCVVeNSIcfL/k8VX+OjtfDISRVR8aA3l5iimt1CE9OakDtZ0yzj1Znv6m7vgrVX17VufgAFm5YSbjH9dnnJlqSeYx12/A7LuBDr/TtPjakdPPpGVvoLwrZ034vLiRXfIMauUJtm7pzvbcAU=</Modulus>" +
"<Exponent>AQAB</Exponent>" +
"</RSAKeyValue>";

        /// <summary>
        /// Hashes data with SHA-384 and signs the hash with PKCS#1 v1.5 padding; the RSA must hold
        /// the private part, since signing needs D.
        /// </summary>
        public static byte[] GenerateDigitalSignature(byte[] data, RSA privateCipher)
        {
            return privateCipher.SignData(data, HashAlgorithmName.SHA384, RSASignaturePadding.Pkcs1);
        }

        /// <summary>
        /// Uses the same SHA-384 and PKCS#1 settings as GenerateDigitalSignature; altered data or a
        /// different key gives false rather than an exception.
        /// </summary>
        public static bool CheckDigitalSignature(
            byte[] signature, byte[] data, RSA publicCipher
        )
        {
            return publicCipher.VerifyData(data, signature, HashAlgorithmName.SHA384, RSASignaturePadding.Pkcs1);
        }

        public static RSA GetRSAFromSnkFile(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            // The whole file is read into memory, and a missing file throws from FileStream before
            // any parsing starts.
            byte[] fileContent = GetFileBytes(path);

            if (fileContent == null)
            {
                throw new ArgumentException("Invalid SNK file.");
            }

            // From here the bytes take the same path as a blob already in memory, with the default
            // keySize of 1024.
            return GetRSAFromSnkBytes(fileContent);
        }

        public static RSA GetPublicKeyRSAFromAssembly(Assembly assembly)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException("assembly", "Assembly may not be null");
            }

            // For a 1024-bit signed assembly this blob is 160 bytes, so GetRSAParameters takes the
            // public-only RSA1 branch.
            byte[] publicKey = assembly.GetName().GetPublicKey();

            if (publicKey.Length == 0)
            {
                throw new ArgumentException("No public key in assembly.");
            }

            RSAParameters parameters = GetRSAParameters(publicKey);

            // Only Modulus and Exponent are set on this path, so the returned RSA can encrypt and
            // verify but not decrypt.
            RSA cipher = RSA.Create();
            cipher.ImportParameters(parameters);

            return cipher;
        }

        /// <summary>
        /// Parses a key blob: 160 bytes means public only, magic "RSA1" at offset 20; otherwise
        /// "RSA2" at offset 8. A wrong magic returns empty parameters.
        /// </summary>
        public static RSAParameters GetRSAParameters(byte[] keyBytes)
        {
            RSAParameters parms = new RSAParameters();

            // Both null and an empty array throw the same ArgumentNullException.
            if (keyBytes == null || keyBytes.Length < 1)
            {
                throw new ArgumentNullException("keyBytes");
            }

            const int magic_priv_idx = 8;
            const int magic_pub_idx = 20;
            const int magic_size = 4;

            bool isPubOnly = SnkBufIsPubLength(keyBytes);
            // Check if the magic value is the right one
            if (isPubOnly)
            {
                // A blob too short to hold four bytes at the magic offset fails this check too,
                // through CheckMagic.
                if (!CheckRSA1(keyBytes))
                {
                    // A wrong magic returns empty parameters instead of throwing, so a bad blob
                    // only shows up when the parameters are used.
                    return parms;
                }
            }
            else
            {
                if (!CheckRSA2(keyBytes))
                {
                    return parms;
                }
            }

            // Layout after the magic: 4 bytes bit length, 4 bytes exponent, a 128-byte modulus,
            // five 64-byte parts, then a 128-byte D; this fits only 1024-bit keys.
            int idx = (isPubOnly ? magic_pub_idx : magic_priv_idx) + magic_size;
            const int exponentSize = 4;

            // For a key pair: magic at 8, exponent at 16, modulus at 20, P at 148, D at 468,
            // ending at 596.
            int idxExponent = idx + 4;
            int idxModulus = idxExponent + exponentSize;
            const int modulusSize = 128;

            // For a 160-byte public blob, idx is 24, the exponent sits at 28 and the modulus at
            // 32, ending exactly at 160, so the public path never reads past the array.
            int idxP = idxModulus + modulusSize;
            const int modulusCompSize = 64;

            int idxQ = idxP + modulusCompSize;
            int idxDP = idxQ + modulusCompSize;
            int idxDQ = idxDP + modulusCompSize;
            int idxInverseQ = idxDQ + modulusCompSize;
            int idxD = idxInverseQ + modulusCompSize;

            // BlockCopy returns null for a range past the end, and Array.Reverse then throws
            // ArgumentNullException, so a key-pair blob shorter than 596 bytes throws from one of
            // these reversals.
            parms.Exponent = BlockCopy(keyBytes, idxExponent, exponentSize);
            // The blob stores numbers little-endian, while RSAParameters expects big-endian, so
            // each part is reversed.
            Array.Reverse(parms.Exponent);

            parms.Modulus = BlockCopy(keyBytes, idxModulus, modulusSize);
            Array.Reverse(parms.Modulus);

            // A public-only result keeps P, Q, DP, DQ, InverseQ and D null.
            if (isPubOnly)
            {
                return parms;
            }

            parms.P = BlockCopy(keyBytes, idxP, modulusCompSize);
            Array.Reverse(parms.P);

            parms.Q = BlockCopy(keyBytes, idxQ, modulusCompSize);
            Array.Reverse(parms.Q);

            parms.DP = BlockCopy(keyBytes, idxDP, modulusCompSize);
            Array.Reverse(parms.DP);

            parms.DQ = BlockCopy(keyBytes, idxDQ, modulusCompSize);
            Array.Reverse(parms.DQ);

            parms.InverseQ = BlockCopy(keyBytes, idxInverseQ, modulusCompSize);
            Array.Reverse(parms.InverseQ);

            parms.D = BlockCopy(keyBytes, idxD, modulusSize);
            Array.Reverse(parms.D);

            return parms;
        }

        /// <summary>
        /// Encrypts in 64-byte chunks with PKCS1; each chunk is one 128-byte block, so 100 bytes
        /// become 256.
        /// </summary>
        public static byte[] AsymmetricEncrypt(RSA cipher, byte[] dataToEncrypt)
        {
            int chunkSize = BLOCK_SIZE;
            int copyStart = 0;
            int dataLength = dataToEncrypt.Length;
            int capacity = 0;

            // Capacity is twice the length rounded up to 128: 100 bytes give 200, rounded up to
            // 256.
            if ((dataLength * 2) % 128 != 0)
            {
                capacity = (dataLength * 2) + (128 - (dataLength * 2) % 128);
            }
            else
            {
                capacity = dataLength * 2;
            }

            // This capacity equals the output size: ceil(n/64) chunks of 128 bytes each, so for
            // n=100 the two chunks give 256 and the stream never has to grow.
            using (MemoryStream stream = new MemoryStream(capacity))
            {
                using (SHA256 sha = SHA256.Create())
                {
                    // Each pass encrypts up to 64 bytes and the last chunk may be shorter, so 100
                    // bytes go as 64 and then 36; empty input skips the loop and returns an empty
                    // array.
                    while (dataLength > 0)
                    {
                        byte[] newBuf;
                        byte[] oldBuf;

                        if (dataLength < chunkSize)
                        {
                            chunkSize = dataLength;
                        }

                        newBuf = BlockCopy(dataToEncrypt, copyStart, chunkSize);
                        // With a 1024-bit key, PKCS#1 v1.5 padding allows at most 117 bytes per
                        // block, so a 64-byte chunk always fits and always produces 128 bytes.
                        oldBuf = cipher.Encrypt(newBuf, RSAEncryptionPadding.Pkcs1);

                        stream.Write(oldBuf, 0, oldBuf.Length);

                        copyStart += chunkSize;
                        dataLength -= chunkSize;

                        newBuf = null;
                        oldBuf = null;
                    }

                    // ToArray copies the whole buffer whatever Position holds.
                    stream.Position = 0;
                    return stream.ToArray();
                }
            }
        }

        /// <summary>
        /// Null input returns null here instead of throwing.
        /// </summary>
        public static byte[] AsymmetricEncrypt(Assembly assembly, byte[] dataToEncrypt)
        {
            if (assembly == null || dataToEncrypt == null)
            {
                return null;
            }

            return AsymmetricEncrypt(
                GetPublicKeyRSAFromAssembly(assembly), dataToEncrypt);
        }

        /// <summary>
        /// snkFileContent must be a key-pair blob; a public-only blob gives an RSA without a
        /// private part, and Decrypt then fails.
        /// </summary>
        public static byte[] AsymmetricDecrypt(byte[] encryptedData,
            byte[] snkFileContent)
        {
            return DoAsymmetricDecrypt(GetRSAFromSnkBytes(snkFileContent), encryptedData);
        }

        public static byte[] AsymmetricDecrypt(byte[] encryptedData, RSA cipher)
        {
            return DoAsymmetricDecrypt(cipher, encryptedData);
        }

        public static byte[] AsymmetricDecrypt(byte[] encryptedData, string snkFilePath)
        {
            return DoAsymmetricDecrypt(GetRSAFromSnkFile(snkFilePath), encryptedData);
        }

        /// <summary>
        /// Reads repeat until the stream ends, into a buffer sized to the ciphertext; the plaintext
        /// is never longer, since padding only adds bytes.
        /// </summary>
        public static byte[] SymmetricDecrypt(byte[] itemToDecrypt, byte[] key, byte[] iv)
        {
            if (itemToDecrypt == null || key == null || iv == null)
            {
                return null;
            }

            // The stream wraps the ciphertext array as read-only instead of copying it.
            using (MemoryStream strmCipherText =
                new MemoryStream(itemToDecrypt, 0, itemToDecrypt.Length, false))
            {
                var rjndl = Aes.Create();
                // AES allows only 128-bit blocks, so this matches the default, and the mode stays
                // at the default CBC.
                rjndl.BlockSize = 128;
                rjndl.Padding = PaddingMode.PKCS7;

                using (CryptoStream cs = new CryptoStream(
                    strmCipherText, rjndl.CreateDecryptor(key, iv),
                    CryptoStreamMode.Read))
                {
                    byte[] temp = new byte[itemToDecrypt.Length];
                    int cnt = 0;
                    int n;
                    // Each Read asks only for the space that is left, so cnt can never pass the
                    // buffer; a wrong key or IV generally fails the padding check and throws.
                    while ((n = cs.Read(temp, cnt, itemToDecrypt.Length - cnt)) > 0)
                    {
                        cnt += n;
                    }

                    // The result is trimmed to the bytes actually read, so 32 bytes of ciphertext
                    // holding 20 plaintext bytes return 20.
                    byte[] ret = new byte[cnt];
                    Array.Copy(temp, ret, cnt);

                    return ret;
                }
            }
        }

        /// <summary>
        /// The key length picks AES-128, 192 or 256 (16, 24 or 32 bytes), and the same key and iv
        /// must later be passed to SymmetricDecrypt.
        /// </summary>
        public static byte[] SymmetricEncrypt(byte[] itemToEncrypt, byte[] key, byte[] iv)
        {
            if (itemToEncrypt == null || key == null || iv == null)
            {
                return null;
            }

            var rjndl = Aes.Create();
            rjndl.BlockSize = 128;
            rjndl.Padding = PaddingMode.PKCS7;

            using (MemoryStream strmCipherText = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(strmCipherText,
                    rjndl.CreateEncryptor(key, iv), CryptoStreamMode.Write))
                {
                    cs.Write(itemToEncrypt, 0, itemToEncrypt.Length);
                    cs.Flush();
                    // FlushFinalBlock writes the PKCS7 padding; without it the last block is lost.
                    cs.FlushFinalBlock();

                    // PKCS7 always adds padding, so the output is the plaintext rounded up to the
                    // next multiple of 16: 20 bytes give 32, and 16 bytes also give 32.
                    strmCipherText.Position = 0;

                    return strmCipherText.ToArray();
                }
            }
        }

        /// <summary>
        /// A fresh random IV is made for each call and returned; the caller must keep it to
        /// decrypt.
        /// </summary>
        public static byte[] SymmetricEncrypt(byte[] itemToEncrypt, byte[] key, out byte[] iv)
        {
            if (itemToEncrypt == null || key == null)
            {
                iv = null;
                return null;
            }

            var rjndl = Aes.Create();
            rjndl.BlockSize = 128;
            rjndl.Padding = PaddingMode.PKCS7;

            // GenerateIV fills in a random 16-byte IV to match the 128-bit block.
            rjndl.GenerateIV();
            iv = rjndl.IV;

            using (MemoryStream strmCipherText = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(strmCipherText,
                    rjndl.CreateEncryptor(key, iv), CryptoStreamMode.Write))
                {
                    cs.Write(itemToEncrypt, 0, itemToEncrypt.Length);
                    cs.Flush();
                    cs.FlushFinalBlock();

                    strmCipherText.Position = 0;

                    return strmCipherText.ToArray();
                }
            }
        }

        /// <summary>
        /// Returns null when the range runs past the end of the source, instead of throwing.
        /// </summary>
        public static byte[] BlockCopy(byte[] source, int startAt, int size)
        {
            // As an example, 4 bytes at offset 8 need a source of at least 12 bytes; a null source
            // also returns null.
            if (source == null || (source.Length < startAt + size))
            {
                return null;
            }

            byte[] newbuf = new byte[size];
            Buffer.BlockCopy(source, startAt, newbuf, 0, size);

            return newbuf;
        }

        /// <summary>
        /// ReadBytes is asked for the full file length, so the result is the whole file, and the
        /// int cast limits this to files under 2 GB.
        /// </summary>
        static private byte[] GetFileBytes(string path)
        {
            using (FileStream fileStrm = new FileStream(path,
                FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (BinaryReader br = new BinaryReader(fileStrm))
                {
                    return br.ReadBytes((int)fileStrm.Length);
                }
            }
        }

        /// <summary>
        /// keySize is set before import; the imported parameters then define the key.
        /// </summary>
        public static RSA GetRSAFromSnkBytes(byte[] snkBytes, int keySize = 1024)
        {
            if (snkBytes == null)
                throw new ArgumentNullException(nameof(snkBytes));

            RSAParameters parms = GetRSAParameters(snkBytes);

            RSA cipher = RSA.Create();
            cipher.KeySize = keySize;
            cipher.ImportParameters(parms);

            return cipher;
        }

        private static bool SnkBufIsPubLength(byte[] keypair)
        {
            if (keypair == null)
            {
                return false;
            }

            // 160 bytes is the length of a public-key-only blob; any other length is read as a key
            // pair.
            return (keypair.Length == 160);
        }

        /// <summary>
        /// Compares the ASCII bytes R, S, A, 1 at offset 20, where a public-only blob keeps its
        /// magic.
        /// </summary>
        private static bool CheckRSA1(byte[] pubkey)
        {
            byte[] rsa1Test =
            {
                (byte)'R', (byte)'S', (byte)'A', (byte)'1'
            };

            return CheckMagic(pubkey, rsa1Test, 20);
        }

        /// <summary>
        /// A key-pair blob is checked for R, S, A, 2 at offset 8.
        /// </summary>
        private static bool CheckRSA2(byte[] pubkey)
        {
            byte[] rsa2check =
            {
                (byte)'R', (byte)'S', (byte)'A', (byte)'2'
            };

            return CheckMagic(pubkey, rsa2check, 8);
        }

        /// <summary>
        /// When the buffer cannot hold four bytes at idx, BlockCopy gives null and the result is a
        /// mismatch rather than an exception.
        /// </summary>
        static private bool CheckMagic(byte[] keypair, byte[] check, int idx)
        {
            byte[] magic = BlockCopy(keypair, idx, 4);
            if (magic == null)
            {
                return false;
            }

            for (int i = 0; i < 4; i++)
            {
                if (check[i] != magic[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Decrypts in 128-byte blocks to match AsymmetricEncrypt; the input length must be a
        /// multiple of 128.
        /// </summary>
        private static byte[] DoAsymmetricDecrypt(RSA cipher, byte[] encryptedData)
        {
            // Each 128-byte chunk is one whole RSA block only for a 1024-bit key, which is the
            // size AsymmetricEncrypt produces.
            int chunkSize = BLOCK_SIZE * 2;
            int copyStart = 0;
            int dataLength = encryptedData.Length;

            // Half the input is the starting capacity, which matches output made of full 64-byte
            // chunks: 256 bytes of ciphertext give 128.
            using (MemoryStream stream = new MemoryStream(dataLength / 2))
            {
                while (dataLength > 0)
                {
                    byte[] newBuf;
                    byte[] decryptedBuf;

                    if (dataLength < chunkSize)
                    {
                        chunkSize = dataLength;
                    }

                    newBuf = BlockCopy(encryptedData, copyStart, chunkSize);
                    decryptedBuf = cipher.Decrypt(newBuf, RSAEncryptionPadding.Pkcs1);

                    stream.Write(decryptedBuf, 0, decryptedBuf.Length);

                    copyStart += chunkSize;
                    dataLength -= chunkSize;

                    newBuf = null;
                    decryptedBuf = null;
                }

                stream.Position = 0;
                return stream.ToArray();
            }
        }
    }
}
