/*
 * Converts NonVersionedEntityData to and from its view-model JSON form through the
 * IJsonViewModelTypeFormatter contract. Serialize writes a fixed list of key and audit properties,
 * each only when the context's ShouldSerialize allows its name and the value is set. It writes no
 * object start or end tokens, so the properties land in whatever object the writer currently has
 * open. Deserialize walks the property tokens until this object's closing brace and hands each
 * value to the shared JsonContext's ReadElementUtil, using a child context that names the property
 * and the object being filled. A "$type" property can switch decoding mid-stream to the formatter
 * of a more specific type.
 */
using Newtonsoft.Json;
using ObveLor.Core.Applets.ViewModel.Json;
using ObveLor.Core.Diagnostics;
using ObveLor.Core.Model;
using ObveLor.Core.Model.Attributes;
using ObveLor.Core.Model.Security;
using ObveLor.Core.Model.Serialization;
using ObveLor.Core.Services;
using System;
using System.Diagnostics;
using System.Linq;

namespace ObveLor.Core.Model.Json.Formatter
{
    /// <summary>
    /// View model serializer for non-versioned entity data
    /// </summary>
    public class NonVersionedEntityDataViewModelSerializer : IJsonViewModelTypeFormatter
    {

        /// <summary>
        /// Model serialization binder
        /// </summary>
        private ModelSerializationBinder m_binder = new ModelSerializationBinder();

        /// <summary>
        /// Trace source
        /// </summary>
        private Tracer m_tracer = Tracer.GetTracer(typeof(NonVersionedEntityDataViewModelSerializer));

        /// <summary>
        /// Gets the type that this handles
        /// </summary>
        public Type HandlesType { get { return typeof(NonVersionedEntityData); } }
        /// <summary>
        /// Serialize the specified entity
        /// </summary>
        public void Serialize(JsonWriter w, IdentifiedData o, JsonSerializationContext context)
        {
            // The null check comes first so the catch block below can call o.GetType() when it
            // reports the wrong type.
            if (o == null)
                throw new ArgumentNullException(nameof(o));

            NonVersionedEntityData data = null;
            try
            {
                // An explicit cast throws InvalidCastException when o is neither a
                // NonVersionedEntityData nor a subclass of it. That exception is traced and
                // replaced by an ArgumentException naming both the actual and the expected type.
                data = (NonVersionedEntityData)o;
            }
            catch (Exception e)
            {
                this.m_tracer.TraceError($"Casting Error: {e}");
                throw new ArgumentException($"Invalid type {o.GetType()} provided, expected {typeof(NonVersionedEntityData)}");
            }


            // Every property is written under the same two conditions: the context must allow its
            // JSON name and the value must be present. A filtered or missing value therefore
            // produces no key at all rather than a null. The writes happen in this fixed order, so
            // an object holding only a Key and a CreatedByKey gives "createdBy" followed by "id".
            if (context.ShouldSerialize("updatedTime") && data.UpdatedTimeXml != null)
            {
                context.JsonContext.WritePropertyUtil(w, "updatedTime", data.UpdatedTimeXml, context, false);
            }
            if (context.ShouldSerialize("updatedBy") && data.UpdatedByKey.HasValue)
            {
                context.JsonContext.WritePropertyUtil(w, "updatedBy", data.UpdatedByKey, context, false);
            }
            // creationTimeModel carries the CreationTime value and creationTime carries its
            // string-typed CreationTimeXml counterpart. Both can appear in the same output, and
            // the obsoletion pair below follows the same pattern.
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
            // A fresh instance collects the values read. It is the result unless a "$type"
            // property redirects decoding to another formatter.
            NonVersionedEntityData data = new NonVersionedEntityData();
            // start is the depth at which this object's closing EndObject will appear. In Json.NET
            // a StartObject and its EndObject share one depth, and the tokens inside sit one level
            // deeper. When the reader is already past the StartObject, for example on a first
            // property at depth 3, one is subtracted to give 2.
            int start = r.Depth;
            if (r.TokenType != JsonToken.StartObject)
                start--;

            // Each pass expects either a property name of this object or its closing brace at
            // depth start; any other token raises JsonSerializationException. For that reason
            // every branch must fully consume its value.
            while (r.Read())
            {
                // Known names are matched case-sensitively against r.Value. Any other property has
                // its whole value skipped by r.Skip, including nested objects or arrays.
                if (r.TokenType == JsonToken.PropertyName)
                {
                    if ("id".Equals(r.Value))
                    {
                        // This steps from the property name onto its value before handing the
                        // reader to ReadElementUtil, which reads the value as the requested type.
                        r.Read();
                        var propValue = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("id", context.JsonContext, data, context));
                        // A null result leaves the property at its default, so an explicit JSON
                        // null and an absent key end the same way.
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
                        // Serialize never writes obsoletedByModel or createdByModel. These full
                        // SecurityUser objects are read only when the input carries them.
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
                    else if ("$type".Equals(r.Value))
                    {
                        // ReadAsString advances onto the "$type" value and returns it as the type
                        // name. The binder then resolves that name against the given assembly
                        // name.
                        Type instanceType = this.m_binder.BindToType("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString());
                        // When the named type is NonVersionedEntityData itself, the property is
                        // simply consumed and this loop keeps filling data.
                        if (instanceType != typeof(NonVersionedEntityData))
                        {
                            // For any other type, that type's formatter reads the rest of the same
                            // object from the current reader position. Properties that follow
                            // "$type" therefore go straight into the new instance.
                            NonVersionedEntityData retVal = (NonVersionedEntityData)context.JsonContext.GetFormatter(instanceType).Deserialize(r, instanceType, context);
                            // Properties read before "$type" were set only on data, so data is
                            // passed to CopyObjectData on the returned instance before it becomes
                            // the result.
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

            // This line is reached only if the reader runs out of tokens before the closing brace
            // at depth start. In that case the partly filled instance is returned without error.
            return data;
        }
        
        /// <summary>
        /// Returns null for every input, so this formatter offers no simple-value conversion.
        /// </summary>
        public object FromSimpleValue(object o)
        {
            return null;
        }

        /// <summary>
        /// Also returns null whatever o is.
        /// </summary>
        public object GetSimpleValue(object o)
        {
            return null;
        }
    }
}
