/*
 * Stores a GitHub token, repository owner and repository name as Base64 AES ciphertext in hidden
 * serialized fields. Each property decrypts its field again every time it is read, with no
 * caching. Encrypt and Decrypt derive the key and IV the same way, so text encrypted by one is
 * read back by the other.
 */
using UnityEngine;
using System.Security.Cryptography;
using System.IO;
using System;
using System.Text;

namespace GarviTec.Core.GameData.Addressables
{
    [CreateAssetMenu(fileName = "GitHubConfig", menuName = "GarviTec/Core/Game Data/Configs/GitHub Config")]
    public class GitHubConfig : ScriptableObject
    {
        [SerializeField, HideInInspector] private string encryptedGitHubToken;
        [SerializeField, HideInInspector] private string encryptedRepoOwner;
        [SerializeField, HideInInspector] private string encryptedRepoName;

        private static readonly string EncryptionKey = "ENCRYPTION_KEY"; // Deve ser segura
        /// <summary>
        /// A null or non-Base64 field makes Convert.FromBase64String throw when the property is
        /// read.
        /// </summary>
        public string GitHubToken => Decrypt(encryptedGitHubToken);
        public string RepoOwner => Decrypt(encryptedRepoOwner);
        public string RepoName => Decrypt(encryptedRepoName);

        private static string Encrypt(string plainText)
        {
            using Aes aes = Aes.Create();
            // The key string is right-padded with '0' to at least 16 characters and used as UTF-8
            // bytes. AES accepts only 16, 24 or 32 byte keys, so any other length makes this
            // assignment throw.
            aes.Key = Encoding.UTF8.GetBytes(EncryptionKey.PadRight(16, '0'));
            aes.IV = new byte[16];
            ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

            using MemoryStream ms = new MemoryStream();
            // The writer and CryptoStream are closed before ms is read, because closing the
            // CryptoStream writes the final padded block; reading earlier would return truncated
            // ciphertext.
            using (CryptoStream cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
            using (StreamWriter writer = new StreamWriter(cs))
            {
                writer.Write(plainText);
            }
            return Convert.ToBase64String(ms.ToArray());
        }

        /// <summary>
        /// Reverses Encrypt by decoding Base64, decrypting with the same key and IV, and reading
        /// the plaintext back as text.
        /// </summary>
        private static string Decrypt(string cipherText)
        {
            using Aes aes = Aes.Create();
            aes.Key = Encoding.UTF8.GetBytes(EncryptionKey.PadRight(16, '0'));
            aes.IV = new byte[16];
            ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

            using MemoryStream ms = new MemoryStream(Convert.FromBase64String(cipherText));
            using CryptoStream cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read);
            using StreamReader reader = new StreamReader(cs);
            return reader.ReadToEnd();
        }
    }
}
