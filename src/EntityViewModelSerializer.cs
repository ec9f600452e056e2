/*
 * Writes Entity objects as view-model JSON and reads them back. Serialize walks a fixed list of
 * property names and writes each one the context asks for. When a related object or collection is
 * missing in memory, it may load it through the JSON context, store it on the entity, and record a
 * miss if nothing came back. If anything was loaded and the entity has a key and a version, the
 * entity is handed to the data caching service. Deserialize reads property names in a loop and
 * fills a new Entity; a "$type" property can pass the rest of the object to another formatter.
 */
using Newtonsoft.Json;
using ObveLor.Core.Applets.ViewModel;
using ObveLor.Core.Applets.ViewModel.Json;
using ObveLor.Core.Diagnostics;
using ObveLor.Core.Model;
using ObveLor.Core.Model.Acts;
using ObveLor.Core.Model.DataTypes;
using ObveLor.Core.Model.Security;
using ObveLor.Core.Model.Entities;
using ObveLor.Core.Model.Interfaces;
using ObveLor.Core.Model.Serialization;
using ObveLor.Core.Model.Constants;
using ObveLor.Core.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObveLor.Core.Model.Json.Formatter
{
    /// <summary>
    /// Entity view model serializer.
    /// </summary>
    public class EntityViewModelSerializer : IJsonViewModelTypeFormatter
    {
        // The model binder
        ModelSerializationBinder m_binder = new ModelSerializationBinder();

		// Tracer
		private Tracer m_tracer = Tracer.GetTracer(typeof(EntityViewModelSerializer));

        /// <summary>
        /// Gets the handles type.
        /// </summary>
        /// <value>The handles type.</value>
        public Type HandlesType
        {
            // Reports the one type this formatter is registered for; Deserialize sends other types
            // named by "$type" to their own formatters.
            get
            {
                // The exact type Entity, so a subtype instance found during reading is routed away
                // through GetFormatter rather than staying with this class.
                return typeof(Entity);
            }
        }

        /// <summary>
        /// Serialize the specified object to the specified stream.
        /// </summary>
        /// <param name="w">The writer.</param>
        /// <param name="o">The object to serialize.</param>
        /// <param name="context">The context.</param>
        public void Serialize(JsonWriter w, IdentifiedData o, JsonSerializationContext context)
        {
            // A null argument is rejected before the cast, so the cast below only ever sees an
            // object it can test.
            if (o == null)
                throw new ArgumentNullException(nameof(o));

            // Cast
            Entity entity = null;
            JsonSerializationContext me = null;
			// Set whenever a property in this call is filled by a load rather than from memory;
			// read at the end to decide whether the changed entity goes into the cache.
			bool cached = false;
            try
            {
                // Any IdentifiedData that is not an Entity makes this cast throw; the catch traces
                // the cast error and throws an ArgumentException naming both the given type and
                // Entity.
                entity = (Entity)o;
            }
            catch (Exception e)
            {
                // The original cast exception goes only to the tracer; the exception the caller
                // sees carries only the two type names.
                m_tracer.TraceError("Casting Error: {0}", e);
                // The caller sees an ArgumentException rather than the cast exception, so code
                // catching argument errors here will not see a cast failure.
                throw new ArgumentException(string.Format("Invalid type {0} provided, expected {1}", o.GetType(), typeof(Entity)));
            }

            // Collection pattern, repeated for each list property below. A non-empty list in
            // memory is written as is. A null or empty list is loaded by the entity's own key, but
            // only when the entity has a key and ShouldForceLoad agrees. Otherwise nothing is
            // written, not even an empty array.
            if (context.ShouldSerialize("address"))
            {
                // Null and zero-count lists are treated the same, so an empty list in memory can
                // still trigger a load.
                if (entity.Addresses == null || entity.Addresses.Count == 0)
                {
                    // Key.HasValue is tested first so that Key.Value is never read on an entity
                    // without a key; with no key, no load is tried and the property is left out.
                    if (entity.Key.HasValue && ((SerializationContext)context).ShouldForceLoad("address", entity.Key.Value))
                    {
                        // The loaded sequence is copied into a List so its Count can be checked
                        // and it can be assigned to the entity's list property.
                        var tser = new List<EntityAddress>(context.JsonContext.LoadCollection<EntityAddress>(entity.Key.Value));
                        // An empty load result writes nothing; instead the else branch passes the
                        // property name and entity key to RegisterMissTarget.
                        if (tser.Count > 0)
                        {
                            // The loaded list replaces the entity's own property, so serializing
                            // changes the object that was passed in; later serializations of the
                            // same instance then take the in-memory branch.
                            entity.Addresses = tser;
							// Marks that this call loaded data, which makes the entity a candidate
							// for the cache step at the end.
							cached = true;
                            // Written only after the assignment, so the JSON and the entity hold
                            // the same list.
                            context.JsonContext.WritePropertyUtil(w, "address", entity.Addresses, context, false);
                        }
                        else
                            ((SerializationContext)context).RegisterMissTarget("address", entity.Key.Value);
                    }
                }
                else
                    context.JsonContext.WritePropertyUtil(w, "address", entity.Addresses, context, false);

            }
            

            // Related-object pattern, repeated for each single object below. The model is written
            // when present. When it is null, it is loaded by the entity's matching key property,
            // but the ShouldForceLoad gate and any miss are keyed by the entity's own Key.
            if (context.ShouldSerialize("classConceptModel"))
            {
                if (entity.ClassConcept == null)
                {
                    // Gating on entity.Key rather than ClassConceptKey means an entity without a
                    // key never loads its concept, even if ClassConceptKey is set.
                    if (entity.Key.HasValue && ((SerializationContext)context).ShouldForceLoad("classConceptModel", entity.Key.Value))
                    {
                        // LoadRelated is given the nullable ClassConceptKey as it stands, so a
                        // missing concept key is passed through to the loader.
                        var tser = context.JsonContext.LoadRelated<Concept>(entity.ClassConceptKey);
                        {
                            // A null from the loader records a miss under the model property name
                            // and the entity key instead of writing a JSON null.
                            if (tser != null)
                            {
                                // The loaded concept is stored on the entity, so it stays attached
                                // after this call.
                                entity.ClassConcept = tser;
								cached = true;
                                context.JsonContext.WritePropertyUtil(w, "classConceptModel", entity.ClassConcept, context, false);
                            }
                            else
                                ((SerializationContext)context).RegisterMissTarget("classConceptModel", entity.Key.Value);
                        }
                    }
                }
                else
                    context.JsonContext.WritePropertyUtil(w, "classConceptModel", entity.ClassConcept, context, false);

            }
            

            // Key pattern, repeated for each key, time and version property below. The empty
            // if-branch means a missing value produces no property at all, rather than a JSON
            // null.
            if (context.ShouldSerialize("classConcept"))
            {
                if (!entity.ClassConceptKey.HasValue)
                { }
                else
                    context.JsonContext.WritePropertyUtil(w, "classConcept", entity.ClassConceptKey, context, false);

            }
            

            // Same related-object pattern as the class concept, loading an Act by CreationActKey.
            if (context.ShouldSerialize("creationActModel"))
            {
                if (entity.CreationAct == null)
                {
                    if (entity.Key.HasValue && ((SerializationContext)context).ShouldForceLoad("creationActModel", entity.Key.Value))
                    {
                        // A null CreationActKey is passed to LoadRelated as is; the result decides
                        // between writing and registering a miss.
                        var tser = context.JsonContext.LoadRelated<Act>(entity.CreationActKey);
                        {
                            if (tser != null)
                            {
                                entity.CreationAct = tser;
								cached = true;
                                context.JsonContext.WritePropertyUtil(w, "creationActModel", entity.CreationAct, context, false);
                            }
                            else
                                ((SerializationContext)context).RegisterMissTarget("creationActModel", entity.Key.Value);
                        }
                    }
                }
                else
                    context.JsonContext.WritePropertyUtil(w, "creationActModel", entity.CreationAct, context, false);

            }
            

            // Writes the creation act key; it is output after creationActModel, because the order
            // of these blocks is the order of the JSON properties.
            if (context.ShouldSerialize("creationAct"))
            {
                if (!entity.CreationActKey.HasValue)
                { }
                else
                    context.JsonContext.WritePropertyUtil(w, "creationAct", entity.CreationActKey, context, false);

            }
            

            // Related-object pattern for the determiner concept, loaded by DeterminerConceptKey.
            if (context.ShouldSerialize("determinerConceptModel"))
            {
                if (entity.DeterminerConcept == null)
                {
                    if (entity.Key.HasValue && ((SerializationContext)context).ShouldForceLoad("determinerConceptModel", entity.Key.Value))
                    {
                        // Loaded through the same generic LoadRelated<Concept> path as the class,
                        // status and type concepts.
                        var tser = context.JsonContext.LoadRelated<Concept>(entity.DeterminerConceptKey);
                        {
                            if (tser != null)
                            {
                                entity.DeterminerConcept = tser;
								cached = true;
                                context.JsonContext.WritePropertyUtil(w, "determinerConceptModel", entity.DeterminerConcept, context, false);
                            }
                            else
                                ((SerializationContext)context).RegisterMissTarget("determinerConceptModel", entity.Key.Value);
                        }
                    }
                }
                else
                    context.JsonContext.WritePropertyUtil(w, "determinerConceptModel", entity.DeterminerConcept, context, false);

            }
            

            // Key pattern for DeterminerConceptKey; written independently of whether
            // determinerConceptModel was written above.
            if (context.ShouldSerialize("determinerConcept"))
            {
                if (!entity.DeterminerConceptKey.HasValue)
                { }
                else
                    context.JsonContext.WritePropertyUtil(w, "determinerConcept", entity.DeterminerConceptKey, context, false);

            }
            

            // Collection pattern for extensions, loaded by the entity key.
            if (context.ShouldSerialize("extension"))
            {
                if (entity.Extensions == null || entity.Extensions.Count == 0)
                {
                    if (entity.Key.HasValue && ((SerializationContext)context).ShouldForceLoad("extension", entity.Key.Value))
                    {
                        // The extension list is loaded by the owning entity's key, not by any key
                        // held in an extension.
                        var tser = new List<EntityExtension>(context.JsonContext.LoadCollection<EntityExtension>(entity.Key.Value));
                        if (tser.Count > 0)
                        {
                            entity.Extensions = tser;
							cached = true;
                            context.JsonContext.WritePropertyUtil(w, "extension", entity.Extensions, context, false);
                        }
                        else
                            ((SerializationContext)context).RegisterMissTarget("extension", entity.Key.Value);
                    }
                }
                else
                    context.JsonContext.WritePropertyUtil(w, "extension", entity.Extensions, context, false);

            }
            

            // Collection pattern for identifiers.
            if (context.ShouldSerialize("identifier"))
            {
                if (entity.Identifiers == null || entity.Identifiers.Count == 0)
                {
                    if (entity.Key.HasValue && ((SerializationContext)context).ShouldForceLoad("identifier", entity.Key.Value))
                    {
                        // As with the other lists, a non-empty result replaces Identifiers and a
                        // result with zero items only registers a miss.
                        var tser = new List<EntityIdentifier>(context.JsonContext.LoadCollection<EntityIdentifier>(entity.Key.Value));
                        if (tser.Count > 0)
                        {
                            entity.Identifiers = tser;
							cached = true;
                            context.JsonContext.WritePropertyUtil(w, "identifier", entity.Identifiers, context, false);
                        }
                        else
                            ((SerializationContext)context).RegisterMissTarget("identifier", entity.Key.Value);
                    }
                }
                else
                    context.JsonContext.WritePropertyUtil(w, "identifier", entity.Identifiers, context, false);

            }
            

            // Collection pattern for names.
            if (context.ShouldSerialize("name"))
            {
                if (entity.Names == null || entity.Names.Count == 0)
                {
                    if (entity.Key.HasValue && ((SerializationContext)context).ShouldForceLoad("name", entity.Key.Value))
                    {
                        // Names are fetched in one LoadCollection call keyed by the entity; for
                        // example, an entity with a key, no names in memory and force-load allowed
                        // gets all its stored names written here.
                        var tser = new List<EntityName>(context.JsonContext.LoadCollection<EntityName>(entity.Key.Value));
                        if (tser.Count > 0)
                        {
                            entity.Names = tser;
							cached = true;
                            context.JsonContext.WritePropertyUtil(w, "name", entity.Names, context, false);
                        }
                        else
                            ((SerializationContext)context).RegisterMissTarget("name", entity.Key.Value);
                    }
                }
                else
                    context.JsonContext.WritePropertyUtil(w, "name", entity.Names, context, false);

            }
            

            // Collection pattern for notes.
            if (context.ShouldSerialize("note"))
            {
                if (entity.Notes == null || entity.Notes.Count == 0)
                {
                    if (entity.Key.HasValue && ((SerializationContext)context).ShouldForceLoad("note", entity.Key.Value))
                    {
                        // Notes are loaded the same way; an empty result leaves Notes null or
                        // empty on the entity.
                        var tser = new List<EntityNote>(context.JsonContext.LoadCollection<EntityNote>(entity.Key.Value));
                        if (tser.Count > 0)
                        {
                            entity.Notes = tser;
							cached = true;
                            context.JsonContext.WritePropertyUtil(w, "note", entity.Notes, context, false);
                        }
                        else
                            ((SerializationContext)context).RegisterMissTarget("note", entity.Key.Value);
                    }
                }
                else
                    context.JsonContext.WritePropertyUtil(w, "note", entity.Notes, context, false);

            }
            

            // Collection pattern for participations, typed as ActParticipation lists.
            if (context.ShouldSerialize("participation"))
            {
                if (entity.Participations == null || entity.Participations.Count == 0)
                {
                    if (entity.Key.HasValue && ((SerializationContext)context).ShouldForceLoad("participation", entity.Key.Value))
                    {
                        // Loaded by the entity key, the same way as the entity-specific
                        // collections.
                        var tser = new List<ActParticipation>(context.JsonContext.LoadCollection<ActParticipation>(entity.Key.Value));
                        if (tser.Count > 0)
                        {
                            entity.Participations = tser;
							cached = true;
                            context.JsonContext.WritePropertyUtil(w, "participation", entity.Participations, context, false);
                        }
                        else
                            ((SerializationContext)context).RegisterMissTarget("participation", entity.Key.Value);
                    }
                }
                else
                    context.JsonContext.WritePropertyUtil(w, "participation", entity.Participations, context, false);

            }
            

            // Collection pattern for relationships.
            if (context.ShouldSerialize("relationship"))
            {
                if (entity.Relationships == null || entity.Relationships.Count == 0)
                {
                    if (entity.Key.HasValue && ((SerializationContext)context).ShouldForceLoad("relationship", entity.Key.Value))
                    {
                        // Relationships are loaded by the entity key; each loaded item is then
                        // serialized through WritePropertyUtil with the same context.
                        var tser = new List<EntityRelationship>(context.JsonContext.LoadCollection<EntityRelationship>(entity.Key.Value));
                        if (tser.Count > 0)
                        {
                            entity.Relationships = tser;
							cached = true;
                            context.JsonContext.WritePropertyUtil(w, "relationship", entity.Relationships, context, false);
                        }
                        else
                            ((SerializationContext)context).RegisterMissTarget("relationship", entity.Key.Value);
                    }
                }
                else
                    context.JsonContext.WritePropertyUtil(w, "relationship", entity.Relationships, context, false);

            }
            

            // Related-object pattern for the status concept, loaded by StatusConceptKey.
            if (context.ShouldSerialize("statusConceptModel"))
            {
                if (entity.StatusConcept == null)
                {
                    if (entity.Key.HasValue && ((SerializationContext)context).ShouldForceLoad("statusConceptModel", entity.Key.Value))
                    {
                        // As with the other concepts, the key passed here is the concept key,
                        // while the miss below is recorded under the entity key.
                        var tser = context.JsonContext.LoadRelated<Concept>(entity.StatusConceptKey);
                        {
                            if (tser != null)
                            {
                                entity.StatusConcept = tser;
								cached = true;
                                context.JsonContext.WritePropertyUtil(w, "statusConceptModel", entity.StatusConcept, context, false);
                            }
                            else
                                ((SerializationContext)context).RegisterMissTarget("statusConceptModel", entity.Key.Value);
                        }
                    }
                }
                else
                    context.JsonContext.WritePropertyUtil(w, "statusConceptModel", entity.StatusConcept, context, false);

            }
            

            // Key pattern for StatusConceptKey.
            if (context.ShouldSerialize("statusConcept"))
            {
                if (!entity.StatusConceptKey.HasValue)
                { }
                else
                    context.JsonContext.WritePropertyUtil(w, "statusConcept", entity.StatusConceptKey, context, false);

            }
            

            // Collection pattern for tags.
            if (context.ShouldSerialize("tag"))
            {
                if (entity.Tags == null || entity.Tags.Count == 0)
                {
                    if (entity.Key.HasValue && ((SerializationContext)context).ShouldForceLoad("tag", entity.Key.Value))
                    {
                        // Tags are loaded and stored on the entity like the other lists, which
                        // also marks the call for caching.
                        var tser = new List<EntityTag>(context.JsonContext.LoadCollection<EntityTag>(entity.Key.Value));
                        if (tser.Count > 0)
                        {
                            entity.Tags = tser;
							cached = true;
                            context.JsonContext.WritePropertyUtil(w, "tag", entity.Tags, context, false);
                        }
                        else
                            ((SerializationContext)context).RegisterMissTarget("tag", entity.Key.Value);
                    }
                }
                else
                    context.JsonContext.WritePropertyUtil(w, "tag", entity.Tags, context, false);

            }
            

            // Collection pattern for telecom addresses.
            if (context.ShouldSerialize("telecom"))
            {
                if (entity.Telecoms == null || entity.Telecoms.Count == 0)
                {
                    if (entity.Key.HasValue && ((SerializationContext)context).ShouldForceLoad("telecom", entity.Key.Value))
                    {
                        // An empty result from the load registers a miss under "telecom" and
                        // writes nothing.
                        var tser = new List<EntityTelecomAddress>(context.JsonContext.LoadCollection<EntityTelecomAddress>(entity.Key.Value));
                        if (tser.Count > 0)
                        {
                            entity.Telecoms = tser;
							cached = true;
                            context.JsonContext.WritePropertyUtil(w, "telecom", entity.Telecoms, context, false);
                        }
                        else
                            ((SerializationContext)context).RegisterMissTarget("telecom", entity.Key.Value);
                    }
                }
                else
                    context.JsonContext.WritePropertyUtil(w, "telecom", entity.Telecoms, context, false);

            }
            

            // Key pattern for TemplateKey; unlike the other pairs, the key is written before its
            // model.
            if (context.ShouldSerialize("template"))
            {
                if (!entity.TemplateKey.HasValue)
                { }
                else
                    context.JsonContext.WritePropertyUtil(w, "template", entity.TemplateKey, context, false);

            }
            

            // Related-object pattern for the template, loading a TemplateDefinition by
            // TemplateKey.
            if (context.ShouldSerialize("templateModel"))
            {
                if (entity.Template == null)
                {
                    if (entity.Key.HasValue && ((SerializationContext)context).ShouldForceLoad("templateModel", entity.Key.Value))
                    {
                        // The template is loaded by TemplateKey, but the force-load decision above
                        // is made on the entity key.
                        var tser = context.JsonContext.LoadRelated<TemplateDefinition>(entity.TemplateKey);
                        {
                            if (tser != null)
                            {
                                entity.Template = tser;
								cached = true;
                                context.JsonContext.WritePropertyUtil(w, "templateModel", entity.Template, context, false);
                            }
                            else
                                ((SerializationContext)context).RegisterMissTarget("templateModel", entity.Key.Value);
                        }
                    }
                }
                else
                    context.JsonContext.WritePropertyUtil(w, "templateModel", entity.Template, context, false);

            }
            

            // Related-object pattern for the type concept, loaded by TypeConceptKey.
            if (context.ShouldSerialize("typeConceptModel"))
            {
                if (entity.TypeConcept == null)
                {
                    if (entity.Key.HasValue && ((SerializationContext)context).ShouldForceLoad("typeConceptModel", entity.Key.Value))
                    {
                        // Same loader as the other concepts; a null result registers a miss under
                        // "typeConceptModel".
                        var tser = context.JsonContext.LoadRelated<Concept>(entity.TypeConceptKey);
                        {
                            if (tser != null)
                            {
                                entity.TypeConcept = tser;
								cached = true;
                                context.JsonContext.WritePropertyUtil(w, "typeConceptModel", entity.TypeConcept, context, false);
                            }
                            else
                                ((SerializationContext)context).RegisterMissTarget("typeConceptModel", entity.Key.Value);
                        }
                    }
                }
                else
                    context.JsonContext.WritePropertyUtil(w, "typeConceptModel", entity.TypeConcept, context, false);

            }
            

            // Key pattern for TypeConceptKey.
            if (context.ShouldSerialize("typeConcept"))
            {
                if (!entity.TypeConceptKey.HasValue)
                { }
                else
                    context.JsonContext.WritePropertyUtil(w, "typeConcept", entity.TypeConceptKey, context, false);

            }
            

            // Version fields are plain values: they are never loaded, only written when present.
            if (context.ShouldSerialize("previousVersion"))
            {
                if (!entity.PreviousVersionKey.HasValue)
                { }
                else
                    context.JsonContext.WritePropertyUtil(w, "previousVersion", entity.PreviousVersionKey, context, false);

            }
            

            // The version key written here is also one of the conditions for the cache step at the
            // end.
            if (context.ShouldSerialize("version"))
            {
                if (!entity.VersionKey.HasValue)
                { }
                else
                    context.JsonContext.WritePropertyUtil(w, "version", entity.VersionKey, context, false);

            }
            

            // The version sequence is written only when it has a value.
            if (context.ShouldSerialize("sequence"))
            {
                if (!entity.VersionSequence.HasValue)
                { }
                else
                    context.JsonContext.WritePropertyUtil(w, "sequence", entity.VersionSequence, context, false);

            }
            

            // creationTimeModel carries the CreationTime value, while creationTime below carries
            // the CreationTimeXml string; either one or both can be written.
            if (context.ShouldSerialize("creationTimeModel"))
            {
                if (entity.CreationTime == null)
                { }
                else
                    context.JsonContext.WritePropertyUtil(w, "creationTimeModel", entity.CreationTime, context, false);

            }
            

            // The string form is tested for null separately from the value form above.
            if (context.ShouldSerialize("creationTime"))
            {
                if (entity.CreationTimeXml == null)
                { }
                else
                    context.JsonContext.WritePropertyUtil(w, "creationTime", entity.CreationTimeXml, context, false);

            }
            

            // obsoletionTimeModel carries the nullable ObsoletionTime and is left out when it has
            // no value.
            if (context.ShouldSerialize("obsoletionTimeModel"))
            {
                if (!entity.ObsoletionTime.HasValue)
                { }
                else
                    context.JsonContext.WritePropertyUtil(w, "obsoletionTimeModel", entity.ObsoletionTime, context, false);

            }
            

            // obsoletionTime carries the ObsoletionTimeXml string and is left out when it is null.
            if (context.ShouldSerialize("obsoletionTime"))
            {
                if (entity.ObsoletionTimeXml == null)
                { }
                else
                    context.JsonContext.WritePropertyUtil(w, "obsoletionTime", entity.ObsoletionTimeXml, context, false);

            }
            

            // Only the key of the creating user is written; this method never writes the user
            // object.
            if (context.ShouldSerialize("createdBy"))
            {
                if (!entity.CreatedByKey.HasValue)
                { }
                else
                    context.JsonContext.WritePropertyUtil(w, "createdBy", entity.CreatedByKey, context, false);

            }
            

            // Only the key of the obsoleting user is written.
            if (context.ShouldSerialize("obsoletedBy"))
            {
                if (!entity.ObsoletedByKey.HasValue)
                { }
                else
                    context.JsonContext.WritePropertyUtil(w, "obsoletedBy", entity.ObsoletedByKey, context, false);

            }
            

            // The entity's own key is written last, after every related property.
            if (context.ShouldSerialize("id"))
            {
                if (!entity.Key.HasValue)
                { }
                else
                    context.JsonContext.WritePropertyUtil(w, "id", entity.Key, context, false);

            }
            
			// Caching needs all four conditions. Example: the names were force-loaded (cached
			// true), LoadState is not None, and both Key and VersionKey are set, so the entity is
			// added. The same entity with a null VersionKey is not added, even though its data was
			// loaded.
			if(cached && 
				entity.LoadState != LoadState.None &&
				entity.Key.HasValue && 
				entity.VersionKey.HasValue)
			{
				// The caching service is looked up from the current application context on each
				// call.
				var cacheService = (IDataCachingService)ApplicationServiceContext.Current.GetService(typeof(IDataCachingService));
				// The null-conditional call means that with no caching service registered, the
				// entity is simply not cached and no error occurs.
				cacheService?.Add(entity);
			}
        }

        /// <summary>
        /// Deserializes the specified object from the specified stream.
        /// </summary>
        /// <param name="r">The source stream.</param>
        /// <param name="context">The context.</param>
        /// <returns>Returns the read object.</returns>
        public object Deserialize(JsonReader r, Type asType, JsonSerializationContext context)
        {
            // Properties are collected on a plain Entity; a "$type" naming another type replaces
            // it with an instance of that type.
            Entity retVal = new Entity();
            // Records the depth at which the closing EndObject of this object must appear, so that
            // nested objects' closing tokens are not mistaken for it.
            var originalValue = r.Depth;
            // When the reader is not on StartObject, for example on the "$type" string value when
            // another formatter passed control here, it sits one level inside the object, so one
            // is subtracted to get the object's own depth.
            if (r.TokenType != JsonToken.StartObject)// Erm... Apparently the strings use this?
                originalValue--;
            // Each pass reads one token at this object's level. A property name is handled, the
            // matching EndObject returns the result, and any other token throws.
            while (r.Read())
            {
                // Every known property follows the same steps: move onto the value, read it as the
                // property's type through ReadElementUtil with a child context naming the property
                // and holding retVal, then assign it only if the result is not null.
                if (r.TokenType == JsonToken.PropertyName)
                {
                    // Property names are compared exactly, so a name differing only in case falls
                    // through to Skip.
                    if ("id".Equals(r.Value))
                    {
                        // Moves the reader from the property name onto its value before
                        // ReadElementUtil reads it.
                        r.Read();
                        object id = (System.Nullable<System.Guid>)context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>) , (JsonSerializationContext)new JsonSerializationContext("id", context.JsonContext, retVal, context));
                        // A null result leaves the key unset rather than assigning null.
                        if(id != null)
                            retVal.Key = (System.Nullable<System.Guid>)id;
                    }
                    else if ("obsoletedBy".Equals(r.Value))
                    {
                        r.Read();
                        // "obsoletedBy" holds only the user key; the user object comes from
                        // "obsoletedByModel".
                        object obsoletedByKey = (System.Nullable<System.Guid>)context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>) , (JsonSerializationContext)new JsonSerializationContext("obsoletedBy", context.JsonContext, retVal, context));
                        if(obsoletedByKey != null)
                            retVal.ObsoletedByKey = (System.Nullable<System.Guid>)obsoletedByKey;
                    }
                    else if ("createdBy".Equals(r.Value))
                    {
                        r.Read();
                        // "createdBy" holds only the user key; the user object comes from
                        // "createdByModel".
                        object createdByKey = (System.Nullable<System.Guid>)context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>) , (JsonSerializationContext)new JsonSerializationContext("createdBy", context.JsonContext, retVal, context));
                        if(createdByKey != null)
                            retVal.CreatedByKey = (System.Nullable<System.Guid>)createdByKey;
                    }
                    else if ("obsoletedByModel".Equals(r.Value))
                    {
                        r.Read();
                        // Reads a whole SecurityUser object from the value, not just its key.
                        object obsoletedBy = (SecurityUser)context.JsonContext.ReadElementUtil(r, typeof(SecurityUser) , (JsonSerializationContext)new JsonSerializationContext("obsoletedByModel", context.JsonContext, retVal, context));
                        if(obsoletedBy != null)
                            retVal.ObsoletedBy = (SecurityUser)obsoletedBy;
                    }
                    else if ("createdByModel".Equals(r.Value))
                    {
                        r.Read();
                        // The creating user's object is read the same way and kept only when not
                        // null.
                        object createdBy = (SecurityUser)context.JsonContext.ReadElementUtil(r, typeof(SecurityUser) , (JsonSerializationContext)new JsonSerializationContext("createdByModel", context.JsonContext, retVal, context));
                        if(createdBy != null)
                            retVal.CreatedBy = (SecurityUser)createdBy;
                    }
                    else if ("obsoletionTime".Equals(r.Value))
                    {
                        r.Read();
                        // "obsoletionTime" is read as a string into ObsoletionTimeXml, matching
                        // how Serialize writes it.
                        object obsoletionTime = context.JsonContext.ReadElementUtil(r, typeof(String) , (JsonSerializationContext)new JsonSerializationContext("obsoletionTime", context.JsonContext, retVal, context));
                        if(obsoletionTime != null)
                            retVal.ObsoletionTimeXml = (String)obsoletionTime;
                    }
                    else if ("obsoletionTimeModel".Equals(r.Value))
                    {
                        r.Read();
                        // "obsoletionTimeModel" is read as a nullable DateTimeOffset into
                        // ObsoletionTime.
                        object obsoletionTimeXml = (System.Nullable<DateTimeOffset>)context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<DateTimeOffset>) , (JsonSerializationContext)new JsonSerializationContext("obsoletionTimeModel", context.JsonContext, retVal, context));
                        if(obsoletionTimeXml != null)
                            retVal.ObsoletionTime = (System.Nullable<DateTimeOffset>)obsoletionTimeXml;
                    }
                    else if ("creationTime".Equals(r.Value))
                    {
                        r.Read();
                        // "creationTime" is read as a string into CreationTimeXml.
                        object creationTime = context.JsonContext.ReadElementUtil(r, typeof(String) , (JsonSerializationContext)new JsonSerializationContext("creationTime", context.JsonContext, retVal, context));
                        if(creationTime != null)
                            retVal.CreationTimeXml = (String)creationTime;
                    }
                    else if ("creationTimeModel".Equals(r.Value))
                    {
                        r.Read();
                        // "creationTimeModel" is read as a non-nullable DateTimeOffset, and the
                        // value is unboxed only after the null check.
                        object creationTimeXml = context.JsonContext.ReadElementUtil(r, typeof(DateTimeOffset) , (JsonSerializationContext)new JsonSerializationContext("creationTimeModel", context.JsonContext, retVal, context));
                        if(creationTimeXml != null)
                            retVal.CreationTime = (DateTimeOffset)creationTimeXml;
                    }
                    else if ("sequence".Equals(r.Value))
                    {
                        r.Read();
                        // The sequence is read as a nullable decimal into VersionSequence.
                        object versionSequenceId = (System.Nullable<decimal>)context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<decimal>) , (JsonSerializationContext)new JsonSerializationContext("sequence", context.JsonContext, retVal, context));
                        if(versionSequenceId != null)
                            retVal.VersionSequence = (System.Nullable<decimal>)versionSequenceId;
                    }
                    else if ("version".Equals(r.Value))
                    {
                        r.Read();
                        // The version key read here, together with id, is what Serialize's cache
                        // step later requires.
                        object versionKey = (System.Nullable<System.Guid>)context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>) , (JsonSerializationContext)new JsonSerializationContext("version", context.JsonContext, retVal, context));
                        if(versionKey != null)
                            retVal.VersionKey = (System.Nullable<System.Guid>)versionKey;
                    }
                    else if ("previousVersion".Equals(r.Value))
                    {
                        r.Read();
                        // "previousVersion" maps to PreviousVersionKey.
                        object previousVersion = (System.Nullable<System.Guid>)context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>) , (JsonSerializationContext)new JsonSerializationContext("previousVersion", context.JsonContext, retVal, context));
                        if(previousVersion != null)
                            retVal.PreviousVersionKey = (System.Nullable<System.Guid>)previousVersion;
                    }
                    else if ("typeConceptModel".Equals(r.Value))
                    {
                        r.Read();
                        // Model properties are read as full objects through ReadElementUtil, which
                        // may in turn choose formatters for nested objects.
                        object typeConcept = (Concept)context.JsonContext.ReadElementUtil(r, typeof(Concept) , (JsonSerializationContext)new JsonSerializationContext("typeConceptModel", context.JsonContext, retVal, context));
                        if(typeConcept != null)
                            retVal.TypeConcept = (Concept)typeConcept;
                    }
                    else if ("templateModel".Equals(r.Value))
                    {
                        r.Read();
                        // The template object is kept separately from the "template" key read
                        // further down.
                        object template = (TemplateDefinition)context.JsonContext.ReadElementUtil(r, typeof(TemplateDefinition) , (JsonSerializationContext)new JsonSerializationContext("templateModel", context.JsonContext, retVal, context));
                        if(template != null)
                            retVal.Template = (TemplateDefinition)template;
                    }
                    else if ("telecom".Equals(r.Value))
                    {
                        r.Read();
                        // List properties are read as a whole List and replace the entity's list;
                        // they are not merged with earlier values.
                        object telecoms = (List<EntityTelecomAddress>)context.JsonContext.ReadElementUtil(r, typeof(List<EntityTelecomAddress>) , (JsonSerializationContext)new JsonSerializationContext("telecom", context.JsonContext, retVal, context));
                        if(telecoms != null)
                            retVal.Telecoms = (List<EntityTelecomAddress>)telecoms;
                    }
                    else if ("tag".Equals(r.Value))
                    {
                        r.Read();
                        // The tag list is assigned only when the read result is not null.
                        object tags = (List<EntityTag>)context.JsonContext.ReadElementUtil(r, typeof(List<EntityTag>) , (JsonSerializationContext)new JsonSerializationContext("tag", context.JsonContext, retVal, context));
                        if(tags != null)
                            retVal.Tags = (List<EntityTag>)tags;
                    }
                    else if ("statusConceptModel".Equals(r.Value))
                    {
                        r.Read();
                        // The status concept object is assigned only when not null.
                        object statusConcept = (Concept)context.JsonContext.ReadElementUtil(r, typeof(Concept) , (JsonSerializationContext)new JsonSerializationContext("statusConceptModel", context.JsonContext, retVal, context));
                        if(statusConcept != null)
                            retVal.StatusConcept = (Concept)statusConcept;
                    }
                    else if ("relationship".Equals(r.Value))
                    {
                        r.Read();
                        // The relationship list is read as List<EntityRelationship> and assigned
                        // as a whole.
                        object relationships = (List<EntityRelationship>)context.JsonContext.ReadElementUtil(r, typeof(List<EntityRelationship>) , (JsonSerializationContext)new JsonSerializationContext("relationship", context.JsonContext, retVal, context));
                        if(relationships != null)
                            retVal.Relationships = (List<EntityRelationship>)relationships;
                    }
                    else if ("participation".Equals(r.Value))
                    {
                        r.Read();
                        // Participations are read as ActParticipation lists, the same type
                        // Serialize writes.
                        object participations = (List<ActParticipation>)context.JsonContext.ReadElementUtil(r, typeof(List<ActParticipation>) , (JsonSerializationContext)new JsonSerializationContext("participation", context.JsonContext, retVal, context));
                        if(participations != null)
                            retVal.Participations = (List<ActParticipation>)participations;
                    }
                    else if ("note".Equals(r.Value))
                    {
                        r.Read();
                        // The note list is assigned only when not null.
                        object notes = (List<EntityNote>)context.JsonContext.ReadElementUtil(r, typeof(List<EntityNote>) , (JsonSerializationContext)new JsonSerializationContext("note", context.JsonContext, retVal, context));
                        if(notes != null)
                            retVal.Notes = (List<EntityNote>)notes;
                    }
                    else if ("name".Equals(r.Value))
                    {
                        r.Read();
                        // The name list is read and assigned as a whole.
                        object names = (List<EntityName>)context.JsonContext.ReadElementUtil(r, typeof(List<EntityName>) , (JsonSerializationContext)new JsonSerializationContext("name", context.JsonContext, retVal, context));
                        if(names != null)
                            retVal.Names = (List<EntityName>)names;
                    }
                    else if ("identifier".Equals(r.Value))
                    {
                        r.Read();
                        // The identifier list is read and assigned as a whole.
                        object identifiers = (List<EntityIdentifier>)context.JsonContext.ReadElementUtil(r, typeof(List<EntityIdentifier>) , (JsonSerializationContext)new JsonSerializationContext("identifier", context.JsonContext, retVal, context));
                        if(identifiers != null)
                            retVal.Identifiers = (List<EntityIdentifier>)identifiers;
                    }
                    else if ("extension".Equals(r.Value))
                    {
                        r.Read();
                        // The extension list is read and assigned as a whole.
                        object extensions = (List<EntityExtension>)context.JsonContext.ReadElementUtil(r, typeof(List<EntityExtension>) , (JsonSerializationContext)new JsonSerializationContext("extension", context.JsonContext, retVal, context));
                        if(extensions != null)
                            retVal.Extensions = (List<EntityExtension>)extensions;
                    }
                    else if ("determinerConceptModel".Equals(r.Value))
                    {
                        r.Read();
                        // The determiner concept object is assigned only when not null.
                        object determinerConcept = (Concept)context.JsonContext.ReadElementUtil(r, typeof(Concept) , (JsonSerializationContext)new JsonSerializationContext("determinerConceptModel", context.JsonContext, retVal, context));
                        if(determinerConcept != null)
                            retVal.DeterminerConcept = (Concept)determinerConcept;
                    }
                    else if ("creationActModel".Equals(r.Value))
                    {
                        r.Read();
                        // The creation act is read as a full Act through the act formatter chosen
                        // by ReadElementUtil.
                        object creationAct = (Act)context.JsonContext.ReadElementUtil(r, typeof(Act) , (JsonSerializationContext)new JsonSerializationContext("creationActModel", context.JsonContext, retVal, context));
                        if(creationAct != null)
                            retVal.CreationAct = (Act)creationAct;
                    }
                    else if ("classConceptModel".Equals(r.Value))
                    {
                        r.Read();
                        // The class concept object is assigned only when not null.
                        object classConcept = (Concept)context.JsonContext.ReadElementUtil(r, typeof(Concept) , (JsonSerializationContext)new JsonSerializationContext("classConceptModel", context.JsonContext, retVal, context));
                        if(classConcept != null)
                            retVal.ClassConcept = (Concept)classConcept;
                    }
                    else if ("address".Equals(r.Value))
                    {
                        r.Read();
                        // The address list is read and assigned as a whole.
                        object addresses = (List<EntityAddress>)context.JsonContext.ReadElementUtil(r, typeof(List<EntityAddress>) , (JsonSerializationContext)new JsonSerializationContext("address", context.JsonContext, retVal, context));
                        if(addresses != null)
                            retVal.Addresses = (List<EntityAddress>)addresses;
                    }
                    else if ("typeConcept".Equals(r.Value))
                    {
                        r.Read();
                        // Key properties use the names without the "Model" suffix and are read as
                        // nullable Guids.
                        object typeConceptKey = (System.Nullable<System.Guid>)context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>) , (JsonSerializationContext)new JsonSerializationContext("typeConcept", context.JsonContext, retVal, context));
                        if(typeConceptKey != null)
                            retVal.TypeConceptKey = (System.Nullable<System.Guid>)typeConceptKey;
                    }
                    else if ("template".Equals(r.Value))
                    {
                        r.Read();
                        // Fills TemplateKey; the object form comes from "templateModel" above.
                        object template = (System.Nullable<System.Guid>)context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>) , (JsonSerializationContext)new JsonSerializationContext("template", context.JsonContext, retVal, context));
                        if(template != null)
                            retVal.TemplateKey = (System.Nullable<System.Guid>)template;
                    }
                    else if ("statusConcept".Equals(r.Value))
                    {
                        r.Read();
                        // Fills StatusConceptKey.
                        object statusConceptKey = (System.Nullable<System.Guid>)context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>) , (JsonSerializationContext)new JsonSerializationContext("statusConcept", context.JsonContext, retVal, context));
                        if(statusConceptKey != null)
                            retVal.StatusConceptKey = (System.Nullable<System.Guid>)statusConceptKey;
                    }
                    else if ("determinerConcept".Equals(r.Value))
                    {
                        r.Read();
                        // Fills DeterminerConceptKey.
                        object determinerConceptKey = (System.Nullable<System.Guid>)context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>) , (JsonSerializationContext)new JsonSerializationContext("determinerConcept", context.JsonContext, retVal, context));
                        if(determinerConceptKey != null)
                            retVal.DeterminerConceptKey = (System.Nullable<System.Guid>)determinerConceptKey;
                    }
                    else if ("creationAct".Equals(r.Value))
                    {
                        r.Read();
                        // Fills CreationActKey.
                        object creationActKey = (System.Nullable<System.Guid>)context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>) , (JsonSerializationContext)new JsonSerializationContext("creationAct", context.JsonContext, retVal, context));
                        if(creationActKey != null)
                            retVal.CreationActKey = (System.Nullable<System.Guid>)creationActKey;
                    }
                    else if ("classConcept".Equals(r.Value))
                    {
                        r.Read();
                        // Fills ClassConceptKey.
                        object classConceptKey = (System.Nullable<System.Guid>)context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>) , (JsonSerializationContext)new JsonSerializationContext("classConcept", context.JsonContext, retVal, context));
                        if(classConceptKey != null)
                            retVal.ClassConceptKey = (System.Nullable<System.Guid>)classConceptKey;
                    }
                    else if ("$type".Equals(r.Value))
                    {
                        // ReadAsString moves onto the type name, which the binder resolves
                        // together with the fixed assembly name given here.
                        Type hintType = m_binder.BindToType("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString());
                        // When the hint resolves to Entity itself, nothing else happens and the
                        // loop goes on filling retVal.
                        if(hintType != typeof(Entity))
                        {
                            // The subtype's formatter reads the rest of this object from the
                            // current position, which is why the depth adjustment at the top of
                            // this method exists.
                            var instance = (Entity)context.JsonContext.GetFormatter(hintType).Deserialize(r, hintType, context);
                            // Passes retVal, which holds the properties read before "$type", to
                            // CopyObjectData on the subtype instance, so properties placed before
                            // the type hint are not dropped.
                            instance.CopyObjectData<Entity>(retVal, true);
                            // Returns at once because the other formatter has already read up to
                            // the end of this object.
                            return instance;
                        }
                    }
                    else
                        r.Skip();
                }
                // unbalanced JSOn will 'crap out' here
                else if (r.TokenType == JsonToken.EndObject && r.Depth == originalValue)
                    return retVal;
                else
                    throw new JsonSerializationException("JSON in invalid state");
            }
            // Reached only when the reader runs out of tokens before this object's closing brace;
            // the partly filled entity is returned.
            return retVal;
        }

        /// <summary>
        /// Return the object as a simple value
        /// </summary>
        public object FromSimpleValue(object o)
        {
            // Returns null for any input, so an Entity is never built from a simple value.
            return null;
        }

        /// <summary>
        /// Object is simple value
        /// </summary>
        public object GetSimpleValue(object o)
        {
            // Returns null for any input, so an Entity is always written as a JSON object and
            // never as a single value.
            return null;
        }
    }
}
