/*
 * Encrypts a stream or file into a self-describing container and decrypts it back, checking
 * integrity with a SHA-256 digest of the plaintext. The output holds a 16-byte IV, a 16-byte salt
 * field, an unencrypted 8-byte length and 0x7E marker, then the Rijndael-encrypted data followed
 * by the encrypted digest. Decrypt reads these fields in the same order, so any change to the
 * header layout in Encrypt must be mirrored there. The file overloads wrap the stream overloads,
 * creating the target folder and closing the file streams, and ExtractKeyBytesFromString folds a
 * text key into key bytes for the constructor.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace MelbeMex.Sys.Crypto
{
  public class FileCrytpo
  {
    /// <summary>
    /// The caller's array is kept by reference, so later changes to it affect every Encrypt and
    /// Decrypt on this instance.
    /// </summary>
    byte[] _cryptoKey;

    public FileCrytpo(byte[] cryptoKey)
    {
      _cryptoKey = cryptoKey;
    }

    public void Encrypt(Stream sourceStream, Stream targetStream)
    {
      // The length is read before any data, so the source must support Length; it goes into the
      // header and lets Decrypt drop the padding.
      long fileSize = sourceStream.Length;
      int currentBlockSize = 0;

      byte[] saltValueBytes = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

      Rijndael cryptoAlgorithm = Rijndael.Create();
      cryptoAlgorithm.BlockSize = 128; //128 bit blocks
      cryptoAlgorithm.Padding = PaddingMode.PKCS7;
      cryptoAlgorithm.KeySize = 128; //128 bit Cypher key
      cryptoAlgorithm.Mode = CipherMode.ECB;

      // Reading IV from a fresh Rijndael instance yields random bytes, which are written in clear
      // so Decrypt can read them back first.
      byte[] encryptionVector = cryptoAlgorithm.IV;//Initialisation vector

      // The BlockSize value 128 is used here as a byte count, so the source is copied 128 bytes
      // per read.
      byte[] pBuffer = new byte[cryptoAlgorithm.BlockSize];

      targetStream.Write(encryptionVector, 0, encryptionVector.Length);
      targetStream.Write(saltValueBytes, 0, saltValueBytes.Length);

      HashAlgorithm shaMagic = SHA256.Create();

      CryptoStream cryptoStreamOut = new CryptoStream(targetStream, cryptoAlgorithm.CreateEncryptor(_cryptoKey, encryptionVector), CryptoStreamMode.Write);
      CryptoStream magicStreamOut = new CryptoStream(Stream.Null, shaMagic, CryptoStreamMode.Write);

      // The length and marker bypass cryptoStreamOut and stay unencrypted; they land after the IV
      // and salt because the CryptoStream has written nothing yet.
      BinaryWriter bw = new BinaryWriter(targetStream);

      // BinaryWriter writes the long as 8 little-endian bytes, matching BinaryReader.ReadInt64 in
      // Decrypt.
      bw.Write(fileSize);
      bw.Write((byte)0x7E);


      currentBlockSize = sourceStream.Read(pBuffer, 0, cryptoAlgorithm.BlockSize);
      while (currentBlockSize > 0)
      {
        // Each chunk feeds both the cipher and the hash, so the digest covers exactly the bytes
        // encrypted.
        cryptoStreamOut.Write(pBuffer, 0, currentBlockSize);
        magicStreamOut.Write(pBuffer, 0, currentBlockSize);

        currentBlockSize = sourceStream.Read(pBuffer, 0, cryptoAlgorithm.BlockSize);
      }
      magicStreamOut.Flush();
      // Closing the hashing stream finalises SHA-256; shaMagic.Hash is only available after this.
      magicStreamOut.Close();
      byte[] magicKey = shaMagic.Hash;

      // The 32-byte digest is encrypted after the data, e.g. a 300-byte file becomes 332 plaintext
      // bytes, padded by PKCS7 to 336.
      cryptoStreamOut.Write(magicKey, 0, magicKey.Length);

      cryptoStreamOut.Flush();
      // Closing emits the final padded block and also closes targetStream.
      cryptoStreamOut.Close();


    }

    public void Encrypt(string sourceFile, string targetFile)
    {
      FileStream targetStream = null;
      FileStream sourceStream = File.OpenRead(sourceFile);
      try
      {
        string targetFolder = Path.GetDirectoryName(targetFile);
        // A bare file name gives an empty folder, which is skipped.
        if (targetFolder != null && targetFolder != "" && !Directory.Exists(targetFolder))
        {
          Directory.CreateDirectory(targetFolder);
        }
        targetStream = File.Create(targetFile);

        Encrypt(sourceStream, targetStream);
      }
      finally
      {
        sourceStream.Close();
        if (targetStream != null)
        {
          targetStream.Close();
        }
      }
    }

    /// <summary>
    /// Decrypt a stream.
    /// </summary>
    /// <param name="sourceStream">Source Stream</param>
    /// <param name="targetStream">Target Stream</param>
    /// <returns>Size of Decrypted File</returns>
    public long Decrypt(Stream sourceStream, Stream targetStream)
    {
      long fileSize = 0;
      long fileSizeRemaining = 0;

      byte[] iV = new Byte[16];

      // Create the streams used for encryption. 
      Rijndael cryptoAlgorithm = Rijndael.Create();

      cryptoAlgorithm.BlockSize = 128; //128 bit blocks
      cryptoAlgorithm.Padding = PaddingMode.PKCS7;
      cryptoAlgorithm.KeySize = 128; //128 bit Cypher key
      cryptoAlgorithm.Mode = CipherMode.ECB;

      byte[] saltValueBytes = new byte[cryptoAlgorithm.BlockSize / 8];

      // Header fields come from the raw stream before the CryptoStream consumes anything,
      // mirroring Encrypt's write order.
      sourceStream.Read(iV, 0, cryptoAlgorithm.BlockSize / 8);
      sourceStream.Read(saltValueBytes, 0, cryptoAlgorithm.BlockSize / 8);
      HashAlgorithm shaMagic = SHA256.Create();
      CryptoStream magicStreamOut = null;
      CryptoStream cryptoStreamIn = new CryptoStream(sourceStream, cryptoAlgorithm.CreateDecryptor(_cryptoKey, iV), CryptoStreamMode.Read);
      try
      {
        magicStreamOut = new CryptoStream(Stream.Null, shaMagic, CryptoStreamMode.Write);

        int currentBlockSize = 0;
        byte[] buffer = new byte[cryptoAlgorithm.BlockSize];

        //read 8byte length field
        BinaryReader br = new BinaryReader(sourceStream);
        fileSize = br.ReadInt64();

        // Any other byte means the input lacks Encrypt's header layout, and nothing has been
        // written to the target yet.
        if (br.ReadByte() != 0x7E)
        {
          throw new System.Exception("Crypto:Invalid Stream Format character");
        }

        fileSizeRemaining = fileSize;

        // Reads never ask for more than remains, so padding and digest stay out of the target;
        // fileSize 300 reads 128, 128, then 44.
        currentBlockSize = cryptoStreamIn.Read(buffer, 0, Convert.ToInt32(fileSizeRemaining<cryptoAlgorithm.BlockSize ? fileSizeRemaining : cryptoAlgorithm.BlockSize));

        while (currentBlockSize > 0 && fileSizeRemaining > 0)
        {
          if (fileSizeRemaining < cryptoAlgorithm.BlockSize)
          {
            targetStream.Write(buffer, 0, Convert.ToInt32(fileSizeRemaining));
            magicStreamOut.Write(buffer, 0, Convert.ToInt32(fileSizeRemaining));
            fileSizeRemaining = 0;
          }
          else
          {
            targetStream.Write(buffer, 0, currentBlockSize);
            magicStreamOut.Write(buffer, 0, currentBlockSize);
            fileSizeRemaining -= currentBlockSize;
          }
          if (fileSizeRemaining == 0)
          {
            break;
          }
          currentBlockSize = cryptoStreamIn.Read(buffer, 0, Convert.ToInt32(fileSizeRemaining < cryptoAlgorithm.BlockSize ? fileSizeRemaining : cryptoAlgorithm.BlockSize));

        }

        magicStreamOut.Flush();
        magicStreamOut.Close();
        // Cleared so the finally block does not close it again.
        magicStreamOut = null;

        byte[] magicKey = shaMagic.Hash;
        byte[] storedMagic = new byte[shaMagic.HashSize / 8];
        // The stored digest is the next 32 decrypted bytes, directly after the file content.
        cryptoStreamIn.Read(storedMagic, 0, storedMagic.Length);

        if (storedMagic.Length != magicKey.Length)
        {
          throw new System.Exception("Crypto:Hash length different");
        }

        // A mismatch throws only after the target holds the full output, so callers must discard
        // it on exception.
        for (int i = 0; i < storedMagic.Length; i++)
        {
          if (storedMagic[i] != magicKey[i])
          {
            throw new System.Exception("Crypto:Hash different");
          }
        }

      }
      finally
      {
        if (magicStreamOut != null)
        {
          magicStreamOut.Close();
        }
        cryptoStreamIn.Close();
      }
      return fileSize;
    }

    /// <summary>
    /// Decrypt a file.
    /// </summary>
    /// <param name="sourceFile">Source File Name</param>
    /// <param name="targetFile">Target File Name</param>
    /// <returns>Size of Decrypted File</returns>
    public long Decrypt(string sourceFile, string targetFile)
    {
      long length = 0;
      FileStream targetStream = null;
      FileStream sourceStream = File.OpenRead(sourceFile);
      try
      {
        string targetFolder = Path.GetDirectoryName(targetFile);
        if (targetFolder != null && targetFolder != "" && !Directory.Exists(targetFolder))
        {
          Directory.CreateDirectory(targetFolder);
        }

        targetStream = File.Create(targetFile);

        length = Decrypt(sourceStream, targetStream);


      }
      finally
      {
        if (targetStream != null)
        {
          targetStream.Flush();
          targetStream.Close();
        }
        sourceStream.Close();
      }
      return length;
    }

    /// <summary>
    /// Each output byte starts at 0x53 and key byte i is XORed into position i % keyLength; with
    /// keyLength 2 and "ABC", byte 0 is 0x53^'A'^'C' and byte 1 is 0x53^'B'. An empty key gives all
    /// 0x53; keyLength 0 with a non-empty key throws DivideByZeroException.
    /// </summary>
    public static byte[] ExtractKeyBytesFromString(string key, int keyLength)
    {
      // Obtain the source string as a simple byte array

      byte[] keyBits = System.Text.Encoding.ASCII.GetBytes(key);

      // Make space for the resulting key

      byte[] keyBytes = new byte[keyLength];


      // Set the initial value to 0x53

      for (int c = 0; c < keyLength; c++)
        keyBytes[c] = (byte)0x53;

      // Apply a simple XOR loop to the bytes.

      for (int i = 0; i < keyBits.Length; i++)
        keyBytes[i % keyLength] ^= keyBits[i];

      return keyBytes;

    }

  }
}
