/*
 * Converts CodeSystem objects to and from JSON for the view-model layer, writing each property by
 * hand instead of through reflection. Serialize writes name/value pairs straight onto an already
 * opened JSON object, leaving each value's encoding to the shared JSON context and skipping null
 * values and properties the context excludes. Deserialize walks the reader token by token, filling
 * a new CodeSystem until it reaches the end of its own object. When a "$type" property names a
 * different type, the formatter for that type finishes reading the object. Both methods depend on
 * the JsonSerializationContext to decide which properties are included and how each value is read
 * or written.
 */
using Newtonsoft.Json;
using ObveLor.Core.Applets.ViewModel;
using ObveLor.Core.Applets.ViewModel.Json;
using ObveLor.Core.Diagnostics;
using ObveLor.Core.Model;
using ObveLor.Core.Model.DataTypes;
using ObveLor.Core.Model.Serialization;
using ObveLor.Core.Services;
using System;
using System.Linq;

namespace ObveLor.Core.Model.Json.Formatter
{
    /// <summary>
    /// Formatter for CodeSystem that the JSON view-model context uses to read and write that model
    /// type.
    /// </summary>
    public class CodeSystemViewModelSerializer : IJsonViewModelTypeFormatter
    {

		/// <summary>
		/// Resolves the "$type" name found during deserialization to a CLR type, so an object can
		/// be handed to a more specific formatter.
		/// </summary>
		private ModelSerializationBinder m_binder = new ModelSerializationBinder();
		/// <summary>
		/// Logs a cast failure in Serialize before it is rethrown as an ArgumentException.
		/// </summary>
		private Tracer m_tracer = Tracer.GetTracer(typeof(CodeSystemViewModelSerializer));
		

		/// <summary>
		/// Handles the specified serialization type.
		/// </summary>
        public Type HandlesType
        {
            // The JSON context can look formatters up by type, as Deserialize does with
            // GetFormatter, so this value is what ties CodeSystem to this class.
            get
            {
                return typeof(CodeSystem);
            }
        }

		/// <summary>
		/// Serialize the specified object in the specified context to the specified stream writer
		/// </summary>
        public void Serialize(JsonWriter w, IdentifiedData o, JsonSerializationContext context)
        {
            // A null object is rejected up front; after this check every property write below can
            // assume obj is non-null.
            if (o == null)
                throw new ArgumentNullException(nameof(o));

            // Declared outside the try so the cast result is still in scope after the catch block;
            // ctx and isRoot are only declared here, and isRoot stays false for the rest of the
            // method.
            CodeSystem obj = null;
            JsonSerializationContext ctx = null;
            bool isRoot = false;
            try
            {
                // A wrong runtime type fails here with an InvalidCastException, which the catch
                // logs and turns into an ArgumentException naming both the supplied and the
                // expected type.
                obj = (CodeSystem)o;
            }
            catch(Exception e)
            {
                m_tracer.TraceError(String.Format("Casting Error: {0}", e));
                throw new ArgumentException(String.Format("Invalid type {0} provided, expected {1}", o.GetType(), typeof(CodeSystem)));
            }
				// Each property below follows the same pattern: it is written only when the
				// context allows that JSON name and the value is present, so absent values leave
				// no key at all rather than a JSON null. No StartObject or EndObject is written
				// here, so the caller must already have opened the object.
				if(context.ShouldSerialize("name"))
				{if(obj.Name == null)
				{
				}
				else
					{
						// Encoding of the value, including any nesting or type handling, is left
						// to the shared JSON context's WritePropertyUtil.
						context.JsonContext.WritePropertyUtil(w, "name", obj.Name, context);
					}
				}
				if(context.ShouldSerialize("oid"))
				{if(obj.Oid == null)
				{
				}
				else
					{
						context.JsonContext.WritePropertyUtil(w, "oid", obj.Oid, context);
					}
				}
				if(context.ShouldSerialize("authority"))
				{if(obj.Authority == null)
				{
				}
				else
					{
						context.JsonContext.WritePropertyUtil(w, "authority", obj.Authority, context);
					}
				}
				if(context.ShouldSerialize("obsoletionReason"))
				{if(obj.ObsoletionReason == null)
				{
				}
				else
					{
						context.JsonContext.WritePropertyUtil(w, "obsoletionReason", obj.ObsoletionReason, context);
					}
				}
				if(context.ShouldSerialize("url"))
				{if(obj.Url == null)
				{
				}
				else
					{
						context.JsonContext.WritePropertyUtil(w, "url", obj.Url, context);
					}
				}
				// The JSON key "version" is written from VersionText, so the key does not match
				// the property name; Deserialize maps it back the same way.
				if(context.ShouldSerialize("version"))
				{if(obj.VersionText == null)
				{
				}
				else
					{
						context.JsonContext.WritePropertyUtil(w, "version", obj.VersionText, context);
					}
				}
				if(context.ShouldSerialize("description"))
				{if(obj.Description == null)
				{
				}
				else
					{
						context.JsonContext.WritePropertyUtil(w, "description", obj.Description, context);
					}
				}
				// The XML-string form of the updated time is written under "updatedTime"; no
				// separate model-typed form of it is written.
				if(context.ShouldSerialize("updatedTime"))
				{if(obj.UpdatedTimeXml == null)
				{
				}
				else
					{
						context.JsonContext.WritePropertyUtil(w, "updatedTime", obj.UpdatedTimeXml, context);
					}
				}
				// Only the user key is written, not a nested user object; Deserialize also accepts
				// "createdByModel" and "obsoletedByModel", but Serialize never writes them.
				if(context.ShouldSerialize("updatedBy"))
				{if(!obj.UpdatedByKey.HasValue)
				{
				}
				else
					{
						context.JsonContext.WritePropertyUtil(w, "updatedBy", obj.UpdatedByKey, context);
					}
				}
				// Creation and obsoletion times are each written twice when both are allowed: the
				// typed value under a "...Model" key and the XML string under the plain key.
				if(context.ShouldSerialize("creationTimeModel"))
				{var tpValue = obj.CreationTime;if(tpValue == null)
				{
				}
				else
					{
						context.JsonContext.WritePropertyUtil(w, "creationTimeModel", obj.CreationTime, context);
					}
				}
				if(context.ShouldSerialize("creationTime"))
				{if(obj.CreationTimeXml == null)
				{
				}
				else
					{
						context.JsonContext.WritePropertyUtil(w, "creationTime", obj.CreationTimeXml, context);
					}
				}
				if(context.ShouldSerialize("obsoletionTimeModel"))
				{if(!obj.ObsoletionTime.HasValue)
				{
				}
				else
					{
						context.JsonContext.WritePropertyUtil(w, "obsoletionTimeModel", obj.ObsoletionTime, context);
					}
				}
				if(context.ShouldSerialize("obsoletionTime"))
				{if(obj.ObsoletionTimeXml == null)
				{
				}
				else
					{
						context.JsonContext.WritePropertyUtil(w, "obsoletionTime", obj.ObsoletionTimeXml, context);
					}
				}
				if(context.ShouldSerialize("createdBy"))
				{if(!obj.CreatedByKey.HasValue)
				{
				}
				else
					{
						context.JsonContext.WritePropertyUtil(w, "createdBy", obj.CreatedByKey, context);
					}
				}
				if(context.ShouldSerialize("obsoletedBy"))
				{if(!obj.ObsoletedByKey.HasValue)
				{
				}
				else
					{
						context.JsonContext.WritePropertyUtil(w, "obsoletedBy", obj.ObsoletedByKey, context);
					}
				}
				// The entity key is written under the JSON name "id".
				if(context.ShouldSerialize("id"))
				{if(!obj.Key.HasValue)
				{
				}
				else
					{
						context.JsonContext.WritePropertyUtil(w, "id", obj.Key, context);
					}
				}
            // The cache add needs isRoot, a load state other than None and a key. A null caching
            // service is tolerated by the null-conditional call.
            if (isRoot && obj.LoadState != LoadState.None && obj.Key.HasValue)
                ((IDataCachingService)ApplicationServiceContext.Current.GetService(typeof(IDataCachingService)))?.Add(obj);
        }


		/// <summary>
		/// Deserialize the specified stream to the specified object type
		/// </summary>
        public object Deserialize(JsonReader r, Type asType, JsonSerializationContext context)
        {
            // Properties are assigned onto this fresh instance one by one as their names are met,
            // so any property missing from the JSON keeps the CodeSystem default.
            CodeSystem retVal = new CodeSystem();
            // The end token of an object has the same depth as its start token. If the reader sits
            // on StartObject at depth 1, nesting is 1 and the loop returns at the EndObject of
            // depth 1. If it instead starts inside the object, for example on a "$type" value at
            // depth 2 after a handoff from another formatter, nesting is lowered to 1 so the same
            // EndObject still ends the loop.
            int nesting = r.Depth;
            if (r.TokenType != JsonToken.StartObject)
                nesting--; // do not read object in.
            // Only property names and the closing brace of this object are expected at this level,
            // because each value is consumed fully by ReadElementUtil or Skip. Any other token
            // raises JsonSerializationException.
            while (r.Read())
            {
                if (r.TokenType == JsonToken.PropertyName)
                {if(((string)"id").Equals(r.Value))
					{
                        // Moves the reader from the property name onto its value before the value
                        // is read.
                        r.Read();
                        // The child context records the property name and retVal as parent. A null
                        // result means nothing is assigned, so the default or an earlier value for
                        // the property is kept.
                        var propertyValueDeserializedValue = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("id", context.JsonContext, retVal, context));
                        if (propertyValueDeserializedValue != null) // Not instructed to ignore
                        retVal.Key = (Guid?)propertyValueDeserializedValue;
                    }
                    else
					if(((string)"obsoletedBy").Equals(r.Value))
					{
                        r.Read();
                        var propertyValueDeserializedValue = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("obsoletedBy", context.JsonContext, retVal, context));
                        if (propertyValueDeserializedValue != null) // Not instructed to ignore
                        ((BaseEntityData)retVal).ObsoletedByKey = (Guid?)propertyValueDeserializedValue;
                    }
                    else
					if(((string)"createdBy").Equals(r.Value))
					{
                        r.Read();
                        var propertyValueDeserializedValue = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("createdBy", context.JsonContext, retVal, context));
                        if (propertyValueDeserializedValue != null) // Not instructed to ignore
                        ((BaseEntityData)retVal).CreatedByKey = (Guid?)propertyValueDeserializedValue;
                    }
                    else
					if(((string)"obsoletedByModel").Equals(r.Value))
					{
                        r.Read();
                        // Reads an embedded security user object, as opposed to the bare key
                        // accepted under "obsoletedBy".
                        var propertyValueDeserializedValue = context.JsonContext.ReadElementUtil(r, typeof(Core.Model.Security.SecurityUser), new JsonSerializationContext("obsoletedByModel", context.JsonContext, retVal, context));
                        if (propertyValueDeserializedValue != null) // Not instructed to ignore
                        ((BaseEntityData)retVal).ObsoletedBy = (Core.Model.Security.SecurityUser)propertyValueDeserializedValue;
                    }
                    else
					if(((string)"createdByModel").Equals(r.Value))
					{
                        r.Read();
                        var propertyValueDeserializedValue = context.JsonContext.ReadElementUtil(r, typeof(Core.Model.Security.SecurityUser), new JsonSerializationContext("createdByModel", context.JsonContext, retVal, context));
                        if (propertyValueDeserializedValue != null) // Not instructed to ignore
                        ((BaseEntityData)retVal).CreatedBy = (Core.Model.Security.SecurityUser)propertyValueDeserializedValue;
                    }
                    else
					if(((string)"obsoletionTime").Equals(r.Value))
					{
                        r.Read();
                        var propertyValueDeserializedValue = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("obsoletionTime", context.JsonContext, retVal, context));
                        if (propertyValueDeserializedValue != null) // Not instructed to ignore
                        ((BaseEntityData)retVal).ObsoletionTimeXml = (string)propertyValueDeserializedValue;
                    }
                    else
					if(((string)"obsoletionTimeModel").Equals(r.Value))
					{
                        r.Read();
                        var propertyValueDeserializedValue = context.JsonContext.ReadElementUtil(r, typeof(DateTimeOffset?), new JsonSerializationContext("obsoletionTimeModel", context.JsonContext, retVal, context));
                        if (propertyValueDeserializedValue != null) // Not instructed to ignore
                        ((BaseEntityData)retVal).ObsoletionTime = (DateTimeOffset?)propertyValueDeserializedValue;
                    }
                    else
					if(((string)"creationTime").Equals(r.Value))
					{
                        r.Read();
                        var propertyValueDeserializedValue = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("creationTime", context.JsonContext, retVal, context));
                        if (propertyValueDeserializedValue != null) // Not instructed to ignore
                        ((BaseEntityData)retVal).CreationTimeXml = (string)propertyValueDeserializedValue;
                    }
                    else
					if(((string)"creationTimeModel").Equals(r.Value))
					{
                        r.Read();
                        // Unlike obsoletionTimeModel, the creation time is read as a non-nullable
                        // DateTimeOffset and cast to that type on assignment.
                        var propertyValueDeserializedValue = context.JsonContext.ReadElementUtil(r, typeof(DateTimeOffset), new JsonSerializationContext("creationTimeModel", context.JsonContext, retVal, context));
                        if (propertyValueDeserializedValue != null) // Not instructed to ignore
                        ((BaseEntityData)retVal).CreationTime = (DateTimeOffset)propertyValueDeserializedValue;
                    }
                    else
					if(((string)"updatedBy").Equals(r.Value))
					{
                        r.Read();
                        var propertyValueDeserializedValue = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("updatedBy", context.JsonContext, retVal, context));
                        if (propertyValueDeserializedValue != null) // Not instructed to ignore
                        ((NonVersionedEntityData)retVal).UpdatedByKey = (Guid?)propertyValueDeserializedValue;
                    }
                    else
					if(((string)"updatedTime").Equals(r.Value))
					{
                        r.Read();
                        var propertyValueDeserializedValue = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("updatedTime", context.JsonContext, retVal, context));
                        if (propertyValueDeserializedValue != null) // Not instructed to ignore
                        ((NonVersionedEntityData)retVal).UpdatedTimeXml = (string)propertyValueDeserializedValue;
                    }
                    else
					if(((string)"description").Equals(r.Value))
					{
                        r.Read();
                        var propertyValueDeserializedValue = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("description", context.JsonContext, retVal, context));
                        if (propertyValueDeserializedValue != null) // Not instructed to ignore
                        retVal.Description = (string)propertyValueDeserializedValue;
                    }
                    else
					if(((string)"version").Equals(r.Value))
					{
                        r.Read();
                        // JSON "version" is stored in VersionText, mirroring Serialize.
                        var propertyValueDeserializedValue = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("version", context.JsonContext, retVal, context));
                        if (propertyValueDeserializedValue != null) // Not instructed to ignore
                        retVal.VersionText = (string)propertyValueDeserializedValue;
                    }
                    else
					if(((string)"url").Equals(r.Value))
					{
                        r.Read();
                        var propertyValueDeserializedValue = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("url", context.JsonContext, retVal, context));
                        if (propertyValueDeserializedValue != null) // Not instructed to ignore
                        retVal.Url = (string)propertyValueDeserializedValue;
                    }
                    else
					if(((string)"obsoletionReason").Equals(r.Value))
					{
                        r.Read();
                        var propertyValueDeserializedValue = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("obsoletionReason", context.JsonContext, retVal, context));
                        if (propertyValueDeserializedValue != null) // Not instructed to ignore
                        retVal.ObsoletionReason = (string)propertyValueDeserializedValue;
                    }
                    else
					if(((string)"authority").Equals(r.Value))
					{
                        r.Read();
                        var propertyValueDeserializedValue = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("authority", context.JsonContext, retVal, context));
                        if (propertyValueDeserializedValue != null) // Not instructed to ignore
                        retVal.Authority = (string)propertyValueDeserializedValue;
                    }
                    else
					if(((string)"oid").Equals(r.Value))
					{
                        r.Read();
                        var propertyValueDeserializedValue = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("oid", context.JsonContext, retVal, context));
                        if (propertyValueDeserializedValue != null) // Not instructed to ignore
                        retVal.Oid = (string)propertyValueDeserializedValue;
                    }
                    else
					if(((string)"name").Equals(r.Value))
					{
                        r.Read();
                        var propertyValueDeserializedValue = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("name", context.JsonContext, retVal, context));
                        if (propertyValueDeserializedValue != null) // Not instructed to ignore
                        retVal.Name = (string)propertyValueDeserializedValue;
                    }
                    else if (((string)"$type").Equals(r.Value))
                    {
                        // The type name is resolved within the model assembly named in the first
                        // argument; ReadAsString moves the reader onto the "$type" value.
                        var serViewModelType = this.m_binder.BindToType("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString());
                        // When "$type" names CodeSystem itself, nothing changes and the loop
                        // simply moves on to the next property.
                        if (serViewModelType != typeof(CodeSystem))
                        {
                            // The subtype's formatter goes on reading the same object from the
                            // current reader position, which is why Deserialize lowers nesting
                            // when it does not start on StartObject.
                            var retValCasted = (CodeSystem)context.JsonContext.GetFormatter(serViewModelType).Deserialize(r, serViewModelType, context);
                            // The partly filled retVal is passed to CopyObjectData on the subtype
                            // instance, so properties read before "$type" can be carried over to
                            // the object that is returned.
                            retValCasted.CopyObjectData(retVal, true);
                            return retValCasted;
                        }
                    }
                    else r.Skip(); // throw away
                }
                else if (r.TokenType == JsonToken.EndObject && r.Depth == nesting)
                    return retVal;
                else
                    throw new JsonSerializationException("JSON in invalid state");
            }
            // Reached only if the reader runs out of tokens before this object's closing brace;
            // the properties read so far are returned.
            return retVal;
        }

		/// <summary>
		/// Represent a value from a string
		/// </summary>
        public object FromSimpleValue(object o)
        {
            // CodeSystem has no single scalar representation, so callers asking for one always get
            // null.
            return null; // Not simple types
        }

		/// <summary>
		/// Get a simple value string
		/// </summary>
        public object GetSimpleValue(object o)
        {
            // Always null, matching FromSimpleValue, because CodeSystem is only ever written as a
            // full JSON object.
            return null;
        }
    }
}
