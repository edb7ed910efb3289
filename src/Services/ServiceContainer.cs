/*
 * Minimal static service locator: Register stores one factory per type, and the first Resolve for
 * that type runs it once and caches the instance for later calls.
 */
using System;
using System.Collections.Generic;

namespace RapidServiceRequest.Services
{
    public static class ServiceContainer
    {
        static readonly Dictionary<Type, Lazy<object>> services = new Dictionary<Type, Lazy<object>>();

        public static void Register<T>(Func<T> function)
        {
            // Registering the same type again replaces the earlier entry.
            services[typeof(T)] =
                new Lazy<object>(() => function());
        }

        public static T Resolve<T>()
        {
            return (T)Resolve(typeof(T));
        }

        public static object Resolve(Type type)
        {
            if (services.TryGetValue(type, out var lazyService))
            {
                return lazyService.Value;
            }
            throw new KeyNotFoundException($"Service not found for type '{type}'");
        }
    }
}
