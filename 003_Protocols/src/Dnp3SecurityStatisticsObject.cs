/*
 * Manages the secret keys for DNP3 secure authentication. Dnp3UpdateKey keeps its update key only
 * in protected form: raw key bytes are wrapped with Windows data protection for the current user,
 * using a fixed GUID as extra entropy, and stored as Base64 in UpdateKey. The bytes are unwrapped
 * each time they are needed. Dnp3SessionKey holds raw session-key bytes and can encrypt or decrypt
 * them with AES under an update key. Dnp3KeyState pairs one update key with a control session key,
 * a monitor session key and a status, and Dnp3KeyStates is a list of these looked up by RTU id and
 * user.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Protocols
{
    public class Dnp3UpdateKey : BaseData.Dnp3SymmetricKey, System.ICloneable
    {
        /// <summary>
        /// This fixed entropy is passed to both Protect and Unprotect. Data protected with one
        /// value can be unprotected only with the same value, so changing it makes every stored
        /// UpdateKey unreadable.
        /// </summary>
        private static Guid guid = new Guid("89D3594F-D441-46BD-B540-69BE21E7AFDF");
        public ushort RtuId { get; set; }

        /// <summary>
        /// Reads and writes the plain key as Base64. The getter unprotects UpdateKey on each read,
        /// and the setter decodes the text and protects it again; null or empty text clears the
        /// key.
        /// </summary>
        public string Key64String {
            get
            {
                if (string.IsNullOrEmpty(this.UpdateKey))
                {
                    return string.Empty;
                }

                return Convert.ToBase64String(this.DecryptUpdateKey());
            }

            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    this.UpdateKey = null;
                }
                else
                {
                    EncryptUpdateKey(Convert.FromBase64String(value));
                }
            }
        }

        /// <summary>
        /// Works like Key64String but in hexadecimal. For example, setting "0a ff" stores the bytes
        /// 0x0A and 0xFF, and the getter then returns "0AFF".
        /// </summary>
        public string Key16String {
            get
            {
                if (string.IsNullOrEmpty(this.UpdateKey))
                {
                    return string.Empty;
                }

                return ToBase16String(this.DecryptUpdateKey());
            }

            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    this.UpdateKey = null;
                }
                else
                {
                    EncryptUpdateKey(FromBase16String(value));
                }
            }
        }


        private static Guid Guid
        {
            get
            {
                return guid;
            }
        }

        /// <summary>
        /// Creates a new symmetric key with a AESManaged cryptology of size keySize
        /// </summary>
        public Dnp3UpdateKey(string rtuName, ushort rtuId, uint user, BaseData.Dnp.KeySize keySize)
            : base(rtuName, user)
        {
            this.RtuId = rtuId;
            this.EncryptUpdateKey(NewKey(keySize));
        }

        /// <summary>
        /// Creates a key based on values provided including the secret key.
        /// </summary>
        public Dnp3UpdateKey(string rtuName, ushort rtuId, uint user, byte[] updateKey)
            : base(rtuName, user)
        {
            this.RtuId = rtuId;
            this.EncryptUpdateKey(updateKey);
        }

        /// <summary>
        /// Creates a key based on values provided including the secret key.
        /// </summary>
        public Dnp3UpdateKey(ushort rtuId, BaseData.Dnp3SymmetricKey key)
            : this("", rtuId, 1, BaseData.Dnp.KeySize.KeySize128)
        {
            // The chained constructor has already created a random key of size KeySize128 with an
            // empty name and user 1, and those values remain when key is null. Otherwise they are
            // replaced, and UpdateKey is copied as protected text, so it unprotects only if key
            // was protected under the same user and entropy.
            if (key != null)
            {
                this.RtuName = key.RtuName;
                this.RtuId = rtuId;
                this.User = key.User;
                this.UpdateKey = key.UpdateKey;
            }
        }

        #region interface ICloneable Members

        /// <summary>
        /// Creates a copy of the given key.
        /// </summary>
        protected Dnp3UpdateKey(Dnp3UpdateKey obj)
            : base(obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            this.RtuId = obj.RtuId;
        }
        #endregion

        /// <summary>
        /// Protects the raw key for the current Windows user with the GUID entropy and stores the
        /// result as Base64. If Protect throws a CryptographicException, the message goes to the
        /// console and UpdateKey keeps its earlier value.
        /// </summary>
        internal void EncryptUpdateKey(byte[] key)
        {
            try
            {
                byte[] toEncrypt = System.Security.Cryptography.ProtectedData.Protect(key, Guid.ToByteArray(), System.Security.Cryptography.DataProtectionScope.CurrentUser);
                this.UpdateKey = System.Convert.ToBase64String(toEncrypt);
            }
            catch (System.Security.Cryptography.CryptographicException e)
            {
                System.Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Reverses EncryptUpdateKey: it trims and Base64-decodes UpdateKey, then unprotects it.
        /// The method returns null when unprotection fails, for example under another user account,
        /// and callers that use the bytes then throw on the null.
        /// </summary>
        internal byte[] DecryptUpdateKey()
        {
            try
            {
                byte[] toDecrypt = System.Convert.FromBase64String(this.UpdateKey.Trim());
                
                //Below fails in .NET3.5 as .NET 4 shipped a bug fix to ProtectedData.
                return System.Security.Cryptography.ProtectedData.Unprotect(toDecrypt, Guid.ToByteArray(), System.Security.Cryptography.DataProtectionScope.CurrentUser);
            }
            catch (System.Security.Cryptography.CryptographicException e)
            {
                System.Console.WriteLine(e.Message);
            }

            return null;
        }

        public void GenerateKey(BaseData.Dnp.KeySize keySize)
        {
            this.EncryptUpdateKey(NewKey(keySize));
        }

        #region Static functions
        /// <summary>
        /// Builds a key of size/8 bytes that all hold the same constant, so every call gives the
        /// same key; a size of 128 gives 16 equal bytes.
        /// </summary>
        public static Dnp3UpdateKey GenerateTestKey(string rtuName, ushort rtuId, uint user, BaseData.Dnp.KeySize size)
        {
            List<byte> keyData = new List<byte>();

            for (int loop = 0; loop < ((int)size / 8); loop++)
            {
                keyData.Add(0xAA);
            }

            Dnp3UpdateKey key = new Dnp3UpdateKey(rtuName, rtuId, user, keyData.ToArray());

            return key;
        }

        /// <summary>
        /// Derives the size from the unprotected key's length in bits; for example, 32 key bytes
        /// give 256.
        /// </summary>
        public BaseData.Dnp.KeySize KeyLength()
        {
            return (BaseData.Dnp.KeySize)(this.DecryptUpdateKey().Length * 8);
        }

        /// <summary>
        /// Setting KeySize on a new AesManaged discards its key, so reading Key then creates a
        /// random key with that many bits.
        /// </summary>
        private static byte[] NewKey(BaseData.Dnp.KeySize keySize)
        {
            System.Security.Cryptography.AesManaged aes = new System.Security.Cryptography.AesManaged();
            aes.KeySize = (int)keySize;

            return aes.Key;
        }
        #endregion

        #region Static conversion functions

        /// <summary>
        /// Writes each byte as two uppercase hex digits with no separator, so {0x0A, 0xFF} becomes
        /// "0AFF"; an empty array gives an empty string.
        /// </summary>
        public static string ToBase16String(byte[] value)
        {
            string result = "";

            foreach (byte b in value)
            {
                result += b.ToString("X2", System.Globalization.CultureInfo.InvariantCulture);
            }

            return result;
        }

        /// <summary>
        /// Spaces are removed after trimming, and then each pair of characters becomes one byte.
        /// The length is halved with integer division, so a trailing odd character is ignored:
        /// "0A1" gives only 0x0A. A pair that is not hex makes Convert.ToByte throw a
        /// FormatException.
        /// </summary>
        public static byte[] FromBase16String(string value)
        {
            value = value.Trim();
            value = value.Replace(" ", "");

            byte[] result = new byte[value.Length / 2];

            for (int i = 0; i < result.Length; i++)
            {
                string byteValue = string.Empty;

                int j = i * 2;
                byteValue += value[j++];
                byteValue += value[j];

                result[i] = System.Convert.ToByte(byteValue, 16);
            }

            return result;
        }

        /// <summary>
        /// Copies the first length bytes into a new array. sourceArray must be at least length
        /// long, otherwise indexing throws an IndexOutOfRangeException.
        /// </summary>
        public static byte[] ResizeArray(byte[] sourceArray, int length)
        {
            byte[] result = new byte[length];

            for (int loop = 0; loop < length; loop++)
            {
                result[loop] = sourceArray[loop];
            }

            return result;
        }
        #endregion

        public object Clone()
        {
            return new Dnp3UpdateKey(this);
        }
    }

    /// <summary>
    /// The single byte field holds whatever was given or generated. DecryptSessionKey overwrites it
    /// in place, so a session key built from received ciphertext becomes the plain key after that
    /// call.
    /// </summary>
    public class Dnp3SessionKey
    {
        private byte[] sessionKey;

        public Dnp3SessionKey(BaseData.Dnp.KeySize keySize)
        {
            this.sessionKey = NewKey(keySize);
        }

        public Dnp3SessionKey(byte[] sessionKey)
        {
            this.sessionKey = sessionKey;
        }

        public byte[] SessionKey()
        {
            return this.sessionKey;
        }

        /// <summary>
        /// Encrypts the session key with AES under the unprotected update key, using the AesManaged
        /// defaults of CBC mode and PKCS7 padding. The IV is the first 16 key bytes, since
        /// BlockSize is 128 bits. Padding always adds bytes, so a 16-byte session key gives 32
        /// bytes of output, and the stored key is left unchanged.
        /// </summary>
        public byte[] EncryptSessionKey(Dnp3UpdateKey updateKey)
        {
            byte[] updateKeyBytes = updateKey.DecryptUpdateKey();

            System.Security.Cryptography.AesManaged aes = new System.Security.Cryptography.AesManaged();
            aes.Key = updateKeyBytes;
            aes.IV = Dnp3UpdateKey.ResizeArray(updateKeyBytes, aes.BlockSize / 8);

            using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream())
            {
                using (System.Security.Cryptography.CryptoStream cryptoStream = new System.Security.Cryptography.CryptoStream(memoryStream, aes.CreateEncryptor(), System.Security.Cryptography.CryptoStreamMode.Write))
                {
                    cryptoStream.Write(this.sessionKey, 0, this.sessionKey.Length);
                    cryptoStream.FlushFinalBlock();
                    cryptoStream.Close();

                    return memoryStream.ToArray();
                }
            }
        }

        /// <summary>
        /// Decrypts the stored bytes with the same key and IV derivation as EncryptSessionKey and
        /// replaces the stored key with the result, so calling it twice decrypts twice. Bytes that
        /// do not decrypt to valid padding raise a CryptographicException, which is not caught
        /// here.
        /// </summary>
        public void DecryptSessionKey(Dnp3UpdateKey updateKey)
        {
            byte[] updateKeyBytes = updateKey.DecryptUpdateKey();

            System.Security.Cryptography.AesManaged aes = new System.Security.Cryptography.AesManaged();
            aes.Key = updateKeyBytes;
            aes.IV = Dnp3UpdateKey.ResizeArray(updateKeyBytes, aes.BlockSize / 8);

            using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream())
            {
                using (System.Security.Cryptography.CryptoStream cryptoStream = new System.Security.Cryptography.CryptoStream(memoryStream, aes.CreateDecryptor(), System.Security.Cryptography.CryptoStreamMode.Write))
                {
                    cryptoStream.Write(this.sessionKey, 0, this.sessionKey.Length);
                    cryptoStream.FlushFinalBlock();
                    cryptoStream.Close();

                    this.sessionKey = memoryStream.ToArray();
                }
            }
        }

        #region Static functions
        private static byte[] NewKey(BaseData.Dnp.KeySize keySize)
        {
            System.Security.Cryptography.AesManaged aes = new System.Security.Cryptography.AesManaged();
            aes.KeySize = (int) keySize;

            return aes.Key;
        }
        #endregion
    }

    public class Dnp3KeyState
    {
        #region Properties
        public BaseData.Dnp.UpdateKeyStatus KeyStatus { get; set; }
        public Dnp3UpdateKey UpdateKey { get; set; }
        public Dnp3SessionKey ControlSessionKey { get; set; }
        public Dnp3SessionKey MonitorSessionKey { get; set; }
        #endregion

        public Dnp3KeyState(string rtuName, ushort rtuId, uint user, BaseData.Dnp.KeySize keySize)
        {
            // The status starts at NotInit, and the control and monitor session keys are random
            // keys of keySize, created independently of the update key.
            this.KeyStatus = BaseData.Dnp.UpdateKeyStatus.NotInit;
            this.UpdateKey = new Dnp3UpdateKey(rtuName, rtuId, user, keySize);
            this.ControlSessionKey = new Dnp3SessionKey(keySize);
            this.MonitorSessionKey = new Dnp3SessionKey(keySize); 
        }

        public Dnp3KeyState(Dnp3UpdateKey updateKey, BaseData.Dnp.KeySize keySize)
            : this(updateKey.RtuName, updateKey.RtuId, updateKey.User, keySize)
        {
            // The chained constructor first generates and protects a random update key, which is
            // then replaced by the given one; the two session keys stay random.
            this.UpdateKey = updateKey;
        }
    }

    public class Dnp3KeyStates : List<Dnp3KeyState>
    {
        public Dnp3KeyStates()
            : base()
        { }

        /// <summary>
        /// Sets every entry to status and gives each entry new random control and monitor session
        /// keys; the update keys are kept.
        /// </summary>
        public void Reset(BaseData.Dnp.UpdateKeyStatus status, BaseData.Dnp.KeySize sessionKeySize)
        {
            foreach (Dnp3KeyState ks in this)
            {
                ks.KeyStatus = status;
                ks.ControlSessionKey = new Dnp3SessionKey(sessionKeySize);
                ks.MonitorSessionKey = new Dnp3SessionKey(sessionKeySize);
            }
        }

        public Dnp3KeyState GetKeyState(ushort rtuId, uint user)
        {
            return this.Find(ks => ks.UpdateKey.RtuId == rtuId && ks.UpdateKey.User == user);
        }

        public BaseData.Dnp.UpdateKeyStatus GetKeyStatus(ushort rtuId, uint user)
        {
            Dnp3KeyState state = GetKeyState(rtuId, user);

            // If the keystate is not maintained, the key is working.
            if (state == null)
            {
                return BaseData.Dnp.UpdateKeyStatus.OK;
            }

            // Otherwise, it's the state maintained by the state object.
            return state.KeyStatus;
        }

        /// <summary>
        /// An unknown RTU and user pair gets a new random session key that is not stored, so two
        /// calls return different keys. Otherwise the function code chooses the key: values up to
        /// and including 128 select the control key, and 129 or above selects the monitor key.
        /// </summary>
        public Dnp3SessionKey GetSessionKey(ushort rtuId, uint user, BaseData.Dnp.APFunction apFunction, BaseData.Dnp.KeySize sessionKeySize)
        {
            Dnp3KeyState state = GetKeyState(rtuId, user);

            if (state == null)
            {
                return new Dnp3SessionKey(sessionKeySize);
            }

            if ((int) apFunction <= 128)
            {
                return state.ControlSessionKey;
            }
            else
            {
                return state.MonitorSessionKey;
            }
        }

        public Dnp3UpdateKey GetUpdateKey(ushort rtuId, uint user)
        {
            Dnp3KeyState state = GetKeyState(rtuId, user);

            if (state == null)
            {
                return null;
            }

            return state.UpdateKey;
        }

        public void SetKeyState(ushort rtuId, uint user, BaseData.Dnp.UpdateKeyStatus status)
        {
            Dnp3KeyState state = GetKeyState(rtuId, user);

            if (state != null)
            {
                state.KeyStatus = status;
            }
        }

        /// <summary>
        /// Adds an entry when the RTU id and user are new, with session keys sized by
        /// updateKeySize. Otherwise it replaces the update key of the existing entry and keeps its
        /// session keys. In both cases the status ends as NotInit.
        /// </summary>
        public void SetUpdateKey(Dnp3UpdateKey updateKey, BaseData.Dnp.KeySize updateKeySize)
        {
            Dnp3KeyState state = GetKeyState(updateKey.RtuId, updateKey.User);
            
            if (state == null)
            {
                state = new Dnp3KeyState(updateKey, updateKeySize);
                this.Add(state);
            }

            state.UpdateKey = updateKey;
            SetKeyState(updateKey.RtuId, updateKey.User, BaseData.Dnp.UpdateKeyStatus.NotInit);
        }
    }
}
