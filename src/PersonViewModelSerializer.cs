/*
 * Converts a Person entity to and from JSON one named field at a time, and is the type formatter
 * for exactly that entity type. Serialize asks the serialization context which fields to emit and
 * writes them in a fixed order. When a related object or child collection is missing and the
 * context asks for it, Serialize loads it through the JSON context, assigns it back onto the
 * person and writes it; if any such load happened, the enriched person is then offered to a data
 * caching service. Deserialize walks the reader's tokens up to the closing brace of the current
 * object, filling a new Person from each known field name and skipping unknown ones. When a
 * "$type" names a different type, Deserialize hands the rest of the object to that type's
 * formatter. In both directions the actual value conversion is delegated to the JsonContext's
 * WritePropertyUtil and ReadElementUtil.
 */
using Newtonsoft.Json;
using ObveLor.Core.Applets.ViewModel;
using ObveLor.Core.Applets.ViewModel.Json;
using ObveLor.Core.Diagnostics;
using ObveLor.Core.Model.Acts;
using ObveLor.Core.Model.Constants;
using ObveLor.Core.Model.DataTypes;
using ObveLor.Core.Model.Entities;
using ObveLor.Core.Model.Interfaces;
using ObveLor.Core.Model.Query;
using ObveLor.Core.Model.Serialization;
using ObveLor.Core.Security;
using ObveLor.Core.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Xml.Serialization;

namespace ObveLor.Core.Model.Json.Formatter
{
	/// <summary>
	/// Represents a view model serialize which serializes RIM objects to the JSON format
	/// </summary>
	public class PersonViewModelSerializer : IJsonViewModelTypeFormatter
	{
		// Binder used to resolve $type names
		private ModelSerializationBinder m_binder = new ModelSerializationBinder();

		// Tracer
		private Tracer m_tracer = Tracer.GetTracer(typeof(PersonViewModelSerializer));
											
		/// <summary>
		/// Gets the handle type
		/// </summary>
		public Type HandlesType
		{
			get
			{
                // Returns the Person entity type itself; Deserialize compares a bound "$type"
                // against this same type to decide whether to keep filling its own instance or
                // hand over to another formatter.
                return typeof(Core.Model.Entities.Person);
			}
		}

/// <summary>
		/// Serialize the specified object to the specified stream
		/// </summary>
		public void Serialize(JsonWriter w, IdentifiedData o, JsonSerializationContext context)
		{
			// Checked before the cast because casting null to Person would succeed, and the first
			// property access below would then fail with a null reference instead of a clear
			// argument error.
			if (o == null) throw new ArgumentNullException(nameof(o));

			// Declared outside the try so that the cast result stays in scope for every field
			// block that follows.
			Core.Model.Entities.Person instance = null;
			// Set to true by any block that force-loads a related object or collection and assigns
			// it onto the instance; it is read only at the end, to decide whether the enriched
			// person goes to the cache.
			bool requireCache = false;

			try {
				// An explicit cast, so any IdentifiedData that is neither a Person nor a subtype
				// of Person throws InvalidCastException here.
				instance = (Core.Model.Entities.Person)o;

            } 
			catch (Exception e)
			{
				// The original exception is traced with its details because it is not attached as
				// the inner exception of the ArgumentException thrown next.
				this.m_tracer.TraceError("Casting Error: {0}", e);
				// The message names both the runtime type that was passed in and the expected
				// Person type, so a caller that routed the wrong entity to this formatter can see
				// which one it was.
				throw new ArgumentException(String.Format("Invalid type {0} provided, expected {1}", o.GetType(), typeof(Core.Model.Entities.Person)));
            }
			
		
			
					// Each block first asks the context whether its named field is wanted, so the
					// context decides which fields appear and this method decides their order.
					// Output starts with the birth-date precision and ends with id. No object
					// start or end token is written in this method.
					if(context.ShouldSerialize("dateOfBirthPrecision"))
					{
                         // The precision is nullable; an absent value leaves the field out
                         // entirely instead of writing a JSON null.
                         if(instance.DateOfBirthPrecision.HasValue) // Not serializing a null              
                             context.JsonContext.WritePropertyUtil(w, "dateOfBirthPrecision",instance.DateOfBirthPrecision, context, false);
					}
					// The birth date is written through its XML string property rather than as a
					// date value.
					if(context.ShouldSerialize("dateOfBirth"))
					{
                         // A null string omits the dateOfBirth field, in the same way as the
                         // nullable checks elsewhere in this method.
                         if(instance.DateOfBirthXml != null) // Not serializing a null              
                             context.JsonContext.WritePropertyUtil(w, "dateOfBirth",instance.DateOfBirthXml, context, false);
					}
					
					
                    // This is the pattern for every child list below. A non-empty list already on
                    // the instance is written as it is. A null or empty list is written only after
                    // a successful force load for this person's key; otherwise the field is left
                    // out altogether rather than written as an empty array.
                    if(context.ShouldSerialize("language"))
                    {
                        // Is this a selector?
                        if(instance.LanguageCommunication == null || instance.LanguageCommunication.Count == 0) {
                            // A person without a key cannot be force-loaded, because the child
                            // records are looked up by the person's own key. The context must also
                            // ask for a load of this field for this key.
                            if(instance.Key.HasValue && context.ShouldForceLoad("language", instance.Key.Value)) {
                                // Force load
                                var rVal = new List<PersonLanguageCommunication>(context.JsonContext.LoadCollection<PersonLanguageCommunication>(instance.Key.Value));
                                // Only a non-empty result replaces the list and is written. Zero
                                // loaded rows fall through to RegisterMissTarget, which passes the
                                // field name and the person's key to the context.
                                if(rVal.Count > 0) {
                                    // The loaded list is assigned onto the caller's own person
                                    // object, so the instance leaves this method changed.
                                    instance.LanguageCommunication = rVal;
                                    // Marks the instance as enriched, so that it is offered to the
                                    // cache after all fields have been written.
                                    requireCache = true;
                                    context.JsonContext.WritePropertyUtil(w, "language", instance.LanguageCommunication, context, false);
                                }
                                else context.RegisterMissTarget("language", instance.Key.Value);
                            }
                        }
                        else context.JsonContext.WritePropertyUtil(w, "language", instance.LanguageCommunication, context, false);
                    }					         
                    

					
					
                    // Addresses take the same load-or-skip path as the language list, loading
                    // EntityAddress records by the person's key.
                    if(context.ShouldSerialize("address"))
                    {
                        // Is this a selector?
                        if(instance.Addresses == null || instance.Addresses.Count == 0) {
                            if(instance.Key.HasValue && context.ShouldForceLoad("address", instance.Key.Value)) {
                                // Force load
                                var rVal = new List<EntityAddress>(context.JsonContext.LoadCollection<EntityAddress>(instance.Key.Value));
                                if(rVal.Count > 0) {
                                    instance.Addresses = rVal;
                                    requireCache = true;
                                    context.JsonContext.WritePropertyUtil(w, "address", instance.Addresses, context, false);
                                }
                                else context.RegisterMissTarget("address", instance.Key.Value);
                            }
                        }
                        else context.JsonContext.WritePropertyUtil(w, "address", instance.Addresses, context, false);
                    }					         
                    

					
                    // This is the pattern for single related objects. The model field is written
                    // when the object is present. When it is absent and a force load is requested,
                    // the object is looked up by the related key, ClassConceptKey here. The
                    // force-load check and any recorded miss use the person's own key instead.
                    if(context.ShouldSerialize("classConceptModel"))
                    {
                        // Is this a selector?
                        if(instance.ClassConcept == null) {
                            if(instance.Key.HasValue && context.ShouldForceLoad("classConceptModel", instance.Key.Value)) {
                                // Force load
                                var l = context.JsonContext.LoadRelated<Concept>(instance.ClassConceptKey);
                                // A null lookup result counts as a miss and is reported to the
                                // context; the model field is then not written.
                                if(l != null) {
                                    instance.ClassConcept = l;
                                    requireCache = true;
                                    context.JsonContext.WritePropertyUtil(w, "classConceptModel", instance.ClassConcept, context, false);
                                }
                                else context.RegisterMissTarget("classConceptModel", instance.Key.Value);
                            }
                        }
                        else context.JsonContext.WritePropertyUtil(w, "classConceptModel", instance.ClassConcept, context, false);
                    }					         
                    

					
					
					// The key and the model are separate fields. classConcept carries only the
					// Guid and is written whenever the key has a value, whether or not
					// classConceptModel was written above, so both can appear together.
					if(context.ShouldSerialize("classConcept"))
					{

                         if(instance.ClassConceptKey.HasValue) // Not serializing a null              
                             context.JsonContext.WritePropertyUtil(w, "classConcept",instance.ClassConceptKey, context, false);

					}
                    

					
                    // Same related-object path as the class concept, except that an Act is loaded
                    // through CreationActKey.
                    if(context.ShouldSerialize("creationActModel"))
                    {
                        // Is this a selector?
                        if(instance.CreationAct == null) {
                            if(instance.Key.HasValue && context.ShouldForceLoad("creationActModel", instance.Key.Value)) {
                                // Force load
                                var l = context.JsonContext.LoadRelated<Act>(instance.CreationActKey);
                                if(l != null) {
                                    instance.CreationAct = l;
                                    requireCache = true;
                                    context.JsonContext.WritePropertyUtil(w, "creationActModel", instance.CreationAct, context, false);
                                }
                                else context.RegisterMissTarget("creationActModel", instance.Key.Value);
                            }
                        }
                        else context.JsonContext.WritePropertyUtil(w, "creationActModel", instance.CreationAct, context, false);
                    }					         
                    

					
					
					// Writes the bare creation act key; the field is skipped when the key is null.
					if(context.ShouldSerialize("creationAct"))
					{

                         if(instance.CreationActKey.HasValue) // Not serializing a null              
                             context.JsonContext.WritePropertyUtil(w, "creationAct",instance.CreationActKey, context, false);

					}
                    

					
                    // Loads a Concept through DeterminerConceptKey when the determiner concept
                    // object is absent and a force load is requested.
                    if(context.ShouldSerialize("determinerConceptModel"))
                    {
                        // Is this a selector?
                        if(instance.DeterminerConcept == null) {
                            if(instance.Key.HasValue && context.ShouldForceLoad("determinerConceptModel", instance.Key.Value)) {
                                // Force load
                                var l = context.JsonContext.LoadRelated<Concept>(instance.DeterminerConceptKey);
                                if(l != null) {
                                    instance.DeterminerConcept = l;
                                    requireCache = true;
                                    context.JsonContext.WritePropertyUtil(w, "determinerConceptModel", instance.DeterminerConcept, context, false);
                                }
                                else context.RegisterMissTarget("determinerConceptModel", instance.Key.Value);
                            }
                        }
                        else context.JsonContext.WritePropertyUtil(w, "determinerConceptModel", instance.DeterminerConcept, context, false);
                    }					         
                    

					
					
					// The determiner key is written independently of its model field above.
					if(context.ShouldSerialize("determinerConcept"))
					{

                         if(instance.DeterminerConceptKey.HasValue) // Not serializing a null              
                             context.JsonContext.WritePropertyUtil(w, "determinerConcept",instance.DeterminerConceptKey, context, false);

					}
                    

					
                    // Extensions use the collection path. A list that is present but empty is
                    // treated exactly like a null list and may trigger a load.
                    if(context.ShouldSerialize("extension"))
                    {
                        // Is this a selector?
                        if(instance.Extensions == null || instance.Extensions.Count == 0) {
                            if(instance.Key.HasValue && context.ShouldForceLoad("extension", instance.Key.Value)) {
                                // Force load
                                var rVal = new List<EntityExtension>(context.JsonContext.LoadCollection<EntityExtension>(instance.Key.Value));
                                if(rVal.Count > 0) {
                                    instance.Extensions = rVal;
                                    requireCache = true;
                                    context.JsonContext.WritePropertyUtil(w, "extension", instance.Extensions, context, false);
                                }
                                else context.RegisterMissTarget("extension", instance.Key.Value);
                            }
                        }
                        else context.JsonContext.WritePropertyUtil(w, "extension", instance.Extensions, context, false);
                    }					         
                    

					
                    // Identifiers follow the same collection path, loading EntityIdentifier
                    // records by the person's key.
                    if(context.ShouldSerialize("identifier"))
                    {
                        // Is this a selector?
                        if(instance.Identifiers == null || instance.Identifiers.Count == 0) {
                            if(instance.Key.HasValue && context.ShouldForceLoad("identifier", instance.Key.Value)) {
                                // Force load
                                var rVal = new List<EntityIdentifier>(context.JsonContext.LoadCollection<EntityIdentifier>(instance.Key.Value));
                                if(rVal.Count > 0) {
                                    instance.Identifiers = rVal;
                                    requireCache = true;
                                    context.JsonContext.WritePropertyUtil(w, "identifier", instance.Identifiers, context, false);
                                }
                                else context.RegisterMissTarget("identifier", instance.Key.Value);
                            }
                        }
                        else context.JsonContext.WritePropertyUtil(w, "identifier", instance.Identifiers, context, false);
                    }					         
                    

					
                    // Names follow the same collection path; a person whose names are force-loaded
                    // here ends up with the loaded names attached.
                    if(context.ShouldSerialize("name"))
                    {
                        // Is this a selector?
                        if(instance.Names == null || instance.Names.Count == 0) {
                            if(instance.Key.HasValue && context.ShouldForceLoad("name", instance.Key.Value)) {
                                // Force load
                                var rVal = new List<EntityName>(context.JsonContext.LoadCollection<EntityName>(instance.Key.Value));
                                if(rVal.Count > 0) {
                                    instance.Names = rVal;
                                    requireCache = true;
                                    context.JsonContext.WritePropertyUtil(w, "name", instance.Names, context, false);
                                }
                                else context.RegisterMissTarget("name", instance.Key.Value);
                            }
                        }
                        else context.JsonContext.WritePropertyUtil(w, "name", instance.Names, context, false);
                    }					         
                    

					
                    // Notes follow the same collection path, loading EntityNote records.
                    if(context.ShouldSerialize("note"))
                    {
                        // Is this a selector?
                        if(instance.Notes == null || instance.Notes.Count == 0) {
                            if(instance.Key.HasValue && context.ShouldForceLoad("note", instance.Key.Value)) {
                                // Force load
                                var rVal = new List<EntityNote>(context.JsonContext.LoadCollection<EntityNote>(instance.Key.Value));
                                if(rVal.Count > 0) {
                                    instance.Notes = rVal;
                                    requireCache = true;
                                    context.JsonContext.WritePropertyUtil(w, "note", instance.Notes, context, false);
                                }
                                else context.RegisterMissTarget("note", instance.Key.Value);
                            }
                        }
                        else context.JsonContext.WritePropertyUtil(w, "note", instance.Notes, context, false);
                    }					         
                    

					
                    // Participations are ActParticipation records loaded by the person's key,
                    // through the same collection path as the entity child lists.
                    if(context.ShouldSerialize("participation"))
                    {
                        // Is this a selector?
                        if(instance.Participations == null || instance.Participations.Count == 0) {
                            if(instance.Key.HasValue && context.ShouldForceLoad("participation", instance.Key.Value)) {
                                // Force load
                                var rVal = new List<ActParticipation>(context.JsonContext.LoadCollection<ActParticipation>(instance.Key.Value));
                                if(rVal.Count > 0) {
                                    instance.Participations = rVal;
                                    requireCache = true;
                                    context.JsonContext.WritePropertyUtil(w, "participation", instance.Participations, context, false);
                                }
                                else context.RegisterMissTarget("participation", instance.Key.Value);
                            }
                        }
                        else context.JsonContext.WritePropertyUtil(w, "participation", instance.Participations, context, false);
                    }					         
                    

					
                    // Relationships follow the same collection path, loading EntityRelationship
                    // records.
                    if(context.ShouldSerialize("relationship"))
                    {
                        // Is this a selector?
                        if(instance.Relationships == null || instance.Relationships.Count == 0) {
                            if(instance.Key.HasValue && context.ShouldForceLoad("relationship", instance.Key.Value)) {
                                // Force load
                                var rVal = new List<EntityRelationship>(context.JsonContext.LoadCollection<EntityRelationship>(instance.Key.Value));
                                if(rVal.Count > 0) {
                                    instance.Relationships = rVal;
                                    requireCache = true;
                                    context.JsonContext.WritePropertyUtil(w, "relationship", instance.Relationships, context, false);
                                }
                                else context.RegisterMissTarget("relationship", instance.Key.Value);
                            }
                        }
                        else context.JsonContext.WritePropertyUtil(w, "relationship", instance.Relationships, context, false);
                    }					         
                    

					
                    // The status concept is loaded through StatusConceptKey when it is absent and
                    // a force load is requested.
                    if(context.ShouldSerialize("statusConceptModel"))
                    {
                        // Is this a selector?
                        if(instance.StatusConcept == null) {
                            if(instance.Key.HasValue && context.ShouldForceLoad("statusConceptModel", instance.Key.Value)) {
                                // Force load
                                var l = context.JsonContext.LoadRelated<Concept>(instance.StatusConceptKey);
                                if(l != null) {
                                    instance.StatusConcept = l;
                                    requireCache = true;
                                    context.JsonContext.WritePropertyUtil(w, "statusConceptModel", instance.StatusConcept, context, false);
                                }
                                else context.RegisterMissTarget("statusConceptModel", instance.Key.Value);
                            }
                        }
                        else context.JsonContext.WritePropertyUtil(w, "statusConceptModel", instance.StatusConcept, context, false);
                    }					         
                    

					
					
					// The status key is written whenever it has a value, independent of the model
					// field.
					if(context.ShouldSerialize("statusConcept"))
					{

                         if(instance.StatusConceptKey.HasValue) // Not serializing a null              
                             context.JsonContext.WritePropertyUtil(w, "statusConcept",instance.StatusConceptKey, context, false);

					}
                    

					
                    // Tags follow the same collection path, loading EntityTag records.
                    if(context.ShouldSerialize("tag"))
                    {
                        // Is this a selector?
                        if(instance.Tags == null || instance.Tags.Count == 0) {
                            if(instance.Key.HasValue && context.ShouldForceLoad("tag", instance.Key.Value)) {
                                // Force load
                                var rVal = new List<EntityTag>(context.JsonContext.LoadCollection<EntityTag>(instance.Key.Value));
                                if(rVal.Count > 0) {
                                    instance.Tags = rVal;
                                    requireCache = true;
                                    context.JsonContext.WritePropertyUtil(w, "tag", instance.Tags, context, false);
                                }
                                else context.RegisterMissTarget("tag", instance.Key.Value);
                            }
                        }
                        else context.JsonContext.WritePropertyUtil(w, "tag", instance.Tags, context, false);
                    }					         
                    

					
                    // Telecom addresses follow the same collection path, loading
                    // EntityTelecomAddress records.
                    if(context.ShouldSerialize("telecom"))
                    {
                        // Is this a selector?
                        if(instance.Telecoms == null || instance.Telecoms.Count == 0) {
                            if(instance.Key.HasValue && context.ShouldForceLoad("telecom", instance.Key.Value)) {
                                // Force load
                                var rVal = new List<EntityTelecomAddress>(context.JsonContext.LoadCollection<EntityTelecomAddress>(instance.Key.Value));
                                if(rVal.Count > 0) {
                                    instance.Telecoms = rVal;
                                    requireCache = true;
                                    context.JsonContext.WritePropertyUtil(w, "telecom", instance.Telecoms, context, false);
                                }
                                else context.RegisterMissTarget("telecom", instance.Key.Value);
                            }
                        }
                        else context.JsonContext.WritePropertyUtil(w, "telecom", instance.Telecoms, context, false);
                    }					         
                    

					
					
					// Unlike the other key and model pairs, the template key is written before its
					// model field, so template comes ahead of templateModel in the output.
					if(context.ShouldSerialize("template"))
					{

                         if(instance.TemplateKey.HasValue) // Not serializing a null              
                             context.JsonContext.WritePropertyUtil(w, "template",instance.TemplateKey, context, false);

					}
                    

					
                    // Loads a TemplateDefinition rather than a Concept, through TemplateKey.
                    if(context.ShouldSerialize("templateModel"))
                    {
                        // Is this a selector?
                        if(instance.Template == null) {
                            if(instance.Key.HasValue && context.ShouldForceLoad("templateModel", instance.Key.Value)) {
                                // Force load
                                var l = context.JsonContext.LoadRelated<TemplateDefinition>(instance.TemplateKey);
                                if(l != null) {
                                    instance.Template = l;
                                    requireCache = true;
                                    context.JsonContext.WritePropertyUtil(w, "templateModel", instance.Template, context, false);
                                }
                                else context.RegisterMissTarget("templateModel", instance.Key.Value);
                            }
                        }
                        else context.JsonContext.WritePropertyUtil(w, "templateModel", instance.Template, context, false);
                    }					         
                    

					
                    // The type concept is loaded through TypeConceptKey when it is absent and a
                    // force load is requested.
                    if(context.ShouldSerialize("typeConceptModel"))
                    {
                        // Is this a selector?
                        if(instance.TypeConcept == null) {
                            if(instance.Key.HasValue && context.ShouldForceLoad("typeConceptModel", instance.Key.Value)) {
                                // Force load
                                var l = context.JsonContext.LoadRelated<Concept>(instance.TypeConceptKey);
                                if(l != null) {
                                    instance.TypeConcept = l;
                                    requireCache = true;
                                    context.JsonContext.WritePropertyUtil(w, "typeConceptModel", instance.TypeConcept, context, false);
                                }
                                else context.RegisterMissTarget("typeConceptModel", instance.Key.Value);
                            }
                        }
                        else context.JsonContext.WritePropertyUtil(w, "typeConceptModel", instance.TypeConcept, context, false);
                    }					         
                    

					
					
					// The type key is written independently of typeConceptModel.
					if(context.ShouldSerialize("typeConcept"))
					{

                         if(instance.TypeConceptKey.HasValue) // Not serializing a null              
                             context.JsonContext.WritePropertyUtil(w, "typeConcept",instance.TypeConceptKey, context, false);

					}
                    

					
					
					// The version bookkeeping fields from here on are plain values; they never
					// trigger a load and never set requireCache.
					if(context.ShouldSerialize("previousVersion"))
					{

                         if(instance.PreviousVersionKey.HasValue) // Not serializing a null              
                             context.JsonContext.WritePropertyUtil(w, "previousVersion",instance.PreviousVersionKey, context, false);

					}
                    

					
					
					// The version key written here is also one of the conditions for caching at
					// the end of the method.
					if(context.ShouldSerialize("version"))
					{

                         if(instance.VersionKey.HasValue) // Not serializing a null              
                             context.JsonContext.WritePropertyUtil(w, "version",instance.VersionKey, context, false);

					}
                    

					
					
					// The sequence is a nullable decimal; a null sequence omits the field.
					if(context.ShouldSerialize("sequence"))
					{

                         if(instance.VersionSequence.HasValue) // Not serializing a null              
                             context.JsonContext.WritePropertyUtil(w, "sequence",instance.VersionSequence, context, false);

					}
                    

					
					
					// Creation time is not nullable, so creationTimeModel is written whenever it
					// is requested, even when it still holds the default value.
					if(context.ShouldSerialize("creationTimeModel"))
					{
                         context.JsonContext.WritePropertyUtil(w, "creationTimeModel",instance.CreationTime, context, false);
					}
					// The string form of the creation time goes out under its own field name, next
					// to the model form.
					if(context.ShouldSerialize("creationTime"))
					{
                         if(instance.CreationTimeXml != null) // Not serializing a null              
                             context.JsonContext.WritePropertyUtil(w, "creationTime",instance.CreationTimeXml, context, false);
					}
					
					
					
					// Obsoletion time is nullable, so a person with no obsoletion time has no
					// obsoletionTimeModel field.
					if(context.ShouldSerialize("obsoletionTimeModel"))
					{

                         if(instance.ObsoletionTime.HasValue) // Not serializing a null              
                             context.JsonContext.WritePropertyUtil(w, "obsoletionTimeModel",instance.ObsoletionTime, context, false);

					}
                    

					
					
					// A null XML string for the obsoletion time omits the field.
					if(context.ShouldSerialize("obsoletionTime"))
					{
                         if(instance.ObsoletionTimeXml != null) // Not serializing a null              
                             context.JsonContext.WritePropertyUtil(w, "obsoletionTime",instance.ObsoletionTimeXml, context, false);
					}
					
					
					
					// Only the user keys are written. The createdByModel and obsoletedByModel
					// objects that Deserialize accepts are never emitted by this method.
					if(context.ShouldSerialize("createdBy"))
					{

                         if(instance.CreatedByKey.HasValue) // Not serializing a null              
                             context.JsonContext.WritePropertyUtil(w, "createdBy",instance.CreatedByKey, context, false);

					}
                    

					
					
					// The obsoleting user's key is written only when it is set.
					if(context.ShouldSerialize("obsoletedBy"))
					{

                         if(instance.ObsoletedByKey.HasValue) // Not serializing a null              
                             context.JsonContext.WritePropertyUtil(w, "obsoletedBy",instance.ObsoletedByKey, context, false);

					}
                    
					
					// The person's key is written last; a person without a key produces no id
					// field.
					if(context.ShouldSerialize("id"))
					{

                         if(instance.Key.HasValue) // Not serializing a null              
                             context.JsonContext.WritePropertyUtil(w, "id",instance.Key, context, false);

					}
                    
			                    
                    // Caching requires all four conditions: something was force-loaded, the load
                    // state is other than New, and the person has both a key and a version key.
                    // For example, a person with a key and version whose names were just loaded is
                    // cached, while a New one is not. The service is looked up on each call, and
                    // if none is registered the null-conditional call does nothing.
                    if(requireCache && instance.LoadState != LoadState.New && instance.Key.HasValue && instance.VersionKey.HasValue)
                        (ApplicationServiceContext.Current.GetService(typeof(IDataCachingService)) as IDataCachingService)?.Add(instance);

		}
        

        /// <summary>
		/// Deserialize the specified stream into the specified object
		/// </summary>
		public object Deserialize(JsonReader r, Type asType, JsonSerializationContext context)
		{
			// A fresh Person receives every recognised field; fields missing from the JSON keep
			// the defaults of a new instance.
			var retVal = new Core.Model.Entities.Person();

            // Holds the depth at which this object's closing brace will appear, so that its end
            // can be told apart from the ends of nested objects.
            int startDepth = r.Depth;

			// Entered on StartObject, the closing brace has that same depth. Entered elsewhere,
			// such as on a property value inside the object after a "$type" handover, the reader
			// is one level deeper, so one is subtracted. For example, a value at depth 1 gives
			// startDepth 0, the depth of the object's EndObject.
			if (r.TokenType != JsonToken.StartObject)
				--startDepth;
            
			// Reads until this object ends. If the stream runs out first, the loop simply finishes
			// and the partly filled person is returned at the bottom.
			while (r.Read())
			{
				

				// At this level only property names and this object's own EndObject are expected,
				// because nested values are consumed inside ReadElementUtil. Any other token
				// throws.
				if (r.TokenType == JsonToken.PropertyName)
                {

					// Names are matched case-sensitively with string Equals, and unrecognised
					// names are skipped together with their value. Each branch reads one value and
					// assigns it only when the result is non-null, so an explicit JSON null leaves
					// the property untouched.
					if ("id".Equals(r.Value))
					{
						// Moves from the property name onto its value token, which is where
						// ReadElementUtil starts reading.
						r.Read();
						// Passes a child context named after the property, with the new person as
						// its parent, so that nested reads know their position in the tree.
						object val = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new JsonSerializationContext("id", context.JsonContext, retVal, context));
                        if(val != null) retVal.Key = (System.Guid?)val;
					}
					else if ("obsoletedBy".Equals(r.Value))
					{
						// The user keys are read as nullable Guids, the same form Serialize
						// writes.
						r.Read();
						object val = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new JsonSerializationContext("obsoletedBy", context.JsonContext, retVal, context));
                        if(val != null) retVal.ObsoletedByKey = (System.Guid?)val;
					}
					else if ("createdBy".Equals(r.Value))
					{
						r.Read();
						object val = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new JsonSerializationContext("createdBy", context.JsonContext, retVal, context));
                        if(val != null) retVal.CreatedByKey = (System.Guid?)val;
					}
					else if ("obsoletedByModel".Equals(r.Value))
					{
						r.Read();
						// The user objects are read and assigned here even though Serialize never
						// writes createdByModel or obsoletedByModel.
						object val = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Security.SecurityUser), new JsonSerializationContext("obsoletedByModel", context.JsonContext, retVal, context));
                        if(val != null) retVal.ObsoletedBy = (ObveLor.Core.Model.Security.SecurityUser)val;
					}
					else if ("createdByModel".Equals(r.Value))
					{
						r.Read();
						object val = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Security.SecurityUser), new JsonSerializationContext("createdByModel", context.JsonContext, retVal, context));
                        if(val != null) retVal.CreatedBy = (ObveLor.Core.Model.Security.SecurityUser)val;
					}
					else if ("obsoletionTime".Equals(r.Value))
					{
						r.Read();
						// Time values arrive either as a string through the Xml property or as a
						// DateTimeOffset through the Model field, and each is assigned to its own
						// property.
						object val = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("obsoletionTime", context.JsonContext, retVal, context));
                        if(val != null) retVal.ObsoletionTimeXml = (string)val;
					}
					else if ("obsoletionTimeModel".Equals(r.Value))
					{
						r.Read();
						object val = context.JsonContext.ReadElementUtil(r, typeof(System.DateTimeOffset?), new JsonSerializationContext("obsoletionTimeModel", context.JsonContext, retVal, context));
                        if(val != null) retVal.ObsoletionTime = (System.DateTimeOffset?)val;
					}
					else if ("creationTime".Equals(r.Value))
					{
						r.Read();
						object val = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("creationTime", context.JsonContext, retVal, context));
                        if(val != null) retVal.CreationTimeXml = (string)val;
					}
					else if ("creationTimeModel".Equals(r.Value))
					{
						r.Read();
						// Read as a non-nullable DateTimeOffset, matching the unconditional write
						// of creationTimeModel in Serialize.
						object val = context.JsonContext.ReadElementUtil(r, typeof(System.DateTimeOffset), new JsonSerializationContext("creationTimeModel", context.JsonContext, retVal, context));
                        if(val != null) retVal.CreationTime = (System.DateTimeOffset)val;
					}
					else if ("sequence".Equals(r.Value))
					{
						r.Read();
						// The sequence is read as a nullable decimal.
						object val = context.JsonContext.ReadElementUtil(r, typeof(decimal?), new JsonSerializationContext("sequence", context.JsonContext, retVal, context));
                        if(val != null) retVal.VersionSequence = (decimal?)val;
					}
					else if ("version".Equals(r.Value))
					{
						r.Read();
						object val = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new JsonSerializationContext("version", context.JsonContext, retVal, context));
                        if(val != null) retVal.VersionKey = (System.Guid?)val;
					}
					else if ("previousVersion".Equals(r.Value))
					{
						r.Read();
						object val = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new JsonSerializationContext("previousVersion", context.JsonContext, retVal, context));
                        if(val != null) retVal.PreviousVersionKey = (System.Guid?)val;
					}
					else if ("typeConcept".Equals(r.Value))
					{
						r.Read();
						object val = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new JsonSerializationContext("typeConcept", context.JsonContext, retVal, context));
                        if(val != null) retVal.TypeConceptKey = (System.Guid?)val;
					}
					else if ("typeConceptModel".Equals(r.Value))
					{
						r.Read();
						// Related objects such as concepts are read as full Concept instances and
						// assigned to the model property; their key fields are read separately.
						object val = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new JsonSerializationContext("typeConceptModel", context.JsonContext, retVal, context));
                        if(val != null) retVal.TypeConcept = (ObveLor.Core.Model.DataTypes.Concept)val;
					}
					else if ("templateModel".Equals(r.Value))
					{
						r.Read();
						object val = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.TemplateDefinition), new JsonSerializationContext("templateModel", context.JsonContext, retVal, context));
                        if(val != null) retVal.Template = (ObveLor.Core.Model.DataTypes.TemplateDefinition)val;
					}
					else if ("template".Equals(r.Value))
					{
						r.Read();
						object val = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new JsonSerializationContext("template", context.JsonContext, retVal, context));
                        if(val != null) retVal.TemplateKey = (System.Guid?)val;
					}
					else if ("telecom".Equals(r.Value))
					{
						r.Read();
						// Collections are requested as concrete List types and assigned whole to
						// the person.
						object val = context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.Entities.EntityTelecomAddress>), new JsonSerializationContext("telecom", context.JsonContext, retVal, context));
                        if(val != null) retVal.Telecoms = (List<ObveLor.Core.Model.Entities.EntityTelecomAddress>)val;
					}
					else if ("tag".Equals(r.Value))
					{
						r.Read();
						object val = context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.DataTypes.EntityTag>), new JsonSerializationContext("tag", context.JsonContext, retVal, context));
                        if(val != null) retVal.Tags = (List<ObveLor.Core.Model.DataTypes.EntityTag>)val;
					}
					else if ("statusConcept".Equals(r.Value))
					{
						r.Read();
						object val = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new JsonSerializationContext("statusConcept", context.JsonContext, retVal, context));
                        if(val != null) retVal.StatusConceptKey = (System.Guid?)val;
					}
					else if ("statusConceptModel".Equals(r.Value))
					{
						r.Read();
						object val = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new JsonSerializationContext("statusConceptModel", context.JsonContext, retVal, context));
                        if(val != null) retVal.StatusConcept = (ObveLor.Core.Model.DataTypes.Concept)val;
					}
					else if ("relationship".Equals(r.Value))
					{
						r.Read();
						object val = context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.Entities.EntityRelationship>), new JsonSerializationContext("relationship", context.JsonContext, retVal, context));
                        if(val != null) retVal.Relationships = (List<ObveLor.Core.Model.Entities.EntityRelationship>)val;
					}
					else if ("participation".Equals(r.Value))
					{
						r.Read();
						object val = context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.Acts.ActParticipation>), new JsonSerializationContext("participation", context.JsonContext, retVal, context));
                        if(val != null) retVal.Participations = (List<ObveLor.Core.Model.Acts.ActParticipation>)val;
					}
					else if ("note".Equals(r.Value))
					{
						r.Read();
						object val = context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.DataTypes.EntityNote>), new JsonSerializationContext("note", context.JsonContext, retVal, context));
                        if(val != null) retVal.Notes = (List<ObveLor.Core.Model.DataTypes.EntityNote>)val;
					}
					else if ("name".Equals(r.Value))
					{
						r.Read();
						object val = context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.Entities.EntityName>), new JsonSerializationContext("name", context.JsonContext, retVal, context));
                        if(val != null) retVal.Names = (List<ObveLor.Core.Model.Entities.EntityName>)val;
					}
					else if ("identifier".Equals(r.Value))
					{
						r.Read();
						object val = context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.DataTypes.EntityIdentifier>), new JsonSerializationContext("identifier", context.JsonContext, retVal, context));
                        if(val != null) retVal.Identifiers = (List<ObveLor.Core.Model.DataTypes.EntityIdentifier>)val;
					}
					else if ("extension".Equals(r.Value))
					{
						r.Read();
						object val = context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.DataTypes.EntityExtension>), new JsonSerializationContext("extension", context.JsonContext, retVal, context));
                        if(val != null) retVal.Extensions = (List<ObveLor.Core.Model.DataTypes.EntityExtension>)val;
					}
					else if ("determinerConcept".Equals(r.Value))
					{
						r.Read();
						object val = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new JsonSerializationContext("determinerConcept", context.JsonContext, retVal, context));
                        if(val != null) retVal.DeterminerConceptKey = (System.Guid?)val;
					}
					else if ("determinerConceptModel".Equals(r.Value))
					{
						r.Read();
						object val = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new JsonSerializationContext("determinerConceptModel", context.JsonContext, retVal, context));
                        if(val != null) retVal.DeterminerConcept = (ObveLor.Core.Model.DataTypes.Concept)val;
					}
					else if ("creationAct".Equals(r.Value))
					{
						r.Read();
						object val = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new JsonSerializationContext("creationAct", context.JsonContext, retVal, context));
                        if(val != null) retVal.CreationActKey = (System.Guid?)val;
					}
					else if ("creationActModel".Equals(r.Value))
					{
						r.Read();
						object val = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Acts.Act), new JsonSerializationContext("creationActModel", context.JsonContext, retVal, context));
                        if(val != null) retVal.CreationAct = (ObveLor.Core.Model.Acts.Act)val;
					}
					else if ("classConcept".Equals(r.Value))
					{
						r.Read();
						object val = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new JsonSerializationContext("classConcept", context.JsonContext, retVal, context));
                        if(val != null) retVal.ClassConceptKey = (System.Guid?)val;
					}
					else if ("classConceptModel".Equals(r.Value))
					{
						r.Read();
						object val = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new JsonSerializationContext("classConceptModel", context.JsonContext, retVal, context));
                        if(val != null) retVal.ClassConcept = (ObveLor.Core.Model.DataTypes.Concept)val;
					}
					else if ("address".Equals(r.Value))
					{
						r.Read();
						object val = context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.Entities.EntityAddress>), new JsonSerializationContext("address", context.JsonContext, retVal, context));
                        if(val != null) retVal.Addresses = (List<ObveLor.Core.Model.Entities.EntityAddress>)val;
					}
					else if ("language".Equals(r.Value))
					{
						r.Read();
						// The language list is read as a list of PersonLanguageCommunication
						// records, matching what Serialize writes under "language".
						object val = context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.Entities.PersonLanguageCommunication>), new JsonSerializationContext("language", context.JsonContext, retVal, context));
                        if(val != null) retVal.LanguageCommunication = (List<ObveLor.Core.Model.Entities.PersonLanguageCommunication>)val;
					}
					else if ("dateOfBirth".Equals(r.Value))
					{
						r.Read();
						// The birth date is read as a string and stored through the XML property.
						object val = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("dateOfBirth", context.JsonContext, retVal, context));
                        if(val != null) retVal.DateOfBirthXml = (string)val;
					}
					else if ("dateOfBirthPrecision".Equals(r.Value))
					{
						r.Read();
						// The precision is read as the nullable DatePrecision enum.
						object val = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.DatePrecision?), new JsonSerializationContext("dateOfBirthPrecision", context.JsonContext, retVal, context));
                        if(val != null) retVal.DateOfBirthPrecision = (ObveLor.Core.Model.DataTypes.DatePrecision?)val;
					}
					else if ("$type".Equals(r.Value))
					{
						// The type name is resolved through the binder against a fixed assembly
						// name. ReadAsString moves the reader onto the "$type" value as it reads.
						var type = this.m_binder.BindToType("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString());
						// When the JSON names Person itself, reading continues into the current
						// instance.
						if (type != typeof(Core.Model.Entities.Person))
						{
							// Any other type goes to the formatter for that type, which keeps
							// reading from the current position. Its result is cast to Person, so
							// the named type must derive from Person or the cast throws.
							var retVal2 = (Core.Model.Entities.Person)context.JsonContext.GetFormatter(type).Deserialize(r, type, context);
							
							// Copy for interfaces wugh
							retVal2.CopyObjectData(retVal, true);
							// The instance built by the other formatter, after CopyObjectData was
							// called on it with the person read so far, replaces the one built
							// here. The rest of the object was consumed by that formatter.
							return retVal2;
						}
					}
					else 
						r.Skip();
				}
				else if (r.TokenType == JsonToken.EndObject && r.Depth == startDepth)
				{
					// Reached only at this object's own closing brace; a closing brace at any
					// other depth falls through to the exception.
					return retVal;
				}
				else throw new JsonSerializationException("JSON in invalid state");

			}
			// Returned when the reader runs out of tokens before the closing brace, so truncated
			// JSON yields a partly filled person rather than an error.
			return retVal;
		}

        /// <summary>
        /// Conver to simple value
        /// </summary>
        public object FromSimpleValue(object o)
        {
            // Always returns null, whatever the input, so no person is built from a simple value
            // through this formatter.
            return null;
        }

        /// <summary>
        /// Convert the version to a simple value
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public object GetSimpleValue(object o)
        {
            // Always returns null, whatever the input, so this formatter gives a person no
            // simple-value form.
            return null;
        }
    }
}
