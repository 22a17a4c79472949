// Stand-in for the Config.Net package, which NuGet does not serve here.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Config.Net
{
    public class ConfigurationBuilder<T> where T : class
    {
        private readonly List<IConfigStore> stores = new List<IConfigStore>();

        public ConfigurationBuilder<T> UseCommandLineArgs()
        {
            return UseConfigStore(new CommandLineConfigStore(Environment.GetCommandLineArgs().Skip(1)));
        }

        public ConfigurationBuilder<T> UseConfigStore(IConfigStore store)
        {
            stores.Add(store);
            return this;
        }

        public T Build()
        {
            return (T)SectionInterceptor.Create(typeof(T), null, stores);
        }
    }
}
