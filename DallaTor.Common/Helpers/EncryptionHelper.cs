using DallaTor.Logging;
using System;
using System.IO;
using System.Security.Cryptography;

namespace DallaTor.Common.Helpers
{
    public static class EncryptionHelper
    {

        private static string
            EncryptedContentHeader = "o==[{≡≡≡≡≡>",
            EncryptedContentFooter = "<≡≡≡≡≡}]==o"
          , RsaSeparator = "¿(`¬_¬')∙";
        
            private const string PublicKey = "<RSAKeyValue><Modulus>z/Eq3/a+2W5RbhXr+0mCWx3IejnbebOaqEGhBVfqz6FSXWtAsOaMEsMgDfAdWxxgoi/tyTgz8TjeKLT0tyA+SG0Gh1+A8HB6z/aA0UzY/gLb6HvgRhxijYcvjQeOp9nuk8j8H77Yj5zgnIRWxYoZyTAy50XLGNI6cg6sbb5u+iU=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        

        private static bool isInitialized { get; set; } = false;

        private static string RsaEncryptedHeaderData { get; set; }

        static RSACryptoServiceProvider rsaprovider = null;
        static RijndaelManaged aesProvider = null;
        static ICryptoTransform aesEncryptor = null;

        static RSACryptoServiceProvider RsaProvider
        {
            get
            {
                Initialize();
                return rsaprovider;
            }
        }

        static RijndaelManaged AesProvider
        {
            get
            {
                Initialize();
                return aesProvider;
            }
        }

        static ICryptoTransform AesEncryptor
        {
            get
            {
                Initialize();
                return aesEncryptor;
            }
        }

        private static void Initialize()
        {
            if (!isInitialized)
            {
                Logger.Log("Initializing Encrypter", Logger.ELogLevel.Debug);
                rsaprovider = new RSACryptoServiceProvider();
                rsaprovider.FromXmlString(PublicKey);

                Logger.Log("Provider Public Key Loaded", Logger.ELogLevel.Debug);
                aesProvider = new RijndaelManaged();
                aesProvider.GenerateIV();
                aesProvider.GenerateKey();
                aesProvider.Padding = PaddingMode.PKCS7;
                aesProvider.Mode = CipherMode.CBC;

                aesEncryptor = aesProvider.CreateEncryptor(aesProvider.Key, aesProvider.IV);

                isInitialized = true;
                RsaEncryptedHeaderData = MakeRsaHeaderData(aesProvider.Key, aesProvider.IV);
            }
        }

        private static string MakeRsaHeaderData(byte[] key, byte[] iv)
        {
            Logger.Log("Rsa Header Encryption Started", Logger.ELogLevel.Debug);
            var keyenc = RsaEncryptBytes(key);
            var ivenc = RsaEncryptBytes(iv);

            string encKey = GetBase64EncodedString(keyenc);
            string encIV = GetBase64EncodedString(ivenc);

            string result = string.Format("{0}{1}{2}{3}", encKey, RsaSeparator, encIV, RsaSeparator);
            Logger.Log("Rsa Header Encrypted Successfully", Logger.ELogLevel.Debug);
            
            return result;
        }

        private static string GetBase64EncodedString(byte[] encryptedBytes)
        {
            return Convert.ToBase64String(encryptedBytes);
        }

        static byte[] RsaEncryptBytes(byte[] inputBytes)
        {
            return RsaProvider.Encrypt(inputBytes, false);
        }

        private static byte[] AESEncryptStringToBytes(string plainText, ICryptoTransform encryptor)
        {
            // Create the streams used for encryption.
            byte[] encrypted;
            using (var msEncrypt = new MemoryStream())
            {
                using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                {

                    using (var swEncrypt = new StreamWriter(csEncrypt))
                    {
                        //Write all data to the stream.
                        swEncrypt.Write(plainText);
                    }
                    encrypted = msEncrypt.ToArray();
                }
            }

            // Return the encrypted bytes from the memory stream.
            return encrypted;
        }

        private static string DecryptAesBytesToString(byte[] cipherText, ICryptoTransform decryptor)
        {
            string plaintext = null;

            // Create the streams used for decryption.
            using (MemoryStream msDecrypt = new MemoryStream(cipherText))
            {
                using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                {
                    using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                    {

                        // Read the decrypted bytes from the decrypting stream and place them in a string.
                        plaintext = srDecrypt.ReadToEnd();
                    }
                }
            }

            return plaintext;
        }

        public static byte[] EncryptStringToBytes(string plainText, byte[] Key, byte[] IV)
        {
            // Check arguments.
            if (plainText == null || plainText.Length <= 0)
                throw new ArgumentNullException("plainText");
            if (Key == null || Key.Length == 0)
                throw new ArgumentNullException("Key");
            if (IV == null || IV.Length == 0)
                throw new ArgumentNullException("IV");
            byte[] encrypted;
            // Create a RijndaelManaged object
            // with the specified key and IV.
            using (var rijAlg = new RijndaelManaged())
            {
                rijAlg.Key = Key;
                rijAlg.IV = IV;

                // Create an encryptor to perform the stream transform.
                ICryptoTransform encryptor = rijAlg.CreateEncryptor(rijAlg.Key, rijAlg.IV);
                encrypted = AESEncryptStringToBytes(plainText, encryptor);
            }

            // Return the encrypted bytes from the memory stream.
            return encrypted;
        }

        public static string DecryptStringFromBytes(byte[] cipherText, byte[] Key, byte[] IV)
        {
            Initialize();
            // Check arguments.
            if (cipherText == null || cipherText.Length == 0)
                throw new ArgumentNullException("cipherText");
            if (Key == null || Key.Length == 0)
                throw new ArgumentNullException("Key");
            if (IV == null || IV.Length == 0)
                throw new ArgumentNullException("IV");

            // Declare the string used to hold
            // the decrypted text.
            string plaintext = null;

            // Create an RijndaelManaged object
            // with the specified key and IV.
            using (var rijAlg = new RijndaelManaged())
            {
                rijAlg.Key = Key;
                rijAlg.IV = IV;

                // Create a decrytor to perform the stream transform.
                ICryptoTransform decryptor = rijAlg.CreateDecryptor(rijAlg.Key, rijAlg.IV);
                plaintext = DecryptAesBytesToString(cipherText, decryptor);
            }

            return plaintext;
        }

        public static string ProtectString(string inputString)
        {
            try
            {
                var encPayload = GetBase64EncodedString(AESEncryptStringToBytes(inputString, AesEncryptor));

                return string.Format("{0}{1}{2}{3}", EncryptedContentHeader
                    , RsaEncryptedHeaderData, encPayload, EncryptedContentFooter);
            }
            catch (Exception ex)
            {
                Logger.Log(string.Format("Failed to encrypt input string: {0}", ex.Message), Logger.ELogLevel.Error);
                throw;
            }
        }

        public static byte[] MachineEncryptData(byte[] input, byte[] entropy)
        {
            return ProtectedData.Protect(input, entropy, DataProtectionScope.LocalMachine);
        }

        public static byte[] MachineDecryptData(byte[] input, byte[] entropy)
        {
            return ProtectedData.Unprotect(input, entropy, DataProtectionScope.LocalMachine);
        }
    }
}
