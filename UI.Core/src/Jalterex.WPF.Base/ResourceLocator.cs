using System;
using System.Collections.Concurrent;

namespace Jalterex.WPF.Base
{
    public static class ResourceLocator
    {
        private static readonly ConcurrentDictionary<string, object> Resources = new ConcurrentDictionary<string, object>();

        public static void Add(string key, object resource) => Resources[key] = resource;

        public static T Find<T>(string key, bool throwIfMissing)
        {
            if (Resources.TryGetValue(key, out var resource) && resource is T found)
                return found;

            if (throwIfMissing)
                throw new InvalidOperationException($"Resource '{key}' of type {typeof(T).Name} not found");

            return default(T);
        }
    }
}
