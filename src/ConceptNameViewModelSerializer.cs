/*
 * Writes a concept name to JSON and reads it back, with the JSON `value` property standing for the
 * model's Name. Serialize writes each property the context allows. If the phonetic algorithm
 * object is missing, Serialize can load it by key, and a successful load sends the object to a
 * caching service when one is registered. Deserialize walks the reader's tokens to the object's
 * closing brace and defers to another formatter when `$type` names a different type.
 * GetSimpleValue and FromSimpleValue let a bare string stand for a name.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using ObveLor.Core.Model;
using ObveLor.Core.Model.Constants;
using ObveLor.Core.Applets.ViewModel;
using ObveLor.Core.Applets.ViewModel.Json;
using ObveLor.Core.Model.Serialization;
using TModel = ObveLor.Core.Model.DataTypes.ConceptName;
using ObveLor.Core.Diagnostics;
using ObveLor.Core.Model.DataTypes;

namespace ObveLor.Core.Model.Json.Formatter
{
	/// <summary>
	/// ViewModel serializer for the view model type
	/// </summary>
	public class ConceptNameViewModelSerializer : IJsonViewModelTypeFormatter
	{
		// Serialization binder
		private ModelSerializationBinder m_binder = new ModelSerializationBinder ();
		// Tracer
		private Tracer m_tracer = Tracer.GetTracer (typeof(ConceptNameViewModelSerializer));

		/// <summary>
		/// Gets the type that this formatter serializes
		/// </summary>
		public Type HandlesType {
			get {
				return typeof(TModel);
			}
		}


		/// <summary>
		/// Serialize the specified object onto the specified stream
		/// </summary>
		public void Serialize (JsonWriter w, IdentifiedData o, JsonSerializationContext context)
		{
			// Null input is rejected before the cast below.
			if (o == null)
				throw new ArgumentNullException (nameof (o));
			
			TModel data = null;
			JsonSerializationContext childContext = null;
			bool forceWriteLoad = false;

			// Cast
			try {
				// A wrong model type fails the cast; it is traced and rethrown as an
				// ArgumentException naming the actual and expected types.
				data = (TModel)o;
			} catch (Exception ex) {
				this.m_tracer.TraceError ("Casting Error: {0}", ex);
				throw new ArgumentException (String.Format ("Invalid type {0} provided, expected {1}", o.GetType (), typeof(TModel)));
			}
			if (context.ShouldSerialize ("language")) {
				// Nullable properties are written only when present, so missing values produce no
				// JSON property rather than null.
				if (data.Language == null) {
				}
				else {
					context.JsonContext.WritePropertyUtil (w, "language", data.Language, context, false);
				}
			}
			if (context.ShouldSerialize ("value")) {
				// Name travels as `value`; Deserialize, GetSimpleValue and FromSimpleValue use the
				// same mapping.
				if (data.Name == null) {
				}
				else {
					context.JsonContext.WritePropertyUtil (w, "value", data.Name, context, false);
				}
			}
			if (context.ShouldSerialize ("phoneticCode")) {
				if (data.PhoneticCode == null) {
				}
				else {
					context.JsonContext.WritePropertyUtil (w, "phoneticCode", data.PhoneticCode, context, false);
				}
			}
			if (context.ShouldSerialize ("phoneticAlgorithm")) {
				if (!data.PhoneticAlgorithmKey.HasValue) {
				}
				else {
					context.JsonContext.WritePropertyUtil (w, "phoneticAlgorithm", data.PhoneticAlgorithmKey, context, false);
				}
			}
			if (context.ShouldSerialize ("phoneticAlgorithmModel")) {
				if (data.PhoneticAlgorithm == null) {
				     // A load is attempted only when the name has its own key and the context asks
				     // to force-load this property for that key.
				     if(data.Key.HasValue && context.ShouldForceLoad("phoneticAlgorithmModel", data.Key.Value)) {
					// Looks up the algorithm by PhoneticAlgorithmKey.
					var resolvedTarget = context.JsonContext.LoadRelated<PhoneticAlgorithm> (data.PhoneticAlgorithmKey);
					// A failed lookup writes nothing and registers a miss for this property and
					// key with the context.
					if (resolvedTarget != null)
					{
						data.PhoneticAlgorithm = resolvedTarget;
						// Marks that this object gained data during writing, which the caching
						// step at the end checks.
						forceWriteLoad = true;
						context.JsonContext.WritePropertyUtil (w, "phoneticAlgorithmModel", data.PhoneticAlgorithm, context, false);
				   }
					else
						context.RegisterMissTarget("phoneticAlgorithmModel", data.Key.Value);
				}
				}
				else {
					// An algorithm already attached is written as is, with no lookup.
					context.JsonContext.WritePropertyUtil (w, "phoneticAlgorithmModel", data.PhoneticAlgorithm, context, false);
				}
			}
			if (context.ShouldSerialize ("effectiveVersionSequence")) {
				if (!data.EffectiveVersionSequenceId.HasValue) {
				}
				else {
					context.JsonContext.WritePropertyUtil (w, "effectiveVersionSequence", data.EffectiveVersionSequenceId, context, false);
				}
			}
			if (context.ShouldSerialize ("obsoleteVersionSequence")) {
				if (!data.ObsoleteVersionSequenceId.HasValue) {
				}
				else {
					context.JsonContext.WritePropertyUtil (w, "obsoleteVersionSequence", data.ObsoleteVersionSequenceId, context, false);
				}
			}
			if (context.ShouldSerialize ("modifiedOn")) {
				// ModifiedOn is written without an emptiness check whenever the context allows it.
				context.JsonContext.WritePropertyUtil (w, "modifiedOn", data.ModifiedOn, context, false);
			}
			if (context.ShouldSerialize ("source")) {
				if (!data.SourceEntityKey.HasValue) {
				}
				else {
					context.JsonContext.WritePropertyUtil (w, "source", data.SourceEntityKey, context, false);
				}
			}
			if (context.ShouldSerialize ("id")) {
				if (!data.Key.HasValue) {
				}
				else {
					context.JsonContext.WritePropertyUtil (w, "id", data.Key, context, false);
				}
			}
			// Caches the name only if a force-load succeeded, its load state is not None and it
			// has a key; the null-conditional call does nothing when no caching service is
			// registered.
			if (forceWriteLoad && data.LoadState != LoadState.None && data.Key.HasValue)
				((ObveLor.Core.Services.IDataCachingService)ApplicationServiceContext.Current.GetService (typeof(ObveLor.Core.Services.IDataCachingService)))?.Add (data);
		}

		/// <summary>
		/// Deserialize object
		/// </summary>
		public object Deserialize (JsonReader r, Type asType, JsonSerializationContext context)
		{
			// Default
			TModel retVal = new TModel ();
			// Depth
			int startDepth = r.Depth;
			// Matches the closing brace's depth: a reader already inside the object is one level
			// deeper, so the depth drops by one.
			if (r.TokenType != JsonToken.StartObject)
				startDepth -= 1;
			// Only property names or the matching closing brace are valid here; anything else
			// throws.
			while (r.Read()) {
				if (r.TokenType == JsonToken.PropertyName) {
					if ("id".Equals (r.Value)) {
						// Steps onto the value token before reading it; a null result leaves the
						// default.
						r.Read ();
						object tmp = context.JsonContext.ReadElementUtil (r, typeof(Guid?), new JsonSerializationContext ("id", context.JsonContext, retVal, context));
						if (tmp != null)
							retVal.Key = (Guid?)tmp;
					}
					else if ("sourceModel".Equals (r.Value)) {
						r.Read ();
						// The source arrives as a full nested Concept, while `source` alone
						// carries just its key.
						object tmp = context.JsonContext.ReadElementUtil (r, typeof(ObveLor.Core.Model.DataTypes.Concept), new JsonSerializationContext ("sourceModel", context.JsonContext, retVal, context));
						if (tmp != null)
							retVal.SourceEntity = (ObveLor.Core.Model.DataTypes.Concept)tmp;
					}
					else if ("source".Equals (r.Value)) {
						r.Read ();
						object tmp = context.JsonContext.ReadElementUtil (r, typeof(Guid?), new JsonSerializationContext ("source", context.JsonContext, retVal, context));
						if (tmp != null)
							retVal.SourceEntityKey = (Guid?)tmp;
					}
					else if ("obsoleteVersionSequence".Equals (r.Value)) {
						r.Read ();
						// Version sequences are read as nullable decimals.
						object tmp = context.JsonContext.ReadElementUtil (r, typeof(decimal?), new JsonSerializationContext ("obsoleteVersionSequence", context.JsonContext, retVal, context));
						if (tmp != null)
							retVal.ObsoleteVersionSequenceId = (decimal?)tmp;
					}
					else if ("effectiveVersionSequence".Equals (r.Value)) {
						r.Read ();
						object tmp = context.JsonContext.ReadElementUtil (r, typeof(decimal?), new JsonSerializationContext ("effectiveVersionSequence", context.JsonContext, retVal, context));
						if (tmp != null)
							retVal.EffectiveVersionSequenceId = (decimal?)tmp;
					}
					else if ("phoneticAlgorithmModel".Equals (r.Value)) {
						r.Read ();
						object tmp = context.JsonContext.ReadElementUtil (r, typeof(ObveLor.Core.Model.DataTypes.PhoneticAlgorithm), new JsonSerializationContext ("phoneticAlgorithmModel", context.JsonContext, retVal, context));
						if (tmp != null)
							retVal.PhoneticAlgorithm = (ObveLor.Core.Model.DataTypes.PhoneticAlgorithm)tmp;
					}
					else if ("phoneticAlgorithm".Equals (r.Value)) {
						r.Read ();
						object tmp = context.JsonContext.ReadElementUtil (r, typeof(Guid?), new JsonSerializationContext ("phoneticAlgorithm", context.JsonContext, retVal, context));
						if (tmp != null)
							retVal.PhoneticAlgorithmKey = (Guid?)tmp;
					}
					else if ("phoneticCode".Equals (r.Value)) {
						r.Read ();
						object tmp = context.JsonContext.ReadElementUtil (r, typeof(string), new JsonSerializationContext ("phoneticCode", context.JsonContext, retVal, context));
						if (tmp != null)
							retVal.PhoneticCode = (string)tmp;
					}
					else if ("value".Equals (r.Value)) {
						r.Read ();
						object tmp = context.JsonContext.ReadElementUtil (r, typeof(string), new JsonSerializationContext ("value", context.JsonContext, retVal, context));
						if (tmp != null)
							retVal.Name = (string)tmp;
					}
					else if ("language".Equals (r.Value)) {
						r.Read ();
						object tmp = context.JsonContext.ReadElementUtil (r, typeof(string), new JsonSerializationContext ("language", context.JsonContext, retVal, context));
						if (tmp != null)
							retVal.Language = (string)tmp;
					}
					else if ("$type".Equals (r.Value)) {
						// The binder resolves the `$type` value after ReadAsString moves onto it;
						// the same type needs no further action.
						Type objType = m_binder.BindToType ("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString ());
						if (objType != typeof(TModel))  { 
							// A different type's formatter reads the rest of the object from here.
							// The result, cast to TModel, is merged with retVal through
							// CopyObjectData and returned in its place.
							TModel preserveObject = (TModel)context.JsonContext.GetFormatter (objType).Deserialize (r, objType, context);
							preserveObject.CopyObjectData (retVal, true);
							return preserveObject;
						}
					}
					else
						r.Skip ();
				} else if (r.TokenType == JsonToken.EndObject && r.Depth == startDepth)
					return retVal;
				else
					throw new JsonSerializationException ("JSON in invalid state");
			}
			// Reached only if tokens run out before the closing brace; the partial object is
			// returned.
			return retVal;
		}

		/// <summary>
		/// Gets this value as a simple value
		/// </summary>
		public object GetSimpleValue (object o)
		{
			// A null input gives a null simple value.
			if (o == null)
				return null;
			TModel data = null;
			// Cast
			try {
				// A non-name input is traced and yields null instead of throwing.
				data = (TModel)o;
			} catch (Exception ex) {
				this.m_tracer.TraceError ("Casting Error: {0}", ex);
				return null;
			}
			// The simple form is just the name text.
			return data.Name;
		}

		/// <summary>
		/// Parses a simple value
		/// </summary>
		public object FromSimpleValue (object o)
		{
			string value = null;
			if (o == null) return null;

			try {
				// Any non-null input is turned into text through ToString.
				value = o.ToString ();
			} catch (Exception ex) {
				this.m_tracer.TraceError ("Casting Error: {0}", ex);
				return null;
			}

			// Only Name is set, so "Smith" becomes a ConceptName whose Name is "Smith" and whose
			// other properties keep their defaults.
			TModel retVal = new TModel ();
			retVal.Name = value;

			return retVal;
		}

	}
}
