/*
 * Tests how the view model serializer narrows output to the selected properties, fills a missing
 * selected object or collection from the registered IDataCachingService, and turns bare JSON
 * values into model objects. Each test registers its own counting cache as the current caching
 * service, and the serializer field carries a view model that lists the selected properties for
 * Concept, Bundle and Patient. The cache counts GetCacheItem calls, so a test can tell how many
 * times a key was looked up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using ObveLor.Core.Applets.ViewModel.Description;
using ObveLor.Core.Applets.ViewModel.Json;
using ObveLor.Core.Model.Acts;
using ObveLor.Core.Model.Collection;
using ObveLor.Core.Model.DataTypes;
using ObveLor.Core.Model.Entities;
using ObveLor.Core.Model.Interfaces;
using ObveLor.Core.Model.Roles;
using ObveLor.Core.Services;
using Xunit;

namespace ObveLor.Core.Model.Tests
{
    /// <summary>
    /// Property selection, force-loading through the caching service, and simple values
    /// </summary>
    public class LoadingTests
    {
        /// <summary>
        /// The in-memory cache, counting the look-ups by key
        /// </summary>
        private class CountingCache : IDataCachingService
        {
            /// <summary>
            /// The counter is raised on every GetCacheItem call, including calls a test makes
            /// itself.
            /// </summary>
            private readonly MemoryCacheService m_cache = new MemoryCacheService();
            public int Lookups;
            public void Add(IdentifiedData data) { m_cache.Add(data); }
            public IdentifiedData GetCacheItem(Guid key) { Lookups++; return m_cache.GetCacheItem(key); }
            public IEnumerable<TData> GetRelations<TData>(Guid sourceKey) where TData : IdentifiedData, ISimpleAssociation { return m_cache.GetRelations<TData>(sourceKey); }
        }

        private readonly CountingCache m_cache = new CountingCache();

        /// <summary>
        /// Concept writes only id, mnemonic and its class object, Bundle writes only item, and
        /// Patient writes only id and name.
        /// </summary>
        private readonly JsonViewModelSerializer m_serializer = new JsonViewModelSerializer
        {
            ViewModel = new ViewModelDescription().Add("Concept", "id", "mnemonic", "conceptClassModel").Add("Bundle", "item").Add("Patient", "id", "name")
        };

        public LoadingTests()
        {
            // xUnit builds a new instance for every test, so each test registers its own cache
            // with a zero counter.
            ApplicationServiceContext.Current.AddService(typeof(IDataCachingService), m_cache);
        }

        private static Concept Concept()
        {
            return new Concept { Key = Guid.NewGuid(), VersionKey = Guid.NewGuid(), Mnemonic = "Female", IsSystemConcept = true, ClassKey = Guid.NewGuid(), StatusConceptKey = Guid.NewGuid() };
        }

        [Fact]
        public void SelectedRelatedObjectIsLoadedFromTheCache()
        {
            var concept = Concept();
            // The concept holds only ClassKey and no Class object, so conceptClassModel can only
            // come from this cached entry.
            m_cache.Add(new ConceptClass { Key = concept.ClassKey, Mnemonic = "Other", Name = "Other" });

            var json = JObject.Parse(m_serializer.Serialize(concept));
            // Only the selected properties and $type are written, compared here as a sorted set
            // with ordinal ordering.
            Assert.Equal(new[] { "$type", "conceptClassModel", "id", "mnemonic" }, json.Properties().Select(p => p.Name).OrderBy(n => n, StringComparer.Ordinal));
            Assert.Equal("Other", (string)json["conceptClassModel"]["mnemonic"]);
            // Serializing also leaves the concept itself in the cache, as this same instance.
            Assert.Same(concept, m_cache.GetCacheItem(concept.Key.Value));
        }

        [Fact]
        public void MissIsTriedOncePerSerialization()
        {
            var concept = Concept();
            // The same concept appears twice and its class is not cached, so both items miss the
            // cache.
            var json = JObject.Parse(m_serializer.Serialize(new Bundle { Item = new List<IdentifiedData> { concept, concept } }));
            Assert.All(json["item"], item => Assert.Null(item["conceptClassModel"]));
            // The two misses count as one look-up. This is checked before the next line, whose own
            // call would raise the counter.
            Assert.Equal(1, m_cache.Lookups);
            // Unlike the hit case, the concept is not in the cache afterwards.
            Assert.Null(m_cache.GetCacheItem(concept.Key.Value));
        }

        [Fact]
        public void SelectedCollectionIsLoadedByTheOwnersKey()
        {
            var patient = new Patient { Key = Guid.NewGuid(), VersionKey = Guid.NewGuid() };
            var name = new EntityName { Key = Guid.NewGuid(), SourceEntityKey = patient.Key };
            m_cache.Add(name);
            // A name with a different owner key, which must not be picked up.
            m_cache.Add(new EntityName { Key = Guid.NewGuid(), SourceEntityKey = Guid.NewGuid() });

            // The patient is written with no names, so the single name in the output comes from
            // the cache entry whose SourceEntityKey matches the patient's key.
            var back = new JsonViewModelSerializer().DeSerialize<Patient>(m_serializer.Serialize(patient));
            Assert.Equal(name.Key, Assert.Single(back.Names).Key);
        }

        [Fact]
        public void SimpleValuesBecomeTheirObjects()
        {
            // A tag given as a bare string becomes a tag object with that string as its Value.
            var act = m_serializer.DeSerialize<Act>("{\"$type\":\"Act\",\"tag\":[\"a\"]}");
            Assert.Equal("a", Assert.Single(act.Tags).Value);
            // The same holds for entities, including an address component given as a bare string
            // inside a nested address.
            var entity = m_serializer.DeSerialize<Entity>("{\"$type\":\"Entity\",\"tag\":[\"a\"],\"address\":[{\"$type\":\"EntityAddress\",\"component\":[\"Main St\"]}]}");
            Assert.Equal("a", Assert.Single(entity.Tags).Value);
            Assert.Equal("Main St", Assert.Single(Assert.Single(entity.Addresses).Component).Value);
        }
    }
}
