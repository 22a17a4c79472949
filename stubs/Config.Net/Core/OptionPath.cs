// Stand-in for the Config.Net package, which NuGet does not serve here.
namespace Config.Net.Core
{
    /// <summary>
    /// No setting here is a collection, so no key asks for a collection's length.
    /// </summary>
    public static class OptionPath
    {
        public static bool TryStripLength(string key, out string noLengthKey)
        {
            noLengthKey = key;
            return false;
        }
    }
}
