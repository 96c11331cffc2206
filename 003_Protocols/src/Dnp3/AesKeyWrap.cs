namespace Protocols.Dnp3
{
    using System;
    using System.Security.Cryptography;

    /// <summary>
    /// AES key wrap (RFC 3394) under a key-encrypting key, as secure authentication uses it to carry
    /// session keys (g120v6) and update keys (g120v13) wrapped in the update key.
    /// </summary>
    public class AesKeyWrap
    {
        /// <summary>
        /// The RFC 3394 initial value; an unwrap that does not end in it is rejected.
        /// </summary>
        private static readonly byte[] DefaultIv = { 0xA6, 0xA6, 0xA6, 0xA6, 0xA6, 0xA6, 0xA6, 0xA6 };

        private const int SemiBlockSize = 8;

        private byte[] kek;

        /// <summary>
        /// Creates a wrapper under the key-encrypting key (16, 24 or 32 bytes). A null key is kept as
        /// null, for an update key that could not be read; Key() then returns null.
        /// </summary>
        public AesKeyWrap(byte[] kek)
        {
            this.kek = kek == null ? null : (byte[])kek.Clone();
        }

        /// <summary>
        /// The key-encrypting key, or null when there is none. Callers test it before wrapping.
        /// </summary>
        public byte[] Key()
        {
            return this.kek;
        }

        /// <summary>
        /// Wraps the key data, a multiple of 8 bytes and at least 16, giving 8 bytes more. Throws
        /// InvalidOperationException without a key and ArgumentException for data of another length.
        /// </summary>
        public byte[] KeyWrap(byte[] plainKey)
        {
            if (this.kek == null)
            {
                throw new InvalidOperationException("AesKeyWrap has no key-encrypting key.");
            }

            if (plainKey == null)
            {
                throw new ArgumentNullException("plainKey");
            }

            if (plainKey.Length < 2 * SemiBlockSize || plainKey.Length % SemiBlockSize != 0)
            {
                throw new ArgumentException("Key data to wrap must be a multiple of 8 bytes and at least 16.", "plainKey");
            }

            int n = plainKey.Length / SemiBlockSize;
            byte[] a = (byte[])DefaultIv.Clone();
            byte[] r = (byte[])plainKey.Clone();
            byte[] block = new byte[2 * SemiBlockSize];

            using (Aes algorithm = this.CreateAes())
            using (ICryptoTransform aes = algorithm.CreateEncryptor())
            {
                // RFC 3394 2.2.1: six rounds over the n semi-blocks, t = n * j + i counting from 1.
                for (int j = 0; j <= 5; j++)
                {
                    for (int i = 1; i <= n; i++)
                    {
                        Buffer.BlockCopy(a, 0, block, 0, SemiBlockSize);
                        Buffer.BlockCopy(r, (i - 1) * SemiBlockSize, block, SemiBlockSize, SemiBlockSize);
                        aes.TransformBlock(block, 0, block.Length, block, 0);
                        Buffer.BlockCopy(block, 0, a, 0, SemiBlockSize);
                        XorCounter(a, (ulong)((n * j) + i));
                        Buffer.BlockCopy(block, SemiBlockSize, r, (i - 1) * SemiBlockSize, SemiBlockSize);
                    }
                }
            }

            byte[] wrapped = new byte[plainKey.Length + SemiBlockSize];
            Buffer.BlockCopy(a, 0, wrapped, 0, SemiBlockSize);
            Buffer.BlockCopy(r, 0, wrapped, SemiBlockSize, r.Length);

            return wrapped;
        }

        /// <summary>
        /// Unwraps data made by KeyWrap under the same key. Returns null when there is no key, the data
        /// is not a wrap (a multiple of 8 bytes, at least 24) or the integrity check fails, so callers
        /// take null as a failed authentication.
        /// </summary>
        public byte[] KeyUnwrap(byte[] wrappedKey)
        {
            if (this.kek == null || wrappedKey == null)
            {
                return null;
            }

            if (wrappedKey.Length < 3 * SemiBlockSize || wrappedKey.Length % SemiBlockSize != 0)
            {
                return null;
            }

            int n = (wrappedKey.Length / SemiBlockSize) - 1;
            byte[] a = new byte[SemiBlockSize];
            byte[] r = new byte[n * SemiBlockSize];
            byte[] block = new byte[2 * SemiBlockSize];
            Buffer.BlockCopy(wrappedKey, 0, a, 0, SemiBlockSize);
            Buffer.BlockCopy(wrappedKey, SemiBlockSize, r, 0, r.Length);

            try
            {
                using (Aes algorithm = this.CreateAes())
                using (ICryptoTransform aes = algorithm.CreateDecryptor())
                {
                    // RFC 3394 2.2.2: the wrap rounds in reverse.
                    for (int j = 5; j >= 0; j--)
                    {
                        for (int i = n; i >= 1; i--)
                        {
                            XorCounter(a, (ulong)((n * j) + i));
                            Buffer.BlockCopy(a, 0, block, 0, SemiBlockSize);
                            Buffer.BlockCopy(r, (i - 1) * SemiBlockSize, block, SemiBlockSize, SemiBlockSize);
                            aes.TransformBlock(block, 0, block.Length, block, 0);
                            Buffer.BlockCopy(block, 0, a, 0, SemiBlockSize);
                            Buffer.BlockCopy(block, SemiBlockSize, r, (i - 1) * SemiBlockSize, SemiBlockSize);
                        }
                    }
                }
            }
            catch (CryptographicException)
            {
                // A key-encrypting key of a length AES does not take.
                return null;
            }

            // Compared in full, so the time taken does not show where a forged wrap differs.
            int difference = 0;
            for (int k = 0; k < SemiBlockSize; k++)
            {
                difference |= a[k] ^ DefaultIv[k];
            }

            if (difference != 0)
            {
                Array.Clear(r, 0, r.Length);
                return null;
            }

            return r;
        }

        /// <summary>
        /// AES-ECB without padding under the key-encrypting key: one 16-byte block at a time.
        /// </summary>
        private Aes CreateAes()
        {
            Aes aes = Aes.Create();
            aes.Mode = CipherMode.ECB;
            aes.Padding = PaddingMode.None;
            aes.Key = this.kek;

            return aes;
        }

        /// <summary>
        /// A ^= t, with t as a 64-bit big-endian number.
        /// </summary>
        private static void XorCounter(byte[] a, ulong t)
        {
            for (int k = SemiBlockSize - 1; k >= 0 && t != 0; k--)
            {
                a[k] ^= (byte)t;
                t >>= 8;
            }
        }
    }
}
