/*
 * Converts a Container entity to and from JSON, reading and writing one property at a time through
 * helper calls on the shared JsonSerializationContext. Serialize walks a fixed list of property
 * names and writes each one the context allows. For related objects or collections that are not in
 * memory, it asks the context whether to load them, stores whatever it loads back onto the entity,
 * and then offers that entity to the caching service if one is registered. Deserialize reads
 * property names until this object's closing brace and fills a new Container. On a $type property
 * it may pass the rest of the object to the formatter for another type. The two simple-value
 * methods return null for any input.
 */
namespace ObveLor.Core.Model.Json.Formatter
{
	using System;
	using Applets.ViewModel.Json;
	using System.Linq;
	using System.Collections.Generic;
	using ObveLor.Core.Diagnostics;
	using ObveLor.Core.Services;
	using Newtonsoft.Json;

	/// <summary>
	/// Serialize a Container model
	/// </summary>
	public class ContainerViewModelSerializer : IJsonViewModelTypeFormatter
    {
			/// <summary>
			/// Model serialization binder
			/// </summary>
			private ObveLor.Core.Model.Serialization.ModelSerializationBinder m_binder = new Model.Serialization.ModelSerializationBinder ();

			/// <summary>
			/// Tracer
			/// </summary>
			private Tracer m_tracer = Tracer.GetTracer (typeof(ContainerViewModelSerializer));

			/// <summary>
			/// Gets the handles type
			/// </summary>
			public Type HandlesType
			{
				// Returns the entity type this formatter reads and writes. Deserialize compares a
				// bound $type against this same type to decide whether to hand the object to
				// another formatter.
				get
				{
					return typeof(Model.Entities.Container);
				}
			}

			/// <summary>
			/// Serialize the specific model
			/// </summary>
			public void Serialize (Newtonsoft.Json.JsonWriter w, IdentifiedData o, JsonSerializationContext context)
			{
				// A null object is rejected before anything is written to w, so no partial
				// property list is produced for it.
				if (o == null)
					throw new ArgumentNullException ("o");

				// Stays null until the cast below succeeds; every property block after that reads
				// from this typed reference.
				Model.Entities.Container data = null;
				// Any block that loads a related object or collection sets this flag, and it is
				// read once at the end to decide whether the entity goes to the cache. It stays
				// false when every value written was already on the entity.
				Boolean fetchForCaching = false;
				try
				{
					// A plain cast: a Container or any subclass passes, and any other
					// IdentifiedData throws an InvalidCastException, which is handled just below.
					data = (Model.Entities.Container)o; 

				}
				catch(Exception e)
				{
                    // The cast failure is traced with its details first, because the
                    // ArgumentException thrown next replaces it and carries only the actual and
                    // expected type names.
                    m_tracer.TraceError($"Casting Error: {e}");
					throw new ArgumentException ($"Invalid type {o.GetType()} provided, expected {typeof(Model.Entities.Container)}");
				}

    // Each block below has the same shape. The context decides for each property name whether it
    // belongs in the output, and a nullable value that has no value writes nothing, so the name is
    // left out rather than written as null. For example, a BarrierDeltaQuantity of null produces
    // no barrierDeltaQuantity key even when ShouldSerialize allows it.
    if (context.ShouldSerialize("barrierDeltaQuantity"))
    {
        if (!data.BarrierDeltaQuantity.HasValue)
                ;
        else {
            context.JsonContext.WritePropertyUtil(w, "barrierDeltaQuantity", data.BarrierDeltaQuantity, context, false);
        }
    }    
    if (context.ShouldSerialize("bottomDeltaQuantity"))
    {
        if (!data.BottomDeltaQuantity.HasValue)
                ;
        else {
            context.JsonContext.WritePropertyUtil(w, "bottomDeltaQuantity", data.BottomDeltaQuantity, context, false);
        }
    }    
    if (context.ShouldSerialize("capacityQuantity"))
    {
        if (!data.CapacityQuantity.HasValue)
                ;
        else {
            context.JsonContext.WritePropertyUtil(w, "capacityQuantity", data.CapacityQuantity, context, false);
        }
    }    
    // Related objects come in pairs: the name ending in Model carries the whole object and the
    // plain name carries only its key. Each name is gated on its own, so the output may hold both,
    // either one, or neither.
    if (context.ShouldSerialize("capTypeConceptModel"))
    {
        // A null related object counts as not loaded. It is fetched only when the entity itself
        // has a key and the context asks for a forced load of this property name for that key.
        // Otherwise nothing is written under this name, even if CapTypeConceptKey is set.
        if (data.CapTypeConcept == null)
            {
            		// Not loaded concept - force load
			if (data.Key.HasValue && context.ShouldForceLoad("capTypeConceptModel", data.Key.Value)) {

					Model.DataTypes.Concept loadedValue = null;
					// The lookup uses CapTypeConceptKey, the key of the related concept, not the
					// container's own key. If it returns null, RegisterMissTarget records the
					// property name with the entity key, and nothing is written.
					loadedValue = context.JsonContext.LoadRelated<Model.DataTypes.Concept>(data.CapTypeConceptKey);
					// Loaded value != null
					if(loadedValue != null) {
						// The loaded concept is stored on the entity that was passed in, so
						// serializing changes the caller's object, and a later Serialize of the
						// same instance takes the already-loaded branch.
						data.CapTypeConcept = loadedValue;
						fetchForCaching = true;
				// Written only on the success branch. When the lookup finds nothing, the property
				// is left out of the output entirely.
				context.JsonContext.WritePropertyUtil (w, "capTypeConceptModel", data.CapTypeConcept, context, false);
				
					}
					else
						context.RegisterMissTarget ("capTypeConceptModel", data.Key.Value); 
						
			}

            }

        else {
            // An object already present on the entity is written as it is, with no forced-load
            // check and no effect on fetchForCaching.
            context.JsonContext.WritePropertyUtil(w, "capTypeConceptModel", data.CapTypeConcept, context, false);
        }
    }    
    // The key form is written from CapTypeConceptKey whether or not the model block above loaded
    // or wrote anything.
    if (context.ShouldSerialize("capTypeConcept"))
    {
        if (!data.CapTypeConceptKey.HasValue)
                ;
        else {
            context.JsonContext.WritePropertyUtil(w, "capTypeConcept", data.CapTypeConceptKey, context, false);
        }
    }    
    if (context.ShouldSerialize("diameterQuantity"))
    {
        if (!data.DiameterQuantity.HasValue)
                ;
        else {
            context.JsonContext.WritePropertyUtil(w, "diameterQuantity", data.DiameterQuantity, context, false);
        }
    }    
    if (context.ShouldSerialize("heightQuantity"))
    {
        if (!data.HeightQuantity.HasValue)
                ;
        else {
            context.JsonContext.WritePropertyUtil(w, "heightQuantity", data.HeightQuantity, context, false);
        }
    }    
    // Same load-on-demand rule as capTypeConceptModel: null means not loaded, and a forced load
    // requires the entity's own key.
    if (context.ShouldSerialize("separatorTypeConceptModel"))
    {
        if (data.SeparatorTypeConcept == null)
            {
            		// Not loaded concept - force load
			if (data.Key.HasValue && context.ShouldForceLoad("separatorTypeConceptModel", data.Key.Value)) {

					Model.DataTypes.Concept loadedValue = null;
					// Fetched by SeparatorTypeConceptKey. A null result registers a miss for
					// separatorTypeConceptModel instead of writing.
					loadedValue = context.JsonContext.LoadRelated<Model.DataTypes.Concept>(data.SeparatorTypeConceptKey);
					// Loaded value != null
					if(loadedValue != null) {
						// Assigned back onto the entity and flagged for caching before it is
						// written, so the cache receives the instance with this concept attached.
						data.SeparatorTypeConcept = loadedValue;
						fetchForCaching = true;
				context.JsonContext.WritePropertyUtil (w, "separatorTypeConceptModel", data.SeparatorTypeConcept, context, false);
				
					}
					else
						context.RegisterMissTarget ("separatorTypeConceptModel", data.Key.Value); 
						
			}

            }

        else {
            context.JsonContext.WritePropertyUtil(w, "separatorTypeConceptModel", data.SeparatorTypeConcept, context, false);
        }
    }    
    if (context.ShouldSerialize("separatorTypeConcept"))
    {
        if (!data.SeparatorTypeConceptKey.HasValue)
                ;
        else {
            context.JsonContext.WritePropertyUtil(w, "separatorTypeConcept", data.SeparatorTypeConceptKey, context, false);
        }
    }    
    // LotNumber is a reference type, so absence is tested against null. An empty string is not
    // null and is still written.
    if (context.ShouldSerialize("lotNumber"))
    {
        if (data.LotNumber == null)
                ;
        else {
            context.JsonContext.WritePropertyUtil(w, "lotNumber", data.LotNumber, context, false);
        }
    }    
    if (context.ShouldSerialize("expiryDate"))
    {
        if (!data.ExpiryDate.HasValue)
                ;
        else {
            context.JsonContext.WritePropertyUtil(w, "expiryDate", data.ExpiryDate, context, false);
        }
    }    
    // formConceptModel follows the same forced-load rule as the other concept properties.
    if (context.ShouldSerialize("formConceptModel"))
    {
        if (data.FormConcept == null)
            {
            		// Not loaded concept - force load
			if (data.Key.HasValue && context.ShouldForceLoad("formConceptModel", data.Key.Value)) {

					Model.DataTypes.Concept loadedValue = null;
					// Looked up by FormConceptKey; on a miss, the name formConceptModel is
					// registered with the entity key.
					loadedValue = context.JsonContext.LoadRelated<Model.DataTypes.Concept>(data.FormConceptKey);
					// Loaded value != null
					if(loadedValue != null) {
						data.FormConcept = loadedValue;
						fetchForCaching = true;
				context.JsonContext.WritePropertyUtil (w, "formConceptModel", data.FormConcept, context, false);
				
					}
					else
						context.RegisterMissTarget ("formConceptModel", data.Key.Value); 
						
			}

            }

        else {
            context.JsonContext.WritePropertyUtil(w, "formConceptModel", data.FormConcept, context, false);
        }
    }    
    if (context.ShouldSerialize("formConcept"))
    {
        if (!data.FormConceptKey.HasValue)
                ;
        else {
            context.JsonContext.WritePropertyUtil(w, "formConcept", data.FormConceptKey, context, false);
        }
    }    
    // IsAdministrative is a plain Boolean with no null state, so it is written whenever the
    // context allows it, including when it is false.
    if (context.ShouldSerialize("isAdministrative"))
    {
        context.JsonContext.WritePropertyUtil(w, "isAdministrative", data.IsAdministrative, context, false);
    }    
    if (context.ShouldSerialize("quantity"))
    {
        if (!data.Quantity.HasValue)
                ;
        else {
            context.JsonContext.WritePropertyUtil(w, "quantity", data.Quantity, context, false);
        }
    }    
    // quantityConceptModel is loaded on demand in the same way and keyed by QuantityConceptKey.
    if (context.ShouldSerialize("quantityConceptModel"))
    {
        if (data.QuantityConcept == null)
            {
            		// Not loaded concept - force load
			if (data.Key.HasValue && context.ShouldForceLoad("quantityConceptModel", data.Key.Value)) {

					Model.DataTypes.Concept loadedValue = null;
					// A successful lookup sets QuantityConcept on the entity and marks it for
					// caching; a null one only registers a miss.
					loadedValue = context.JsonContext.LoadRelated<Model.DataTypes.Concept>(data.QuantityConceptKey);
					// Loaded value != null
					if(loadedValue != null) {
						data.QuantityConcept = loadedValue;
						fetchForCaching = true;
				context.JsonContext.WritePropertyUtil (w, "quantityConceptModel", data.QuantityConcept, context, false);
				
					}
					else
						context.RegisterMissTarget ("quantityConceptModel", data.Key.Value); 
						
			}

            }

        else {
            context.JsonContext.WritePropertyUtil(w, "quantityConceptModel", data.QuantityConcept, context, false);
        }
    }    
    if (context.ShouldSerialize("quantityConcept"))
    {
        if (!data.QuantityConceptKey.HasValue)
                ;
        else {
            context.JsonContext.WritePropertyUtil(w, "quantityConcept", data.QuantityConceptKey, context, false);
        }
    }    
    // Collections treat null and empty alike as not loaded. A Container with an empty Addresses
    // list is handled the same as one with no list, and address is written only if a forced load
    // returns items.
    if (context.ShouldSerialize("address"))
    {
        if (data.Addresses == null || data.Addresses.Count == 0)
            {
            		// Not loaded collection - force load
			if (data.Key.HasValue && context.ShouldForceLoad("address", data.Key.Value)) {

					List<Model.Entities.EntityAddress> loadedValue = null;
					// Collections are loaded by the container's own key, data.Key.Value, not by a
					// related key, and the result is copied into a new List so it can be assigned
					// to the entity. Example: two stored addresses give Count 2, the list replaces
					// data.Addresses, the flag is set and the list is written.
					loadedValue = new List<Model.Entities.EntityAddress>(context.JsonContext.LoadCollection<Model.Entities.EntityAddress>(data.Key.Value));
					// Zero loaded items count as a miss. The entity keeps its original null or
					// empty list, RegisterMissTarget records address, and nothing is written.
					if(loadedValue.Count > 0) {
						data.Addresses = loadedValue;
						fetchForCaching = true;
				context.JsonContext.WritePropertyUtil (w, "address", data.Addresses, context, false);
				
					}
					else
						context.RegisterMissTarget ("address", data.Key.Value); 
						
			}

            }

        else {
            // A non-empty list already on the entity is written without any load attempt.
            context.JsonContext.WritePropertyUtil(w, "address", data.Addresses, context, false);
        }
    }    
    // classConceptModel uses the same null-means-unloaded rule.
    if (context.ShouldSerialize("classConceptModel"))
    {
        if (data.ClassConcept == null)
            {
            		// Not loaded concept - force load
			if (data.Key.HasValue && context.ShouldForceLoad("classConceptModel", data.Key.Value)) {

					Model.DataTypes.Concept loadedValue = null;
					// Looked up by ClassConceptKey rather than the container key.
					loadedValue = context.JsonContext.LoadRelated<Model.DataTypes.Concept>(data.ClassConceptKey);
					// Loaded value != null
					if(loadedValue != null) {
						data.ClassConcept = loadedValue;
						fetchForCaching = true;
				context.JsonContext.WritePropertyUtil (w, "classConceptModel", data.ClassConcept, context, false);
				
					}
					else
						context.RegisterMissTarget ("classConceptModel", data.Key.Value); 
						
			}

            }

        else {
            context.JsonContext.WritePropertyUtil(w, "classConceptModel", data.ClassConcept, context, false);
        }
    }    
    if (context.ShouldSerialize("classConcept"))
    {
        if (!data.ClassConceptKey.HasValue)
                ;
        else {
            context.JsonContext.WritePropertyUtil(w, "classConcept", data.ClassConceptKey, context, false);
        }
    }    
    // creationActModel follows the same pattern as the concept properties, but the related record
    // is an Act rather than a Concept.
    if (context.ShouldSerialize("creationActModel"))
    {
        if (data.CreationAct == null)
            {
            		// Not loaded act - force load
			if (data.Key.HasValue && context.ShouldForceLoad("creationActModel", data.Key.Value)) {

					Model.Acts.Act loadedValue = null;
					// The Act is looked up by CreationActKey. A null result registers
					// creationActModel as a miss.
					loadedValue = context.JsonContext.LoadRelated<Model.Acts.Act>(data.CreationActKey);
					// Loaded value != null
					if(loadedValue != null) {
						data.CreationAct = loadedValue;
						fetchForCaching = true;
				context.JsonContext.WritePropertyUtil (w, "creationActModel", data.CreationAct, context, false);
				
					}
					else
						context.RegisterMissTarget ("creationActModel", data.Key.Value); 
						
			}

            }

        else {
            context.JsonContext.WritePropertyUtil(w, "creationActModel", data.CreationAct, context, false);
        }
    }    
    if (context.ShouldSerialize("creationAct"))
    {
        if (!data.CreationActKey.HasValue)
                ;
        else {
            context.JsonContext.WritePropertyUtil(w, "creationAct", data.CreationActKey, context, false);
        }
    }    
    // determinerConceptModel is loaded on demand like the other concepts.
    if (context.ShouldSerialize("determinerConceptModel"))
    {
        if (data.DeterminerConcept == null)
            {
            		// Not loaded concept - force load
			if (data.Key.HasValue && context.ShouldForceLoad("determinerConceptModel", data.Key.Value)) {

					Model.DataTypes.Concept loadedValue = null;
					// Fetched by DeterminerConceptKey and stored on the entity when found.
					loadedValue = context.JsonContext.LoadRelated<Model.DataTypes.Concept>(data.DeterminerConceptKey);
					// Loaded value != null
					if(loadedValue != null) {
						data.DeterminerConcept = loadedValue;
						fetchForCaching = true;
				context.JsonContext.WritePropertyUtil (w, "determinerConceptModel", data.DeterminerConcept, context, false);
				
					}
					else
						context.RegisterMissTarget ("determinerConceptModel", data.Key.Value); 
						
			}

            }

        else {
            context.JsonContext.WritePropertyUtil(w, "determinerConceptModel", data.DeterminerConcept, context, false);
        }
    }    
    if (context.ShouldSerialize("determinerConcept"))
    {
        if (!data.DeterminerConceptKey.HasValue)
                ;
        else {
            context.JsonContext.WritePropertyUtil(w, "determinerConcept", data.DeterminerConceptKey, context, false);
        }
    }    
    // Extensions use the collection rule: null or empty triggers a possible forced load by the
    // container key.
    if (context.ShouldSerialize("extension"))
    {
        if (data.Extensions == null || data.Extensions.Count == 0)
            {
            		// Not loaded collection - force load
			if (data.Key.HasValue && context.ShouldForceLoad("extension", data.Key.Value)) {

					List<Model.DataTypes.EntityExtension> loadedValue = null;
					// The loaded extensions are copied into a new list; an empty result leaves
					// data.Extensions untouched.
					loadedValue = new List<Model.DataTypes.EntityExtension>(context.JsonContext.LoadCollection<Model.DataTypes.EntityExtension>(data.Key.Value));
					if(loadedValue.Count > 0) {
						data.Extensions = loadedValue;
						fetchForCaching = true;
				context.JsonContext.WritePropertyUtil (w, "extension", data.Extensions, context, false);
				
					}
					else
						context.RegisterMissTarget ("extension", data.Key.Value); 
						
			}

            }

        else {
            context.JsonContext.WritePropertyUtil(w, "extension", data.Extensions, context, false);
        }
    }    
    // Identifiers use the same collection rule as addresses and extensions.
    if (context.ShouldSerialize("identifier"))
    {
        if (data.Identifiers == null || data.Identifiers.Count == 0)
            {
            		// Not loaded collection - force load
			if (data.Key.HasValue && context.ShouldForceLoad("identifier", data.Key.Value)) {

					List<Model.DataTypes.EntityIdentifier> loadedValue = null;
					// Loaded by the container key; at least one identifier is needed before
					// anything is assigned or written.
					loadedValue = new List<Model.DataTypes.EntityIdentifier>(context.JsonContext.LoadCollection<Model.DataTypes.EntityIdentifier>(data.Key.Value));
					if(loadedValue.Count > 0) {
						data.Identifiers = loadedValue;
						fetchForCaching = true;
				context.JsonContext.WritePropertyUtil (w, "identifier", data.Identifiers, context, false);
				
					}
					else
						context.RegisterMissTarget ("identifier", data.Key.Value); 
						
			}

            }

        else {
            context.JsonContext.WritePropertyUtil(w, "identifier", data.Identifiers, context, false);
        }
    }    
    // Names are loaded on demand with the same collection rule.
    if (context.ShouldSerialize("name"))
    {
        if (data.Names == null || data.Names.Count == 0)
            {
            		// Not loaded collection - force load
			if (data.Key.HasValue && context.ShouldForceLoad("name", data.Key.Value)) {

					List<Model.Entities.EntityName> loadedValue = null;
					// An empty name result registers a miss for name instead of writing an empty
					// array.
					loadedValue = new List<Model.Entities.EntityName>(context.JsonContext.LoadCollection<Model.Entities.EntityName>(data.Key.Value));
					if(loadedValue.Count > 0) {
						data.Names = loadedValue;
						fetchForCaching = true;
				context.JsonContext.WritePropertyUtil (w, "name", data.Names, context, false);
				
					}
					else
						context.RegisterMissTarget ("name", data.Key.Value); 
						
			}

            }

        else {
            context.JsonContext.WritePropertyUtil(w, "name", data.Names, context, false);
        }
    }    
    // Notes follow the collection rule.
    if (context.ShouldSerialize("note"))
    {
        if (data.Notes == null || data.Notes.Count == 0)
            {
            		// Not loaded collection - force load
			if (data.Key.HasValue && context.ShouldForceLoad("note", data.Key.Value)) {

					List<Model.DataTypes.EntityNote> loadedValue = null;
					// Loaded by the container key into a fresh list.
					loadedValue = new List<Model.DataTypes.EntityNote>(context.JsonContext.LoadCollection<Model.DataTypes.EntityNote>(data.Key.Value));
					if(loadedValue.Count > 0) {
						data.Notes = loadedValue;
						fetchForCaching = true;
				context.JsonContext.WritePropertyUtil (w, "note", data.Notes, context, false);
				
					}
					else
						context.RegisterMissTarget ("note", data.Key.Value); 
						
			}

            }

        else {
            context.JsonContext.WritePropertyUtil(w, "note", data.Notes, context, false);
        }
    }    
    // Participations are loaded as ActParticipation records keyed by the container's own key.
    if (context.ShouldSerialize("participation"))
    {
        if (data.Participations == null || data.Participations.Count == 0)
            {
            		// Not loaded collection - force load
			if (data.Key.HasValue && context.ShouldForceLoad("participation", data.Key.Value)) {

					List<Model.Acts.ActParticipation> loadedValue = null;
					// A non-empty result replaces data.Participations and sets fetchForCaching.
					loadedValue = new List<Model.Acts.ActParticipation>(context.JsonContext.LoadCollection<Model.Acts.ActParticipation>(data.Key.Value));
					if(loadedValue.Count > 0) {
						data.Participations = loadedValue;
						fetchForCaching = true;
				context.JsonContext.WritePropertyUtil (w, "participation", data.Participations, context, false);
				
					}
					else
						context.RegisterMissTarget ("participation", data.Key.Value); 
						
			}

            }

        else {
            context.JsonContext.WritePropertyUtil(w, "participation", data.Participations, context, false);
        }
    }    
    // Relationships follow the same collection rule.
    if (context.ShouldSerialize("relationship"))
    {
        if (data.Relationships == null || data.Relationships.Count == 0)
            {
            		// Not loaded collection - force load
			if (data.Key.HasValue && context.ShouldForceLoad("relationship", data.Key.Value)) {

					List<Model.Entities.EntityRelationship> loadedValue = null;
					// Loaded by the container key; an empty result registers relationship as a
					// miss.
					loadedValue = new List<Model.Entities.EntityRelationship>(context.JsonContext.LoadCollection<Model.Entities.EntityRelationship>(data.Key.Value));
					if(loadedValue.Count > 0) {
						data.Relationships = loadedValue;
						fetchForCaching = true;
				context.JsonContext.WritePropertyUtil (w, "relationship", data.Relationships, context, false);
				
					}
					else
						context.RegisterMissTarget ("relationship", data.Key.Value); 
						
			}

            }

        else {
            context.JsonContext.WritePropertyUtil(w, "relationship", data.Relationships, context, false);
        }
    }    
    // statusConceptModel is loaded on demand when missing.
    if (context.ShouldSerialize("statusConceptModel"))
    {
        if (data.StatusConcept == null)
            {
            		// Not loaded concept - force load
			if (data.Key.HasValue && context.ShouldForceLoad("statusConceptModel", data.Key.Value)) {

					Model.DataTypes.Concept loadedValue = null;
					// Looked up by StatusConceptKey.
					loadedValue = context.JsonContext.LoadRelated<Model.DataTypes.Concept>(data.StatusConceptKey);
					// Loaded value != null
					if(loadedValue != null) {
						data.StatusConcept = loadedValue;
						fetchForCaching = true;
				context.JsonContext.WritePropertyUtil (w, "statusConceptModel", data.StatusConcept, context, false);
				
					}
					else
						context.RegisterMissTarget ("statusConceptModel", data.Key.Value); 
						
			}

            }

        else {
            context.JsonContext.WritePropertyUtil(w, "statusConceptModel", data.StatusConcept, context, false);
        }
    }    
    if (context.ShouldSerialize("statusConcept"))
    {
        if (!data.StatusConceptKey.HasValue)
                ;
        else {
            context.JsonContext.WritePropertyUtil(w, "statusConcept", data.StatusConceptKey, context, false);
        }
    }    
    // Tags follow the collection rule.
    if (context.ShouldSerialize("tag"))
    {
        if (data.Tags == null || data.Tags.Count == 0)
            {
            		// Not loaded collection - force load
			if (data.Key.HasValue && context.ShouldForceLoad("tag", data.Key.Value)) {

					List<Model.DataTypes.EntityTag> loadedValue = null;
					// Loaded by the container key; only a non-empty list is assigned and written.
					loadedValue = new List<Model.DataTypes.EntityTag>(context.JsonContext.LoadCollection<Model.DataTypes.EntityTag>(data.Key.Value));
					if(loadedValue.Count > 0) {
						data.Tags = loadedValue;
						fetchForCaching = true;
				context.JsonContext.WritePropertyUtil (w, "tag", data.Tags, context, false);
				
					}
					else
						context.RegisterMissTarget ("tag", data.Key.Value); 
						
			}

            }

        else {
            context.JsonContext.WritePropertyUtil(w, "tag", data.Tags, context, false);
        }
    }    
    // Telecoms follow the collection rule.
    if (context.ShouldSerialize("telecom"))
    {
        if (data.Telecoms == null || data.Telecoms.Count == 0)
            {
            		// Not loaded collection - force load
			if (data.Key.HasValue && context.ShouldForceLoad("telecom", data.Key.Value)) {

					List<Model.Entities.EntityTelecomAddress> loadedValue = null;
					// Loaded by the container key into a new list of telecom addresses.
					loadedValue = new List<Model.Entities.EntityTelecomAddress>(context.JsonContext.LoadCollection<Model.Entities.EntityTelecomAddress>(data.Key.Value));
					if(loadedValue.Count > 0) {
						data.Telecoms = loadedValue;
						fetchForCaching = true;
				context.JsonContext.WritePropertyUtil (w, "telecom", data.Telecoms, context, false);
				
					}
					else
						context.RegisterMissTarget ("telecom", data.Key.Value); 
						
			}

            }

        else {
            context.JsonContext.WritePropertyUtil(w, "telecom", data.Telecoms, context, false);
        }
    }    
    // Here the key form comes before the model form, unlike the other pairs, so template precedes
    // templateModel in the output when both are written.
    if (context.ShouldSerialize("template"))
    {
        if (!data.TemplateKey.HasValue)
                ;
        else {
            context.JsonContext.WritePropertyUtil(w, "template", data.TemplateKey, context, false);
        }
    }    
    if (context.ShouldSerialize("templateModel"))
    {
        // A null Template counts as not loaded and may be force-loaded like the concepts.
        if (data.Template == null)
            {
            		// Not loaded template - force load
			if (data.Key.HasValue && context.ShouldForceLoad("templateModel", data.Key.Value)) {

					Model.DataTypes.TemplateDefinition loadedValue = null;
					// Loaded as a TemplateDefinition by TemplateKey; a null result registers
					// templateModel as a miss.
					loadedValue = context.JsonContext.LoadRelated<Model.DataTypes.TemplateDefinition>(data.TemplateKey);
					// Loaded value != null
					if(loadedValue != null) {
						data.Template = loadedValue;
						fetchForCaching = true;
				context.JsonContext.WritePropertyUtil (w, "templateModel", data.Template, context, false);
				
					}
					else
						context.RegisterMissTarget ("templateModel", data.Key.Value); 
						
			}

            }

        else {
            context.JsonContext.WritePropertyUtil(w, "templateModel", data.Template, context, false);
        }
    }    
    // typeConceptModel is loaded on demand in the same way.
    if (context.ShouldSerialize("typeConceptModel"))
    {
        if (data.TypeConcept == null)
            {
            		// Not loaded concept - force load
			if (data.Key.HasValue && context.ShouldForceLoad("typeConceptModel", data.Key.Value)) {

					Model.DataTypes.Concept loadedValue = null;
					// Looked up by TypeConceptKey.
					loadedValue = context.JsonContext.LoadRelated<Model.DataTypes.Concept>(data.TypeConceptKey);
					// Loaded value != null
					if(loadedValue != null) {
						data.TypeConcept = loadedValue;
						fetchForCaching = true;
				context.JsonContext.WritePropertyUtil (w, "typeConceptModel", data.TypeConcept, context, false);
				
					}
					else
						context.RegisterMissTarget ("typeConceptModel", data.Key.Value); 
						
			}

            }

        else {
            context.JsonContext.WritePropertyUtil(w, "typeConceptModel", data.TypeConcept, context, false);
        }
    }    
    if (context.ShouldSerialize("typeConcept"))
    {
        if (!data.TypeConceptKey.HasValue)
                ;
        else {
            context.JsonContext.WritePropertyUtil(w, "typeConcept", data.TypeConceptKey, context, false);
        }
    }    
    // The version fields are plain keys and numbers with no model forms, so they are never loaded,
    // only written when present.
    if (context.ShouldSerialize("previousVersion"))
    {
        if (!data.PreviousVersionKey.HasValue)
                ;
        else {
            context.JsonContext.WritePropertyUtil(w, "previousVersion", data.PreviousVersionKey, context, false);
        }
    }    
    if (context.ShouldSerialize("version"))
    {
        if (!data.VersionKey.HasValue)
                ;
        else {
            context.JsonContext.WritePropertyUtil(w, "version", data.VersionKey, context, false);
        }
    }    
    if (context.ShouldSerialize("sequence"))
    {
        if (!data.VersionSequence.HasValue)
                ;
        else {
            context.JsonContext.WritePropertyUtil(w, "sequence", data.VersionSequence, context, false);
        }
    }    
    // CreationTime is a non-nullable DateTimeOffset, so creationTimeModel is written whenever
    // allowed. creationTime below carries CreationTimeXml instead and is skipped when that string
    // is null.
    if (context.ShouldSerialize("creationTimeModel"))
    {
        context.JsonContext.WritePropertyUtil(w, "creationTimeModel", data.CreationTime, context, false);
    }    
    if (context.ShouldSerialize("creationTime"))
    {
        if (data.CreationTimeXml == null)
                ;
        else {
            context.JsonContext.WritePropertyUtil(w, "creationTime", data.CreationTimeXml, context, false);
        }
    }    
    // ObsoletionTime is nullable, so obsoletionTimeModel is skipped for an entity that has none.
    if (context.ShouldSerialize("obsoletionTimeModel"))
    {
        if (!data.ObsoletionTime.HasValue)
                ;
        else {
            context.JsonContext.WritePropertyUtil(w, "obsoletionTimeModel", data.ObsoletionTime, context, false);
        }
    }    
    if (context.ShouldSerialize("obsoletionTime"))
    {
        if (data.ObsoletionTimeXml == null)
                ;
        else {
            context.JsonContext.WritePropertyUtil(w, "obsoletionTime", data.ObsoletionTimeXml, context, false);
        }
    }    
    // Only the keys of the creating and obsoleting users are written. The createdByModel and
    // obsoletedByModel names that Deserialize accepts are not produced here.
    if (context.ShouldSerialize("createdBy"))
    {
        if (!data.CreatedByKey.HasValue)
                ;
        else {
            context.JsonContext.WritePropertyUtil(w, "createdBy", data.CreatedByKey, context, false);
        }
    }    
    if (context.ShouldSerialize("obsoletedBy"))
    {
        if (!data.ObsoletedByKey.HasValue)
                ;
        else {
            context.JsonContext.WritePropertyUtil(w, "obsoletedBy", data.ObsoletedByKey, context, false);
        }
    }    
    // id is written last. The same data.Key gates every forced load above, so an entity without a
    // key never loads related data during serialization.
    if (context.ShouldSerialize("id"))
    {
        if (!data.Key.HasValue)
                ;
        else {
            context.JsonContext.WritePropertyUtil(w, "id", data.Key, context, false);
        }
    }        // Fetched for caching?
            // The cache is fed only when this call loaded something, LoadState is not None, and
            // both Key and VersionKey are set. GetService can yield null when no caching service
            // is registered, and the null-conditional call then does nothing. The instance added
            // is the one just written, with its loaded properties attached.
            if (fetchForCaching && data.LoadState != LoadState.None && data.Key.HasValue && data.VersionKey.HasValue)
                    ((IDataCachingService)ApplicationServiceContext.Current.GetService(typeof(IDataCachingService)))?.Add(data);
            
        }

        /// <summary>
        /// Deserialize the data
        /// </summary>
        public Object Deserialize (Newtonsoft.Json.JsonReader r, Type asType, JsonSerializationContext context)
		{
			// Keep record of ourselves
			var data = new Model.Entities.Container ();


			// initial depth
			int depth = r.Depth;

			// depth is the Depth at which this object's closing brace will be seen. On a
			// StartObject token that is the current depth. Otherwise the reader is taken to be
			// inside the object already, one level deeper, so one is subtracted. Example: if the
			// reader is on the $type value of an object opened at depth 0, r.Depth is 1 and depth
			// becomes 0.
			if (r.TokenType != JsonToken.StartObject)
				depth--;
			
			// Each pass handles one property name with its value, or this object's closing brace.
			// Skip moves past a whole unrecognised value, including any nested object or array.
			while (r.Read ())
			{
				
				// Only property names and the closing brace at the recorded depth are expected
				// here. Any other token, including an EndObject at a different depth, raises a
				// JsonSerializationException. Unknown property names are skipped rather than
				// rejected.
				if (r.TokenType == JsonToken.PropertyName)
				{
					// Read past the name of the element
                if("id".Equals(r.Value)) {
						// Moves from the property name onto its value before reading it. Each
						// value is read through a child context that carries the property name,
						// the instance being filled and the parent context. A null result leaves
						// the property at its default.
						r.Read ();
						var val = context.JsonContext.ReadElementUtil (r, typeof(Guid?), new JsonSerializationContext ("id", context.JsonContext, data, context));
						if(val != null)
							data.Key = (Guid?)val;
						
						}
						
					else if("obsoletedBy".Equals(r.Value)) {
						// obsoletedBy fills only the key; the full user arrives, if at all, under
						// obsoletedByModel.
						r.Read ();
						var val = context.JsonContext.ReadElementUtil (r, typeof(Guid?), new JsonSerializationContext ("obsoletedBy", context.JsonContext, data, context));
						if(val != null)
							data.ObsoletedByKey = (Guid?)val;
						
						}
						
					else if("createdBy".Equals(r.Value)) {
						r.Read ();
						var val = context.JsonContext.ReadElementUtil (r, typeof(Guid?), new JsonSerializationContext ("createdBy", context.JsonContext, data, context));
						if(val != null)
							data.CreatedByKey = (Guid?)val;
						
						}
						
					else if("obsoletedByModel".Equals(r.Value)) {
						r.Read ();
						// obsoletedByModel and createdByModel fill SecurityUser objects rather
						// than keys, and they are set independently of the matching key
						// properties.
						var val = context.JsonContext.ReadElementUtil (r, typeof(Model.Security.SecurityUser), new JsonSerializationContext ("obsoletedByModel", context.JsonContext, data, context));
						if(val != null)
							data.ObsoletedBy = (Model.Security.SecurityUser)val;
						
						}
						
					else if("createdByModel".Equals(r.Value)) {
						r.Read ();
						var val = context.JsonContext.ReadElementUtil (r, typeof(Model.Security.SecurityUser), new JsonSerializationContext ("createdByModel", context.JsonContext, data, context));
						if(val != null)
							data.CreatedBy = (Model.Security.SecurityUser)val;
						
						}
						
					else if("obsoletionTime".Equals(r.Value)) {
						r.Read ();
						// The Xml time forms are requested as System.String and stored as the
						// string that is returned.
						var val = context.JsonContext.ReadElementUtil (r, typeof(System.String), new JsonSerializationContext ("obsoletionTime", context.JsonContext, data, context));
						if(val != null)
							data.ObsoletionTimeXml = (System.String)val;
						
						}
						
					else if("obsoletionTimeModel".Equals(r.Value)) {
						r.Read ();
						// obsoletionTimeModel is requested as a nullable DateTimeOffset and stored
						// in ObsoletionTime.
						var val = context.JsonContext.ReadElementUtil (r, typeof(System.DateTimeOffset?), new JsonSerializationContext ("obsoletionTimeModel", context.JsonContext, data, context));
						if(val != null)
							data.ObsoletionTime = (System.DateTimeOffset?)val;
						
						}
						
					else if("creationTime".Equals(r.Value)) {
						r.Read ();
						var val = context.JsonContext.ReadElementUtil (r, typeof(System.String), new JsonSerializationContext ("creationTime", context.JsonContext, data, context));
						if(val != null)
							data.CreationTimeXml = (System.String)val;
						
						}
						
					else if("creationTimeModel".Equals(r.Value)) {
						r.Read ();
						// Requested as a non-nullable DateTimeOffset. A null result keeps the
						// value the new Container already holds.
						var val = context.JsonContext.ReadElementUtil (r, typeof(System.DateTimeOffset), new JsonSerializationContext ("creationTimeModel", context.JsonContext, data, context));
						if(val != null)
							data.CreationTime = (System.DateTimeOffset)val;
						
						}
						
					else if("sequence".Equals(r.Value)) {
						r.Read ();
						// sequence is read as a nullable Decimal into VersionSequence.
						var val = context.JsonContext.ReadElementUtil (r, typeof(System.Decimal?), new JsonSerializationContext ("sequence", context.JsonContext, data, context));
						if(val != null)
							data.VersionSequence = (System.Decimal?)val;
						
						}
						
					else if("version".Equals(r.Value)) {
						r.Read ();
						var val = context.JsonContext.ReadElementUtil (r, typeof(Guid?), new JsonSerializationContext ("version", context.JsonContext, data, context));
						if(val != null)
							data.VersionKey = (Guid?)val;
						
						}
						
					else if("previousVersion".Equals(r.Value)) {
						r.Read ();
						var val = context.JsonContext.ReadElementUtil (r, typeof(Guid?), new JsonSerializationContext ("previousVersion", context.JsonContext, data, context));
						if(val != null)
							data.PreviousVersionKey = (Guid?)val;
						
						}
						
					else if("typeConcept".Equals(r.Value)) {
						r.Read ();
						// Key properties are read as nullable Guids.
						var val = context.JsonContext.ReadElementUtil (r, typeof(Guid?), new JsonSerializationContext ("typeConcept", context.JsonContext, data, context));
						if(val != null)
							data.TypeConceptKey = (Guid?)val;
						
						}
						
					else if("typeConceptModel".Equals(r.Value)) {
						r.Read ();
						// Model properties are read as whole objects of their declared type and
						// set directly. They are not checked against the matching key, so the
						// input can set the two to disagree.
						var val = context.JsonContext.ReadElementUtil (r, typeof(Model.DataTypes.Concept), new JsonSerializationContext ("typeConceptModel", context.JsonContext, data, context));
						if(val != null)
							data.TypeConcept = (Model.DataTypes.Concept)val;
						
						}
						
					else if("templateModel".Equals(r.Value)) {
						r.Read ();
						// templateModel is read as a TemplateDefinition and set on Template.
						var val = context.JsonContext.ReadElementUtil (r, typeof(Model.DataTypes.TemplateDefinition), new JsonSerializationContext ("templateModel", context.JsonContext, data, context));
						if(val != null)
							data.Template = (Model.DataTypes.TemplateDefinition)val;
						
						}
						
					else if("template".Equals(r.Value)) {
						r.Read ();
						var val = context.JsonContext.ReadElementUtil (r, typeof(Guid?), new JsonSerializationContext ("template", context.JsonContext, data, context));
						if(val != null)
							data.TemplateKey = (Guid?)val;
						
						}
						
					else if("telecom".Equals(r.Value)) {
						r.Read ();
						// Collection properties are requested as a List of the element type and
						// cast to that list before being assigned to the entity.
						var val = context.JsonContext.ReadElementUtil (r, typeof(List<Model.Entities.EntityTelecomAddress>), new JsonSerializationContext ("telecom", context.JsonContext, data, context));
						if(val != null)
							data.Telecoms = (List<Model.Entities.EntityTelecomAddress>)val;
						
						}
						
					else if("tag".Equals(r.Value)) {
						r.Read ();
						var val = context.JsonContext.ReadElementUtil (r, typeof(List<Model.DataTypes.EntityTag>), new JsonSerializationContext ("tag", context.JsonContext, data, context));
						if(val != null)
							data.Tags = (List<Model.DataTypes.EntityTag>)val;
						
						}
						
					else if("statusConcept".Equals(r.Value)) {
						r.Read ();
						var val = context.JsonContext.ReadElementUtil (r, typeof(Guid?), new JsonSerializationContext ("statusConcept", context.JsonContext, data, context));
						if(val != null)
							data.StatusConceptKey = (Guid?)val;
						
						}
						
					else if("statusConceptModel".Equals(r.Value)) {
						r.Read ();
						var val = context.JsonContext.ReadElementUtil (r, typeof(Model.DataTypes.Concept), new JsonSerializationContext ("statusConceptModel", context.JsonContext, data, context));
						if(val != null)
							data.StatusConcept = (Model.DataTypes.Concept)val;
						
						}
						
					else if("relationship".Equals(r.Value)) {
						r.Read ();
						var val = context.JsonContext.ReadElementUtil (r, typeof(List<Model.Entities.EntityRelationship>), new JsonSerializationContext ("relationship", context.JsonContext, data, context));
						if(val != null)
							data.Relationships = (List<Model.Entities.EntityRelationship>)val;
						
						}
						
					else if("participation".Equals(r.Value)) {
						r.Read ();
						var val = context.JsonContext.ReadElementUtil (r, typeof(List<Model.Acts.ActParticipation>), new JsonSerializationContext ("participation", context.JsonContext, data, context));
						if(val != null)
							data.Participations = (List<Model.Acts.ActParticipation>)val;
						
						}
						
					else if("note".Equals(r.Value)) {
						r.Read ();
						var val = context.JsonContext.ReadElementUtil (r, typeof(List<Model.DataTypes.EntityNote>), new JsonSerializationContext ("note", context.JsonContext, data, context));
						if(val != null)
							data.Notes = (List<Model.DataTypes.EntityNote>)val;
						
						}
						
					else if("name".Equals(r.Value)) {
						r.Read ();
						var val = context.JsonContext.ReadElementUtil (r, typeof(List<Model.Entities.EntityName>), new JsonSerializationContext ("name", context.JsonContext, data, context));
						if(val != null)
							data.Names = (List<Model.Entities.EntityName>)val;
						
						}
						
					else if("identifier".Equals(r.Value)) {
						r.Read ();
						var val = context.JsonContext.ReadElementUtil (r, typeof(List<Model.DataTypes.EntityIdentifier>), new JsonSerializationContext ("identifier", context.JsonContext, data, context));
						if(val != null)
							data.Identifiers = (List<Model.DataTypes.EntityIdentifier>)val;
						
						}
						
					else if("extension".Equals(r.Value)) {
						r.Read ();
						var val = context.JsonContext.ReadElementUtil (r, typeof(List<Model.DataTypes.EntityExtension>), new JsonSerializationContext ("extension", context.JsonContext, data, context));
						if(val != null)
							data.Extensions = (List<Model.DataTypes.EntityExtension>)val;
						
						}
						
					else if("determinerConcept".Equals(r.Value)) {
						r.Read ();
						var val = context.JsonContext.ReadElementUtil (r, typeof(Guid?), new JsonSerializationContext ("determinerConcept", context.JsonContext, data, context));
						if(val != null)
							data.DeterminerConceptKey = (Guid?)val;
						
						}
						
					else if("determinerConceptModel".Equals(r.Value)) {
						r.Read ();
						var val = context.JsonContext.ReadElementUtil (r, typeof(Model.DataTypes.Concept), new JsonSerializationContext ("determinerConceptModel", context.JsonContext, data, context));
						if(val != null)
							data.DeterminerConcept = (Model.DataTypes.Concept)val;
						
						}
						
					else if("creationAct".Equals(r.Value)) {
						r.Read ();
						var val = context.JsonContext.ReadElementUtil (r, typeof(Guid?), new JsonSerializationContext ("creationAct", context.JsonContext, data, context));
						if(val != null)
							data.CreationActKey = (Guid?)val;
						
						}
						
					else if("creationActModel".Equals(r.Value)) {
						r.Read ();
						var val = context.JsonContext.ReadElementUtil (r, typeof(Model.Acts.Act), new JsonSerializationContext ("creationActModel", context.JsonContext, data, context));
						if(val != null)
							data.CreationAct = (Model.Acts.Act)val;
						
						}
						
					else if("classConcept".Equals(r.Value)) {
						r.Read ();
						var val = context.JsonContext.ReadElementUtil (r, typeof(Guid?), new JsonSerializationContext ("classConcept", context.JsonContext, data, context));
						if(val != null)
							data.ClassConceptKey = (Guid?)val;
						
						}
						
					else if("classConceptModel".Equals(r.Value)) {
						r.Read ();
						var val = context.JsonContext.ReadElementUtil (r, typeof(Model.DataTypes.Concept), new JsonSerializationContext ("classConceptModel", context.JsonContext, data, context));
						if(val != null)
							data.ClassConcept = (Model.DataTypes.Concept)val;
						
						}
						
					else if("address".Equals(r.Value)) {
						r.Read ();
						// address is read as a list of EntityAddress and assigned to Addresses.
						var val = context.JsonContext.ReadElementUtil (r, typeof(List<Model.Entities.EntityAddress>), new JsonSerializationContext ("address", context.JsonContext, data, context));
						if(val != null)
							data.Addresses = (List<Model.Entities.EntityAddress>)val;
						
						}
						
					else if("quantityConcept".Equals(r.Value)) {
						r.Read ();
						var val = context.JsonContext.ReadElementUtil (r, typeof(Guid?), new JsonSerializationContext ("quantityConcept", context.JsonContext, data, context));
						if(val != null)
							data.QuantityConceptKey = (Guid?)val;
						
						}
						
					else if("quantityConceptModel".Equals(r.Value)) {
						r.Read ();
						var val = context.JsonContext.ReadElementUtil (r, typeof(Model.DataTypes.Concept), new JsonSerializationContext ("quantityConceptModel", context.JsonContext, data, context));
						if(val != null)
							data.QuantityConcept = (Model.DataTypes.Concept)val;
						
						}
						
					else if("quantity".Equals(r.Value)) {
						r.Read ();
						// quantity is read as a nullable Decimal.
						var val = context.JsonContext.ReadElementUtil (r, typeof(Decimal?), new JsonSerializationContext ("quantity", context.JsonContext, data, context));
						if(val != null)
							data.Quantity = (Decimal?)val;
						
						}
						
					else if("isAdministrative".Equals(r.Value)) {
						r.Read ();
						// isAdministrative is requested as a non-nullable Boolean; a null result
						// leaves the property at its default.
						var val = context.JsonContext.ReadElementUtil (r, typeof(Boolean), new JsonSerializationContext ("isAdministrative", context.JsonContext, data, context));
						if(val != null)
							data.IsAdministrative = (Boolean)val;
						
						}
						
					else if("formConcept".Equals(r.Value)) {
						r.Read ();
						var val = context.JsonContext.ReadElementUtil (r, typeof(Guid?), new JsonSerializationContext ("formConcept", context.JsonContext, data, context));
						if(val != null)
							data.FormConceptKey = (Guid?)val;
						
						}
						
					else if("formConceptModel".Equals(r.Value)) {
						r.Read ();
						var val = context.JsonContext.ReadElementUtil (r, typeof(Model.DataTypes.Concept), new JsonSerializationContext ("formConceptModel", context.JsonContext, data, context));
						if(val != null)
							data.FormConcept = (Model.DataTypes.Concept)val;
						
						}
						
					else if("expiryDate".Equals(r.Value)) {
						r.Read ();
						// expiryDate is requested as a nullable DateTime, unlike the time fields,
						// which use DateTimeOffset.
						var val = context.JsonContext.ReadElementUtil (r, typeof(System.DateTime?), new JsonSerializationContext ("expiryDate", context.JsonContext, data, context));
						if(val != null)
							data.ExpiryDate = (System.DateTime?)val;
						
						}
						
					else if("lotNumber".Equals(r.Value)) {
						r.Read ();
						// lotNumber is stored as the returned string; a null result leaves
						// LotNumber unset.
						var val = context.JsonContext.ReadElementUtil (r, typeof(System.String), new JsonSerializationContext ("lotNumber", context.JsonContext, data, context));
						if(val != null)
							data.LotNumber = (System.String)val;
						
						}
						
					else if("separatorTypeConcept".Equals(r.Value)) {
						r.Read ();
						var val = context.JsonContext.ReadElementUtil (r, typeof(Guid?), new JsonSerializationContext ("separatorTypeConcept", context.JsonContext, data, context));
						if(val != null)
							data.SeparatorTypeConceptKey = (Guid?)val;
						
						}
						
					else if("separatorTypeConceptModel".Equals(r.Value)) {
						r.Read ();
						var val = context.JsonContext.ReadElementUtil (r, typeof(Model.DataTypes.Concept), new JsonSerializationContext ("separatorTypeConceptModel", context.JsonContext, data, context));
						if(val != null)
							data.SeparatorTypeConcept = (Model.DataTypes.Concept)val;
						
						}
						
					else if("heightQuantity".Equals(r.Value)) {
						r.Read ();
						var val = context.JsonContext.ReadElementUtil (r, typeof(Decimal?), new JsonSerializationContext ("heightQuantity", context.JsonContext, data, context));
						if(val != null)
							data.HeightQuantity = (Decimal?)val;
						
						}
						
					else if("diameterQuantity".Equals(r.Value)) {
						r.Read ();
						var val = context.JsonContext.ReadElementUtil (r, typeof(Decimal?), new JsonSerializationContext ("diameterQuantity", context.JsonContext, data, context));
						if(val != null)
							data.DiameterQuantity = (Decimal?)val;
						
						}
						
					else if("capTypeConcept".Equals(r.Value)) {
						r.Read ();
						var val = context.JsonContext.ReadElementUtil (r, typeof(Guid?), new JsonSerializationContext ("capTypeConcept", context.JsonContext, data, context));
						if(val != null)
							data.CapTypeConceptKey = (Guid?)val;
						
						}
						
					else if("capTypeConceptModel".Equals(r.Value)) {
						r.Read ();
						var val = context.JsonContext.ReadElementUtil (r, typeof(Model.DataTypes.Concept), new JsonSerializationContext ("capTypeConceptModel", context.JsonContext, data, context));
						if(val != null)
							data.CapTypeConcept = (Model.DataTypes.Concept)val;
						
						}
						
					else if("capacityQuantity".Equals(r.Value)) {
						r.Read ();
						var val = context.JsonContext.ReadElementUtil (r, typeof(Decimal?), new JsonSerializationContext ("capacityQuantity", context.JsonContext, data, context));
						if(val != null)
							data.CapacityQuantity = (Decimal?)val;
						
						}
						
					else if("bottomDeltaQuantity".Equals(r.Value)) {
						r.Read ();
						var val = context.JsonContext.ReadElementUtil (r, typeof(Decimal?), new JsonSerializationContext ("bottomDeltaQuantity", context.JsonContext, data, context));
						if(val != null)
							data.BottomDeltaQuantity = (Decimal?)val;
						
						}
						
					else if("barrierDeltaQuantity".Equals(r.Value)) {
						r.Read ();
						// barrierDeltaQuantity is the last named property; any other name falls
						// through to the $type check and then to Skip.
						var val = context.JsonContext.ReadElementUtil (r, typeof(Decimal?), new JsonSerializationContext ("barrierDeltaQuantity", context.JsonContext, data, context));
						if(val != null)
							data.BarrierDeltaQuantity = (Decimal?)val;
						
						}
						
                    else if(r.Value?.Equals("$type") == true)
						{
							// The $type string is read with ReadAsString, which also moves the
							// reader onto that value, and it is bound through the model
							// serialization binder together with a fixed assembly name.
							System.Type objType = m_binder.BindToType ("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString ());
							// When the name binds to Container itself, nothing else happens and
							// reading carries on in this method with the next token.
							if (objType != typeof(Core.Model.Entities.Container))
							{
								// Otherwise the formatter for the bound type reads the rest of
								// this object from the current reader position. Because the reader
								// is on the $type value rather than a StartObject, that
								// formatter's depth adjustment points at this object's closing
								// brace. The cast requires the bound type to be a Container or a
								// subclass.
								var retVal = (Model.Entities.Container)context.JsonContext.GetFormatter (objType).Deserialize (r, objType, context);
								// CopyObjectData is called on the result with the partly filled
								// data and true. Properties read before $type exist only in data,
								// since the other formatter starts reading after them.
								retVal.CopyObjectData (data, true);
								// The object from the other formatter is returned in place of
								// data.
								return retVal;
							}
						}
						else
							//Jump past
							r.Skip ();

						
				}
				else if (r.TokenType == JsonToken.EndObject && r.Depth == depth) // reach end obj
					return data;
				else
                    throw new JsonSerializationException ("JSON in invalid state");

					
			}
			// Reached only if the reader runs out of tokens before the closing brace; the partly
			// filled instance is then returned without an error.
			return data;
		
		}

		/// <summary>
		/// Returns null for any input, so no simple-value conversion exists for Container.
		/// </summary>
		public object FromSimpleValue (object o)
		{
			return null;
		}

		/// <summary>
		/// Returns null for any input, matching FromSimpleValue.
		/// </summary>
		public object GetSimpleValue (object o)
		{
			return null;
		}
	}
}
