/*
 * Converts EntityAddressComponent objects to and from the JSON view model. Serialize writes each
 * property that the context allows. It loads the component type concept on demand and re-caches
 * the object if anything was loaded. Deserialize walks the reader's tokens into a new instance and
 * hands off to another formatter when a $type property names a different type. FromSimpleValue and
 * GetSimpleValue map a component to and from its Value string alone.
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
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace ObveLor.Core.Model.Json.Formatter
{
    /// <summary>
    /// Represents an AddressComponent Serializer
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class AddressComponentViewModelSerializer : IJsonViewModelTypeFormatter
    {

        /// <summary>
        /// Gets the binder
        /// </summary>
        private ModelSerializationBinder m_binder = new ModelSerializationBinder();

        // Trace source
        private Core.Diagnostics.Tracer m_tracer = Core.Diagnostics.Tracer.GetTracer(typeof(AddressComponentViewModelSerializer));


        /// <summary>
        /// Handles the specified type
        /// </summary>
        public Type HandlesType
        {
            get
            {
                // Names EntityAddressComponent as the type this formatter works with; Serialize
                // casts to this type and Deserialize builds it.
                return typeof(EntityAddressComponent);

            }
        }


        /// <summary>
        /// Serializes an AddressComponent to JSON
        /// </summary>
        public void Serialize(JsonWriter w, IdentifiedData o, JsonSerializationContext context)
        {
			// Null is rejected before the cast, so the cast below never yields a null object.
			if (null == o)
				throw new ArgumentNullException(nameof(o));

            EntityAddressComponent data = null;
            JsonSerializationContext childContext = null;
            // updated becomes true only when a related concept is loaded during this call, and it
            // decides whether the object is re-cached at the end.
            bool updated = false;
            // Sanity checking
            try
            {
                // The cast throws for any object that is not an EntityAddressComponent; the catch
                // logs the error and rethrows it as an ArgumentException naming both the given and
                // the expected type.
                data = (EntityAddressComponent)o;
            }
            catch (Exception e)
            {
                this.m_tracer.TraceError("Casting Error: {0}", e);
                throw new ArgumentException(string.Format("Invalid type {0} provided, expected {1}", o.GetType(), typeof(EntityAddressComponent)));
            }

            {

                // Each property is written only when the context's ShouldSerialize allows that
                // name, so a context can limit output to a subset of properties.
                if (context.ShouldSerialize("type"))
                {
					// Skip serialization of this if the value is null
					if (data.ComponentTypeKey.HasValue)
                        context.JsonContext.WritePropertyUtil(w, "type", data.ComponentTypeKey, context, lockGraph: false);
                }
                if (context.ShouldSerialize("typeModel"))
                {
                    // Get the property
                    if (data.ComponentType == null)
                    {
                        // The concept is fetched only when it is not already attached, the
                        // component itself has a key, and the context asks to force-load typeModel
                        // for that key; otherwise nothing is written for typeModel.
                        if (data.Key.HasValue && context.ShouldForceLoad("typeModel", data.Key.Value))
                        {
                            // The lookup uses ComponentTypeKey, while the force-load check above
                            // uses the component's own Key. The loaded concept is attached to the
                            // object, so a later serialization of the same instance finds it
                            // present.
                            var related = context.JsonContext.LoadRelated<Core.Model.DataTypes.Concept>(data.ComponentTypeKey);
                            if (related != null)
                            {
                                data.ComponentType = related;
                                updated = true;
                                context.JsonContext.WritePropertyUtil(w, "typeModel", data.ComponentType, context, lockGraph: false);
                            }
                            else
                            {
                                // When the load returns null, the miss is recorded against the
                                // property name and this component's key, and no typeModel
                                // property is written.
                                context.RegisterMissTarget("typeModel", data.Key.Value);
                            }
                        }
                    }
                    else
                        context.JsonContext.WritePropertyUtil(w, "typeModel", data.ComponentType, context, lockGraph: false);
                }
                if (context.ShouldSerialize("value"))
                {
					// Skip serialization of this if the value is null
					if (null != data.Value)
                        context.JsonContext.WritePropertyUtil(w, "value", data.Value, context, lockGraph: false);
                }

            }

            if (context.ShouldSerialize("modifiedOn"))
            {
                // Unlike the keyed properties, modifiedOn has no presence check and is written
                // whenever the context allows it.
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
            // Caching happens only after a force-load changed the object, its LoadState is not
            // None and it has a key; if no IDataCachingService is registered, the null-conditional
            // call does nothing.
            if (updated && (data.LoadState != LoadState.None) && data.Key.HasValue)
            {
                var cache = ApplicationServiceContext.Current.GetService(typeof(IDataCachingService)) as IDataCachingService;
                cache?.Add(data);

            }
        }

        /// <summary>
		/// Deserializes a EntityAddressComponent
		/// </summary>
		public object Deserialize(JsonReader r, Type asType, JsonSerializationContext context)
        {
            EntityAddressComponent retVal = new EntityAddressComponent();
            // startDepth is the depth at which this object's closing EndObject will appear. On
            // StartObject that token has the same depth as its EndObject. When entered from
            // another formatter's $type branch, the reader sits on the $type value one level
            // deeper, so one is subtracted.
            int startDepth = r.Depth;
            if (r.TokenType != JsonToken.StartObject)
                startDepth = startDepth - 1;
            // Each pass handles one property name or the closing brace at startDepth; any other
            // token reaching this point throws.
            while (r.Read())
            {
                if (r.TokenType == JsonToken.PropertyName)
                {
                    if ("id".Equals(r.Value))
					{
						// Read moves from the property name onto its value before ReadElementUtil
						// converts it; the child context carries the property name and the object
						// being built.
						r.Read();
                        var tmpValue = (Guid?)context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("id", context.JsonContext, retVal, context));
                        // A null result leaves the new object's property at its default.
                        if (tmpValue != null) retVal.Key = (Guid?)tmpValue;
					}
					else
					if ("sourceModel".Equals(r.Value))
					{
						r.Read();
                        var tmpValue = (Core.Model.Entities.EntityAddress)context.JsonContext.ReadElementUtil(r, typeof(Core.Model.Entities.EntityAddress), new JsonSerializationContext("sourceModel", context.JsonContext, retVal, context));
                        // SourceEntity and SourceEntityKey are set through the
                        // Association<EntityAddress> base type.
                        if (tmpValue != null) ((Association<Core.Model.Entities.EntityAddress>)retVal).SourceEntity = (Core.Model.Entities.EntityAddress)tmpValue;
					}
					else
					if ("source".Equals(r.Value))
					{
						r.Read();
                        var tmpValue = (Guid?)context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("source", context.JsonContext, retVal, context));
                        if (tmpValue != null) ((Association<Core.Model.Entities.EntityAddress>)retVal).SourceEntityKey = (Guid?)tmpValue;
					}
					else
					if ("value".Equals(r.Value))
					{
						r.Read();
                        var tmpValue = (string)context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("value", context.JsonContext, retVal, context));
                        if (tmpValue != null) retVal.Value = (string)tmpValue;
					}
					else
					if ("typeModel".Equals(r.Value))
					{
						r.Read();
                        var tmpValue = (Core.Model.DataTypes.Concept)context.JsonContext.ReadElementUtil(r, typeof(Core.Model.DataTypes.Concept), new JsonSerializationContext("typeModel", context.JsonContext, retVal, context));
                        if (tmpValue != null) retVal.ComponentType = (Core.Model.DataTypes.Concept)tmpValue;
					}
					else
					if ("type".Equals(r.Value))
					{
						r.Read();
                        var tmpValue = (Guid?)context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("type", context.JsonContext, retVal, context));
                        if (tmpValue != null) retVal.ComponentTypeKey = (Guid?)tmpValue;
					}
					else
					if ("$type".Equals(r.Value))
					{
						// ReadAsString advances onto the $type value, and the binder resolves that
						// name against the given model assembly name.
						Type impliedType = m_binder.BindToType("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString());
						// A $type naming EntityAddressComponent itself changes nothing, and
						// reading continues in this loop.
						if (impliedType != typeof(Core.Model.Entities.EntityAddressComponent))
						{
							// For any other type, that type's formatter reads the rest of this
							// same object from the $type value onward, and its result must cast to
							// EntityAddressComponent. CopyObjectData then receives the object read
							// so far, so properties that came before $type are passed to it.
							var retValType = (Core.Model.Entities.EntityAddressComponent)context.JsonContext.GetFormatter(impliedType).Deserialize(r, impliedType, context);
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
			// Reached only if the reader runs out of tokens before the closing brace; the partly
			// filled object is returned rather than an error.
			return retVal;
		}

		/// <summary>
		/// Process the object from a simple value
		/// </summary>
		public object FromSimpleValue(object o)
        {
            String s = null;
            // A null input maps to null, not to an empty component.
            if (null == o) return null;
            // Any non-null value becomes its ToString text; for example, the integer 42 yields a
            // component whose Value is "42" and whose other properties are unset.
            try { s = o.ToString(); }
            catch (Exception e)
            {
                // If ToString throws, the error is logged and null is returned instead of
                // propagating.
                this.m_tracer.TraceError("Casting Error: {0}", e);
                return null;
            }
            return new Core.Model.Entities.EntityAddressComponent() { Value = s };
		}

		/// <summary>
		/// Gets the simple value of the object
		/// </summary>
		public object GetSimpleValue(object o)
		{
            if (null == o) return null;
            Core.Model.Entities.EntityAddressComponent data = null;
            // Any other type makes the cast throw; the error is logged and null is returned, so
            // callers cannot tell this case from a null input or a null Value.
            try { data = (Core.Model.Entities.EntityAddressComponent)o; }
            catch (Exception e)
            {
                this.m_tracer.TraceError("Casting Error: {0}", e);
                return null;
            }

            // Only Value is returned, and type, key and source are dropped, so passing the result
            // back to FromSimpleValue rebuilds a component with Value alone.
            return data.Value;
		}

}

}
