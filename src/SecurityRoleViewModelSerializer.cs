/*
 * Converts SecurityRole objects to and from JSON for the view-model layer. Serialize writes only
 * property name/value pairs and opens or closes no object itself. Each property is written only
 * when the context's ShouldSerialize allows its name and the value is present. Deserialize fills a
 * new role from the reader until the object's matching EndObject. When a "$type" property names a
 * different type, it hands the rest of the object to that type's formatter.
 */
using System;
using ObveLor.Core.Applets.ViewModel;
using ObveLor.Core.Applets.ViewModel.Json;
using Newtonsoft.Json;
using ObveLor.Core.Services;
using ObveLor.Core.Diagnostics;
using ObveLor.Core.Model.Serialization;
using ObveLor.Core.Model.Collection;
using ObveLor.Core.Model.Query;
using ObveLor.Core;

namespace ObveLor.Core.Model.Json.Formatter
{
    /// <summary>
    /// Represents a JSON serializer for the <see cref="ObveLor.Core.Model.Security.SecurityRole" /> type.
    /// </summary>
    public class SecurityRoleViewModelSerializer : IJsonViewModelTypeFormatter
    {
        // The model binder
        private ModelSerializationBinder m_binder = new ModelSerializationBinder();

        // Tracer
        private Tracer m_tracer = Tracer.GetTracer(typeof(SecurityRoleViewModelSerializer));

        /// <summary>
        /// Gets the type that this view model serializer handles
        /// </summary>
        public Type HandlesType
        {
            get
            {
                // Serialize casts its input to this exact type, and Deserialize always creates an
                // instance of it.
                return typeof(ObveLor.Core.Model.Security.SecurityRole);
            }
        }

        /// <summary>
        /// Serializes the specified object
        /// </summary>
        public void Serialize(JsonWriter w, IdentifiedData o, JsonSerializationContext context)
        {
            // A null o would pass the cast below and then fail on the first property access, so it
            // is rejected here with a clearer exception.
            if (o == null)
                throw new ArgumentNullException(nameof(o));
            
            // Cast
            ObveLor.Core.Model.Security.SecurityRole instance = null;
            try {
                // Instances of SecurityRole subclasses pass this cast, while any other
                // IdentifiedData throws InvalidCastException.
                instance = (ObveLor.Core.Model.Security.SecurityRole)o;
            }
            catch (Exception e)  {
                // The original cast exception goes only to the trace log; the caller sees an
                // ArgumentException naming both the supplied and the expected type.
                this.m_tracer.TraceError("Casting Error: {0}", e);
                throw new ArgumentException(String.Format("Invalid type {0} provided, expected {1}", o.GetType(), typeof(ObveLor.Core.Model.Security.SecurityRole)));
            }

            // Write
            ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext ctx = null; 
            bool cacheAdd = false;
            
            #region Write Class Properties

            // Every block below has the same shape: check ShouldSerialize with the JSON property
            // name, then skip null or empty values. A skipped property and a null value therefore
            // both leave the property out of the output.
            if (((SerializationContext)context).ShouldSerialize("name"))
            {
                if (instance.Name == null) { }
                else {
	                context.JsonContext.WritePropertyUtil(w, "name", instance.Name, (SerializationContext)context);
                }
            }

            if (((SerializationContext)context).ShouldSerialize("description"))
            {
                if (instance.Description == null) { }
                else {
	                context.JsonContext.WritePropertyUtil(w, "description", instance.Description, (SerializationContext)context);
                }
            }

            // The update time is written only in its string form; unlike creation and obsoletion
            // time, it has no "Model" variant.
            if (((SerializationContext)context).ShouldSerialize("updatedTime"))
            {
                if (instance.UpdatedTimeXml == null) { }
                else {
	                context.JsonContext.WritePropertyUtil(w, "updatedTime", instance.UpdatedTimeXml, (SerializationContext)context);
                }
            }

            if (((SerializationContext)context).ShouldSerialize("updatedBy"))
            {
                // The key properties are Nullable<Guid>, so an unset key is tested with HasValue
                // rather than a null comparison.
                if (!instance.UpdatedByKey.HasValue) { }
                else {
	                context.JsonContext.WritePropertyUtil(w, "updatedBy", instance.UpdatedByKey, (SerializationContext)context);
                }
            }

            // Creation time can be written twice, once as the value under "creationTimeModel" and
            // once as its string form under "creationTime". Which ones appear depends only on what
            // ShouldSerialize allows.
            if (((SerializationContext)context).ShouldSerialize("creationTimeModel"))
            {
                if (instance.CreationTime == null) { }
                else {
	                context.JsonContext.WritePropertyUtil(w, "creationTimeModel", instance.CreationTime, (SerializationContext)context);
                }
            }

            if (((SerializationContext)context).ShouldSerialize("creationTime"))
            {
                if (instance.CreationTimeXml == null) { }
                else {
	                context.JsonContext.WritePropertyUtil(w, "creationTime", instance.CreationTimeXml, (SerializationContext)context);
                }
            }

            // Obsoletion time follows the same two-form pattern as creation time, with the value
            // and its string form under separate names.
            if (((SerializationContext)context).ShouldSerialize("obsoletionTimeModel"))
            {
                if (!instance.ObsoletionTime.HasValue) { }
                else {
	                context.JsonContext.WritePropertyUtil(w, "obsoletionTimeModel", instance.ObsoletionTime, (SerializationContext)context);
                }
            }

            if (((SerializationContext)context).ShouldSerialize("obsoletionTime"))
            {
                if (instance.ObsoletionTimeXml == null) { }
                else {
	                context.JsonContext.WritePropertyUtil(w, "obsoletionTime", instance.ObsoletionTimeXml, (SerializationContext)context);
                }
            }

            if (((SerializationContext)context).ShouldSerialize("createdBy"))
            {
                if (!instance.CreatedByKey.HasValue) { }
                else {
	                context.JsonContext.WritePropertyUtil(w, "createdBy", instance.CreatedByKey, (SerializationContext)context);
                }
            }

            if (((SerializationContext)context).ShouldSerialize("obsoletedBy"))
            {
                if (!instance.ObsoletedByKey.HasValue) { }
                else {
	                context.JsonContext.WritePropertyUtil(w, "obsoletedBy", instance.ObsoletedByKey, (SerializationContext)context);
                }
            }

            // The object's own key goes out last under "id"; Deserialize accepts the properties in
            // any order.
            if (((SerializationContext)context).ShouldSerialize("id"))
            {
                if (!instance.Key.HasValue) { }
                else {
	                context.JsonContext.WritePropertyUtil(w, "id", instance.Key, (SerializationContext)context);
                }
            }
            #endregion
            if(cacheAdd && instance.LoadState != Core.Model.LoadState.Shallow && instance.Key != null) 
                ((IDataCachingService)ApplicationServiceContext.Current.GetService(typeof(IDataCachingService)))?.Add(instance);
        }

        /// <summary>
        /// Deserialize the data
        /// </summary>
        public Object Deserialize(JsonReader r, Type asType, JsonSerializationContext context)
        {
            // The role starts with its constructor defaults, and each recognised property
            // overwrites one field as it arrives.
            ObveLor.Core.Model.Security.SecurityRole o = new ObveLor.Core.Model.Security.SecurityRole();
            // The loop must stop at the EndObject that closes this object, not at one from a
            // nested value. On StartObject at depth 0, the properties sit at depth 1 and the
            // closing EndObject at depth 0, so startDepth stays 0. If the reader is already inside
            // the object, for example on a property at depth 1, startDepth drops by one to 0 so it
            // still matches that EndObject.
            int startDepth = r.Depth;
            if(r.TokenType != JsonToken.StartObject)
                startDepth--;

			// Each pass expects a PropertyName token. The loop ends on an EndObject at startDepth,
			// and any other token throws. If the input ends first, Read returns false and the
			// partly filled role is returned.
			while (r.Read())
			{
                if (r.TokenType == JsonToken.PropertyName)
                {
					if ("id".Equals(r.Value))
					{
						// This moves the reader from the property name onto its value, where
						// ReadElementUtil expects to start.
						r.Read();
						var iv = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>), new JsonSerializationContext("id", context.JsonContext, o, (SerializationContext)context));
                        // A null result leaves the field at its default, so a JSON null does not
                        // clear a value set earlier.
                        if (iv != null)
                            o.Key = (System.Nullable<System.Guid>)iv;
					}
					else if("obsoletedBy".Equals(r.Value))
					{
						r.Read();
						var iv = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>), new JsonSerializationContext("obsoletedBy", context.JsonContext, o, (SerializationContext)context));
                        if (iv != null)
                            o.ObsoletedByKey = (System.Nullable<System.Guid>)iv;
					}
					else if("createdBy".Equals(r.Value))
					{
						r.Read();
						var iv = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>), new JsonSerializationContext("createdBy", context.JsonContext, o, (SerializationContext)context));
                        if (iv != null)
                            o.CreatedByKey = (System.Nullable<System.Guid>)iv;
					}
					else if("obsoletedByModel".Equals(r.Value))
					{
						r.Read();
						// Serialize never writes the full user objects under "obsoletedByModel" or
						// "createdByModel", but input that carries them is still read into the
						// navigation properties.
						var iv = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Security.SecurityUser), new JsonSerializationContext("obsoletedByModel", context.JsonContext, o, (SerializationContext)context));
                        if (iv != null)
                            o.ObsoletedBy = (ObveLor.Core.Model.Security.SecurityUser)iv;
					}
					else if("createdByModel".Equals(r.Value))
					{
						r.Read();
						var iv = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Security.SecurityUser), new JsonSerializationContext("createdByModel", context.JsonContext, o, (SerializationContext)context));
                        if (iv != null)
                            o.CreatedBy = (ObveLor.Core.Model.Security.SecurityUser)iv;
					}
					else if("obsoletionTime".Equals(r.Value))
					{
						r.Read();
						var iv = context.JsonContext.ReadElementUtil(r, typeof(System.String), new JsonSerializationContext("obsoletionTime", context.JsonContext, o, (SerializationContext)context));
                        if (iv != null)
                            o.ObsoletionTimeXml = (System.String)iv;
					}
					else if("obsoletionTimeModel".Equals(r.Value))
					{
						r.Read();
						var iv = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.DateTimeOffset>), new JsonSerializationContext("obsoletionTimeModel", context.JsonContext, o, (SerializationContext)context));
                        if (iv != null)
                            o.ObsoletionTime = (System.Nullable<System.DateTimeOffset>)iv;
					}
					else if("creationTime".Equals(r.Value))
					{
						r.Read();
						var iv = context.JsonContext.ReadElementUtil(r, typeof(System.String), new JsonSerializationContext("creationTime", context.JsonContext, o, (SerializationContext)context));
                        if (iv != null)
                            o.CreationTimeXml = (System.String)iv;
					}
					else if("creationTimeModel".Equals(r.Value))
					{
						r.Read();
						// This value is cast to a non-nullable DateTimeOffset, unlike the nullable
						// obsoletion time.
						var iv = context.JsonContext.ReadElementUtil(r, typeof(System.DateTimeOffset), new JsonSerializationContext("creationTimeModel", context.JsonContext, o, (SerializationContext)context));
                        if (iv != null)
                            o.CreationTime = (System.DateTimeOffset)iv;
					}
					else if("updatedBy".Equals(r.Value))
					{
						r.Read();
						var iv = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>), new JsonSerializationContext("updatedBy", context.JsonContext, o, (SerializationContext)context));
                        if (iv != null)
                            o.UpdatedByKey = (System.Nullable<System.Guid>)iv;
					}
					else if("updatedTime".Equals(r.Value))
					{
						r.Read();
						var iv = context.JsonContext.ReadElementUtil(r, typeof(System.String), new JsonSerializationContext("updatedTime", context.JsonContext, o, (SerializationContext)context));
                        if (iv != null)
                            o.UpdatedTimeXml = (System.String)iv;
					}
					else if("description".Equals(r.Value))
					{
						r.Read();
						var iv = context.JsonContext.ReadElementUtil(r, typeof(System.String), new JsonSerializationContext("description", context.JsonContext, o, (SerializationContext)context));
                        if (iv != null)
                            o.Description = (System.String)iv;
					}
					else if("name".Equals(r.Value))
					{
						r.Read();
						var iv = context.JsonContext.ReadElementUtil(r, typeof(System.String), new JsonSerializationContext("name", context.JsonContext, o, (SerializationContext)context));
                        if (iv != null)
                            o.Name = (System.String)iv;
					}
                    else  if ("$type" == (r.Value as String))
                    {
                        // ReadAsString moves onto the type name and reads it, and the binder
                        // resolves it against the fixed assembly name. The reader then sits on the
                        // $type value rather than on a StartObject. That is why the other
                        // formatter's depth adjustment still finds this object's EndObject.
                        var ntype = m_binder.BindToType("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString());
                        // If $type names SecurityRole itself, nothing changes and the loop keeps
                        // filling o.
                        if (ntype != typeof(ObveLor.Core.Model.Security.SecurityRole))
                        {
                            // The other formatter reads the rest of this object, and its result
                            // must be castable to SecurityRole, or this line throws.
                            ObveLor.Core.Model.Security.SecurityRole retVal = (ObveLor.Core.Model.Security.SecurityRole)context.JsonContext.GetFormatter(ntype).Deserialize(r, ntype, context);
                            // The partly filled o is passed to CopyObjectData on the new instance,
                            // and that new instance is returned instead of o.
                            retVal.CopyObjectData(o, true);
                            return retVal;
                        }
                    }
                    else // Skip the unknown property
                        r.Skip();
                }
                else if (r.TokenType == JsonToken.EndObject && r.Depth == startDepth)
                    break;
                else throw new JsonSerializationException("JSON in invalid state");
			}
            // Reached when this object's EndObject is found or the input ends.
            return o;
        }

        /// <summary>
        /// Create a simple value
        /// </summary>
        public object FromSimpleValue(object o)
        {
            // Returns null for every input, so this formatter builds no role from a simple value.
            return null;
        }

        /// <summary>
        /// Get simple value
        /// </summary>
        public object GetSimpleValue(object o)
        {
            // Returns null for every input, so a role has no simple-value form here.
            return null;
        }

    }
}
