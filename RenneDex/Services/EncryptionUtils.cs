using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;
using RenneDex.AppTracking;
using RenneDex.DataAccess.Services;
using RenneDex.Strings;
using Xamarin.Essentials;

namespace RenneDex.Services
{
    public static class EncryptionUtils
    {
        // Encrypt the string and return the Base64 encoded version
        public static async Task<string> Encrypt(this string clearValue,
            IDataCache dataCache = null,
            IDebugService debugService = null)
        {
            try
            {
                using var aes = Aes.Create();
                aes.Key = await CreateKey(new SecuredStorageWrapper(), null, null);
                return Convert.ToBase64String(AesEncryptStringToBytes(clearValue, aes.Key, aes.IV)) + ";" +
                       Convert.ToBase64String(aes.IV);
            }
            catch (CryptographicException e)
            {
                debugService?.TrackError(e,
                    new() { { "USERID", dataCache?.Me?.Id }, });
            }

            return null;
        }

        // Decrypt the Base64 encoded encrypted string and return the clear string.
        public static async Task<string> Decrypt(this string encryptedValue,
            IDataCache dataCache = null,
            IDebugService debugService = null)
        {
            try
            {
                if (encryptedValue != null)
                {
                    var iv = encryptedValue.Substring(encryptedValue.IndexOf(';') + 1,
                        encryptedValue.Length - encryptedValue.IndexOf(';') - 1);
                    encryptedValue = encryptedValue.Substring(0, encryptedValue.IndexOf(';'));
                    return AesDecryptStringFromBytes(Convert.FromBase64String(encryptedValue),
                        await CreateKey(new SecuredStorageWrapper(), null, null), Convert.FromBase64String(iv));
                }
            }
            catch (CryptographicException e)
            {
                debugService?.TrackError(e,
                    new() { { "USERID", dataCache?.Me?.Id }, });
            }

            return "";
        }

        // Create a key the first time it is needed.
        // At least 32 characters is required.
        // Cache this after the first time.
        internal static async Task<byte[]> CreateKey(ISecuredStorageWrapper secureStorage,
            IDataCache dataCache = null,
            IDebugService debugService = null)
        {
            //  In case anything goes wrong use a fixed key
            var defaultKey = "DEFAULT_KEY_PREFIX_21" + AppResources.RenneDex;

            try
            {
                var storedKey = await secureStorage.GetStoredValueAsync("EncryptKey");
                if (!string.IsNullOrEmpty(storedKey))
                {
                    return Convert.FromBase64String(storedKey);
                }

                var rngBytes = new byte[32];
                // Get 21 random bytes
                var r = RandomNumberGenerator.Create();
                r.GetBytes(rngBytes, 0, 21);
                r.Dispose();

                // The Branelin app name is converted individually into bytes and added to the end up to a maximum of 32
                int index = 21;
                foreach (var c in AppResources.RenneDex)
                {
                    rngBytes[index] = (byte)c;
                    index++;
                    if (index >= 32)
                    {
                        break;
                    }
                }

                try
                {
                    await secureStorage.SetStoredValueAsync("EncryptKey", Convert.ToBase64String(rngBytes));
                    return rngBytes;
                }
                catch (Exception e)
                {
                    debugService?.TrackError(e,
                        new() { { "USERID", dataCache?.Me?.Id }, });
                }
            }
            catch (Exception e)
            {
                debugService?.TrackError(e,
                    new() { { "USERID", dataCache?.Me?.Id }, });
            }

            return Encoding.UTF8.GetBytes(defaultKey);
        }

        private static byte[] AesEncryptStringToBytes(string plainText, byte[] key, byte[] iv)
        {
            // Check arguments.
            if (plainText is null)
            {
                throw new ArgumentNullException(nameof(plainText));
            }

            if (key is not { Length: > 0 })
            {
                throw new ArgumentNullException(nameof(key));
            }

            if (iv is not { Length: > 0 })
            {
                throw new ArgumentNullException(nameof(iv));
            }

            byte[] encrypted;

            // Create an AesManaged object
            // with the specified key and IV.
            using (var aesAlg = Aes.Create())
            {
                aesAlg.Key = key;
                aesAlg.IV = iv;

                // Create an encryptor to perform the stream transform.
                using var encryptor = aesAlg.CreateEncryptor();

                // Create the streams used for encryption.
                using (var msEncrypt = new System.IO.MemoryStream())
                {
                    using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        using (var swEncrypt = new System.IO.StreamWriter(csEncrypt))
                        {
                            //Write all data to the stream.
                            swEncrypt.Write(plainText);
                        }
                    }

                    encrypted = msEncrypt.ToArray();
                }
            }

            // Return the encrypted bytes from the memory stream.
            return encrypted;
        }

        private static string AesDecryptStringFromBytes(byte[] cipherText, byte[] key, byte[] iv)
        {
            if (cipherText is not { Length: > 0 })
            {
                throw new ArgumentNullException(nameof(cipherText));
            }

            if (key is not { Length: > 0 })
            {
                throw new ArgumentNullException(nameof(key));
            }

            if (iv is not { Length: > 0 })
            {
                throw new ArgumentNullException(nameof(iv));
            }

            // Declare the string used to hold
            // the decrypted text.
            string plaintext = null;

            // Create an AesManaged object
            // with the specified key and IV.
            using (var aesAlg = Aes.Create())
            {
                aesAlg.Key = key;
                aesAlg.IV = iv;

                // Create a decrytor to perform the stream transform.
                using var decryptor = aesAlg.CreateDecryptor();

                // Create the streams used for decryption.
                using (var msDecrypt = new System.IO.MemoryStream(cipherText))
                {
                    using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (var srDecrypt = new System.IO.StreamReader(csDecrypt))

                        {
                            // Read the decrypted bytes from the decrypting stream
                            // and place them in a string.
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }

            return plaintext;
        }
    }
}
