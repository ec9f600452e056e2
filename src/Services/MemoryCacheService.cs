using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using ObveLor.Core.Model;
using ObveLor.Core.Model.Interfaces;

namespace ObveLor.Core.Services
{
    /// <summary>
    /// The in-memory data caching service
    /// </summary>
    public class MemoryCacheService : IDataCachingService
    {
        // Cached objects by key
        private readonly ConcurrentDictionary<Guid, IdentifiedData> m_cache = new ConcurrentDictionary<Guid, IdentifiedData>();

        /// <summary>
        /// Adds <paramref name="data"/>; an object with no key is not kept
        /// </summary>
        public void Add(IdentifiedData data)
        {
            if (data.Key.HasValue)
                this.m_cache[data.Key.Value] = data;
        }

        /// <summary>
        /// Gets the cached object of <paramref name="key"/>, or null
        /// </summary>
        public IdentifiedData GetCacheItem(Guid key)
        {
            IdentifiedData retVal;
            return this.m_cache.TryGetValue(key, out retVal) ? retVal : null;
        }

        /// <summary>
        /// Gets the cached <typeparamref name="TData"/> whose source is <paramref name="sourceKey"/>
        /// </summary>
        public IEnumerable<TData> GetRelations<TData>(Guid sourceKey) where TData : IdentifiedData, ISimpleAssociation
        {
            return this.m_cache.Values.OfType<TData>().Where(o => o.SourceEntityKey == sourceKey).ToList();
        }
    }
}
