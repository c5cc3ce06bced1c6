namespace MelbeMex.Sys.Encryption
{
  using System;
  using System.Data;
  using System.Text;
  using System.Security.Cryptography;

  /// <summary>
  /// Class to protect a project file
  /// </summary>
  public class MaliciousChangeProtection
  {
    /// <summary>
    /// Public key only, so this class can check signatures but cannot make them.
    /// </summary>
    const string _rsaPublicKey = "<RSAKeyValue><Modulus>rKNzHA7tD3E5j+oduLRalrKJQJCgpkm7J39VjyqEVzS81KmNxirwHW4t6HPozQvKkZyNnEffSgdp/22RPoDjLMp+hvbAgEIyTnUImFGYoaxj33GSWZWhFoqCcHT3Rcby8GiSaGvOCJAEc9MkExNFFet8jjxzRk9MsMSGZeOTWJM=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
    static RSACryptoServiceProvider _rsa;

    /// <summary>
    /// Has only static members, so no instances are created.
    /// </summary>
    private MaliciousChangeProtection()
    {
    }

    private static RSACryptoServiceProvider RSA 
    {
      get
      {
        if (_rsa == null) 
        {
          lock (typeof(MaliciousChangeProtection)) 
          {
            if (_rsa == null) 
            {
              // Published only once the key is loaded, as callers read _rsa without the lock.
              RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
              rsa.FromXmlString(_rsaPublicKey);
              _rsa = rsa;
            }
          }
        }
        return _rsa;
      }
    }

    /// <summary>
    /// Check a string against an MD5 hash
    /// </summary>
    /// <param name="text">Text that has been hased with an encrypted hash</param>
    /// <param name="MD5Hash">Text representation of the hash</param>
    /// <returns>true if the string matches the hash</returns>
    public static bool IsUnchanged(string text, string MD5Hash)
    {
      // The text is signed as UTF-16LE bytes. MD5Hash is the signature as hex text, two characters
      // per byte.
      return IsUnchanged(System.Text.Encoding.Unicode.GetBytes(text), GetMD5Bytes(MD5Hash));
    }

    private static byte[] GetMD5Bytes(string md5Hash)
    {
      // An odd trailing character is dropped, and a non-hex pair throws FormatException.
      byte[] hash = new byte[ md5Hash.Length / 2];
      for( int i = 0; i < hash.Length;i++)
      {
        hash[i] = Byte.Parse(md5Hash.Substring(i*2,2),System.Globalization.NumberStyles.HexNumber);
      }
      return hash;
    }

    /// <summary>
    /// Check a byte stream against an MD5 hash
    /// </summary>
    /// <param name="data">Data that has been hased with an encrypted hash</param>
    /// <param name="MD5Hash">Hash Bytes</param>
    /// <returns>true if the stream matches the hash</returns>
    public static bool IsUnchanged(byte[] data, byte[] MD5Hash)
    {
      // Hashes data with MD5 and checks MD5Hash as an RSA PKCS#1 signature of that hash against
      // the embedded key. Returns false on any mismatch.
      return RSA.VerifyData(data,new MD5CryptoServiceProvider(),MD5Hash);
    }

  }

}
