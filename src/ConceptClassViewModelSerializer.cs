/*
 * Writes a concept class to JSON as a flat set of view-model properties and reads such an object
 * back, including when a `$type` property names a different model type. Serialize writes each
 * property the context allows and skips empty values. Deserialize walks the reader's tokens until
 * the object's closing brace, filling a fresh instance one property at a time. If the `$type`
 * property names another type, it hands the rest of the object to that type's formatter. The
 * simple-value methods give no simple form for this type.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using ObveLor.Core.Model;
using ObveLor.Core.Model.Constants;
using ObveLor.Core.Applets.ViewModel;
using ObveLor.Core.Applets.ViewModel.Json;
using ObveLor.Core.Model.Serialization;
using TModel = ObveLor.Core.Model.DataTypes.ConceptClass;
using ObveLor.Core.Diagnostics;
using ObveLor.Core.Model.DataTypes;

namespace ObveLor.Core.Model.Json.Formatter
{
	/// <summary>
	/// ViewModel serializer for the view model type
	/// </summary>
	public class ConceptClassViewModelSerializer : IJsonViewModelTypeFormatter
	{
		// Serialization binder
		private ModelSerializationBinder m_binder = new ModelSerializationBinder ();
		// Tracer
		private Tracer m_tracer = Tracer.GetTracer (typeof(ConceptClassViewModelSerializer));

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
			// Null input is rejected before the cast, so the cast below only ever sees a real
			// object.
			if (o == null)
				throw new ArgumentNullException (nameof (o));
			
			TModel data = null;
			JsonSerializationContext childContext = null;
			bool forceWriteLoad = false;

			// Cast
			try {
				// A different model type fails this cast; the failure is traced and rethrown as an
				// ArgumentException naming both the actual and the expected type.
				data = (TModel)o;
			} catch (Exception ex) {
				this.m_tracer.TraceError ("Casting Error: {0}", ex);
				throw new ArgumentException (String.Format ("Invalid type {0} provided, expected {1}", o.GetType (), typeof(TModel)));
			}
			// Each property is gated by the context's ShouldSerialize check, and nullable ones are
			// written only when they hold a value, so an absent value produces no JSON property at
			// all rather than a null.
			if (context.ShouldSerialize ("name")) {
				if (data.Name == null) {
				}
				else {
					context.JsonContext.WritePropertyUtil (w, "name", data.Name, context, false);
				}
			}
			if (context.ShouldSerialize ("mnemonic")) {
				if (data.Mnemonic == null) {
				}
				else {
					context.JsonContext.WritePropertyUtil (w, "mnemonic", data.Mnemonic, context, false);
				}
			}
			if (context.ShouldSerialize ("updatedTime")) {
				if (data.UpdatedTimeXml == null) {
				}
				else {
					context.JsonContext.WritePropertyUtil (w, "updatedTime", data.UpdatedTimeXml, context, false);
				}
			}
			if (context.ShouldSerialize ("updatedBy")) {
				if (!data.UpdatedByKey.HasValue) {
				}
				else {
					context.JsonContext.WritePropertyUtil (w, "updatedBy", data.UpdatedByKey, context, false);
				}
			}
			if (context.ShouldSerialize ("creationTimeModel")) {
				// CreationTime is not nullable, so creationTimeModel is written whenever the
				// context allows it, with no emptiness check.
				context.JsonContext.WritePropertyUtil (w, "creationTimeModel", data.CreationTime, context, false);
			}
			// Timestamps appear in two forms: the XML string under the plain name and, for
			// creation and obsoletion, the typed value under the Model-suffixed name; Deserialize
			// accepts both.
			if (context.ShouldSerialize ("creationTime")) {
				if (data.CreationTimeXml == null) {
				}
				else {
					context.JsonContext.WritePropertyUtil (w, "creationTime", data.CreationTimeXml, context, false);
				}
			}
			if (context.ShouldSerialize ("obsoletionTimeModel")) {
				if (!data.ObsoletionTime.HasValue) {
				}
				else {
					context.JsonContext.WritePropertyUtil (w, "obsoletionTimeModel", data.ObsoletionTime, context, false);
				}
			}
			if (context.ShouldSerialize ("obsoletionTime")) {
				if (data.ObsoletionTimeXml == null) {
				}
				else {
					context.JsonContext.WritePropertyUtil (w, "obsoletionTime", data.ObsoletionTimeXml, context, false);
				}
			}
			if (context.ShouldSerialize ("createdBy")) {
				if (!data.CreatedByKey.HasValue) {
				}
				else {
					context.JsonContext.WritePropertyUtil (w, "createdBy", data.CreatedByKey, context, false);
				}
			}
			if (context.ShouldSerialize ("obsoletedBy")) {
				if (!data.ObsoletedByKey.HasValue) {
				}
				else {
					context.JsonContext.WritePropertyUtil (w, "obsoletedBy", data.ObsoletedByKey, context, false);
				}
			}
			if (context.ShouldSerialize ("id")) {
				if (!data.Key.HasValue) {
				}
				else {
					context.JsonContext.WritePropertyUtil (w, "id", data.Key, context, false);
				}
			}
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
			// The object's closing brace sits at the same depth as its opening brace. If the
			// reader is already inside the object, for example on a `$type` value at depth 1 of a
			// top-level object, the depth is one too deep, so 1 becomes 0 to match the closing
			// brace.
			if (r.TokenType != JsonToken.StartObject)
				startDepth -= 1;
			// Each pass expects a property name. The closing brace at startDepth ends the object,
			// and any other token, such as a stray value or a brace at another depth, throws.
			while (r.Read()) {
				if (r.TokenType == JsonToken.PropertyName) {
					if ("id".Equals (r.Value)) {
						// Moves from the property name onto its value token, which ReadElementUtil
						// consumes; a null result leaves the property at its default.
						r.Read ();
						object tmp = context.JsonContext.ReadElementUtil (r, typeof(Guid?), new JsonSerializationContext ("id", context.JsonContext, retVal, context));
						if (tmp != null)
							retVal.Key = (Guid?)tmp;
					}
					else if ("obsoletedBy".Equals (r.Value)) {
						r.Read ();
						object tmp = context.JsonContext.ReadElementUtil (r, typeof(Guid?), new JsonSerializationContext ("obsoletedBy", context.JsonContext, retVal, context));
						if (tmp != null)
							retVal.ObsoletedByKey = (Guid?)tmp;
					}
					else if ("createdBy".Equals (r.Value)) {
						r.Read ();
						object tmp = context.JsonContext.ReadElementUtil (r, typeof(Guid?), new JsonSerializationContext ("createdBy", context.JsonContext, retVal, context));
						if (tmp != null)
							retVal.CreatedByKey = (Guid?)tmp;
					}
					else if ("obsoletedByModel".Equals (r.Value)) {
						r.Read ();
						// The Model-suffixed properties carry whole SecurityUser objects as nested
						// JSON, read through the context's formatter for that type, while
						// createdBy and obsoletedBy carry only keys.
						object tmp = context.JsonContext.ReadElementUtil (r, typeof(ObveLor.Core.Model.Security.SecurityUser), new JsonSerializationContext ("obsoletedByModel", context.JsonContext, retVal, context));
						if (tmp != null)
							retVal.ObsoletedBy = (ObveLor.Core.Model.Security.SecurityUser)tmp;
					}
					else if ("createdByModel".Equals (r.Value)) {
						r.Read ();
						object tmp = context.JsonContext.ReadElementUtil (r, typeof(ObveLor.Core.Model.Security.SecurityUser), new JsonSerializationContext ("createdByModel", context.JsonContext, retVal, context));
						if (tmp != null)
							retVal.CreatedBy = (ObveLor.Core.Model.Security.SecurityUser)tmp;
					}
					else if ("obsoletionTime".Equals (r.Value)) {
						r.Read ();
						object tmp = context.JsonContext.ReadElementUtil (r, typeof(string), new JsonSerializationContext ("obsoletionTime", context.JsonContext, retVal, context));
						if (tmp != null)
							retVal.ObsoletionTimeXml = (string)tmp;
					}
					else if ("obsoletionTimeModel".Equals (r.Value)) {
						r.Read ();
						object tmp = context.JsonContext.ReadElementUtil (r, typeof(DateTimeOffset?), new JsonSerializationContext ("obsoletionTimeModel", context.JsonContext, retVal, context));
						if (tmp != null)
							retVal.ObsoletionTime = (DateTimeOffset?)tmp;
					}
					else if ("creationTime".Equals (r.Value)) {
						r.Read ();
						object tmp = context.JsonContext.ReadElementUtil (r, typeof(string), new JsonSerializationContext ("creationTime", context.JsonContext, retVal, context));
						if (tmp != null)
							retVal.CreationTimeXml = (string)tmp;
					}
					else if ("creationTimeModel".Equals (r.Value)) {
						r.Read ();
						// Read as a non-nullable DateTimeOffset to match CreationTime.
						object tmp = context.JsonContext.ReadElementUtil (r, typeof(DateTimeOffset), new JsonSerializationContext ("creationTimeModel", context.JsonContext, retVal, context));
						if (tmp != null)
							retVal.CreationTime = (DateTimeOffset)tmp;
					}
					else if ("updatedBy".Equals (r.Value)) {
						r.Read ();
						object tmp = context.JsonContext.ReadElementUtil (r, typeof(Guid?), new JsonSerializationContext ("updatedBy", context.JsonContext, retVal, context));
						if (tmp != null)
							retVal.UpdatedByKey = (Guid?)tmp;
					}
					else if ("updatedTime".Equals (r.Value)) {
						r.Read ();
						object tmp = context.JsonContext.ReadElementUtil (r, typeof(string), new JsonSerializationContext ("updatedTime", context.JsonContext, retVal, context));
						if (tmp != null)
							retVal.UpdatedTimeXml = (string)tmp;
					}
					else if ("mnemonic".Equals (r.Value)) {
						r.Read ();
						object tmp = context.JsonContext.ReadElementUtil (r, typeof(string), new JsonSerializationContext ("mnemonic", context.JsonContext, retVal, context));
						if (tmp != null)
							retVal.Mnemonic = (string)tmp;
					}
					else if ("name".Equals (r.Value)) {
						r.Read ();
						object tmp = context.JsonContext.ReadElementUtil (r, typeof(string), new JsonSerializationContext ("name", context.JsonContext, retVal, context));
						if (tmp != null)
							retVal.Name = (string)tmp;
					}
					else if ("$type".Equals (r.Value)) {
						// ReadAsString advances onto the `$type` value and the binder resolves it
						// to a type. If it resolves to this formatter's own type, nothing more
						// happens and the loop carries on with the next property.
						Type objType = m_binder.BindToType ("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString ());
						if (objType != typeof(TModel))  { 
							// The other type's formatter continues on the same reader from
							// mid-object. Its result is cast to TModel and merged with the
							// properties already read into retVal through CopyObjectData, so it
							// returns in place of retVal.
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
			// Reached only when the reader runs out of tokens before the closing brace; the partly
			// filled object is returned instead of an error.
			return retVal;
		}

		/// <summary>
		/// Gets this value as a simple value
		/// </summary>
		public object GetSimpleValue (object o)
		{

			// No simple form is produced for this type; every input yields null.
			return null;
		}

		/// <summary>
		/// Parses a simple value
		/// </summary>
		public object FromSimpleValue (object o)
		{

			// Likewise no value is parsed here, so every input yields null.
			return null;
		}

	}
}
