/*
 * Wraps one process-wide Unity container in static methods, so any code can register and resolve
 * services without holding a container reference. Every registration and resolution goes to that
 * single static container, so a type must be registered before it is resolved. The Resolve
 * overloads differ only in how they pass constructor parameter overrides: one, an array, or
 * name/value tuples converted to ParameterOverride. Exit disposes the shared container, which is
 * readonly and never recreated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity;
using Unity.Resolution;

namespace DesktopBroadcaster.Common
{
    public static class DependencyInjector
    {
        private static readonly UnityContainer UnityContainer = new UnityContainer();

        public static void RegisterInstance<I>(I instance)
        {
            UnityContainer.RegisterInstance(instance);
        }

        public static void RegisterSingleton<I, T>() where T : I
        {
            UnityContainer.RegisterSingleton<I, T>();
        }

        public static void RegisterType<I, T>() where T : I
        {
            UnityContainer.RegisterType<I, T>();
        }

        public static T Resolve<T>()
        {
            return UnityContainer.Resolve<T>();
        }

        public static T Resolve<T>(Type type)
        {
            // Looks up a named registration whose name is the type's full name, not a registration
            // keyed by that type.
            return UnityContainer.Resolve<T>(type.FullName);
        }

        public static T Resolve<T>(ParameterOverride parameterOverride)
        {
            return UnityContainer.Resolve<T>(new ResolverOverride[] { parameterOverride });
        }

        public static T Resolve<T>(params ParameterOverride[] parameterOverrides)
        {
            return UnityContainer.Resolve<T>(parameterOverrides);
        }

        public static T Resolve<T>(params Tuple<string, object>[] parameters)
        {
            List<ParameterOverride> overrides = new List<ParameterOverride>();
            foreach (var param in parameters)
            {
                // Item1 is the constructor parameter name and Item2 the value given to it.
                overrides.Add(new ParameterOverride(param.Item1, param.Item2));
            }
            return UnityContainer.Resolve<T>(overrides.ToArray());
        }

        public static void Exit() 
        {
            UnityContainer.Dispose();
        }
    }
}
