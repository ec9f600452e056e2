/*
 * Builds entity and role model objects, along with the child objects a patient holds, and checks
 * that each one survives a write and read through the view model serializer unchanged. Stamp fills
 * the members every entity carries. Patient builds one fully populated patient. Objects yields
 * that patient, one object of each entity subtype, and then the patient's own children taken out
 * of it. A separate fact reads a serialized patient back through the base Entity type and checks
 * that it still comes back as a Patient.
 */
using System;
using System.Collections.Generic;
using ObveLor.Core.Applets.ViewModel.Json;
using ObveLor.Core.Model.DataTypes;
using ObveLor.Core.Model.Entities;
using ObveLor.Core.Model.Roles;
using Xunit;

namespace ObveLor.Core.Model.Tests
{
    /// <summary>
    /// The entity and role formatters
    /// </summary>
    public class EntityTests
    {
        // Fills the members every entity has
        private static T Stamp<T>(T entity) where T : Entity
        {
            // A new key is drawn before the name further down is built, so that name can point
            // back at this entity.
            entity.Key = Guid.NewGuid();
            entity.VersionKey = Guid.NewGuid();
            // Each stamped entity gets version sequence 3 and a creation time with a +03:00
            // offset, written both as a value and as matching text.
            entity.VersionSequence = 3;
            entity.ClassConceptKey = Guid.NewGuid();
            entity.DeterminerConceptKey = Guid.NewGuid();
            entity.StatusConceptKey = Guid.NewGuid();
            entity.TypeConceptKey = Guid.NewGuid();
            entity.TemplateKey = Guid.NewGuid();
            entity.CreationActKey = Guid.NewGuid();
            entity.CreationTime = new DateTimeOffset(2020, 5, 6, 7, 8, 9, TimeSpan.FromHours(3));
            entity.CreationTimeXml = "2020-05-06T07:08:09+03:00";
            // Stamp runs after the object initializer, so this line replaces any Names the caller
            // set. Each stamped entity ends up with exactly one name.
            entity.Names = new List<EntityName> { new EntityName { Key = Guid.NewGuid(), SourceEntityKey = entity.Key, EffectiveVersionSequenceId = 1 } };
            return entity;
        }

        /// <summary>
        /// Builds an address with two components, street and then city, each with its own component
        /// type key.
        /// </summary>
        private static EntityAddress Address(string street, string city)
        {
            return new EntityAddress
            {
                Key = Guid.NewGuid(), AddressUseKey = Guid.NewGuid(), EffectiveVersionSequenceId = 1,
                Component = new List<EntityAddressComponent>
                {
                    new EntityAddressComponent { Key = Guid.NewGuid(), ComponentTypeKey = Guid.NewGuid(), Value = street },
                    new EntityAddressComponent { Key = Guid.NewGuid(), ComponentTypeKey = Guid.NewGuid(), Value = city }
                }
            };
        }

        /// <summary>
        /// Builds a patient that holds at least one item in every collection. The patient has two
        /// addresses and two identifiers, and the two identifiers share one assigning authority.
        /// Its birth date uses Day precision and its deceased date uses Month precision.
        /// </summary>
        internal static Patient Patient()
        {
            // One authority object is referenced by both identifiers, so the same instance is
            // written twice in the graph.
            var authority = new AssigningAuthority { Key = Guid.NewGuid(), Name = "Health card", DomainName = "OHIPCARD", Oid = "2.16.840.1.113883.4.59", IsUnique = true };
            // Stamp runs last, so the patient's keys, creation time and single name come from
            // Stamp rather than from the initializer.
            var patient = Stamp(new Patient
            {
                GenderConceptKey = Guid.NewGuid(), DateOfBirthXml = "1980-02-03", DateOfBirthPrecision = DatePrecision.Day,
                DeceasedDateXml = "2020-01-01", DeceasedDatePrecision = DatePrecision.Month, MultipleBirthOrder = 2,
                Addresses = new List<EntityAddress> { Address("123 Main St", "Hamilton"), Address("1 King St", "Toronto") },
                Telecoms = new List<EntityTelecomAddress> { new EntityTelecomAddress { Key = Guid.NewGuid(), AddressUseKey = Guid.NewGuid(), Value = "tel:+1-905-555-1212" } },
                Identifiers = new List<EntityIdentifier>
                {
                    new EntityIdentifier { Key = Guid.NewGuid(), AuthorityXml = authority, Value = "1234567890" },
                    new EntityIdentifier { Key = Guid.NewGuid(), AuthorityXml = authority, Value = "0987654321" }
                },
                Tags = new List<EntityTag> { new EntityTag { Key = Guid.NewGuid(), TagKey = "dirty", Value = "true" } },
                Notes = new List<EntityNote> { new EntityNote { Key = Guid.NewGuid(), AuthorKey = Guid.NewGuid(), Text = "Allergic to penicillin" } },
                Extensions = new List<EntityExtension> { new EntityExtension { Key = Guid.NewGuid(), ExtensionTypeKey = Guid.NewGuid(), ExtensionValueXml = new byte[] { 1, 2, 3 }, ExtensionValueString = "AQID" } },
                Relationships = new List<EntityRelationship> { new EntityRelationship { Key = Guid.NewGuid(), RelationshipTypeKey = Guid.NewGuid(), TargetEntityKey = Guid.NewGuid(), HolderKey = Guid.NewGuid(), InversionIndicator = true, Quantity = 1 } },
                LanguageCommunication = new List<PersonLanguageCommunication> { new PersonLanguageCommunication { Key = Guid.NewGuid(), LanguageCode = "en", IsPreferred = true } }
            });
            return patient;
        }

        /// <summary>
        /// The patient is built once, so the child objects yielded further down are the very
        /// instances nested inside it.
        /// </summary>
        public static IEnumerable<object[]> Objects()
        {
            var patient = Patient();
            yield return new object[] { patient };
            yield return new object[] { Stamp(new Entity()) };
            // A year-only birth date with Year precision.
            yield return new object[] { Stamp(new Person { DateOfBirthXml = "1970", DateOfBirthPrecision = DatePrecision.Year }) };
            yield return new object[] { Stamp(new Provider { ProviderSpecialtyKey = Guid.NewGuid(), DateOfBirthXml = "1960-01-01" }) };
            yield return new object[] { Stamp(new UserEntity { SecurityUserKey = Guid.NewGuid(), DateOfBirthXml = "1975-04-05" }) };
            yield return new object[] { Stamp(new Organization { IndustryConceptKey = Guid.NewGuid() }) };
            // Place uses fractional coordinates, one with a negative sign, and a service with a
            // free-text schedule.
            yield return new object[] { Stamp(new Place { IsMobile = true, Lat = 43.25, Lng = -79.87, Services = new List<PlaceService> { new PlaceService { Key = Guid.NewGuid(), ServiceConceptKey = Guid.NewGuid(), ServiceSchedule = "Mon-Fri 9-5" } } }) };
            // The expiry date has DateTimeKind.Utc, and the quantity is a decimal with a
            // fractional part.
            yield return new object[] { Stamp(new Material { ExpiryDate = new DateTime(2030, 1, 2, 0, 0, 0, DateTimeKind.Utc), FormConceptKey = Guid.NewGuid(), IsAdministrative = true, Quantity = 2.5m, QuantityConceptKey = Guid.NewGuid() }) };
            yield return new object[] { Stamp(new ManufacturedMaterial { LotNumber = "LOT-1", Quantity = 10 }) };
            // Several decimal quantities have fractional digits, 0.25 and 2.75 among them, so
            // decimal precision is compared too.
            yield return new object[] { Stamp(new Container { LotNumber = "LOT-2", BarrierDeltaQuantity = 1.5m, BottomDeltaQuantity = 0.25m, CapacityQuantity = 10, DiameterQuantity = 2.75m, HeightQuantity = 7, CapTypeConceptKey = Guid.NewGuid(), SeparatorTypeConceptKey = Guid.NewGuid() }) };
            yield return new object[] { Stamp(new DeviceEntity { ManufacturerModelName = "X1", OperatingSystemName = "Linux", SecurityDeviceKey = Guid.NewGuid() }) };
            yield return new object[] { Stamp(new ApplicationEntity { SecurityApplicationKey = Guid.NewGuid(), SoftwareName = "Clinic", VendorName = "Vendor", VersionName = "1.0" }) };
            // From here on, the children of the patient are yielded on their own, each through its
            // own formatter.
            yield return new object[] { patient.Addresses[0] };
            yield return new object[] { patient.Addresses[0].Component[0] };
            yield return new object[] { patient.Telecoms[0] };
            yield return new object[] { patient.Relationships[0] };
            yield return new object[] { patient.LanguageCommunication[0] };
            yield return new object[] { patient.Tags[0] };
            yield return new object[] { patient.Notes[0] };
            // Not taken from the patient: this note is built on its own with a source entity key.
            yield return new object[] { new ActNote { Key = Guid.NewGuid(), AuthorKey = Guid.NewGuid(), Text = "Given at noon", SourceEntityKey = Guid.NewGuid() } };
            yield return new object[] { patient.Identifiers[0] };
            yield return new object[] { patient.Extensions[0] };
        }

        [Theory]
        [MemberData(nameof(Objects))]
        public void RoundTrips(IdentifiedData data)
        {
            // AssertSame fails unless the object read back has the same runtime type as the
            // original and all its public values match.
            RoundTrip.AssertSame<IdentifiedData>(data);
        }

        [Fact]
        public void EntityTypedAsPatientComesBackAPatient()
        {
            var patient = Patient();
            var serializer = new JsonViewModelSerializer();
            // The declared target type is Entity, so the concrete type has to come from the $type
            // member written into the JSON.
            var back = serializer.DeSerialize<Entity>(serializer.Serialize(patient));
            Assert.Equal(patient.GenderConceptKey, Assert.IsType<Patient>(back).GenderConceptKey);
            // Both addresses come back, and in this fixture they sit alongside two identifiers.
            Assert.Equal(2, back.Addresses.Count);
        }
    }
}
