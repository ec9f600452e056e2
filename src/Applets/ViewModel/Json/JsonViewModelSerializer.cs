using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using ObveLor.Core.Applets.ViewModel.Description;
using ObveLor.Core.Model;
using ObveLor.Core.Model.Interfaces;
using ObveLor.Core.Services;

namespace ObveLor.Core.Applets.ViewModel.Json
{
    /// <summary>
    /// Writes model objects as view model JSON and reads them back, through the formatter of each type
    /// </summary>
    public class JsonViewModelSerializer
    {
        // Formatters by the type they handle
        private readonly Dictionary<Type, IJsonViewModelTypeFormatter> m_formatters = new Dictionary<Type, IJsonViewModelTypeFormatter>();

        // Formatter for the types that have none of their own
        private readonly IJsonViewModelTypeFormatter m_defaultFormatter;

        /// <summary>
        /// Creates a serializer with every formatter of this library
        /// </summary>
        public JsonViewModelSerializer()
        {
            foreach (var t in typeof(JsonViewModelSerializer).Assembly.GetTypes().Where(t => typeof(IJsonViewModelTypeFormatter).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface))
            {
                var formatter = (IJsonViewModelTypeFormatter)Activator.CreateInstance(t);
                this.m_formatters[formatter.HandlesType] = formatter;
            }
            this.m_defaultFormatter = this.m_formatters[typeof(IdentifiedData)];
        }

        /// <summary>
        /// Gets or sets the description that selects the properties written and force-loaded; null writes every property
        /// </summary>
        public ViewModelDescription ViewModel { get; set; }

        /// <summary>
        /// Writes <paramref name="data"/> as view model JSON
        /// </summary>
        public string Serialize(IdentifiedData data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            using (var sw = new StringWriter(CultureInfo.InvariantCulture))
            {
                using (var w = new JsonTextWriter(sw))
                    this.WriteValue(w, null, data, null);
                return sw.ToString();
            }
        }

        /// <summary>
        /// Reads view model JSON as <typeparamref name="T"/>
        /// </summary>
        public T DeSerialize<T>(string json)
        {
            using (var r = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Decimal })
            {
                r.Read();
                return (T)this.ReadElementUtil(r, typeof(T), new JsonSerializationContext(null, this, null, null));
            }
        }

        /// <summary>
        /// Gets the formatter for <paramref name="t"/>, or the default formatter when it has none
        /// </summary>
        public IJsonViewModelTypeFormatter GetFormatter(Type t)
        {
            IJsonViewModelTypeFormatter retVal;
            return this.m_formatters.TryGetValue(t, out retVal) ? retVal : this.m_defaultFormatter;
        }

        /// <summary>
        /// Writes the property <paramref name="propertyName"/> with <paramref name="instance"/> as its value; a null value writes nothing
        /// </summary>
        /// <param name="lockGraph">Reserved; the graph is not locked</param>
        public void WritePropertyUtil(JsonWriter w, string propertyName, object instance, SerializationContext context, bool lockGraph = false)
        {
            if (instance == null)
                return;
            w.WritePropertyName(propertyName);
            this.WriteValue(w, propertyName, instance, context);
        }

        /// <summary>
        /// Writes a value: a model object with its $type first, a list as an array, an enum by name
        /// </summary>
        private void WriteValue(JsonWriter w, string propertyName, object value, SerializationContext context)
        {
            if (value is IdentifiedData data)
            {
                w.WriteStartObject();
                w.WritePropertyName("$type");
                w.WriteValue(data.GetType().Name);
                this.GetFormatter(data.GetType()).Serialize(w, data, new JsonSerializationContext(propertyName, this, data, context));
                w.WriteEndObject();
            }
            else if (value is IEnumerable list && !(value is string) && !(value is byte[]))
            {
                w.WriteStartArray();
                foreach (var itm in list)
                    if (itm == null)
                        w.WriteNull();
                    else
                        this.WriteValue(w, propertyName, itm, context);
                w.WriteEndArray();
            }
            else if (value is Enum)
                w.WriteValue(value.ToString());
            else if (Type.GetTypeCode(value.GetType()) != TypeCode.Object || value is Guid || value is DateTimeOffset || value is byte[])
                w.WriteValue(value);
            else
                DefaultViewModelTypeFormatter.Serializer.Serialize(w, value);
        }

        /// <summary>
        /// Reads the value the reader is on as <paramref name="t"/>, leaving the reader on the value's last token
        /// </summary>
        public object ReadElementUtil(JsonReader r, Type t, JsonSerializationContext context)
        {
            var valueType = Nullable.GetUnderlyingType(t) ?? t;
            switch (r.TokenType)
            {
                case JsonToken.Null:
                case JsonToken.Undefined:
                    return null;
                case JsonToken.StartArray:
                    var list = (IList)Activator.CreateInstance(t);
                    var elementType = t.IsGenericType ? t.GetGenericArguments()[0] : typeof(object);
                    while (r.Read() && r.TokenType != JsonToken.EndArray)
                        list.Add(this.ReadElementUtil(r, elementType, context));
                    return list;
                case JsonToken.StartObject:
                    return this.GetFormatter(t).Deserialize(r, t, context);
            }

            var value = r.Value;
            if (typeof(IdentifiedData).IsAssignableFrom(valueType))
                return this.GetFormatter(t).FromSimpleValue(value);
            else if (valueType == typeof(object) || valueType.IsInstanceOfType(value))
                return value;
            else if (valueType == typeof(string))
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            else if (valueType == typeof(Guid))
                return Guid.Parse(value.ToString());
            else if (valueType == typeof(DateTimeOffset))
                return DateTimeOffset.Parse(value.ToString(), CultureInfo.InvariantCulture);
            else if (valueType == typeof(DateTime))
                return DateTime.Parse(value.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            else if (valueType == typeof(byte[]))
                return Convert.FromBase64String(value.ToString());
            else if (valueType.IsEnum)
                return value is string s ? Enum.Parse(valueType, s, true) : Enum.ToObject(valueType, value);
            else
                return Convert.ChangeType(value, valueType, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gets the cached object of <paramref name="key"/>, or null for a null key or none found
        /// </summary>
        public T LoadRelated<T>(Guid? key) where T : IdentifiedData
        {
            return key.HasValue ? ApplicationServiceContext.Current.GetService<IDataCachingService>()?.GetCacheItem(key.Value) as T : null;
        }

        /// <summary>
        /// Gets the cached objects whose source is <paramref name="key"/>
        /// </summary>
        public IEnumerable<T> LoadCollection<T>(Guid key) where T : IdentifiedData, ISimpleAssociation
        {
            return ApplicationServiceContext.Current.GetService<IDataCachingService>()?.GetRelations<T>(key) ?? Enumerable.Empty<T>();
        }
    }
}
