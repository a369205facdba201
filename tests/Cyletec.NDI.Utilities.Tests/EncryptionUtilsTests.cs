/*
 * Checks EncryptionUtils: RSA signatures that verify only unchanged data under the signer's key,
 * RSA encryption in blocks that decrypts with the key pair read from a strong-name key blob,
 * parameter parsing that gives empty results on bad input, and a symmetric key-and-IV round trip
 * with null handling.
 */
using System.Security.Cryptography;
using System.Text;
using Cyletec.NDI.Utilities;
using Xunit;

namespace Cyletec.NDI.Utilities.Tests
{
    public class EncryptionUtilsTests
    {
        /// <summary>
        /// The payload is 28 UTF-8 bytes; the symmetric test's 32-byte cipher is these bytes padded
        /// to two 16-byte blocks.
        /// </summary>
        private static readonly byte[] Data = Encoding.UTF8.GetBytes("update: run setup.exe /quiet");

        [Fact]
        public void Signature_VerifiesOnlyTheSignedDataWithTheSignersKey()
        {
            using (var signer = RSA.Create())
            using (var other = RSA.Create())
            {
                signer.KeySize = 1024;
                other.KeySize = 1024;
                byte[] sig = EncryptionUtils.GenerateDigitalSignature(Data, signer);

                Assert.True(EncryptionUtils.CheckDigitalSignature(sig, Data, signer));
                var tampered = (byte[])Data.Clone();
                // Flipping one bit of the first byte is enough for the check to fail.
                tampered[0] ^= 1;
                Assert.False(EncryptionUtils.CheckDigitalSignature(sig, tampered, signer));
                // An unchanged payload with its real signature still fails under a different key.
                Assert.False(EncryptionUtils.CheckDigitalSignature(sig, Data, other));
            }
        }

        [Fact]
        public void SnkKeyPair_DecryptsWhatItsPublicKeyEncryptedInBlocks()
        {
            using (var csp = new RSACryptoServiceProvider(1024))
            {
                // A strong-name key file is a CSP private-key blob ("RSA2" at offset 8).
                byte[] snk = csp.ExportCspBlob(true);
                byte[] plain = new byte[100];
                // A fixed seed makes the 100-byte plaintext the same on every run.
                new System.Random(1).NextBytes(plain);

                byte[] cipher = EncryptionUtils.AsymmetricEncrypt(csp, plain);
                // A 1024-bit key gives 128-byte blocks, so 256 bytes shows the 100 bytes were
                // encrypted as two blocks.
                Assert.Equal(256, cipher.Length);
                // Decryption gets only the exported blob bytes and parses the private key from
                // them.
                Assert.Equal(plain, EncryptionUtils.AsymmetricDecrypt(cipher, snk));

                // The parsed key pair signs what the original key verifies.
                byte[] sig = EncryptionUtils.GenerateDigitalSignature(Data, EncryptionUtils.GetRSAFromSnkBytes(snk));
                Assert.True(EncryptionUtils.CheckDigitalSignature(sig, Data, csp));
            }
        }

        [Fact]
        public void GetRSAParameters_WrongMagicGivesEmptyParameters()
        {
            // A buffer lacking the private-key blob header gives parameters with a null Modulus
            // rather than an exception.
            Assert.Null(EncryptionUtils.GetRSAParameters(new byte[596]).Modulus);
            // Asking for 4 bytes from offset 2 of a 4-byte buffer runs past its end and returns
            // null.
            Assert.Null(EncryptionUtils.BlockCopy(new byte[4], 2, 4));
        }

        [Fact]
        public void Symmetric_RoundTripsAndFailsWithAnotherKey()
        {
            byte[] key = new byte[16];
            for (int i = 0; i < key.Length; i++) key[i] = (byte)i;
            byte[] wrongKey = (byte[])key.Clone();
            // Only the last byte differs from the real key.
            wrongKey[15] = 0xEE;

            byte[] cipher = EncryptionUtils.SymmetricEncrypt(Data, key, out byte[] iv);
            Assert.Equal(16, iv.Length);
            Assert.Equal(32, cipher.Length);
            Assert.Equal(Data, EncryptionUtils.SymmetricDecrypt(cipher, key, iv));
            // The same key and IV encrypt the same data to the same bytes, so the IV alone decides
            // the variation.
            Assert.Equal(cipher, EncryptionUtils.SymmetricEncrypt(Data, key, iv));

            byte[] wrong;
            // A wrong key usually fails the padding check and throws, or else yields other bytes;
            // either outcome counts as failure.
            try { wrong = EncryptionUtils.SymmetricDecrypt(cipher, wrongKey, iv); }
            catch (CryptographicException) { wrong = null; }
            Assert.NotEqual(Data, wrong);

            Assert.Null(EncryptionUtils.SymmetricDecrypt(null, key, iv));
            // A null key gives no cipher and also sets the out IV to null.
            Assert.Null(EncryptionUtils.SymmetricEncrypt(Data, null, out iv));
            Assert.Null(iv);
        }
    }
}
