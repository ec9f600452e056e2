/*
 * Converts ConceptSet objects to and from JSON. Serialize writes one JSON property per model
 * member through context.JsonContext.WritePropertyUtil, and Deserialize reads properties back
 * through context.JsonContext.ReadElementUtil. Both directions use the same property names, so
 * output from Serialize can be read by Deserialize. When the input carries a "$type" that binds to
 * a different type, Deserialize hands the rest of the object to that type's formatter, which it
 * gets from the JSON context. Neither simple-value conversion produces a value; both always return
 * null.
 */
using Newtonsoft.Json;
using ObveLor.Core.Applets.ViewModel;
using ObveLor.Core.Applets.ViewModel.Json;
using ObveLor.Core.Diagnostics;
using ObveLor.Core.Model.DataTypes;
using ObveLor.Core.Model.Security;
using ObveLor.Core.Model.Serialization;
using ObveLor.Core.Services;
using System;
using System.Collections.Generic;
using System.Dynamic;

namespace ObveLor.Core.Model.Json.Formatter
{
	/// <summary>
	/// ConceptSet model serializer
	/// </summary>
	public class ConceptSetViewModelSerializer : IJsonViewModelTypeFormatter
	{
	
		/// <summary>
		/// Used only when Deserialize meets a "$type" property, to turn its string into a Type
		/// against the fixed assembly name given there.
		/// </summary>
		ModelSerializationBinder m_binder = new ModelSerializationBinder();
		/// <summary>
		/// Records the cast failure in Serialize before it is rethrown as an ArgumentException.
		/// </summary>
		Tracer m_tracer = Tracer.GetTracer(typeof(ConceptSetViewModelSerializer));
		/// <summary>
		/// Handles conversion of value types
		/// </summary>
		public Type HandlesType
		{
			get
			{
				return typeof(ConceptSet);
			}
		}

		
		
		/// <summary>
		/// Serialize the specified object
		/// </summary>
		public void Serialize(JsonWriter w, IdentifiedData o, JsonSerializationContext context)
		{
			// This check runs before the cast, so a null argument gives ArgumentNullException
			// rather than going through the cast-error path below.
			if (o == null)
				throw new ArgumentNullException(nameof(o));
			ConceptSet instance = null;
			JsonSerializationContext child = null;
			var preserveLoad = false;
			

			try {
				// Any IdentifiedData that is not a ConceptSet fails this cast. The
				// InvalidCastException is logged and replaced by an ArgumentException that names
				// both the actual and the expected type.
				instance = (ConceptSet)o;
			}
			catch(Exception e) {
				m_tracer.TraceError("Casting Error: {0}", e);
				throw new ArgumentException(String.Format("Invalid type {0} provided, expected {1}", o.GetType(), typeof(ConceptSet)));
			}
			
			 
			// Each property follows the same pattern. The context can exclude it by name, and a
			// null value leaves the key out entirely rather than writing a JSON null. Keys are
			// written in a fixed order, from name down to id.
			if (context.ShouldSerialize("name")) {
				if (null == instance.Name) { /* Skip */ }
				else {
					context.JsonContext.WritePropertyUtil(w, "name", instance.Name, context);
				}
			}
			
			if (context.ShouldSerialize("mnemonic")) {
				if (null == instance.Mnemonic) { /* Skip */ }
				else {
					context.JsonContext.WritePropertyUtil(w, "mnemonic", instance.Mnemonic, context);
				}
			}
			
			if (context.ShouldSerialize("oid")) {
				if (null == instance.Oid) { /* Skip */ }
				else {
					context.JsonContext.WritePropertyUtil(w, "oid", instance.Oid, context);
				}
			}
			
			if (context.ShouldSerialize("url")) {
				if (null == instance.Url) { /* Skip */ }
				else {
					context.JsonContext.WritePropertyUtil(w, "url", instance.Url, context);
				}
			}
			
			if (context.ShouldSerialize("concept")) {
				// A null list and an empty list are both left out, so an empty concept list comes
				// back from Deserialize as whatever a new ConceptSet holds.
				if (null == instance.ConceptsXml || instance.ConceptsXml.Count == 0) { /* Skip */ }
				else {
					context.JsonContext.WritePropertyUtil(w, "concept", instance.ConceptsXml, context);
				}
			}
			
			if (context.ShouldSerialize("obsoletionreasonModel")) {
				if (null == instance.ObsoletionReason) { /* Skip */ }
				else {
					context.JsonContext.WritePropertyUtil(w, "obsoletionreasonModel", instance.ObsoletionReason, context);
				}
			}
			
			if (context.ShouldSerialize("updatedTime")) {
				if (null == instance.UpdatedTimeXml) { /* Skip */ }
				else {
					context.JsonContext.WritePropertyUtil(w, "updatedTime", instance.UpdatedTimeXml, context);
				}
			}
			
			if (context.ShouldSerialize("updatedBy")) {
				if (!instance.UpdatedByKey.HasValue) { /* Skip */ }
				else {
					context.JsonContext.WritePropertyUtil(w, "updatedBy", instance.UpdatedByKey, context);
				}
			}
			
			// Both the creationTimeModel value and the creationTime string are written when
			// present, and Deserialize accepts either key.
			if (context.ShouldSerialize("creationTimeModel")) {

				if (null == instance.CreationTime) { /* Skip */ }
				else {
					context.JsonContext.WritePropertyUtil(w, "creationTimeModel", instance.CreationTime, context);
				}
			}
			
			if (context.ShouldSerialize("creationTime")) {
				if (null == instance.CreationTimeXml) { /* Skip */ }
				else {
					context.JsonContext.WritePropertyUtil(w, "creationTime", instance.CreationTimeXml, context);
				}
			}
			
			if (context.ShouldSerialize("obsoletionTimeModel")) {
				if (!instance.ObsoletionTime.HasValue) { /* Skip */ }
				else {
					context.JsonContext.WritePropertyUtil(w, "obsoletionTimeModel", instance.ObsoletionTime, context);
				}
			}
			
			if (context.ShouldSerialize("obsoletionTime")) {
				if (null == instance.ObsoletionTimeXml) { /* Skip */ }
				else {
					context.JsonContext.WritePropertyUtil(w, "obsoletionTime", instance.ObsoletionTimeXml, context);
				}
			}
			
			if (context.ShouldSerialize("createdBy")) {
				if (!instance.CreatedByKey.HasValue) { /* Skip */ }
				else {
					context.JsonContext.WritePropertyUtil(w, "createdBy", instance.CreatedByKey, context);
				}
			}
			
			if (context.ShouldSerialize("obsoletedBy")) {
				if (!instance.ObsoletedByKey.HasValue) { /* Skip */ }
				else {
					context.JsonContext.WritePropertyUtil(w, "obsoletedBy", instance.ObsoletedByKey, context);
				}
			}
			
			// The key is written last, only when it has a value.
			if (context.ShouldSerialize("id")) {
				if (!instance.Key.HasValue) { /* Skip */ }
				else {
					context.JsonContext.WritePropertyUtil(w, "id", instance.Key, context);
				}
			}
			
			
			// The instance goes to the data caching service only when preserveLoad is set, its
			// LoadState is not None and it has a key. The null-conditional call does nothing when
			// no caching service is registered.
			if(preserveLoad && instance.LoadState != LoadState.None && instance.Key.HasValue)
				(ApplicationServiceContext.Current.GetService(typeof(IDataCachingService)) as IDataCachingService)?.Add(instance);
		}

		/// <summary>
		/// Deserialize the specified object
		/// </summary>
		public object Deserialize(JsonReader r, Type asType, JsonSerializationContext context)
		{
			ConceptSet retVal = new ConceptSet();
			// The depth recorded here must equal the depth of this object's closing EndObject. If
			// the reader sits on StartObject at depth 0, the EndObject is also at depth 0. If the
			// reader is already inside the object, for example on a value at depth 1 after a
			// "$type" hand-off, the decrement makes startDepth 0.
			int startDepth = r.Depth;
			if(r.TokenType != JsonToken.StartObject)
				startDepth--;
			// At this level only property names and this object's own EndObject are expected.
			// Nested values are consumed by ReadElementUtil or Skip, and any other token throws.
			while(r.Read()) {
				if(r.TokenType == JsonToken.PropertyName) {

					if("id".Equals(r.Value)) {
						// Moves from the property name onto its value, which is the position
						// ReadElementUtil reads from.
						r.Read();
						// The child context carries the property name and retVal as its parent for
						// nested formatters.
						object __data = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("id", context.JsonContext, retVal, context));
						// A null result leaves the property at its default, so a JSON null never
						// overwrites a value.
						if(__data != null)
							retVal.Key = (Guid?)__data;
					}
					else 
					if("obsoletedBy".Equals(r.Value)) {
						r.Read();
						object __data = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("obsoletedBy", context.JsonContext, retVal, context));
						if(__data != null)
							retVal.ObsoletedByKey = (Guid?)__data;
					}
					else 
					if("createdBy".Equals(r.Value)) {
						r.Read();
						object __data = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("createdBy", context.JsonContext, retVal, context));
						if(__data != null)
							retVal.CreatedByKey = (Guid?)__data;
					}
					else 
					if("obsoletedByModel".Equals(r.Value)) {
						r.Read();
						// The obsoletedByModel and createdByModel objects are accepted on input
						// only. Serialize writes just the key forms of these users.
						object __data = context.JsonContext.ReadElementUtil(r, typeof(SecurityUser), new JsonSerializationContext("obsoletedByModel", context.JsonContext, retVal, context));
						if(__data != null)
							retVal.ObsoletedBy = (SecurityUser)__data;
					}
					else 
					if("createdByModel".Equals(r.Value)) {
						r.Read();
						object __data = context.JsonContext.ReadElementUtil(r, typeof(SecurityUser), new JsonSerializationContext("createdByModel", context.JsonContext, retVal, context));
						if(__data != null)
							retVal.CreatedBy = (SecurityUser)__data;
					}
					else 
					if("obsoletionTime".Equals(r.Value)) {
						r.Read();
						object __data = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("obsoletionTime", context.JsonContext, retVal, context));
						if(__data != null)
							retVal.ObsoletionTimeXml = (string)__data;
					}
					else 
					if("obsoletionTimeModel".Equals(r.Value)) {
						r.Read();
						object __data = context.JsonContext.ReadElementUtil(r, typeof(DateTimeOffset?), new JsonSerializationContext("obsoletionTimeModel", context.JsonContext, retVal, context));
						if(__data != null)
							retVal.ObsoletionTime = (DateTimeOffset?)__data;
					}
					else 
					if("creationTime".Equals(r.Value)) {
						r.Read();
						object __data = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("creationTime", context.JsonContext, retVal, context));
						if(__data != null)
							retVal.CreationTimeXml = (string)__data;
					}
					else 
					if("creationTimeModel".Equals(r.Value)) {
						r.Read();
						// This value is read as a non-nullable DateTimeOffset, unlike
						// obsoletionTimeModel, which is read as nullable.
						object __data = context.JsonContext.ReadElementUtil(r, typeof(DateTimeOffset), new JsonSerializationContext("creationTimeModel", context.JsonContext, retVal, context));
						if(__data != null)
							retVal.CreationTime = (DateTimeOffset)__data;
					}
					else 
					if("updatedBy".Equals(r.Value)) {
						r.Read();
						object __data = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("updatedBy", context.JsonContext, retVal, context));
						if(__data != null)
							retVal.UpdatedByKey = (Guid?)__data;
					}
					else 
					if("updatedTime".Equals(r.Value)) {
						r.Read();
						object __data = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("updatedTime", context.JsonContext, retVal, context));
						if(__data != null)
							retVal.UpdatedTimeXml = (string)__data;
					}
					else 
					if("obsoletionreasonModel".Equals(r.Value)) {
						r.Read();
						object __data = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("obsoletionreasonModel", context.JsonContext, retVal, context));
						if(__data != null)
							retVal.ObsoletionReason = (string)__data;
					}
					else 
					if("concept".Equals(r.Value)) {
						r.Read();
						// The concept members are read as a list of Guid keys into ConceptsXml,
						// the same form Serialize writes.
						object __data = context.JsonContext.ReadElementUtil(r, typeof(List<Guid>), new JsonSerializationContext("concept", context.JsonContext, retVal, context));
						if(__data != null)
							retVal.ConceptsXml = (List<Guid>)__data;
					}
					else 
					if("url".Equals(r.Value)) {
						r.Read();
						object __data = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("url", context.JsonContext, retVal, context));
						if(__data != null)
							retVal.Url = (string)__data;
					}
					else 
					if("oid".Equals(r.Value)) {
						r.Read();
						object __data = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("oid", context.JsonContext, retVal, context));
						if(__data != null)
							retVal.Oid = (string)__data;
					}
					else 
					if("mnemonic".Equals(r.Value)) {
						r.Read();
						object __data = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("mnemonic", context.JsonContext, retVal, context));
						if(__data != null)
							retVal.Mnemonic = (string)__data;
					}
					else 
					if("name".Equals(r.Value)) {
						r.Read();
						object __data = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("name", context.JsonContext, retVal, context));
						if(__data != null)
							retVal.Name = (string)__data;
					}
					else 
					if("$type".Equals(r.Value)) {
						// ReadAsString advances onto the "$type" value and returns it. When it
						// binds to ConceptSet itself, the loop simply continues with the next
						// property.
						Type objType = m_binder.BindToType("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString());
						if(objType != typeof(ConceptSet)) 
						{
							// The other formatter starts with the reader on the "$type" value
							// inside the object, so its own depth check closes on this object's
							// EndObject. The cast requires the bound type to be a ConceptSet.
							ConceptSet obj = (ConceptSet)context.JsonContext.GetFormatter(objType).Deserialize(r, objType, context);
							// Properties read into retVal before "$type" was seen are passed to
							// the new object through CopyObjectData, with true as the second
							// argument, before it is returned.
							obj.CopyObjectData(retVal, true);
						 	return obj;
						}
					}
					else 
						r.Skip();
				}
				else if(r.TokenType == JsonToken.EndObject && r.Depth == startDepth)
					return retVal;
				else throw new JsonSerializationException("JSON in invalid state");
			}
			
			// Reached only when the reader runs out before the closing EndObject. The object is
			// returned holding whatever was read so far.
			return retVal;
		
		}
		
		/// <summary>
		/// Converts to simple format
		/// </summary>
		public object FromSimpleValue(object o)
		{
			// No simple-value form exists for ConceptSet, so any input gives null.
			return null;
		}

		/// <summary>
		/// Gets a simple value
		/// </summary>
		public object GetSimpleValue(object o)
		{
			// Like FromSimpleValue, this gives null for any input.
			return null;
		}
	}
}
