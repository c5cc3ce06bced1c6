/*
 * Round-trips random data through FileCrytpo and DecryptionStream with one key folded from fixed
 * text. It checks that a changed ciphertext byte fails the hash check on both decryption paths,
 * pins down how text folds into key bytes, and round-trips both TextEncryption classes. Encrypt is
 * the shared helper: it writes the ciphertext of a byte array into memory, so each test can
 * decrypt it or tamper with it.
 */
using System;
using System.IO;
using MelbeMex.Sys.Crypto;
using Xunit;

namespace MelbeMex.Sys.Tests
{
    public class CryptoTests
    {
        /// <summary>
        /// Folded into 16 bytes; every test encrypts and decrypts with this one key, so the helper
        /// and the tests always match.
        /// </summary>
        private static readonly byte[] Key = FileCrytpo.ExtractKeyBytesFromString("taxi dispatch secret", 16);

        private static byte[] Data(int size)
        {
            byte[] data = new byte[size];
            // Seeding Random with the size makes the bytes repeatable, so two calls to Data(17)
            // give equal arrays, which the file test relies on.
            new Random(size).NextBytes(data);
            return data;
        }

        private static byte[] Encrypt(byte[] plain)
        {
            MemoryStream target = new MemoryStream();
            new FileCrytpo(Key).Encrypt(new MemoryStream(plain), target);
            return target.ToArray();
        }

        /// <summary>
        /// Sizes run from one byte through 16 and 129 (one past 128) to more than 64 KB, and
        /// Decrypt must return the plain length as well as the bytes.
        /// </summary>
        [Theory]
        [InlineData(1)]
        [InlineData(16)]
        [InlineData(129)]
        [InlineData(70000)]
        public void StreamsRoundTrip(int size)
        {
            byte[] plain = Data(size);
            byte[] encrypted = Encrypt(plain);

            MemoryStream decrypted = new MemoryStream();
            long length = new FileCrytpo(Key).Decrypt(new MemoryStream(encrypted), decrypted);

            Assert.Equal(size, length);
            Assert.Equal(plain, decrypted.ToArray());
        }

        [Fact]
        public void FilesRoundTripIntoNewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                byte[] plain = Data(5000);
                string source = Path.Combine(folder, "plain.bin");
                string encrypted = Path.Combine(folder, "out", "plain.enc");
                string decrypted = Path.Combine(folder, "back", "plain.bin");
                File.WriteAllBytes(source, plain);
                FileCrytpo crypto = new FileCrytpo(Key);

                // The out and back folders do not exist yet, so the path overloads of Encrypt and
                // Decrypt must create them.
                crypto.Encrypt(source, encrypted);
                Assert.NotEqual(plain.Length, new FileInfo(encrypted).Length);
                Assert.Equal(plain.Length, crypto.Decrypt(encrypted, decrypted));
                Assert.Equal(plain, File.ReadAllBytes(decrypted));

                // Written over the longer files already there, the targets hold only the new bytes.
                File.WriteAllBytes(source, Data(17));
                crypto.Encrypt(source, encrypted);
                Assert.Equal(17, crypto.Decrypt(encrypted, decrypted));
                Assert.Equal(Data(17), File.ReadAllBytes(decrypted));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Theory]
        [InlineData(1)]
        [InlineData(300)]
        [InlineData(70000)]
        public void DecryptionStreamReadsBackAndChecksHash(int size)
        {
            byte[] plain = Data(size);
            DecryptionStream stream = new DecryptionStream(new MemoryStream(Encrypt(plain)), Key, true);
            Assert.Equal(size, stream.Length);

            MemoryStream read = new MemoryStream();
            // A 100-byte buffer is smaller than most sizes here, so the plain text has to come
            // back across many Read calls; 300 ends exactly on a full buffer.
            byte[] buffer = new byte[100];
            int r;
            while ((r = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                read.Write(buffer, 0, r);
            }
            // Close is where the hash is checked, as the tamper test shows, so reading alone
            // proves nothing about integrity.
            stream.Close();

            Assert.Equal(plain, read.ToArray());
        }

        [Fact]
        public void ChangedByteFailsTheHashCheck()
        {
            byte[] encrypted = Encrypt(Data(1000));
            // 16 bytes IV, 16 bytes salt, 8 bytes length and the format byte come first.
            encrypted[41 + 20] ^= 0x01;

            // The flipped bit sits 20 bytes past the header and leaves the header intact, so only
            // the hash check can catch it.
            Exception ex = Assert.Throws<Exception>(() => new FileCrytpo(Key).Decrypt(new MemoryStream(encrypted), new MemoryStream()));
            Assert.Equal("Crypto:Hash different", ex.Message);

            DecryptionStream stream = new DecryptionStream(new MemoryStream(encrypted), Key, true);
            // Close still fails after only 10 bytes are read, so the hash check runs on closing
            // even when the stream was not read to its end.
            stream.Read(new byte[10], 0, 10);
            ex = Assert.Throws<Exception>(() => stream.Close());
            Assert.Equal("Crypto:Hash different", ex.Message);
        }

        [Fact]
        public void ExtractKeyBytesFoldsTheTextIntoTheKeyLength()
        {
            // The key starts filled with 0x53 and character i is XORed into index i mod length:
            // "AB" into 3 bytes leaves the last byte untouched, while "abc" into 2 bytes wraps 'c'
            // back onto index 0.
            byte[] key = FileCrytpo.ExtractKeyBytesFromString("AB", 3);
            Assert.Equal(new byte[] { 0x53 ^ (byte)'A', 0x53 ^ (byte)'B', 0x53 }, key);
            Assert.Equal(new byte[] { 0x53 ^ (byte)'a' ^ (byte)'c', 0x53 ^ (byte)'b' }, FileCrytpo.ExtractKeyBytesFromString("abc", 2));
        }

        [Fact]
        public void BothTextEncryptionsRoundTrip()
        {
            string text = "Data Source=db;Password=secret";
            // The two classes live in different namespaces; EncryptBase64 from one must be
            // readable by DecryptBase64 of the other.
            MelbeMex.Sys.Crypto.TextEncryption crypto = new MelbeMex.Sys.Crypto.TextEncryption();
            MelbeMex.Sys.Encryption.TextEncryption encryption = new MelbeMex.Sys.Encryption.TextEncryption();

            string encrypted = crypto.Encrypt(text);
            Assert.NotEqual(text, encrypted);
            Assert.Equal(text, crypto.Decrypt(encrypted));
            Assert.Equal(text, encryption.Decrypt(encryption.Encrypt(text)));
            Assert.Equal(text, crypto.DecryptBase64(encryption.EncryptBase64(text)));

            // Text beyond ASCII comes back as it was.
            string accented = "Café Zürich → Gare";
            Assert.Equal(accented, crypto.Decrypt(crypto.Encrypt(accented)));
            Assert.Equal(accented, encryption.Decrypt(encryption.Encrypt(accented)));
        }
    }
}
