using Newtonsoft.Json;
using ObveLor.Core.Applets.ViewModel.Json;
using ObveLor.Core.Model;
using Xunit;

namespace ObveLor.Core.Model.Tests
{
    /// <summary>
    /// Writes a model object with the view model serializer, reads it back and compares every value
    /// </summary>
    internal static class RoundTrip
    {
        // Snapshots a whole object graph, every public property included
        private static readonly JsonSerializerSettings s_snapshot = new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore, DateParseHandling = DateParseHandling.None };

        /// <summary>
        /// Asserts that <paramref name="data"/> read back as <typeparamref name="T"/> has its own type and the same values
        /// </summary>
        public static T AssertSame<T>(IdentifiedData data) where T : IdentifiedData
        {
            var serializer = new JsonViewModelSerializer();
            var back = serializer.DeSerialize<T>(serializer.Serialize(data));
            Assert.IsType(data.GetType(), back);
            Assert.Equal(JsonConvert.SerializeObject(data, s_snapshot), JsonConvert.SerializeObject(back, s_snapshot));
            return back;
        }
    }
}
