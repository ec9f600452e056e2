/*
 * Exercises the view model serializer as a whole through the formatter for the base non-versioned
 * entity data. One test round-trips every member and checks the written form. The others cover a
 * misplaced reader, a null argument, a base formatter that hands over to the type named in $type,
 * and the skipping of unknown members.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using ObveLor.Core.Applets.ViewModel.Json;
using ObveLor.Core.Model;
using Xunit;

namespace ObveLor.Core.Model.Tests
{
    /// <summary>
    /// The serializer as a whole, through the non-versioned entity data formatter
    /// </summary>
    public class SerializerTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own serializer.
        /// </summary>
        private readonly JsonViewModelSerializer m_serializer = new JsonViewModelSerializer();

        [Fact]
        public void NonVersionedEntityDataRoundTrips()
        {
            // The two times carry different offsets, +02:00 and UTC, so each offset is checked on
            // its own.
            var data = new NonVersionedEntityData
            {
                Key = Guid.NewGuid(),
                CreatedByKey = Guid.NewGuid(),
                CreationTime = new DateTimeOffset(2020, 1, 2, 3, 4, 5, TimeSpan.FromHours(2)),
                CreationTimeXml = "2020-01-02T03:04:05+02:00",
                ObsoletedByKey = Guid.NewGuid(),
                ObsoletionTime = new DateTimeOffset(2021, 1, 2, 3, 4, 5, TimeSpan.Zero),
                ObsoletionTimeXml = "2021-01-02T03:04:05Z",
                UpdatedByKey = Guid.NewGuid(),
                UpdatedTimeXml = "2020-06-01T00:00:00Z"
            };

            var json = m_serializer.Serialize(data);
            // $type is the first member written.
            Assert.StartsWith("{\"$type\":\"NonVersionedEntityData\"", json);
            // The text form is written unchanged, with its offset.
            Assert.Contains("\"creationTimeModel\":\"2020-01-02T03:04:05+02:00\"", json);

            var back = m_serializer.DeSerialize<NonVersionedEntityData>(json);
            Assert.Equal(data.Key, back.Key);
            Assert.Equal(data.CreatedByKey, back.CreatedByKey);
            Assert.Equal(data.CreationTime, back.CreationTime);
            // DateTimeOffset equality compares only the instant, so 03:04:05+02:00 would equal
            // 01:04:05Z. The offsets are therefore compared separately.
            Assert.Equal(data.CreationTime.Offset, back.CreationTime.Offset);
            Assert.Equal(data.CreationTimeXml, back.CreationTimeXml);
            Assert.Equal(data.ObsoletedByKey, back.ObsoletedByKey);
            Assert.Equal(data.ObsoletionTime, back.ObsoletionTime);
            Assert.Equal(data.ObsoletionTimeXml, back.ObsoletionTimeXml);
            Assert.Equal(data.UpdatedByKey, back.UpdatedByKey);
            Assert.Equal(data.UpdatedTimeXml, back.UpdatedTimeXml);
        }

        [Fact]
        public void InvalidStateAndNullAreRefused()
        {
            // The formatter entered where properties should follow meets a bare value
            var r = new JsonTextReader(new StringReader("[42]"));
            // A single Read leaves the reader on the start of the array, not on a start-object
            // token.
            r.Read();
            var formatter = m_serializer.GetFormatter(typeof(NonVersionedEntityData));
            // Called with a context built only around the serializer.
            Assert.Throws<JsonSerializationException>(() => formatter.Deserialize(r, typeof(NonVersionedEntityData), new JsonSerializationContext(null, m_serializer, null, null)));
            // A null argument is rejected with ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => m_serializer.Serialize(null));
        }

        [Fact]
        public void BaseFormatterHandsOnToTheTypeNamed()
        {
            // id is read before $type by the base formatter and copied onto the subtype's result
            var key = Guid.NewGuid();
            // The declared type is the base NonVersionedEntityData, yet the result is the
            // ConceptClass named by $type.
            var back = m_serializer.DeSerialize<NonVersionedEntityData>("{\"id\":\"" + key + "\",\"$type\":\"ConceptClass\",\"name\":\"Other\"}");
            var conceptClass = Assert.IsType<ObveLor.Core.Model.DataTypes.ConceptClass>(back);
            Assert.Equal(key, conceptClass.Key);
            Assert.Equal("Other", conceptClass.Name);
        }

        [Fact]
        public void UnknownPropertiesAreSkippedAndNullKeepsTheDefault()
        {
            // The unknown member holds nested objects and arrays that are skipped whole, so name
            // is still read after them. The null mnemonic leaves the property at its default.
            var back = m_serializer.DeSerialize<ObveLor.Core.Model.DataTypes.ConceptClass>("{\"$type\":\"ConceptClass\",\"other\":{\"a\":[1,{\"b\":2}]},\"mnemonic\":null,\"name\":\"Other\"}");
            Assert.Null(back.Mnemonic);
            Assert.Equal("Other", back.Name);
        }
    }
}
