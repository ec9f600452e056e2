/*
 * Writes a Patient's properties into an already-open JSON object and reads a Patient back from a
 * JSON object for the applet view-model layer. Serialize checks each property against the
 * context's filter in a fixed order. When a referenced model or child collection is missing, it
 * may load it through the JSON context, attach it to the patient, write it, and afterwards offer
 * the patient to the caching service. Deserialize walks property tokens until the object's closing
 * token and assigns each recognised value. A "$type" property can hand the rest of the read to the
 * formatter for another type. HandlesType ties this formatter to Patient.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObveLor.Core.Applets.ViewModel;
using ObveLor.Core.Applets.ViewModel.Json;
using Newtonsoft.Json;
using ObveLor.Core.Model.Serialization;
using ObveLor.Core.Model.Acts;
using ObveLor.Core.Model.DataTypes;
using ObveLor.Core.Model.Entities;
using ObveLor.Core.Model.Roles;

namespace ObveLor.Core.Model.Json.Formatter
{
	/// <summary>
	/// Represents a view model serializer for <see cref="Patient"/>
	/// </summary>
	public class PatientViewModelSerializer : ObveLor.Core.Applets.ViewModel.Json.IJsonViewModelTypeFormatter
	{
	
		// Model serialization binder
		private ModelSerializationBinder m_binder = new ModelSerializationBinder();
		// Tracer
		private ObveLor.Core.Diagnostics.Tracer m_tracer = ObveLor.Core.Diagnostics.Tracer.GetTracer(typeof(PatientViewModelSerializer));

	
	    /// <summary>
	    /// Gets the type that this formatter handles
	    /// </summary>
	    public Type HandlesType { get { return typeof(Patient) ; } }
	
	    /// <summary>
	    /// Serialize the object 
	    /// </summary>
		public void Serialize(JsonWriter w, IdentifiedData o, ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext context)
		{
		    
			// The argument is checked before the cast, so a null gives ArgumentNullException
			// rather than the ArgumentException used for a wrong type.
			if(o == null)
				throw new ArgumentNullException(nameof(o));
	
			// obj is the typed view used by every block below; it and dataDirty live for the whole
			// call.
			Patient obj = null;
			ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext subContext = null;
			// Set to true only when a block loads a missing reference or collection and assigns it
			// to obj; the cache step at the end runs only when this is true.
			bool dataDirty = false;
			try {
				// A direct cast, so any IdentifiedData that is not a Patient or a subclass of
				// Patient lands in the catch below.
				obj = (Patient)o;
			}
			catch(Exception e) {
				// The tracer gets the full exception, while the caller gets an ArgumentException
				// naming the actual and expected types.
				m_tracer.TraceError("Casting Error: {0}", e);
				throw new ArgumentException(string.Format("Invalid type {0} provided, expected {1}", o.GetType(), typeof(Patient)));
			}
            
			#region DeceasedDateXml
			// Scalar pattern used by many blocks: ask the context whether this JSON name is
			// wanted, then write it only when it has a value. Serialize writes no StartObject or
			// EndObject itself, so the caller must open and close the object around this call.
			if(context.ShouldSerialize("deceasedDate")) {
				// A null value writes nothing, so the JSON omits the property instead of holding
				// an explicit null; the empty statement is the "do nothing" branch.
				if(obj.DeceasedDateXml == null)
					;
				else
					context.JsonContext.WritePropertyUtil(w, "deceasedDate", obj.DeceasedDateXml, context);
			}
			#endregion
			#region DeceasedDatePrecision
			// Same scalar pattern. A precision is written even when deceasedDate was filtered out
			// or null, because the two checks are independent.
			if(context.ShouldSerialize("deceasedDatePrecision")) {
				if(obj.DeceasedDatePrecision == null)
					;
				else
					context.JsonContext.WritePropertyUtil(w, "deceasedDatePrecision", obj.DeceasedDatePrecision, context);
			}
			#endregion
			#region MultipleBirthOrder
			// Written only when non-null. For example, 2 is written as "multipleBirthOrder" and
			// null leaves the name out.
			if(context.ShouldSerialize("multipleBirthOrder")) {
				if(obj.MultipleBirthOrder == null)
					;
				else
					context.JsonContext.WritePropertyUtil(w, "multipleBirthOrder", obj.MultipleBirthOrder, context);
			}
			#endregion
			#region GenderConcept
			// The key form ("genderConcept") carries only the identifier. The model form
			// ("genderConceptModel") below carries the full Concept, and the two are filtered
			// separately.
			if(context.ShouldSerialize("genderConcept")) {
				if(obj.GenderConceptKey == null)
					;
				else
					context.JsonContext.WritePropertyUtil(w, "genderConcept", obj.GenderConceptKey, context);
			}
			#endregion
			#region GenderConceptXml
			// Reference pattern. If the model is already on obj it is written directly. Otherwise
			// it is loaded only when the patient has a Key and the context asks to force-load this
			// property for that Key. With no Key, or no force-load request, nothing is written.
			if(context.ShouldSerialize("genderConceptModel")) {
				if(obj.GenderConcept == null) 
				{
					// Key is tested first, so the (Guid) cast that follows cannot see a null Key.
					if(obj.Key != null && context.ShouldForceLoad("genderConceptModel", (Guid)obj.Key))
					{
						// The lookup uses the patient's GenderConceptKey, not its own Key; the
						// patient's Key serves only for the force-load check and the miss
						// registration.
						var val = context.JsonContext.LoadRelated<Concept>(obj.GenderConceptKey);
						if(val != null)
						{
					 		// Assigning the loaded concept mutates the caller's Patient instance.
					 		// Later reads of obj.GenderConcept see it, and dataDirty marks the
					 		// patient for the cache step at the end.
					 		obj.GenderConcept = val;
					 		dataDirty = true;
					 		context.JsonContext.WritePropertyUtil(w, "genderConceptModel", obj.GenderConcept, context);
						}
						else
							context.RegisterMissTarget("genderConceptModel",(Guid)obj.Key);
					}
					
				}
				else
					context.JsonContext.WritePropertyUtil(w, "genderConceptModel", obj.GenderConcept, context);
			}
			#endregion
			#region DateOfBirthPrecision
			// Scalar pattern; the precision is filtered and written independently of the
			// dateOfBirth value.
			if(context.ShouldSerialize("dateOfBirthPrecision")) {
				if(obj.DateOfBirthPrecision == null)
					;
				else
					context.JsonContext.WritePropertyUtil(w, "dateOfBirthPrecision", obj.DateOfBirthPrecision, context);
			}
			#endregion
			#region DateOfBirthXml
			// The string form DateOfBirthXml is what goes out under "dateOfBirth".
			if(context.ShouldSerialize("dateOfBirth")) {
				if(obj.DateOfBirthXml == null)
					;
				else
					context.JsonContext.WritePropertyUtil(w, "dateOfBirth", obj.DateOfBirthXml, context);
			}
			#endregion
			#region LanguageCommunication
			// Collection pattern. A null or empty list counts as not loaded. With a Key and a
			// force-load request, the collection is fetched by the patient's own Key. It is
			// written only if the fetch returns at least one item; otherwise a miss is registered
			// for "language" and that Key.
			if(context.ShouldSerialize("language")) {
				// An empty list is never written. For example, Count == 0 with no force-load
				// writes nothing, rather than an empty JSON array.
				if(obj.LanguageCommunication == null || obj.LanguageCommunication.Count == 0) 
				{
					if(obj.Key != null && context.ShouldForceLoad("language", (Guid)obj.Key))
					{
						// The loaded enumerable is copied into a new List, so Count can be tested
						// and the list assigned to the patient's list property.
						var val = new List<PersonLanguageCommunication>(context.JsonContext.LoadCollection<PersonLanguageCommunication>((Guid)obj.Key));
						// When the fetch returns zero items the patient's own list stays as it was
						// (null or empty), and RegisterMissTarget records "language" for this
						// patient Key.
						if(val.Count>0)
						{
					 		// Assigning replaces the patient's list and sets dataDirty, so a
					 		// successful load also feeds the cache step.
					 		obj.LanguageCommunication = val;
					 		dataDirty = true;
					 		context.JsonContext.WritePropertyUtil(w, "language", obj.LanguageCommunication, context);
						}
						else
							context.RegisterMissTarget("language",(Guid)obj.Key);
					}
					
				}
				else
					context.JsonContext.WritePropertyUtil(w, "language", obj.LanguageCommunication, context);
			}
			#endregion
			#region Addresses
			// Same collection pattern for addresses, loaded by the patient's Key as EntityAddress
			// items.
			if(context.ShouldSerialize("address")) {
				if(obj.Addresses == null || obj.Addresses.Count == 0) 
				{
					if(obj.Key != null && context.ShouldForceLoad("address", (Guid)obj.Key))
					{
						var val = new List<EntityAddress>(context.JsonContext.LoadCollection<EntityAddress>((Guid)obj.Key));
						if(val.Count>0)
						{
					 		obj.Addresses = val;
					 		dataDirty = true;
					 		context.JsonContext.WritePropertyUtil(w, "address", obj.Addresses, context);
						}
						else
							context.RegisterMissTarget("address",(Guid)obj.Key);
					}
					
				}
				else
					context.JsonContext.WritePropertyUtil(w, "address", obj.Addresses, context);
			}
			#endregion
			#region ClassConceptModel
			// Reference pattern for the class concept, loaded by ClassConceptKey. Here the model
			// block comes before the key block, so "classConceptModel" precedes "classConcept" in
			// the output.
			if(context.ShouldSerialize("classConceptModel")) {
				if(obj.ClassConcept == null) 
				{
					if(obj.Key != null && context.ShouldForceLoad("classConceptModel", (Guid)obj.Key))
					{
						var val = context.JsonContext.LoadRelated<Concept>(obj.ClassConceptKey);
						if(val != null)
						{
					 		obj.ClassConcept = val;
					 		dataDirty = true;
					 		context.JsonContext.WritePropertyUtil(w, "classConceptModel", obj.ClassConcept, context);
						}
						else
							context.RegisterMissTarget("classConceptModel",(Guid)obj.Key);
					}
					
				}
				else
					context.JsonContext.WritePropertyUtil(w, "classConceptModel", obj.ClassConcept, context);
			}
			#endregion
			#region ClassConceptKey
			// Key form of the class concept; it is written whenever non-null, whether or not the
			// model was written above.
			if(context.ShouldSerialize("classConcept")) {
				if(obj.ClassConceptKey == null)
					;
				else
					context.JsonContext.WritePropertyUtil(w, "classConcept", obj.ClassConceptKey, context);
			}
			#endregion
			#region CreationActModel
			// Reference pattern with an Act target, loaded through LoadRelated<Act> by
			// CreationActKey.
			if(context.ShouldSerialize("creationActModel")) {
				if(obj.CreationAct == null) 
				{
					if(obj.Key != null && context.ShouldForceLoad("creationActModel", (Guid)obj.Key))
					{
						var val = context.JsonContext.LoadRelated<Act>(obj.CreationActKey);
						if(val != null)
						{
					 		obj.CreationAct = val;
					 		dataDirty = true;
					 		context.JsonContext.WritePropertyUtil(w, "creationActModel", obj.CreationAct, context);
						}
						else
							context.RegisterMissTarget("creationActModel",(Guid)obj.Key);
					}
					
				}
				else
					context.JsonContext.WritePropertyUtil(w, "creationActModel", obj.CreationAct, context);
			}
			#endregion
			#region CreationActKey
			// Scalar key for the creation act, independent of the model block above.
			if(context.ShouldSerialize("creationAct")) {
				if(obj.CreationActKey == null)
					;
				else
					context.JsonContext.WritePropertyUtil(w, "creationAct", obj.CreationActKey, context);
			}
			#endregion
			#region DeterminerConceptModel
			// Reference pattern for the determiner concept, loaded by DeterminerConceptKey.
			if(context.ShouldSerialize("determinerConceptModel")) {
				if(obj.DeterminerConcept == null) 
				{
					if(obj.Key != null && context.ShouldForceLoad("determinerConceptModel", (Guid)obj.Key))
					{
						var val = context.JsonContext.LoadRelated<Concept>(obj.DeterminerConceptKey);
						if(val != null)
						{
					 		obj.DeterminerConcept = val;
					 		dataDirty = true;
					 		context.JsonContext.WritePropertyUtil(w, "determinerConceptModel", obj.DeterminerConcept, context);
						}
						else
							context.RegisterMissTarget("determinerConceptModel",(Guid)obj.Key);
					}
					
				}
				else
					context.JsonContext.WritePropertyUtil(w, "determinerConceptModel", obj.DeterminerConcept, context);
			}
			#endregion
			#region DeterminerConceptKey
			// Key form of the determiner concept, written whenever non-null.
			if(context.ShouldSerialize("determinerConcept")) {
				if(obj.DeterminerConceptKey == null)
					;
				else
					context.JsonContext.WritePropertyUtil(w, "determinerConcept", obj.DeterminerConceptKey, context);
			}
			#endregion
			#region Extension
			// Collection pattern for extensions, fetched as EntityExtension items by the patient's
			// Key.
			if(context.ShouldSerialize("extension")) {
				if(obj.Extensions == null || obj.Extensions.Count == 0) 
				{
					if(obj.Key != null && context.ShouldForceLoad("extension", (Guid)obj.Key))
					{
						var val = new List<EntityExtension>(context.JsonContext.LoadCollection<EntityExtension>((Guid)obj.Key));
						if(val.Count>0)
						{
					 		obj.Extensions = val;
					 		dataDirty = true;
					 		context.JsonContext.WritePropertyUtil(w, "extension", obj.Extensions, context);
						}
						else
							context.RegisterMissTarget("extension",(Guid)obj.Key);
					}
					
				}
				else
					context.JsonContext.WritePropertyUtil(w, "extension", obj.Extensions, context);
			}
			#endregion
			#region Identifiers
			// Collection pattern for identifiers. As everywhere, an empty list is treated the same
			// as a null one.
			if(context.ShouldSerialize("identifier")) {
				if(obj.Identifiers == null || obj.Identifiers.Count == 0) 
				{
					if(obj.Key != null && context.ShouldForceLoad("identifier", (Guid)obj.Key))
					{
						var val = new List<EntityIdentifier>(context.JsonContext.LoadCollection<EntityIdentifier>((Guid)obj.Key));
						if(val.Count>0)
						{
					 		obj.Identifiers = val;
					 		dataDirty = true;
					 		context.JsonContext.WritePropertyUtil(w, "identifier", obj.Identifiers, context);
						}
						else
							context.RegisterMissTarget("identifier",(Guid)obj.Key);
					}
					
				}
				else
					context.JsonContext.WritePropertyUtil(w, "identifier", obj.Identifiers, context);
			}
			#endregion
			#region Names
			// Collection pattern for names, fetched as EntityName items by the patient's Key.
			if(context.ShouldSerialize("name")) {
				if(obj.Names == null || obj.Names.Count == 0) 
				{
					if(obj.Key != null && context.ShouldForceLoad("name", (Guid)obj.Key))
					{
						var val = new List<EntityName>(context.JsonContext.LoadCollection<EntityName>((Guid)obj.Key));
						if(val.Count>0)
						{
					 		obj.Names = val;
					 		dataDirty = true;
					 		context.JsonContext.WritePropertyUtil(w, "name", obj.Names, context);
						}
						else
							context.RegisterMissTarget("name",(Guid)obj.Key);
					}
					
				}
				else
					context.JsonContext.WritePropertyUtil(w, "name", obj.Names, context);
			}
			#endregion
			#region Notes
			// Collection pattern for notes, fetched as EntityNote items by the patient's Key.
			if(context.ShouldSerialize("note")) {
				if(obj.Notes == null || obj.Notes.Count == 0) 
				{
					if(obj.Key != null && context.ShouldForceLoad("note", (Guid)obj.Key))
					{
						var val = new List<EntityNote>(context.JsonContext.LoadCollection<EntityNote>((Guid)obj.Key));
						if(val.Count>0)
						{
					 		obj.Notes = val;
					 		dataDirty = true;
					 		context.JsonContext.WritePropertyUtil(w, "note", obj.Notes, context);
						}
						else
							context.RegisterMissTarget("note",(Guid)obj.Key);
					}
					
				}
				else
					context.JsonContext.WritePropertyUtil(w, "note", obj.Notes, context);
			}
			#endregion
			#region Participations
			// Collection pattern. The items here are ActParticipation, but the lookup is still
			// keyed on the patient's Key.
			if(context.ShouldSerialize("participation")) {
				if(obj.Participations == null || obj.Participations.Count == 0) 
				{
					if(obj.Key != null && context.ShouldForceLoad("participation", (Guid)obj.Key))
					{
						var val = new List<ActParticipation>(context.JsonContext.LoadCollection<ActParticipation>((Guid)obj.Key));
						if(val.Count>0)
						{
					 		obj.Participations = val;
					 		dataDirty = true;
					 		context.JsonContext.WritePropertyUtil(w, "participation", obj.Participations, context);
						}
						else
							context.RegisterMissTarget("participation",(Guid)obj.Key);
					}
					
				}
				else
					context.JsonContext.WritePropertyUtil(w, "participation", obj.Participations, context);
			}
			#endregion
			#region Relationships
			// Collection pattern for relationships, fetched as EntityRelationship items by the
			// patient's Key.
			if(context.ShouldSerialize("relationship")) {
				if(obj.Relationships == null || obj.Relationships.Count == 0) 
				{
					if(obj.Key != null && context.ShouldForceLoad("relationship", (Guid)obj.Key))
					{
						var val = new List<EntityRelationship>(context.JsonContext.LoadCollection<EntityRelationship>((Guid)obj.Key));
						if(val.Count>0)
						{
					 		obj.Relationships = val;
					 		dataDirty = true;
					 		context.JsonContext.WritePropertyUtil(w, "relationship", obj.Relationships, context);
						}
						else
							context.RegisterMissTarget("relationship",(Guid)obj.Key);
					}
					
				}
				else
					context.JsonContext.WritePropertyUtil(w, "relationship", obj.Relationships, context);
			}
			#endregion
			#region StatusConceptModel
			// Reference pattern for the status concept, loaded by StatusConceptKey.
			if(context.ShouldSerialize("statusConceptModel")) {
				if(obj.StatusConcept == null) 
				{
					if(obj.Key != null && context.ShouldForceLoad("statusConceptModel", (Guid)obj.Key))
					{
						var val = context.JsonContext.LoadRelated<Concept>(obj.StatusConceptKey);
						if(val != null)
						{
					 		obj.StatusConcept = val;
					 		dataDirty = true;
					 		context.JsonContext.WritePropertyUtil(w, "statusConceptModel", obj.StatusConcept, context);
						}
						else
							context.RegisterMissTarget("statusConceptModel",(Guid)obj.Key);
					}
					
				}
				else
					context.JsonContext.WritePropertyUtil(w, "statusConceptModel", obj.StatusConcept, context);
			}
			#endregion
			#region StatusConceptKey
			// Key form of the status concept, written whenever non-null.
			if(context.ShouldSerialize("statusConcept")) {
				if(obj.StatusConceptKey == null)
					;
				else
					context.JsonContext.WritePropertyUtil(w, "statusConcept", obj.StatusConceptKey, context);
			}
			#endregion
			#region Tags
			// Collection pattern for tags, fetched as EntityTag items by the patient's Key.
			if(context.ShouldSerialize("tag")) {
				if(obj.Tags == null || obj.Tags.Count == 0) 
				{
					if(obj.Key != null && context.ShouldForceLoad("tag", (Guid)obj.Key))
					{
						var val = new List<EntityTag>(context.JsonContext.LoadCollection<EntityTag>((Guid)obj.Key));
						if(val.Count>0)
						{
					 		obj.Tags = val;
					 		dataDirty = true;
					 		context.JsonContext.WritePropertyUtil(w, "tag", obj.Tags, context);
						}
						else
							context.RegisterMissTarget("tag",(Guid)obj.Key);
					}
					
				}
				else
					context.JsonContext.WritePropertyUtil(w, "tag", obj.Tags, context);
			}
			#endregion
			#region Telecoms
			// Collection pattern for telecom addresses, fetched as EntityTelecomAddress items by
			// the patient's Key.
			if(context.ShouldSerialize("telecom")) {
				if(obj.Telecoms == null || obj.Telecoms.Count == 0) 
				{
					if(obj.Key != null && context.ShouldForceLoad("telecom", (Guid)obj.Key))
					{
						var val = new List<EntityTelecomAddress>(context.JsonContext.LoadCollection<EntityTelecomAddress>((Guid)obj.Key));
						if(val.Count>0)
						{
					 		obj.Telecoms = val;
					 		dataDirty = true;
					 		context.JsonContext.WritePropertyUtil(w, "telecom", obj.Telecoms, context);
						}
						else
							context.RegisterMissTarget("telecom",(Guid)obj.Key);
					}
					
				}
				else
					context.JsonContext.WritePropertyUtil(w, "telecom", obj.Telecoms, context);
			}
			#endregion
			#region TemplateKey
			// Unlike the concept pairs above, the template key is written before its model, so
			// "template" precedes "templateModel".
			if(context.ShouldSerialize("template")) {
				if(obj.TemplateKey == null)
					;
				else
					context.JsonContext.WritePropertyUtil(w, "template", obj.TemplateKey, context);
			}
			#endregion
			#region TemplateModelXml
			// Reference pattern with a TemplateDefinition target, loaded through
			// LoadRelated<TemplateDefinition> by TemplateKey.
			if(context.ShouldSerialize("templateModel")) {
				if(obj.Template == null) 
				{
					if(obj.Key != null && context.ShouldForceLoad("templateModel", (Guid)obj.Key))
					{
						var val = context.JsonContext.LoadRelated<TemplateDefinition>(obj.TemplateKey);
						if(val != null)
						{
					 		obj.Template = val;
					 		dataDirty = true;
					 		context.JsonContext.WritePropertyUtil(w, "templateModel", obj.Template, context);
						}
						else
							context.RegisterMissTarget("templateModel",(Guid)obj.Key);
					}
					
				}
				else
					context.JsonContext.WritePropertyUtil(w, "templateModel", obj.Template, context);
			}
			#endregion
			#region TypeConceptModel
			// Reference pattern for the type concept, loaded by TypeConceptKey.
			if(context.ShouldSerialize("typeConceptModel")) {
				if(obj.TypeConcept == null) 
				{
					if(obj.Key != null && context.ShouldForceLoad("typeConceptModel", (Guid)obj.Key))
					{
						var val = context.JsonContext.LoadRelated<Concept>(obj.TypeConceptKey);
						if(val != null)
						{
					 		obj.TypeConcept = val;
					 		dataDirty = true;
					 		context.JsonContext.WritePropertyUtil(w, "typeConceptModel", obj.TypeConcept, context);
						}
						else
							context.RegisterMissTarget("typeConceptModel",(Guid)obj.Key);
					}
					
				}
				else
					context.JsonContext.WritePropertyUtil(w, "typeConceptModel", obj.TypeConcept, context);
			}
			#endregion
			#region TypeConceptKey
			// Key form of the type concept, written whenever non-null.
			if(context.ShouldSerialize("typeConcept")) {
				if(obj.TypeConceptKey == null)
					;
				else
					context.JsonContext.WritePropertyUtil(w, "typeConcept", obj.TypeConceptKey, context);
			}
			#endregion
			#region PreviousVersionKey
			// Scalar pattern. From here to the end every block writes a plain value, and none
			// triggers loading.
			if(context.ShouldSerialize("previousVersion")) {
				if(obj.PreviousVersionKey == null)
					;
				else
					context.JsonContext.WritePropertyUtil(w, "previousVersion", obj.PreviousVersionKey, context);
			}
			#endregion
			#region VersionKey
			// VersionKey also gates the cache step at the end: a patient without it is never
			// added, even when data was loaded.
			if(context.ShouldSerialize("version")) {
				if(obj.VersionKey == null)
					;
				else
					context.JsonContext.WritePropertyUtil(w, "version", obj.VersionKey, context);
			}
			#endregion
			#region VersionSequence
			// VersionSequence is nullable, so the block writes it only when it has a value.
			if(context.ShouldSerialize("sequence")) {
				if(obj.VersionSequence == null)
					;
				else
					context.JsonContext.WritePropertyUtil(w, "sequence", obj.VersionSequence, context);
			}
			#endregion
			#region CreationTimeXml
			// "creationTimeModel" is filled from CreationTime, and "creationTime" below is filled
			// from CreationTimeXml. The Deserialize branches read them back under the same names
			// with matching types.
			if(context.ShouldSerialize("creationTimeModel")) {
				if(obj.CreationTime == null)
					;
				else
					context.JsonContext.WritePropertyUtil(w, "creationTimeModel", obj.CreationTime, context);
			}
			#endregion
			#region CreationTime
			if(context.ShouldSerialize("creationTime")) {
				if(obj.CreationTimeXml == null)
					;
				else
					context.JsonContext.WritePropertyUtil(w, "creationTime", obj.CreationTimeXml, context);
			}
			#endregion
			#region ObsoletionTimeXml
			// As with creation time, "obsoletionTimeModel" takes ObsoletionTime, and
			// "obsoletionTime" below takes ObsoletionTimeXml.
			if(context.ShouldSerialize("obsoletionTimeModel")) {
				if(obj.ObsoletionTime == null)
					;
				else
					context.JsonContext.WritePropertyUtil(w, "obsoletionTimeModel", obj.ObsoletionTime, context);
			}
			#endregion
			#region ObsoletionTime
			if(context.ShouldSerialize("obsoletionTime")) {
				if(obj.ObsoletionTimeXml == null)
					;
				else
					context.JsonContext.WritePropertyUtil(w, "obsoletionTime", obj.ObsoletionTimeXml, context);
			}
			#endregion
			#region CreatedByKey
			// Only the creator's key is written. Serialize has no block for "createdByModel" or
			// "obsoletedByModel".
			if(context.ShouldSerialize("createdBy")) {
				if(obj.CreatedByKey == null)
					;
				else
					context.JsonContext.WritePropertyUtil(w, "createdBy", obj.CreatedByKey, context);
			}
			#endregion
			#region ObsoletedByKey
			if(context.ShouldSerialize("obsoletedBy")) {
				if(obj.ObsoletedByKey == null)
					;
				else
					context.JsonContext.WritePropertyUtil(w, "obsoletedBy", obj.ObsoletedByKey, context);
			}
			#endregion
			#region Key
			// The id is written last, after every other property.
			if(context.ShouldSerialize("id")) {
				if(obj.Key == null)
					;
				else
					context.JsonContext.WritePropertyUtil(w, "id", obj.Key, context);
			}
			#endregion
    		
			// Runs only if a block loaded and attached data, the patient's LoadState is not None,
			// and both Key and VersionKey are set. If no IDataCachingService is registered, the
			// "as" cast yields null and ?. skips the Add.
			if(dataDirty && obj.LoadState != LoadState.None && obj.Key != null && obj.VersionKey != null)
                (ApplicationServiceContext.Current.GetService(typeof(ObveLor.Core.Services.IDataCachingService)) as ObveLor.Core.Services.IDataCachingService)?.Add(obj);

        }
	
	
	    /// <summary>
	    /// Read the JSON from the specified reader into a patient
	    /// </summary>
	    public object Deserialize(JsonReader r, Type asType, ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext context)
		{
		    
			// A fresh Patient collects each recognised property. It is returned unless a "$type"
			// naming another type takes over.
			Patient retVal = new Patient();
            // depth is the level of the object's own EndObject. If the reader sits on StartObject
            // at depth 0, depth stays 0. If it already sits on a property inside that object
            // (depth 1), the decrement brings depth back to 0.
            int depth = r.Depth;
            if (r.TokenType != JsonToken.StartObject)
                depth--;
            // Each pass expects a property name or this object's EndObject. Any other token
            // throws, so every branch must leave the reader on the last token of the value it
            // consumed. Unrecognised names are passed to r.Skip, which moves past the property and
            // its value.
            while (r.Read())
            {
                // The names are tested one by one in a fixed chain. Order does not change the
                // result, because each name matches only one branch.
                if (r.TokenType == JsonToken.PropertyName)
		        {
                    // Branch pattern: Read moves from the name to its value. ReadElementUtil
                    // converts the value to the requested type, using a child context that records
                    // the property name, the patient being built and the parent context.
                    if("id".Equals(r.Value)) {
                        r.Read();
                        object val = context.JsonContext.ReadElementUtil(r, typeof(Guid?),new JsonSerializationContext("id",context.JsonContext, retVal, context));
                        // A null result leaves the property at its default, so an explicit JSON
                        // null and an absent property give the same patient. If a name repeats,
                        // the last non-null value wins.
                        if(val != null)
                            retVal.Key = (Guid?)val;
                    }else
if("obsoletedBy".Equals(r.Value)) {
                        r.Read();
                        object val = context.JsonContext.ReadElementUtil(r, typeof(Guid?),new JsonSerializationContext("obsoletedBy",context.JsonContext, retVal, context));
                        if(val != null)
                            retVal.ObsoletedByKey = (Guid?)val;
                    }else
if("createdBy".Equals(r.Value)) {
                        r.Read();
                        object val = context.JsonContext.ReadElementUtil(r, typeof(Guid?),new JsonSerializationContext("createdBy",context.JsonContext, retVal, context));
                        if(val != null)
                            retVal.CreatedByKey = (Guid?)val;
                    }else
if("obsoletedByModel".Equals(r.Value)) {
                        // Serialize never writes "obsoletedByModel" or "createdByModel"; they are
                        // accepted here on input and read as SecurityUser objects.
                        r.Read();
                        object val = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Security.SecurityUser),new JsonSerializationContext("obsoletedByModel",context.JsonContext, retVal, context));
                        if(val != null)
                            retVal.ObsoletedBy = (ObveLor.Core.Model.Security.SecurityUser)val;
                    }else
if("createdByModel".Equals(r.Value)) {
                        r.Read();
                        object val = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Security.SecurityUser),new JsonSerializationContext("createdByModel",context.JsonContext, retVal, context));
                        if(val != null)
                            retVal.CreatedBy = (ObveLor.Core.Model.Security.SecurityUser)val;
                    }else
if("obsoletionTime".Equals(r.Value)) {
                        // The string form is stored in ObsoletionTimeXml, matching what Serialize
                        // writes under "obsoletionTime".
                        r.Read();
                        object val = context.JsonContext.ReadElementUtil(r, typeof(string),new JsonSerializationContext("obsoletionTime",context.JsonContext, retVal, context));
                        if(val != null)
                            retVal.ObsoletionTimeXml = (string)val;
                    }else
if("obsoletionTimeModel".Equals(r.Value)) {
                        // The nullable DateTimeOffset form goes to ObsoletionTime, matching
                        // "obsoletionTimeModel" on output.
                        r.Read();
                        object val = context.JsonContext.ReadElementUtil(r, typeof(DateTimeOffset?),new JsonSerializationContext("obsoletionTimeModel",context.JsonContext, retVal, context));
                        if(val != null)
                            retVal.ObsoletionTime = (DateTimeOffset?)val;
                    }else
if("creationTime".Equals(r.Value)) {
                        // The string form is stored in CreationTimeXml, matching what Serialize
                        // writes under "creationTime".
                        r.Read();
                        object val = context.JsonContext.ReadElementUtil(r, typeof(string),new JsonSerializationContext("creationTime",context.JsonContext, retVal, context));
                        if(val != null)
                            retVal.CreationTimeXml = (string)val;
                    }else
if("creationTimeModel".Equals(r.Value)) {
                        // Unlike the obsoletion branch, this reads a non-nullable DateTimeOffset
                        // before assigning CreationTime.
                        r.Read();
                        object val = context.JsonContext.ReadElementUtil(r, typeof(DateTimeOffset),new JsonSerializationContext("creationTimeModel",context.JsonContext, retVal, context));
                        if(val != null)
                            retVal.CreationTime = (DateTimeOffset)val;
                    }else
if("sequence".Equals(r.Value)) {
                        // The version sequence is read as a nullable decimal.
                        r.Read();
                        object val = context.JsonContext.ReadElementUtil(r, typeof(decimal?),new JsonSerializationContext("sequence",context.JsonContext, retVal, context));
                        if(val != null)
                            retVal.VersionSequence = (decimal?)val;
                    }else
if("version".Equals(r.Value)) {
                        r.Read();
                        object val = context.JsonContext.ReadElementUtil(r, typeof(Guid?),new JsonSerializationContext("version",context.JsonContext, retVal, context));
                        if(val != null)
                            retVal.VersionKey = (Guid?)val;
                    }else
if("previousVersion".Equals(r.Value)) {
                        r.Read();
                        object val = context.JsonContext.ReadElementUtil(r, typeof(Guid?),new JsonSerializationContext("previousVersion",context.JsonContext, retVal, context));
                        if(val != null)
                            retVal.PreviousVersionKey = (Guid?)val;
                    }else
if("typeConcept".Equals(r.Value)) {
                        r.Read();
                        object val = context.JsonContext.ReadElementUtil(r, typeof(Guid?),new JsonSerializationContext("typeConcept",context.JsonContext, retVal, context));
                        if(val != null)
                            retVal.TypeConceptKey = (Guid?)val;
                    }else
if("typeConceptModel".Equals(r.Value)) {
                        // Model branches like this one assign the whole nested object. They do not
                        // touch the matching key property, which is read only from its own name.
                        r.Read();
                        object val = context.JsonContext.ReadElementUtil(r, typeof(Concept),new JsonSerializationContext("typeConceptModel",context.JsonContext, retVal, context));
                        if(val != null)
                            retVal.TypeConcept = (Concept)val;
                    }else
if("templateModel".Equals(r.Value)) {
                        r.Read();
                        object val = context.JsonContext.ReadElementUtil(r, typeof(TemplateDefinition),new JsonSerializationContext("templateModel",context.JsonContext, retVal, context));
                        if(val != null)
                            retVal.Template = (TemplateDefinition)val;
                    }else
if("template".Equals(r.Value)) {
                        r.Read();
                        object val = context.JsonContext.ReadElementUtil(r, typeof(Guid?),new JsonSerializationContext("template",context.JsonContext, retVal, context));
                        if(val != null)
                            retVal.TemplateKey = (Guid?)val;
                    }else
if("telecom".Equals(r.Value)) {
                        // Collection branches replace the patient's list with the list read from
                        // JSON, rather than appending to it.
                        r.Read();
                        object val = context.JsonContext.ReadElementUtil(r, typeof(List<EntityTelecomAddress>),new JsonSerializationContext("telecom",context.JsonContext, retVal, context));
                        if(val != null)
                            retVal.Telecoms = (List<EntityTelecomAddress>)val;
                    }else
if("tag".Equals(r.Value)) {
                        r.Read();
                        object val = context.JsonContext.ReadElementUtil(r, typeof(List<EntityTag>),new JsonSerializationContext("tag",context.JsonContext, retVal, context));
                        if(val != null)
                            retVal.Tags = (List<EntityTag>)val;
                    }else
if("statusConcept".Equals(r.Value)) {
                        r.Read();
                        object val = context.JsonContext.ReadElementUtil(r, typeof(Guid?),new JsonSerializationContext("statusConcept",context.JsonContext, retVal, context));
                        if(val != null)
                            retVal.StatusConceptKey = (Guid?)val;
                    }else
if("statusConceptModel".Equals(r.Value)) {
                        r.Read();
                        object val = context.JsonContext.ReadElementUtil(r, typeof(Concept),new JsonSerializationContext("statusConceptModel",context.JsonContext, retVal, context));
                        if(val != null)
                            retVal.StatusConcept = (Concept)val;
                    }else
if("relationship".Equals(r.Value)) {
                        r.Read();
                        object val = context.JsonContext.ReadElementUtil(r, typeof(List<EntityRelationship>),new JsonSerializationContext("relationship",context.JsonContext, retVal, context));
                        if(val != null)
                            retVal.Relationships = (List<EntityRelationship>)val;
                    }else
if("participation".Equals(r.Value)) {
                        r.Read();
                        object val = context.JsonContext.ReadElementUtil(r, typeof(List<ActParticipation>),new JsonSerializationContext("participation",context.JsonContext, retVal, context));
                        if(val != null)
                            retVal.Participations = (List<ActParticipation>)val;
                    }else
if("note".Equals(r.Value)) {
                        r.Read();
                        object val = context.JsonContext.ReadElementUtil(r, typeof(List<EntityNote>),new JsonSerializationContext("note",context.JsonContext, retVal, context));
                        if(val != null)
                            retVal.Notes = (List<EntityNote>)val;
                    }else
if("name".Equals(r.Value)) {
                        r.Read();
                        object val = context.JsonContext.ReadElementUtil(r, typeof(List<EntityName>),new JsonSerializationContext("name",context.JsonContext, retVal, context));
                        if(val != null)
                            retVal.Names = (List<EntityName>)val;
                    }else
if("identifier".Equals(r.Value)) {
                        r.Read();
                        object val = context.JsonContext.ReadElementUtil(r, typeof(List<EntityIdentifier>),new JsonSerializationContext("identifier",context.JsonContext, retVal, context));
                        if(val != null)
                            retVal.Identifiers = (List<EntityIdentifier>)val;
                    }else
if("extension".Equals(r.Value)) {
                        r.Read();
                        object val = context.JsonContext.ReadElementUtil(r, typeof(List<EntityExtension>),new JsonSerializationContext("extension",context.JsonContext, retVal, context));
                        if(val != null)
                            retVal.Extensions = (List<EntityExtension>)val;
                    }else
if("determinerConcept".Equals(r.Value)) {
                        r.Read();
                        object val = context.JsonContext.ReadElementUtil(r, typeof(Guid?),new JsonSerializationContext("determinerConcept",context.JsonContext, retVal, context));
                        if(val != null)
                            retVal.DeterminerConceptKey = (Guid?)val;
                    }else
if("determinerConceptModel".Equals(r.Value)) {
                        r.Read();
                        object val = context.JsonContext.ReadElementUtil(r, typeof(Concept),new JsonSerializationContext("determinerConceptModel",context.JsonContext, retVal, context));
                        if(val != null)
                            retVal.DeterminerConcept = (Concept)val;
                    }else
if("creationAct".Equals(r.Value)) {
                        r.Read();
                        object val = context.JsonContext.ReadElementUtil(r, typeof(Guid?),new JsonSerializationContext("creationAct",context.JsonContext, retVal, context));
                        if(val != null)
                            retVal.CreationActKey = (Guid?)val;
                    }else
if("creationActModel".Equals(r.Value)) {
                        r.Read();
                        object val = context.JsonContext.ReadElementUtil(r, typeof(Act),new JsonSerializationContext("creationActModel",context.JsonContext, retVal, context));
                        if(val != null)
                            retVal.CreationAct = (Act)val;
                    }else
if("classConcept".Equals(r.Value)) {
                        r.Read();
                        object val = context.JsonContext.ReadElementUtil(r, typeof(Guid?),new JsonSerializationContext("classConcept",context.JsonContext, retVal, context));
                        if(val != null)
                            retVal.ClassConceptKey = (Guid?)val;
                    }else
if("classConceptModel".Equals(r.Value)) {
                        r.Read();
                        object val = context.JsonContext.ReadElementUtil(r, typeof(Concept),new JsonSerializationContext("classConceptModel",context.JsonContext, retVal, context));
                        if(val != null)
                            retVal.ClassConcept = (Concept)val;
                    }else
if("address".Equals(r.Value)) {
                        r.Read();
                        object val = context.JsonContext.ReadElementUtil(r, typeof(List<EntityAddress>),new JsonSerializationContext("address",context.JsonContext, retVal, context));
                        if(val != null)
                            retVal.Addresses = (List<EntityAddress>)val;
                    }else
if("language".Equals(r.Value)) {
                        r.Read();
                        object val = context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.Entities.PersonLanguageCommunication>),new JsonSerializationContext("language",context.JsonContext, retVal, context));
                        // The language list, date of birth and its precision are assigned through
                        // a Person-typed reference to retVal.
                        if(val != null)
                            ((Person)retVal).LanguageCommunication = (List<ObveLor.Core.Model.Entities.PersonLanguageCommunication>)val;
                    }else
if("dateOfBirth".Equals(r.Value)) {
                        r.Read();
                        object val = context.JsonContext.ReadElementUtil(r, typeof(string),new JsonSerializationContext("dateOfBirth",context.JsonContext, retVal, context));
                        if(val != null)
                            ((Person)retVal).DateOfBirthXml = (string)val;
                    }else
if("dateOfBirthPrecision".Equals(r.Value)) {
                        r.Read();
                        // The precision is read as a nullable DatePrecision and assigned only when
                        // non-null.
                        object val = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.DatePrecision?),new JsonSerializationContext("dateOfBirthPrecision",context.JsonContext, retVal, context));
                        if(val != null)
                            ((Person)retVal).DateOfBirthPrecision = (ObveLor.Core.Model.DataTypes.DatePrecision?)val;
                    }else
if("genderConceptModel".Equals(r.Value)) {
                        r.Read();
                        object val = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept),new JsonSerializationContext("genderConceptModel",context.JsonContext, retVal, context));
                        if(val != null)
                            retVal.GenderConcept = (ObveLor.Core.Model.DataTypes.Concept)val;
                    }else
if("genderConcept".Equals(r.Value)) {
                        r.Read();
                        object val = context.JsonContext.ReadElementUtil(r, typeof(Guid?),new JsonSerializationContext("genderConcept",context.JsonContext, retVal, context));
                        if(val != null)
                            retVal.GenderConceptKey = (Guid?)val;
                    }else
if("multipleBirthOrder".Equals(r.Value)) {
                        r.Read();
                        object val = context.JsonContext.ReadElementUtil(r, typeof(int?),new JsonSerializationContext("multipleBirthOrder",context.JsonContext, retVal, context));
                        if(val != null)
                            retVal.MultipleBirthOrder = (int?)val;
                    }else
if("deceasedDatePrecision".Equals(r.Value)) {
                        r.Read();
                        object val = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.DatePrecision?),new JsonSerializationContext("deceasedDatePrecision",context.JsonContext, retVal, context));
                        if(val != null)
                            retVal.DeceasedDatePrecision = (ObveLor.Core.Model.DataTypes.DatePrecision?)val;
                    }else
if("deceasedDate".Equals(r.Value)) {
                        r.Read();
                        object val = context.JsonContext.ReadElementUtil(r, typeof(string),new JsonSerializationContext("deceasedDate",context.JsonContext, retVal, context));
                        if(val != null)
                            retVal.DeceasedDateXml = (string)val;
                    }else
                    if ("$type".Equals(r.Value))
					{
						// The binder resolves the "$type" string against the fixed assembly name
						// given here. ReadAsString advances the reader onto the value, so the
						// loop's next Read moves to the next property.
						var tvalue = m_binder.BindToType("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString());
						// If the type is Patient itself, nothing more happens and the loop carries
						// on filling retVal.
						if(tvalue != typeof(Patient))
						{
							// For another type, the rest of the object is read by that type's
							// formatter from the current reader position, with the same context.
							var ot = (Patient)(context.JsonContext.GetFormatter(tvalue).Deserialize(r, tvalue, context));
                            (ot).CopyObjectData(retVal, true);
							// The object from the other formatter replaces retVal as the result,
							// and this method reads no more tokens.
							return ot;
						}
					}
					else 
						r.Skip();
            	}
				else if(r.TokenType == JsonToken.EndObject && r.Depth == depth)
                    return retVal;
                else
                    throw new JsonSerializationException(string.Format("JSON in invalid state"));
            }
            // Reached only when the reader runs out of tokens before this object's EndObject. The
            // partly filled patient is returned without error.
            return retVal;
        }
		
	    /// <summary>
	    /// Convert simple value represents
	    /// </summary>
	    public object FromSimpleValue(object o)
		{
			// Returns null for any input, including null. No simple-value form of a patient is
			// produced here.
			return null;
		}
		
	    /// <summary>
	    /// Get simple value
	    /// </summary>
	    public object GetSimpleValue(object o)
		{
			// Returns null for any input, so callers that ask for a simple value of a patient
			// always get null.
			return null;
		}
	}
}
