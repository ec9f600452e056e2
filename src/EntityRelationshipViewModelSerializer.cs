/*
 * Converts EntityRelationship objects to and from the view-model JSON form, one property at a
 * time. Serialize writes each property the context allows, in a fixed order, and can fetch a
 * missing relationship type or target entity through the JSON context. Any object it fetches is
 * attached to the relationship, and the relationship is then added to the data cache. Deserialize
 * builds a new EntityRelationship from a stream of properties, matching names to fields and
 * skipping unknown names. When a $type names a different type, Deserialize hands the rest of the
 * object to that type's formatter. The two simple-value conversions always return null.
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
    /// A JSON formatter for entity relationships
    /// </summary>
    public class EntityRelationshipViewModelSerializer : IJsonViewModelTypeFormatter
    {
        // Trace
        private Tracer m_tracer = Tracer.GetTracer(typeof(EntityRelationshipViewModelSerializer));

        // Serialization binder
        private ModelSerializationBinder m_binder = new ModelSerializationBinder();

		/// <summary>
		/// Represents a type that is handled by this serializer
		/// </summary>
		public Type HandlesType
		{
            // The type reported here is the one Serialize casts to and Deserialize constructs.
            get {
                return typeof(EntityRelationship);
            }
		}

		/// <summary>
		/// Serialize the object
		/// </summary>
		public void Serialize(JsonWriter w, IdentifiedData o, JsonSerializationContext context)
		{
			// A null object is rejected before the cast. Any other argument that is not an
			// EntityRelationship fails the cast below.
			if (o == null)
				throw new ArgumentNullException (nameof(o));
            EntityRelationship data = null;
            JsonSerializationContext p = null;
            // Set when a related object is fetched during this call. It decides at the end whether
            // the relationship goes into the data cache.
            bool needsFlush = false;

			try
			{
				// A direct cast throws InvalidCastException for a wrong type. The handler logs it
				// and raises an ArgumentException naming the actual and expected types.
				data = (EntityRelationship)o;
			}
			catch (Exception e)
            {
				this.m_tracer.TraceError("Casting Error: {0}", e);
				throw new ArgumentException(string.Format("Invalid type {0} provided, expected {1}", o.GetType(), typeof(EntityRelationship)));
			}

            // Each property is gated by context.ShouldSerialize on its JSON name and written only
            // when it has a value. Properties go out in this fixed order. The method writes no
            // StartObject or EndObject itself, so the caller opens and closes the surrounding
            // object.
            if (context.ShouldSerialize("holder"))
            {
                 
                // A missing holder key leaves the property out rather than writing null.
                if (!data.HolderKey.HasValue) {}
                else
                    context.JsonContext.WritePropertyUtil(w, "holder", data.HolderKey, context, false);
            }


            if (context.ShouldSerialize("inversionInd"))
            {
                                   var propValue = data.InversionIndicator;                 
                if (propValue == null) {}
                else
                    context.JsonContext.WritePropertyUtil(w, "inversionInd", data.InversionIndicator, context, false);
            }


            if (context.ShouldSerialize("quantity"))
            {
                 
                if (!data.Quantity.HasValue) {}
                else
                    context.JsonContext.WritePropertyUtil(w, "quantity", data.Quantity, context, false);
            }


            // relationshipTypeModel carries the full Concept object, while relationshipType below
            // carries only its key.
            if (context.ShouldSerialize("relationshipTypeModel"))
            {

                // A fetch happens only when the concept is absent, the relationship has its own
                // key, and the context grants a forced load for this property and that key.
                // RegisterMissTarget records the same property and key when the fetch returns
                // nothing.
                if (data.RelationshipType == null && data.Key.HasValue && context.ShouldForceLoad("relationshipTypeModel", data.Key.Value)) {
                    var tdata = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept>(data.RelationshipTypeKey);
                    if (tdata != null)
                    {
                        // The loaded concept is stored on the relationship itself, so serialising
                        // changes the caller's object. needsFlush marks the relationship for
                        // caching at the end.
                        data.RelationshipType = tdata;
                        needsFlush = true;
                         context.JsonContext.WritePropertyUtil(w, "relationshipTypeModel", data.RelationshipType, context, false);
                    }
                    else
                        context.RegisterMissTarget("relationshipTypeModel", data.Key.Value);
                }
                else if (data.RelationshipType != null)
                    context.JsonContext.WritePropertyUtil(w, "relationshipTypeModel", data.RelationshipType, context, false);
            }


            // The key is written independently of relationshipTypeModel, so a reader still gets it
            // when the full concept was neither present nor loaded.
            if (context.ShouldSerialize("relationshipType"))
            {
                
                if (!data.RelationshipTypeKey.HasValue) {}
                else
                    context.JsonContext.WritePropertyUtil(w, "relationshipType", data.RelationshipTypeKey, context, false);
            }


            if (context.ShouldSerialize("targetModel"))
            {

                // Same load-on-demand path as relationshipTypeModel, but it uses TargetEntityKey
                // to fetch an Entity. For example, with TargetEntity null, Key set and a forced
                // load granted, a found entity is written under targetModel. The target key is
                // then still written by the next block.
                if (data.TargetEntity == null && data.Key.HasValue && context.ShouldForceLoad("targetModel", data.Key.Value)) {
                    var tdata = context.JsonContext.LoadRelated<ObveLor.Core.Model.Entities.Entity>(data.TargetEntityKey);
                    if (tdata != null)
                    {
                        data.TargetEntity = tdata;
                        needsFlush = true;
                         context.JsonContext.WritePropertyUtil(w, "targetModel", data.TargetEntity, context, false);
                    }
                    else
                        context.RegisterMissTarget("targetModel", data.Key.Value);
                }
                else if (data.TargetEntity != null)
                    context.JsonContext.WritePropertyUtil(w, "targetModel", data.TargetEntity, context, false);
            }


            if (context.ShouldSerialize("target"))
            {
                 
                if (!data.TargetEntityKey.HasValue) {}
                else
                    context.JsonContext.WritePropertyUtil(w, "target", data.TargetEntityKey, context, false);
            }


            // The version sequence ids are written as their nullable values, and each is left out
            // when unset.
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


            // Only the source key is written. Deserialize also accepts sourceModel and holderModel
            // objects, which this method never emits.
            if (context.ShouldSerialize("source"))
            {
                 
                if (!data.SourceEntityKey.HasValue) {}
                else
                    context.JsonContext.WritePropertyUtil(w, "source", data.SourceEntityKey, context, false);
            }


            // The id is the last property written.
            if (context.ShouldSerialize("id"))
            {
                 
                if (!data.Key.HasValue) {}
                else
                    context.JsonContext.WritePropertyUtil(w, "id", data.Key, context, false);
            }


            // Caching needs three things: something was loaded during this call, the object is not
            // in the New load state, and it has a key. Because the lookup uses as and ?., nothing
            // happens when no IDataCachingService is registered.
            if (needsFlush && data.LoadState != LoadState.New && data.Key.HasValue) // HACK: Add to cache
                (ApplicationServiceContext.Current.GetService(typeof(IDataCachingService)) as IDataCachingService)?.Add(data);
        }

        /// <summary>
		/// Deserialize
		/// </summary>
		public object Deserialize(JsonReader r, Type asType, JsonSerializationContext context)
		{
            // Starts from an empty relationship. Properties that are absent from the JSON, or read
            // as null, keep the defaults of a new EntityRelationship.
            EntityRelationship releationshipEntityRelationship = new EntityRelationship();
            
            // elementDepth is the depth of the object's closing brace. If the reader sits on
            // StartObject at depth 2, it stays 2. If the reader is already on the first property
            // name at depth 3, it becomes 2. Either way, the loop ends at the same EndObject.
            int elementDepth = r.Depth;
            if (r.TokenType != JsonToken.StartObject)
                elementDepth--;

            // Format
            while (r.Read())
            {
                // Inside the object only property names and the matching closing brace are legal.
                // Any other token, including an EndObject at a different depth, throws.
                if (r.TokenType == JsonToken.PropertyName)
                { 
                    // Names are matched case-sensitively. A name not listed here has its whole
                    // value skipped, nested objects included, by the final else.
                    if ("id".Equals(r.Value)) 
                    {
                         // Each known property first advances from the name to its value.
                         // ReadElementUtil then reads that value with a child context that is
                         // named after the property and holds the object being built.
                         r.Read();
                        var ritemid = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("id", context.JsonContext, releationshipEntityRelationship, context));
                        if (ritemid != null)
                        {
                            releationshipEntityRelationship.Key = (Guid?)ritemid;
                        }
                        
                    }
                    else if ("sourceModel".Equals(r.Value)) 
                    {
                         r.Read();
                        // sourceModel is accepted here although Serialize writes only the source
                        // key.
                        var ritemsourceEntity = context.JsonContext.ReadElementUtil(r, typeof(Core.Model.Entities.Entity), new JsonSerializationContext("sourceModel", context.JsonContext, releationshipEntityRelationship, context));
                        if (ritemsourceEntity != null)
                        {
                            releationshipEntityRelationship.SourceEntity = (Core.Model.Entities.Entity)ritemsourceEntity;
                        }
                        
                    }
                    else if ("source".Equals(r.Value)) 
                    {
                         r.Read();
                        var ritemsourceEntityKey = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("source", context.JsonContext, releationshipEntityRelationship, context));
                        if (ritemsourceEntityKey != null)
                        {
                            releationshipEntityRelationship.SourceEntityKey = (Guid?)ritemsourceEntityKey;
                        }
                        
                    }
                    else if ("obsoleteVersionSequence".Equals(r.Value)) 
                    {
                         r.Read();
                        var ritemobsoleteVersionSequenceId = context.JsonContext.ReadElementUtil(r, typeof(decimal?), new JsonSerializationContext("obsoleteVersionSequence", context.JsonContext, releationshipEntityRelationship, context));
                        if (ritemobsoleteVersionSequenceId != null)
                        {
                            releationshipEntityRelationship.ObsoleteVersionSequenceId = (decimal?)ritemobsoleteVersionSequenceId;
                        }
                        
                    }
                    else if ("effectiveVersionSequence".Equals(r.Value)) 
                    {
                         r.Read();
                        var ritemeffectiveVersionSequenceId = context.JsonContext.ReadElementUtil(r, typeof(decimal?), new JsonSerializationContext("effectiveVersionSequence", context.JsonContext, releationshipEntityRelationship, context));
                        if (ritemeffectiveVersionSequenceId != null)
                        {
                            releationshipEntityRelationship.EffectiveVersionSequenceId = (decimal?)ritemeffectiveVersionSequenceId;
                        }
                        
                    }
                    else if ("target".Equals(r.Value)) 
                    {
                         r.Read();
                        var ritemtargetKey = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("target", context.JsonContext, releationshipEntityRelationship, context));
                        if (ritemtargetKey != null)
                        {
                            releationshipEntityRelationship.TargetEntityKey = (Guid?)ritemtargetKey;
                        }
                        
                    }
                    else if ("targetModel".Equals(r.Value)) 
                    {
                         r.Read();
                        var ritemtarget = context.JsonContext.ReadElementUtil(r, typeof(Core.Model.Entities.Entity), new JsonSerializationContext("targetModel", context.JsonContext, releationshipEntityRelationship, context));
                        if (ritemtarget != null)
                        {
                            releationshipEntityRelationship.TargetEntity = (Core.Model.Entities.Entity)ritemtarget;
                        }
                        
                    }
                    else if ("relationshipType".Equals(r.Value)) 
                    {
                         r.Read();
                        var ritemrelationshipType = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("relationshipType", context.JsonContext, releationshipEntityRelationship, context));
                        if (ritemrelationshipType != null)
                        {
                            releationshipEntityRelationship.RelationshipTypeKey = (Guid?)ritemrelationshipType;
                        }
                        
                    }
                    else if ("relationshipTypeModel".Equals(r.Value)) 
                    {
                         r.Read();
                        var ritemRelationshipType = context.JsonContext.ReadElementUtil(r, typeof(Core.Model.DataTypes.Concept), new JsonSerializationContext("relationshipTypeModel", context.JsonContext, releationshipEntityRelationship, context));
                        if (ritemRelationshipType != null)
                        {
                            releationshipEntityRelationship.RelationshipType = (Core.Model.DataTypes.Concept)ritemRelationshipType;
                        }
                        
                    }
                    else if ("quantity".Equals(r.Value)) 
                    {
                         r.Read();
                        var ritemquantity = context.JsonContext.ReadElementUtil(r, typeof(int?), new JsonSerializationContext("quantity", context.JsonContext, releationshipEntityRelationship, context));
                        if (ritemquantity != null)
                        {
                            releationshipEntityRelationship.Quantity = (int?)ritemquantity;
                        }
                        
                    }
                    else if ("inversionInd".Equals(r.Value)) 
                    {
                         r.Read();
                        // inversionInd is read as a non-nullable bool, unlike the nullable keys
                        // and numbers around it.
                        var ritemInversionInd = context.JsonContext.ReadElementUtil(r, typeof(bool), new JsonSerializationContext("inversionInd", context.JsonContext, releationshipEntityRelationship, context));
                        if (ritemInversionInd != null)
                        {
                            releationshipEntityRelationship.InversionIndicator = (bool)ritemInversionInd;
                        }
                        
                    }
                    else if ("holder".Equals(r.Value)) 
                    {
                         r.Read();
                        var ritemholderKey = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("holder", context.JsonContext, releationshipEntityRelationship, context));
                        if (ritemholderKey != null)
                        {
                            releationshipEntityRelationship.HolderKey = (Guid?)ritemholderKey;
                        }
                        
                    }
                    else if ("holderModel".Equals(r.Value)) 
                    {
                         r.Read();
                        // holderModel is accepted here although Serialize writes only the holder
                        // key.
                        var ritemholder = context.JsonContext.ReadElementUtil(r, typeof(Core.Model.Entities.Entity), new JsonSerializationContext("holderModel", context.JsonContext, releationshipEntityRelationship, context));
                        if (ritemholder != null)
                        {
                            releationshipEntityRelationship.Holder = (Core.Model.Entities.Entity)ritemholder;
                        }
                        
                    }
                    else if ("$type".Equals(r.Value))
                    {
                        // ReadAsString moves to the $type value and returns it as the type name.
                        // The binder resolves that name against the model assembly name given
                        // here.
                        var bindToType = m_binder.BindToType("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString()); // Type data
                        // When $type names EntityRelationship itself, nothing changes and reading
                        // continues in this loop.
                        if (bindToType != typeof(EntityRelationship))
                        {
                            // Otherwise the formatter for the bound type reads the rest of the
                            // object, and its result must cast to EntityRelationship.
                            // CopyObjectData receives both that result and the partly filled
                            // instance, and the subtype result is returned. Properties read before
                            // $type therefore reach the caller only through that call.
                            var rdata = (EntityRelationship)context.JsonContext.GetFormatter(bindToType).Deserialize(r, bindToType, context);
                            ExtensionMethods.CopyObjectData(rdata, releationshipEntityRelationship, true);
                            return rdata;
                        }

                    }
                    else r.Skip(); // skip this property
                    continue; // r.Read() called
                }
                else if (r.TokenType == JsonToken.EndObject && r.Depth == elementDepth)
                    return releationshipEntityRelationship;
                else
                    throw new JsonSerializationException("JSON in invalid state");
            }

            // Reached only when the reader runs out of tokens before the closing brace. The partly
            // filled object is returned without error.
            return releationshipEntityRelationship;
		}

		/// <summary>
		/// From simple value
		/// </summary>
		public object FromSimpleValue(object o)
		{
			// Returns null whatever o is.
			return null;
		}

		/// <summary>
		/// To simple value
		/// </summary>
		public object GetSimpleValue(object o)
		{
			// Returns null whatever o is, so this formatter offers no simple-value form.
			return null;
		}
    }
}
