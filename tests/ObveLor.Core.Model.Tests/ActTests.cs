/*
 * Builds acts, observations, an encounter, a procedure, a substance administration, a care plan
 * and the objects nested in an act, and passes each through RoundTrip.AssertSame as an
 * IdentifiedData. Stamp fills the members every act shares, so each case carries keys, concept
 * keys and both forms of the act time. Objects feeds the theory; it builds the sample act once and
 * later yields its protocol, participation, relationship, tag, identifier and extension, so these
 * are also checked alone. Two facts read a typed value back, one through AssertSame and one
 * through the JSON view model serializer.
 */
using System;
using System.Collections.Generic;
using ObveLor.Core.Applets.ViewModel.Json;
using ObveLor.Core.Model.Acts;
using ObveLor.Core.Model.DataTypes;
using ObveLor.Core.Model.Security;
using Xunit;

namespace ObveLor.Core.Model.Tests
{
    /// <summary>
    /// The act formatters
    /// </summary>
    public class ActTests
    {
        // Fills the members every act has
        private static T Stamp<T>(T act) where T : Act
        {
            // Every key is a fresh Guid, so no two cases share a key unless Objects reuses an
            // object on purpose.
            act.Key = Guid.NewGuid();
            act.VersionKey = Guid.NewGuid();
            act.PreviousVersionKey = Guid.NewGuid();
            // A non-zero sequence, so the value differs from a default decimal.
            act.VersionSequence = 7;
            act.MoodConceptKey = Guid.NewGuid();
            act.ClassConceptKey = Guid.NewGuid();
            act.StatusConceptKey = Guid.NewGuid();
            act.TypeConceptKey = Guid.NewGuid();
            act.ReasonConceptKey = Guid.NewGuid();
            // ActTimeXml and CreationTime name the same instant at the same +02:00 offset, so the
            // text and the DateTimeOffset agree.
            act.ActTimeXml = "2021-06-07T08:09:10+02:00";
            act.CreationTime = new DateTimeOffset(2021, 6, 7, 8, 9, 10, TimeSpan.FromHours(2));
            return act;
        }

        internal static Act Act()
        {
            // Built first so the ActProtocol below can hold both the object and a ProtocolKey
            // taken from its Key; Key is set here, so .Value does not throw.
            var protocol = new Protocol { Key = Guid.NewGuid(), HandlerClassName = "Handlers.Schedule", Name = "Immunization schedule", Oid = "1.2.3.9" };
            // The act puts one entry in each of its lists, so every nested collection holds data.
            return Stamp(new Act
            {
                StartTimeXml = "2021-06-07T08:00:00Z", StopTimeXml = "2021-06-07T09:00:00Z", IsNegated = true, TemplateKey = Guid.NewGuid(),
                Participations = new List<ActParticipation> { new ActParticipation { Key = Guid.NewGuid(), PlayerEntityKey = Guid.NewGuid(), ParticipationRoleKey = Guid.NewGuid(), Quantity = 2, ActKey = Guid.NewGuid() } },
                Relationships = new List<ActRelationship> { new ActRelationship { Key = Guid.NewGuid(), RelationshipTypeKey = Guid.NewGuid(), TargetActKey = Guid.NewGuid() } },
                Protocols = new List<ActProtocol> { new ActProtocol { Key = Guid.NewGuid(), Protocol = protocol, ProtocolKey = protocol.Key.Value, Sequence = 2, StateData = new byte[] { 9, 8, 7 } } },
                Identifiers = new List<ActIdentifier> { new ActIdentifier { Key = Guid.NewGuid(), Value = "A-1", AuthorityXml = new AssigningAuthority { Key = Guid.NewGuid(), DomainName = "ACTS", Name = "Acts" } } },
                Extensions = new List<ActExtension> { new ActExtension { Key = Guid.NewGuid(), ExtensionTypeKey = Guid.NewGuid(), ExtensionValueXml = new byte[] { 4, 5 }, ExtensionValueString = "BAU=" } },
                Notes = new List<ActNote> { new ActNote { Key = Guid.NewGuid(), AuthorKey = Guid.NewGuid(), Text = "Patient tolerated well" } },
                Tags = new List<ActTag> { new ActTag { Key = Guid.NewGuid(), TagKey = "source", Value = "import" } },
                Policies = new List<SecurityPolicyInstance> { new SecurityPolicyInstance { Key = Guid.NewGuid(), PolicyKey = Guid.NewGuid(), GrantType = PolicyGrantType.Grant } }
            });
        }

        private static QuantityObservation Quantity()
        {
            // The value 72.5 is what ActTypedAsQuantityObservationComesBackOne expects after
            // reading the object back.
            return Stamp(new QuantityObservation { Value = 72.5m, UnitOfMeasureKey = Guid.NewGuid(), InterpretationConceptKey = Guid.NewGuid(), ValueType = "PQ" });
        }

        public static IEnumerable<object[]> Objects()
        {
            var act = Act();
            // text and coded are yielded alone and again as TargetAct of the encounter's
            // relationships, so one instance appears both at top level and nested.
            var text = Stamp(new TextObservation { Value = "Slight fever", ValueType = "ST" });
            var coded = Stamp(new CodedObservation { ValueKey = Guid.NewGuid(), ValueType = "CD" });
            yield return new object[] { act };
            yield return new object[] { Stamp(new ControlAct()) };
            yield return new object[] { Stamp(new Observation { InterpretationConceptKey = Guid.NewGuid(), ValueType = "NA" }) };
            yield return new object[] { Quantity() };
            yield return new object[] { text };
            yield return new object[] { coded };
            yield return new object[] { Stamp(new PatientEncounter
            {
                DischargeDispositionKey = Guid.NewGuid(),
                Relationships = new List<ActRelationship>
                {
                    new ActRelationship { Key = Guid.NewGuid(), RelationshipTypeKey = Guid.NewGuid(), TargetAct = text },
                    new ActRelationship { Key = Guid.NewGuid(), RelationshipTypeKey = Guid.NewGuid(), TargetAct = coded }
                }
            }) };
            yield return new object[] { Stamp(new Procedure { ApproachSiteKey = Guid.NewGuid(), MethodKey = Guid.NewGuid(), TargetSiteKey = Guid.NewGuid() }) };
            yield return new object[] { Stamp(new SubstanceAdministration { DoseQuantity = 0.5m, DoseUnitKey = Guid.NewGuid(), RouteKey = Guid.NewGuid(), SiteKey = Guid.NewGuid(), SequenceId = 3 }) };
            // The care plan is not stamped: it holds only a key, the patient from EntityTests and
            // two actions built by Quantity and Stamp.
            yield return new object[] { new CarePlan { Key = Guid.NewGuid(), Target = EntityTests.Patient(), Action = new List<Act> { Quantity(), Stamp(new SubstanceAdministration { DoseQuantity = 1, SequenceId = 1 }) } } };
            // These cases reuse objects held inside act, so each nested type is checked on its own
            // as well as within the act.
            yield return new object[] { act.Protocols[0].Protocol };
            yield return new object[] { act.Protocols[0] };
            yield return new object[] { act.Participations[0] };
            yield return new object[] { act.Relationships[0] };
            yield return new object[] { act.Tags[0] };
            yield return new object[] { act.Identifiers[0] };
            yield return new object[] { act.Extensions[0] };
        }

        [Theory]
        [MemberData(nameof(Objects))]
        public void RoundTrips(IdentifiedData data)
        {
            RoundTrip.AssertSame<IdentifiedData>(data);
        }

        [Fact]
        public void TextObservationReadsDirectly()
        {
            var text = Stamp(new TextObservation { Value = "Slight fever" });
            // The generic argument makes AssertSame return a TextObservation, so its Value is read
            // with no cast.
            Assert.Equal("Slight fever", RoundTrip.AssertSame<TextObservation>(text).Value);
        }

        [Fact]
        public void ActTypedAsQuantityObservationComesBackOne()
        {
            var serializer = new JsonViewModelSerializer();
            // Reading as the base Act must still yield a QuantityObservation; IsType fails on any
            // other type, then the 72.5 set by Quantity is compared.
            var back = serializer.DeSerialize<Act>(serializer.Serialize(Quantity()));
            Assert.Equal(72.5m, Assert.IsType<QuantityObservation>(back).Value);
        }
    }
}
