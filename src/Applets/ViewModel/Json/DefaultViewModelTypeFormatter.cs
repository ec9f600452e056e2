using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using ObveLor.Core.Model;
using ObveLor.Core.Model.Serialization;

namespace ObveLor.Core.Applets.ViewModel.Json
{
    /// <summary>
    /// Formatter for the types that have none of their own: the JSON serializer writes and reads them,
    /// and an object whose $type names a type with a formatter goes to that formatter
    /// </summary>
    internal class DefaultViewModelTypeFormatter : IJsonViewModelTypeFormatter
    {
        /// <summary>
        /// The serializer for values that have no formatter
        /// </summary>
        internal static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            Converters = { new StringEnumConverter() }
        });

        // Binds $type names to model types
        private readonly ModelSerializationBinder m_binder = new ModelSerializationBinder();

        /// <summary>
        /// Gets the type this handles
        /// </summary>
        public Type HandlesType { get { return typeof(IdentifiedData); } }

        /// <summary>
        /// Writes the properties of <paramref name="o"/> as the JSON serializer does
        /// </summary>
        public void Serialize(JsonWriter w, IdentifiedData o, JsonSerializationContext context)
        {
            foreach (var prop in JObject.FromObject(o, Serializer).Properties())
                prop.WriteTo(w);
        }

        /// <summary>
        /// Reads the object from <paramref name="r"/>, handing it to the formatter that its $type names
        /// </summary>
        public object Deserialize(JsonReader r, Type asType, JsonSerializationContext context)
        {
            var jo = JObject.Load(r);
            var typeName = jo.Value<string>("$type");
            var type = typeName == null ? asType : this.m_binder.BindToType(typeof(IdentifiedData).Assembly.FullName, typeName);
            var formatter = context.JsonContext.GetFormatter(type);
            if (formatter == this)
                return jo.ToObject(type, Serializer);
            var sub = jo.CreateReader();
            sub.Read();
            return formatter.Deserialize(sub, type, context);
        }

        /// <summary>
        /// These types have no simple value
        /// </summary>
        public object GetSimpleValue(object o)
        {
            return null;
        }

        /// <summary>
        /// These types have no simple value
        /// </summary>
        public object FromSimpleValue(object o)
        {
            return null;
        }
    }
}
