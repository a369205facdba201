/*
 * Provides RSA signing, verification and chunked encryption, plus Rijndael symmetric encryption.
 * RSA keys come from strong-name key blobs (.snk bytes or files) or an assembly's public key, all
 * parsed by GetRSAParameters. That method checks a four-byte magic at a fixed offset, slices
 * fields at fixed offsets, and reverses each from the blob's little-endian order to the big-endian
 * order RSAParameters uses. AsymmetricEncrypt works in 64-byte plaintext chunks and
 * DoAsymmetricDecrypt in 128-byte ciphertext chunks. Both call Clear on the cipher they are given.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

namespace Cyletec.Mugen {

  /// <summary>Provides utilities to sign and encrypt data.</summary>
  public class EncryptionUtils {

    private EncryptionUtils() {
    }

    /// <summary>SHA-384 digest based public/private key signing.</summary>
    public static byte[] GenerateDigitalSignature(byte[] data, RSACryptoServiceProvider privateCipher) {
      byte[] hash = null;

      using (var sha = new SHA384CryptoServiceProvider()) {
        // The value stored is the RSA signature over the SHA-384 digest of data, not the digest
        // itself.
        hash = privateCipher.SignData(data, sha);
      }

      return hash;
    }

    /// <summary>
    /// Uses the same SHA-384 digest as GenerateDigitalSignature; a signature made with another hash
    /// or key returns false.
    /// </summary>
    public static bool CheckDigitalSignature(byte[] signature, byte[] data, RSACryptoServiceProvider publicCipher) {

      bool valid = false;

      using (var sha = new SHA384CryptoServiceProvider()) {
        valid = publicCipher.VerifyData(data, sha, signature);
      }

      return valid;
    }

    // Read .snk file and use its key to get an initialized RSA cipher
    public static RSACryptoServiceProvider GetRSAFromSnkFile(string path) {
      if (path == null) {
        throw new ArgumentNullException("path");
      }

      byte[] buf = GetFileBytes(path);
      if (buf == null) {
        throw new ArgumentException("Invalid SNK file.");
      }

      // The fixed 1024-bit size matches the 128-byte modulus the parser's layout assumes.
      return GetRSAFromSnkBytes(buf, 1024);
    }


    // Read public key from assembly and use it to get an initialized RSA cipher
    public static RSACryptoServiceProvider GetPublicKeyRSAFromAssembly(Assembly assembly) {
      if (assembly == null) {
        throw new ArgumentNullException("assembly", "Assembly may not be null");
      }

      // GetPublicKey returns an empty array for an assembly without a strong name, which the next
      // check rejects.
      byte[] buf = assembly.GetName().GetPublicKey();
      if (buf.Length == 0) {
        throw new ArgumentException("No public key in assembly.");
      }

      RSAParameters parms = GetRSAParameters(buf);
      var rsaCipher = new RSACryptoServiceProvider();
      rsaCipher.ImportParameters(parms);

      return rsaCipher;
    }

    public static RSAParameters GetRSAParameters(byte[] keyBytes) {
      RSAParameters parms = new RSAParameters();

      if (keyBytes == null || keyBytes.Length < 1) {
        throw new ArgumentNullException("keyBytes");
      }

      // Only a buffer of exactly 160 bytes is parsed as a public key; any other length is parsed
      // as a full key pair.
      bool isPublic = SnkBufIsPubLength(keyBytes);
      bool ok;

      ok = isPublic ? CheckRSA1(keyBytes) : CheckRSA2(keyBytes);
      // On a magic mismatch, an RSAParameters with every field null is returned without an error,
      // and callers import it unchecked.
      if (!ok) {
        return parms;
      }

      int magicIdx = isPublic ? magic_pub_idx : magic_priv_idx;

      /***** rsa format:
        * header[RSA2]
        * bitlength[32bits]
        * public exponent[32bits]
        * modulus[...]
      ****/
      int bitLengthIdx = magicIdx + magic_size;
      int bitLengthSize = 4;
      int exponentIdx = bitLengthIdx + bitLengthSize;
      int exponentSize = 4;
      // Trace for a key pair: magic at 8, bit length at 12, exponent at 16, modulus at 20, P at
      // 148, Q at 212, DP at 276, DQ at 340, InverseQ at 404, D at 468, ending at 596. For a
      // public key, the magic is at 20 and the modulus at 32, ending at 160.
      int modulusIdx = exponentIdx + exponentSize;
      int modulusSize = 128;
      int pIdx = modulusIdx + modulusSize;
      int pSize = 64;
      int qIdx = pIdx + pSize;
      int qSize = 64;
      int dpIdx = qIdx + qSize;
      int dpSize = 64;
      int dqIdx = dpIdx + dpSize;
      int dqSize = 64;
      int invQIdx = dqIdx + dqSize;
      int invQSize = 64;
      int dIdx = invQIdx + invQSize;
      int dSize = 128;

      // A blob shorter than this layout makes BlockCopy return null, and the following
      // Array.Reverse then throws ArgumentNullException.
      parms.Exponent = BlockCopy(keyBytes, exponentIdx, exponentSize);
      Array.Reverse(parms.Exponent);

      parms.Modulus = BlockCopy(keyBytes, modulusIdx, modulusSize);
      Array.Reverse(parms.Modulus);

      // A public blob has no private fields, so parsing stops after the exponent and modulus.
      if (isPublic) {
        return parms;
      }

      parms.P = BlockCopy(keyBytes, pIdx, pSize);
      Array.Reverse(parms.P);

      parms.Q = BlockCopy(keyBytes, qIdx, qSize);
      Array.Reverse(parms.Q);

      parms.DP = BlockCopy(keyBytes, dpIdx, dpSize);
      Array.Reverse(parms.DP);

      parms.DQ = BlockCopy(keyBytes, dqIdx, dqSize);
      Array.Reverse(parms.DQ);

      parms.InverseQ = BlockCopy(keyBytes, invQIdx, invQSize);
      Array.Reverse(parms.InverseQ);

      parms.D = BlockCopy(keyBytes, dIdx, dSize);
      Array.Reverse(parms.D);

      return parms;
    }

    /// <summary>
    /// Size of each plaintext chunk for RSA encryption; ciphertext chunks are twice this.
    /// </summary>
    public static readonly int BLOCK_SIZE = 64;

    /// <summary>Encrypts using Asymmetric algorithm.</summary>
    public static byte[] AsymmetricEncrypt(RSACryptoServiceProvider cipher, byte[] dataToEncrypt) {
      int blockSize = BLOCK_SIZE;
      int srcIndex = 0;
      int dataLen = dataToEncrypt.Length;
      int capacity = 0;

      // Rounds twice the input length up to a multiple of 128 as a capacity hint. For example, 100
      // bytes gives 200, rounded up to 256, which is exactly the output of two chunks.
      if (dataLen * 2 % 128 != 0) {
        capacity = (dataLen * 2) + (128 - ((dataLen * 2) % 128));
      } else {
        capacity = (dataLen * 2);
      }

      using (var ms = new MemoryStream(capacity)) {
        using (new SHA256CryptoServiceProvider()) {
          byte[] blockOfDataToEncrypt = null;
          byte[] blockOfEncryptedData = null;

          while (dataLen > 0) {  // encrypt data by chunks

            // Only the last chunk shrinks: 100 bytes are encrypted as 64 and then 36.
            if (dataLen < blockSize) {
              blockSize = dataLen;  // use partial block
            }

            // get block from data
            blockOfDataToEncrypt = BlockCopy(dataToEncrypt, srcIndex, blockSize);
            // Passing false selects PKCS#1 v1.5 padding. Each chunk encrypts to the key's modulus
            // length, 128 bytes for a 1024-bit key, which DoAsymmetricDecrypt relies on when it
            // splits the ciphertext.
            blockOfEncryptedData = cipher.Encrypt(blockOfDataToEncrypt, false);
            ms.Write(blockOfEncryptedData, 0, blockOfEncryptedData.Length);

            srcIndex += blockSize;
            dataLen -= blockSize;

            blockOfDataToEncrypt = null;
            blockOfEncryptedData = null;
          }

          // Clear releases the caller's cipher, so it can't be used for another operation
          // afterwards.
          cipher.Clear();
          ms.Position = 0;
          return ms.ToArray();
        }
      }
    }

    /// <summary>Encrypts using Asymmetric algorithm.</summary>
    public static byte[] AsymmetricEncrypt(Assembly assembly, byte[] dataToEncrypt) {
      // Null inputs return null instead of throwing, but an assembly without a public key still
      // throws from GetPublicKeyRSAFromAssembly.
      if (assembly == null || dataToEncrypt == null) {
        return null;
      }

      return AsymmetricEncrypt(GetPublicKeyRSAFromAssembly(assembly), dataToEncrypt);
    }

    /// <summary>Decrypts using Asymmetric algorithm.</summary>
    public static byte[] AsymmetricDecrypt(byte[] encryptedData, byte[] snkFileContent) {
      // Decryption needs the private fields, so these bytes must be a full key pair rather than a
      // 160-byte public blob.
      return DoAsymmetricDecrypt(GetRSAFromSnkBytes(snkFileContent, 1024), encryptedData);
    }

    /// <summary>Decrypts using Asymmetric algorithm.</summary>
    public static byte[] AsymmetricDecrypt(byte[] encryptedData, RSACryptoServiceProvider cipher) {
      return DoAsymmetricDecrypt(cipher, encryptedData);
    }

    public static byte[] AsymmetricDecrypt(byte[] encryptedData, string snkFilePath) {
      return DoAsymmetricDecrypt(GetRSAFromSnkFile(snkFilePath), encryptedData);
    }

    public static byte[] SymmetricDecrypt(byte[] itemToDecrypt, byte[] key, byte[] iv) {
      // Any null input returns null instead of throwing.
      if (itemToDecrypt == null || key == null || iv == null) {
        return null;
      }

      using (var ms = new MemoryStream(itemToDecrypt, 0, itemToDecrypt.Length, false)) {
        var cipher = new RijndaelManaged();
        // A 128-bit block with Rijndael matches AES; the key length is whatever the key array
        // passed to CreateDecryptor holds.
        cipher.BlockSize = 128; // AES-128
        cipher.Padding = PaddingMode.PKCS7;

        using (var cs = new CryptoStream(ms, cipher.CreateDecryptor(key, iv), CryptoStreamMode.Read)) {
          // With PKCS7, plaintext is never longer than the ciphertext, so an input-sized buffer is
          // enough. A 32-byte ciphertext of 20 bytes of plaintext fills 20 bytes, which are then
          // trimmed into the result.
          byte[] tmpOut = new byte[itemToDecrypt.Length];
          int cryptoLen = 0;
          int read;
          while ((read = cs.Read(tmpOut, cryptoLen, itemToDecrypt.Length - cryptoLen)) > 0) {
            cryptoLen += read;
          }

          cs.Close();
          cipher.Clear();

          // downsize
          var itemDecrypted = new byte[cryptoLen];
          Array.Copy(tmpOut, itemDecrypted, cryptoLen);

          return itemDecrypted;
        }
      }
    }
    public static byte[] SymmetricEncrypt(byte[] itemToEncrypt, byte[] key, byte[] iv) {
      if (itemToEncrypt == null || key == null || iv == null) {
        return null;
      }

      var cipher = new RijndaelManaged();
      cipher.BlockSize = 128; // AES-128
      cipher.Padding = PaddingMode.PKCS7;

      using (var ms = new MemoryStream()) {
        using (var cs = new CryptoStream(ms, cipher.CreateEncryptor(key, iv), CryptoStreamMode.Write)) {
          cs.Write(itemToEncrypt, 0, itemToEncrypt.Length);
          cs.Flush();
          // FlushFinalBlock writes the padded last block. For example, 20 bytes become 32, and 32
          // bytes become 48 because a full pad block is added.
          cs.FlushFinalBlock();

          ms.Position = 0;
          // The array is taken before the streams are closed.
          byte[] data = ms.ToArray();

          ms.Close();
          cs.Close();
          cipher.Clear();

          return data;
        }
      }
    }

    /// <summary>
    /// A fresh random IV is generated and returned through iv; the caller must keep it to pass to
    /// SymmetricDecrypt.
    /// </summary>
    public static byte[] SymmetricEncrypt(byte[] itemToEncrypt, byte[] key, out byte[] iv) {
      if (itemToEncrypt == null || key == null) {
        iv = null;
        return null;
      }

      var cipher = new RijndaelManaged();
      cipher.BlockSize = 128; // AES-128
      cipher.Padding = PaddingMode.PKCS7;
      cipher.GenerateIV();
      iv = cipher.IV;

      using (var ms = new MemoryStream()) {
        using (var cs = new CryptoStream(ms, cipher.CreateEncryptor(key, iv), CryptoStreamMode.Write)) {
          cs.Write(itemToEncrypt, 0, itemToEncrypt.Length);
          cs.Flush();
          cs.FlushFinalBlock();

          ms.Position = 0;
          byte[] data = ms.ToArray();

          ms.Close();
          cs.Close();
          cipher.Clear();

          return data;
        }
      }
    }

    /// <summary>Copies a section of an array into another array.</summary>
    public static byte[] BlockCopy(byte[] source, int startAt, int size) {
      // A range past the end of source returns null instead of throwing; a negative startAt or
      // size is not caught here and reaches Buffer.BlockCopy.
      if (source == null || source.Length < (startAt + size)) {
        return null;
      }

      var dest = new byte[size];
      Buffer.BlockCopy(source, startAt, dest, 0, size);
      return dest;
    }

    /// <summary>
    /// These are the offsets of the four-byte magic: 8 in a key-pair blob and 20 in a public-key
    /// blob.
    /// </summary>
    private const int magic_priv_idx = 8;
    private const int magic_pub_idx = 20;
    private const int magic_size = 4;

    private static byte[] GetFileBytes(string path) {
      using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read)) {
        using (var br = new BinaryReader(stream)) {
          return br.ReadBytes((int)stream.Length);
        }
      }
    }

    /// <summary>
    /// keySize only sets the provider's initial key; ImportParameters replaces it with the parsed
    /// key.
    /// </summary>
    public static RSACryptoServiceProvider GetRSAFromSnkBytes(byte[] snkBytes, int keySize = 1024) {
      if (snkBytes == null) {
        throw new ArgumentNullException("snkBytes");
      }

      RSAParameters parms = GetRSAParameters(snkBytes);
      var rsaCipher = new RSACryptoServiceProvider(keySize);
      rsaCipher.ImportParameters(parms);

      return rsaCipher;
    }

    private static bool SnkBufIsPubLength(byte[] keypair) {
      if (keypair == null) {
        return false;
      }

      // 160 is the modulus offset 32 plus the 128 modulus bytes in the public layout.
      return (keypair.Length == 160);
    }

    private static bool CheckRSA1(byte[] pubkey) {
      byte[] compare = { (byte)'R', (byte)'S', (byte)'A', (byte)'1' };
      // A public blob must hold "RSA1" at offset 20, and a key pair must hold "RSA2" at offset 8.
      return CheckMagic(pubkey, compare, magic_pub_idx);
    }

    private static bool CheckRSA2(byte[] pubkey) {
      byte[] compare = { (byte)'R', (byte)'S', (byte)'A', (byte)'2' };
      return CheckMagic(pubkey, compare, magic_priv_idx);
    }

    private static bool CheckMagic(byte[] keypair, byte[] check, int idx) {
      // A buffer too short to hold the magic yields null here, so the check returns false instead
      // of throwing.
      byte[] header = BlockCopy(keypair, idx, magic_size);
      if (header == null) {
        return false;
      }

      for (int i = 0; i < magic_size; ++i) {
        if (check[i] != header[i]) {
          return false;
        }
      }

      return true;
    }

    // decrypts using Asymmetric algorithm.
    private static byte[] DoAsymmetricDecrypt(RSACryptoServiceProvider cipher, byte[] encryptedData) {

      // Ciphertext is split into 128-byte chunks, one per chunk produced by AsymmetricEncrypt with
      // a 1024-bit key. A length that is not a multiple of 128 leaves a short final chunk, which
      // is passed to Decrypt as it is.
      int blockSize = BLOCK_SIZE * 2;
      int srcIndex = 0;
      int dataLen = encryptedData.Length;

      // Half the ciphertext length serves only as a capacity hint; 256 bytes of ciphertext may
      // decrypt to 100.
      using (var ms = new MemoryStream(dataLen / 2)) {
        // decrypt using Asymmetric algorithm

        byte[] blockOfDataToDecrypt = null;
        byte[] blockOfDecryptedData = null;

        while (dataLen > 0) {  // decrypt data by chunks

          if (dataLen < blockSize) {
            blockSize = dataLen;  // use partial block
          }

          // get block from data
          blockOfDataToDecrypt = BlockCopy(encryptedData, srcIndex, blockSize);
          blockOfDecryptedData = cipher.Decrypt(blockOfDataToDecrypt, false);

          ms.Write(blockOfDecryptedData, 0, blockOfDecryptedData.Length);

          srcIndex += blockSize;
          dataLen -= blockSize;

          blockOfDataToDecrypt = null;
          blockOfDecryptedData = null;
        }

        cipher.Clear();
        ms.Position = 0;
        return ms.ToArray();
      }
    }
  }
}
