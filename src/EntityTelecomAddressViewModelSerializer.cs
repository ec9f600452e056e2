/*
 * Converts EntityTelecomAddress objects to and from the view-model JSON form. Serialize writes the
 * allowed properties in a fixed order. When the address use concept is missing and a forced load
 * is granted, Serialize fetches it through the JSON context, stores it on the address, and later
 * adds the address to the data cache. Deserialize fills a new EntityTelecomAddress from the
 * property stream and skips unknown names. When $type names a different type, Deserialize switches
 * to that type's formatter. The simple-value conversions always return null.
 */
using Newtonsoft.Json;
using ObveLor.Core.Applets.ViewModel;
using ObveLor.Core.Applets.ViewModel.Json;
using ObveLor.Core.Diagnostics;
using ObveLor.Core.Model;
using ObveLor.Core.Model.DataTypes;
using ObveLor.Core.Model.Description;
using ObveLor.Core.Model.Serialization;
using ObveLor.Core.Services;
using System;
using System.Linq;
using ObveLor.Core.Model.Attributes;
using ObveLor.Core.Model.Collection;
using ObveLor.Core.Model.Entities;
using ObveLor.Core.Model.Roles;
using ObveLor.Core.Model.Acts;
using ObveLor.Core.Model.Acts.Snw;

namespace ObveLor.Core.Model.Json.Formatter
{
    /// <summary>
    /// A JSON formatter for telecom addresses
    /// </summary>
    public class EntityTelecomAddressViewModelSerializer : IJsonViewModelTypeFormatter
    {
        // Trace
        private Tracer m_tracer = Tracer.GetTracer(typeof(EntityTelecomAddressViewModelSerializer));

        // Serialization binder
        private ModelSerializationBinder m_binder = new ModelSerializationBinder();

		/// <summary>
		/// Represents a type that is handled by this serializer
		/// </summary>
		public Type HandlesType
		{
            get
            {
                // Serialize casts to this type, and Deserialize constructs it.
                return typeof(EntityTelecomAddress);
            }
		}

		/// <summary>
		/// Serialize the object
		/// </summary>
		public void Serialize(JsonWriter w, IdentifiedData o, JsonSerializationContext context)
		{
			// Null is rejected first. A non-null argument of another type fails the cast below and
			// is reported as an ArgumentException.
			if (o == null)
				throw new ArgumentNullException (nameof(o));
            EntityTelecomAddress data = null;
            JsonSerializationContext p = null;
            // Turns true only when the address use concept is fetched in this call. It controls
            // the cache step at the end.
            bool needsFlush = false;

			try
			{
				data = (EntityTelecomAddress)o;
			}
			catch (Exception e)
            {
				this.m_tracer.TraceError("Casting Error: {0}", e);
				throw new ArgumentException(string.Format("Invalid type {0} provided, expected {1}", o.GetType(), typeof(EntityTelecomAddress)));
			}

            // Properties are written in this fixed order, each gated by ShouldSerialize on its
            // JSON name. No StartObject or EndObject is written here; the caller frames the
            // object.
            if (context.ShouldSerialize("useModel"))
            {

                // The concept is fetched by AddressUseKey only when it is absent, the address has
                // a key, and a forced load is granted for useModel and that key. If the fetch
                // finds nothing, the miss is registered under the same property and key.
                if (data.AddressUse == null && data.Key.HasValue && context.ShouldForceLoad("useModel", data.Key.Value)) {
                    var tdata = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept>(data.AddressUseKey);
                    if (tdata != null)
                    {
                        // Loading mutates the caller's address by attaching the concept, and
                        // needsFlush is set.
                        data.AddressUse = tdata;
                        needsFlush = true;
                         context.JsonContext.WritePropertyUtil(w, "useModel", data.AddressUse, context, false);
                    }
                    else
                        context.RegisterMissTarget("useModel", data.Key.Value);
                }
                else if (data.AddressUse != null)
                    context.JsonContext.WritePropertyUtil(w, "useModel", data.AddressUse, context, false);
            }


            // The use key is written independently of useModel, so it appears even when no concept
            // was available.
            if (context.ShouldSerialize("use"))
            {
                 
                if (!data.AddressUseKey.HasValue) {}
                else
                    context.JsonContext.WritePropertyUtil(w, "use", data.AddressUseKey, context, false);
            }


            // A null value string is left out instead of being written as null.
            if (context.ShouldSerialize("value"))
            {
                 
                if (data.Value == null) {}
                else
                    context.JsonContext.WritePropertyUtil(w, "value", data.Value, context, false);
            }


            // Unset version sequence ids are omitted.
            if (context.ShouldSerialize("effectiveVersionSequence"))
            {
                 
                if (!data.EffectiveVersionSequenceId.HasValue) {}
                else
                    context.JsonContext.WritePropertyUtil(w, "effectiveVersionSequence", data.EffectiveVersionSequenceId, context, false);
            }


            if (context.ShouldSerialize("obsoleteVersionSequence"))
            {
                 
                if (!data.ObsoleteVersionSequenceId.HasValue) {}
                else
                    context.JsonContext.WritePropertyUtil(w, "obsoleteVersionSequence", data.ObsoleteVersionSequenceId, context, false);
            }


            if (context.ShouldSerialize("modifiedOn"))
            {
                                   var propValue = data.ModifiedOn;                 
                if (propValue == null) {}
                else
                    context.JsonContext.WritePropertyUtil(w, "modifiedOn", data.ModifiedOn, context, false);
            }


            // Only the source key is emitted, although Deserialize also accepts sourceModel.
            if (context.ShouldSerialize("source"))
            {
                 
                if (!data.SourceEntityKey.HasValue) {}
                else
                    context.JsonContext.WritePropertyUtil(w, "source", data.SourceEntityKey, context, false);
            }


            // The id comes last.
            if (context.ShouldSerialize("id"))
            {
                 
                if (!data.Key.HasValue) {}
                else
                    context.JsonContext.WritePropertyUtil(w, "id", data.Key, context, false);
            }


            // The address is cached only if a concept was loaded in this call, its load state is
            // not New, and it has a key. The service lookup tolerates an absent caching service.
            if (needsFlush && data.LoadState != LoadState.New && data.Key.HasValue) // HACK: Add to cache
                (ApplicationServiceContext.Current.GetService(typeof(IDataCachingService)) as IDataCachingService)?.Add(data);
        }

        /// <summary>
		/// Deserialize
		/// </summary>
		public object Deserialize(JsonReader r, Type asType, JsonSerializationContext context)
		{
            // Properties missing from the JSON, or read as null, keep the defaults of a new
            // EntityTelecomAddress.
            EntityTelecomAddress releationshipEntityTelecomAddress = new EntityTelecomAddress();
            
            // The target depth is that of the closing brace. A reader on StartObject at depth 1
            // keeps 1. A reader already on a property name at depth 2 yields 1.
            int elementDepth = r.Depth;
            if (r.TokenType != JsonToken.StartObject)
                elementDepth--;

            // Format
            while (r.Read())
            {
                // Only property names and the closing brace at elementDepth are accepted; anything
                // else throws.
                if (r.TokenType == JsonToken.PropertyName)
                { 
                    // Names are compared case-sensitively, and an unrecognised name has its value
                    // skipped whole.
                    if ("id".Equals(r.Value)) 
                    {
                         // Each branch moves from the name to its value and reads it with a child
                         // context named after the property, which references the address being
                         // built.
                         r.Read();
                        var ritemid = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("id", context.JsonContext, releationshipEntityTelecomAddress, context));
                        if (ritemid != null)
                        {
                            releationshipEntityTelecomAddress.Key = (Guid?)ritemid;
                        }
                        
                    }
                    else if ("sourceModel".Equals(r.Value)) 
                    {
                         r.Read();
                        var ritemsourceEntity = context.JsonContext.ReadElementUtil(r, typeof(Core.Model.Entities.Entity), new JsonSerializationContext("sourceModel", context.JsonContext, releationshipEntityTelecomAddress, context));
                        if (ritemsourceEntity != null)
                        {
                            releationshipEntityTelecomAddress.SourceEntity = (Core.Model.Entities.Entity)ritemsourceEntity;
                        }
                        
                    }
                    else if ("source".Equals(r.Value)) 
                    {
                         r.Read();
                        var ritemsourceEntityKey = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("source", context.JsonContext, releationshipEntityTelecomAddress, context));
                        if (ritemsourceEntityKey != null)
                        {
                            releationshipEntityTelecomAddress.SourceEntityKey = (Guid?)ritemsourceEntityKey;
                        }
                        
                    }
                    else if ("obsoleteVersionSequence".Equals(r.Value)) 
                    {
                         r.Read();
                        var ritemobsoleteVersionSequenceId = context.JsonContext.ReadElementUtil(r, typeof(decimal?), new JsonSerializationContext("obsoleteVersionSequence", context.JsonContext, releationshipEntityTelecomAddress, context));
                        if (ritemobsoleteVersionSequenceId != null)
                        {
                            releationshipEntityTelecomAddress.ObsoleteVersionSequenceId = (decimal?)ritemobsoleteVersionSequenceId;
                        }
                        
                    }
                    else if ("effectiveVersionSequence".Equals(r.Value)) 
                    {
                         r.Read();
                        var ritemeffectiveVersionSequenceId = context.JsonContext.ReadElementUtil(r, typeof(decimal?), new JsonSerializationContext("effectiveVersionSequence", context.JsonContext, releationshipEntityTelecomAddress, context));
                        if (ritemeffectiveVersionSequenceId != null)
                        {
                            releationshipEntityTelecomAddress.EffectiveVersionSequenceId = (decimal?)ritemeffectiveVersionSequenceId;
                        }
                        
                    }
                    else if ("value".Equals(r.Value)) 
                    {
                         r.Read();
                        // The value is read as a string, and a JSON null leaves it unset.
                        var ritemvalue = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("value", context.JsonContext, releationshipEntityTelecomAddress, context));
                        if (ritemvalue != null)
                        {
                            releationshipEntityTelecomAddress.Value = (string)ritemvalue;
                        }
                        
                    }
                    else if ("use".Equals(r.Value)) 
                    {
                         r.Read();
                        var ritemuseKey = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("use", context.JsonContext, releationshipEntityTelecomAddress, context));
                        if (ritemuseKey != null)
                        {
                            releationshipEntityTelecomAddress.AddressUseKey = (Guid?)ritemuseKey;
                        }
                        
                    }
                    else if ("useModel".Equals(r.Value)) 
                    {
                         r.Read();
                        var ritemuse = context.JsonContext.ReadElementUtil(r, typeof(Core.Model.DataTypes.Concept), new JsonSerializationContext("useModel", context.JsonContext, releationshipEntityTelecomAddress, context));
                        if (ritemuse != null)
                        {
                            releationshipEntityTelecomAddress.AddressUse = (Core.Model.DataTypes.Concept)ritemuse;
                        }
                        
                    }
                    else if ("$type".Equals(r.Value))
                    {
                        // The $type value is read as a string and resolved by the binder against
                        // the given model assembly name.
                        var bindToType = m_binder.BindToType("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString()); // Type data
                        // A $type equal to EntityTelecomAddress is ignored and parsing continues
                        // here.
                        if (bindToType != typeof(EntityTelecomAddress))
                        {
                            // For another type, that type's formatter reads the remainder, and the
                            // result must cast to EntityTelecomAddress. CopyObjectData is given
                            // both that result and the partly filled address, and the formatter's
                            // result is returned. Properties read before $type reach the caller
                            // only through that call.
                            var rdata = (EntityTelecomAddress)context.JsonContext.GetFormatter(bindToType).Deserialize(r, bindToType, context);
                            ExtensionMethods.CopyObjectData(rdata, releationshipEntityTelecomAddress, true);
                            return rdata;
                        }

                    }
                    else r.Skip(); // skip this property
                    continue; // r.Read() called
                }
                else if (r.TokenType == JsonToken.EndObject && r.Depth == elementDepth)
                    return releationshipEntityTelecomAddress;
                else
                    throw new JsonSerializationException("JSON in invalid state");
            }

            // Reached only if the tokens end before the closing brace. Whatever was read is
            // returned.
            return releationshipEntityTelecomAddress;
		}

		/// <summary>
		/// From simple value
		/// </summary>
		public object FromSimpleValue(object o)
		{
			// Returns null for any input.
			return null;
		}

		/// <summary>
		/// To simple value
		/// </summary>
		public object GetSimpleValue(object o)
		{
			// Returns null for any input, so there is no simple-value form.
			return null;
		}
    }
}
