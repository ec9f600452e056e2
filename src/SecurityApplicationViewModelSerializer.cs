/*
 * Converts SecurityApplication objects to and from view-model JSON through the
 * IJsonViewModelTypeFormatter contract. Serialize writes the application's name and secret, then
 * the shared key and audit properties, each only when the context's ShouldSerialize allows its
 * name and the value is present. No object start or end tokens are written, so the properties land
 * in whatever object the writer has open. Deserialize reads property tokens until the closing
 * brace of the current object, passing each value to the JsonContext's ReadElementUtil with a
 * child context naming the property and the instance being filled. A "$type" property can hand the
 * remaining input to the formatter of another type.
 */
using Newtonsoft.Json;
using ObveLor.Core.Applets.ViewModel.Json;
using ObveLor.Core.Diagnostics;
using ObveLor.Core.Model;
using ObveLor.Core.Model.Security;
using ObveLor.Core.Model.Serialization;
using ObveLor.Core.Services;
using System;

namespace ObveLor.Core.Model.Json.Formatter
{

    /// <summary>
    /// View model serializer for security applications
    /// </summary>
    public class SecurityApplicationViewModelSerializer : IJsonViewModelTypeFormatter
    {

        /// <summary>
        /// Model serialization binder
        /// </summary>
        private ModelSerializationBinder m_binder = new ModelSerializationBinder();

        /// <summary>
        /// Trace source
        /// </summary>
        private Tracer m_tracer = Tracer.GetTracer(typeof(SecurityApplicationViewModelSerializer));

        /// <summary>
        /// Gets the type that this handles
        /// </summary>
        public Type HandlesType { get { return typeof(Security.SecurityApplication); } }
        /// <summary>
        /// Serialize the specified entity
        /// </summary>
        public void Serialize(JsonWriter w, IdentifiedData o, JsonSerializationContext context)
        {
            // Rejecting null first lets the catch block safely call o.GetType() for its message.
            if (o == null)
                throw new ArgumentNullException(nameof(o));

            Security.SecurityApplication data = null;
            try
            {
                // The explicit cast throws InvalidCastException for anything other than a
                // SecurityApplication or subclass. The failure is traced and surfaced as an
                // ArgumentException listing the actual and expected types.
                data = (Security.SecurityApplication)o;
            }
            catch (Exception e)
            {
                this.m_tracer.TraceError($"Casting Error: {e}");
                throw new ArgumentException($"Invalid type {o.GetType()} provided, expected {typeof(Security.SecurityApplication)}");
            }


            // applicationSecret is written whenever the context permits that name and the value is
            // non-null; ShouldSerialize is the only filter applied to it here. The same two-part
            // test guards every property below.
            if (context.ShouldSerialize("applicationSecret") && data.ApplicationSecret != null)
            {
                context.JsonContext.WritePropertyUtil(w, "applicationSecret", data.ApplicationSecret, context, false);
            }
            // The output order is fixed: name and secret come first, then the audit fields, and
            // the identifier comes last. For example, an application with only Name and Key set
            // yields "name" then "id".
            if (context.ShouldSerialize("name") && data.Name != null)
            {
                context.JsonContext.WritePropertyUtil(w, "name", data.Name, context, false);
            }
            if (context.ShouldSerialize("updatedTime") && data.UpdatedTimeXml != null)
            {
                context.JsonContext.WritePropertyUtil(w, "updatedTime", data.UpdatedTimeXml, context, false);
            }
            if (context.ShouldSerialize("updatedBy") && data.UpdatedByKey.HasValue)
            {
                context.JsonContext.WritePropertyUtil(w, "updatedBy", data.UpdatedByKey, context, false);
            }
            // creationTimeModel holds CreationTime itself and creationTime holds the string-typed
            // CreationTimeXml, so both can be written for one object. The obsoletion pair repeats
            // this split.
            if (context.ShouldSerialize("creationTimeModel") && data.CreationTime != null)
            {
                context.JsonContext.WritePropertyUtil(w, "creationTimeModel", data.CreationTime, context, false);
            }
            if (context.ShouldSerialize("creationTime") && data.CreationTimeXml != null)
            {
                context.JsonContext.WritePropertyUtil(w, "creationTime", data.CreationTimeXml, context, false);
            }
            if (context.ShouldSerialize("obsoletionTimeModel") && data.ObsoletionTime.HasValue)
            {
                context.JsonContext.WritePropertyUtil(w, "obsoletionTimeModel", data.ObsoletionTime, context, false);
            }
            if (context.ShouldSerialize("obsoletionTime") && data.ObsoletionTimeXml != null)
            {
                context.JsonContext.WritePropertyUtil(w, "obsoletionTime", data.ObsoletionTimeXml, context, false);
            }
            if (context.ShouldSerialize("createdBy") && data.CreatedByKey.HasValue)
            {
                context.JsonContext.WritePropertyUtil(w, "createdBy", data.CreatedByKey, context, false);
            }
            if (context.ShouldSerialize("obsoletedBy") && data.ObsoletedByKey.HasValue)
            {
                context.JsonContext.WritePropertyUtil(w, "obsoletedBy", data.ObsoletedByKey, context, false);
            }
            if (context.ShouldSerialize("id") && data.Key.HasValue)
            {
                context.JsonContext.WritePropertyUtil(w, "id", data.Key, context, false);
            }

        }

        /// <summary>
        /// Deserialize the specified reader
        /// </summary>
        public Object Deserialize(JsonReader r, Type asType, JsonSerializationContext context)
        {
            // This new instance receives every value read. It is what the method returns unless
            // "$type" names a different type.
            Security.SecurityApplication data = new Security.SecurityApplication();
            // start records the depth of this object's eventual EndObject token. In Json.NET an
            // object's braces share one depth and its properties sit one level deeper. So if the
            // reader is already on a property at depth 1 rather than the StartObject, start
            // becomes 0 to match the closing brace.
            int start = r.Depth;
            if (r.TokenType != JsonToken.StartObject)
                start--;

            // The loop accepts only property names and the matching closing brace. Any other
            // token, such as an unconsumed value or a closing brace at another depth, throws
            // JsonSerializationException.
            while (r.Read())
            {
                // Property names are compared case-sensitively. Names not listed here fall to
                // r.Skip, which discards the value together with any nested content.
                if (r.TokenType == JsonToken.PropertyName)
                {
                    if ("id".Equals(r.Value))
                    {
                        // Moves from the name token to the value token, which ReadElementUtil then
                        // reads as the requested type under a child context named after the
                        // property.
                        r.Read();
                        var propValue = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("id", context.JsonContext, data, context));
                        // Null results are ignored, so both an explicit null and a missing key
                        // leave the property at its default.
                        if (propValue != null)
                            data.Key = (Guid?)propValue;
                    }
                    else if ("obsoletedBy".Equals(r.Value))
                    {
                        r.Read();
                        var propValue = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("obsoletedBy", context.JsonContext, data, context));
                        if (propValue != null)
                            data.ObsoletedByKey = (Guid?)propValue;
                    }
                    else if ("createdBy".Equals(r.Value))
                    {
                        r.Read();
                        var propValue = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("createdBy", context.JsonContext, data, context));
                        if (propValue != null)
                            data.CreatedByKey = (Guid?)propValue;
                    }
                    else if ("obsoletedByModel".Equals(r.Value))
                    {
                        // Serialize does not emit obsoletedByModel or createdByModel. These nested
                        // SecurityUser objects are read only when the incoming JSON contains them.
                        r.Read();
                        var propValue = context.JsonContext.ReadElementUtil(r, typeof(SecurityUser), new JsonSerializationContext("obsoletedByModel", context.JsonContext, data, context));
                        if (propValue != null)
                            data.ObsoletedBy = (SecurityUser)propValue;
                    }
                    else if ("createdByModel".Equals(r.Value))
                    {
                        r.Read();
                        var propValue = context.JsonContext.ReadElementUtil(r, typeof(SecurityUser), new JsonSerializationContext("createdByModel", context.JsonContext, data, context));
                        if (propValue != null)
                            data.CreatedBy = (SecurityUser)propValue;
                    }
                    else if ("obsoletionTime".Equals(r.Value))
                    {
                        r.Read();
                        var propValue = context.JsonContext.ReadElementUtil(r, typeof(String), new JsonSerializationContext("obsoletionTime", context.JsonContext, data, context));
                        if (propValue != null)
                            data.ObsoletionTimeXml = (String)propValue;
                    }
                    else if ("obsoletionTimeModel".Equals(r.Value))
                    {
                        r.Read();
                        var propValue = context.JsonContext.ReadElementUtil(r, typeof(DateTimeOffset?), new JsonSerializationContext("obsoletionTimeModel", context.JsonContext, data, context));
                        if (propValue != null)
                            data.ObsoletionTime = (DateTimeOffset?)propValue;
                    }
                    else if ("creationTime".Equals(r.Value))
                    {
                        r.Read();
                        var propValue = context.JsonContext.ReadElementUtil(r, typeof(String), new JsonSerializationContext("creationTime", context.JsonContext, data, context));
                        if (propValue != null)
                            data.CreationTimeXml = (String)propValue;
                    }
                    else if ("creationTimeModel".Equals(r.Value))
                    {
                        r.Read();
                        var propValue = context.JsonContext.ReadElementUtil(r, typeof(DateTimeOffset), new JsonSerializationContext("creationTimeModel", context.JsonContext, data, context));
                        if (propValue != null)
                            data.CreationTime = (DateTimeOffset)propValue;
                    }
                    else if ("updatedBy".Equals(r.Value))
                    {
                        r.Read();
                        var propValue = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("updatedBy", context.JsonContext, data, context));
                        if (propValue != null)
                            data.UpdatedByKey = (Guid?)propValue;
                    }
                    else if ("updatedTime".Equals(r.Value))
                    {
                        r.Read();
                        var propValue = context.JsonContext.ReadElementUtil(r, typeof(String), new JsonSerializationContext("updatedTime", context.JsonContext, data, context));
                        if (propValue != null)
                            data.UpdatedTimeXml = (String)propValue;
                    }
                    else if ("name".Equals(r.Value))
                    {
                        // name and applicationSecret are the two keys this type adds to the shared
                        // set. They follow the same rule: read as strings and assigned only when
                        // non-null.
                        r.Read();
                        var propValue = context.JsonContext.ReadElementUtil(r, typeof(String), new JsonSerializationContext("name", context.JsonContext, data, context));
                        if (propValue != null)
                            data.Name = (String)propValue;
                    }
                    else if ("applicationSecret".Equals(r.Value))
                    {
                        // Any non-null string under applicationSecret is copied into
                        // ApplicationSecret as read, with no further checks in this method.
                        r.Read();
                        var propValue = context.JsonContext.ReadElementUtil(r, typeof(String), new JsonSerializationContext("applicationSecret", context.JsonContext, data, context));
                        if (propValue != null)
                            data.ApplicationSecret = (String)propValue;
                    }
                    else if ("$type".Equals(r.Value))
                    {
                        // ReadAsString consumes the "$type" value as a string. The binder then
                        // resolves it to a Type using the fixed assembly name passed here.
                        Type instanceType = this.m_binder.BindToType("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString());
                        // A "$type" naming SecurityApplication itself changes nothing, and reading
                        // continues into data.
                        if (instanceType != typeof(Security.SecurityApplication))
                        {
                            // A different type is decoded by the formatter registered for it,
                            // continuing from the current reader position. Properties after
                            // "$type" are therefore never seen by this loop.
                            Security.SecurityApplication retVal = (Security.SecurityApplication)context.JsonContext.GetFormatter(instanceType).Deserialize(r, instanceType, context);
                            // Values read before "$type" live only on data, so data is passed to
                            // CopyObjectData on the new instance before that instance is returned
                            // in its place.
                            retVal.CopyObjectData(data, true);
                            return retVal;
                        }
                    }
                    else
                        r.Skip();

                }
                else if (r.TokenType == JsonToken.EndObject && r.Depth == start)
                    return data;
                else
                    throw new JsonSerializationException("JSON in invalid state");
            }

            // Reached only when the input ends before this object's closing brace is seen at depth
            // start. The partly filled instance is returned rather than an error being raised.
            return data;
        }
        
        /// <summary>
        /// Always returns null, regardless of input.
        /// </summary>
        public object FromSimpleValue(object o)
        {
            return null;
        }

        /// <summary>
        /// Always returns null, so no simple-value form exists for SecurityApplication.
        /// </summary>
        public object GetSimpleValue(object o)
        {
            return null;
        }
    }
}
