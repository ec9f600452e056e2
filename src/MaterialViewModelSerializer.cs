/*
 * Converts Material entities to and from JSON for the view-model layer, handling one named
 * property per entity member through the helpers on the serialization context. Serialize walks a
 * fixed list of property names and asks the context whether each one is wanted. It then writes
 * key, scalar, related-object and collection members. When a related object or collection is
 * absent and the context asks for a forced load, it fetches the data, stores it back on the
 * entity, and may afterwards add the enriched entity to the data cache. Deserialize reads the
 * property tokens of one JSON object into a new Material, and passes the rest of the object to
 * another formatter when a $type marker names a different type.
 */
using System;
using ObveLor.Core.Model.Entities;
using ObveLor.Core.Applets.ViewModel.Json;
using Newtonsoft.Json;
using ObveLor.Core.Diagnostics;
using ObveLor.Core.Model.Collection;
using ObveLor.Core.Applets.ViewModel;
using ObveLor.Core.Services;
using System.Linq;
using ObveLor.Core.Extensions;
using ObveLor.Core.Model.Serialization;

namespace ObveLor.Core.Model.Json.Formatter
{
	/// <summary>
	/// Represents a view model serializer which can handle serializing and deserializing <c>Material</c>
    /// instances.
	/// </summary>
	public class MaterialViewModelSerializer : IJsonViewModelTypeFormatter
	{

		// Model binder
		ModelSerializationBinder m_binder = new ModelSerializationBinder();

        // Tracer
        Tracer m_tracer = Tracer.GetTracer(typeof(MaterialViewModelSerializer));

        /// <summary>
        /// Handles the type <c>Material</c>
        /// instances.
        /// </summary>
		public Type HandlesType { get { return typeof(Material); } }

        /// <summary>
        /// Serialize <paramref name="o"/> to <paramref name="w"/> using JSON.NET writer
        /// </summary>
		public void Serialize (JsonWriter w, IdentifiedData o, JsonSerializationContext context)
		{
            // A null entity is rejected before anything else, because every block below reads from
            // instanceData. Each block is gated by context.ShouldSerialize with its JSON property
            // name. Properties are emitted in the order the blocks appear, so moving a block
            // changes the order of the output.
            if (o == null)
                throw new ArgumentNullException (nameof (o));
            // instanceData is null only until the cast succeeds. dataHasLoaded records whether any
            // block below fetched missing related data, and that decides at the end whether the
            // entity is offered to the cache.
            Material instanceData = null;
            bool dataHasLoaded = false;
			try
			{
				// A direct cast throws for any IdentifiedData that is neither a Material nor a
				// subtype of it. The catch turns that exception into an ArgumentException that
				// names the received and expected types.
				instanceData = (Material)o;
			}
			catch (Exception e)
			{
                // The original cast exception is logged through the class tracer before it is
                // replaced, so its detail survives only in the trace output.
                m_tracer.TraceError("Casting Error: {0}", e);
				throw new ArgumentException ($"Invalid type {o.GetType ()} provided, expected {typeof(Material)}");
			}
			// Nullable members such as the expiry date are written only when they hold a value. A
			// null member produces no property at all, not a JSON null.
			if (context.ShouldSerialize("expiryDate")) {
				if (instanceData.ExpiryDate != null)
					context.JsonContext.WritePropertyUtil (w, "expiryDate", instanceData.ExpiryDate, context, false);
			}
			// This block sets the pattern for the form, quantity, class, determiner, status and
			// type concepts, the creation act and the template. If the object is not in memory,
			// the entity has a Key, and the context asks to force load this property for that key,
			// the object is fetched through LoadRelated using the matching key member, assigned to
			// the entity and written. An object that is already present is written as it is.
			if (context.ShouldSerialize("formConceptModel")) {
				
				// All three conditions must hold. The Key check comes before ShouldForceLoad
				// because Key.Value is passed to ShouldForceLoad and RegisterMissTarget. If any
				// condition fails while FormConcept is null, nothing is written for
				// formConceptModel.
				if (instanceData.FormConcept == null && instanceData.Key != null && context.ShouldForceLoad ("formConceptModel", instanceData.Key.Value))
				{
					// The fetch uses FormConceptKey, the reference stored on the entity, not the
					// entity's own Key.
					var loadedData = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept>(instanceData.FormConceptKey);
					// When LoadRelated returns null, the property is left out of the output and a
					// miss is recorded on the context under the property name and the entity key.
					if (loadedData != null )
					{	
						// Assigning the loaded concept changes the caller's entity, so the object
						// passed in leaves this method holding more data than it arrived with.
						instanceData.FormConcept = loadedData;
						// Any successful lazy load sets this flag, and nothing in this method
						// clears it again.
						dataHasLoaded = true;
						context.JsonContext.WritePropertyUtil (w, "formConceptModel", instanceData.FormConcept, context, false);
    				}
                    else
                        context.RegisterMissTarget("formConceptModel", instanceData.Key.Value);
			    }
				else if (instanceData.FormConcept != null)
				{
					// An object that is already present is written without consulting
					// ShouldForceLoad.
					context.JsonContext.WritePropertyUtil (w, "formConceptModel", instanceData.FormConcept, context, false);
			    }
			}
			// The key form of the reference is written separately from the model form, so
			// formConceptModel and formConcept can both appear for the same concept.
			if (context.ShouldSerialize("formConcept")) {
				if (instanceData.FormConceptKey != null)
					context.JsonContext.WritePropertyUtil (w, "formConcept", instanceData.FormConceptKey, context, false);
			}
			// IsAdministrative has no null check and is written whenever it is requested.
			// Deserialize reads it back as a plain Boolean.
			if (context.ShouldSerialize("isAdministrative")) {
				context.JsonContext.WritePropertyUtil (w, "isAdministrative", instanceData.IsAdministrative, context, false);
			}
			// Quantity is written only when it has a value. Deserialize reads it as a nullable
			// decimal.
			if (context.ShouldSerialize("quantity")) {
				if (instanceData.Quantity != null)
					context.JsonContext.WritePropertyUtil (w, "quantity", instanceData.Quantity, context, false);
			}
			// The quantity concept follows the related-object pattern, fetching through
			// QuantityConceptKey.
			if (context.ShouldSerialize("quantityConceptModel")) {
				
				if (instanceData.QuantityConcept == null && instanceData.Key != null && context.ShouldForceLoad ("quantityConceptModel", instanceData.Key.Value))
				{
					// The load is keyed by QuantityConceptKey, and a successful result is stored
					// on QuantityConcept before it is written.
					var loadedData = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept>(instanceData.QuantityConceptKey);
					if (loadedData != null )
					{	
						instanceData.QuantityConcept = loadedData;
						dataHasLoaded = true;
						context.JsonContext.WritePropertyUtil (w, "quantityConceptModel", instanceData.QuantityConcept, context, false);
    				}
                    else
                        context.RegisterMissTarget("quantityConceptModel", instanceData.Key.Value);
			    }
				else if (instanceData.QuantityConcept != null)
				{
					// An in-memory quantity concept is written directly, and no load is attempted.
					context.JsonContext.WritePropertyUtil (w, "quantityConceptModel", instanceData.QuantityConcept, context, false);
			    }
			}
			// The bare quantity concept key is written whenever it is non-null, whether or not the
			// model form was written.
			if (context.ShouldSerialize("quantityConcept")) {
				if (instanceData.QuantityConceptKey != null)
					context.JsonContext.WritePropertyUtil (w, "quantityConcept", instanceData.QuantityConceptKey, context, false);
			}
			// This block sets the pattern for addresses, extensions, identifiers, names, notes,
			// participations, relationships, tags and telecoms, where a null or empty collection
			// counts as not loaded. Example: Addresses has Count 0, Key is set and a force load is
			// requested, so LoadCollection runs against the entity's own Key. If it yields two
			// addresses, they replace the empty list and are written. If it yields none, a miss is
			// registered and no address property appears.
			if (context.ShouldSerialize("address")) {
				// An empty collection that is not force-loaded is left out entirely, because the
				// else branch writes only non-empty collections.
				if ((instanceData.Addresses == null || instanceData.Addresses.Count == 0) && instanceData.Key != null && context.ShouldForceLoad ("address", instanceData.Key.Value))
				{
					// The loaded sequence is copied into a new List so that its Count can be
					// tested and the list can be assigned to the entity member.
					var lazyData = new System.Collections.Generic.List<ObveLor.Core.Model.Entities.EntityAddress>(context.JsonContext.LoadCollection<ObveLor.Core.Model.Entities.EntityAddress>(instanceData.Key.Value));
					// An empty load result is treated as a miss and is not written as an empty
					// array.
					if (lazyData.Count > 0)
					{
						instanceData.Addresses = lazyData;
						dataHasLoaded = true;
						context.JsonContext.WritePropertyUtil (w, "address", instanceData.Addresses, context, false);
					}
                    else
                        context.RegisterMissTarget("address", instanceData.Key.Value);
			    }
				else if (instanceData.Addresses != null && instanceData.Addresses.Count > 0)
					context.JsonContext.WritePropertyUtil (w, "address", instanceData.Addresses, context, false);
			}
			// The class concept follows the related-object pattern, loading through
			// ClassConceptKey, and its key form classConcept comes right after it.
			if (context.ShouldSerialize("classConceptModel")) {
				
				if (instanceData.ClassConcept == null && instanceData.Key != null && context.ShouldForceLoad ("classConceptModel", instanceData.Key.Value))
				{
					var loadedData = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept>(instanceData.ClassConceptKey);
					if (loadedData != null )
					{	
						instanceData.ClassConcept = loadedData;
						dataHasLoaded = true;
						context.JsonContext.WritePropertyUtil (w, "classConceptModel", instanceData.ClassConcept, context, false);
    				}
                    else
                        context.RegisterMissTarget("classConceptModel", instanceData.Key.Value);
			    }
				else if (instanceData.ClassConcept != null)
				{
					context.JsonContext.WritePropertyUtil (w, "classConceptModel", instanceData.ClassConcept, context, false);
			    }
			}
			// The key form is written independently of whether classConceptModel was loaded or
			// written.
			if (context.ShouldSerialize("classConcept")) {
				if (instanceData.ClassConceptKey != null)
					context.JsonContext.WritePropertyUtil (w, "classConcept", instanceData.ClassConceptKey, context, false);
			}
			// The creation act follows the same pattern, but LoadRelated asks for an Act instead
			// of a Concept, using CreationActKey.
			if (context.ShouldSerialize("creationActModel")) {
				
				if (instanceData.CreationAct == null && instanceData.Key != null && context.ShouldForceLoad ("creationActModel", instanceData.Key.Value))
				{
					var loadedData = context.JsonContext.LoadRelated<ObveLor.Core.Model.Acts.Act>(instanceData.CreationActKey);
					if (loadedData != null )
					{	
						instanceData.CreationAct = loadedData;
						dataHasLoaded = true;
						context.JsonContext.WritePropertyUtil (w, "creationActModel", instanceData.CreationAct, context, false);
    				}
                    else
                        context.RegisterMissTarget("creationActModel", instanceData.Key.Value);
			    }
				else if (instanceData.CreationAct != null)
				{
					context.JsonContext.WritePropertyUtil (w, "creationActModel", instanceData.CreationAct, context, false);
			    }
			}
			// Only the key of the creation act is written here. The model form is handled by the
			// block above.
			if (context.ShouldSerialize("creationAct")) {
				if (instanceData.CreationActKey != null)
					context.JsonContext.WritePropertyUtil (w, "creationAct", instanceData.CreationActKey, context, false);
			}
			// The determiner concept follows the related-object pattern, loading through
			// DeterminerConceptKey.
			if (context.ShouldSerialize("determinerConceptModel")) {
				
				if (instanceData.DeterminerConcept == null && instanceData.Key != null && context.ShouldForceLoad ("determinerConceptModel", instanceData.Key.Value))
				{
					var loadedData = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept>(instanceData.DeterminerConceptKey);
					if (loadedData != null )
					{	
						instanceData.DeterminerConcept = loadedData;
						dataHasLoaded = true;
						context.JsonContext.WritePropertyUtil (w, "determinerConceptModel", instanceData.DeterminerConcept, context, false);
    				}
                    else
                        context.RegisterMissTarget("determinerConceptModel", instanceData.Key.Value);
			    }
				else if (instanceData.DeterminerConcept != null)
				{
					context.JsonContext.WritePropertyUtil (w, "determinerConceptModel", instanceData.DeterminerConcept, context, false);
			    }
			}
			// The determiner key is written only when it is non-null.
			if (context.ShouldSerialize("determinerConcept")) {
				if (instanceData.DeterminerConceptKey != null)
					context.JsonContext.WritePropertyUtil (w, "determinerConcept", instanceData.DeterminerConceptKey, context, false);
			}
			// Extensions are loaded by the entity's own Key through LoadCollection, in the same
			// way as addresses.
			if (context.ShouldSerialize("extension")) {
				if ((instanceData.Extensions == null || instanceData.Extensions.Count == 0) && instanceData.Key != null && context.ShouldForceLoad ("extension", instanceData.Key.Value))
				{
					var lazyData = new System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.EntityExtension>(context.JsonContext.LoadCollection<ObveLor.Core.Model.DataTypes.EntityExtension>(instanceData.Key.Value));
					if (lazyData.Count > 0)
					{
						instanceData.Extensions = lazyData;
						dataHasLoaded = true;
						context.JsonContext.WritePropertyUtil (w, "extension", instanceData.Extensions, context, false);
					}
                    else
                        context.RegisterMissTarget("extension", instanceData.Key.Value);
			    }
				else if (instanceData.Extensions != null && instanceData.Extensions.Count > 0)
					context.JsonContext.WritePropertyUtil (w, "extension", instanceData.Extensions, context, false);
			}
			// Identifiers follow the collection pattern. An empty list with no force load produces
			// no identifier property.
			if (context.ShouldSerialize("identifier")) {
				if ((instanceData.Identifiers == null || instanceData.Identifiers.Count == 0) && instanceData.Key != null && context.ShouldForceLoad ("identifier", instanceData.Key.Value))
				{
					var lazyData = new System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.EntityIdentifier>(context.JsonContext.LoadCollection<ObveLor.Core.Model.DataTypes.EntityIdentifier>(instanceData.Key.Value));
					if (lazyData.Count > 0)
					{
						instanceData.Identifiers = lazyData;
						dataHasLoaded = true;
						context.JsonContext.WritePropertyUtil (w, "identifier", instanceData.Identifiers, context, false);
					}
                    else
                        context.RegisterMissTarget("identifier", instanceData.Key.Value);
			    }
				else if (instanceData.Identifiers != null && instanceData.Identifiers.Count > 0)
					context.JsonContext.WritePropertyUtil (w, "identifier", instanceData.Identifiers, context, false);
			}
			// Names follow the collection pattern, and a successful load replaces the entity's
			// Names list.
			if (context.ShouldSerialize("name")) {
				if ((instanceData.Names == null || instanceData.Names.Count == 0) && instanceData.Key != null && context.ShouldForceLoad ("name", instanceData.Key.Value))
				{
					var lazyData = new System.Collections.Generic.List<ObveLor.Core.Model.Entities.EntityName>(context.JsonContext.LoadCollection<ObveLor.Core.Model.Entities.EntityName>(instanceData.Key.Value));
					if (lazyData.Count > 0)
					{
						instanceData.Names = lazyData;
						dataHasLoaded = true;
						context.JsonContext.WritePropertyUtil (w, "name", instanceData.Names, context, false);
					}
                    else
                        context.RegisterMissTarget("name", instanceData.Key.Value);
			    }
				else if (instanceData.Names != null && instanceData.Names.Count > 0)
					context.JsonContext.WritePropertyUtil (w, "name", instanceData.Names, context, false);
			}
			// Notes follow the collection pattern and are loaded by the entity's Key.
			if (context.ShouldSerialize("note")) {
				if ((instanceData.Notes == null || instanceData.Notes.Count == 0) && instanceData.Key != null && context.ShouldForceLoad ("note", instanceData.Key.Value))
				{
					var lazyData = new System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.EntityNote>(context.JsonContext.LoadCollection<ObveLor.Core.Model.DataTypes.EntityNote>(instanceData.Key.Value));
					if (lazyData.Count > 0)
					{
						instanceData.Notes = lazyData;
						dataHasLoaded = true;
						context.JsonContext.WritePropertyUtil (w, "note", instanceData.Notes, context, false);
					}
                    else
                        context.RegisterMissTarget("note", instanceData.Key.Value);
			    }
				else if (instanceData.Notes != null && instanceData.Notes.Count > 0)
					context.JsonContext.WritePropertyUtil (w, "note", instanceData.Notes, context, false);
			}
			// Participations are typed as ActParticipation, but they are still loaded by the
			// entity's own Key like the other collections.
			if (context.ShouldSerialize("participation")) {
				if ((instanceData.Participations == null || instanceData.Participations.Count == 0) && instanceData.Key != null && context.ShouldForceLoad ("participation", instanceData.Key.Value))
				{
					var lazyData = new System.Collections.Generic.List<ObveLor.Core.Model.Acts.ActParticipation>(context.JsonContext.LoadCollection<ObveLor.Core.Model.Acts.ActParticipation>(instanceData.Key.Value));
					if (lazyData.Count > 0)
					{
						instanceData.Participations = lazyData;
						dataHasLoaded = true;
						context.JsonContext.WritePropertyUtil (w, "participation", instanceData.Participations, context, false);
					}
                    else
                        context.RegisterMissTarget("participation", instanceData.Key.Value);
			    }
				else if (instanceData.Participations != null && instanceData.Participations.Count > 0)
					context.JsonContext.WritePropertyUtil (w, "participation", instanceData.Participations, context, false);
			}
			// Relationships follow the collection pattern. A non-empty in-memory list is written
			// without reloading.
			if (context.ShouldSerialize("relationship")) {
				if ((instanceData.Relationships == null || instanceData.Relationships.Count == 0) && instanceData.Key != null && context.ShouldForceLoad ("relationship", instanceData.Key.Value))
				{
					var lazyData = new System.Collections.Generic.List<ObveLor.Core.Model.Entities.EntityRelationship>(context.JsonContext.LoadCollection<ObveLor.Core.Model.Entities.EntityRelationship>(instanceData.Key.Value));
					if (lazyData.Count > 0)
					{
						instanceData.Relationships = lazyData;
						dataHasLoaded = true;
						context.JsonContext.WritePropertyUtil (w, "relationship", instanceData.Relationships, context, false);
					}
                    else
                        context.RegisterMissTarget("relationship", instanceData.Key.Value);
			    }
				else if (instanceData.Relationships != null && instanceData.Relationships.Count > 0)
					context.JsonContext.WritePropertyUtil (w, "relationship", instanceData.Relationships, context, false);
			}
			// The status concept follows the related-object pattern, loading through
			// StatusConceptKey.
			if (context.ShouldSerialize("statusConceptModel")) {
				
				if (instanceData.StatusConcept == null && instanceData.Key != null && context.ShouldForceLoad ("statusConceptModel", instanceData.Key.Value))
				{
					var loadedData = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept>(instanceData.StatusConceptKey);
					if (loadedData != null )
					{	
						instanceData.StatusConcept = loadedData;
						dataHasLoaded = true;
						context.JsonContext.WritePropertyUtil (w, "statusConceptModel", instanceData.StatusConcept, context, false);
    				}
                    else
                        context.RegisterMissTarget("statusConceptModel", instanceData.Key.Value);
			    }
				else if (instanceData.StatusConcept != null)
				{
					context.JsonContext.WritePropertyUtil (w, "statusConceptModel", instanceData.StatusConcept, context, false);
			    }
			}
			// The status key is written only when it is non-null.
			if (context.ShouldSerialize("statusConcept")) {
				if (instanceData.StatusConceptKey != null)
					context.JsonContext.WritePropertyUtil (w, "statusConcept", instanceData.StatusConceptKey, context, false);
			}
			// Tags follow the collection pattern and are loaded by the entity's Key.
			if (context.ShouldSerialize("tag")) {
				if ((instanceData.Tags == null || instanceData.Tags.Count == 0) && instanceData.Key != null && context.ShouldForceLoad ("tag", instanceData.Key.Value))
				{
					var lazyData = new System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.EntityTag>(context.JsonContext.LoadCollection<ObveLor.Core.Model.DataTypes.EntityTag>(instanceData.Key.Value));
					if (lazyData.Count > 0)
					{
						instanceData.Tags = lazyData;
						dataHasLoaded = true;
						context.JsonContext.WritePropertyUtil (w, "tag", instanceData.Tags, context, false);
					}
                    else
                        context.RegisterMissTarget("tag", instanceData.Key.Value);
			    }
				else if (instanceData.Tags != null && instanceData.Tags.Count > 0)
					context.JsonContext.WritePropertyUtil (w, "tag", instanceData.Tags, context, false);
			}
			// Telecom addresses follow the collection pattern and are loaded by the entity's Key.
			if (context.ShouldSerialize("telecom")) {
				if ((instanceData.Telecoms == null || instanceData.Telecoms.Count == 0) && instanceData.Key != null && context.ShouldForceLoad ("telecom", instanceData.Key.Value))
				{
					var lazyData = new System.Collections.Generic.List<ObveLor.Core.Model.Entities.EntityTelecomAddress>(context.JsonContext.LoadCollection<ObveLor.Core.Model.Entities.EntityTelecomAddress>(instanceData.Key.Value));
					if (lazyData.Count > 0)
					{
						instanceData.Telecoms = lazyData;
						dataHasLoaded = true;
						context.JsonContext.WritePropertyUtil (w, "telecom", instanceData.Telecoms, context, false);
					}
                    else
                        context.RegisterMissTarget("telecom", instanceData.Key.Value);
			    }
				else if (instanceData.Telecoms != null && instanceData.Telecoms.Count > 0)
					context.JsonContext.WritePropertyUtil (w, "telecom", instanceData.Telecoms, context, false);
			}
			// Unlike the concept pairs, the template key is written before templateModel, so
			// "template" comes before "templateModel" in the output.
			if (context.ShouldSerialize("template")) {
				if (instanceData.TemplateKey != null)
					context.JsonContext.WritePropertyUtil (w, "template", instanceData.TemplateKey, context, false);
			}
			if (context.ShouldSerialize("templateModel")) {
				
				if (instanceData.Template == null && instanceData.Key != null && context.ShouldForceLoad ("templateModel", instanceData.Key.Value))
				{
					// Here LoadRelated returns a TemplateDefinition looked up from TemplateKey.
					var loadedData = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.TemplateDefinition>(instanceData.TemplateKey);
					if (loadedData != null )
					{	
						instanceData.Template = loadedData;
						dataHasLoaded = true;
						context.JsonContext.WritePropertyUtil (w, "templateModel", instanceData.Template, context, false);
    				}
                    else
                        context.RegisterMissTarget("templateModel", instanceData.Key.Value);
			    }
				else if (instanceData.Template != null)
				{
					context.JsonContext.WritePropertyUtil (w, "templateModel", instanceData.Template, context, false);
			    }
			}
			// The type concept follows the related-object pattern, loading through TypeConceptKey.
			if (context.ShouldSerialize("typeConceptModel")) {
				
				if (instanceData.TypeConcept == null && instanceData.Key != null && context.ShouldForceLoad ("typeConceptModel", instanceData.Key.Value))
				{
					var loadedData = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept>(instanceData.TypeConceptKey);
					if (loadedData != null )
					{	
						instanceData.TypeConcept = loadedData;
						dataHasLoaded = true;
						context.JsonContext.WritePropertyUtil (w, "typeConceptModel", instanceData.TypeConcept, context, false);
    				}
                    else
                        context.RegisterMissTarget("typeConceptModel", instanceData.Key.Value);
			    }
				else if (instanceData.TypeConcept != null)
				{
					context.JsonContext.WritePropertyUtil (w, "typeConceptModel", instanceData.TypeConcept, context, false);
			    }
			}
			// The type concept key is written only when it is non-null.
			if (context.ShouldSerialize("typeConcept")) {
				if (instanceData.TypeConceptKey != null)
					context.JsonContext.WritePropertyUtil (w, "typeConcept", instanceData.TypeConceptKey, context, false);
			}
			// The version bookkeeping follows: the previous version key, the version key and the
			// sequence. Each is written only when it is non-null.
			if (context.ShouldSerialize("previousVersion")) {
				if (instanceData.PreviousVersionKey != null)
					context.JsonContext.WritePropertyUtil (w, "previousVersion", instanceData.PreviousVersionKey, context, false);
			}
			if (context.ShouldSerialize("version")) {
				if (instanceData.VersionKey != null)
					context.JsonContext.WritePropertyUtil (w, "version", instanceData.VersionKey, context, false);
			}
			if (context.ShouldSerialize("sequence")) {
				if (instanceData.VersionSequence != null)
					context.JsonContext.WritePropertyUtil (w, "sequence", instanceData.VersionSequence, context, false);
			}
			// creationTimeModel is written whenever it is requested, with no null check, and
			// Deserialize reads it as a non-nullable DateTimeOffset.
			if (context.ShouldSerialize("creationTimeModel")) {
				context.JsonContext.WritePropertyUtil (w, "creationTimeModel", instanceData.CreationTime, context, false);
			}
			// The string member CreationTimeXml is written separately as creationTime, so both a
			// typed form and a string form of the creation time can be emitted.
			if (context.ShouldSerialize("creationTime")) {
				if (instanceData.CreationTimeXml != null)
					context.JsonContext.WritePropertyUtil (w, "creationTime", instanceData.CreationTimeXml, context, false);
			}
			// The typed obsoletion time is written only when it has a value.
			if (context.ShouldSerialize("obsoletionTimeModel")) {
				if (instanceData.ObsoletionTime != null)
					context.JsonContext.WritePropertyUtil (w, "obsoletionTimeModel", instanceData.ObsoletionTime, context, false);
			}
			// The string form of the obsoletion time is written under its own name when it is
			// non-null.
			if (context.ShouldSerialize("obsoletionTime")) {
				if (instanceData.ObsoletionTimeXml != null)
					context.JsonContext.WritePropertyUtil (w, "obsoletionTime", instanceData.ObsoletionTimeXml, context, false);
			}
			// Only the creator's key is written. Deserialize also accepts createdByModel, but this
			// method never emits it.
			if (context.ShouldSerialize("createdBy")) {
				if (instanceData.CreatedByKey != null)
					context.JsonContext.WritePropertyUtil (w, "createdBy", instanceData.CreatedByKey, context, false);
			}
			// Only the obsoleting user's key is written, and obsoletedByModel is never emitted
			// here.
			if (context.ShouldSerialize("obsoletedBy")) {
				if (instanceData.ObsoletedByKey != null)
					context.JsonContext.WritePropertyUtil (w, "obsoletedBy", instanceData.ObsoletedByKey, context, false);
			}
			// The entity id is written last.
			if (context.ShouldSerialize("id")) {
				if (instanceData.Key != null)
					context.JsonContext.WritePropertyUtil (w, "id", instanceData.Key, context, false);
			}
			
			// The cache step runs only after at least one lazy load has succeeded. The entity must
			// also not be in the New load state and must have both a Key and a VersionKey.
			// Example: a stored Material with both keys whose names were just loaded is added. The
			// same Material with nothing loaded, or with a null VersionKey, is not added.
			if (dataHasLoaded && instanceData.LoadState != ObveLor.Core.Model.LoadState.New && instanceData.Key != null && instanceData.VersionKey != null)
			{
				// The caching service is looked up on each such call. If the lookup returns null
				// or an object of another type, the as-cast yields null and the null-conditional
				// call skips the Add.
				var cache = ApplicationServiceContext.Current.GetService(typeof(IDataCachingService)) as IDataCachingService;
				cache?.Add(instanceData);
			}
		}

        /// <summary>
        /// Deserialize the object
        /// </summary>
		public object Deserialize (JsonReader r, Type asType, JsonSerializationContext context)
		{
			// Deserialize builds a fresh Material and fills only the members whose property
			// appears with a non-null converted value. Members absent from the JSON keep the
			// defaults of a new Material.
			Material retVal = new Material ();
            // thisDepth is the depth the closing EndObject will have. When the reader sits on
            // StartObject, that depth equals the current one. When the reader is already inside
            // the object, for example on a $type value after another formatter redirected here,
            // the current token is one level deeper, so one is subtracted. Example: a StartObject
            // at depth 2 gives thisDepth 2, and entering on a value at depth 3 also gives 2.
            int thisDepth = r.Depth;

            if (r.TokenType != JsonToken.StartObject)
                thisDepth--;

            // Each Read moves to the next token at this object's level. This relies on each
            // property handler leaving the reader on the last token of its value. If the input
            // ends before the closing brace, the loop exits.
            while (r.Read())
            {
                // Only property names and the closing brace are accepted at this level. Every
                // other token type is an error.
                switch (r.TokenType)
                {
                    case JsonToken.PropertyName:
                        // Property names are matched with string Equals against the token value.
                        // Each branch first calls Read to move onto the value and then passes it
                        // on.
                        if ("id".Equals (r.Value)) {
	r.Read ();
	
	
	// ReadElementUtil converts the value to the requested type under a child context. That context
	// is built from the property name, the shared JsonContext, the entity being built and the
	// parent context. A null result leaves Key unchanged.
	var val = context.JsonContext.ReadElementUtil (r, typeof(System.Nullable<System.Guid>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext ("id", context.JsonContext, retVal, context));
	if (val != null)
		retVal.Key = (System.Nullable<System.Guid>)val;

} else if ("obsoletedBy".Equals (r.Value)) {
	r.Read ();
	
	
	// Only the obsoleting user's key is kept here. obsoletedByModel below fills the object form.
	var val = context.JsonContext.ReadElementUtil (r, typeof(System.Nullable<System.Guid>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext ("obsoletedBy", context.JsonContext, retVal, context));
	if (val != null)
		retVal.ObsoletedByKey = (System.Nullable<System.Guid>)val;

} else if ("createdBy".Equals (r.Value)) {
	r.Read ();
	
	
	// Only the creator's key is kept here. createdByModel fills the object form.
	var val = context.JsonContext.ReadElementUtil (r, typeof(System.Nullable<System.Guid>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext ("createdBy", context.JsonContext, retVal, context));
	if (val != null)
		retVal.CreatedByKey = (System.Nullable<System.Guid>)val;

} else if ("obsoletedByModel".Equals (r.Value)) {
	r.Read ();
	
	
	// The nested user objects are read into SecurityUser, even though Serialize never writes these
	// two property names.
	var val = context.JsonContext.ReadElementUtil (r, typeof(ObveLor.Core.Model.Security.SecurityUser), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext ("obsoletedByModel", context.JsonContext, retVal, context));
	if (val != null)
		retVal.ObsoletedBy = (ObveLor.Core.Model.Security.SecurityUser)val;

} else if ("createdByModel".Equals (r.Value)) {
	r.Read ();
	
	
	var val = context.JsonContext.ReadElementUtil (r, typeof(ObveLor.Core.Model.Security.SecurityUser), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext ("createdByModel", context.JsonContext, retVal, context));
	if (val != null)
		retVal.CreatedBy = (ObveLor.Core.Model.Security.SecurityUser)val;

} else if ("obsoletionTime".Equals (r.Value)) {
	r.Read ();
	
	
	// The obsoletion time arrives in two forms: the string under obsoletionTime and the
	// DateTimeOffset under obsoletionTimeModel. This method assigns each form to its own member.
	var val = context.JsonContext.ReadElementUtil (r, typeof(System.String), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext ("obsoletionTime", context.JsonContext, retVal, context));
	if (val != null)
		retVal.ObsoletionTimeXml = (System.String)val;

} else if ("obsoletionTimeModel".Equals (r.Value)) {
	r.Read ();
	
	
	// The typed obsoletion time is nullable, so the cast accepts a converted value of either
	// DateTimeOffset or its nullable form.
	var val = context.JsonContext.ReadElementUtil (r, typeof(System.Nullable<System.DateTimeOffset>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext ("obsoletionTimeModel", context.JsonContext, retVal, context));
	if (val != null)
		retVal.ObsoletionTime = (System.Nullable<System.DateTimeOffset>)val;

} else if ("creationTime".Equals (r.Value)) {
	r.Read ();
	
	
	// The string form of the creation time goes to CreationTimeXml.
	var val = context.JsonContext.ReadElementUtil (r, typeof(System.String), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext ("creationTime", context.JsonContext, retVal, context));
	if (val != null)
		retVal.CreationTimeXml = (System.String)val;

} else if ("creationTimeModel".Equals (r.Value)) {
	r.Read ();
	
	
	// creationTimeModel is unboxed straight to a non-nullable DateTimeOffset after the null check,
	// matching the unconditional write in Serialize.
	var val = context.JsonContext.ReadElementUtil (r, typeof(System.DateTimeOffset), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext ("creationTimeModel", context.JsonContext, retVal, context));
	if (val != null)
		retVal.CreationTime = (System.DateTimeOffset)val;

} else if ("sequence".Equals (r.Value)) {
	r.Read ();
	
	
	// The sequence is read as a nullable decimal, like quantity.
	var val = context.JsonContext.ReadElementUtil (r, typeof(decimal?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext ("sequence", context.JsonContext, retVal, context));
	if (val != null)
		retVal.VersionSequence = (decimal?)val;

} else if ("version".Equals (r.Value)) {
	r.Read ();
	
	
	// The version key is assigned only when the converted value is non-null.
	var val = context.JsonContext.ReadElementUtil (r, typeof(System.Nullable<System.Guid>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext ("version", context.JsonContext, retVal, context));
	if (val != null)
		retVal.VersionKey = (System.Nullable<System.Guid>)val;

} else if ("previousVersion".Equals (r.Value)) {
	r.Read ();
	
	
	// The previous version key follows the same rule as the version key.
	var val = context.JsonContext.ReadElementUtil (r, typeof(System.Nullable<System.Guid>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext ("previousVersion", context.JsonContext, retVal, context));
	if (val != null)
		retVal.PreviousVersionKey = (System.Nullable<System.Guid>)val;

} else if ("typeConcept".Equals (r.Value)) {
	r.Read ();
	
	
	// The key and model forms of each concept are read by separate branches and assigned to
	// separate members.
	var val = context.JsonContext.ReadElementUtil (r, typeof(System.Nullable<System.Guid>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext ("typeConcept", context.JsonContext, retVal, context));
	if (val != null)
		retVal.TypeConceptKey = (System.Nullable<System.Guid>)val;

} else if ("typeConceptModel".Equals (r.Value)) {
	r.Read ();
	
	
	// Related objects arrive as nested JSON objects and are converted through ReadElementUtil
	// using their declared model type.
	var val = context.JsonContext.ReadElementUtil (r, typeof(ObveLor.Core.Model.DataTypes.Concept), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext ("typeConceptModel", context.JsonContext, retVal, context));
	if (val != null)
		retVal.TypeConcept = (ObveLor.Core.Model.DataTypes.Concept)val;

} else if ("templateModel".Equals (r.Value)) {
	r.Read ();
	
	
	// The template model is read as a TemplateDefinition. Its key arrives separately under
	// "template".
	var val = context.JsonContext.ReadElementUtil (r, typeof(ObveLor.Core.Model.DataTypes.TemplateDefinition), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext ("templateModel", context.JsonContext, retVal, context));
	if (val != null)
		retVal.Template = (ObveLor.Core.Model.DataTypes.TemplateDefinition)val;

} else if ("template".Equals (r.Value)) {
	r.Read ();
	
	
	var val = context.JsonContext.ReadElementUtil (r, typeof(System.Nullable<System.Guid>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext ("template", context.JsonContext, retVal, context));
	if (val != null)
		retVal.TemplateKey = (System.Nullable<System.Guid>)val;

} else if ("telecom".Equals (r.Value)) {
	r.Read ();
	
	
	// Collections are read as a whole List of the element type and replace the entity's member.
	// The cast requires ReadElementUtil to return exactly that List type.
	var val = context.JsonContext.ReadElementUtil (r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.Entities.EntityTelecomAddress>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext ("telecom", context.JsonContext, retVal, context));
	if (val != null)
		retVal.Telecoms = (System.Collections.Generic.List<ObveLor.Core.Model.Entities.EntityTelecomAddress>)val;

} else if ("tag".Equals (r.Value)) {
	r.Read ();
	
	
	// Tags are read as a List of EntityTag that replaces any existing tags.
	var val = context.JsonContext.ReadElementUtil (r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.EntityTag>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext ("tag", context.JsonContext, retVal, context));
	if (val != null)
		retVal.Tags = (System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.EntityTag>)val;

} else if ("statusConcept".Equals (r.Value)) {
	r.Read ();
	
	
	// The status key is read as a nullable Guid.
	var val = context.JsonContext.ReadElementUtil (r, typeof(System.Nullable<System.Guid>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext ("statusConcept", context.JsonContext, retVal, context));
	if (val != null)
		retVal.StatusConceptKey = (System.Nullable<System.Guid>)val;

} else if ("statusConceptModel".Equals (r.Value)) {
	r.Read ();
	
	
	// The status concept model is read as a Concept.
	var val = context.JsonContext.ReadElementUtil (r, typeof(ObveLor.Core.Model.DataTypes.Concept), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext ("statusConceptModel", context.JsonContext, retVal, context));
	if (val != null)
		retVal.StatusConcept = (ObveLor.Core.Model.DataTypes.Concept)val;

} else if ("relationship".Equals (r.Value)) {
	r.Read ();
	
	
	// Relationships are read as a List of EntityRelationship.
	var val = context.JsonContext.ReadElementUtil (r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.Entities.EntityRelationship>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext ("relationship", context.JsonContext, retVal, context));
	if (val != null)
		retVal.Relationships = (System.Collections.Generic.List<ObveLor.Core.Model.Entities.EntityRelationship>)val;

} else if ("participation".Equals (r.Value)) {
	r.Read ();
	
	
	// Participations are read as a List of ActParticipation.
	var val = context.JsonContext.ReadElementUtil (r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.Acts.ActParticipation>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext ("participation", context.JsonContext, retVal, context));
	if (val != null)
		retVal.Participations = (System.Collections.Generic.List<ObveLor.Core.Model.Acts.ActParticipation>)val;

} else if ("note".Equals (r.Value)) {
	r.Read ();
	
	
	// Notes are read as a List of EntityNote.
	var val = context.JsonContext.ReadElementUtil (r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.EntityNote>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext ("note", context.JsonContext, retVal, context));
	if (val != null)
		retVal.Notes = (System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.EntityNote>)val;

} else if ("name".Equals (r.Value)) {
	r.Read ();
	
	
	// Names are read as a List of EntityName.
	var val = context.JsonContext.ReadElementUtil (r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.Entities.EntityName>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext ("name", context.JsonContext, retVal, context));
	if (val != null)
		retVal.Names = (System.Collections.Generic.List<ObveLor.Core.Model.Entities.EntityName>)val;

} else if ("identifier".Equals (r.Value)) {
	r.Read ();
	
	
	// Identifiers are read as a List of EntityIdentifier.
	var val = context.JsonContext.ReadElementUtil (r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.EntityIdentifier>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext ("identifier", context.JsonContext, retVal, context));
	if (val != null)
		retVal.Identifiers = (System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.EntityIdentifier>)val;

} else if ("extension".Equals (r.Value)) {
	r.Read ();
	
	
	// Extensions are read as a List of EntityExtension.
	var val = context.JsonContext.ReadElementUtil (r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.EntityExtension>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext ("extension", context.JsonContext, retVal, context));
	if (val != null)
		retVal.Extensions = (System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.EntityExtension>)val;

} else if ("determinerConcept".Equals (r.Value)) {
	r.Read ();
	
	
	// The determiner key is read as a nullable Guid.
	var val = context.JsonContext.ReadElementUtil (r, typeof(System.Nullable<System.Guid>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext ("determinerConcept", context.JsonContext, retVal, context));
	if (val != null)
		retVal.DeterminerConceptKey = (System.Nullable<System.Guid>)val;

} else if ("determinerConceptModel".Equals (r.Value)) {
	r.Read ();
	
	
	// The determiner concept model is read as a Concept.
	var val = context.JsonContext.ReadElementUtil (r, typeof(ObveLor.Core.Model.DataTypes.Concept), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext ("determinerConceptModel", context.JsonContext, retVal, context));
	if (val != null)
		retVal.DeterminerConcept = (ObveLor.Core.Model.DataTypes.Concept)val;

} else if ("creationAct".Equals (r.Value)) {
	r.Read ();
	
	
	// The creation act key is read as a nullable Guid.
	var val = context.JsonContext.ReadElementUtil (r, typeof(System.Nullable<System.Guid>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext ("creationAct", context.JsonContext, retVal, context));
	if (val != null)
		retVal.CreationActKey = (System.Nullable<System.Guid>)val;

} else if ("creationActModel".Equals (r.Value)) {
	r.Read ();
	
	
	// The creation act model is read as an Act and not as a Concept.
	var val = context.JsonContext.ReadElementUtil (r, typeof(ObveLor.Core.Model.Acts.Act), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext ("creationActModel", context.JsonContext, retVal, context));
	if (val != null)
		retVal.CreationAct = (ObveLor.Core.Model.Acts.Act)val;

} else if ("classConcept".Equals (r.Value)) {
	r.Read ();
	
	
	// The class concept key is read as a nullable Guid.
	var val = context.JsonContext.ReadElementUtil (r, typeof(System.Nullable<System.Guid>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext ("classConcept", context.JsonContext, retVal, context));
	if (val != null)
		retVal.ClassConceptKey = (System.Nullable<System.Guid>)val;

} else if ("classConceptModel".Equals (r.Value)) {
	r.Read ();
	
	
	// The class concept model is read as a Concept.
	var val = context.JsonContext.ReadElementUtil (r, typeof(ObveLor.Core.Model.DataTypes.Concept), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext ("classConceptModel", context.JsonContext, retVal, context));
	if (val != null)
		retVal.ClassConcept = (ObveLor.Core.Model.DataTypes.Concept)val;

} else if ("address".Equals (r.Value)) {
	r.Read ();
	
	
	// Addresses are read as a List of EntityAddress.
	var val = context.JsonContext.ReadElementUtil (r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.Entities.EntityAddress>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext ("address", context.JsonContext, retVal, context));
	if (val != null)
		retVal.Addresses = (System.Collections.Generic.List<ObveLor.Core.Model.Entities.EntityAddress>)val;

} else if ("quantityConceptModel".Equals (r.Value)) {
	r.Read ();
	
	
	// The quantity concept model is read as a Concept.
	var val = context.JsonContext.ReadElementUtil (r, typeof(ObveLor.Core.Model.DataTypes.Concept), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext ("quantityConceptModel", context.JsonContext, retVal, context));
	if (val != null)
		retVal.QuantityConcept = (ObveLor.Core.Model.DataTypes.Concept)val;

} else if ("quantity".Equals (r.Value)) {
	r.Read ();
	
	
	// Quantity is read as a nullable decimal, so no value arrives here as 0.
	var val = context.JsonContext.ReadElementUtil (r, typeof(decimal?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext ("quantity", context.JsonContext, retVal, context));
	if (val != null)
		retVal.Quantity = (decimal?)val;

} else if ("isAdministrative".Equals (r.Value)) {
	r.Read ();
	
	
	// isAdministrative is unboxed to a plain Boolean after the null check.
	var val = context.JsonContext.ReadElementUtil (r, typeof(System.Boolean), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext ("isAdministrative", context.JsonContext, retVal, context));
	if (val != null)
		retVal.IsAdministrative = (System.Boolean)val;

} else if ("formConceptModel".Equals (r.Value)) {
	r.Read ();
	
	
	// The form concept model is read as a Concept.
	var val = context.JsonContext.ReadElementUtil (r, typeof(ObveLor.Core.Model.DataTypes.Concept), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext ("formConceptModel", context.JsonContext, retVal, context));
	if (val != null)
		retVal.FormConcept = (ObveLor.Core.Model.DataTypes.Concept)val;

} else if ("expiryDate".Equals (r.Value)) {
	r.Read ();
	
	
	// The expiry date is read as a nullable DateTime, not a DateTimeOffset.
	var val = context.JsonContext.ReadElementUtil (r, typeof(System.Nullable<System.DateTime>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext ("expiryDate", context.JsonContext, retVal, context));
	if (val != null)
		retVal.ExpiryDate = (System.Nullable<System.DateTime>)val;

} else if ("quantityConcept".Equals (r.Value)) {
	r.Read ();
	
	
	// The quantity concept key is read as a nullable Guid.
	var val = context.JsonContext.ReadElementUtil (r, typeof(System.Nullable<System.Guid>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext ("quantityConcept", context.JsonContext, retVal, context));
	if (val != null)
		retVal.QuantityConceptKey = (System.Nullable<System.Guid>)val;

} else if ("formConcept".Equals (r.Value)) {
	r.Read ();
	
	
	// The form concept key is read as a nullable Guid.
	var val = context.JsonContext.ReadElementUtil (r, typeof(System.Nullable<System.Guid>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext ("formConcept", context.JsonContext, retVal, context));
	if (val != null)
		retVal.FormConceptKey = (System.Nullable<System.Guid>)val;

} else if ("$type".Equals (r.Value)) {
	// ReadAsString advances the reader onto the $type value and returns it. m_binder then resolves
	// that value together with a fixed assembly name string. The reader is left one level inside
	// the object.
	Type imputedType = this.m_binder.BindToType ("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString ());
	// When the bound type is Material itself, reading simply continues in this loop with retVal.
	if (! (imputedType == typeof(Material))) {
		// Otherwise the formatter that GetFormatter returns for the bound type takes over the rest
		// of this object from the current position. Because the current token is not StartObject,
		// its own depth adjustment targets this object's closing brace. Its result must be a
		// Material, or the cast throws.
		var retVal2 = (Material)context.JsonContext.GetFormatter (imputedType).Deserialize (r, imputedType, context);
		// CopyObjectData is called on the subtype instance with true as the second argument and
		// with retVal, which holds every property read before $type.
		retVal2.CopyObjectData (retVal, true);
		// This returns straight out of Deserialize, because the other formatter has already read
		// the rest of the object.
		return retVal2;
	}
} else
	r.Skip ();
                        // Unknown property names go to Skip, which passes over the property's
                        // value including any nested array or object. Unrecognized input is
                        // therefore ignored, not rejected.
                        break;
                    // The closing brace ends the object only at the depth computed on entry. A
                    // closing brace at any other depth means nesting was lost and raises an error.
                    case JsonToken.EndObject:
                        if (r.Depth == thisDepth)
                            return retVal;
                        else
                            throw new JsonSerializationException ("JSON in invalid state");
                    // Any other token at this point, such as a stray value, throws.
                    default:
                        throw new JsonSerializationException("JSON in invalid state");
                }
            }

			// This line is reached only when Read returns false before the closing brace. The
			// partly filled entity is returned without an error.
			return retVal;
		}

        /// <summary>
        /// Format from simple value - not used here
        /// </summary>
        public object FromSimpleValue(object o)
        {
            // FromSimpleValue returns null for every input, including non-null ones, so Material
            // has no simple-value form here.
            return null;
        }

        /// <summary>
        /// Get simple value - not used here
        /// </summary>
        public object GetSimpleValue(object o)
        {
            // GetSimpleValue also returns null for every input, so callers get no scalar form of a
            // Material.
            return null;
        }
	}
}
