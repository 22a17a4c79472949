/*
 * Config.Net store that keeps all values in one in-memory JSON object loaded once from an
 * AES-encrypted file. Reads resolve dotted keys as JSON paths. Every Write or Clear edits the
 * object and rewrites the whole file encrypted. A file that isn't encrypted still loads as plain
 * JSON. Dictionary and Hash give the setup-file logic a flattened copy and a content hash.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Config.Net;
using Config.Net.Core;
using Newtonsoft.Json.Linq;

namespace DesktopBroadcaster.Config.Stores
{
    internal class EncryptedFileConfigStore : IConfigStore
    {
        private readonly string path;
        private readonly string key;
        private readonly JObject jObject;

        public bool CanRead => true;
        public bool CanWrite => true;
        /// <summary>
        /// Leaf tokens keyed by their JSON path: {"INSTALL":{"URL":"x"}} yields INSTALL.URL = "x",
        /// and array items get paths like A[0]. Empty objects and arrays also count as leaves, with
        /// values "{}" and "[]".
        /// </summary>
        internal Dictionary<string, string> Dictionary => jObject.SelectTokens("$..*").Where(t => !t.HasValues)
            .ToDictionary(t => t.Path, t => t.ToString());
        /// <summary>
        /// Deep hash of the current in-memory content, including Writes made since loading; equal
        /// JSON gives an equal value.
        /// </summary>
        internal int Hash => new JTokenEqualityComparer().GetHashCode(jObject);

        public EncryptedFileConfigStore(string name, string key)
        {
            this.path = Path.GetFullPath(name ?? throw new ArgumentNullException(nameof(name)));
            this.key = key;
            this.jObject = ReadJsonFile(path);
        }

        public string Read(string key)
        {
            if (key == null || jObject == null)
            {
                return null;
            }

            // For a length request, the stripped key is resolved and the array's count returned,
            // or "0" for any non-array token.
            bool countOnly = OptionPath.TryStripLength(key, out string strippedKey);

            string jsonPath = "$." + strippedKey;
            JToken token = jObject.SelectToken(jsonPath);

            if (token == null)
            {
                return null;
            }

            if (countOnly)
            {
                if (token is JArray jarray)
                {
                    return jarray.Count.ToString();
                }

                return "0";
            }

            // String values come back unquoted; objects and arrays come back as JSON text.
            return token.ToString();
        }

        public void Write(string key, string value)
        {
            if (key == null || jObject == null || !CanWrite)
            {
                return;
            }

            // Walks the dotted key and creates empty objects for missing levels, so writing
            // Install.Hash = "7" into {} gives {"Install":{"Hash":"7"}}. Values are stored as JSON
            // strings.
            var parts = key.Split(new[] { '.' });

            JToken current = jObject;

            for (int i = 0; i < parts.Length - 1; i++)
            {
                string part = parts[i];

                JToken next = current[part];

                if (next == null)
                {
                    next = JObject.Parse("{}");
                    current[part] = next;
                }

                current = next;
            }

            var lastPart = parts[parts.Length - 1];

            if (value == null)
            {
                JToken valueToRemove = current[lastPart];

                // For a plain value the parent property is removed, so the key vanishes instead of
                // holding null.
                if (valueToRemove is JValue)
                {
                    valueToRemove.Parent.Remove();
                }
                else
                {
                    valueToRemove?.Remove();
                }
            }
            else
            {
                current[lastPart] = value;
            }

            WriteJsonFile(path);
        }

        internal void Clear()
        {
            jObject.RemoveAll();
            WriteJsonFile(path);
        }

        private JObject ReadJsonFile(string fileName)
        {
            if (File.Exists(fileName))
            {
                try
                {
                    // Any failure to decrypt or parse falls back to plain JSON; if that also
                    // fails, the exception leaves the constructor. A missing file gives an empty
                    // object, and the encrypted file is first created on the next write.
                    return JObject.Parse(this.Decrypt(key, File.ReadAllBytes(fileName)));
                }
                catch (Exception)
                {
                }
                return JObject.Parse(File.ReadAllText(fileName));
            }

            return new JObject();
        }

        private void WriteJsonFile(string fileName)
        {
            if (jObject == null)
            {
                return;
            }

            var fi = new FileInfo(fileName);

            if (!fi.Directory.Exists) fi.Directory.Create();

            var json = jObject.ToString();
            File.WriteAllBytes(fileName, this.Encrypt(key, json));
        }

        private byte[] Encrypt(string key, string plainText)
        {
            byte[] iv = new byte[16];

            using (Aes aes = Aes.Create())
            {
                // The key bytes are the UTF-8 encoding, so the string must encode to 16, 24 or 32
                // bytes or Aes throws; Encrypt and Decrypt must derive key and IV identically.
                aes.Key = Encoding.UTF8.GetBytes(key);
                aes.IV = iv;

                ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                    {
                        // The writer is disposed before ToArray so the CryptoStream flushes its
                        // final padded block; reading the buffer earlier would truncate the
                        // output.
                        using (StreamWriter streamWriter = new StreamWriter(cryptoStream))
                        {
                            streamWriter.Write(plainText);
                        }

                        return memoryStream.ToArray();
                    }
                }
            }
        }
        private string Decrypt(string key, byte[] data)
        {
            byte[] iv = new byte[16];

            using (Aes aes = Aes.Create())
            {
                aes.Key = Encoding.UTF8.GetBytes(key);
                aes.IV = iv;

                ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                using (MemoryStream memoryStream = new MemoryStream(data))
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader streamReader = new StreamReader(cryptoStream))
                        {
                            return streamReader.ReadToEnd();
                        }
                    }
                }
            }
        }

        public void Dispose()
        {
        }
    }
}
