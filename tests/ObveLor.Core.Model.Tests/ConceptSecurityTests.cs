/*
 * Builds concept, vocabulary and security model objects with their members filled, then checks
 * that each one survives a trip through the view model serializer with its own type and the same
 * values. Objects creates the fixtures in dependency order: an object whose key another object
 * refers to is created, and its key stamped, before the object that refers to it. Several fixtures
 * are shared, so the same instance appears nested inside the concept and again as a case of its
 * own. The single fact checks that an id written ahead of the $type member is still applied.
 */
using System;
using System.Collections.Generic;
using ObveLor.Core.Applets.ViewModel.Json;
using ObveLor.Core.Model.DataTypes;
using ObveLor.Core.Model.Security;
using Xunit;

namespace ObveLor.Core.Model.Tests
{
    /// <summary>
    /// The concept, vocabulary and security formatters
    /// </summary>
    public class ConceptSecurityTests
    {
        /// <summary>
        /// Shared instant with a -05:00 offset, so a round trip also has to carry a non-UTC offset.
        /// </summary>
        private static readonly DateTimeOffset s_time = new DateTimeOffset(2021, 3, 4, 5, 6, 7, TimeSpan.FromHours(-5));

        // Fills the members every non-versioned object has
        private static T Stamp<T>(T data) where T : NonVersionedEntityData
        {
            // Every call draws new keys, so no two stamped objects share a Key, CreatedByKey or
            // UpdatedByKey.
            data.Key = Guid.NewGuid();
            data.CreatedByKey = Guid.NewGuid();
            // CreationTime and CreationTimeXml hold the same instant, -05:00 included, so the two
            // members agree with each other.
            data.CreationTime = s_time;
            data.CreationTimeXml = "2021-03-04T05:06:07-05:00";
            data.UpdatedByKey = Guid.NewGuid();
            data.UpdatedTimeXml = "2021-03-05T00:00:00Z";
            return data;
        }

        /// <summary>
        /// Each yielded one-element array becomes one case of RoundTrips; the objects are built
        /// again every time the sequence is enumerated.
        /// </summary>
        public static IEnumerable<object[]> Objects()
        {
            var phonetic = Stamp(new PhoneticAlgorithm { Name = "Soundex", Handler = "Handlers.Soundex" });
            var relationshipType = Stamp(new ConceptRelationshipType { Mnemonic = "SameAs", Name = "Same as" });
            var codeSystem = Stamp(new CodeSystem { Authority = "LOINC", Description = "Lab codes", Name = "LOINC", ObsoletionReason = "none", Oid = "2.16.840.1.113883.6.1", Url = "http://loinc.org", VersionText = "2.7" });
            // Built without Stamp, so only the members set here are filled; its ObsoletionTime is
            // one day after its CreationTime.
            var termName = new ReferenceTermName { Key = Guid.NewGuid(), Language = "en", Name = "Glucose", PhoneticAlgorithmKey = phonetic.Key, PhoneticCode = "G425", SourceEntityKey = Guid.NewGuid(), CreationTime = s_time, ObsoletionTime = s_time.AddDays(1) };
            // The code system is set both as an object and as a key, so the nested object and the
            // key are both written and compared.
            var term = Stamp(new ReferenceTerm { CodeSystem = codeSystem, CodeSystemKey = codeSystem.Key, Mnemonic = "2345-7", DisplayNames = new List<ReferenceTermName> { termName } });
            var conceptClass = Stamp(new ConceptClass { Mnemonic = "Other", Name = "Other class" });
            // The name holds the phonetic algorithm as an object and as a key, with effective
            // sequence 1 and obsolete sequence 3.
            var name = new ConceptName { Key = Guid.NewGuid(), Language = "en", Name = "Female", PhoneticAlgorithm = phonetic, PhoneticAlgorithmKey = phonetic.Key, PhoneticCode = "F540", SourceEntityKey = Guid.NewGuid(), EffectiveVersionSequenceId = 1, ObsoleteVersionSequenceId = 3 };
            var referenceTerm = new ConceptReferenceTerm { Key = Guid.NewGuid(), ReferenceTerm = term, ReferenceTermKey = term.Key, RelationshipType = relationshipType, RelationshipTypeKey = relationshipType.Key, SourceEntityKey = Guid.NewGuid(), EffectiveVersionSequenceId = 2 };
            var relationship = new ConceptRelationship { Key = Guid.NewGuid(), RelationshipTypeKey = relationshipType.Key, TargetConceptKey = Guid.NewGuid(), SourceEntityKey = Guid.NewGuid(), EffectiveVersionSequenceId = 4 };
            // The concept has both versioned and non-versioned members set and holds every nested
            // collection with one item, plus two set keys, so this single case runs the nested
            // formatters inside it.
            var concept = new Concept
            {
                Key = Guid.NewGuid(), VersionKey = Guid.NewGuid(), PreviousVersionKey = Guid.NewGuid(), VersionSequence = 12,
                CreatedByKey = Guid.NewGuid(), CreationTime = s_time, CreationTimeXml = "2021-03-04T05:06:07-05:00", ObsoletedByKey = Guid.NewGuid(), ObsoletionTime = s_time.AddYears(1), ObsoletionTimeXml = "2022-03-04T05:06:07-05:00",
                Mnemonic = "Female", IsSystemConcept = true, Class = conceptClass, ClassKey = conceptClass.Key, StatusConceptKey = Guid.NewGuid(),
                ConceptNames = new List<ConceptName> { name }, ConceptSetsXml = new List<Guid> { Guid.NewGuid(), Guid.NewGuid() },
                ReferenceTerms = new List<ConceptReferenceTerm> { referenceTerm }, Relationship = new List<ConceptRelationship> { relationship }
            };
            // Created up front because the policy instance yielded last refers to it by object and
            // by key.
            var policy = new SecurityPolicy { Key = Guid.NewGuid(), CanOverride = true, Handler = "Handlers.Policy", IsPublic = true, Name = "Read clinical data", Oid = "1.3.6.1.4.1.33349.3.1.5.9.2.1", CreatedByKey = Guid.NewGuid(), CreationTime = s_time };
            var authority = new AssigningAuthority { Key = Guid.NewGuid(), AssigningDeviceKey = Guid.NewGuid(), AuthorityScopeXml = new List<Guid> { Guid.NewGuid() }, Description = "Health card", DomainName = "OHIPCARD", IsUnique = true, Name = "Ontario health card", Oid = "2.16.840.1.113883.4.59", Url = "http://ohip", ValidationRegex = "^\\d{10}$", CreationTime = s_time };

            yield return new object[] { concept };
            // The concept's own parts are yielded again here, so each formatter is also checked on
            // its own and not only when nested.
            yield return new object[] { name };
            yield return new object[] { conceptClass };
            yield return new object[] { Stamp(new ConceptSet { ConceptsXml = new List<Guid> { Guid.NewGuid() }, Mnemonic = "Gender", Name = "Genders", ObsoletionReason = "replaced", Oid = "1.2.3", Url = "http://sets/gender" }) };
            yield return new object[] { relationship };
            yield return new object[] { relationshipType };
            yield return new object[] { referenceTerm };
            yield return new object[] { term };
            yield return new object[] { termName };
            yield return new object[] { codeSystem };
            yield return new object[] { phonetic };
            yield return new object[] { Stamp(new ExtensionType { ExtensionHandlerXml = "Handlers.Decimal", Name = "Weight" }) };
            yield return new object[] { new IdentifierType { Key = Guid.NewGuid(), ScopeConceptKey = Guid.NewGuid(), TypeConceptKey = Guid.NewGuid(), CreationTime = s_time } };
            yield return new object[] { authority };
            yield return new object[] { Stamp(new TemplateDefinition { Description = "Vital signs", Mnemonic = "vitals", Name = "Vitals", Oid = "1.2.3.4" }) };
            // The photo bytes include 0 and 255, the two ends of the byte range.
            yield return new object[] { Stamp(new SecurityUser { Email = "a@b.c", EmailConfirmed = true, InvalidLoginAttempts = 2, LastLoginTimeXml = "2021-01-01T00:00:00Z", LockoutXml = "2021-02-01T00:00:00Z", PasswordHash = "hash", PhoneNumber = "555-1234", PhoneNumberConfirmed = true, SecurityHash = "stamp", TwoFactorEnabled = true, UserClass = Guid.NewGuid(), UserName = "bob", UserPhoto = new byte[] { 0, 1, 2, 254, 255 } }) };
            yield return new object[] { Stamp(new SecurityRole { Description = "Clinicians", Name = "CLINICAL_STAFF" }) };
            yield return new object[] { Stamp(new SecurityApplication { ApplicationSecret = "secret", Name = "app" }) };
            yield return new object[] { Stamp(new SecurityDevice { DeviceSecret = "secret", Name = "device" }) };
            // Only the members filled by Stamp are set.
            yield return new object[] { Stamp(new SecurityEntity()) };
            yield return new object[] { policy };
            yield return new object[] { new SecurityPolicyInstance { Key = Guid.NewGuid(), GrantType = PolicyGrantType.Elevate, Policy = policy, PolicyKey = policy.Key, SourceEntityKey = Guid.NewGuid() } };
        }

        /// <summary>
        /// The parameter is typed as IdentifiedData, so the serializer has to pick the concrete
        /// type from $type when reading.
        /// </summary>
        [Theory]
        [MemberData(nameof(Objects))]
        public void RoundTrips(IdentifiedData data)
        {
            RoundTrip.AssertSame<IdentifiedData>(data);
        }

        [Fact]
        public void IdBeforeTypeIsKept()
        {
            var key = Guid.NewGuid();
            // The id appears before $type, so the reader meets the key before it knows which type
            // to build. It must hold that key and place it on the Concept it then creates.
            var concept = new JsonViewModelSerializer().DeSerialize<IdentifiedData>("{\"id\":\"" + key + "\",\"$type\":\"Concept\",\"mnemonic\":\"Male\"}");
            Assert.Equal(key, Assert.IsType<Concept>(concept).Key);
            Assert.Equal("Male", ((Concept)concept).Mnemonic);
        }
    }
}
