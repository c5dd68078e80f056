/*
 * Holds a value built by a caller-supplied factory and rebuilds it lazily whenever
 * Template.GlobalCacheVersion has moved past the version it was built at.
 */
using System;
using System.Collections.Generic;
using Seltalia.Client;

namespace Seltalia.Client
{
    public class TemplateCache<T>
    {
        [NonSerialized]
        private int cacheVersion = -1;
        private T cache;
        private Func<T> createCache;
        private Func<SortedList<string, string>> func;

        public TemplateCache(Func<T> createCache)
        {
            this.createCache = createCache;
        }

        public void InvalidateOnlyThis()
        {
            cacheVersion = -1;
        }

        public T Cache
        {
            get
            {
                // Example: with a global version of 3 and a cached version of -1, the factory runs
                // and 3 is stored. Later reads at version 3 return the stored value until the
                // global version rises.
                if (Template.GlobalCacheVersion > cacheVersion)
                {
                    cacheVersion = Template.GlobalCacheVersion;
                    cache = createCache();
                }
                return cache;
            }
        }
    }
}
