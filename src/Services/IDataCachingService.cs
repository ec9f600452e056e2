using System;
using System.Collections.Generic;
using ObveLor.Core.Model;
using ObveLor.Core.Model.Interfaces;

namespace ObveLor.Core.Services
{
    /// <summary>
    /// Keeps model objects that were loaded, by key
    /// </summary>
    public interface IDataCachingService
    {
        /// <summary>
        /// Adds <paramref name="data"/>, in place of a cached object with the same key
        /// </summary>
        void Add(IdentifiedData data);

        /// <summary>
        /// Gets the cached object of <paramref name="key"/>, or null
        /// </summary>
        IdentifiedData GetCacheItem(Guid key);

        /// <summary>
        /// Gets the cached <typeparamref name="TData"/> whose source is <paramref name="sourceKey"/>
        /// </summary>
        IEnumerable<TData> GetRelations<TData>(Guid sourceKey) where TData : IdentifiedData, ISimpleAssociation;
    }
}
