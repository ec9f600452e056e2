/*
 * Converts PlaceService instances to and from JSON for the view-model layer. It uses the same
 * pattern of per-property ShouldSerialize checks, ReadElementUtil-based reading and $type
 * redirection as the AssigningAuthority formatter. Serialize can also fetch the service concept on
 * demand. When only its key is known and the context asks for a forced load, the concept is
 * loaded, attached to the object and written, and the object is then offered to the data caching
 * service. A failed load is recorded on the context as a miss.
 */
using Newtonsoft.Json;
using ObveLor.Core.Applets.ViewModel.Json;
using ObveLor.Core.Diagnostics;
using ObveLor.Core.Model;
using ObveLor.Core.Model.Entities;
using ObveLor.Core.Model.Map;
using ObveLor.Core.Model.Serialization;
using ObveLor.Core.Services;
using System;
using System.Linq;

namespace ObveLor.Core.Model.Json.Formatter
{
    /// <summary>
    /// Json PlaceService view model formatter
    /// </summary>
	public class PlaceServiceViewModelSerializer : ObveLor.Core.Applets.ViewModel.Json.IJsonViewModelTypeFormatter
	{
	
        /// <summary>
        /// Handles the specified type
        /// </summary>
        public Type HandlesType { get { return typeof(PlaceService); } }

        /// <summary>
        /// Model binder
        /// </summary>
        private ModelSerializationBinder m_binder = new ModelSerializationBinder();
        /// <summary>
        /// Used only by Serialize, to log a failed cast before it is turned into an
        /// ArgumentException.
        /// </summary>
        private Tracer m_tracer = Tracer.GetTracer(typeof(PlaceServiceViewModelSerializer));

        /// <summary>
        /// Serialize the object to the specified JSON stream
        /// </summary>
		public void Serialize(JsonWriter w, IdentifiedData o, JsonSerializationContext context)
		{
			// Without this check a null o would cast cleanly to a null ovm and only fail later, on
			// the first property access.
			if (null == o)
				throw new ArgumentNullException (nameof(o));
			PlaceService ovm = null;
            // Set only when a related concept is loaded during this call; at the end, it decides
            // whether the object goes to the cache.
            bool fireReloaded = false;
			try
			{
				// A type that is not a PlaceService makes the cast throw; the catch logs it and
				// rethrows an ArgumentException naming both types.
				ovm = (PlaceService)o;
			}
			catch (Exception e)
			{
                m_tracer.TraceError("Casting Error: {0}", e);
				throw new ArgumentException (string.Format ("Invalid type {0} provided, expected {1}", o.GetType (), typeof(PlaceService)));
			}
			// The full concept is written when it is already attached. Otherwise the context may
			// ask for it to be loaded by key, which needs the service's own key to record the
			// request.
			if (context.ShouldSerialize("serviceConceptModel"))
			{
				if (null == ovm.ServiceConcept)
				{
					if (ovm.Key.HasValue && context.ShouldForceLoad("serviceConceptModel", ovm.Key.Value))
					{
						// The lookup uses ServiceConceptKey, so a null key leaves nothing to load
						// and leads to a recorded miss.
						var related = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept>(ovm.ServiceConceptKey);
						if (null != related)
						{
							// The loaded concept is kept on the object, so the caching step at the
							// end stores the enriched instance.
							ovm.ServiceConcept = related;
                            fireReloaded = true;
							context.JsonContext.WritePropertyUtil(w, "serviceConceptModel", ovm.ServiceConcept, context, false);
						}
						else
							context.RegisterMissTarget("serviceConceptModel", ovm.Key.Value);
					}
				}
				else
					context.JsonContext.WritePropertyUtil(w, "serviceConceptModel", ovm.ServiceConcept, context, false);
			}
			// The key is written separately from the model above, so a consumer can get both, or
			// either one, depending on the context.
			if (context.ShouldSerialize("serviceConcept"))
			{
				if (ovm.ServiceConceptKey == null) {} 
				else
					context.JsonContext.WritePropertyUtil(w, "serviceConcept", ovm.ServiceConceptKey, context, false);
			}
			if (context.ShouldSerialize("schedule"))
			{
				if (ovm.ServiceSchedule == null) {} 
				else
					context.JsonContext.WritePropertyUtil(w, "schedule", ovm.ServiceSchedule, context, false);
			}
			if (context.ShouldSerialize("effectiveVersionSequence"))
			{
				if (ovm.EffectiveVersionSequenceId == null) {} 
				else
					context.JsonContext.WritePropertyUtil(w, "effectiveVersionSequence", ovm.EffectiveVersionSequenceId, context, false);
			}
			if (context.ShouldSerialize("obsoleteVersionSequence"))
			{
				if (ovm.ObsoleteVersionSequenceId == null) {} 
				else
					context.JsonContext.WritePropertyUtil(w, "obsoleteVersionSequence", ovm.ObsoleteVersionSequenceId, context, false);
			}
			// ModifiedOn is written whenever it is requested, with no null check.
			if (context.ShouldSerialize("modifiedOn"))
			{
				context.JsonContext.WritePropertyUtil(w, "modifiedOn", ovm.ModifiedOn, context, false);
			}
			if (context.ShouldSerialize("source"))
			{
				if (ovm.SourceEntityKey == null) {} 
				else
					context.JsonContext.WritePropertyUtil(w, "source", ovm.SourceEntityKey, context, false);
			}
			if (context.ShouldSerialize("id"))
			{
				if (ovm.Key == null) {} 
				else
					context.JsonContext.WritePropertyUtil(w, "id", ovm.Key, context, false);
			}
            // The object is offered to the caching service only when something was loaded in this
            // call, the object is not New and it has a key; if no caching service is registered,
            // the null-conditional call skips the step.
            if(fireReloaded && ovm.LoadState != LoadState.New && ovm.Key.HasValue)
                ((IDataCachingService)ApplicationServiceContext.Current.GetService(typeof(IDataCachingService)))?.Add(ovm);
		}
		
		/// <summary>
		/// Returns a new PlaceService filled from the reader's current object, or the subtype
		/// instance when a $type property names another type.
		/// </summary>
		public object Deserialize(Newtonsoft.Json.JsonReader r, Type asType, JsonSerializationContext context)
		{
			var retVal = new PlaceService ();
			// Sets the depth at which the closing brace is expected. From StartObject at depth 0,
			// the EndObject is also at depth 0; from a value inside the object at depth 1, the
			// decrement gives 0.
			int startDepth = r.Depth;
			if (r.TokenType != JsonToken.StartObject)
				startDepth--;
			while (r.Read())
			{
				if (r.TokenType == Newtonsoft.Json.JsonToken.PropertyName)
				{
					if ("id".Equals (r.Value))
					{
						// Moves onto the value so that ReadElementUtil starts at the value token;
						// a null result leaves the property unchanged, as in every branch below.
						r.Read ();
                        var obj = context.JsonContext.ReadElementUtil(r, typeof (Guid?), new JsonSerializationContext ("id", context.JsonContext, retVal, context));
						if (obj != null)
							retVal.Key = (Guid?)obj;
					
					}
					else if ("sourceModel".Equals (r.Value))
					{
						r.Read ();
                        // sourceModel carries the full Entity, while source carries only its key.
                        var obj = context.JsonContext.ReadElementUtil(r, typeof (Entity), new JsonSerializationContext ("sourceModel", context.JsonContext, retVal, context));
						if (obj != null)
							retVal.SourceEntity = (Entity)obj;
					
					}
					else if ("source".Equals (r.Value))
					{
						r.Read ();
                        var obj = context.JsonContext.ReadElementUtil(r, typeof (Guid?), new JsonSerializationContext ("source", context.JsonContext, retVal, context));
						if (obj != null)
							retVal.SourceEntityKey = (Guid?)obj;
					
					}
					else if ("obsoleteVersionSequence".Equals (r.Value))
					{
						r.Read ();
                        // Version sequence ids are read as nullable decimal values.
                        var obj = context.JsonContext.ReadElementUtil(r, typeof (decimal?), new JsonSerializationContext ("obsoleteVersionSequence", context.JsonContext, retVal, context));
						if (obj != null)
							retVal.ObsoleteVersionSequenceId = (decimal?)obj;
					
					}
					else if ("effectiveVersionSequence".Equals (r.Value))
					{
						r.Read ();
                        var obj = context.JsonContext.ReadElementUtil(r, typeof (decimal?), new JsonSerializationContext ("effectiveVersionSequence", context.JsonContext, retVal, context));
						if (obj != null)
							retVal.EffectiveVersionSequenceId = (decimal?)obj;
					
					}
					else if ("schedule".Equals (r.Value))
					{
						r.Read ();
                        // The schedule is read without a target type and then cast to string.
                        var obj = context.JsonContext.ReadElementUtil(r, typeof (object), new JsonSerializationContext ("schedule", context.JsonContext, retVal, context));
						if (obj != null)
							retVal.ServiceSchedule = (string)obj;
					
					}
					else if ("serviceConcept".Equals (r.Value))
					{
						r.Read ();
                        var obj = context.JsonContext.ReadElementUtil(r, typeof (Guid?), new JsonSerializationContext ("serviceConcept", context.JsonContext, retVal, context));
						if (obj != null)
							retVal.ServiceConceptKey = (Guid?)obj;
					
					}
					else if ("serviceConceptModel".Equals (r.Value))
					{
						r.Read ();
                        var obj = context.JsonContext.ReadElementUtil(r, typeof (Core.Model.DataTypes.Concept), new JsonSerializationContext ("serviceConceptModel", context.JsonContext, retVal, context));
						if (obj != null)
							retVal.ServiceConcept = (Core.Model.DataTypes.Concept)obj;
					
					}
					else if ("$type".Equals (r.Value))
					{
						// ReadAsString moves the reader onto the $type value. A name that resolves
						// to PlaceService itself just lets the loop continue.
						var type = m_binder.BindToType ("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString ());
						// Attempt to create
						if (type != typeof(PlaceService))
						{
							// The other type's formatter reads the rest of the object; its result
							// is then passed, together with retVal, to CopyObjectData and returned
							// in place of retVal.
							var rretVal = (PlaceService)context.JsonContext.GetFormatter (type).Deserialize (r, type, context);
							ExtensionMethods.CopyObjectData (rretVal, retVal, true);
							return rretVal;
						}
					}
					else
						r.Skip ();
				
				}
				else
				{
					// Only the EndObject at the starting depth ends the read normally; any other
					// token that is not a property name throws.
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
            // Likewise null, so a PlaceService is always written as a full object.
            return null;
        }
    }
}
