/*
 * Config.Net store over a caller-owned dictionary, so stores sharing it see each other's changes.
 * Configuration pairs a read-only and a writable instance on one dictionary.
 */
using System.Collections.Generic;
using Config.Net;
using Config.Net.Core;

namespace DesktopBroadcaster.Config.Stores
{
    internal class MemoryConfigStore : IConfigStore
    {
        private readonly IDictionary<string, string> container;

        public MemoryConfigStore(ref IDictionary<string, string> container, bool canWrite = false)
        {
            this.CanWrite = canWrite;
            this.container = container;
        }

        public bool CanRead => true;

        public bool CanWrite { get; }

        public void Dispose()
        {
        }

        public string Read(string key)
        {
            if (key == null)
            {
                return null;
            }

            // Flat-array length and element requests go through Config.Net's FlatArrays helpers
            // before a plain lookup.
            if (FlatArrays.IsArrayLength(key, k => container.GetValueOrDefault(k), out int length))
            {
                return length.ToString();
            }
            else if (FlatArrays.IsArrayElement(key, k => container.GetValueOrDefault(k), out string value))
            {
                return value;
            }

            return container.GetValueOrDefault(key);
        }

        public void Write(string key, string value)
        {
            if (key == null)
            {
                return;
            }

            // A null value removes the key, so reads then fall through to later stores in the
            // chain.
            if (value == null)
            {
                _ = container.Remove(key);
                return;
            }

            container[key] = value;
        }
    }
}
