/*
 * Checks bundles and patches: a bundle holding a concept, a security user and a patient goes
 * through RoundTrip.AssertSame, an empty bundle's JSON must have no "item" property, and a patch
 * with a target and two operations passes AssertSame with its target and operation count intact.
 */
using System;
using System.Collections.Generic;
using ObveLor.Core.Applets.ViewModel.Json;
using ObveLor.Core.Model.Collection;
using ObveLor.Core.Model.DataTypes;
using ObveLor.Core.Model.Patch;
using ObveLor.Core.Model.Security;
using Xunit;

namespace ObveLor.Core.Model.Tests
{
    /// <summary>
    /// The bundle and patch formatters
    /// </summary>
    public class BundlePatchTests
    {
        [Fact]
        public void BundleItemsComeBackAsTheirOwnTypes()
        {
            // The three items are of different model types in one IdentifiedData list, and Offset,
            // Count and TotalResults are distinct numbers.
            var bundle = new Bundle
            {
                Key = Guid.NewGuid(), Offset = 10, Count = 3, TotalResults = 42, EntryKey = Guid.NewGuid(),
                ExpansionKeys = new List<Guid> { Guid.NewGuid(), Guid.NewGuid() },
                Item = new List<IdentifiedData>
                {
                    new Concept { Key = Guid.NewGuid(), VersionKey = Guid.NewGuid(), Mnemonic = "Female", ConceptSetsXml = new List<Guid> { Guid.NewGuid() } },
                    new SecurityUser { Key = Guid.NewGuid(), UserName = "bob", UserClass = Guid.NewGuid(), UserPhoto = new byte[] { 1, 2 } },
                    EntityTests.Patient()
                }
            };
            RoundTrip.AssertSame<Bundle>(bundle);
        }

        [Fact]
        public void EmptyBundleWritesNoItem()
        {
            // An empty Item list, not a null one, is serialized; the check looks for the quoted
            // property name in the text.
            var json = new JsonViewModelSerializer().Serialize(new Bundle { Key = Guid.NewGuid(), Item = new List<IdentifiedData>() });
            Assert.DoesNotContain("\"item\"", json);
        }

        [Fact]
        public void PatchRoundTrips()
        {
            // Each time is set twice, as a DateTimeOffset and as matching text at UTC.
            var patch = new Patch.Patch
            {
                Key = Guid.NewGuid(), Version = "1.0", AppliesTo = new PatchTarget(),
                Operation = new List<PatchOperation> { new PatchOperation(), new PatchOperation() },
                CreatedByKey = Guid.NewGuid(), CreationTime = new DateTimeOffset(2022, 1, 1, 0, 0, 0, TimeSpan.Zero), CreationTimeXml = "2022-01-01T00:00:00Z",
                ObsoletedByKey = Guid.NewGuid(), ObsoletionTime = new DateTimeOffset(2022, 2, 1, 0, 0, 0, TimeSpan.Zero), ObsoletionTimeXml = "2022-02-01T00:00:00Z"
            };
            var back = RoundTrip.AssertSame<Patch.Patch>(patch);
            Assert.NotNull(back.AppliesTo);
            // PatchOperation has no members, so only the count of 2 shows both list entries came
            // back.
            Assert.Equal(2, back.Operation.Count);
        }
    }
}
