/*
 * Converts EntityAddress objects to and from the JSON view model. Serialize writes the address
 * use, as a concept and as a key, and its components, version sequence numbers, modification time,
 * source and id, each only when the context allows. It force-loads the use concept or the
 * component list when they are absent and re-caches the address if either was loaded. Deserialize
 * reads properties into a new address, taking the component array as a list, and redirects to
 * another formatter when $type names a different type.
 */
using Newtonsoft.Json;
using ObveLor.Core.Applets.ViewModel.Json;
using ObveLor.Core.Diagnostics;
using ObveLor.Core.Model.Attributes;
using ObveLor.Core.Model.Constants;
using ObveLor.Core.Model.Entities;
using ObveLor.Core.Model.Roles;
using ObveLor.Core.Model.Serialization;
using ObveLor.Core.Model.Security;
using ObveLor.Core.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace ObveLor.Core.Model.Json.Formatter
{
    /// <summary>
    /// Represents an EntityAddress Serializer
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class EntityAddressViewModelSerializer : IJsonViewModelTypeFormatter
    {

        /// <summary>
        /// Gets the binder
        /// </summary>
        private ModelSerializationBinder m_binder = new ModelSerializationBinder();

        // Trace source
        private Core.Diagnostics.Tracer m_tracer = Core.Diagnostics.Tracer.GetTracer(typeof(EntityAddressViewModelSerializer));


        /// <summary>
        /// Handles the specified type
        /// </summary>
        public Type HandlesType
        {
            get
            {
                // Names EntityAddress as the type this formatter handles; Serialize casts to it
                // and Deserialize builds it.
                return typeof(EntityAddress);

            }
        }


        /// <summary>
        /// Serializes an EntityAddress to JSON
        /// </summary>
        public void Serialize(JsonWriter w, IdentifiedData o, JsonSerializationContext context)
        {
			// Null is rejected up front, so only a non-null object of the wrong type can reach the
			// catch below.
			if (null == o)
				throw new ArgumentNullException(nameof(o));

            EntityAddress data = null;
            JsonSerializationContext childContext = null;
            // updated turns true only when the use concept or the component list is loaded here;
            // it gates the re-caching step at the end.
            bool updated = false;
            // Sanity checking
            try
            {
                // A non-EntityAddress object makes the cast throw; the catch logs it and rethrows
                // an ArgumentException naming the given and expected types.
                data = (EntityAddress)o;
            }
            catch (Exception e)
            {
                this.m_tracer.TraceError("Casting Error: {0}", e);
                throw new ArgumentException(string.Format("Invalid type {0} provided, expected {1}", o.GetType(), typeof(EntityAddress)));
            }

            {

                // The concept and its key are handled by separate checks, so output can contain
                // useModel, use, both or neither, depending on the context.
                if (context.ShouldSerialize("useModel"))
                {
                    // Get the property
                    if (data.AddressUse == null)
                    {
                        // Force-loading needs the address's own key and the context's consent for
                        // useModel; the concept itself is then looked up by AddressUseKey and
                        // attached to the address.
                        if (data.Key.HasValue && context.ShouldForceLoad("useModel", data.Key.Value))
                        {
                            var related = context.JsonContext.LoadRelated<Core.Model.DataTypes.Concept>(data.AddressUseKey);
                            if (related != null)
                            {
                                data.AddressUse = related;
                                updated = true;
                                context.JsonContext.WritePropertyUtil(w, "useModel", data.AddressUse, context, lockGraph: false);
                            }
                            else
                            {
                                // A failed concept load records a miss for useModel under the
                                // address key and writes nothing for that property.
                                context.RegisterMissTarget("useModel", data.Key.Value);
                            }
                        }
                    }
                    else
                        context.JsonContext.WritePropertyUtil(w, "useModel", data.AddressUse, context, lockGraph: false);
                }
                if (context.ShouldSerialize("use"))
                {
					// Skip serialization of this if the value is null
					if (data.AddressUseKey.HasValue)
                        context.JsonContext.WritePropertyUtil(w, "use", data.AddressUseKey, context, lockGraph: false);
                }
                // An empty list is treated like a missing one, so an address with zero components
                // triggers a load attempt when the context allows it.
                if (context.ShouldSerialize("component"))
                {
                    // Get the property
                    if (data.Component == null || data.Component.Count == 0)
                    {
                        if (data.Key.HasValue && context.ShouldForceLoad("component", data.Key.Value))
                        {
                            // Components are loaded by the address's own key and copied into a new
                            // List. A result with zero items counts as a miss and writes nothing;
                            // otherwise the list replaces Component and is written.
                            var related = new List<Core.Model.Entities.EntityAddressComponent>(context.JsonContext.LoadCollection<Core.Model.Entities.EntityAddressComponent>(data.Key.Value)); if (related.Count > 0)
                            {
                                data.Component = related;
                                updated = true;
                                context.JsonContext.WritePropertyUtil(w, "component", data.Component, context, lockGraph: false);
                            }
                            else
                            {
                                context.RegisterMissTarget("component", data.Key.Value);
                            }
                        }
                    }
                    else
                        context.JsonContext.WritePropertyUtil(w, "component", data.Component, context, lockGraph: false);
                }

            }

            // Version sequence numbers are decimals from the versioned association and are written
            // only when present.
            if (context.ShouldSerialize("effectiveVersionSequence"))
            {
				// Skip serialization of this if the value is null
				if (data.EffectiveVersionSequenceId.HasValue)
                    context.JsonContext.WritePropertyUtil(w, "effectiveVersionSequence", data.EffectiveVersionSequenceId, context, lockGraph: false);
            }
            if (context.ShouldSerialize("obsoleteVersionSequence"))
            {
				// Skip serialization of this if the value is null
				if (data.ObsoleteVersionSequenceId.HasValue)
                    context.JsonContext.WritePropertyUtil(w, "obsoleteVersionSequence", data.ObsoleteVersionSequenceId, context, lockGraph: false);
            }
            if (context.ShouldSerialize("modifiedOn"))
            {
                // modifiedOn has no presence check and is written whenever the context allows it.
                context.JsonContext.WritePropertyUtil(w, "modifiedOn", data.ModifiedOn, context, lockGraph: false);
            }
            if (context.ShouldSerialize("source"))
            {
				// Skip serialization of this if the value is null
				if (data.SourceEntityKey.HasValue)
                    context.JsonContext.WritePropertyUtil(w, "source", data.SourceEntityKey, context, lockGraph: false);
            }
            if (context.ShouldSerialize("id"))
            {
				// Skip serialization of this if the value is null
				if (data.Key.HasValue)
                    context.JsonContext.WritePropertyUtil(w, "id", data.Key, context, lockGraph: false);
            }
            // Re-caching requires that a load changed the address, that its LoadState is not None
            // and that it has a key; a missing caching service is simply skipped.
            if (updated && (data.LoadState != LoadState.None) && data.Key.HasValue)
            {
                var cache = ApplicationServiceContext.Current.GetService(typeof(IDataCachingService)) as IDataCachingService;
                cache?.Add(data);

            }
        }

        /// <summary>
		/// Deserializes a EntityAddress
		/// </summary>
		public object Deserialize(JsonReader r, Type asType, JsonSerializationContext context)
        {
            EntityAddress retVal = new EntityAddress();
            // startDepth marks where this object's EndObject will appear. It is the current depth
            // on StartObject, and one less when entered from a $type redirect while sitting on the
            // $type value.
            int startDepth = r.Depth;
            if (r.TokenType != JsonToken.StartObject)
                startDepth = startDepth - 1;
            // Each pass handles a property name or the matching closing brace; any other token at
            // this point throws JsonSerializationException.
            while (r.Read())
            {
                if (r.TokenType == JsonToken.PropertyName)
                {
                    if ("id".Equals(r.Value))
					{
						// Read steps onto the value, which ReadElementUtil converts under a child
						// context named for the property with the address as parent.
						r.Read();
                        var tmpValue = (Guid?)context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("id", context.JsonContext, retVal, context));
                        if (tmpValue != null) retVal.Key = (Guid?)tmpValue;
					}
					else
					if ("sourceModel".Equals(r.Value))
					{
						r.Read();
                        var tmpValue = (Core.Model.Entities.Entity)context.JsonContext.ReadElementUtil(r, typeof(Core.Model.Entities.Entity), new JsonSerializationContext("sourceModel", context.JsonContext, retVal, context));
                        // Here the source is typed as Entity through Association<Entity>, while
                        // the component formatter uses EntityAddress as its source type.
                        if (tmpValue != null) ((Association<Core.Model.Entities.Entity>)retVal).SourceEntity = (Core.Model.Entities.Entity)tmpValue;
					}
					else
					if ("source".Equals(r.Value))
					{
						r.Read();
                        var tmpValue = (Guid?)context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("source", context.JsonContext, retVal, context));
                        if (tmpValue != null) ((Association<Core.Model.Entities.Entity>)retVal).SourceEntityKey = (Guid?)tmpValue;
					}
					else
					if ("obsoleteVersionSequence".Equals(r.Value))
					{
						r.Read();
                        // Sequence ids are read as nullable decimals and set through the
                        // VersionedAssociation<Entity> base; a null result leaves them unset.
                        var tmpValue = (decimal?)context.JsonContext.ReadElementUtil(r, typeof(decimal?), new JsonSerializationContext("obsoleteVersionSequence", context.JsonContext, retVal, context));
                        if (tmpValue != null) ((VersionedAssociation<Core.Model.Entities.Entity>)retVal).ObsoleteVersionSequenceId = (decimal?)tmpValue;
					}
					else
					if ("effectiveVersionSequence".Equals(r.Value))
					{
						r.Read();
                        var tmpValue = (decimal?)context.JsonContext.ReadElementUtil(r, typeof(decimal?), new JsonSerializationContext("effectiveVersionSequence", context.JsonContext, retVal, context));
                        if (tmpValue != null) ((VersionedAssociation<Core.Model.Entities.Entity>)retVal).EffectiveVersionSequenceId = (decimal?)tmpValue;
					}
					else
					if ("component".Equals(r.Value))
					{
						r.Read();
                        // The whole component array is read in one call as a List of
                        // EntityAddressComponent, and it replaces Component only when the result
                        // is not null.
                        var tmpValue = (List<Core.Model.Entities.EntityAddressComponent>)context.JsonContext.ReadElementUtil(r, typeof(List<Core.Model.Entities.EntityAddressComponent>), new JsonSerializationContext("component", context.JsonContext, retVal, context));
                        if (tmpValue != null) retVal.Component = (List<Core.Model.Entities.EntityAddressComponent>)tmpValue;
					}
					else
					if ("use".Equals(r.Value))
					{
						r.Read();
                        var tmpValue = (Guid?)context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("use", context.JsonContext, retVal, context));
                        if (tmpValue != null) retVal.AddressUseKey = (Guid?)tmpValue;
					}
					else
					if ("useModel".Equals(r.Value))
					{
						r.Read();
                        var tmpValue = (Core.Model.DataTypes.Concept)context.JsonContext.ReadElementUtil(r, typeof(Core.Model.DataTypes.Concept), new JsonSerializationContext("useModel", context.JsonContext, retVal, context));
                        if (tmpValue != null) retVal.AddressUse = (Core.Model.DataTypes.Concept)tmpValue;
					}
					else
					if ("$type".Equals(r.Value))
					{
						// ReadAsString moves onto the $type value, which the binder resolves
						// against the given model assembly name; a $type of EntityAddress itself
						// leaves reading in this loop.
						Type impliedType = m_binder.BindToType("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString());
						if (impliedType != typeof(Core.Model.Entities.EntityAddress))
						{
							// Another type's formatter continues reading this same object from the
							// $type value onward, and its result must cast to EntityAddress.
							// CopyObjectData then receives the address read so far, so earlier
							// properties are passed on.
							var retValType = (Core.Model.Entities.EntityAddress)context.JsonContext.GetFormatter(impliedType).Deserialize(r, impliedType, context);
							retValType.CopyObjectData(retVal, true);
							return retValType;
						}
					}
					else
						r.Skip();
				}
                else if (r.TokenType == JsonToken.EndObject && r.Depth == startDepth)
                    return retVal;
				else
					throw new JsonSerializationException("JSON in invalid state");
            }
			// Reached only when the reader ends before the closing brace; the partly filled
			// address is returned rather than an error.
			return retVal;
		}

		/// <summary>
		/// Process the object from a simple value
		/// </summary>
		public object FromSimpleValue(object o)
        {
			// An address has no simple-value form: null is returned for every input.
			return null;
		}

		/// <summary>
		/// Gets the simple value of the object
		/// </summary>
		public object GetSimpleValue(object o)
		{
			// Likewise no simple value is produced, and null is returned for any address or other
			// input.
			return null;
		}

}

}
