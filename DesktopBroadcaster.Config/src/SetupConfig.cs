/*
 * Wraps an encrypted file store for the setup file. It exposes the file's flattened values and
 * content hash to Configuration and adds writes that track changes.
 */
using System;
using System.Collections.Generic;
using DesktopBroadcaster.Config.Stores;

namespace DesktopBroadcaster.Config
{
    public class SetupConfig
    {
        private const string LastModifiedKey = "_LAST_MODIFIED";
        private readonly EncryptedFileConfigStore encryptedStore;

        public Dictionary<string, string> Dictionary => encryptedStore.Dictionary;
        public int Hash => encryptedStore.Hash;

        internal SetupConfig(string filename, string key)
        {
            encryptedStore = new EncryptedFileConfigStore(filename, key);
        }

        public void Clear()
        {
            encryptedStore.Clear();
        }

        public string Read(string key)
        {
            return encryptedStore.Read(key);
        }

        /// <summary>
        /// Returns false without touching the file for blank values or values equal to the stored
        /// text. A real change writes the value and then a UTC timestamp under _LAST_MODIFIED,
        /// rewriting the file twice, so Hash changes on every successful Write.
        /// </summary>
        public bool Write(string key, string value)
        {
            if (String.IsNullOrWhiteSpace(value)) return false;
            var currentValue = this.Read(key);
            if (value.Equals(currentValue)) return false;
            encryptedStore.Write(key, value);
            encryptedStore.Write(LastModifiedKey, DateTime.UtcNow.ToString());
            return true;
        }

    }
}
