using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace MelbeMex.Sys.Crypto
{
  /// <summary>
  /// TripleDES with a fixed built-in key and IV, so any instance decrypts any other instance's
  /// output.
  /// </summary>
  public class TextEncryption
  {
    private SymmetricAlgorithm alg = new TripleDESCryptoServiceProvider();

    public TextEncryption()
    {
    }

    /// <summary>
    /// Only encodes: UTF-16LE bytes become Base64 and no key is used. DecryptBase64 reverses it.
    /// </summary>
    public string EncryptBase64(string sAnyString)
    {
      //convert the source string to a byte array
      return Convert.ToBase64String(System.Text.Encoding.Unicode.GetBytes(sAnyString.ToCharArray()));
    }

    public string DecryptBase64(string sAnyString)
    {
      //return an Object based on an encoded string
      return Encoding.Unicode.GetString(Convert.FromBase64String(sAnyString));
    }

    private byte[] PerformCryptoOperation(ICryptoTransform op, byte[] input)
    {
      MemoryStream ms = new MemoryStream(); // where we put the output
      CryptoStream encStream = new CryptoStream(ms, op, CryptoStreamMode.Write);
      encStream.Write(input, 0, input.Length);
      // Close writes the final padded block, and ToArray still works on a closed MemoryStream.
      encStream.Close();
      return ms.ToArray();
    }

    private string RandomKey()
    {
      return "ob1oahbEWiUEsu8AQJ+ogGk02q4l4UZ2";
    }

    private string RandomIV()
    {
      return "6pYPR/3JOy0=";
    }

    /// <summary>
    /// Encrypt the given string.
    /// </summary>
    /// <param name="splaintext">The string to encrypt.</param>
    /// <returns>The encrypted string.</returns>
    public string Encrypt(string splaintext)
    {
      // The key decodes to 24 bytes and the IV to 8, the TripleDES sizes. With PKCS7, n UTF-8
      // bytes become (n / 8 + 1) * 8, so "hello" gives 8 bytes and 12 Base64 characters.
      ICryptoTransform enc = alg.CreateEncryptor(Convert.FromBase64String(RandomKey()), Convert.FromBase64String(RandomIV()));

      UTF8Encoding utf8 = new UTF8Encoding();
      byte[] plaintext = utf8.GetBytes(splaintext);
      byte[] cipherBytes = PerformCryptoOperation(enc, plaintext);
      return Convert.ToBase64String(cipherBytes);
    }

    /// <summary>
    /// Decrypt the given string.
    /// </summary>
    /// <param name="ciphertext">The string to decrypt.</param>
    /// <returns>The decrypted string.</returns>
    public string Decrypt(string ciphertext)
    {
      ICryptoTransform dec =
        alg.CreateDecryptor(Convert.FromBase64String(RandomKey()), Convert.FromBase64String(RandomIV()));
      // Invalid Base64 throws FormatException before any decryption.
      byte[] cipher = Convert.FromBase64String(ciphertext);
      byte[] plain = PerformCryptoOperation(dec, cipher);
      UTF8Encoding utf8 = new UTF8Encoding();
      return utf8.GetString(plain);
    }
  }
}
