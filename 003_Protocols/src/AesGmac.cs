/*
 * Computes a GMAC authentication tag. AES in GCM mode runs with the given key and nonce, and the
 * input goes in only as authenticated data with no plaintext encrypted, so the only output is a
 * 12-byte tag.
 */
namespace Protocols
{
    public class AesGmac
    {
        public AesGmac()
        { }

        public byte[] EncryptTag(byte[] key, byte[] nonce, byte[] plainData)
        {
            Security.Cryptography.AuthenticatedAesCng aes = null;
            byte[] cipherDataTag = new byte[0]; 

            try
            {
                aes = new Security.Cryptography.AuthenticatedAesCng();
                aes.CngMode = Security.Cryptography.CngChainingMode.Gcm;
                aes.Key = key;
                aes.IV = nonce;
                aes.TagSize = 12 * 8;   // 12 bytes is 96 bits
                // GMAC authenticates the data as additional data, with nothing to encrypt.
                aes.AuthenticatedData = plainData;
                

                using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream())
                {
                    using (Security.Cryptography.IAuthenticatedCryptoTransform encryptor = aes.CreateAuthenticatedEncryptor())
                    using (System.Security.Cryptography.CryptoStream cryptoStream = new System.Security.Cryptography.CryptoStream(memoryStream, encryptor, System.Security.Cryptography.CryptoStreamMode.Write))
                    {
                        // Finishing the transform on an empty block closes the GCM computation
                        // over the authenticated data, and the tag can be read only after this
                        // call.
                        encryptor.TransformFinalBlock(new byte[0], 0, 0);

                        cipherDataTag = encryptor.GetTag();
                    }
                }
            }
            finally
            {
                if (aes != null)
                {
                    // The finally block clears the key material held by the AES object whether or
                    // not a tag was produced.
                    aes.Clear();
                }
            }

            return cipherDataTag;
        }
    }
}
