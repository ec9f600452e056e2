/*
 * Converts Place entities to and from view-model JSON, one property at a time. Serialize writes
 * each property that the JsonSerializationContext selects through ShouldSerialize. Where a
 * collection or related object is missing, it may load it through the context's JsonContext, store
 * it back on the place, and then offer the enriched place to a data caching service. Deserialize
 * walks the reader's tokens at one object depth and maps each known property name onto a new
 * Place, skipping unknown names. When a $type names a type other than Place, it hands the rest of
 * the object to that type's formatter. The two simple-value methods return null for any input.
 */
using ObveLor.Core.Applets.ViewModel.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using ObveLor.Core.Model.Entities;
using Newtonsoft.Json;
using ObveLor.Core.Model.Serialization;
using ObveLor.Core.Diagnostics;
using ObveLor.Core.Services;

namespace ObveLor.Core.Model.Json.Formatter
{
    /// <summary>
    /// Serializer for json viewer model that can serialize an place
    /// </summary>
    public class PlaceViewModelSerializer : IJsonViewModelTypeFormatter
    {
        /// <summary>
        /// Maps the string read from a "$type" property to a CLR type in Deserialize; Serialize
        /// never uses it, and each formatter instance holds its own binder.
        /// </summary>
        private ModelSerializationBinder m_binder = new ModelSerializationBinder();
        /// <summary>
        /// Trace source
        /// </summary>
        private Tracer m_tracer = Tracer.GetTracer(typeof(PlaceViewModelSerializer));

        /// <summary>
        /// Gets the type that this formatter handles
        /// </summary>
        public Type HandlesType
        {
            // Reports Place as the handled type; Serialize casts its input to Place, so a Place or
            // any subclass of it passes the cast, while other IdentifiedData types fail it.
            get
            {
                return typeof(Place);
            }
        }

        /// <summary>
        /// Serialize the specified json object
        /// </summary>
        public void Serialize(Newtonsoft.Json.JsonWriter w, IdentifiedData o, ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext context)
        {

            // Only o is checked here; w and context are dereferenced directly below, so a null
            // writer or context surfaces as a NullReferenceException at the first use rather than
            // as an ArgumentNullException.
            if (o == null)
                throw new ArgumentNullException(nameof(o));
	    
            // Holds the typed view of o for the rest of the method; it stays null only if the cast
            // below throws, and then the method has already left through the rethrow.
            Place data = null;
            bool updatedProperties;

            // Becomes true as soon as any block below loads a missing collection or related object
            // and assigns it onto data; the final caching step runs only when this flag is set, so
            // a place that was serialized purely from what it already carried is never re-cached
            // here.
            updatedProperties = false;
	    
            // A plain cast throws InvalidCastException for a non-Place argument; catching it lets
            // the failure be logged through the tracer and reported as an argument problem with
            // both type names.
            try
            {
                data = (Place)o;
            }
            catch (Exception e)
            {
                this.m_tracer.TraceError("Casting Error: {0}", e);
                // The new ArgumentException carries only the message built here, not the caught
                // exception, so the cast details are available only in the trace output written
                // just above.
                throw new ArgumentException(String.Format("Invalid type {0} provided, expected {1}", o.GetType(), typeof(Place)));
            }
	    
            // Serialize writes only name/value pairs through WritePropertyUtil and never starts or
            // ends the JSON object itself, so the caller must have opened the object before this
            // call and must close it afterwards. Nullable keys such as this one are written only
            // when they hold a value, so an unset key produces no property at all rather than a
            // JSON null.
            if (context.ShouldSerialize("classConcept"))
            {
                if (data.ClassConceptKey.HasValue)
                    context.JsonContext.WritePropertyUtil(w, "classConcept", data.ClassConceptKey, context, false);
            }
	    
            // IsMobile is written whenever it is selected, with no HasValue test, so a place that
            // never set it still emits its default value.
            if (context.ShouldSerialize("isMobile"))
            {
                context.JsonContext.WritePropertyUtil(w, "isMobile", data.IsMobile, context, false);
            }
	    
            // Latitude and longitude are checked separately, so output can contain one coordinate
            // without the other if only one is set on the place.
            if (context.ShouldSerialize("lat"))
            {
                if (data.Lat.HasValue)
                    context.JsonContext.WritePropertyUtil(w, "lat", data.Lat, context, false);
            }
	    
            if (context.ShouldSerialize("lng"))
            {
                if (data.Lng.HasValue)
                    context.JsonContext.WritePropertyUtil(w, "lng", data.Lng, context, false);
            }
	    
            // Collection properties follow one pattern: a non-empty collection is written as it
            // is; a null or empty one is loaded only when the place has a Key and the context asks
            // for a forced load of this property for that key; otherwise the property is omitted
            // entirely. For example, Services null, Key set, ShouldForceLoad true and two services
            // loaded gives data.Services holding those two, the flag set and a "service" array
            // written; zero loaded gives no property and a registered miss instead.
            if (context.ShouldSerialize("service"))
            {
                // An empty list is treated the same as a missing one, so a place whose services
                // were cleared may still trigger a load from the store here.
                if (data.Services == null || data.Services.Count == 0)
                {
                    // The Key.HasValue test must come first because both the forced-load check and
                    // the load itself use Key.Value, which throws InvalidOperationException on an
                    // unset key.
                    if (data.Key.HasValue && context.ShouldForceLoad("service", data.Key.Value))
                    {

                        List<PlaceService> property;

                        // The loaded sequence is copied into a new List so that its Count can be
                        // tested below and the list can be assigned to the place's collection
                        // property.
                        property = new List<PlaceService>(context.JsonContext.LoadCollection<PlaceService>(data.Key.Value));
		    
                        // An empty load result is not written, so a forced load that finds nothing
                        // produces no "service" property rather than an empty array.
                        if (property.Count > 0)
                        {
                            // Assigning onto data changes the caller's Place object, not just the
                            // JSON output, so after this call the caller's instance carries the
                            // loaded services.
                            data.Services = property;
                            updatedProperties = true;
                            context.JsonContext.WritePropertyUtil(w, "service", data.Services, context, false);
                        }
                        else
                        {
                            // Records against this property name and the place's own key that a
                            // forced load found nothing, through the context's RegisterMissTarget.
                            context.RegisterMissTarget("service", data.Key.Value);
                        }
                    }
                }
                else
                {
                    // The existing services are written as they stand; no load happens in this
                    // branch even when ShouldForceLoad would have returned true.
                    context.JsonContext.WritePropertyUtil(w, "service", data.Services, context, false);
                }
            }
	    
            // Addresses follow the same load-or-miss pattern as services, loading EntityAddress
            // rows by the place's key and writing them under "address".
            if (context.ShouldSerialize("address"))
            {
                if (data.Addresses == null || data.Addresses.Count == 0)
                {
                    if (data.Key.HasValue && context.ShouldForceLoad("address", data.Key.Value))
                    {

                        List<EntityAddress> property;

                        property = new List<EntityAddress>(context.JsonContext.LoadCollection<EntityAddress>(data.Key.Value));
		    
                        if (property.Count > 0)
                        {
                            data.Addresses = property;
                            updatedProperties = true;
                            context.JsonContext.WritePropertyUtil(w, "address", data.Addresses, context, false);
                        }
                        else
                        {
                            context.RegisterMissTarget("address", data.Key.Value);
                        }
                    }
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "address", data.Addresses, context, false);
                }
            }
	    
            // Related single objects use a second pattern: when the object is already on the place
            // it is written; when it is null and a forced load is allowed for the place's key, it
            // is loaded by its own foreign key, in this case ClassConceptKey. The
            // "classConceptModel" property carries the full concept, while "classConcept", written
            // earlier, carries only its key.
            if (context.ShouldSerialize("classConceptModel"))
            {
                if (data.ClassConcept == null)
                {
                    // The forced-load decision is keyed on the place's Key, not on
                    // ClassConceptKey, so a place with no Key never loads its class concept even
                    // when ClassConceptKey is set.
                    if (data.Key.HasValue && context.ShouldForceLoad("classConceptModel", data.Key.Value))
                    {
			
                        ObveLor.Core.Model.DataTypes.Concept property;
			
                        // ClassConceptKey is passed as a nullable value, so LoadRelated is called
                        // even when the place has no class concept key; the null test below
                        // decides what happens with whatever it returns.
                        property = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept>(data.ClassConceptKey);
			
                        // A successful load is stored on the place, sets the flag for re-caching,
                        // and is written; a null result is recorded as a miss instead of being
                        // written as JSON null.
                        if (property != null)
                        {
                            data.ClassConcept = property;
                            updatedProperties = true;
                            context.JsonContext.WritePropertyUtil(w, "classConceptModel", data.ClassConcept, context, false);
                        }
                        else
                        {
                            // The miss is recorded under the place's Key, not under the concept
                            // key that failed to load, which matches how ShouldForceLoad was
                            // queried above.
                            context.RegisterMissTarget("classConceptModel", data.Key.Value);
                        }
                    }
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "classConceptModel", data.ClassConcept, context, false);
                }
            }
	    
            // The creating act is loaded by CreationActKey as a full Act and stored on the place
            // under the same rules as the class concept.
            if (context.ShouldSerialize("creationActModel"))
            {
                if (data.CreationAct == null)
                {
                    if (data.Key.HasValue && context.ShouldForceLoad("creationActModel", data.Key.Value))
                    {
			
                        ObveLor.Core.Model.Acts.Act property;
			
                        property = context.JsonContext.LoadRelated<ObveLor.Core.Model.Acts.Act>(data.CreationActKey);
			
                        if (property != null)
                        {
                            data.CreationAct = property;
                            updatedProperties = true;
                            context.JsonContext.WritePropertyUtil(w, "creationActModel", data.CreationAct, context, false);
                        }
                        else
                        {
                            context.RegisterMissTarget("creationActModel", data.Key.Value);
                        }
                    }
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "creationActModel", data.CreationAct, context, false);
                }
            }
	    
            // The plain key is written after the "creationActModel" block, so when both are
            // selected the loaded act appears before its key in the output.
            if (context.ShouldSerialize("creationAct"))
            {
                if (data.CreationActKey.HasValue)
                    context.JsonContext.WritePropertyUtil(w, "creationAct", data.CreationActKey, context, false);
            }
	    
            // DeterminerConcept is loaded by DeterminerConceptKey and is handled identically to
            // the class concept, including registering the miss under the place's Key.
            if (context.ShouldSerialize("determinerConceptModel"))
            {
                if (data.DeterminerConcept == null)
                {
                    if (data.Key.HasValue && context.ShouldForceLoad("determinerConceptModel", data.Key.Value))
                    {
			
                        ObveLor.Core.Model.DataTypes.Concept property;
			
                        property = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept>(data.DeterminerConceptKey);
			
                        if (property != null)
                        {
                            data.DeterminerConcept = property;
                            updatedProperties = true;
                            context.JsonContext.WritePropertyUtil(w, "determinerConceptModel", data.DeterminerConcept, context, false);
                        }
                        else
                        {
                            context.RegisterMissTarget("determinerConceptModel", data.Key.Value);
                        }
                    }
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "determinerConceptModel", data.DeterminerConcept, context, false);
                }
            }
	    
            // The determiner key is written independently of the "determinerConceptModel" block
            // above, so selecting both emits the key alongside the full concept.
            if (context.ShouldSerialize("determinerConcept"))
            {
                if (data.DeterminerConceptKey.HasValue)
                    context.JsonContext.WritePropertyUtil(w, "determinerConcept", data.DeterminerConceptKey, context, false);
            }
	    
            // Extensions follow the collection pattern and are loaded by the place's Key as
            // EntityExtension records.
            if (context.ShouldSerialize("extension"))
            {
                if (data.Extensions == null || data.Extensions.Count == 0)
                {
                    if (data.Key.HasValue && context.ShouldForceLoad("extension", data.Key.Value))
                    {

                        List<ObveLor.Core.Model.DataTypes.EntityExtension> property;

                        property = new List<ObveLor.Core.Model.DataTypes.EntityExtension>(context.JsonContext.LoadCollection<ObveLor.Core.Model.DataTypes.EntityExtension>(data.Key.Value));
		    
                        if (property.Count > 0)
                        {
                            data.Extensions = property;
                            updatedProperties = true;
                            context.JsonContext.WritePropertyUtil(w, "extension", data.Extensions, context, false);
                        }
                        else
                        {
                            context.RegisterMissTarget("extension", data.Key.Value);
                        }
                    }
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "extension", data.Extensions, context, false);
                }
            }
	    
            // Identifiers follow the collection pattern and are loaded as EntityIdentifier
            // records; as with the others, an empty existing list can trigger a forced load.
            if (context.ShouldSerialize("identifier"))
            {
                if (data.Identifiers == null || data.Identifiers.Count == 0)
                {
                    if (data.Key.HasValue && context.ShouldForceLoad("identifier", data.Key.Value))
                    {

                        List<ObveLor.Core.Model.DataTypes.EntityIdentifier> property;

                        property = new List<ObveLor.Core.Model.DataTypes.EntityIdentifier>(context.JsonContext.LoadCollection<ObveLor.Core.Model.DataTypes.EntityIdentifier>(data.Key.Value));
		    
                        if (property.Count > 0)
                        {
                            data.Identifiers = property;
                            updatedProperties = true;
                            context.JsonContext.WritePropertyUtil(w, "identifier", data.Identifiers, context, false);
                        }
                        else
                        {
                            context.RegisterMissTarget("identifier", data.Key.Value);
                        }
                    }
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "identifier", data.Identifiers, context, false);
                }
            }
	    
            // Names follow the collection pattern and are loaded as EntityName records under the
            // JSON name "name".
            if (context.ShouldSerialize("name"))
            {
                if (data.Names == null || data.Names.Count == 0)
                {
                    if (data.Key.HasValue && context.ShouldForceLoad("name", data.Key.Value))
                    {

                        List<EntityName> property;

                        property = new List<EntityName>(context.JsonContext.LoadCollection<EntityName>(data.Key.Value));
		    
                        if (property.Count > 0)
                        {
                            data.Names = property;
                            updatedProperties = true;
                            context.JsonContext.WritePropertyUtil(w, "name", data.Names, context, false);
                        }
                        else
                        {
                            context.RegisterMissTarget("name", data.Key.Value);
                        }
                    }
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "name", data.Names, context, false);
                }
            }
	    
            // Notes follow the collection pattern and are loaded as EntityNote records.
            if (context.ShouldSerialize("note"))
            {
                if (data.Notes == null || data.Notes.Count == 0)
                {
                    if (data.Key.HasValue && context.ShouldForceLoad("note", data.Key.Value))
                    {

                        List<ObveLor.Core.Model.DataTypes.EntityNote> property;

                        property = new List<ObveLor.Core.Model.DataTypes.EntityNote>(context.JsonContext.LoadCollection<ObveLor.Core.Model.DataTypes.EntityNote>(data.Key.Value));
		    
                        if (property.Count > 0)
                        {
                            data.Notes = property;
                            updatedProperties = true;
                            context.JsonContext.WritePropertyUtil(w, "note", data.Notes, context, false);
                        }
                        else
                        {
                            context.RegisterMissTarget("note", data.Key.Value);
                        }
                    }
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "note", data.Notes, context, false);
                }
            }
	    
            // Participations are ActParticipation records loaded by the place's Key; they follow
            // the same collection pattern as the entity-owned lists above.
            if (context.ShouldSerialize("participation"))
            {
                if (data.Participations == null || data.Participations.Count == 0)
                {
                    if (data.Key.HasValue && context.ShouldForceLoad("participation", data.Key.Value))
                    {

                        List<ObveLor.Core.Model.Acts.ActParticipation> property;

                        property = new List<ObveLor.Core.Model.Acts.ActParticipation>(context.JsonContext.LoadCollection<ObveLor.Core.Model.Acts.ActParticipation>(data.Key.Value));
		    
                        if (property.Count > 0)
                        {
                            data.Participations = property;
                            updatedProperties = true;
                            context.JsonContext.WritePropertyUtil(w, "participation", data.Participations, context, false);
                        }
                        else
                        {
                            context.RegisterMissTarget("participation", data.Key.Value);
                        }
                    }
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "participation", data.Participations, context, false);
                }
            }
	    
            // Relationships follow the collection pattern and are loaded as EntityRelationship
            // records by the place's Key.
            if (context.ShouldSerialize("relationship"))
            {
                if (data.Relationships == null || data.Relationships.Count == 0)
                {
                    if (data.Key.HasValue && context.ShouldForceLoad("relationship", data.Key.Value))
                    {

                        List<EntityRelationship> property;

                        property = new List<EntityRelationship>(context.JsonContext.LoadCollection<EntityRelationship>(data.Key.Value));
		    
                        if (property.Count > 0)
                        {
                            data.Relationships = property;
                            updatedProperties = true;
                            context.JsonContext.WritePropertyUtil(w, "relationship", data.Relationships, context, false);
                        }
                        else
                        {
                            context.RegisterMissTarget("relationship", data.Key.Value);
                        }
                    }
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "relationship", data.Relationships, context, false);
                }
            }
	    
            // StatusConcept is loaded by StatusConceptKey under the related-object pattern and
            // written as "statusConceptModel".
            if (context.ShouldSerialize("statusConceptModel"))
            {
                if (data.StatusConcept == null)
                {
                    if (data.Key.HasValue && context.ShouldForceLoad("statusConceptModel", data.Key.Value))
                    {
			
                        ObveLor.Core.Model.DataTypes.Concept property;
			
                        property = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept>(data.StatusConceptKey);
			
                        if (property != null)
                        {
                            data.StatusConcept = property;
                            updatedProperties = true;
                            context.JsonContext.WritePropertyUtil(w, "statusConceptModel", data.StatusConcept, context, false);
                        }
                        else
                        {
                            context.RegisterMissTarget("statusConceptModel", data.Key.Value);
                        }
                    }
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "statusConceptModel", data.StatusConcept, context, false);
                }
            }
	    
            // The status key is emitted only when set; it does not depend on whether the status
            // concept above was present or loaded.
            if (context.ShouldSerialize("statusConcept"))
            {
                if (data.StatusConceptKey.HasValue)
                    context.JsonContext.WritePropertyUtil(w, "statusConcept", data.StatusConceptKey, context, false);
            }
	    
            // Tags follow the collection pattern and are loaded as EntityTag records.
            if (context.ShouldSerialize("tag"))
            {
                if (data.Tags == null || data.Tags.Count == 0)
                {
                    if (data.Key.HasValue && context.ShouldForceLoad("tag", data.Key.Value))
                    {

                        List<ObveLor.Core.Model.DataTypes.EntityTag> property;

                        property = new List<ObveLor.Core.Model.DataTypes.EntityTag>(context.JsonContext.LoadCollection<ObveLor.Core.Model.DataTypes.EntityTag>(data.Key.Value));
		    
                        if (property.Count > 0)
                        {
                            data.Tags = property;
                            updatedProperties = true;
                            context.JsonContext.WritePropertyUtil(w, "tag", data.Tags, context, false);
                        }
                        else
                        {
                            context.RegisterMissTarget("tag", data.Key.Value);
                        }
                    }
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "tag", data.Tags, context, false);
                }
            }
	    
            // Telecom addresses follow the collection pattern and are loaded as
            // EntityTelecomAddress records.
            if (context.ShouldSerialize("telecom"))
            {
                if (data.Telecoms == null || data.Telecoms.Count == 0)
                {
                    if (data.Key.HasValue && context.ShouldForceLoad("telecom", data.Key.Value))
                    {

                        List<EntityTelecomAddress> property;

                        property = new List<EntityTelecomAddress>(context.JsonContext.LoadCollection<EntityTelecomAddress>(data.Key.Value));
		    
                        if (property.Count > 0)
                        {
                            data.Telecoms = property;
                            updatedProperties = true;
                            context.JsonContext.WritePropertyUtil(w, "telecom", data.Telecoms, context, false);
                        }
                        else
                        {
                            context.RegisterMissTarget("telecom", data.Key.Value);
                        }
                    }
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "telecom", data.Telecoms, context, false);
                }
            }
	    
            // Unlike the other key/model pairs, the template key is written before its model, so
            // "template" precedes "templateModel" in the output.
            if (context.ShouldSerialize("template"))
            {
                if (data.TemplateKey.HasValue)
                    context.JsonContext.WritePropertyUtil(w, "template", data.TemplateKey, context, false);
            }
	    
            // The template definition is loaded by TemplateKey under the related-object pattern
            // and stored on the place's Template property.
            if (context.ShouldSerialize("templateModel"))
            {
                if (data.Template == null)
                {
                    if (data.Key.HasValue && context.ShouldForceLoad("templateModel", data.Key.Value))
                    {
			
                        ObveLor.Core.Model.DataTypes.TemplateDefinition property;
			
                        property = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.TemplateDefinition>(data.TemplateKey);
			
                        if (property != null)
                        {
                            data.Template = property;
                            updatedProperties = true;
                            context.JsonContext.WritePropertyUtil(w, "templateModel", data.Template, context, false);
                        }
                        else
                        {
                            context.RegisterMissTarget("templateModel", data.Key.Value);
                        }
                    }
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "templateModel", data.Template, context, false);
                }
            }
	    
            // TypeConcept is loaded by TypeConceptKey under the related-object pattern; its key
            // follows in the next block.
            if (context.ShouldSerialize("typeConceptModel"))
            {
                if (data.TypeConcept == null)
                {
                    if (data.Key.HasValue && context.ShouldForceLoad("typeConceptModel", data.Key.Value))
                    {
			
                        ObveLor.Core.Model.DataTypes.Concept property;
			
                        property = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept>(data.TypeConceptKey);
			
                        if (property != null)
                        {
                            data.TypeConcept = property;
                            updatedProperties = true;
                            context.JsonContext.WritePropertyUtil(w, "typeConceptModel", data.TypeConcept, context, false);
                        }
                        else
                        {
                            context.RegisterMissTarget("typeConceptModel", data.Key.Value);
                        }
                    }
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "typeConceptModel", data.TypeConcept, context, false);
                }
            }
	    
            if (context.ShouldSerialize("typeConcept"))
            {
                if (data.TypeConceptKey.HasValue)
                    context.JsonContext.WritePropertyUtil(w, "typeConcept", data.TypeConceptKey, context, false);
            }
	    
            // The version fields below carry only identifiers and a sequence number; nothing is
            // loaded for them and they never affect the caching flag.
            if (context.ShouldSerialize("previousVersion"))
            {
                if (data.PreviousVersionKey.HasValue)
                    context.JsonContext.WritePropertyUtil(w, "previousVersion", data.PreviousVersionKey, context, false);
            }
	    
            if (context.ShouldSerialize("version"))
            {
                if (data.VersionKey.HasValue)
                    context.JsonContext.WritePropertyUtil(w, "version", data.VersionKey, context, false);
            }
	    
            // VersionSequence is a nullable decimal on the place and is written only when set.
            if (context.ShouldSerialize("sequence"))
            {
                if (data.VersionSequence.HasValue)
                    context.JsonContext.WritePropertyUtil(w, "sequence", data.VersionSequence, context, false);
            }
	    
            // CreationTime is written with no null test and is deserialized below as a
            // non-nullable DateTimeOffset, so whenever "creationTimeModel" is selected the output
            // carries a value, possibly the type's default.
            if (context.ShouldSerialize("creationTimeModel"))
            {
                context.JsonContext.WritePropertyUtil(w, "creationTimeModel", data.CreationTime, context, false);
            }
	    
            // The XML-form creation time is written only when its string is not null; it is a
            // separate property from "creationTimeModel", and both can appear together.
            if (context.ShouldSerialize("creationTime"))
            {
                if (data.CreationTimeXml != null)
                    context.JsonContext.WritePropertyUtil(w, "creationTime", data.CreationTimeXml, context, false);
            }
	    
            // ObsoletionTime is nullable, so an active place emits no "obsoletionTimeModel" at
            // all.
            if (context.ShouldSerialize("obsoletionTimeModel"))
            {
                if (data.ObsoletionTime.HasValue)
                    context.JsonContext.WritePropertyUtil(w, "obsoletionTimeModel", data.ObsoletionTime, context, false);
            }
	    
            if (context.ShouldSerialize("obsoletionTime"))
            {
                if (data.ObsoletionTimeXml != null)
                    context.JsonContext.WritePropertyUtil(w, "obsoletionTime", data.ObsoletionTimeXml, context, false);
            }
	    
            // Only the creator and obsoleter keys are written; the "createdByModel" and
            // "obsoletedByModel" properties that Deserialize accepts are never produced here.
            if (context.ShouldSerialize("createdBy"))
            {
                if (data.CreatedByKey.HasValue)
                    context.JsonContext.WritePropertyUtil(w, "createdBy", data.CreatedByKey, context, false);
            }
	    
            if (context.ShouldSerialize("obsoletedBy"))
            {
                if (data.ObsoletedByKey.HasValue)
                    context.JsonContext.WritePropertyUtil(w, "obsoletedBy", data.ObsoletedByKey, context, false);
            }
	    
            // The place's own key is written last, after every property that depended on it for
            // loading.
            if (context.ShouldSerialize("id"))
            {
                if (data.Key.HasValue)
                    context.JsonContext.WritePropertyUtil(w, "id", data.Key, context, false);
            }
	    
            // Caching is attempted only when something was loaded onto the place and the place is
            // not in the New load state and carries both a Key and a VersionKey. The
            // null-conditional call means nothing happens when no IDataCachingService is
            // registered. For example, a stored place whose names were force-loaded here, with
            // both keys set, is added to the cache with those names attached.
            if (updatedProperties && data.LoadState != LoadState.New && data.Key.HasValue && data.VersionKey != null && data.VersionKey.HasValue)
                ((IDataCachingService)ApplicationServiceContext.Current.GetService(typeof(IDataCachingService)))?.Add(data);
        }

        /// <summary>
        /// Deserialize the object
        /// </summary>
        public object Deserialize(Newtonsoft.Json.JsonReader r, Type asType, ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext context)
        {
            // Properties are assigned onto this fresh Place as they are read; any property absent
            // from the JSON keeps the default from the Place constructor.
            var retVal = new Place();
            // The end of this object is detected by comparing depths. In Newtonsoft.Json a
            // StartObject and its matching EndObject share a depth, while the properties inside
            // sit one level deeper.
            var startDepth = r.Depth;
            // When the reader is not on StartObject, it is already inside the object, and the
            // depth is lowered by one to point at the enclosing object. For example, after the
            // "$type" branch below reads the type string at depth 1, a delegated formatter starts
            // here with depth 1, lowers it to 0, and then stops at the EndObject at depth 0.
            if (r.TokenType != Newtonsoft.Json.JsonToken.StartObject)
                startDepth--;
            // Each loop pass advances one token. A property case must leave the reader on the last
            // token of its value so that the next Read lands on the next property name or on the
            // closing EndObject.
            while (r.Read())
            {
                // Property names are matched case-sensitively and exactly. When the same name
                // appears twice, the later non-null value overwrites the earlier one.
                if (r.TokenType == Newtonsoft.Json.JsonToken.PropertyName)
                    switch (r.Value.ToString())
                    {
                        // Each case first moves the reader from the property name onto its value,
                        // then has ReadElementUtil convert that value to the target type. A new
                        // JsonSerializationContext is passed that names the property and links the
                        // Place being built and the outer context.
                        case "id":
                            r.Read();
                            var vid = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("id", context.JsonContext, retVal, context));
                            // A null result leaves the property at its current value, so an
                            // explicit JSON null does not clear anything already set on retVal.
                            if (vid != null)
                                retVal.Key = (Guid?)vid;
                            break;
		    
                        // The obsoleter and creator keys map onto their *Key properties; the
                        // "Model" variants below carry full SecurityUser objects instead.
                        case "obsoletedBy":
                            r.Read();
                            var vobsoletedBy = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("obsoletedBy", context.JsonContext, retVal, context));
                            if (vobsoletedBy != null)
                                retVal.ObsoletedByKey = (Guid?)vobsoletedBy;
                            break;
		    
                        case "createdBy":
                            r.Read();
                            var vcreatedBy = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("createdBy", context.JsonContext, retVal, context));
                            if (vcreatedBy != null)
                                retVal.CreatedByKey = (Guid?)vcreatedBy;
                            break;
		    
                        // Full SecurityUser objects are read into ObsoletedBy and CreatedBy, which
                        // Serialize above never writes, so these cases serve JSON produced
                        // elsewhere.
                        case "obsoletedByModel":
                            r.Read();
                            var vobsoletedByModel = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Security.SecurityUser), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("obsoletedByModel", context.JsonContext, retVal, context));
                            if (vobsoletedByModel != null)
                                retVal.ObsoletedBy = (ObveLor.Core.Model.Security.SecurityUser)vobsoletedByModel;
                            break;
		    
                        case "createdByModel":
                            r.Read();
                            var vcreatedByModel = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Security.SecurityUser), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("createdByModel", context.JsonContext, retVal, context));
                            if (vcreatedByModel != null)
                                retVal.CreatedBy = (ObveLor.Core.Model.Security.SecurityUser)vcreatedByModel;
                            break;
		    
                        // The XML-form time is read as a raw string and stored in
                        // ObsoletionTimeXml without being parsed here; "obsoletionTimeModel" below
                        // carries the typed value.
                        case "obsoletionTime":
                            r.Read();
                            var vobsoletionTime = context.JsonContext.ReadElementUtil(r, typeof(String), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("obsoletionTime", context.JsonContext, retVal, context));
                            if (vobsoletionTime != null)
                                retVal.ObsoletionTimeXml = (String)vobsoletionTime;
                            break;
		    
                        case "obsoletionTimeModel":
                            r.Read();
                            var vobsoletionTimeModel = context.JsonContext.ReadElementUtil(r, typeof(DateTimeOffset?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("obsoletionTimeModel", context.JsonContext, retVal, context));
                            if (vobsoletionTimeModel != null)
                                retVal.ObsoletionTime = (DateTimeOffset?)vobsoletionTimeModel;
                            break;
		    
                        case "creationTime":
                            r.Read();
                            var vcreationTime = context.JsonContext.ReadElementUtil(r, typeof(String), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("creationTime", context.JsonContext, retVal, context));
                            if (vcreationTime != null)
                                retVal.CreationTimeXml = (String)vcreationTime;
                            break;
		    
                        case "creationTimeModel":
                            r.Read();
                            // The target type is the non-nullable DateTimeOffset, so the null test
                            // only catches ReadElementUtil returning null; in that case
                            // CreationTime keeps its constructor value.
                            var vcreationTimeModel = context.JsonContext.ReadElementUtil(r, typeof(DateTimeOffset), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("creationTimeModel", context.JsonContext, retVal, context));
                            if (vcreationTimeModel != null)
                                retVal.CreationTime = (DateTimeOffset)vcreationTimeModel;
                            break;
		    
                        // The sequence is read as a nullable decimal to match VersionSequence on
                        // the place.
                        case "sequence":
                            r.Read();
                            var vsequence = context.JsonContext.ReadElementUtil(r, typeof(decimal?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("sequence", context.JsonContext, retVal, context));
                            if (vsequence != null)
                                retVal.VersionSequence = (decimal?)vsequence;
                            break;
		    
                        case "version":
                            r.Read();
                            var vversion = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("version", context.JsonContext, retVal, context));
                            if (vversion != null)
                                retVal.VersionKey = (Guid?)vversion;
                            break;
		    
                        case "previousVersion":
                            r.Read();
                            var vpreviousVersion = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("previousVersion", context.JsonContext, retVal, context));
                            if (vpreviousVersion != null)
                                retVal.PreviousVersionKey = (Guid?)vpreviousVersion;
                            break;
		    
                        case "typeConcept":
                            r.Read();
                            var vtypeConcept = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("typeConcept", context.JsonContext, retVal, context));
                            if (vtypeConcept != null)
                                retVal.TypeConceptKey = (Guid?)vtypeConcept;
                            break;
		    
                        // Full concept objects are read through ReadElementUtil with the concept
                        // type, which may recurse into another formatter for the nested object;
                        // the matching key property is not filled in from the nested object here.
                        case "typeConceptModel":
                            r.Read();
                            var vtypeConceptModel = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("typeConceptModel", context.JsonContext, retVal, context));
                            if (vtypeConceptModel != null)
                                retVal.TypeConcept = (ObveLor.Core.Model.DataTypes.Concept)vtypeConceptModel;
                            break;
		    
                        case "templateModel":
                            r.Read();
                            var vtemplateModel = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.TemplateDefinition), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("templateModel", context.JsonContext, retVal, context));
                            if (vtemplateModel != null)
                                retVal.Template = (ObveLor.Core.Model.DataTypes.TemplateDefinition)vtemplateModel;
                            break;
		    
                        case "template":
                            r.Read();
                            var vtemplate = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("template", context.JsonContext, retVal, context));
                            if (vtemplate != null)
                                retVal.TemplateKey = (Guid?)vtemplate;
                            break;
		    
                        // Collection properties are read as a List of the element type and replace
                        // the place's whole collection rather than merging with it.
                        case "telecom":
                            r.Read();
                            var vtelecom = context.JsonContext.ReadElementUtil(r, typeof(List<EntityTelecomAddress>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("telecom", context.JsonContext, retVal, context));
                            if (vtelecom != null)
                                retVal.Telecoms = (List<EntityTelecomAddress>)vtelecom;
                            break;
		    
                        case "tag":
                            r.Read();
                            var vtag = context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.DataTypes.EntityTag>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("tag", context.JsonContext, retVal, context));
                            if (vtag != null)
                                retVal.Tags = (List<ObveLor.Core.Model.DataTypes.EntityTag>)vtag;
                            break;
		    
                        case "statusConcept":
                            r.Read();
                            var vstatusConcept = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("statusConcept", context.JsonContext, retVal, context));
                            if (vstatusConcept != null)
                                retVal.StatusConceptKey = (Guid?)vstatusConcept;
                            break;
		    
                        case "statusConceptModel":
                            r.Read();
                            var vstatusConceptModel = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("statusConceptModel", context.JsonContext, retVal, context));
                            if (vstatusConceptModel != null)
                                retVal.StatusConcept = (ObveLor.Core.Model.DataTypes.Concept)vstatusConceptModel;
                            break;
		    
                        case "relationship":
                            r.Read();
                            var vrelationship = context.JsonContext.ReadElementUtil(r, typeof(List<EntityRelationship>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("relationship", context.JsonContext, retVal, context));
                            if (vrelationship != null)
                                retVal.Relationships = (List<EntityRelationship>)vrelationship;
                            break;
		    
                        case "participation":
                            r.Read();
                            var vparticipation = context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.Acts.ActParticipation>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("participation", context.JsonContext, retVal, context));
                            if (vparticipation != null)
                                retVal.Participations = (List<ObveLor.Core.Model.Acts.ActParticipation>)vparticipation;
                            break;
		    
                        case "note":
                            r.Read();
                            var vnote = context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.DataTypes.EntityNote>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("note", context.JsonContext, retVal, context));
                            if (vnote != null)
                                retVal.Notes = (List<ObveLor.Core.Model.DataTypes.EntityNote>)vnote;
                            break;
		    
                        case "name":
                            r.Read();
                            var vname = context.JsonContext.ReadElementUtil(r, typeof(List<EntityName>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("name", context.JsonContext, retVal, context));
                            if (vname != null)
                                retVal.Names = (List<EntityName>)vname;
                            break;
		    
                        case "identifier":
                            r.Read();
                            var videntifier = context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.DataTypes.EntityIdentifier>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("identifier", context.JsonContext, retVal, context));
                            if (videntifier != null)
                                retVal.Identifiers = (List<ObveLor.Core.Model.DataTypes.EntityIdentifier>)videntifier;
                            break;
		    
                        case "extension":
                            r.Read();
                            var vextension = context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.DataTypes.EntityExtension>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("extension", context.JsonContext, retVal, context));
                            if (vextension != null)
                                retVal.Extensions = (List<ObveLor.Core.Model.DataTypes.EntityExtension>)vextension;
                            break;
		    
                        case "determinerConcept":
                            r.Read();
                            var vdeterminerConcept = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("determinerConcept", context.JsonContext, retVal, context));
                            if (vdeterminerConcept != null)
                                retVal.DeterminerConceptKey = (Guid?)vdeterminerConcept;
                            break;
		    
                        case "determinerConceptModel":
                            r.Read();
                            var vdeterminerConceptModel = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("determinerConceptModel", context.JsonContext, retVal, context));
                            if (vdeterminerConceptModel != null)
                                retVal.DeterminerConcept = (ObveLor.Core.Model.DataTypes.Concept)vdeterminerConceptModel;
                            break;
		    
                        case "creationAct":
                            r.Read();
                            var vcreationAct = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("creationAct", context.JsonContext, retVal, context));
                            if (vcreationAct != null)
                                retVal.CreationActKey = (Guid?)vcreationAct;
                            break;
		    
                        case "creationActModel":
                            r.Read();
                            var vcreationActModel = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Acts.Act), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("creationActModel", context.JsonContext, retVal, context));
                            if (vcreationActModel != null)
                                retVal.CreationAct = (ObveLor.Core.Model.Acts.Act)vcreationActModel;
                            break;
		    
                        case "classConceptModel":
                            r.Read();
                            var vclassConceptModel = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("classConceptModel", context.JsonContext, retVal, context));
                            if (vclassConceptModel != null)
                                retVal.ClassConcept = (ObveLor.Core.Model.DataTypes.Concept)vclassConceptModel;
                            break;
		    
                        case "address":
                            r.Read();
                            var vaddress = context.JsonContext.ReadElementUtil(r, typeof(List<EntityAddress>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("address", context.JsonContext, retVal, context));
                            if (vaddress != null)
                                retVal.Addresses = (List<EntityAddress>)vaddress;
                            break;
		    
                        case "service":
                            r.Read();
                            var vservice = context.JsonContext.ReadElementUtil(r, typeof(List<PlaceService>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("service", context.JsonContext, retVal, context));
                            if (vservice != null)
                                retVal.Services = (List<PlaceService>)vservice;
                            break;
		    
                        // Coordinates are read as nullable doubles, so a JSON null leaves Lng
                        // unset instead of forcing it to zero.
                        case "lng":
                            r.Read();
                            var vlng = context.JsonContext.ReadElementUtil(r, typeof(double?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("lng", context.JsonContext, retVal, context));
                            if (vlng != null)
                                retVal.Lng = (double?)vlng;
                            break;
		    
                        case "lat":
                            r.Read();
                            var vlat = context.JsonContext.ReadElementUtil(r, typeof(double?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("lat", context.JsonContext, retVal, context));
                            if (vlat != null)
                                retVal.Lat = (double?)vlat;
                            break;
		    
                        case "isMobile":
                            r.Read();
                            // IsMobile is read as a non-nullable bool; the cast below unboxes the
                            // result, so whatever ReadElementUtil returns for this property must
                            // be a boxed bool.
                            var visMobile = context.JsonContext.ReadElementUtil(r, typeof(bool), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("isMobile", context.JsonContext, retVal, context));
                            if (visMobile != null)
                                retVal.IsMobile = (bool)visMobile;
                            break;
		    
                        case "classConcept":
                            r.Read();
                            var vclassConcept = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("classConcept", context.JsonContext, retVal, context));
                            if (vclassConcept != null)
                                retVal.ClassConceptKey = (Guid?)vclassConcept;
                            break;
		    
                        // A "$type" property decides which formatter builds the object. When it
                        // names Place itself, reading simply continues, so a "$type" of Place
                        // anywhere among the properties is harmless.
                        case "$type":
                            // ReadAsString advances the reader onto the type-name value and
                            // returns it, so this case needs no separate Read call; the binder
                            // resolves the name against the model assembly string given here.
                            Type declaredType = this.m_binder.BindToType("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString());
                            if(declaredType != typeof(ObveLor.Core.Model.Entities.Place))
                            {
                                // The remaining properties are read by the formatter registered
                                // for the declared type, starting from the reader's current
                                // position on the type string. Its result is cast to Place, so
                                // that formatter must return a Place or a subclass, otherwise the
                                // cast throws InvalidCastException.
                                var o = (Place)context.JsonContext.GetFormatter(declaredType).Deserialize(r, declaredType, context);
                                // The partly filled retVal is passed to CopyObjectData on the
                                // delegated result, so properties that appeared before "$type" can
                                // be carried into the object returned.
                                o.CopyObjectData(retVal, true);
                                // The delegated formatter has already consumed this object's
                                // closing token, so this method returns at once instead of
                                // continuing its own loop.
                                return o;
                            }
                            break;
                        default:
                            // Skip on a property name moves past that property's whole value,
                            // including nested objects or arrays, so unknown properties are
                            // ignored without upsetting the depth tracking.
                            r.Skip();
                            break;
                    }
                else if (r.TokenType == JsonToken.EndObject && r.Depth == startDepth)
                    return retVal;
                else
                    throw new JsonSerializationException("JSON in invalid state");
            }

            // This line is reached only when the reader runs out of tokens before the matching
            // EndObject; the Place is then returned with whatever properties had been read so far.
            return retVal;
        }


        /// <summary>
        /// From simple value
        /// </summary>
        public Object FromSimpleValue(object o)
        {
            // Returns null whatever is passed in, so Place has no simple-value form when reading
            // through this formatter.
            return null;
	}

        /// <summary>
        /// Get simple value
        /// </summary>
        public Object GetSimpleValue(object o)
        {
            // Returns null for every input, including a Place, so callers get no simple-value form
            // of a Place from this formatter.
            return null;
        }
    }
}
