/*
 * Derives string hashes and encryption keys with the Windows cryptography APIs. GenerateHash and
 * Validate produce and check base64 PBKDF2-SHA256 hashes with a caller's salt or a built-in
 * default, GenerateSalt makes random salts for them, and HashToString gives a base64 SHA-1 digest.
 * Encrypt and Decrypt share CreateDerivedKeys, which rebuilds the same AES key and IV from the
 * salt string alone, so decryption must use the salt that encryption used. Errors inside the
 * crypto calls are caught and turned into null, or for Encrypt optionally the input itself.
 */
using System;
using Windows.Security.Cryptography;
using Windows.Security.Cryptography.Core;
using Windows.Storage.Streams;
using SeltaVo.Service;

namespace SeltaVo.Utils
{
    class HashProvider
    {
        /// <summary>
        /// Shared by hashing and key derivation; changing it changes every hash and key, so stored
        /// hashes stop validating and earlier ciphertext no longer decrypts.
        /// </summary>
        private const UInt32 IterationCount = 10000;
        /// <summary>
        /// Used whenever no salt is supplied; changing it invalidates every hash made without an
        /// explicit salt.
        /// </summary>
        private const string DonotmodifySalt = "SALT_PLACEHOLDER";

        public static string GenerateHash(string input)
        {
            return GenerateHash(input, DonotmodifySalt);
        }

        /// <summary>
        /// Null or empty input gives null, a null salt falls back to the default, and any exception
        /// is logged and gives null. Otherwise the 32 derived bytes are base64 encoded into 44
        /// characters.
        /// </summary>
        public static string GenerateHash(string inputData, string saltData)
        {
            if(string.IsNullOrEmpty(inputData))
            {
                return null;
            }
            try
            {
                string salt = saltData ?? DonotmodifySalt;
                uint keyLength = 32;
                KeyDerivationAlgorithmProvider kdfAlgoritm = KeyDerivationAlgorithmProvider.OpenAlgorithm(
                    KeyDerivationAlgorithmNames.Pbkdf2Sha256);

                IBuffer secretBytes = CryptographicBuffer.ConvertStringToBinary(inputData, BinaryStringEncoding.Utf8);
                IBuffer saltBytes = CryptographicBuffer.ConvertStringToBinary(salt, BinaryStringEncoding.Utf8);

                KeyDerivationParameters kdfParams = KeyDerivationParameters.BuildForPbkdf2(saltBytes, IterationCount);
                CryptographicKey key = kdfAlgoritm.CreateKey(secretBytes);
                return CryptographicBuffer.EncodeToBase64String(
                            CryptographicEngine.DeriveKeyMaterial(key, kdfParams, keyLength));
            }
            catch (Exception ex)
            {
                Logger.WriteException("Pbkdf2Key", ex);
                return null;
            }
        }

        /// <summary>
        /// A null or empty salt selects the default-salt overload. A null hash, such as from empty
        /// input, never matches, so the result is false rather than a null-to-null match.
        /// </summary>
        public static bool Validate(string nonHashString, string hashStringNew, string salt)
        {
            string hash = null;
            if (string.IsNullOrEmpty(salt))
            {
                hash = GenerateHash(nonHashString);
            }
            else
            {
                hash = GenerateHash(nonHashString, salt);
            }

            if (!string.IsNullOrEmpty(hash) && hash == hashStringNew)
                return true;

            return false;

        }

        //The salt is to randomize the input. We want the same hash to be different based on 
        //the salt. Generate a 16 byte salt 
        public static String GenerateSalt()
        {
            // 16 random bytes encode to 24 base64 characters, the last two being padding.
            return CryptographicBuffer.EncodeToBase64String(CryptographicBuffer.GenerateRandom(16));

        }

        /// Hashes a string using the SHA1 algorithm and returns it as an array of bytes.
        private static byte[] Hash(string value)
        {
            try
            {
                // Create an algorithm provider for SHA-1:
                HashAlgorithmProvider sha = HashAlgorithmProvider.OpenAlgorithm(HashAlgorithmNames.Sha1);

                // Convert the message to a buffer of bytes:
                IBuffer buffMsg = CryptographicBuffer.ConvertStringToBinary(value, BinaryStringEncoding.Utf8);

                // Produce a hash based on the message:
                IBuffer buffHash = sha.HashData(buffMsg);

                // Convert the hash to a byte array:
                byte[] hashbytes;
                // SHA-1 yields 20 bytes; any exception is logged and the method returns null.
                CryptographicBuffer.CopyToByteArray(buffHash, out hashbytes);
                return hashbytes;
            }
            catch (Exception ex)
            {
                Logger.WriteException("Hash", ex);
            }

            return null;
        }

        /// <summary>
        /// Returns a base64 string hash from an input string.
        /// </summary>
        public static string HashToString(string value)
        {
            // 20 digest bytes encode to 28 base64 characters.
            return CryptographicBuffer.EncodeToBase64String(CryptographicBuffer.CreateFromByteArray(Hash(value)));
        }

        /// <summary>
        /// Null or empty input or salt, a false result from CreateDerivedKeys and any exception all
        /// return the input when returnsInputDataWhenFails is true, otherwise null. The ciphertext
        /// depends only on inputData and salt, since key and IV come from the salt alone.
        /// </summary>
        public static string Encrypt(string inputData, string salt, bool returnsInputDataWhenFails)
        {
            if (string.IsNullOrEmpty(inputData) || string.IsNullOrEmpty(salt))
            {
                if(returnsInputDataWhenFails)
                {
                    return inputData;
                }
                return null;
            }

            try
            {
                CryptographicKey symmetricKey;
                IBuffer ibuffIVBytes;
                if (CreateDerivedKeys(salt, out symmetricKey, out ibuffIVBytes))
                {
                    IBuffer ibuffDataToEncrypt = CryptographicBuffer.ConvertStringToBinary(inputData, BinaryStringEncoding.Utf8);
                    return CryptographicBuffer.EncodeToBase64String(CryptographicEngine.Encrypt(symmetricKey, ibuffDataToEncrypt, ibuffIVBytes));
                }
                else
                {
                    if(returnsInputDataWhenFails)
                    {
                        return inputData;
                    }
                    return null;
                }
            }
            catch (Exception) {
                if (returnsInputDataWhenFails)
                {
                    return inputData;
                }
                return null;
            }
        }

        /// <summary>
        /// Reverses Encrypt with the same salt; empty arguments, a false result from
        /// CreateDerivedKeys and any exception, such as malformed base64 or a decryption error, all
        /// give null.
        /// </summary>
        public static string Decrypt(string encryptedData, string salt)
        {
            if (string.IsNullOrEmpty(encryptedData) || string.IsNullOrEmpty(salt))
            {
                return null;
            }

            try
            {
                byte[] encryptedBytes;
                CryptographicBuffer.CopyToByteArray(CryptographicBuffer.DecodeFromBase64String(encryptedData), out encryptedBytes);

                CryptographicKey symmetricKey;
                IBuffer iBuffIV;

                if (CreateDerivedKeys(salt, out symmetricKey, out iBuffIV))
                {
                    IBuffer ibuffDataToDecrypt = CryptographicBuffer.CreateFromByteArray(encryptedBytes);
                    IBuffer ibuffDecrypted = CryptographicEngine.Decrypt(symmetricKey, ibuffDataToDecrypt, iBuffIV);

                    return CryptographicBuffer.ConvertBinaryToString(BinaryStringEncoding.Utf8, ibuffDecrypted);
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Runs PBKDF2-SHA256 with the salt string as salt and the salt written twice as the
        /// password: salt "ab" gives password bytes of "abab". Both outputs are 32 bytes; Encrypt
        /// and Decrypt pass outSaltBuffer as the IV. On any exception both outs are null and the
        /// result is false.
        /// </summary>
        private static bool CreateDerivedKeys(string salt, out CryptographicKey symmetricKey, out IBuffer outSaltBuffer)
        {
            try
            {
                UInt32 keyLength = 32;
                symmetricKey = null;
                outSaltBuffer = null;

                KeyDerivationAlgorithmProvider kdfAlgoritm = KeyDerivationAlgorithmProvider.OpenAlgorithm(
                    KeyDerivationAlgorithmNames.Pbkdf2Sha256);

                // This buffer is the PBKDF2 password, not the salt.
                IBuffer iBuffIV = CryptographicBuffer.ConvertStringToBinary(salt + salt, BinaryStringEncoding.Utf8);
                IBuffer iBuffSalt = CryptographicBuffer.ConvertStringToBinary(salt, BinaryStringEncoding.Utf8);
                KeyDerivationParameters pbkdf2Parms = KeyDerivationParameters.BuildForPbkdf2(iBuffSalt, IterationCount);


                // Creating the key used to derive the Outputsalt key...
                CryptographicKey keyOriginal = kdfAlgoritm.CreateKey(iBuffIV);

                // Derive an salt AES key using the PFKDF2 algorithm.
                outSaltBuffer = CryptographicEngine.DeriveKeyMaterial(keyOriginal, pbkdf2Parms, keyLength);

                // Prepare key for symetric algorithm
                IBuffer keyMaterial = CryptographicEngine.DeriveKeyMaterial(kdfAlgoritm.CreateKey(iBuffIV), pbkdf2Parms, keyLength);
                // AES in CBC mode with PKCS7 padding; 32 bytes of key material give a 256-bit key.
                SymmetricKeyAlgorithmProvider objAlgorithm = SymmetricKeyAlgorithmProvider.OpenAlgorithm(SymmetricAlgorithmNames.AesCbcPkcs7);
                symmetricKey = objAlgorithm.CreateSymmetricKey(keyMaterial);
                return true;
            }
            catch (Exception)
            {
                symmetricKey = null;
                outSaltBuffer = null;
                return false;
            }
        }
    }
}
