// Stand-in for the Config.Net package, which NuGet does not serve here.
using System;

namespace Config.Net
{
    public interface IConfigStore : IDisposable
    {
        bool CanRead { get; }
        bool CanWrite { get; }
        string Read(string key);
        void Write(string key, string value);
    }
}
