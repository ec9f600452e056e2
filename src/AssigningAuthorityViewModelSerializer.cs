/*
 * Converts AssigningAuthority instances to and from JSON for the view-model layer. Serialize
 * checks each property in turn, writes it only when the context's ShouldSerialize allows it and
 * the value is present, and leaves the writing to the context's WritePropertyUtil. Deserialize
 * walks the reader token by token. It hands each known property's value to ReadElementUtil with a
 * child context named after that property, and skips any property it does not know. A $type
 * property can hand the whole read to the formatter registered for another type. The simple-value
 * hooks return null.
 */
using Newtonsoft.Json;
using ObveLor.Core.Applets.ViewModel.Json;
using ObveLor.Core.Diagnostics;
using ObveLor.Core.Model;
using ObveLor.Core.Model.DataTypes;
using ObveLor.Core.Model.Map;
using ObveLor.Core.Model.Security;
using ObveLor.Core.Model.Serialization;
using ObveLor.Core.Services;
using System;
using System.Linq;

namespace ObveLor.Core.Model.Json.Formatter
{
    /// <summary>
    /// Json AssigningAuthority view model formatter
    /// </summary>
	public class AssigningAuthorityViewModelSerializer : ObveLor.Core.Applets.ViewModel.Json.IJsonViewModelTypeFormatter
	{
	
        /// <summary>
        /// Handles the specified type
        /// </summary>
        public Type HandlesType { get { return typeof(AssigningAuthority); } }

        /// <summary>
        /// Model binder
        /// </summary>
        private ModelSerializationBinder m_binder = new ModelSerializationBinder();
        /// <summary>
        /// Used only by Serialize, to log a failed cast before it is turned into an
        /// ArgumentException.
        /// </summary>
        private Tracer m_tracer = Tracer.GetTracer(typeof(AssigningAuthorityViewModelSerializer));

        /// <summary>
        /// Serialize the object to the specified JSON stream
        /// </summary>
		public void Serialize(JsonWriter w, IdentifiedData o, JsonSerializationContext context)
		{
			// Without this check a null o would cast cleanly to a null ovm and only fail later, on
			// the first property access.
			if (null == o)
				throw new ArgumentNullException (nameof(o));
			AssigningAuthority ovm = null;
            bool fireReloaded = false;
			try
			{
				// The explicit cast throws InvalidCastException for any IdentifiedData that is not
				// an AssigningAuthority or a subtype of it; the catch logs that and rethrows an
				// ArgumentException naming both the given and the expected type.
				ovm = (AssigningAuthority)o;
			}
			catch (Exception e)
			{
                m_tracer.TraceError("Casting Error: {0}", e);
				throw new ArgumentException (string.Format ("Invalid type {0} provided, expected {1}", o.GetType (), typeof(AssigningAuthority)));
			}
			// Every block below follows one pattern: the context decides whether the named
			// property is wanted, a null value writes nothing, and otherwise WritePropertyUtil
			// emits the name and the value.
			if (context.ShouldSerialize("name"))
			{
				if (ovm.Name == null) {} 
				else
					context.JsonContext.WritePropertyUtil(w, "name", ovm.Name, context, false);
			}
			if (context.ShouldSerialize("domainName"))
			{
				if (ovm.DomainName == null) {} 
				else
					context.JsonContext.WritePropertyUtil(w, "domainName", ovm.DomainName, context, false);
			}
			if (context.ShouldSerialize("description"))
			{
				if (ovm.Description == null) {} 
				else
					context.JsonContext.WritePropertyUtil(w, "description", ovm.Description, context, false);
			}
			if (context.ShouldSerialize("oid"))
			{
				if (ovm.Oid == null) {} 
				else
					context.JsonContext.WritePropertyUtil(w, "oid", ovm.Oid, context, false);
			}
			if (context.ShouldSerialize("url"))
			{
				if (ovm.Url == null) {} 
				else
					context.JsonContext.WritePropertyUtil(w, "url", ovm.Url, context, false);
			}
			if (context.ShouldSerialize("scope"))
			{
				// An empty scope list is treated the same as null, so neither one produces a scope
				// property.
				if (ovm.AuthorityScopeXml == null || ovm.AuthorityScopeXml.Count == 0) {} 
				else
					context.JsonContext.WritePropertyUtil(w, "scope", ovm.AuthorityScopeXml, context, false);
			}
			if (context.ShouldSerialize("assigningDevice"))
			{
				if (ovm.AssigningDeviceKey == null) {} 
				else
					context.JsonContext.WritePropertyUtil(w, "assigningDevice", ovm.AssigningDeviceKey, context, false);
			}
			if (context.ShouldSerialize("validation"))
			{
				if (ovm.ValidationRegex == null) {} 
				else
					context.JsonContext.WritePropertyUtil(w, "validation", ovm.ValidationRegex, context, false);
			}
			if (context.ShouldSerialize("isUnique"))
			{
				// IsUnique has no null check, so whenever it is requested it is written, a false
				// value included.
				context.JsonContext.WritePropertyUtil(w, "isUnique", ovm.IsUnique, context, false);
			}
			if (context.ShouldSerialize("creationTimeModel"))
			{
				// CreationTime is written without a null check; the matching read in Deserialize
				// uses the non-nullable DateTimeOffset type.
				context.JsonContext.WritePropertyUtil(w, "creationTimeModel", ovm.CreationTime, context, false);
			}
			if (context.ShouldSerialize("creationTime"))
			{
				if (ovm.CreationTimeXml == null) {} 
				else
					context.JsonContext.WritePropertyUtil(w, "creationTime", ovm.CreationTimeXml, context, false);
			}
			if (context.ShouldSerialize("obsoletionTimeModel"))
			{
				if (ovm.ObsoletionTime == null) {} 
				else
					context.JsonContext.WritePropertyUtil(w, "obsoletionTimeModel", ovm.ObsoletionTime, context, false);
			}
			if (context.ShouldSerialize("obsoletionTime"))
			{
				if (ovm.ObsoletionTimeXml == null) {} 
				else
					context.JsonContext.WritePropertyUtil(w, "obsoletionTime", ovm.ObsoletionTimeXml, context, false);
			}
			if (context.ShouldSerialize("createdBy"))
			{
				if (ovm.CreatedByKey == null) {} 
				else
					context.JsonContext.WritePropertyUtil(w, "createdBy", ovm.CreatedByKey, context, false);
			}
			if (context.ShouldSerialize("obsoletedBy"))
			{
				if (ovm.ObsoletedByKey == null) {} 
				else
					context.JsonContext.WritePropertyUtil(w, "obsoletedBy", ovm.ObsoletedByKey, context, false);
			}
			if (context.ShouldSerialize("id"))
			{
				if (ovm.Key == null) {} 
				else
					context.JsonContext.WritePropertyUtil(w, "id", ovm.Key, context, false);
			}
            // Adds the authority to the data caching service, when one is registered, only if
            // fireReloaded is set, the object is not in the New load state and it has a key.
            if(fireReloaded && ovm.LoadState != LoadState.New && ovm.Key.HasValue)
                ((IDataCachingService)ApplicationServiceContext.Current.GetService(typeof(IDataCachingService)))?.Add(ovm);
		}
		
		/// <summary>
		/// Returns a new AssigningAuthority filled from the reader's current object, or the subtype
		/// instance produced when a $type property names another type.
		/// </summary>
		public object Deserialize(Newtonsoft.Json.JsonReader r, Type asType, JsonSerializationContext context)
		{
			var retVal = new AssigningAuthority ();
			// Sets the depth at which the closing brace is expected. If the reader sits on
			// StartObject at depth 0, the EndObject is also at depth 0. If the reader is called
			// while on a value inside the object at depth 1, as after a $type redirect, the
			// decrement gives 0, which again matches the closing brace.
			int startDepth = r.Depth;
			if (r.TokenType != JsonToken.StartObject)
				startDepth--;
			// Each pass expects a property name. Any other token ends the loop: either the
			// matching EndObject returns the object, or the method throws.
			while (r.Read())
			{
				if (r.TokenType == Newtonsoft.Json.JsonToken.PropertyName)
				{
					if ("id".Equals (r.Value))
					{
						// Moves from the property name onto its value, so that ReadElementUtil
						// starts at the value token.
						r.Read ();
                        // The child context carries the property name and retVal as the parent, so
                        // nested formatters know where they are in the object.
                        var obj = context.JsonContext.ReadElementUtil(r, typeof (Guid?), new JsonSerializationContext ("id", context.JsonContext, retVal, context));
						// A null result leaves the property at its default instead of overwriting
						// it; the same rule holds for every branch below.
						if (obj != null)
							retVal.Key = (Guid?)obj;
					
					}
					else if ("obsoletedBy".Equals (r.Value))
					{
						r.Read ();
                        var obj = context.JsonContext.ReadElementUtil(r, typeof (Guid?), new JsonSerializationContext ("obsoletedBy", context.JsonContext, retVal, context));
						if (obj != null)
							retVal.ObsoletedByKey = (Guid?)obj;
					
					}
					else if ("createdBy".Equals (r.Value))
					{
						r.Read ();
                        var obj = context.JsonContext.ReadElementUtil(r, typeof (Guid?), new JsonSerializationContext ("createdBy", context.JsonContext, retVal, context));
						if (obj != null)
							retVal.CreatedByKey = (Guid?)obj;
					
					}
					else if ("obsoletedByModel".Equals (r.Value))
					{
						r.Read ();
                        // The createdByModel and obsoletedByModel properties carry full
                        // SecurityUser objects, while createdBy and obsoletedBy carry only keys.
                        var obj = context.JsonContext.ReadElementUtil(r, typeof (SecurityUser), new JsonSerializationContext ("obsoletedByModel", context.JsonContext, retVal, context));
						if (obj != null)
							retVal.ObsoletedBy = (SecurityUser)obj;
					
					}
					else if ("createdByModel".Equals (r.Value))
					{
						r.Read ();
                        var obj = context.JsonContext.ReadElementUtil(r, typeof (SecurityUser), new JsonSerializationContext ("createdByModel", context.JsonContext, retVal, context));
						if (obj != null)
							retVal.CreatedBy = (SecurityUser)obj;
					
					}
					else if ("obsoletionTime".Equals (r.Value))
					{
						r.Read ();
                        // The plain obsoletionTime and creationTime properties are read as strings
                        // into the Xml-backed properties; their Model variants are read as
                        // DateTimeOffset values.
                        var obj = context.JsonContext.ReadElementUtil(r, typeof (string), new JsonSerializationContext ("obsoletionTime", context.JsonContext, retVal, context));
						if (obj != null)
							retVal.ObsoletionTimeXml = (string)obj;
					
					}
					else if ("obsoletionTimeModel".Equals (r.Value))
					{
						r.Read ();
                        var obj = context.JsonContext.ReadElementUtil(r, typeof (DateTimeOffset?), new JsonSerializationContext ("obsoletionTimeModel", context.JsonContext, retVal, context));
						if (obj != null)
							retVal.ObsoletionTime = (DateTimeOffset?)obj;
					
					}
					else if ("creationTime".Equals (r.Value))
					{
						r.Read ();
                        var obj = context.JsonContext.ReadElementUtil(r, typeof (string), new JsonSerializationContext ("creationTime", context.JsonContext, retVal, context));
						if (obj != null)
							retVal.CreationTimeXml = (string)obj;
					
					}
					else if ("creationTimeModel".Equals (r.Value))
					{
						r.Read ();
                        var obj = context.JsonContext.ReadElementUtil(r, typeof (DateTimeOffset), new JsonSerializationContext ("creationTimeModel", context.JsonContext, retVal, context));
						if (obj != null)
							retVal.CreationTime = (DateTimeOffset)obj;
					
					}
					else if ("scopeModel".Equals (r.Value))
					{
						r.Read ();
                        // scopeModel holds a list of Concept objects, whereas scope holds a list
                        // of Guid keys for the same authority scope.
                        var obj = context.JsonContext.ReadElementUtil(r, typeof (System.Collections.Generic.List<Core.Model.DataTypes.Concept>), new JsonSerializationContext ("scopeModel", context.JsonContext, retVal, context));
						if (obj != null)
							retVal.AuthorityScope = (System.Collections.Generic.List<Core.Model.DataTypes.Concept>)obj;
					
					}
					else if ("isUnique".Equals (r.Value))
					{
						r.Read ();
                        var obj = context.JsonContext.ReadElementUtil(r, typeof (bool), new JsonSerializationContext ("isUnique", context.JsonContext, retVal, context));
						if (obj != null)
							retVal.IsUnique = (bool)obj;
					
					}
					else if ("validation".Equals (r.Value))
					{
						r.Read ();
                        var obj = context.JsonContext.ReadElementUtil(r, typeof (string), new JsonSerializationContext ("validation", context.JsonContext, retVal, context));
						if (obj != null)
							retVal.ValidationRegex = (string)obj;
					
					}
					else if ("assigningDevice".Equals (r.Value))
					{
						r.Read ();
                        var obj = context.JsonContext.ReadElementUtil(r, typeof (Guid?), new JsonSerializationContext ("assigningDevice", context.JsonContext, retVal, context));
						if (obj != null)
							retVal.AssigningDeviceKey = (Guid?)obj;
					
					}
					else if ("scope".Equals (r.Value))
					{
						r.Read ();
                        var obj = context.JsonContext.ReadElementUtil(r, typeof (System.Collections.Generic.List<Guid>), new JsonSerializationContext ("scope", context.JsonContext, retVal, context));
						if (obj != null)
							retVal.AuthorityScopeXml = (System.Collections.Generic.List<Guid>)obj;
					
					}
					else if ("url".Equals (r.Value))
					{
						r.Read ();
                        var obj = context.JsonContext.ReadElementUtil(r, typeof (string), new JsonSerializationContext ("url", context.JsonContext, retVal, context));
						if (obj != null)
							retVal.Url = (string)obj;
					
					}
					else if ("oid".Equals (r.Value))
					{
						r.Read ();
                        var obj = context.JsonContext.ReadElementUtil(r, typeof (string), new JsonSerializationContext ("oid", context.JsonContext, retVal, context));
						if (obj != null)
							retVal.Oid = (string)obj;
					
					}
					else if ("description".Equals (r.Value))
					{
						r.Read ();
                        var obj = context.JsonContext.ReadElementUtil(r, typeof (string), new JsonSerializationContext ("description", context.JsonContext, retVal, context));
						if (obj != null)
							retVal.Description = (string)obj;
					
					}
					else if ("domainName".Equals (r.Value))
					{
						r.Read ();
                        var obj = context.JsonContext.ReadElementUtil(r, typeof (string), new JsonSerializationContext ("domainName", context.JsonContext, retVal, context));
						if (obj != null)
							retVal.DomainName = (string)obj;
					
					}
					else if ("name".Equals (r.Value))
					{
						r.Read ();
                        var obj = context.JsonContext.ReadElementUtil(r, typeof (string), new JsonSerializationContext ("name", context.JsonContext, retVal, context));
						if (obj != null)
							retVal.Name = (string)obj;
					
					}
					else if ("$type".Equals (r.Value))
					{
						// ReadAsString moves the reader onto the $type value and returns it, and
						// the binder resolves that name against the model assembly. When the
						// result is this same type, the loop simply goes on to the next property.
						var type = m_binder.BindToType ("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString ());
						// Attempt to create
						if (type != typeof(AssigningAuthority))
						{
							// For a different type, the formatter registered for that type reads
							// the rest of this object from the current position; its result must
							// be castable to AssigningAuthority.
							var rretVal = (AssigningAuthority)context.JsonContext.GetFormatter (type).Deserialize (r, type, context);
							// Properties that came before $type were read into retVal, so both
							// objects are passed to CopyObjectData before the subtype instance is
							// returned.
							ExtensionMethods.CopyObjectData (rretVal, retVal, true);
							return rretVal;
						}
					}
					else
						r.Skip ();
				
				}
				else
				{
					// An EndObject at any other depth, or any token that is not a property name,
					// means the reader is misaligned, and the read stops with an exception.
					if (r.TokenType == JsonToken.EndObject && r.Depth == startDepth)
						return retVal;
					else
						throw new JsonSerializationException ("JSON in invalid state");
				}
			}
			// Reached only when the reader runs out of tokens before the closing brace; the partly
			// filled object is returned.
			return retVal;
		
		}

        /// <summary>
        /// From simple value (nothing)
        /// </summary>
        public object FromSimpleValue(object o)
        {
            // This type has no simple-value form, so converting from a simple value yields null.
            return null;
        }

        /// <summary>
        /// Get simple (nothing) value
        /// </summary>
        public object GetSimpleValue(object o)
        {
            // Likewise null, so this type is always written as a full object.
            return null;
        }
    }
}
