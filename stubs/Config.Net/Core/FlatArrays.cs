// Stand-in for the Config.Net package, which NuGet does not serve here.
using System;

namespace Config.Net.Core
{
    /// <summary>
    /// No setting here is a collection, so no key names a collection's length or element.
    /// </summary>
    public static class FlatArrays
    {
        public static bool IsArrayLength(string key, Func<string, string> getValue, out int length)
        {
            length = 0;
            return false;
        }

        public static bool IsArrayElement(string key, Func<string, string> getValue, out string value)
        {
            value = null;
            return false;
        }
    }
}
