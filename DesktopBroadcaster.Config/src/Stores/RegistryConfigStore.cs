/*
 * Config.Net store keeping each key as a named value under one subkey of HKEY_CURRENT_USER.
 */
using Config.Net;
using Microsoft.Win32;

namespace DesktopBroadcaster.Config.Stores
{
    internal class RegistryConfigStore : IConfigStore
    {
        private readonly string path;

        public bool CanRead => true;

        public bool CanWrite => true;

        public RegistryConfigStore(string path)
        {
            this.path = path;
        }

        public string Read(string key)
        {
            if (key == null)
            {
                return null;
            }

            using (RegistryKey reg = Registry.CurrentUser.OpenSubKey(this.path))
            {
                if (reg != null)
                {
                    // A missing subkey or value gives null, and a stored value of a non-string
                    // type fails this cast.
                    return (string)reg.GetValue(key);
                }
            }

            return null;
        }

        public void Write(string key, string value)
        {
            // Null values are ignored, so Write cannot delete a value; the subkey is created on
            // the first write.
            if (key == null || value == null)
            {
                return;
            }

            using (RegistryKey reg = Registry.CurrentUser.CreateSubKey(this.path, RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                if (reg != null)
                {
                    reg.SetValue(key, value);
                }
            }
        }

        public void Dispose()
        {
        }
    }
}
