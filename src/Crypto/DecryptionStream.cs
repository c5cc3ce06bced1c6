/*
 * Wraps a source stream as a read-only stream of decrypted Rijndael data. The source starts with a
 * 16-byte IV, 16 bytes read as salt, an 8-byte plaintext length and one format byte, and the
 * ciphertext follows. The constructor reads this header and sets up the decryptor, plus a SHA-256
 * hasher when checking is on. Read returns plaintext only up to the declared length and feeds each
 * chunk to the hasher. Close drains any unread payload, reads the 32-byte hash trailer from the
 * decrypted data, compares it when checking is on and closes the crypto stream, so the hash is
 * checked only when the caller closes the stream.
 */
using System;
using System.Security.Cryptography;
using System.IO;

namespace MelbeMex.Sys.Crypto
{
    public class DecryptionStream : Stream
    {
        private Stream _source;
        private byte[] _cryptoKey;
        private Rijndael _alg;
        private CryptoStream _hashOut;
        private CryptoStream _streamIn;
        private HashAlgorithm _hasher;
        long _fileSize;
        long _fileRead;
        private bool _checkHash;
        private bool _closed;

        /// <summary>
        /// The source must be positioned at the start of the header, because the constructor reads
        /// the header straight away.
        /// </summary>
        public DecryptionStream(Stream sourceStream, byte[] key, bool checkHash)
        {
            _checkHash = checkHash;
            _source = sourceStream;
            _cryptoKey = key;

            byte[] saltValueBytes = new byte[16];

            _alg = Rijndael.Create();

            _alg.BlockSize = 128;
            _alg.Padding = PaddingMode.PKCS7 ;
            _alg.KeySize = 128;
            _alg.Mode = CipherMode.ECB;

            byte[] iV = new byte[ 16 ];
            this._source.Read(iV, 0, 16);

            this._source.Read(saltValueBytes, 0, 16);

            //hash algorithm is SHA256 always
            if (_checkHash)
            {
                _hasher = SHA256.Create();
                _hashOut = new CryptoStream(Stream.Null,
                    _hasher, CryptoStreamMode.Write);
            }

            // The CryptoStream pulls ciphertext only when it is first read, so the length and
            // format byte read below still come from the raw header.
            _streamIn = new CryptoStream(this._source,
                _alg.CreateDecryptor(this._cryptoKey, iV), CryptoStreamMode.Read);

             // The BinaryReader reads the unencrypted source, so the length and format byte are
             // stored in plain form.
             BinaryReader br = new BinaryReader(this._source);
             _fileSize = br.ReadInt64();
             
            byte formatCharacter = br.ReadByte();
            // Any other value here stops construction with an exception.
            if (formatCharacter != 0x7E)
                throw new Exception("Crypto:Invalid Stream Format character");
             // _fileRead counts the payload bytes still unread and starts at the full declared
             // size.
             _fileRead = _fileSize;
    }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // The request is capped at the remaining count. With _fileSize 100 and count 4096,
            // only 100 bytes are asked for. Later calls then ask for 0 and return 0, which ends
            // reading before the hash trailer.
            int bytesOut = _streamIn.Read(buffer, offset, Convert.ToInt32((
                        _fileRead < count ? _fileRead : count)));
            if (_checkHash)
            {
                _hashOut.Write(buffer, offset, bytesOut);
            }
            _fileRead -= bytesOut;
            return bytesOut;
        }

        public override void Close()
        {
            base.Close();
            // The _closed flag makes a second Close do nothing.
            if (!_closed)
            {
                _closed = true;

                // Payload the caller never read is consumed here, so the hash covers the whole
                // payload and the trailer read starts right after it.
                if (_fileRead > 0)
                {
                    // read and write extra bytes to end
                    byte[] buffer = new byte[this._alg.BlockSize];
                    int bytesRead = _streamIn.Read(buffer, 0, Convert.ToInt32((
                         _fileRead < this._alg.BlockSize ? _fileRead : this._alg.BlockSize)));
                    while (bytesRead > 0)
                    {
                        if (_checkHash)
                        {
                            _hashOut.Write(buffer, 0, bytesRead);
                        }
                        _fileRead -= bytesRead;
                        bytesRead = _streamIn.Read(buffer, 0, Convert.ToInt32((
                            _fileRead < this._alg.BlockSize ? _fileRead : this._alg.BlockSize)));
                    }
                }

                byte[] generated = null;
                if (_checkHash)
                {
                    //flush the hasher
                    _hashOut.Flush();
                    _hashOut.Close();
                    _hashOut = null;
                    generated = _hasher.Hash;
                }
                // read the final bytes of hash (SHA256)

                byte[] found = new byte[_checkHash ? _hasher.HashSize / 8 : 256 / 8];
                try
                {
                    // The 32-byte trailer is read whether or not checking is on.
                    _streamIn.Read(found, 0, found.Length);
                    if (_checkHash)
                    {
                        // A length or byte mismatch throws, and the finally block still closes the
                        // crypto stream.
                        if (found.Length != generated.Length)
                        {
                            throw new Exception("Crypto:Hash length different");
                        }
                        for (int i = 0; i < found.Length; i++)
                        {
                            if (found[i] != generated[i])
                            {
                                throw new Exception("Crypto:Hash different");
                            }
                        }
                    }
                }
                finally
                {
                    _streamIn.Close();
                }
            }

        }

        #region Required Stream Methods

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override void Flush()
        {
        }

        public override long Length
        {
            get { return _fileSize; }
        }

        public override long Position
        {
            get
            {
                // With _fileSize 100 and 30 bytes unread, Position is 70.
                return _fileSize - _fileRead;
            }
            set { ; }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return 0;
        }

        public override void SetLength(long value)
        {
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
        }

        #endregion

    }

}
