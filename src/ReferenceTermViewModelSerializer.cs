/*
 * Converts ReferenceTerm objects to and from JSON one property at a time, through a
 * JsonSerializationContext that decides which properties are written and which related objects may
 * be loaded. Serialize writes each requested property that has a value, and when the code system
 * or the display names are absent it may fetch them through the context and attach them to the
 * term. Deserialize fills a new term from properties in any order until the object's closing
 * brace, and hands off to another formatter when a $type names a different type. Both simple-value
 * conversions return null.
 */
using Newtonsoft.Json;
using ObveLor.Core.Applets.ViewModel.Json;
using ObveLor.Core.Diagnostics;
using ObveLor.Core.Model.DataTypes;
using ObveLor.Core.Model.Json.Formatter;
using ObveLor.Core.Model.Security;
using ObveLor.Core.Model.Serialization;
using ObveLor.Core.Model.Services;
using ObveLor.Core.Model;
using ObveLor.Core.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObveLor.Core.Model.Json.Formatter
{
	/// <summary>
	/// View model serializer for reference terms.
	/// </summary>
	public class ReferenceTermViewModelSerializer : Core.Applets.ViewModel.Json.IJsonViewModelTypeFormatter
	{
		// Binder
		private ModelSerializationBinder m_binder = new ModelSerializationBinder();

		//Tracer
		private Tracer m_tracer = Tracer.GetTracer(typeof(ReferenceTermViewModelSerializer));

		/// <summary>
		/// Gets the handles type.
		/// </summary>
		/// <value>The handles type.</value>
		public Type HandlesType
		{
			get
			{
				// The $type branch in Deserialize compares against this same type, so only an
				// exact ReferenceTerm stays with this formatter there.
				return typeof(ReferenceTerm);
			}
		}

		/// <summary>
		/// Serializes the specified w.
		/// </summary>
		/// <param name="w">The JsonWriter.</param>
		/// <param name="o">The Object.</param>
		public void Serialize(JsonWriter w, IdentifiedData o, JsonSerializationContext context)
		{
			// Argument checking
			if (o == null)
				throw new ArgumentNullException(nameof(o));

			// Convert
			ReferenceTerm ofData = null;
			// Set only when a code system or a name list was fetched and attached below. The term
			// is then added to the data caching service at the end, but only if its LoadState is
			// not None and it has a key; if no caching service is registered, that step is
			// skipped.
			bool doForceLoad = false;

			// An object that is not a ReferenceTerm fails here: the cast error is logged and
			// rethrown as an ArgumentException naming both types.
			try { ofData = (ReferenceTerm)o; }
			catch (Exception e)
			{
				m_tracer.TraceError("Casting Error: {0}", e);
				throw new ArgumentException(String.Format("Invalid type {0} provided, expected {1}", o?.GetType(), typeof(ReferenceTerm)));
			}
			// Each block writes its property only when the context asks for it, and most also skip
			// null values, so an absent field is left out rather than written as null.
			if (context.ShouldSerialize("mnemonic"))
			{
				if(ofData.Mnemonic == null) {
				}
				else context.JsonContext.WritePropertyUtil(w, "mnemonic", ofData.Mnemonic, context);
			}
			if (context.ShouldSerialize("codeSystemModel"))
			{
				// A missing code system is fetched only when the term has its own key and the
				// context allows a force load of codeSystemModel for that key; the fetch itself
				// uses CodeSystemKey, not the term's key.
				if(ofData.CodeSystem == null) { 
					// Force load related object
					if (ofData.Key != null && context.ShouldForceLoad("codeSystemModel", ofData.Key.Value))
					{
						var tReference = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.CodeSystem>(ofData.CodeSystemKey);
						// On success the loaded code system is stored on the term before writing;
						// an empty result is recorded as a miss against the term's key, and
						// nothing is written.
						if (tReference != null)
						{
							ofData.CodeSystem = tReference;
							doForceLoad = true;
							context.JsonContext.WritePropertyUtil(w, "codeSystemModel", ofData.CodeSystem, context);
						}
						else context.RegisterMissTarget("codeSystemModel", ofData.Key.Value);
					}
					// nothing to do
				}
				else context.JsonContext.WritePropertyUtil(w, "codeSystemModel", ofData.CodeSystem, context);
			}
			// When both are requested, the code system appears twice: as a full object under
			// codeSystemModel and as its key here.
			if (context.ShouldSerialize("codeSystem"))
			{
				if(ofData.CodeSystemKey == null) {
				}
				else context.JsonContext.WritePropertyUtil(w, "codeSystem", ofData.CodeSystemKey, context);
			}
			if (context.ShouldSerialize("name"))
			{
				// A null or empty name list counts as missing. Names are loaded as a collection
				// keyed by the term's own key, and an empty result is recorded as a miss just like
				// a missing code system.
				if(ofData.DisplayNames == null || ofData.DisplayNames.Count == 0) { 
					// Force load related object
					if (ofData.Key != null && context.ShouldForceLoad("name", ofData.Key.Value))
					{
						// The loaded sequence is copied into a List so it can be counted and
						// assigned to DisplayNames.
						var tReference = new List<ReferenceTermName>(context.JsonContext.LoadCollection<ObveLor.Core.Model.DataTypes.ReferenceTermName>(ofData.Key.Value));
						if (tReference.Count > 0)
						{
							ofData.DisplayNames = tReference;
							doForceLoad = true;
							context.JsonContext.WritePropertyUtil(w, "name", ofData.DisplayNames, context);
						}
						else context.RegisterMissTarget("name", ofData.Key.Value);
					}
					// nothing to do
				}
				else context.JsonContext.WritePropertyUtil(w, "name", ofData.DisplayNames, context);
			}
			if (context.ShouldSerialize("updatedTime"))
			{
				if(ofData.UpdatedTimeXml == null) {
				}
				else context.JsonContext.WritePropertyUtil(w, "updatedTime", ofData.UpdatedTimeXml, context);
			}
			if (context.ShouldSerialize("updatedBy"))
			{
				if(ofData.UpdatedByKey == null) {
				}
				else context.JsonContext.WritePropertyUtil(w, "updatedBy", ofData.UpdatedByKey, context);
			}
			if (context.ShouldSerialize("creationTimeModel"))
			{
				// Unlike the other properties, the creation time is written without a null test
				// whenever it is requested.
				context.JsonContext.WritePropertyUtil(w, "creationTimeModel", ofData.CreationTime, context);
			}
			// Time fields come in pairs: the key ending in Model carries the DateTimeOffset value,
			// the plain key carries the string held in the matching Xml property.
			if (context.ShouldSerialize("creationTime"))
			{
				if(ofData.CreationTimeXml == null) {
				}
				else context.JsonContext.WritePropertyUtil(w, "creationTime", ofData.CreationTimeXml, context);
			}
			if (context.ShouldSerialize("obsoletionTimeModel"))
			{
				if(ofData.ObsoletionTime == null) {
				}
				else context.JsonContext.WritePropertyUtil(w, "obsoletionTimeModel", ofData.ObsoletionTime, context);
			}
			if (context.ShouldSerialize("obsoletionTime"))
			{
				if(ofData.ObsoletionTimeXml == null) {
				}
				else context.JsonContext.WritePropertyUtil(w, "obsoletionTime", ofData.ObsoletionTimeXml, context);
			}
			if (context.ShouldSerialize("createdBy"))
			{
				if(ofData.CreatedByKey == null) {
				}
				else context.JsonContext.WritePropertyUtil(w, "createdBy", ofData.CreatedByKey, context);
			}
			if (context.ShouldSerialize("obsoletedBy"))
			{
				if(ofData.ObsoletedByKey == null) {
				}
				else context.JsonContext.WritePropertyUtil(w, "obsoletedBy", ofData.ObsoletedByKey, context);
			}
			if (context.ShouldSerialize("id"))
			{
				if(ofData.Key == null) {
				}
				else context.JsonContext.WritePropertyUtil(w, "id", ofData.Key, context);
			}

			// Do we force load all?
			if (doForceLoad && ofData.LoadState != LoadState.None && ofData.Key != null)
				(ApplicationServiceContext.Current.GetService(typeof(IDataCachingService)) as IDataCachingService)?.Add(ofData);


		}

		/// <summary>
		/// Deserializes the specified r.
		/// </summary>
		/// <param name="r">The JsonReader.</param>
		/// <param name="asType">As type.</param>
		/// <param name="context"></param>
		/// <returns>Returns the object.</returns>
		public object Deserialize(JsonReader r, Type asType, JsonSerializationContext context)
		{
			// Create a new object
			ReferenceTerm retVal = new ReferenceTerm();
			// rootDepth is the depth the reader reports at this object's closing brace. Starting
			// on StartObject at depth 2, the matching EndObject is also at depth 2; starting on a
			// token one level inside, at depth 3, it becomes 2, so the same brace still ends the
			// loop.
			int rootDepth = r.Depth;
			if (r.TokenType != JsonToken.StartObject) rootDepth--;
			while (r.Read())
			{
				// For each known name, one Read steps onto the value and ReadElementUtil consumes
				// it, with a child context holding the property name and the partly built term.
				// Unknown names are skipped together with their values; any other token, such as a
				// closing brace at a different depth, throws.
				if (r.TokenType == JsonToken.PropertyName)
				{
					if ("id" == (r.Value as String))
					{
						r.Read();
						var tvalue = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("id", context.JsonContext, retVal, context));
						// Null results are never assigned, so a JSON null leaves the property as
						// the new ReferenceTerm set it.
						if (tvalue != null) retVal.Key = (Guid?)tvalue;
					}
					else if ("obsoletedBy" == (r.Value as String))
					{
						r.Read();
						var tvalue = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("obsoletedBy", context.JsonContext, retVal, context));
						if (tvalue != null) retVal.ObsoletedByKey = (Guid?)tvalue;
					}
					else if ("createdBy" == (r.Value as String))
					{
						r.Read();
						var tvalue = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("createdBy", context.JsonContext, retVal, context));
						if (tvalue != null) retVal.CreatedByKey = (Guid?)tvalue;
					}
					else if ("obsoletedByModel" == (r.Value as String))
					{
						r.Read();
						// Full user objects are accepted here, although Serialize writes only the
						// user keys.
						var tvalue = context.JsonContext.ReadElementUtil(r, typeof(SecurityUser), new JsonSerializationContext("obsoletedByModel", context.JsonContext, retVal, context));
						if (tvalue != null) retVal.ObsoletedBy = (SecurityUser)tvalue;
					}
					else if ("createdByModel" == (r.Value as String))
					{
						r.Read();
						var tvalue = context.JsonContext.ReadElementUtil(r, typeof(SecurityUser), new JsonSerializationContext("createdByModel", context.JsonContext, retVal, context));
						if (tvalue != null) retVal.CreatedBy = (SecurityUser)tvalue;
					}
					else if ("obsoletionTime" == (r.Value as String))
					{
						r.Read();
						var tvalue = context.JsonContext.ReadElementUtil(r, typeof(String), new JsonSerializationContext("obsoletionTime", context.JsonContext, retVal, context));
						if (tvalue != null) retVal.ObsoletionTimeXml = (String)tvalue;
					}
					else if ("obsoletionTimeModel" == (r.Value as String))
					{
						r.Read();
						var tvalue = context.JsonContext.ReadElementUtil(r, typeof(DateTimeOffset?), new JsonSerializationContext("obsoletionTimeModel", context.JsonContext, retVal, context));
						if (tvalue != null) retVal.ObsoletionTime = (DateTimeOffset?)tvalue;
					}
					else if ("creationTime" == (r.Value as String))
					{
						r.Read();
						var tvalue = context.JsonContext.ReadElementUtil(r, typeof(String), new JsonSerializationContext("creationTime", context.JsonContext, retVal, context));
						if (tvalue != null) retVal.CreationTimeXml = (String)tvalue;
					}
					else if ("creationTimeModel" == (r.Value as String))
					{
						r.Read();
						// Read as a non-nullable DateTimeOffset, matching Serialize, which writes
						// this value without a null test.
						var tvalue = context.JsonContext.ReadElementUtil(r, typeof(DateTimeOffset), new JsonSerializationContext("creationTimeModel", context.JsonContext, retVal, context));
						if (tvalue != null) retVal.CreationTime = (DateTimeOffset)tvalue;
					}
					else if ("updatedBy" == (r.Value as String))
					{
						r.Read();
						var tvalue = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("updatedBy", context.JsonContext, retVal, context));
						if (tvalue != null) retVal.UpdatedByKey = (Guid?)tvalue;
					}
					else if ("updatedTime" == (r.Value as String))
					{
						r.Read();
						var tvalue = context.JsonContext.ReadElementUtil(r, typeof(String), new JsonSerializationContext("updatedTime", context.JsonContext, retVal, context));
						if (tvalue != null) retVal.UpdatedTimeXml = (String)tvalue;
					}
					else if ("name" == (r.Value as String))
					{
						r.Read();
						// The names arrive as a whole List that replaces DisplayNames outright.
						var tvalue = context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.DataTypes.ReferenceTermName>), new JsonSerializationContext("name", context.JsonContext, retVal, context));
						if (tvalue != null) retVal.DisplayNames = (List<ObveLor.Core.Model.DataTypes.ReferenceTermName>)tvalue;
					}
					else if ("codeSystem" == (r.Value as String))
					{
						r.Read();
						var tvalue = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("codeSystem", context.JsonContext, retVal, context));
						if (tvalue != null) retVal.CodeSystemKey = (Guid?)tvalue;
					}
					else if ("codeSystemModel" == (r.Value as String))
					{
						r.Read();
						var tvalue = context.JsonContext.ReadElementUtil(r, typeof(CodeSystem), new JsonSerializationContext("codeSystemModel", context.JsonContext, retVal, context));
						if (tvalue != null) retVal.CodeSystem = (CodeSystem)tvalue;
					}
					else if ("mnemonic" == (r.Value as String))
					{
						r.Read();
						var tvalue = context.JsonContext.ReadElementUtil(r, typeof(String), new JsonSerializationContext("mnemonic", context.JsonContext, retVal, context));
						if (tvalue != null) retVal.Mnemonic = (String)tvalue;
					}
					else if ("$type" == r.Value as String)
					{
						// ReadAsString moves onto the type name, which the binder resolves against
						// the assembly name given here.
						var typeString = (String)r.ReadAsString();
						var type = m_binder.BindToType("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", typeString);
						// A different type is handed to its own formatter, which reads the rest of
						// the object from the current reader position. Its result is combined with
						// the properties already read into retVal and returned instead. When the
						// type is ReferenceTerm itself, the loop simply carries on.
						if (type != typeof(ReferenceTerm))
						{
							var retValQ = (ObveLor.Core.Model.DataTypes.ReferenceTerm)context.JsonContext.GetFormatter(type).Deserialize(r, type, context);
							retValQ.CopyObjectData(retVal, true);
							return retValQ;
						}
					}
					else
						r.Skip();
				}
				else if (r.TokenType == JsonToken.EndObject && r.Depth == rootDepth)
					return retVal;
				else
					throw new JsonSerializationException("JSON in invalid state");
			}
			// Reached only if the reader runs out of tokens before the closing brace; the term is
			// returned with whatever was read so far.
			return retVal;
		}


		/// <summary>
		/// Convert from simple value
		/// </summary>
		public object FromSimpleValue(object o)
		{
			// No simple-value form is defined for reference terms: every input yields null.
			return null;
		}

		/// <summary>
		/// Convert to simple value
		/// </summary>
		public object GetSimpleValue(object o)
		{
			// Likewise returns null for every input, so no scalar form of a term is produced.
			return null;
		}
	}
}
