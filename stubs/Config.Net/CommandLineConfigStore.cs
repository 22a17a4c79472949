// Stand-in for the Config.Net package, which NuGet does not serve here.
using System;
using System.Collections.Generic;

namespace Config.Net
{
    /// <summary>
    /// Read-only store over Name=value arguments; a leading -, -- or / is dropped.
    /// </summary>
    internal class CommandLineConfigStore : IConfigStore
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public CommandLineConfigStore(IEnumerable<string> args)
        {
            foreach (var arg in args)
            {
                var separator = arg.IndexOf('=');
                if (separator > 0)
                {
                    values[arg.Substring(0, separator).TrimStart('-', '/')] = arg.Substring(separator + 1);
                }
            }
        }

        public bool CanRead => true;

        public bool CanWrite => false;

        public string Read(string key)
        {
            return key != null && values.TryGetValue(key, out var value) ? value : null;
        }

        public void Write(string key, string value)
        {
        }

        public void Dispose()
        {
        }
    }
}
