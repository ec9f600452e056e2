/*
 * Converts a UserEntity to and from the JSON view-model format of the applet layer, acting as the
 * type formatter registered for that class. Serialize steps through a fixed list of JSON property
 * names and asks the serialization context whether each one is wanted. It writes only values that
 * are present, and it may load empty collections or missing related objects on demand, store them
 * on the entity and finally hand the enriched entity to the data caching service. Deserialize
 * reads one JSON object token by token into a new UserEntity, passing each known property to the
 * context's element reader, and passes control to another formatter when a $type names a different
 * class. The binder field is used only to resolve $type, and the tracer only to log a failed cast.
 */
using System;
using System.Collections.Generic;

namespace ObveLor.Core.Model.Json.Formatter
{

    /// <summary>
    /// View model serializer for the UserEntity class
    /// </summary>
    public class UserEntityViewModelSerializer : ObveLor.Core.Applets.ViewModel.Json.IJsonViewModelTypeFormatter, ObveLor.Core.Applets.ViewModel.IViewModelTypeFormatter
	{

		/// <summary>
		/// Gets the type that this formatter handles
		/// </summary>
		public Type HandlesType { get { return typeof(ObveLor.Core.Model.Entities.UserEntity); } }

		/// <summary>
		/// Serialize the data
		/// </summary>
		public void Serialize(Newtonsoft.Json.JsonWriter w, ObveLor.Core.Model.IdentifiedData o, ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext context)
		{

            // A null entity is rejected before the cast because casting null to UserEntity
            // succeeds, and the first property access below would then throw a
            // NullReferenceException instead of this clearer ArgumentNullException.
            if (o == null)
                throw new ArgumentNullException(nameof(o));

            // obj is the typed view of o and is changed below whenever related data is loaded on
            // demand, so the caller's own entity ends up holding whatever this method loads.
            ObveLor.Core.Model.Entities.UserEntity obj = null;
            // shouldSave becomes true as soon as any property is filled by an on-demand load and
            // is read only at the very end, where it decides whether the entity is pushed into the
            // cache.
            bool shouldSave = false;

            // The explicit cast throws InvalidCastException for any object that is not a
            // UserEntity; the catch turns that into a traced error followed by an
            // ArgumentException.
            try
            {
                obj = (ObveLor.Core.Model.Entities.UserEntity)o;
            }
            catch(Exception e) 
            {
                // The full exception, including its stack, goes to the tracer because the
                // ArgumentException thrown next is built from a message string alone.
                this.m_tracer.TraceError("Casting Error: {0}", e);
                // The message places the actual runtime type first and the expected UserEntity
                // type second.
                throw new ArgumentException(String.Format("Invalid type {0} provided, expected {1}", o.GetType(), typeof(ObveLor.Core.Model.Entities.UserEntity)));
            }

            // Every block that follows uses the same gate: a property is written only when
            // context.ShouldSerialize returns true for its JSON name, so the context decides which
            // fields appear, and the order of the blocks fixes the order of properties in the
            // output.
            if (context.ShouldSerialize("securityUser"))
            {
                // A missing security user key produces no property at all rather than a JSON null;
                // the empty branch simply skips the write.
                if (!obj.SecurityUserKey.HasValue) { }
			    else
			    {
                    // Only the key is written under securityUser; this method never writes the
                    // related SecurityUser object, although Deserialize accepts one under
                    // securityUserModel.
                    context.JsonContext.WritePropertyUtil(w, "securityUser", obj.SecurityUserKey, context, false);
			    }
            }


            // The birth-date precision and the birth date are written as two independent
            // properties, so a response can contain either one without the other.
            if (context.ShouldSerialize("dateOfBirthPrecision"))
            {
                // When DateOfBirthPrecision is null the property is left out, so in the output an
                // unknown precision looks the same as a precision the context did not request.
                if (!obj.DateOfBirthPrecision.HasValue) { }
			    else
			    {
                    context.JsonContext.WritePropertyUtil(w, "dateOfBirthPrecision", obj.DateOfBirthPrecision, context, false);
			    }
            }


            // dateOfBirth is taken from DateOfBirthXml, the string form, which Deserialize reads
            // back as a string into the same property.
            if (context.ShouldSerialize("dateOfBirth"))
            {
                // A null birth-date string omits the property rather than writing null.
                if (obj.DateOfBirthXml == null) { }
			    else
			    {
                    context.JsonContext.WritePropertyUtil(w, "dateOfBirth", obj.DateOfBirthXml, context, false);
			    }
            }


            // Collections follow a load-on-demand pattern: a populated list is written as is,
            // while an empty one may be fetched from storage by the entity's key, stored on the
            // entity and written, or recorded as a miss when storage has nothing.
            if (context.ShouldSerialize("language"))
            {
                // A null list and an empty list are treated alike, so an entity whose language
                // list really is empty goes through the force-load check on every serialization.
                if (obj.LanguageCommunication == null || obj.LanguageCommunication.Count == 0)
			    {
                    // Loading needs the entity's own Key because LoadCollection is queried with
                    // it; an entity without a Key never loads, and then nothing is written for
                    // language.
                    if (obj.Key.HasValue && context.ShouldForceLoad("language", obj.Key.Value))
                    {
                        // The loaded sequence is copied into a new List so it can be assigned to
                        // the entity's list property and its Count checked.
                        var collection = new List<ObveLor.Core.Model.Entities.PersonLanguageCommunication>(context.JsonContext.LoadCollection<ObveLor.Core.Model.Entities.PersonLanguageCommunication>(obj.Key.Value));
                        // Example: if storage returns three language records, Count is 3, the new
                        // list replaces the empty one on obj, shouldSave is set and all three are
                        // written; if it returns none, nothing is written and the miss is
                        // registered under "language" and the entity key.
                        if (collection.Count > 0)
                        {
                            // Assigning the loaded list to obj means the caller's entity, and the
                            // cached copy stored at the end, both carry the loaded languages.
                            obj.LanguageCommunication = collection;
                            shouldSave = true;
                            // The write uses obj.LanguageCommunication, which by now refers to the
                            // newly loaded list.
                            context.JsonContext.WritePropertyUtil(w, "language", obj.LanguageCommunication, context, false);
                        }
                        else
                            context.RegisterMissTarget("language", obj.Key.Value);
                    }
			    }
				else
					context.JsonContext.WritePropertyUtil(w, "language", obj.LanguageCommunication, context, false);
            }


            // Addresses follow the same load-on-demand pattern as languages and are fetched as
            // EntityAddress records by the entity key.
            if (context.ShouldSerialize("address"))
            {
                if (obj.Addresses == null || obj.Addresses.Count == 0)
			    {
                    // When ShouldForceLoad returns false for an empty address list, the property
                    // is left out without a trace; RegisterMissTarget is reached only after a load
                    // was tried and came back empty.
                    if (obj.Key.HasValue && context.ShouldForceLoad("address", obj.Key.Value))
                    {
                        var collection = new List<ObveLor.Core.Model.Entities.EntityAddress>(context.JsonContext.LoadCollection<ObveLor.Core.Model.Entities.EntityAddress>(obj.Key.Value));
                        // An empty load is not written as an empty array; the property stays
                        // absent and the miss is recorded instead.
                        if (collection.Count > 0)
                        {
                            obj.Addresses = collection;
                            shouldSave = true;
                            // Writing happens only after the list has been stored on obj, so the
                            // written value and the entity's state match.
                            context.JsonContext.WritePropertyUtil(w, "address", obj.Addresses, context, false);
                        }
                        else
                            context.RegisterMissTarget("address", obj.Key.Value);
                    }
			    }
				else
					context.JsonContext.WritePropertyUtil(w, "address", obj.Addresses, context, false);
            }


            // Single related objects use a variant of the pattern: the object is fetched by its
            // own foreign key, ClassConceptKey here, while the force-load decision and any miss
            // are still keyed on the entity's Key.
            if (context.ShouldSerialize("classConceptModel"))
            {
                // Only a null ClassConcept starts a load; a concept that is already present is
                // written directly without touching storage.
                if (obj.ClassConcept == null)
			    {
                    if (obj.Key.HasValue && context.ShouldForceLoad("classConceptModel", obj.Key.Value))
                    {
                        ObveLor.Core.Model.DataTypes.Concept property = null;
                        // LoadRelated receives ClassConceptKey as a nullable Guid; a null result
                        // from it leads to a registered miss rather than a written property.
                        property = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept>(obj.ClassConceptKey);
                        // When nothing is found, classConceptModel is omitted, but the
                        // classConcept key block below still runs on its own and may write the
                        // bare key.
                        if (property != null)
                        {
                            obj.ClassConcept = property;
                            shouldSave = true;
                            context.JsonContext.WritePropertyUtil(w, "classConceptModel", obj.ClassConcept, context, false);
                        }
                        else
                            context.RegisterMissTarget("classConceptModel", obj.Key.Value);
                    }
			    }
				else
					context.JsonContext.WritePropertyUtil(w, "classConceptModel", obj.ClassConcept, context, false);
            }


            // The bare key is written under classConcept, apart from the expanded
            // classConceptModel above, so output can hold the key, the full concept, both or
            // neither, depending on which names the context allows.
            if (context.ShouldSerialize("classConcept"))
            {
                if (!obj.ClassConceptKey.HasValue) { }
			    else
			    {
                    // ClassConceptKey is written as a nullable Guid and only when it has a value.
                    context.JsonContext.WritePropertyUtil(w, "classConcept", obj.ClassConceptKey, context, false);
			    }
            }


            // The creating act uses the same single-object pattern, fetching an Act by
            // CreationActKey when the reference is not already loaded.
            if (context.ShouldSerialize("creationActModel"))
            {
                if (obj.CreationAct == null)
			    {
                    if (obj.Key.HasValue && context.ShouldForceLoad("creationActModel", obj.Key.Value))
                    {
                        ObveLor.Core.Model.Acts.Act property = null;
                        // The act is fetched by CreationActKey, not by the entity's Key, while
                        // ShouldForceLoad and RegisterMissTarget still use the entity's Key.
                        property = context.JsonContext.LoadRelated<ObveLor.Core.Model.Acts.Act>(obj.CreationActKey);
                        if (property != null)
                        {
                            // The loaded act is stored on obj before it is written, which also
                            // marks the entity for caching through shouldSave.
                            obj.CreationAct = property;
                            shouldSave = true;
                            context.JsonContext.WritePropertyUtil(w, "creationActModel", obj.CreationAct, context, false);
                        }
                        else
                            context.RegisterMissTarget("creationActModel", obj.Key.Value);
                    }
			    }
				else
					context.JsonContext.WritePropertyUtil(w, "creationActModel", obj.CreationAct, context, false);
            }


            // creationAct carries only the act's Guid; the expanded act appears under
            // creationActModel when that name is allowed.
            if (context.ShouldSerialize("creationAct"))
            {
                if (!obj.CreationActKey.HasValue) { }
			    else
			    {
                    context.JsonContext.WritePropertyUtil(w, "creationAct", obj.CreationActKey, context, false);
			    }
            }


            // The determiner concept follows the same single-object pattern as the class concept.
            if (context.ShouldSerialize("determinerConceptModel"))
            {
                if (obj.DeterminerConcept == null)
			    {
                    if (obj.Key.HasValue && context.ShouldForceLoad("determinerConceptModel", obj.Key.Value))
                    {
                        ObveLor.Core.Model.DataTypes.Concept property = null;
                        // The determiner concept is fetched by DeterminerConceptKey; a null result
                        // registers a miss under "determinerConceptModel".
                        property = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept>(obj.DeterminerConceptKey);
                        if (property != null)
                        {
                            obj.DeterminerConcept = property;
                            shouldSave = true;
                            context.JsonContext.WritePropertyUtil(w, "determinerConceptModel", obj.DeterminerConcept, context, false);
                        }
                        else
                            context.RegisterMissTarget("determinerConceptModel", obj.Key.Value);
                    }
			    }
				else
					context.JsonContext.WritePropertyUtil(w, "determinerConceptModel", obj.DeterminerConcept, context, false);
            }


            // determinerConcept writes only the key and is independent of whether the expanded
            // concept above was written.
            if (context.ShouldSerialize("determinerConcept"))
            {
                if (!obj.DeterminerConceptKey.HasValue) { }
			    else
			    {
                    context.JsonContext.WritePropertyUtil(w, "determinerConcept", obj.DeterminerConceptKey, context, false);
			    }
            }


            // Extensions use the collection pattern, loaded as EntityExtension records by the
            // entity key.
            if (context.ShouldSerialize("extension"))
            {
                // A null or empty extension list both lead to the force-load check.
                if (obj.Extensions == null || obj.Extensions.Count == 0)
			    {
                    if (obj.Key.HasValue && context.ShouldForceLoad("extension", obj.Key.Value))
                    {
                        // The loaded extensions replace the entity's list only when at least one
                        // record comes back.
                        var collection = new List<ObveLor.Core.Model.DataTypes.EntityExtension>(context.JsonContext.LoadCollection<ObveLor.Core.Model.DataTypes.EntityExtension>(obj.Key.Value));
                        if (collection.Count > 0)
                        {
                            obj.Extensions = collection;
                            shouldSave = true;
                            context.JsonContext.WritePropertyUtil(w, "extension", obj.Extensions, context, false);
                        }
                        else
                            context.RegisterMissTarget("extension", obj.Key.Value);
                    }
			    }
				else
					context.JsonContext.WritePropertyUtil(w, "extension", obj.Extensions, context, false);
            }


            // Identifiers use the collection pattern, loaded as EntityIdentifier records by the
            // entity key.
            if (context.ShouldSerialize("identifier"))
            {
                if (obj.Identifiers == null || obj.Identifiers.Count == 0)
			    {
                    if (obj.Key.HasValue && context.ShouldForceLoad("identifier", obj.Key.Value))
                    {
                        // As with the other collections, an empty identifier load is recorded as a
                        // miss and nothing is written.
                        var collection = new List<ObveLor.Core.Model.DataTypes.EntityIdentifier>(context.JsonContext.LoadCollection<ObveLor.Core.Model.DataTypes.EntityIdentifier>(obj.Key.Value));
                        if (collection.Count > 0)
                        {
                            obj.Identifiers = collection;
                            shouldSave = true;
                            context.JsonContext.WritePropertyUtil(w, "identifier", obj.Identifiers, context, false);
                        }
                        else
                            context.RegisterMissTarget("identifier", obj.Key.Value);
                    }
			    }
				else
					context.JsonContext.WritePropertyUtil(w, "identifier", obj.Identifiers, context, false);
            }


            // Names use the collection pattern, loaded as EntityName records by the entity key.
            if (context.ShouldSerialize("name"))
            {
                if (obj.Names == null || obj.Names.Count == 0)
			    {
                    if (obj.Key.HasValue && context.ShouldForceLoad("name", obj.Key.Value))
                    {
                        // Example: an entity whose Names is null but which has a Key, with
                        // ShouldForceLoad true and two stored names, leaves here with Names
                        // holding those two entries and shouldSave true.
                        var collection = new List<ObveLor.Core.Model.Entities.EntityName>(context.JsonContext.LoadCollection<ObveLor.Core.Model.Entities.EntityName>(obj.Key.Value));
                        if (collection.Count > 0)
                        {
                            obj.Names = collection;
                            shouldSave = true;
                            context.JsonContext.WritePropertyUtil(w, "name", obj.Names, context, false);
                        }
                        else
                            context.RegisterMissTarget("name", obj.Key.Value);
                    }
			    }
				else
					context.JsonContext.WritePropertyUtil(w, "name", obj.Names, context, false);
            }


            // Notes use the collection pattern, loaded as EntityNote records by the entity key.
            if (context.ShouldSerialize("note"))
            {
                if (obj.Notes == null || obj.Notes.Count == 0)
			    {
                    if (obj.Key.HasValue && context.ShouldForceLoad("note", obj.Key.Value))
                    {
                        var collection = new List<ObveLor.Core.Model.DataTypes.EntityNote>(context.JsonContext.LoadCollection<ObveLor.Core.Model.DataTypes.EntityNote>(obj.Key.Value));
                        if (collection.Count > 0)
                        {
                            obj.Notes = collection;
                            shouldSave = true;
                            context.JsonContext.WritePropertyUtil(w, "note", obj.Notes, context, false);
                        }
                        else
                            context.RegisterMissTarget("note", obj.Key.Value);
                    }
			    }
				else
					context.JsonContext.WritePropertyUtil(w, "note", obj.Notes, context, false);
            }


            // Participations use the collection pattern; the element type is ActParticipation,
            // loaded by the entity's key like the other collections.
            if (context.ShouldSerialize("participation"))
            {
                if (obj.Participations == null || obj.Participations.Count == 0)
			    {
                    if (obj.Key.HasValue && context.ShouldForceLoad("participation", obj.Key.Value))
                    {
                        // The loaded participations are stored on obj, so later code that reads
                        // obj.Participations sees them.
                        var collection = new List<ObveLor.Core.Model.Acts.ActParticipation>(context.JsonContext.LoadCollection<ObveLor.Core.Model.Acts.ActParticipation>(obj.Key.Value));
                        if (collection.Count > 0)
                        {
                            obj.Participations = collection;
                            shouldSave = true;
                            context.JsonContext.WritePropertyUtil(w, "participation", obj.Participations, context, false);
                        }
                        else
                            context.RegisterMissTarget("participation", obj.Key.Value);
                    }
			    }
				else
					context.JsonContext.WritePropertyUtil(w, "participation", obj.Participations, context, false);
            }


            // Relationships use the collection pattern, loaded as EntityRelationship records by
            // the entity key.
            if (context.ShouldSerialize("relationship"))
            {
                if (obj.Relationships == null || obj.Relationships.Count == 0)
			    {
                    if (obj.Key.HasValue && context.ShouldForceLoad("relationship", obj.Key.Value))
                    {
                        // An empty relationship load registers a miss under "relationship" with
                        // the entity key.
                        var collection = new List<ObveLor.Core.Model.Entities.EntityRelationship>(context.JsonContext.LoadCollection<ObveLor.Core.Model.Entities.EntityRelationship>(obj.Key.Value));
                        if (collection.Count > 0)
                        {
                            obj.Relationships = collection;
                            shouldSave = true;
                            context.JsonContext.WritePropertyUtil(w, "relationship", obj.Relationships, context, false);
                        }
                        else
                            context.RegisterMissTarget("relationship", obj.Key.Value);
                    }
			    }
				else
					context.JsonContext.WritePropertyUtil(w, "relationship", obj.Relationships, context, false);
            }


            // The status concept follows the single-object pattern, fetched by StatusConceptKey
            // when not already loaded.
            if (context.ShouldSerialize("statusConceptModel"))
            {
                if (obj.StatusConcept == null)
			    {
                    if (obj.Key.HasValue && context.ShouldForceLoad("statusConceptModel", obj.Key.Value))
                    {
                        ObveLor.Core.Model.DataTypes.Concept property = null;
                        // A null StatusConceptKey is still passed to LoadRelated; a null result
                        // leads to a registered miss.
                        property = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept>(obj.StatusConceptKey);
                        if (property != null)
                        {
                            obj.StatusConcept = property;
                            shouldSave = true;
                            context.JsonContext.WritePropertyUtil(w, "statusConceptModel", obj.StatusConcept, context, false);
                        }
                        else
                            context.RegisterMissTarget("statusConceptModel", obj.Key.Value);
                    }
			    }
				else
					context.JsonContext.WritePropertyUtil(w, "statusConceptModel", obj.StatusConcept, context, false);
            }


            // statusConcept writes only the key, independent of statusConceptModel above.
            if (context.ShouldSerialize("statusConcept"))
            {
                if (!obj.StatusConceptKey.HasValue) { }
			    else
			    {
                    context.JsonContext.WritePropertyUtil(w, "statusConcept", obj.StatusConceptKey, context, false);
			    }
            }


            // Tags use the collection pattern, loaded as EntityTag records by the entity key.
            if (context.ShouldSerialize("tag"))
            {
                if (obj.Tags == null || obj.Tags.Count == 0)
			    {
                    if (obj.Key.HasValue && context.ShouldForceLoad("tag", obj.Key.Value))
                    {
                        var collection = new List<ObveLor.Core.Model.DataTypes.EntityTag>(context.JsonContext.LoadCollection<ObveLor.Core.Model.DataTypes.EntityTag>(obj.Key.Value));
                        if (collection.Count > 0)
                        {
                            obj.Tags = collection;
                            shouldSave = true;
                            context.JsonContext.WritePropertyUtil(w, "tag", obj.Tags, context, false);
                        }
                        else
                            context.RegisterMissTarget("tag", obj.Key.Value);
                    }
			    }
				else
					context.JsonContext.WritePropertyUtil(w, "tag", obj.Tags, context, false);
            }


            // Telecom addresses use the collection pattern, loaded as EntityTelecomAddress records
            // by the entity key.
            if (context.ShouldSerialize("telecom"))
            {
                if (obj.Telecoms == null || obj.Telecoms.Count == 0)
			    {
                    if (obj.Key.HasValue && context.ShouldForceLoad("telecom", obj.Key.Value))
                    {
                        // As elsewhere, the result is copied to a List and assigned only when
                        // non-empty.
                        var collection = new List<ObveLor.Core.Model.Entities.EntityTelecomAddress>(context.JsonContext.LoadCollection<ObveLor.Core.Model.Entities.EntityTelecomAddress>(obj.Key.Value));
                        if (collection.Count > 0)
                        {
                            obj.Telecoms = collection;
                            shouldSave = true;
                            context.JsonContext.WritePropertyUtil(w, "telecom", obj.Telecoms, context, false);
                        }
                        else
                            context.RegisterMissTarget("telecom", obj.Key.Value);
                    }
			    }
				else
					context.JsonContext.WritePropertyUtil(w, "telecom", obj.Telecoms, context, false);
            }


            // For the template, the key block comes before the model block, the reverse of the
            // concept and act pairs, so template precedes templateModel in the output.
            if (context.ShouldSerialize("template"))
            {
                if (!obj.TemplateKey.HasValue) { }
			    else
			    {
                    context.JsonContext.WritePropertyUtil(w, "template", obj.TemplateKey, context, false);
			    }
            }


            // The template follows the single-object pattern, loaded as a TemplateDefinition.
            if (context.ShouldSerialize("templateModel"))
            {
                if (obj.Template == null)
			    {
                    if (obj.Key.HasValue && context.ShouldForceLoad("templateModel", obj.Key.Value))
                    {
                        ObveLor.Core.Model.DataTypes.TemplateDefinition property = null;
                        // The template is fetched by TemplateKey; ShouldForceLoad and any miss are
                        // keyed on the entity's Key.
                        property = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.TemplateDefinition>(obj.TemplateKey);
                        if (property != null)
                        {
                            obj.Template = property;
                            shouldSave = true;
                            context.JsonContext.WritePropertyUtil(w, "templateModel", obj.Template, context, false);
                        }
                        else
                            context.RegisterMissTarget("templateModel", obj.Key.Value);
                    }
			    }
				else
					context.JsonContext.WritePropertyUtil(w, "templateModel", obj.Template, context, false);
            }


            // The type concept follows the single-object pattern, fetched by TypeConceptKey.
            if (context.ShouldSerialize("typeConceptModel"))
            {
                if (obj.TypeConcept == null)
			    {
                    if (obj.Key.HasValue && context.ShouldForceLoad("typeConceptModel", obj.Key.Value))
                    {
                        ObveLor.Core.Model.DataTypes.Concept property = null;
                        // A null result registers a miss under "typeConceptModel" and writes
                        // nothing.
                        property = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept>(obj.TypeConceptKey);
                        if (property != null)
                        {
                            obj.TypeConcept = property;
                            shouldSave = true;
                            context.JsonContext.WritePropertyUtil(w, "typeConceptModel", obj.TypeConcept, context, false);
                        }
                        else
                            context.RegisterMissTarget("typeConceptModel", obj.Key.Value);
                    }
			    }
				else
					context.JsonContext.WritePropertyUtil(w, "typeConceptModel", obj.TypeConcept, context, false);
            }


            // typeConcept writes only the key, independent of typeConceptModel above.
            if (context.ShouldSerialize("typeConcept"))
            {
                if (!obj.TypeConceptKey.HasValue) { }
			    else
			    {
                    context.JsonContext.WritePropertyUtil(w, "typeConcept", obj.TypeConceptKey, context, false);
			    }
            }


            // previousVersion is written only when PreviousVersionKey has a value, so the first
            // version of an entity usually carries no such property.
            if (context.ShouldSerialize("previousVersion"))
            {
                if (!obj.PreviousVersionKey.HasValue) { }
			    else
			    {
                    context.JsonContext.WritePropertyUtil(w, "previousVersion", obj.PreviousVersionKey, context, false);
			    }
            }


            // Serialize version
            if (context.ShouldSerialize("version"))
            {
                // A missing VersionKey omits the property; the same missing key also prevents
                // caching at the end.
                if (!obj.VersionKey.HasValue) { }
			    else
			    {
                    context.JsonContext.WritePropertyUtil(w, "version", obj.VersionKey, context, false);
			    }
            }


            // VersionSequence is a nullable number, read back by Deserialize as decimal?; when it
            // is null the property is omitted.
            if (context.ShouldSerialize("sequence"))
            {
                if (!obj.VersionSequence.HasValue) { }
			    else
			    {
                    context.JsonContext.WritePropertyUtil(w, "sequence", obj.VersionSequence, context, false);
			    }
            }


            // creationTimeModel is written with no presence check, unlike obsoletionTimeModel, and
            // Deserialize likewise reads it as a non-nullable DateTimeOffset.
            if (context.ShouldSerialize("creationTimeModel"))
            {
                context.JsonContext.WritePropertyUtil(w, "creationTimeModel", obj.CreationTime, context, false);
            }


            // creationTime is the string form from CreationTimeXml; a null string omits it, so
            // output may hold creationTimeModel without creationTime.
            if (context.ShouldSerialize("creationTime"))
            {
                if (obj.CreationTimeXml == null) { }
			    else
			    {
                    context.JsonContext.WritePropertyUtil(w, "creationTime", obj.CreationTimeXml, context, false);
			    }
            }


            // ObsoletionTime is nullable, so an entity that has not been obsoleted gets no
            // obsoletionTimeModel property.
            if (context.ShouldSerialize("obsoletionTimeModel"))
            {
                if (!obj.ObsoletionTime.HasValue) { }
			    else
			    {
                    context.JsonContext.WritePropertyUtil(w, "obsoletionTimeModel", obj.ObsoletionTime, context, false);
			    }
            }


            // obsoletionTime is the string form from ObsoletionTimeXml and is written only when
            // that string is not null.
            if (context.ShouldSerialize("obsoletionTime"))
            {
                if (obj.ObsoletionTimeXml == null) { }
			    else
			    {
                    context.JsonContext.WritePropertyUtil(w, "obsoletionTime", obj.ObsoletionTimeXml, context, false);
			    }
            }


            // Serialize createdBy
            if (context.ShouldSerialize("createdBy"))
            {
                // Only the creator's key is written; Deserialize also accepts a full
                // createdByModel object, which this method never writes.
                if (!obj.CreatedByKey.HasValue) { }
			    else
			    {
                    context.JsonContext.WritePropertyUtil(w, "createdBy", obj.CreatedByKey, context, false);
			    }
            }

            // Serialize obsoletedBy
            if (context.ShouldSerialize("obsoletedBy"))
            {
                // Only the obsoleting user's key is written; the obsoletedByModel name accepted by
                // Deserialize is not produced here.
                if (!obj.ObsoletedByKey.HasValue) { }
			    else
			    {
                    context.JsonContext.WritePropertyUtil(w, "obsoletedBy", obj.ObsoletedByKey, context, false);
			    }
            }


            // id is the last property written; an entity without a Key gets no id, and the same
            // missing Key has already stopped every on-demand load above.
            if (context.ShouldSerialize("id"))
            {
                if (!obj.Key.HasValue) { }
			    else
			    {
                    context.JsonContext.WritePropertyUtil(w, "id", obj.Key, context, false);
			    }
            }

            // Cache?
            if (shouldSave && obj.LoadState != ObveLor.Core.Model.LoadState.New && obj.Key.HasValue && obj.VersionKey.HasValue)
            {
                // Caching happens only when something was loaded on demand, the entity is not in
                // the New load state, and both Key and VersionKey are set; for example, an entity
                // whose names were just loaded but which has no VersionKey is not cached. The
                // service is looked up anew on each call.
                var cache = Core.ApplicationServiceContext.Current.GetService(typeof(Core.Services.IDataCachingService)) as Core.Services.IDataCachingService;
                // If no caching service is registered, the as-cast yields null and the
                // null-conditional call skips the Add.
                cache?.Add(obj);
            }
        }

        /// <summary>
		/// Deserialize the object
		/// </summary>
		public object Deserialize(Newtonsoft.Json.JsonReader r, Type asType, ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext context)
		{

            // A new UserEntity is filled property by property; any property missing from the JSON
            // keeps the value the constructor gave it.
            var retVal = new ObveLor.Core.Model.Entities.UserEntity();

            // The sentinel is the depth at which the object's own closing EndObject will appear,
            // and it is used below to tell that token apart from nested ones.
            int sentinel = r.Depth;
            // If the reader is positioned on the StartObject, its depth already equals the closing
            // brace's depth; if the caller has moved past it to the first property, one level
            // deeper, the sentinel is reduced by one. Example: for a top-level object, StartObject
            // is at depth 0, giving sentinel 0; starting instead at the first PropertyName at
            // depth 1 also gives sentinel 0.
            if (r.TokenType != Newtonsoft.Json.JsonToken.StartObject)
                sentinel--;

            // Each pass must land on either a property name or this object's own EndObject, so
            // every property branch has to leave the reader on the last token of its value;
            // otherwise the next Read meets a value token and the final else throws.
            while (r.Read())
                if (r.TokenType == Newtonsoft.Json.JsonToken.PropertyName)
                {
                    // Property names are matched by case-sensitive string equality against r.Value
                    // in a fixed if-else chain; when a property appears twice, a later non-null
                    // value overwrites the earlier one.
                    if ("id".Equals(r.Value))
                    {

                        // Read
                        r.Read();

                        // A nested JsonSerializationContext is created for each property, carrying
                        // the property name, the shared JsonContext, the object being built and
                        // the parent context.
                        var value = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("id", context.JsonContext, retVal, context));
                        // A null result leaves Key unset instead of clearing it, so a JSON null
                        // for id has the same effect as omitting id.
                        if (value != null)
                            retVal.Key = (Guid?)value;

                    }
                    else if ("obsoletedBy".Equals(r.Value))
                    {

                        // Read
                        r.Read();

                        // obsoletedBy is read as a nullable Guid and assigned only when non-null.
                        var value = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("obsoletedBy", context.JsonContext, retVal, context));
                        if (value != null)
                            retVal.ObsoletedByKey = (Guid?)value;

                    }
                    else if ("createdBy".Equals(r.Value))
                    {

                        // Read
                        r.Read();

                        // createdBy is read as a nullable Guid; a null result leaves CreatedByKey
                        // at its constructor value.
                        var value = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("createdBy", context.JsonContext, retVal, context));
                        if (value != null)
                            retVal.CreatedByKey = (Guid?)value;

                    }
                    else if ("obsoletedByModel".Equals(r.Value))
                    {

                        // Read
                        r.Read();

                        // obsoletedByModel is read as a full SecurityUser object, a name Serialize
                        // never writes but this reader accepts.
                        var value = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Security.SecurityUser), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("obsoletedByModel", context.JsonContext, retVal, context));
                        if (value != null)
                            retVal.ObsoletedBy = (ObveLor.Core.Model.Security.SecurityUser)value;

                    }
                    else if ("createdByModel".Equals(r.Value))
                    {

                        // Read
                        r.Read();

                        // createdByModel is read as a full SecurityUser object and stored on
                        // CreatedBy.
                        var value = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Security.SecurityUser), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("createdByModel", context.JsonContext, retVal, context));
                        if (value != null)
                            retVal.CreatedBy = (ObveLor.Core.Model.Security.SecurityUser)value;

                    }
                    else if ("obsoletionTime".Equals(r.Value))
                    {

                        // Read
                        r.Read();

                        // obsoletionTime is read as a plain string into ObsoletionTimeXml,
                        // matching what Serialize writes under that name.
                        var value = context.JsonContext.ReadElementUtil(r, typeof(string), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("obsoletionTime", context.JsonContext, retVal, context));
                        if (value != null)
                            retVal.ObsoletionTimeXml = (string)value;

                    }
                    else if ("obsoletionTimeModel".Equals(r.Value))
                    {

                        // Read
                        r.Read();

                        // obsoletionTimeModel is read as a nullable DateTimeOffset, matching the
                        // nullable value Serialize writes.
                        var value = context.JsonContext.ReadElementUtil(r, typeof(DateTimeOffset?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("obsoletionTimeModel", context.JsonContext, retVal, context));
                        if (value != null)
                            retVal.ObsoletionTime = (DateTimeOffset?)value;

                    }
                    else if ("creationTime".Equals(r.Value))
                    {

                        // Read
                        r.Read();

                        // creationTime is read as a string into CreationTimeXml.
                        var value = context.JsonContext.ReadElementUtil(r, typeof(string), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("creationTime", context.JsonContext, retVal, context));
                        if (value != null)
                            retVal.CreationTimeXml = (string)value;

                    }
                    else if ("creationTimeModel".Equals(r.Value))
                    {

                        // Read
                        r.Read();

                        // creationTimeModel is read as a non-nullable DateTimeOffset; the null
                        // check still covers a null returned by the element reader, in which case
                        // CreationTime keeps its constructor value.
                        var value = context.JsonContext.ReadElementUtil(r, typeof(DateTimeOffset), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("creationTimeModel", context.JsonContext, retVal, context));
                        if (value != null)
                            retVal.CreationTime = (DateTimeOffset)value;

                    }
                    else if ("sequence".Equals(r.Value))
                    {

                        // Read
                        r.Read();

                        // sequence is read as decimal? into VersionSequence.
                        var value = context.JsonContext.ReadElementUtil(r, typeof(decimal?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("sequence", context.JsonContext, retVal, context));
                        if (value != null)
                            retVal.VersionSequence = (decimal?)value;

                    }
                    else if ("version".Equals(r.Value))
                    {

                        // Read
                        r.Read();

                        // version is read as a nullable Guid into VersionKey.
                        var value = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("version", context.JsonContext, retVal, context));
                        if (value != null)
                            retVal.VersionKey = (Guid?)value;

                    }
                    else if ("previousVersion".Equals(r.Value))
                    {

                        // Read
                        r.Read();

                        // previousVersion is read as a nullable Guid into PreviousVersionKey.
                        var value = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("previousVersion", context.JsonContext, retVal, context));
                        if (value != null)
                            retVal.PreviousVersionKey = (Guid?)value;

                    }
                    else if ("typeConcept".Equals(r.Value))
                    {

                        // Read
                        r.Read();

                        // typeConcept fills only the key; the expanded concept arrives separately
                        // under typeConceptModel.
                        var value = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("typeConcept", context.JsonContext, retVal, context));
                        if (value != null)
                            retVal.TypeConceptKey = (Guid?)value;

                    }
                    else if ("typeConceptModel".Equals(r.Value))
                    {

                        // Read
                        r.Read();

                        // typeConceptModel is read as a full Concept; key and model are assigned
                        // independently, in whatever order the JSON lists them.
                        var value = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("typeConceptModel", context.JsonContext, retVal, context));
                        if (value != null)
                            retVal.TypeConcept = (ObveLor.Core.Model.DataTypes.Concept)value;

                    }
                    else if ("templateModel".Equals(r.Value))
                    {

                        // Read
                        r.Read();

                        // templateModel is read as a full TemplateDefinition.
                        var value = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.TemplateDefinition), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("templateModel", context.JsonContext, retVal, context));
                        if (value != null)
                            retVal.Template = (ObveLor.Core.Model.DataTypes.TemplateDefinition)value;

                    }
                    else if ("template".Equals(r.Value))
                    {

                        // Read
                        r.Read();

                        // template is read as a nullable Guid into TemplateKey.
                        var value = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("template", context.JsonContext, retVal, context));
                        if (value != null)
                            retVal.TemplateKey = (Guid?)value;

                    }
                    else if ("telecom".Equals(r.Value))
                    {

                        // Read
                        r.Read();

                        // Collections are read as a concrete List of their element type and cast
                        // back; the result replaces the list on the new entity instead of being
                        // appended to it.
                        var value = context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.Entities.EntityTelecomAddress>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("telecom", context.JsonContext, retVal, context));
                        if (value != null)
                            retVal.Telecoms = (List<ObveLor.Core.Model.Entities.EntityTelecomAddress>)value;

                    }
                    else if ("tag".Equals(r.Value))
                    {

                        // Read
                        r.Read();

                        // tag is read as a List of EntityTag.
                        var value = context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.DataTypes.EntityTag>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("tag", context.JsonContext, retVal, context));
                        if (value != null)
                            retVal.Tags = (List<ObveLor.Core.Model.DataTypes.EntityTag>)value;

                    }
                    else if ("statusConcept".Equals(r.Value))
                    {

                        // Read
                        r.Read();

                        // statusConcept is read as a nullable Guid into StatusConceptKey.
                        var value = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("statusConcept", context.JsonContext, retVal, context));
                        if (value != null)
                            retVal.StatusConceptKey = (Guid?)value;

                    }
                    else if ("statusConceptModel".Equals(r.Value))
                    {

                        // Read
                        r.Read();

                        // statusConceptModel is read as a full Concept into StatusConcept.
                        var value = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("statusConceptModel", context.JsonContext, retVal, context));
                        if (value != null)
                            retVal.StatusConcept = (ObveLor.Core.Model.DataTypes.Concept)value;

                    }
                    else if ("relationship".Equals(r.Value))
                    {

                        // Read
                        r.Read();

                        // relationship is read as a List of EntityRelationship.
                        var value = context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.Entities.EntityRelationship>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("relationship", context.JsonContext, retVal, context));
                        if (value != null)
                            retVal.Relationships = (List<ObveLor.Core.Model.Entities.EntityRelationship>)value;

                    }
                    else if ("participation".Equals(r.Value))
                    {

                        // Read
                        r.Read();

                        // participation is read as a List of ActParticipation.
                        var value = context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.Acts.ActParticipation>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("participation", context.JsonContext, retVal, context));
                        if (value != null)
                            retVal.Participations = (List<ObveLor.Core.Model.Acts.ActParticipation>)value;

                    }
                    else if ("note".Equals(r.Value))
                    {

                        // Read
                        r.Read();

                        // note is read as a List of EntityNote.
                        var value = context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.DataTypes.EntityNote>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("note", context.JsonContext, retVal, context));
                        if (value != null)
                            retVal.Notes = (List<ObveLor.Core.Model.DataTypes.EntityNote>)value;

                    }
                    else if ("name".Equals(r.Value))
                    {

                        // Read
                        r.Read();

                        // name is read as a List of EntityName.
                        var value = context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.Entities.EntityName>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("name", context.JsonContext, retVal, context));
                        if (value != null)
                            retVal.Names = (List<ObveLor.Core.Model.Entities.EntityName>)value;

                    }
                    else if ("identifier".Equals(r.Value))
                    {

                        // Read
                        r.Read();

                        // identifier is read as a List of EntityIdentifier.
                        var value = context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.DataTypes.EntityIdentifier>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("identifier", context.JsonContext, retVal, context));
                        if (value != null)
                            retVal.Identifiers = (List<ObveLor.Core.Model.DataTypes.EntityIdentifier>)value;

                    }
                    else if ("extension".Equals(r.Value))
                    {

                        // Read
                        r.Read();

                        // extension is read as a List of EntityExtension.
                        var value = context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.DataTypes.EntityExtension>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("extension", context.JsonContext, retVal, context));
                        if (value != null)
                            retVal.Extensions = (List<ObveLor.Core.Model.DataTypes.EntityExtension>)value;

                    }
                    else if ("determinerConcept".Equals(r.Value))
                    {

                        // Read
                        r.Read();

                        // determinerConcept is read as a nullable Guid into DeterminerConceptKey.
                        var value = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("determinerConcept", context.JsonContext, retVal, context));
                        if (value != null)
                            retVal.DeterminerConceptKey = (Guid?)value;

                    }
                    else if ("determinerConceptModel".Equals(r.Value))
                    {

                        // Read
                        r.Read();

                        // determinerConceptModel is read as a full Concept into DeterminerConcept.
                        var value = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("determinerConceptModel", context.JsonContext, retVal, context));
                        if (value != null)
                            retVal.DeterminerConcept = (ObveLor.Core.Model.DataTypes.Concept)value;

                    }
                    else if ("creationAct".Equals(r.Value))
                    {

                        // Read
                        r.Read();

                        // creationAct is read as a nullable Guid into CreationActKey.
                        var value = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("creationAct", context.JsonContext, retVal, context));
                        if (value != null)
                            retVal.CreationActKey = (Guid?)value;

                    }
                    else if ("creationActModel".Equals(r.Value))
                    {

                        // Read
                        r.Read();

                        // creationActModel is read as a full Act into CreationAct.
                        var value = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Acts.Act), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("creationActModel", context.JsonContext, retVal, context));
                        if (value != null)
                            retVal.CreationAct = (ObveLor.Core.Model.Acts.Act)value;

                    }
                    else if ("classConcept".Equals(r.Value))
                    {

                        // Read
                        r.Read();

                        // classConcept is read as a nullable Guid into ClassConceptKey.
                        var value = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("classConcept", context.JsonContext, retVal, context));
                        if (value != null)
                            retVal.ClassConceptKey = (Guid?)value;

                    }
                    else if ("classConceptModel".Equals(r.Value))
                    {

                        // Read
                        r.Read();

                        // classConceptModel is read as a full Concept into ClassConcept.
                        var value = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("classConceptModel", context.JsonContext, retVal, context));
                        if (value != null)
                            retVal.ClassConcept = (ObveLor.Core.Model.DataTypes.Concept)value;

                    }
                    else if ("address".Equals(r.Value))
                    {

                        // Read
                        r.Read();

                        // address is read as a List of EntityAddress.
                        var value = context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.Entities.EntityAddress>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("address", context.JsonContext, retVal, context));
                        if (value != null)
                            retVal.Addresses = (List<ObveLor.Core.Model.Entities.EntityAddress>)value;

                    }
                    else if ("language".Equals(r.Value))
                    {

                        // Read
                        r.Read();

                        // language is read as a List of PersonLanguageCommunication into
                        // LanguageCommunication.
                        var value = context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.Entities.PersonLanguageCommunication>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("language", context.JsonContext, retVal, context));
                        if (value != null)
                            retVal.LanguageCommunication = (List<ObveLor.Core.Model.Entities.PersonLanguageCommunication>)value;

                    }
                    else if ("dateOfBirth".Equals(r.Value))
                    {

                        // Read
                        r.Read();

                        // dateOfBirth is read as a string into DateOfBirthXml, the same string
                        // form that Serialize writes.
                        var value = context.JsonContext.ReadElementUtil(r, typeof(string), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("dateOfBirth", context.JsonContext, retVal, context));
                        if (value != null)
                            retVal.DateOfBirthXml = (string)value;

                    }
                    else if ("dateOfBirthPrecision".Equals(r.Value))
                    {

                        // Read
                        r.Read();

                        // dateOfBirthPrecision is read as a nullable DatePrecision enum value.
                        var value = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.DatePrecision?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("dateOfBirthPrecision", context.JsonContext, retVal, context));
                        if (value != null)
                            retVal.DateOfBirthPrecision = (ObveLor.Core.Model.DataTypes.DatePrecision?)value;

                    }
                    else if ("securityUser".Equals(r.Value))
                    {

                        // Read
                        r.Read();

                        // securityUser is read as a nullable Guid into SecurityUserKey.
                        var value = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("securityUser", context.JsonContext, retVal, context));
                        if (value != null)
                            retVal.SecurityUserKey = (Guid?)value;

                    }
                    else if ("securityUserModel".Equals(r.Value))
                    {

                        // Read
                        r.Read();

                        // securityUserModel is read as a full SecurityUser object, a name this
                        // formatter's Serialize does not write.
                        var value = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Security.SecurityUser), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("securityUserModel", context.JsonContext, retVal, context));
                        if (value != null)
                            retVal.SecurityUser = (ObveLor.Core.Model.Security.SecurityUser)value;

                    }
                    else if ("$type".Equals(r.Value))
                    {

                        // ReadAsString moves the reader onto the $type value and returns it as a
                        // string, which m_binder resolves to a Type using the assembly name given
                        // as the first argument.
                        var type = this.m_binder.BindToType("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString());
                        // A $type naming UserEntity itself changes nothing and the loop carries
                        // on; any other type hands the rest of the object to that type's
                        // formatter.
                        if (type != typeof(ObveLor.Core.Model.Entities.UserEntity))
                        {
                            // The other formatter continues from the current reader position and
                            // must consume the rest of the object itself; its result is cast to
                            // UserEntity, so a $type naming a class that is not a UserEntity
                            // throws InvalidCastException here.
                            var imp = (ObveLor.Core.Model.Entities.UserEntity)context.JsonContext.GetFormatter(type).Deserialize(r, type, context);
                            // CopyObjectData is applied to imp and retVal with true; properties
                            // read before the $type token exist only on retVal, while imp is what
                            // the method returns.
                            ObveLor.Core.Model.ExtensionMethods.CopyObjectData(imp, retVal, true);
                            return imp;
                        }

                    }
                    else
                        r.Skip();
                }
                else if (r.TokenType == Newtonsoft.Json.JsonToken.EndObject && r.Depth == sentinel)
                {
                    // Reaching EndObject at the sentinel depth ends this object; EndObject tokens
                    // of nested objects must be consumed by the element reader, since any other
                    // EndObject reaching this loop falls through to the throw below.
                    return retVal;
                }
                else
                    throw new Newtonsoft.Json.JsonSerializationException("JSON in invalid state");

            // This point is reached only when the reader runs out of tokens before the closing
            // brace, and the partly filled entity is then returned without an error.
            return retVal;
        }

        /// <summary>
		/// Convert the input object for simple serialization
		/// </summary>
		public object FromSimpleValue(object o){
            // FromSimpleValue returns null for any input, so no entity is built from a simple
            // value by this formatter.
            return null;
        }

        /// <summary>
		/// Convert the input object for simple serialization
		/// </summary>
		public object GetSimpleValue(object o){
            // GetSimpleValue likewise returns null whatever o is, so callers get no simple
            // representation of a UserEntity from here.
            return null;
        }

        /// <summary>
		/// Model serialization binder
		/// </summary>
		private ObveLor.Core.Model.Serialization.ModelSerializationBinder m_binder = new ObveLor.Core.Model.Serialization.ModelSerializationBinder();
			
		/// <summary>
		/// The trace source name
		/// </summary>
		private ObveLor.Core.Diagnostics.Tracer m_tracer = ObveLor.Core.Diagnostics.Tracer.GetTracer(typeof(UserEntityViewModelSerializer));
    }
}
