/*
 * Converts DeviceEntity objects to and from the JSON view-model format. Serialize writes the
 * properties the JsonSerializationContext selects, one after another. When a related object or
 * child collection is missing and the context asks for it to be force-loaded, Serialize fetches it
 * through the JsonContext, stores it on the entity and writes it. If anything was loaded that way,
 * the finished entity goes to the data caching service. Deserialize runs through the JSON object's
 * properties and fills a new DeviceEntity. A "$type" property that names another type hands the
 * rest of the reading to that type's formatter.
 */
using Newtonsoft.Json;
using ObveLor.Core.Applets.ViewModel;
using ObveLor.Core.Applets.ViewModel.Json;
using ObveLor.Core.Diagnostics;
using ObveLor.Core.Model.DataTypes;
using ObveLor.Core.Model.Serialization;
using ObveLor.Core.Services;
using System;
using ObveLor.Core.Model.Acts;
using ObveLor.Core.Model.Security;
using System.Collections.Generic;
using ObveLor.Core.Model.Entities;

namespace ObveLor.Core.Model.Json.Formatter
{
    /// <summary>
	/// Represents a serializer/deserializer for the Core Model class DeviceEntity.
	/// </summary>
	public class DeviceEntityViewModelSerializer : IJsonViewModelTypeFormatter
    {
    	/// <summary>
		/// Gets the type which this formatter handles.
		/// </summary>
		public Type HandlesType
		{
			// Reports DeviceEntity as the one type this formatter handles; Deserialize hands
			// subtypes named by a "$type" property to their own formatters instead.
			get
			{
				return typeof(DeviceEntity);
			}
		}
    
    	/// <summary>
		/// Serialize the object.
		/// </summary>
		public void Serialize(JsonWriter w, IdentifiedData o, JsonSerializationContext context)
		{
			// A null object cannot be written at all, so it is rejected up front and not turned
			// into an empty JSON object.
			if (o == null) throw new ArgumentNullException("o");
			DeviceEntity obj = null;
			// Set to true only when a related object or collection was force-loaded onto obj
			// below; the cache step at the end of the method depends on it.
			bool cacheable = false;
			// A plain cast is wrapped so that a wrong runtime type is logged through m_tracer and
			// reported as an ArgumentException naming the actual and expected types.
			try
			{
				obj = (DeviceEntity)o;
			}
			catch(Exception ex)
			{
				m_tracer.TraceError("Casting Error: {0}", ex);
				throw new ArgumentException(String.Format("Invalid type {0} provided, expected {1}", o.GetType(), typeof(DeviceEntity)));
			}
			// Each block below checks context.ShouldSerialize for one JSON property name. The
			// order of the blocks is the order the properties appear in the output. Scalar
			// properties with a null value are left out completely instead of being written as
			// JSON null.
			if(context.ShouldSerialize("manufacturerModelName"))
			{
				if(obj.ManufacturerModelName == null) {}
				else context.JsonContext.WritePropertyUtil(w, "manufacturerModelName", obj.ManufacturerModelName, (SerializationContext)context, false);
			}
			if(context.ShouldSerialize("operatingSystemName"))
			{
				if(obj.OperatingSystemName == null) {}
				else context.JsonContext.WritePropertyUtil(w, "operatingSystemName", obj.OperatingSystemName, (SerializationContext)context, false);
			}
			// Related-object pattern: if the navigation property is already set, it is written as
			// is. If it is null, it is loaded only when the entity has a Key and the context asks
			// for a force load of this property. A successful load is written; a null result is
			// recorded with RegisterMissTarget and nothing is written.
			if(context.ShouldSerialize("securityDeviceModel"))
			{
				if(obj.SecurityDevice == null)
				{
					// Both the force-load test and the miss record use obj.Key.Value, so an entity
					// with no Key never triggers a load, even when ShouldForceLoad would allow it.
					if(obj.Key.HasValue && context.ShouldForceLoad("securityDeviceModel", obj.Key.Value)) {
						// The lookup uses the entity's SecurityDeviceKey, not its own Key;
						// LoadRelated receives that key even when it is null.
						var value = context.JsonContext.LoadRelated<SecurityDevice>(obj.SecurityDeviceKey);
						if(value != null)
						{
							// The loaded object is stored on the caller's entity, so the input
							// object is changed by serialization, and a later Serialize call sees
							// the property as already filled.
							obj.SecurityDevice = value;
							cacheable = true;
							context.JsonContext.WritePropertyUtil(w, "securityDeviceModel", obj.SecurityDevice, (SerializationContext)context, false);
						}
						else context.RegisterMissTarget("securityDeviceModel", obj.Key.Value);
					}
				}
				else context.JsonContext.WritePropertyUtil(w, "securityDeviceModel", obj.SecurityDevice, (SerializationContext)context, false);
			}
			// The bare key is written under "securityDevice" next to the full object under
			// "securityDeviceModel", so output can hold both when both are selected and set.
			if(context.ShouldSerialize("securityDevice"))
			{
				if(obj.SecurityDeviceKey == null) {}
				else context.JsonContext.WritePropertyUtil(w, "securityDevice", obj.SecurityDeviceKey, (SerializationContext)context, false);
			}
			// Collection pattern: a null list and an empty list are both treated as not loaded.
			// Only then, with a Key and a force-load request, are the children fetched by the
			// entity's own Key. A list already holding items is written without any lookup.
			if(context.ShouldSerialize("address"))
			{
				if(obj.Addresses == null || obj.Addresses.Count == 0)
				{
					if(obj.Key.HasValue && context.ShouldForceLoad("address", obj.Key.Value)) {
						// The loaded sequence is copied into a new List<EntityAddress> so that it
						// can be counted and assigned to the entity's list property.
						var value = new List<EntityAddress>(context.JsonContext.LoadCollection<EntityAddress>(obj.Key.Value));
						// Example: if the entity's Addresses is empty and LoadCollection returns
						// two addresses, the list of two replaces Addresses, cacheable becomes
						// true and "address" is written with two items. If it returns none,
						// "address" is recorded as a miss for this Key and no property is written.
						if(value.Count > 0)
						{
							obj.Addresses = value;
							cacheable = true;
							context.JsonContext.WritePropertyUtil(w, "address", obj.Addresses, (SerializationContext)context, false);
						}
						else context.RegisterMissTarget("address", obj.Key.Value);
					}
				}
				else context.JsonContext.WritePropertyUtil(w, "address", obj.Addresses, (SerializationContext)context, false);
			}
			// Same related-object pattern as securityDeviceModel, loading a Concept by
			// ClassConceptKey.
			if(context.ShouldSerialize("classConceptModel"))
			{
				if(obj.ClassConcept == null)
				{
					if(obj.Key.HasValue && context.ShouldForceLoad("classConceptModel", obj.Key.Value)) {
						var value = context.JsonContext.LoadRelated<Concept>(obj.ClassConceptKey);
						if(value != null)
						{
							obj.ClassConcept = value;
							cacheable = true;
							context.JsonContext.WritePropertyUtil(w, "classConceptModel", obj.ClassConcept, (SerializationContext)context, false);
						}
						else context.RegisterMissTarget("classConceptModel", obj.Key.Value);
					}
				}
				else context.JsonContext.WritePropertyUtil(w, "classConceptModel", obj.ClassConcept, (SerializationContext)context, false);
			}
			if(context.ShouldSerialize("classConcept"))
			{
				if(obj.ClassConceptKey == null) {}
				else context.JsonContext.WritePropertyUtil(w, "classConcept", obj.ClassConceptKey, (SerializationContext)context, false);
			}
			// The creation act is loaded as an Act by CreationActKey, following the same load,
			// write or record-miss steps as the concept properties.
			if(context.ShouldSerialize("creationActModel"))
			{
				if(obj.CreationAct == null)
				{
					if(obj.Key.HasValue && context.ShouldForceLoad("creationActModel", obj.Key.Value)) {
						var value = context.JsonContext.LoadRelated<Act>(obj.CreationActKey);
						if(value != null)
						{
							obj.CreationAct = value;
							cacheable = true;
							context.JsonContext.WritePropertyUtil(w, "creationActModel", obj.CreationAct, (SerializationContext)context, false);
						}
						else context.RegisterMissTarget("creationActModel", obj.Key.Value);
					}
				}
				else context.JsonContext.WritePropertyUtil(w, "creationActModel", obj.CreationAct, (SerializationContext)context, false);
			}
			if(context.ShouldSerialize("creationAct"))
			{
				if(obj.CreationActKey == null) {}
				else context.JsonContext.WritePropertyUtil(w, "creationAct", obj.CreationActKey, (SerializationContext)context, false);
			}
			if(context.ShouldSerialize("determinerConceptModel"))
			{
				if(obj.DeterminerConcept == null)
				{
					if(obj.Key.HasValue && context.ShouldForceLoad("determinerConceptModel", obj.Key.Value)) {
						var value = context.JsonContext.LoadRelated<Concept>(obj.DeterminerConceptKey);
						if(value != null)
						{
							obj.DeterminerConcept = value;
							cacheable = true;
							context.JsonContext.WritePropertyUtil(w, "determinerConceptModel", obj.DeterminerConcept, (SerializationContext)context, false);
						}
						else context.RegisterMissTarget("determinerConceptModel", obj.Key.Value);
					}
				}
				else context.JsonContext.WritePropertyUtil(w, "determinerConceptModel", obj.DeterminerConcept, (SerializationContext)context, false);
			}
			if(context.ShouldSerialize("determinerConcept"))
			{
				if(obj.DeterminerConceptKey == null) {}
				else context.JsonContext.WritePropertyUtil(w, "determinerConcept", obj.DeterminerConceptKey, (SerializationContext)context, false);
			}
			// Extensions, identifiers, names, notes, participations, relationships, tags and
			// telecoms below all follow the collection pattern, each loaded by the entity's own
			// Key.
			if(context.ShouldSerialize("extension"))
			{
				if(obj.Extensions == null || obj.Extensions.Count == 0)
				{
					if(obj.Key.HasValue && context.ShouldForceLoad("extension", obj.Key.Value)) {
						var value = new List<EntityExtension>(context.JsonContext.LoadCollection<EntityExtension>(obj.Key.Value));
						if(value.Count > 0)
						{
							obj.Extensions = value;
							cacheable = true;
							context.JsonContext.WritePropertyUtil(w, "extension", obj.Extensions, (SerializationContext)context, false);
						}
						else context.RegisterMissTarget("extension", obj.Key.Value);
					}
				}
				else context.JsonContext.WritePropertyUtil(w, "extension", obj.Extensions, (SerializationContext)context, false);
			}
			if(context.ShouldSerialize("identifier"))
			{
				if(obj.Identifiers == null || obj.Identifiers.Count == 0)
				{
					if(obj.Key.HasValue && context.ShouldForceLoad("identifier", obj.Key.Value)) {
						var value = new List<EntityIdentifier>(context.JsonContext.LoadCollection<EntityIdentifier>(obj.Key.Value));
						if(value.Count > 0)
						{
							obj.Identifiers = value;
							cacheable = true;
							context.JsonContext.WritePropertyUtil(w, "identifier", obj.Identifiers, (SerializationContext)context, false);
						}
						else context.RegisterMissTarget("identifier", obj.Key.Value);
					}
				}
				else context.JsonContext.WritePropertyUtil(w, "identifier", obj.Identifiers, (SerializationContext)context, false);
			}
			if(context.ShouldSerialize("name"))
			{
				if(obj.Names == null || obj.Names.Count == 0)
				{
					if(obj.Key.HasValue && context.ShouldForceLoad("name", obj.Key.Value)) {
						var value = new List<EntityName>(context.JsonContext.LoadCollection<EntityName>(obj.Key.Value));
						if(value.Count > 0)
						{
							obj.Names = value;
							cacheable = true;
							context.JsonContext.WritePropertyUtil(w, "name", obj.Names, (SerializationContext)context, false);
						}
						else context.RegisterMissTarget("name", obj.Key.Value);
					}
				}
				else context.JsonContext.WritePropertyUtil(w, "name", obj.Names, (SerializationContext)context, false);
			}
			if(context.ShouldSerialize("note"))
			{
				if(obj.Notes == null || obj.Notes.Count == 0)
				{
					if(obj.Key.HasValue && context.ShouldForceLoad("note", obj.Key.Value)) {
						var value = new List<EntityNote>(context.JsonContext.LoadCollection<EntityNote>(obj.Key.Value));
						if(value.Count > 0)
						{
							obj.Notes = value;
							cacheable = true;
							context.JsonContext.WritePropertyUtil(w, "note", obj.Notes, (SerializationContext)context, false);
						}
						else context.RegisterMissTarget("note", obj.Key.Value);
					}
				}
				else context.JsonContext.WritePropertyUtil(w, "note", obj.Notes, (SerializationContext)context, false);
			}
			// Participations are loaded as ActParticipation items keyed by this entity's Key,
			// following the same empty-means-unloaded rule as the other collections.
			if(context.ShouldSerialize("participation"))
			{
				if(obj.Participations == null || obj.Participations.Count == 0)
				{
					if(obj.Key.HasValue && context.ShouldForceLoad("participation", obj.Key.Value)) {
						var value = new List<ActParticipation>(context.JsonContext.LoadCollection<ActParticipation>(obj.Key.Value));
						if(value.Count > 0)
						{
							obj.Participations = value;
							cacheable = true;
							context.JsonContext.WritePropertyUtil(w, "participation", obj.Participations, (SerializationContext)context, false);
						}
						else context.RegisterMissTarget("participation", obj.Key.Value);
					}
				}
				else context.JsonContext.WritePropertyUtil(w, "participation", obj.Participations, (SerializationContext)context, false);
			}
			if(context.ShouldSerialize("relationship"))
			{
				if(obj.Relationships == null || obj.Relationships.Count == 0)
				{
					if(obj.Key.HasValue && context.ShouldForceLoad("relationship", obj.Key.Value)) {
						var value = new List<EntityRelationship>(context.JsonContext.LoadCollection<EntityRelationship>(obj.Key.Value));
						if(value.Count > 0)
						{
							obj.Relationships = value;
							cacheable = true;
							context.JsonContext.WritePropertyUtil(w, "relationship", obj.Relationships, (SerializationContext)context, false);
						}
						else context.RegisterMissTarget("relationship", obj.Key.Value);
					}
				}
				else context.JsonContext.WritePropertyUtil(w, "relationship", obj.Relationships, (SerializationContext)context, false);
			}
			// Status concept follows the related-object pattern, loading a Concept by
			// StatusConceptKey when StatusConcept is null.
			if(context.ShouldSerialize("statusConceptModel"))
			{
				if(obj.StatusConcept == null)
				{
					if(obj.Key.HasValue && context.ShouldForceLoad("statusConceptModel", obj.Key.Value)) {
						var value = context.JsonContext.LoadRelated<Concept>(obj.StatusConceptKey);
						if(value != null)
						{
							obj.StatusConcept = value;
							cacheable = true;
							context.JsonContext.WritePropertyUtil(w, "statusConceptModel", obj.StatusConcept, (SerializationContext)context, false);
						}
						else context.RegisterMissTarget("statusConceptModel", obj.Key.Value);
					}
				}
				else context.JsonContext.WritePropertyUtil(w, "statusConceptModel", obj.StatusConcept, (SerializationContext)context, false);
			}
			if(context.ShouldSerialize("statusConcept"))
			{
				if(obj.StatusConceptKey == null) {}
				else context.JsonContext.WritePropertyUtil(w, "statusConcept", obj.StatusConceptKey, (SerializationContext)context, false);
			}
			if(context.ShouldSerialize("tag"))
			{
				if(obj.Tags == null || obj.Tags.Count == 0)
				{
					if(obj.Key.HasValue && context.ShouldForceLoad("tag", obj.Key.Value)) {
						var value = new List<EntityTag>(context.JsonContext.LoadCollection<EntityTag>(obj.Key.Value));
						if(value.Count > 0)
						{
							obj.Tags = value;
							cacheable = true;
							context.JsonContext.WritePropertyUtil(w, "tag", obj.Tags, (SerializationContext)context, false);
						}
						else context.RegisterMissTarget("tag", obj.Key.Value);
					}
				}
				else context.JsonContext.WritePropertyUtil(w, "tag", obj.Tags, (SerializationContext)context, false);
			}
			if(context.ShouldSerialize("telecom"))
			{
				if(obj.Telecoms == null || obj.Telecoms.Count == 0)
				{
					if(obj.Key.HasValue && context.ShouldForceLoad("telecom", obj.Key.Value)) {
						var value = new List<EntityTelecomAddress>(context.JsonContext.LoadCollection<EntityTelecomAddress>(obj.Key.Value));
						if(value.Count > 0)
						{
							obj.Telecoms = value;
							cacheable = true;
							context.JsonContext.WritePropertyUtil(w, "telecom", obj.Telecoms, (SerializationContext)context, false);
						}
						else context.RegisterMissTarget("telecom", obj.Key.Value);
					}
				}
				else context.JsonContext.WritePropertyUtil(w, "telecom", obj.Telecoms, (SerializationContext)context, false);
			}
			// Here the key property "template" is written before "templateModel", the reverse of
			// the model-then-key order used for the concept, act and device properties.
			if(context.ShouldSerialize("template"))
			{
				if(obj.TemplateKey == null) {}
				else context.JsonContext.WritePropertyUtil(w, "template", obj.TemplateKey, (SerializationContext)context, false);
			}
			// The template is loaded as a TemplateDefinition by TemplateKey under the same
			// force-load rules.
			if(context.ShouldSerialize("templateModel"))
			{
				if(obj.Template == null)
				{
					if(obj.Key.HasValue && context.ShouldForceLoad("templateModel", obj.Key.Value)) {
						var value = context.JsonContext.LoadRelated<TemplateDefinition>(obj.TemplateKey);
						if(value != null)
						{
							obj.Template = value;
							cacheable = true;
							context.JsonContext.WritePropertyUtil(w, "templateModel", obj.Template, (SerializationContext)context, false);
						}
						else context.RegisterMissTarget("templateModel", obj.Key.Value);
					}
				}
				else context.JsonContext.WritePropertyUtil(w, "templateModel", obj.Template, (SerializationContext)context, false);
			}
			if(context.ShouldSerialize("typeConceptModel"))
			{
				if(obj.TypeConcept == null)
				{
					if(obj.Key.HasValue && context.ShouldForceLoad("typeConceptModel", obj.Key.Value)) {
						var value = context.JsonContext.LoadRelated<Concept>(obj.TypeConceptKey);
						if(value != null)
						{
							obj.TypeConcept = value;
							cacheable = true;
							context.JsonContext.WritePropertyUtil(w, "typeConceptModel", obj.TypeConcept, (SerializationContext)context, false);
						}
						else context.RegisterMissTarget("typeConceptModel", obj.Key.Value);
					}
				}
				else context.JsonContext.WritePropertyUtil(w, "typeConceptModel", obj.TypeConcept, (SerializationContext)context, false);
			}
			if(context.ShouldSerialize("typeConcept"))
			{
				if(obj.TypeConceptKey == null) {}
				else context.JsonContext.WritePropertyUtil(w, "typeConcept", obj.TypeConceptKey, (SerializationContext)context, false);
			}
			// The version fields are written only when set; nothing is loaded for them.
			if(context.ShouldSerialize("previousVersion"))
			{
				if(obj.PreviousVersionKey == null) {}
				else context.JsonContext.WritePropertyUtil(w, "previousVersion", obj.PreviousVersionKey, (SerializationContext)context, false);
			}
			if(context.ShouldSerialize("version"))
			{
				if(obj.VersionKey == null) {}
				else context.JsonContext.WritePropertyUtil(w, "version", obj.VersionKey, (SerializationContext)context, false);
			}
			// VersionSequence is written under "sequence"; when it is null the property is left
			// out.
			if(context.ShouldSerialize("sequence"))
			{
				if(obj.VersionSequence == null) {}
				else context.JsonContext.WritePropertyUtil(w, "sequence", obj.VersionSequence, (SerializationContext)context, false);
			}
			// Creation time is written twice over when both names are selected: the typed
			// CreationTime as "creationTimeModel" and the string CreationTimeXml as
			// "creationTime".
			if(context.ShouldSerialize("creationTimeModel"))
			{
				if(obj.CreationTime == null) {}
				else context.JsonContext.WritePropertyUtil(w, "creationTimeModel", obj.CreationTime, (SerializationContext)context, false);
			}
			if(context.ShouldSerialize("creationTime"))
			{
				if(obj.CreationTimeXml == null) {}
				else context.JsonContext.WritePropertyUtil(w, "creationTime", obj.CreationTimeXml, (SerializationContext)context, false);
			}
			// Obsoletion time has the same typed and string pair as creation time; both are left
			// out when null.
			if(context.ShouldSerialize("obsoletionTimeModel"))
			{
				if(obj.ObsoletionTime == null) {}
				else context.JsonContext.WritePropertyUtil(w, "obsoletionTimeModel", obj.ObsoletionTime, (SerializationContext)context, false);
			}
			if(context.ShouldSerialize("obsoletionTime"))
			{
				if(obj.ObsoletionTimeXml == null) {}
				else context.JsonContext.WritePropertyUtil(w, "obsoletionTime", obj.ObsoletionTimeXml, (SerializationContext)context, false);
			}
			// Only the creator and obsoleter keys are written here; no user objects are loaded for
			// them.
			if(context.ShouldSerialize("createdBy"))
			{
				if(obj.CreatedByKey == null) {}
				else context.JsonContext.WritePropertyUtil(w, "createdBy", obj.CreatedByKey, (SerializationContext)context, false);
			}
			if(context.ShouldSerialize("obsoletedBy"))
			{
				if(obj.ObsoletedByKey == null) {}
				else context.JsonContext.WritePropertyUtil(w, "obsoletedBy", obj.ObsoletedByKey, (SerializationContext)context, false);
			}
			// The entity's own Key is written last, as "id".
			if(context.ShouldSerialize("id"))
			{
				if(obj.Key == null) {}
				else context.JsonContext.WritePropertyUtil(w, "id", obj.Key, (SerializationContext)context, false);
			}
			// Stash this object in the cache?
			if (cacheable && obj.LoadState != LoadState.None && obj.Key.HasValue && obj.VersionKey.HasValue)
			{
				ApplicationServiceContext.Current.GetService<IDataCachingService>()?.Add(obj);
			}
		}
    
		/// <summary>
		/// Deserialize the object.
		/// </summary>
		public object Deserialize(JsonReader r, Type asType, JsonSerializationContext context)
		{
			// A fresh DeviceEntity is filled property by property. Properties absent from the JSON
			// keep the defaults of a new instance.
			DeviceEntity retVal = new DeviceEntity();
			// d is the depth of the EndObject token that closes this object. When the reader is
			// not on StartObject (for example, when another formatter hands over while on a
			// "$type" value inside the object), the current depth is one level deeper, so d is
			// lowered by one.
			int d = r.Depth;
			if (r.TokenType != JsonToken.StartObject) d--;
			// Example: a reader on StartObject at depth 0 gives d = 0, and the loop ends at the
			// EndObject back at depth 0. If the input runs out before that, the loop ends and the
			// partly filled entity is returned.
			while (r.Read())
			{
				// Only property names and the closing EndObject are expected at this level. Any
				// other token at this point, or an EndObject at another depth, throws "JSON in
				// invalid state".
				if (r.TokenType == JsonToken.PropertyName)
					if ("id".Equals(r.Value))
					{
						// Each branch first moves the reader from the property name to its value,
						// then reads that value with a child context named after the property,
						// with retVal as its parent.
						r.Read();
						var obj = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("id", context.JsonContext, retVal, context));
						// A null result leaves the property unchanged, so an explicit JSON null
						// cannot clear a value.
						if (obj != null) {
							retVal.Key = (Guid?)obj;
						}
					}
					else             
					if ("obsoletedBy".Equals(r.Value))
					{
						r.Read();
						var obj = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("obsoletedBy", context.JsonContext, retVal, context));
						if (obj != null) {
							retVal.ObsoletedByKey = (Guid?)obj;
						}
					}
					else             
					if ("createdBy".Equals(r.Value))
					{
						r.Read();
						var obj = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("createdBy", context.JsonContext, retVal, context));
						if (obj != null) {
							retVal.CreatedByKey = (Guid?)obj;
						}
					}
					else             
					if ("obsoletedByModel".Equals(r.Value))
					{
						r.Read();
						var obj = context.JsonContext.ReadElementUtil(r, typeof(SecurityUser), new JsonSerializationContext("obsoletedByModel", context.JsonContext, retVal, context));
						if (obj != null) {
							retVal.ObsoletedBy = (SecurityUser)obj;
						}
					}
					else             
					if ("createdByModel".Equals(r.Value))
					{
						r.Read();
						var obj = context.JsonContext.ReadElementUtil(r, typeof(SecurityUser), new JsonSerializationContext("createdByModel", context.JsonContext, retVal, context));
						if (obj != null) {
							retVal.CreatedBy = (SecurityUser)obj;
						}
					}
					else             
					if ("obsoletionTime".Equals(r.Value))
					{
						r.Read();
						var obj = context.JsonContext.ReadElementUtil(r, typeof(String), new JsonSerializationContext("obsoletionTime", context.JsonContext, retVal, context));
						if (obj != null) {
							retVal.ObsoletionTimeXml = (String)obj;
						}
					}
					else             
					if ("obsoletionTimeModel".Equals(r.Value))
					{
						r.Read();
						var obj = context.JsonContext.ReadElementUtil(r, typeof(DateTimeOffset?), new JsonSerializationContext("obsoletionTimeModel", context.JsonContext, retVal, context));
						if (obj != null) {
							retVal.ObsoletionTime = (DateTimeOffset?)obj;
						}
					}
					else             
					if ("creationTime".Equals(r.Value))
					{
						r.Read();
						var obj = context.JsonContext.ReadElementUtil(r, typeof(String), new JsonSerializationContext("creationTime", context.JsonContext, retVal, context));
						if (obj != null) {
							retVal.CreationTimeXml = (String)obj;
						}
					}
					else             
					if ("creationTimeModel".Equals(r.Value))
					{
						r.Read();
						// Unlike obsoletionTimeModel, creation time is read as a non-nullable
						// DateTimeOffset.
						var obj = context.JsonContext.ReadElementUtil(r, typeof(DateTimeOffset), new JsonSerializationContext("creationTimeModel", context.JsonContext, retVal, context));
						if (obj != null) {
							retVal.CreationTime = (DateTimeOffset)obj;
						}
					}
					else             
					if ("sequence".Equals(r.Value))
					{
						r.Read();
						var obj = context.JsonContext.ReadElementUtil(r, typeof(Decimal?), new JsonSerializationContext("sequence", context.JsonContext, retVal, context));
						if (obj != null) {
							retVal.VersionSequence = (Decimal?)obj;
						}
					}
					else             
					if ("version".Equals(r.Value))
					{
						r.Read();
						var obj = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("version", context.JsonContext, retVal, context));
						if (obj != null) {
							retVal.VersionKey = (Guid?)obj;
						}
					}
					else             
					if ("previousVersion".Equals(r.Value))
					{
						r.Read();
						var obj = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("previousVersion", context.JsonContext, retVal, context));
						if (obj != null) {
							retVal.PreviousVersionKey = (Guid?)obj;
						}
					}
					else             
					if ("typeConcept".Equals(r.Value))
					{
						r.Read();
						var obj = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("typeConcept", context.JsonContext, retVal, context));
						if (obj != null) {
							retVal.TypeConceptKey = (Guid?)obj;
						}
					}
					else             
					if ("typeConceptModel".Equals(r.Value))
					{
						r.Read();
						var obj = context.JsonContext.ReadElementUtil(r, typeof(Concept), new JsonSerializationContext("typeConceptModel", context.JsonContext, retVal, context));
						if (obj != null) {
							retVal.TypeConcept = (Concept)obj;
						}
					}
					else             
					if ("templateModel".Equals(r.Value))
					{
						r.Read();
						var obj = context.JsonContext.ReadElementUtil(r, typeof(TemplateDefinition), new JsonSerializationContext("templateModel", context.JsonContext, retVal, context));
						if (obj != null) {
							retVal.Template = (TemplateDefinition)obj;
						}
					}
					else             
					if ("template".Equals(r.Value))
					{
						r.Read();
						var obj = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("template", context.JsonContext, retVal, context));
						if (obj != null) {
							retVal.TemplateKey = (Guid?)obj;
						}
					}
					else             
					if ("telecom".Equals(r.Value))
					{
						r.Read();
						// Collections are read as concrete List<T> types and assigned as whole
						// lists, replacing any earlier list and not merging with it.
						var obj = context.JsonContext.ReadElementUtil(r, typeof(List<EntityTelecomAddress>), new JsonSerializationContext("telecom", context.JsonContext, retVal, context));
						if (obj != null) {
							retVal.Telecoms = (List<EntityTelecomAddress>)obj;
						}
					}
					else             
					if ("tag".Equals(r.Value))
					{
						r.Read();
						var obj = context.JsonContext.ReadElementUtil(r, typeof(List<EntityTag>), new JsonSerializationContext("tag", context.JsonContext, retVal, context));
						if (obj != null) {
							retVal.Tags = (List<EntityTag>)obj;
						}
					}
					else             
					if ("statusConcept".Equals(r.Value))
					{
						r.Read();
						var obj = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("statusConcept", context.JsonContext, retVal, context));
						if (obj != null) {
							retVal.StatusConceptKey = (Guid?)obj;
						}
					}
					else             
					if ("statusConceptModel".Equals(r.Value))
					{
						r.Read();
						var obj = context.JsonContext.ReadElementUtil(r, typeof(Concept), new JsonSerializationContext("statusConceptModel", context.JsonContext, retVal, context));
						if (obj != null) {
							retVal.StatusConcept = (Concept)obj;
						}
					}
					else             
					if ("relationship".Equals(r.Value))
					{
						r.Read();
						var obj = context.JsonContext.ReadElementUtil(r, typeof(List<EntityRelationship>), new JsonSerializationContext("relationship", context.JsonContext, retVal, context));
						if (obj != null) {
							retVal.Relationships = (List<EntityRelationship>)obj;
						}
					}
					else             
					if ("participation".Equals(r.Value))
					{
						r.Read();
						var obj = context.JsonContext.ReadElementUtil(r, typeof(List<ActParticipation>), new JsonSerializationContext("participation", context.JsonContext, retVal, context));
						if (obj != null) {
							retVal.Participations = (List<ActParticipation>)obj;
						}
					}
					else             
					if ("note".Equals(r.Value))
					{
						r.Read();
						var obj = context.JsonContext.ReadElementUtil(r, typeof(List<EntityNote>), new JsonSerializationContext("note", context.JsonContext, retVal, context));
						if (obj != null) {
							retVal.Notes = (List<EntityNote>)obj;
						}
					}
					else             
					if ("name".Equals(r.Value))
					{
						r.Read();
						var obj = context.JsonContext.ReadElementUtil(r, typeof(List<EntityName>), new JsonSerializationContext("name", context.JsonContext, retVal, context));
						if (obj != null) {
							retVal.Names = (List<EntityName>)obj;
						}
					}
					else             
					if ("identifier".Equals(r.Value))
					{
						r.Read();
						var obj = context.JsonContext.ReadElementUtil(r, typeof(List<EntityIdentifier>), new JsonSerializationContext("identifier", context.JsonContext, retVal, context));
						if (obj != null) {
							retVal.Identifiers = (List<EntityIdentifier>)obj;
						}
					}
					else             
					if ("extension".Equals(r.Value))
					{
						r.Read();
						var obj = context.JsonContext.ReadElementUtil(r, typeof(List<EntityExtension>), new JsonSerializationContext("extension", context.JsonContext, retVal, context));
						if (obj != null) {
							retVal.Extensions = (List<EntityExtension>)obj;
						}
					}
					else             
					if ("determinerConcept".Equals(r.Value))
					{
						r.Read();
						var obj = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("determinerConcept", context.JsonContext, retVal, context));
						if (obj != null) {
							retVal.DeterminerConceptKey = (Guid?)obj;
						}
					}
					else             
					if ("determinerConceptModel".Equals(r.Value))
					{
						r.Read();
						var obj = context.JsonContext.ReadElementUtil(r, typeof(Concept), new JsonSerializationContext("determinerConceptModel", context.JsonContext, retVal, context));
						if (obj != null) {
							retVal.DeterminerConcept = (Concept)obj;
						}
					}
					else             
					if ("creationAct".Equals(r.Value))
					{
						r.Read();
						var obj = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("creationAct", context.JsonContext, retVal, context));
						if (obj != null) {
							retVal.CreationActKey = (Guid?)obj;
						}
					}
					else             
					if ("creationActModel".Equals(r.Value))
					{
						r.Read();
						var obj = context.JsonContext.ReadElementUtil(r, typeof(Act), new JsonSerializationContext("creationActModel", context.JsonContext, retVal, context));
						if (obj != null) {
							retVal.CreationAct = (Act)obj;
						}
					}
					else             
					if ("classConcept".Equals(r.Value))
					{
						r.Read();
						var obj = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("classConcept", context.JsonContext, retVal, context));
						if (obj != null) {
							retVal.ClassConceptKey = (Guid?)obj;
						}
					}
					else             
					if ("classConceptModel".Equals(r.Value))
					{
						r.Read();
						var obj = context.JsonContext.ReadElementUtil(r, typeof(Concept), new JsonSerializationContext("classConceptModel", context.JsonContext, retVal, context));
						if (obj != null) {
							retVal.ClassConcept = (Concept)obj;
						}
					}
					else             
					if ("address".Equals(r.Value))
					{
						r.Read();
						var obj = context.JsonContext.ReadElementUtil(r, typeof(List<EntityAddress>), new JsonSerializationContext("address", context.JsonContext, retVal, context));
						if (obj != null) {
							retVal.Addresses = (List<EntityAddress>)obj;
						}
					}
					else             
					if ("securityDevice".Equals(r.Value))
					{
						r.Read();
						var obj = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("securityDevice", context.JsonContext, retVal, context));
						if (obj != null) {
							retVal.SecurityDeviceKey = (Guid?)obj;
						}
					}
					else             
					if ("securityDeviceModel".Equals(r.Value))
					{
						r.Read();
						var obj = context.JsonContext.ReadElementUtil(r, typeof(SecurityDevice), new JsonSerializationContext("securityDeviceModel", context.JsonContext, retVal, context));
						if (obj != null) {
							retVal.SecurityDevice = (SecurityDevice)obj;
						}
					}
					else             
					if ("operatingSystemName".Equals(r.Value))
					{
						r.Read();
						var obj = context.JsonContext.ReadElementUtil(r, typeof(String), new JsonSerializationContext("operatingSystemName", context.JsonContext, retVal, context));
						if (obj != null) {
							retVal.OperatingSystemName = (String)obj;
						}
					}
					else             
					if ("manufacturerModelName".Equals(r.Value))
					{
						r.Read();
						var obj = context.JsonContext.ReadElementUtil(r, typeof(String), new JsonSerializationContext("manufacturerModelName", context.JsonContext, retVal, context));
						if (obj != null) {
							retVal.ManufacturerModelName = (String)obj;
						}
					}
					else             
						if ("$type".Equals(r.Value))
						{
							// The "$type" value is read as a string and bound to a CLR type in the
							// model assembly through m_binder.
							Type type = m_binder.BindToType("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString());
							// If the bound type is DeviceEntity itself, the loop simply goes on
							// reading properties into retVal.
							if(type != typeof(DeviceEntity)) {
								// For any other type, that type's formatter continues reading from
								// the current position. That is why Deserialize lowers d when it
								// does not start on StartObject.
								var retVal2 = (DeviceEntity)context.JsonContext.GetFormatter(type).Deserialize(r, type, context);
								// CopyObjectData is called on the subtype result with the partly
								// filled retVal and true, covering properties that came before
								// "$type"; the subtype result is returned in place of retVal.
								retVal2.CopyObjectData(retVal, true);
								return retVal2;
							}
						}
						else
							r.Skip();
				else if (r.TokenType == JsonToken.EndObject && r.Depth == d)
					return retVal;
				else
					throw new JsonSerializationException("JSON in invalid state");
			}
			// Reached only when the reader has no more tokens before the matching EndObject.
			return retVal;
		}
    
		/// <summary>
		/// From simple value.
		/// </summary>
		public object FromSimpleValue(object o)
		{
			// DeviceEntity has no simple-value form, so this always returns null whatever the
			// input.
			return null;
		}
    
		/// <summary>
		/// Get simple value serialization.
		/// </summary>
		public object GetSimpleValue(Object o)
		{
			// Likewise always returns null; a DeviceEntity is only ever written as a full JSON
			// object by Serialize.
			return null;
		}
    
		/// <summary>
		/// Used only for resolving "$type" values to model types during Deserialize.
		/// </summary>
		private ModelSerializationBinder m_binder = new ModelSerializationBinder();
    	/// <summary>
    	/// Used to log the cast failure in Serialize before it is rethrown as an ArgumentException.
    	/// </summary>
    	private Tracer m_tracer = Tracer.GetTracer(typeof(DeviceEntityViewModelSerializer));
    }
}
