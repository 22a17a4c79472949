// Stand-in for the Config.Net package, which NuGet does not serve here.
using System;

namespace Config.Net
{
    [AttributeUsage(AttributeTargets.Property)]
    public class OptionAttribute : Attribute
    {
        public object DefaultValue { get; set; }
    }
}
