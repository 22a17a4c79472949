// Stand-in for the Config.Net package, which NuGet does not serve here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Castle.DynamicProxy;

namespace Config.Net
{
    /// <summary>
    /// Implements a settings interface: a property's key is its path of property names joined by '.',
    /// and a property whose type is an interface is a nested section.
    /// </summary>
    internal class SectionInterceptor : IInterceptor
    {
        private static readonly ProxyGenerator Generator = new ProxyGenerator();

        private readonly string prefix;
        private readonly IList<IConfigStore> stores;
        private readonly Dictionary<string, object> sections = new Dictionary<string, object>();

        private SectionInterceptor(string prefix, IList<IConfigStore> stores)
        {
            this.prefix = prefix;
            this.stores = stores;
        }

        internal static object Create(Type type, string prefix, IList<IConfigStore> stores)
        {
            return Generator.CreateInterfaceProxyWithoutTarget(type, new SectionInterceptor(prefix, stores));
        }

        public void Intercept(IInvocation invocation)
        {
            var method = invocation.Method;
            var property = method.DeclaringType.GetProperty(method.Name.Substring(4));
            var key = prefix == null ? property.Name : prefix + "." + property.Name;
            var type = property.PropertyType;
            var isSetter = method.Name.StartsWith("set_", StringComparison.Ordinal);

            if (type.IsInterface)
            {
                if (!isSetter)
                {
                    if (!sections.TryGetValue(key, out var section))
                    {
                        sections[key] = section = Create(type, key, stores);
                    }
                    invocation.ReturnValue = section;
                }
                return;
            }

            if (isSetter)
            {
                var value = invocation.Arguments[0];
                var text = value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
                foreach (var store in stores.Where(store => store.CanWrite))
                {
                    store.Write(key, text);
                }
                return;
            }

            var stored = stores.Where(store => store.CanRead).Select(store => store.Read(key)).FirstOrDefault(text => text != null);
            if (stored != null)
            {
                // Convert.ChangeType only converts to IConvertible targets. A property of a type
                // such as TimeSpan or Uri therefore throws InvalidCastException in this stub,
                // unlike Config.Net, which parses those types.
                invocation.ReturnValue = type.IsEnum ? Enum.Parse(type, stored, true) : Convert.ChangeType(stored, type, CultureInfo.InvariantCulture);
                return;
            }

            var option = property.GetCustomAttribute<OptionAttribute>();
            invocation.ReturnValue = option?.DefaultValue ?? (type.IsValueType ? Activator.CreateInstance(type) : null);
        }
    }
}
