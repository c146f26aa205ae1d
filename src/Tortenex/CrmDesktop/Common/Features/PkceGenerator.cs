/*
 * Creates a PKCE verifier and challenge pair once for each instance. The verifier is random, and
 * the challenge is its SHA-256 hash written in base64url.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Tortenex.CrmDesktop.Common.Features
{
    public class PkceGenerator
    {
        public PkceGenerator()
        {
            // The verifier must be set first, because the challenge is derived from it.
            CodeVerifier = GenerateCodeVerifier();
            CodeChallenge = GenerateCodeChallenge(CodeVerifier);
        }

        public string CodeChallenge { get; }
        public string CodeVerifier { get; }

        private string GenerateCodeChallenge(string codeVerifier)
        {
            using (var sha256 = SHA256.Create())
            {
                var hash = Convert.ToBase64String(sha256.ComputeHash(Encoding.UTF8.GetBytes(codeVerifier)));
                return ConvertBase64ToBase64Url(hash);
            }
        }

        private const string UnreservedCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-._~";
        private const int CodeVerifierLength = 128;
        private string GenerateCodeVerifier()
        {
            var chars = new char[CodeVerifierLength];
                       
            for (int i = 0; i < chars.Length; i++)
            {
                // GetInt32 draws from a cryptographic generator with an exclusive upper bound of
                // 66, the alphabet length, so every character can be picked.
                chars[i] = UnreservedCharacters[RandomNumberGenerator.GetInt32(UnreservedCharacters.Length)];
            }

            return new string(chars);
        }
          
        private string ConvertBase64ToBase64Url(string base64)
        {
            if (string.IsNullOrWhiteSpace(base64))
            {
                return base64;
            }

            // A 32-byte hash gives 44 base64 characters ending in one '='. Dropping it leaves 43
            // characters.
            return base64.Replace('+', '-')
                         .Replace('/', '_')
                         .Replace("=", "");
        }
    }
}
