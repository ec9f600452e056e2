/*
 * Converts ManufacturedMaterial entities to and from view-model JSON, using the
 * JsonSerializationContext the caller supplies. Serialize writes one property per field the
 * context allows. A related object goes out as its stored key under one name and as the full
 * object under a "Model" name, loaded on demand when missing. Anything it loads is stored back on
 * the instance, and when that happened the instance is offered to the data caching service.
 * Deserialize reads tokens until the object's own closing brace, fills a fresh instance by
 * property name, and hands off to another formatter when a $type property names a different type.
 */
namespace ObveLor.Core.Model.Json.Formatter
{
    using Newtonsoft.Json;
    using ObveLor.Core.Applets.ViewModel;
    using ObveLor.Core.Applets.ViewModel.Json;
    using ObveLor.Core.Diagnostics;
    using ObveLor.Core.Model;
    using ObveLor.Core.Model.Acts;
    using ObveLor.Core.Model.Collection;
    using ObveLor.Core.Model.Constants;
    using ObveLor.Core.Model.DataTypes;
    using ObveLor.Core.Model.Entities;
    using ObveLor.Core.Model.Serialization;
    using ObveLor.Core.Services;
    using ObveLor.Core.Model.Security;
    using System;
    using System.Linq;
    using System.Linq.Expressions;
    
    public class ManufacturedMaterialViewModelSerializer: ObveLor.Core.Applets.ViewModel.Json.IJsonViewModelTypeFormatter
	{   
		/// <summary>
		/// Resolves the type name read from a $type property in Deserialize; Serialize never uses
		/// it.
		/// </summary>
		private ModelSerializationBinder m_binder = new ModelSerializationBinder();

		/// <summary>
		/// Receives the trace of a failed cast in Serialize before that failure is rethrown as an
		/// ArgumentException.
		/// </summary>
		private Tracer m_tracer = Tracer.GetTracer(typeof(ManufacturedMaterialViewModelSerializer));

		/// <summary>
		/// Reports ManufacturedMaterial as the type this formatter handles. A subtype named by
		/// $type during Deserialize is handled by whatever formatter
		/// context.JsonContext.GetFormatter returns for it.
		/// </summary>
		public System.Type HandlesType { get { return typeof(ManufacturedMaterial); } }

		/// <summary>
		/// Writes only property name and value pairs through context.JsonContext.WritePropertyUtil,
		/// never the surrounding braces, so the caller must open the object on w before calling and
		/// close it afterwards. Properties come out in the fixed order of the blocks below, from
		/// lotNumber first to id last. A property is left out when the context filters its name or
		/// when its value is null. The instance passed in can be changed, because related objects
		/// and collections loaded here are assigned onto it.
		/// </summary>
		public void Serialize(Newtonsoft.Json.JsonWriter w, IdentifiedData o, ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext context)
		{
            // A null instance is rejected before anything is written. Otherwise the cast would
            // pass null through and the first property read would fail with a
            // NullReferenceException instead.
            if (o == null)
                throw new ArgumentNullException("o");

            var instance = default(ManufacturedMaterial);
            // Casting an IdentifiedData that is not a ManufacturedMaterial throws. That failure is
            // traced, then rethrown as an ArgumentException naming both the actual and the
            // expected type, so callers see an argument error rather than an InvalidCastException.
            try
            {
                instance = (ManufacturedMaterial)o;
            }
            catch (Exception e)
            {
                this.m_tracer.TraceError("Casting Error: {0}", e);
                throw new ArgumentException(string.Format("Invalid type {0} provided, expected {1}", o.GetType(), typeof(ManufacturedMaterial)));
            }

            // Set by any block below that loads a missing relation or collection, and read only by
            // the caching step at the end. It stays false when every value written was already on
            // the instance.
            bool forceLoad = false;
			// Plain value properties like this one share one rule: the value is written when the
			// context allows the name and the value is not null. Otherwise the property is omitted
			// entirely rather than written as a JSON null, so a reader cannot tell absent from
			// null.
			if(context.ShouldSerialize(@"lotNumber"))
			{
				if(instance.LotNumber == null)
				{
					
				}
				else
				{
				context.JsonContext.WritePropertyUtil(w, @"lotNumber", instance.LotNumber, context, false);

				}
			}
			// ExpiryDate is written as its DateTime value; Deserialize reads it back as a nullable
			// DateTime, not a DateTimeOffset.
			if(context.ShouldSerialize(@"expiryDate"))
			{
				if(instance.ExpiryDate == null)
				{
					
				}
				else
				{
				context.JsonContext.WritePropertyUtil(w, @"expiryDate", instance.ExpiryDate, context, false);

				}
			}
			// Related objects come in pairs: this "Model" name carries the full Concept, and
			// "formConcept" below carries only its key. When the concept is not attached, it is
			// loaded only if the instance has a Key and the context asks for a forced load of this
			// property for that Key. Otherwise nothing is written under this name.
			if(context.ShouldSerialize(@"formConceptModel"))
			{
				if(instance.FormConcept == null)
				{
					if(instance.Key.HasValue && context.ShouldForceLoad("formConceptModel", instance.Key.Value))
					{
						var propertyValue = default(ObveLor.Core.Model.DataTypes.Concept);
						// The lookup uses FormConceptKey, the foreign key, while the force-load
						// decision and any recorded miss use the instance's own Key. A concept
						// that is found is assigned onto the instance before being written, so the
						// caching step at the end sees the enriched object.
						propertyValue = context.JsonContext.LoadRelated<Concept>(instance.FormConceptKey);
						// When the lookup returns null, nothing is written and the context records
						// a miss under the property name and this instance's Key.
						if(propertyValue != null) {
						    instance.FormConcept = propertyValue;
						    forceLoad = true;
						 	context.JsonContext.WritePropertyUtil(w, @"formConceptModel", instance.FormConcept, context, false);

						}else
						    context.RegisterMissTarget("formConceptModel", instance.Key.Value);
					}
					
				}
				else
				{
				// A concept already attached is written as it stands, without asking
				// ShouldForceLoad and without setting forceLoad, so it never triggers caching on
				// its own.
				context.JsonContext.WritePropertyUtil(w, @"formConceptModel", instance.FormConcept, context, false);

				}
			}
			// The key is written independently of formConceptModel. Depending on which names the
			// context allows, the output can carry the key alone, the object alone, or both.
			if(context.ShouldSerialize(@"formConcept"))
			{
				if(instance.FormConceptKey == null)
				{
					
				}
				else
				{
				context.JsonContext.WritePropertyUtil(w, @"formConcept", instance.FormConceptKey, context, false);

				}
			}
			if(context.ShouldSerialize(@"isAdministrative"))
			{
				if(instance.IsAdministrative == null)
				{
					
				}
				else
				{
				context.JsonContext.WritePropertyUtil(w, @"isAdministrative", instance.IsAdministrative, context, false);

				}
			}
			// Quantity is a nullable decimal and is omitted when it has no value; its unit concept
			// follows as its own key and model pair.
			if(context.ShouldSerialize(@"quantity"))
			{
				if(instance.Quantity == null)
				{
					
				}
				else
				{
				context.JsonContext.WritePropertyUtil(w, @"quantity", instance.Quantity, context, false);

				}
			}
			// Same load-on-demand path as formConceptModel, but the foreign key for the lookup is
			// QuantityConceptKey.
			if(context.ShouldSerialize(@"quantityConceptModel"))
			{
				if(instance.QuantityConcept == null)
				{
					if(instance.Key.HasValue && context.ShouldForceLoad("quantityConceptModel", instance.Key.Value))
					{
						var propertyValue = default(ObveLor.Core.Model.DataTypes.Concept);
						propertyValue = context.JsonContext.LoadRelated<Concept>(instance.QuantityConceptKey);
						if(propertyValue != null) {
						    instance.QuantityConcept = propertyValue;
						    forceLoad = true;
						 	context.JsonContext.WritePropertyUtil(w, @"quantityConceptModel", instance.QuantityConcept, context, false);

						}else
						    context.RegisterMissTarget("quantityConceptModel", instance.Key.Value);
					}
					
				}
				else
				{
				context.JsonContext.WritePropertyUtil(w, @"quantityConceptModel", instance.QuantityConcept, context, false);

				}
			}
			if(context.ShouldSerialize(@"quantityConcept"))
			{
				if(instance.QuantityConceptKey == null)
				{
					
				}
				else
				{
				context.JsonContext.WritePropertyUtil(w, @"quantityConcept", instance.QuantityConceptKey, context, false);

				}
			}
			// Collections treat null and empty alike as not loaded. Loading passes the instance's
			// own Key to LoadCollection rather than a foreign key, and still needs a Key and a
			// forced-load request for the "address" name.
			if(context.ShouldSerialize(@"address"))
			{
				if(instance.Addresses == null || instance.Addresses.Count == 0)
				{
					if(instance.Key.HasValue && context.ShouldForceLoad("address", instance.Key.Value))
					{
						var propertyValue = default(System.Collections.Generic.List<ObveLor.Core.Model.Entities.EntityAddress>);
						// The loaded sequence is copied into a new List so it can be assigned to
						// Addresses and its Count checked. For example, with Key set, Addresses
						// empty and address forced: three loaded addresses are assigned and
						// written, and forceLoad becomes true. If none come back, address is
						// recorded as a miss and no address property appears.
						propertyValue = new System.Collections.Generic.List<ObveLor.Core.Model.Entities.EntityAddress>(context.JsonContext.LoadCollection<EntityAddress>(instance.Key.Value));
						if(propertyValue.Count > 0) {
						    instance.Addresses = propertyValue;
						    forceLoad = true;
						 	context.JsonContext.WritePropertyUtil(w, @"address", instance.Addresses, context, false);

						}else
						    context.RegisterMissTarget("address", instance.Key.Value);
					}
					
				}
				else
				{
				// A non-empty collection already on the instance is written with no load and no
				// effect on forceLoad.
				context.JsonContext.WritePropertyUtil(w, @"address", instance.Addresses, context, false);

				}
			}
			// Class concept, loaded through ClassConceptKey when forced, by the same rules as
			// formConceptModel.
			if(context.ShouldSerialize(@"classConceptModel"))
			{
				if(instance.ClassConcept == null)
				{
					if(instance.Key.HasValue && context.ShouldForceLoad("classConceptModel", instance.Key.Value))
					{
						var propertyValue = default(ObveLor.Core.Model.DataTypes.Concept);
						propertyValue = context.JsonContext.LoadRelated<Concept>(instance.ClassConceptKey);
						if(propertyValue != null) {
						    instance.ClassConcept = propertyValue;
						    forceLoad = true;
						 	context.JsonContext.WritePropertyUtil(w, @"classConceptModel", instance.ClassConcept, context, false);

						}else
						    context.RegisterMissTarget("classConceptModel", instance.Key.Value);
					}
					
				}
				else
				{
				context.JsonContext.WritePropertyUtil(w, @"classConceptModel", instance.ClassConcept, context, false);

				}
			}
			if(context.ShouldSerialize(@"classConcept"))
			{
				if(instance.ClassConceptKey == null)
				{
					
				}
				else
				{
				context.JsonContext.WritePropertyUtil(w, @"classConcept", instance.ClassConceptKey, context, false);

				}
			}
			// Identical to the concept pairs except that the related object is an Act, loaded
			// through CreationActKey.
			if(context.ShouldSerialize(@"creationActModel"))
			{
				if(instance.CreationAct == null)
				{
					if(instance.Key.HasValue && context.ShouldForceLoad("creationActModel", instance.Key.Value))
					{
						var propertyValue = default(ObveLor.Core.Model.Acts.Act);
						propertyValue = context.JsonContext.LoadRelated<Act>(instance.CreationActKey);
						if(propertyValue != null) {
						    instance.CreationAct = propertyValue;
						    forceLoad = true;
						 	context.JsonContext.WritePropertyUtil(w, @"creationActModel", instance.CreationAct, context, false);

						}else
						    context.RegisterMissTarget("creationActModel", instance.Key.Value);
					}
					
				}
				else
				{
				context.JsonContext.WritePropertyUtil(w, @"creationActModel", instance.CreationAct, context, false);

				}
			}
			if(context.ShouldSerialize(@"creationAct"))
			{
				if(instance.CreationActKey == null)
				{
					
				}
				else
				{
				context.JsonContext.WritePropertyUtil(w, @"creationAct", instance.CreationActKey, context, false);

				}
			}
			// Determiner concept, loaded through DeterminerConceptKey when forced and not
			// attached.
			if(context.ShouldSerialize(@"determinerConceptModel"))
			{
				if(instance.DeterminerConcept == null)
				{
					if(instance.Key.HasValue && context.ShouldForceLoad("determinerConceptModel", instance.Key.Value))
					{
						var propertyValue = default(ObveLor.Core.Model.DataTypes.Concept);
						propertyValue = context.JsonContext.LoadRelated<Concept>(instance.DeterminerConceptKey);
						if(propertyValue != null) {
						    instance.DeterminerConcept = propertyValue;
						    forceLoad = true;
						 	context.JsonContext.WritePropertyUtil(w, @"determinerConceptModel", instance.DeterminerConcept, context, false);

						}else
						    context.RegisterMissTarget("determinerConceptModel", instance.Key.Value);
					}
					
				}
				else
				{
				context.JsonContext.WritePropertyUtil(w, @"determinerConceptModel", instance.DeterminerConcept, context, false);

				}
			}
			if(context.ShouldSerialize(@"determinerConcept"))
			{
				if(instance.DeterminerConceptKey == null)
				{
					
				}
				else
				{
				context.JsonContext.WritePropertyUtil(w, @"determinerConcept", instance.DeterminerConceptKey, context, false);

				}
			}
			// Extensions follow the collection rule: a null or empty list, a Key and a forced
			// "extension" request are all required before LoadCollection runs.
			if(context.ShouldSerialize(@"extension"))
			{
				if(instance.Extensions == null || instance.Extensions.Count == 0)
				{
					if(instance.Key.HasValue && context.ShouldForceLoad("extension", instance.Key.Value))
					{
						var propertyValue = default(System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.EntityExtension>);
						propertyValue = new System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.EntityExtension>(context.JsonContext.LoadCollection<EntityExtension>(instance.Key.Value));
						if(propertyValue.Count > 0) {
						    instance.Extensions = propertyValue;
						    forceLoad = true;
						 	context.JsonContext.WritePropertyUtil(w, @"extension", instance.Extensions, context, false);

						}else
						    context.RegisterMissTarget("extension", instance.Key.Value);
					}
					
				}
				else
				{
				context.JsonContext.WritePropertyUtil(w, @"extension", instance.Extensions, context, false);

				}
			}
			// Identifiers load by the instance's Key like the other collections; an empty result
			// records a miss for "identifier".
			if(context.ShouldSerialize(@"identifier"))
			{
				if(instance.Identifiers == null || instance.Identifiers.Count == 0)
				{
					if(instance.Key.HasValue && context.ShouldForceLoad("identifier", instance.Key.Value))
					{
						var propertyValue = default(System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.EntityIdentifier>);
						propertyValue = new System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.EntityIdentifier>(context.JsonContext.LoadCollection<EntityIdentifier>(instance.Key.Value));
						if(propertyValue.Count > 0) {
						    instance.Identifiers = propertyValue;
						    forceLoad = true;
						 	context.JsonContext.WritePropertyUtil(w, @"identifier", instance.Identifiers, context, false);

						}else
						    context.RegisterMissTarget("identifier", instance.Key.Value);
					}
					
				}
				else
				{
				context.JsonContext.WritePropertyUtil(w, @"identifier", instance.Identifiers, context, false);

				}
			}
			// Names follow the same collection path; a populated Names list is always written as
			// is.
			if(context.ShouldSerialize(@"name"))
			{
				if(instance.Names == null || instance.Names.Count == 0)
				{
					if(instance.Key.HasValue && context.ShouldForceLoad("name", instance.Key.Value))
					{
						var propertyValue = default(System.Collections.Generic.List<ObveLor.Core.Model.Entities.EntityName>);
						propertyValue = new System.Collections.Generic.List<ObveLor.Core.Model.Entities.EntityName>(context.JsonContext.LoadCollection<EntityName>(instance.Key.Value));
						if(propertyValue.Count > 0) {
						    instance.Names = propertyValue;
						    forceLoad = true;
						 	context.JsonContext.WritePropertyUtil(w, @"name", instance.Names, context, false);

						}else
						    context.RegisterMissTarget("name", instance.Key.Value);
					}
					
				}
				else
				{
				context.JsonContext.WritePropertyUtil(w, @"name", instance.Names, context, false);

				}
			}
			// Notes load by the instance's Key when forced; an empty load leaves Notes untouched
			// and records a miss.
			if(context.ShouldSerialize(@"note"))
			{
				if(instance.Notes == null || instance.Notes.Count == 0)
				{
					if(instance.Key.HasValue && context.ShouldForceLoad("note", instance.Key.Value))
					{
						var propertyValue = default(System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.EntityNote>);
						propertyValue = new System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.EntityNote>(context.JsonContext.LoadCollection<EntityNote>(instance.Key.Value));
						if(propertyValue.Count > 0) {
						    instance.Notes = propertyValue;
						    forceLoad = true;
						 	context.JsonContext.WritePropertyUtil(w, @"note", instance.Notes, context, false);

						}else
						    context.RegisterMissTarget("note", instance.Key.Value);
					}
					
				}
				else
				{
				context.JsonContext.WritePropertyUtil(w, @"note", instance.Notes, context, false);

				}
			}
			// Participations are loaded as ActParticipation records keyed by this entity's Key,
			// not by any act key.
			if(context.ShouldSerialize(@"participation"))
			{
				if(instance.Participations == null || instance.Participations.Count == 0)
				{
					if(instance.Key.HasValue && context.ShouldForceLoad("participation", instance.Key.Value))
					{
						var propertyValue = default(System.Collections.Generic.List<ObveLor.Core.Model.Acts.ActParticipation>);
						propertyValue = new System.Collections.Generic.List<ObveLor.Core.Model.Acts.ActParticipation>(context.JsonContext.LoadCollection<ActParticipation>(instance.Key.Value));
						if(propertyValue.Count > 0) {
						    instance.Participations = propertyValue;
						    forceLoad = true;
						 	context.JsonContext.WritePropertyUtil(w, @"participation", instance.Participations, context, false);

						}else
						    context.RegisterMissTarget("participation", instance.Key.Value);
					}
					
				}
				else
				{
				context.JsonContext.WritePropertyUtil(w, @"participation", instance.Participations, context, false);

				}
			}
			// Relationships follow the collection rule; a loaded non-empty list replaces the null
			// or empty one on the instance.
			if(context.ShouldSerialize(@"relationship"))
			{
				if(instance.Relationships == null || instance.Relationships.Count == 0)
				{
					if(instance.Key.HasValue && context.ShouldForceLoad("relationship", instance.Key.Value))
					{
						var propertyValue = default(System.Collections.Generic.List<ObveLor.Core.Model.Entities.EntityRelationship>);
						propertyValue = new System.Collections.Generic.List<ObveLor.Core.Model.Entities.EntityRelationship>(context.JsonContext.LoadCollection<EntityRelationship>(instance.Key.Value));
						if(propertyValue.Count > 0) {
						    instance.Relationships = propertyValue;
						    forceLoad = true;
						 	context.JsonContext.WritePropertyUtil(w, @"relationship", instance.Relationships, context, false);

						}else
						    context.RegisterMissTarget("relationship", instance.Key.Value);
					}
					
				}
				else
				{
				context.JsonContext.WritePropertyUtil(w, @"relationship", instance.Relationships, context, false);

				}
			}
			// Status concept, loaded through StatusConceptKey when forced; a miss is recorded when
			// no concept is found.
			if(context.ShouldSerialize(@"statusConceptModel"))
			{
				if(instance.StatusConcept == null)
				{
					if(instance.Key.HasValue && context.ShouldForceLoad("statusConceptModel", instance.Key.Value))
					{
						var propertyValue = default(ObveLor.Core.Model.DataTypes.Concept);
						propertyValue = context.JsonContext.LoadRelated<Concept>(instance.StatusConceptKey);
						if(propertyValue != null) {
						    instance.StatusConcept = propertyValue;
						    forceLoad = true;
						 	context.JsonContext.WritePropertyUtil(w, @"statusConceptModel", instance.StatusConcept, context, false);

						}else
						    context.RegisterMissTarget("statusConceptModel", instance.Key.Value);
					}
					
				}
				else
				{
				context.JsonContext.WritePropertyUtil(w, @"statusConceptModel", instance.StatusConcept, context, false);

				}
			}
			if(context.ShouldSerialize(@"statusConcept"))
			{
				if(instance.StatusConceptKey == null)
				{
					
				}
				else
				{
				context.JsonContext.WritePropertyUtil(w, @"statusConcept", instance.StatusConceptKey, context, false);

				}
			}
			// Tags follow the collection path; loading only happens when the list is null or
			// empty.
			if(context.ShouldSerialize(@"tag"))
			{
				if(instance.Tags == null || instance.Tags.Count == 0)
				{
					if(instance.Key.HasValue && context.ShouldForceLoad("tag", instance.Key.Value))
					{
						var propertyValue = default(System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.EntityTag>);
						propertyValue = new System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.EntityTag>(context.JsonContext.LoadCollection<EntityTag>(instance.Key.Value));
						if(propertyValue.Count > 0) {
						    instance.Tags = propertyValue;
						    forceLoad = true;
						 	context.JsonContext.WritePropertyUtil(w, @"tag", instance.Tags, context, false);

						}else
						    context.RegisterMissTarget("tag", instance.Key.Value);
					}
					
				}
				else
				{
				context.JsonContext.WritePropertyUtil(w, @"tag", instance.Tags, context, false);

				}
			}
			// Telecom addresses follow the same collection path as addresses.
			if(context.ShouldSerialize(@"telecom"))
			{
				if(instance.Telecoms == null || instance.Telecoms.Count == 0)
				{
					if(instance.Key.HasValue && context.ShouldForceLoad("telecom", instance.Key.Value))
					{
						var propertyValue = default(System.Collections.Generic.List<ObveLor.Core.Model.Entities.EntityTelecomAddress>);
						propertyValue = new System.Collections.Generic.List<ObveLor.Core.Model.Entities.EntityTelecomAddress>(context.JsonContext.LoadCollection<EntityTelecomAddress>(instance.Key.Value));
						if(propertyValue.Count > 0) {
						    instance.Telecoms = propertyValue;
						    forceLoad = true;
						 	context.JsonContext.WritePropertyUtil(w, @"telecom", instance.Telecoms, context, false);

						}else
						    context.RegisterMissTarget("telecom", instance.Key.Value);
					}
					
				}
				else
				{
				context.JsonContext.WritePropertyUtil(w, @"telecom", instance.Telecoms, context, false);

				}
			}
			// In this pair the key name comes before the model name, the reverse of the concept
			// pairs; only the output order differs.
			if(context.ShouldSerialize(@"template"))
			{
				if(instance.TemplateKey == null)
				{
					
				}
				else
				{
				context.JsonContext.WritePropertyUtil(w, @"template", instance.TemplateKey, context, false);

				}
			}
			if(context.ShouldSerialize(@"templateModel"))
			{
				if(instance.Template == null)
				{
					if(instance.Key.HasValue && context.ShouldForceLoad("templateModel", instance.Key.Value))
					{
						var propertyValue = default(ObveLor.Core.Model.DataTypes.TemplateDefinition);
						// The template is loaded as a TemplateDefinition through TemplateKey, with
						// the usual miss recording when none is found.
						propertyValue = context.JsonContext.LoadRelated<TemplateDefinition>(instance.TemplateKey);
						if(propertyValue != null) {
						    instance.Template = propertyValue;
						    forceLoad = true;
						 	context.JsonContext.WritePropertyUtil(w, @"templateModel", instance.Template, context, false);

						}else
						    context.RegisterMissTarget("templateModel", instance.Key.Value);
					}
					
				}
				else
				{
				context.JsonContext.WritePropertyUtil(w, @"templateModel", instance.Template, context, false);

				}
			}
			// Type concept, loaded through TypeConceptKey under the same force-load rules.
			if(context.ShouldSerialize(@"typeConceptModel"))
			{
				if(instance.TypeConcept == null)
				{
					if(instance.Key.HasValue && context.ShouldForceLoad("typeConceptModel", instance.Key.Value))
					{
						var propertyValue = default(ObveLor.Core.Model.DataTypes.Concept);
						propertyValue = context.JsonContext.LoadRelated<Concept>(instance.TypeConceptKey);
						if(propertyValue != null) {
						    instance.TypeConcept = propertyValue;
						    forceLoad = true;
						 	context.JsonContext.WritePropertyUtil(w, @"typeConceptModel", instance.TypeConcept, context, false);

						}else
						    context.RegisterMissTarget("typeConceptModel", instance.Key.Value);
					}
					
				}
				else
				{
				context.JsonContext.WritePropertyUtil(w, @"typeConceptModel", instance.TypeConcept, context, false);

				}
			}
			if(context.ShouldSerialize(@"typeConcept"))
			{
				if(instance.TypeConceptKey == null)
				{
					
				}
				else
				{
				context.JsonContext.WritePropertyUtil(w, @"typeConcept", instance.TypeConceptKey, context, false);

				}
			}
			// Version-related keys are written only when present. VersionKey in particular is also
			// required by the caching condition below.
			if(context.ShouldSerialize(@"previousVersion"))
			{
				if(instance.PreviousVersionKey == null)
				{
					
				}
				else
				{
				context.JsonContext.WritePropertyUtil(w, @"previousVersion", instance.PreviousVersionKey, context, false);

				}
			}
			if(context.ShouldSerialize(@"version"))
			{
				if(instance.VersionKey == null)
				{
					
				}
				else
				{
				context.JsonContext.WritePropertyUtil(w, @"version", instance.VersionKey, context, false);

				}
			}
			// VersionSequence is a nullable decimal, written only when it has a value.
			if(context.ShouldSerialize(@"sequence"))
			{
				if(instance.VersionSequence == null)
				{
					
				}
				else
				{
				context.JsonContext.WritePropertyUtil(w, @"sequence", instance.VersionSequence, context, false);

				}
			}
			// creationTimeModel carries CreationTime while creationTime carries CreationTimeXml,
			// its string form. The obsoletion pair below splits the same way, and each name is
			// filtered separately.
			if(context.ShouldSerialize(@"creationTimeModel"))
			{
				if(instance.CreationTime == null)
				{
					
				}
				else
				{
				context.JsonContext.WritePropertyUtil(w, @"creationTimeModel", instance.CreationTime, context, false);

				}
			}
			if(context.ShouldSerialize(@"creationTime"))
			{
				if(instance.CreationTimeXml == null)
				{
					
				}
				else
				{
				context.JsonContext.WritePropertyUtil(w, @"creationTime", instance.CreationTimeXml, context, false);

				}
			}
			if(context.ShouldSerialize(@"obsoletionTimeModel"))
			{
				if(instance.ObsoletionTime == null)
				{
					
				}
				else
				{
				context.JsonContext.WritePropertyUtil(w, @"obsoletionTimeModel", instance.ObsoletionTime, context, false);

				}
			}
			if(context.ShouldSerialize(@"obsoletionTime"))
			{
				if(instance.ObsoletionTimeXml == null)
				{
					
				}
				else
				{
				context.JsonContext.WritePropertyUtil(w, @"obsoletionTime", instance.ObsoletionTimeXml, context, false);

				}
			}
			// Only the creator and obsoleter keys are written. Deserialize also accepts
			// createdByModel and obsoletedByModel objects, but this method never emits them.
			if(context.ShouldSerialize(@"createdBy"))
			{
				if(instance.CreatedByKey == null)
				{
					
				}
				else
				{
				context.JsonContext.WritePropertyUtil(w, @"createdBy", instance.CreatedByKey, context, false);

				}
			}
			if(context.ShouldSerialize(@"obsoletedBy"))
			{
				if(instance.ObsoletedByKey == null)
				{
					
				}
				else
				{
				context.JsonContext.WritePropertyUtil(w, @"obsoletedBy", instance.ObsoletedByKey, context, false);

				}
			}
			// The entity Key comes last. It is the same Key that gates every forced load above, so
			// an instance without one loads nothing.
			if(context.ShouldSerialize(@"id"))
			{
				if(instance.Key == null)
				{
					
				}
				else
				{
				context.JsonContext.WritePropertyUtil(w, @"id", instance.Key, context, false);

				}
			}

#region Cache
			// Caching runs only when this call loaded something, the instance is not in the New
			// load state, and it has both a Key and a VersionKey. The service is looked up on each
			// call, and the null-conditional call skips caching when none is registered. For
			// example, an existing material whose names were force-loaded is added; the same
			// material with nothing loaded is not.
			if (forceLoad &&
                instance.LoadState != LoadState.New &&
                instance.Key.HasValue &&
                instance.VersionKey.HasValue)
                (ApplicationServiceContext.Current.GetService(typeof(IDataCachingService)) as IDataCachingService)?.Add(instance);
#endregion
}

		/// <summary>
		/// Builds a new ManufacturedMaterial from the object at the reader's position. Names are
		/// matched exactly and case-sensitively, so "Id" is skipped rather than read as id.
		/// Properties may arrive in any order, and a repeated name overwrites the earlier value
		/// when the new one is not null.
		/// </summary>
		public object Deserialize(Newtonsoft.Json.JsonReader r, Type asType, ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext context)
		{
			var retVal = new ManufacturedMaterial();
			// startDepth is the depth of the closing brace that ends this object. When called on
			// the StartObject token, that token's depth already matches its EndObject. When called
			// from inside the object, the reader is one level deeper, hence the decrement. For a
			// top-level object the closing brace has depth 0: entering at StartObject gives 0, and
			// entering at a property name gives 1 minus 1.
			int startDepth = r.Depth;
			if(r.TokenType != JsonToken.StartObject)
			    startDepth -= 1;
			// Each token at this level must be a property name or the closing brace; anything else
			// raises a JsonSerializationException. The depth check keeps a nested object's
			// EndObject from ending the loop early.
			while(r.Read())
			{
				if(r.TokenType == JsonToken.PropertyName)
				{
					if(((string)"id").Equals((string)r.Value))
					{
						// Each branch moves from the property name to its value and reads it with
						// a child context named after the property and parented on retVal. A null
						// result leaves the field at its default, so an explicit JSON null and a
						// missing property end the same way.
						r.Read();
						var propertyValue = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("id", context.JsonContext, retVal, context));
						if(propertyValue != null) {
							retVal.Key = (System.Guid?)(propertyValue);
						}
					}
					else if(((string)"obsoletedBy").Equals((string)r.Value))
					{
						r.Read();
						var propertyValue = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("obsoletedBy", context.JsonContext, retVal, context));
						if(propertyValue != null) {
							retVal.ObsoletedByKey = (System.Guid?)(propertyValue);
						}
					}
					else if(((string)"createdBy").Equals((string)r.Value))
					{
						r.Read();
						var propertyValue = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("createdBy", context.JsonContext, retVal, context));
						if(propertyValue != null) {
							retVal.CreatedByKey = (System.Guid?)(propertyValue);
						}
					}
					else if(((string)"obsoletedByModel").Equals((string)r.Value))
					{
						r.Read();
						// Full SecurityUser objects are read here and assigned to ObsoletedBy; the
						// plain obsoletedBy key is handled by its own branch above.
						var propertyValue = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Security.SecurityUser), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("obsoletedByModel", context.JsonContext, retVal, context));
						if(propertyValue != null) {
							retVal.ObsoletedBy = (ObveLor.Core.Model.Security.SecurityUser)(propertyValue);
						}
					}
					else if(((string)"createdByModel").Equals((string)r.Value))
					{
						r.Read();
						var propertyValue = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Security.SecurityUser), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("createdByModel", context.JsonContext, retVal, context));
						if(propertyValue != null) {
							retVal.CreatedBy = (ObveLor.Core.Model.Security.SecurityUser)(propertyValue);
						}
					}
					else if(((string)"obsoletionTime").Equals((string)r.Value))
					{
						r.Read();
						// The string form goes to ObsoletionTimeXml, and the typed form below goes
						// to ObsoletionTime. When both appear, both assignments run in the order
						// the properties occur in the input.
						var propertyValue = context.JsonContext.ReadElementUtil(r, typeof(string), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("obsoletionTime", context.JsonContext, retVal, context));
						if(propertyValue != null) {
							retVal.ObsoletionTimeXml = (string)(propertyValue);
						}
					}
					else if(((string)"obsoletionTimeModel").Equals((string)r.Value))
					{
						r.Read();
						var propertyValue = context.JsonContext.ReadElementUtil(r, typeof(System.DateTimeOffset?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("obsoletionTimeModel", context.JsonContext, retVal, context));
						if(propertyValue != null) {
							retVal.ObsoletionTime = (System.DateTimeOffset?)(propertyValue);
						}
					}
					else if(((string)"creationTime").Equals((string)r.Value))
					{
						r.Read();
						var propertyValue = context.JsonContext.ReadElementUtil(r, typeof(string), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("creationTime", context.JsonContext, retVal, context));
						if(propertyValue != null) {
							retVal.CreationTimeXml = (string)(propertyValue);
						}
					}
					else if(((string)"creationTimeModel").Equals((string)r.Value))
					{
						r.Read();
						// Unlike obsoletionTimeModel, this value is requested as a non-nullable
						// DateTimeOffset before being assigned to CreationTime.
						var propertyValue = context.JsonContext.ReadElementUtil(r, typeof(System.DateTimeOffset), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("creationTimeModel", context.JsonContext, retVal, context));
						if(propertyValue != null) {
							retVal.CreationTime = (System.DateTimeOffset)(propertyValue);
						}
					}
					else if(((string)"sequence").Equals((string)r.Value))
					{
						r.Read();
						// The version sequence is read as a nullable decimal, matching the type
						// Serialize writes.
						var propertyValue = context.JsonContext.ReadElementUtil(r, typeof(decimal?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("sequence", context.JsonContext, retVal, context));
						if(propertyValue != null) {
							retVal.VersionSequence = (decimal?)(propertyValue);
						}
					}
					else if(((string)"version").Equals((string)r.Value))
					{
						r.Read();
						var propertyValue = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("version", context.JsonContext, retVal, context));
						if(propertyValue != null) {
							retVal.VersionKey = (System.Guid?)(propertyValue);
						}
					}
					else if(((string)"previousVersion").Equals((string)r.Value))
					{
						r.Read();
						var propertyValue = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("previousVersion", context.JsonContext, retVal, context));
						if(propertyValue != null) {
							retVal.PreviousVersionKey = (System.Guid?)(propertyValue);
						}
					}
					else if(((string)"typeConcept").Equals((string)r.Value))
					{
						r.Read();
						var propertyValue = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("typeConcept", context.JsonContext, retVal, context));
						if(propertyValue != null) {
							retVal.TypeConceptKey = (System.Guid?)(propertyValue);
						}
					}
					else if(((string)"typeConceptModel").Equals((string)r.Value))
					{
						r.Read();
						// Within this method only TypeConcept is set from the object;
						// TypeConceptKey is set only by the separate typeConcept property.
						var propertyValue = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("typeConceptModel", context.JsonContext, retVal, context));
						if(propertyValue != null) {
							retVal.TypeConcept = (ObveLor.Core.Model.DataTypes.Concept)(propertyValue);
						}
					}
					else if(((string)"templateModel").Equals((string)r.Value))
					{
						r.Read();
						// The template object and its TemplateKey arrive through separate names
						// and are assigned independently.
						var propertyValue = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.TemplateDefinition), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("templateModel", context.JsonContext, retVal, context));
						if(propertyValue != null) {
							retVal.Template = (ObveLor.Core.Model.DataTypes.TemplateDefinition)(propertyValue);
						}
					}
					else if(((string)"template").Equals((string)r.Value))
					{
						r.Read();
						var propertyValue = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("template", context.JsonContext, retVal, context));
						if(propertyValue != null) {
							retVal.TemplateKey = (System.Guid?)(propertyValue);
						}
					}
					else if(((string)"telecom").Equals((string)r.Value))
					{
						r.Read();
						// Collections are read whole as a List and replace whatever the fresh
						// instance held; they are never merged with an earlier occurrence of the
						// same name.
						var propertyValue = context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.Entities.EntityTelecomAddress>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("telecom", context.JsonContext, retVal, context));
						if(propertyValue != null) {
							retVal.Telecoms = (System.Collections.Generic.List<ObveLor.Core.Model.Entities.EntityTelecomAddress>)(propertyValue);
						}
					}
					else if(((string)"tag").Equals((string)r.Value))
					{
						r.Read();
						var propertyValue = context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.EntityTag>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("tag", context.JsonContext, retVal, context));
						if(propertyValue != null) {
							retVal.Tags = (System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.EntityTag>)(propertyValue);
						}
					}
					else if(((string)"statusConcept").Equals((string)r.Value))
					{
						r.Read();
						var propertyValue = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("statusConcept", context.JsonContext, retVal, context));
						if(propertyValue != null) {
							retVal.StatusConceptKey = (System.Guid?)(propertyValue);
						}
					}
					else if(((string)"statusConceptModel").Equals((string)r.Value))
					{
						r.Read();
						var propertyValue = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("statusConceptModel", context.JsonContext, retVal, context));
						if(propertyValue != null) {
							retVal.StatusConcept = (ObveLor.Core.Model.DataTypes.Concept)(propertyValue);
						}
					}
					else if(((string)"relationship").Equals((string)r.Value))
					{
						r.Read();
						var propertyValue = context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.Entities.EntityRelationship>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("relationship", context.JsonContext, retVal, context));
						if(propertyValue != null) {
							retVal.Relationships = (System.Collections.Generic.List<ObveLor.Core.Model.Entities.EntityRelationship>)(propertyValue);
						}
					}
					else if(((string)"participation").Equals((string)r.Value))
					{
						r.Read();
						var propertyValue = context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.Acts.ActParticipation>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("participation", context.JsonContext, retVal, context));
						if(propertyValue != null) {
							retVal.Participations = (System.Collections.Generic.List<ObveLor.Core.Model.Acts.ActParticipation>)(propertyValue);
						}
					}
					else if(((string)"note").Equals((string)r.Value))
					{
						r.Read();
						var propertyValue = context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.EntityNote>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("note", context.JsonContext, retVal, context));
						if(propertyValue != null) {
							retVal.Notes = (System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.EntityNote>)(propertyValue);
						}
					}
					else if(((string)"name").Equals((string)r.Value))
					{
						r.Read();
						var propertyValue = context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.Entities.EntityName>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("name", context.JsonContext, retVal, context));
						if(propertyValue != null) {
							retVal.Names = (System.Collections.Generic.List<ObveLor.Core.Model.Entities.EntityName>)(propertyValue);
						}
					}
					else if(((string)"identifier").Equals((string)r.Value))
					{
						r.Read();
						// Identifiers, like the other collections, are taken as one List from
						// ReadElementUtil; a null result leaves Identifiers unset.
						var propertyValue = context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.EntityIdentifier>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("identifier", context.JsonContext, retVal, context));
						if(propertyValue != null) {
							retVal.Identifiers = (System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.EntityIdentifier>)(propertyValue);
						}
					}
					else if(((string)"extension").Equals((string)r.Value))
					{
						r.Read();
						var propertyValue = context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.EntityExtension>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("extension", context.JsonContext, retVal, context));
						if(propertyValue != null) {
							retVal.Extensions = (System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.EntityExtension>)(propertyValue);
						}
					}
					else if(((string)"determinerConcept").Equals((string)r.Value))
					{
						r.Read();
						var propertyValue = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("determinerConcept", context.JsonContext, retVal, context));
						if(propertyValue != null) {
							retVal.DeterminerConceptKey = (System.Guid?)(propertyValue);
						}
					}
					else if(((string)"determinerConceptModel").Equals((string)r.Value))
					{
						r.Read();
						var propertyValue = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("determinerConceptModel", context.JsonContext, retVal, context));
						if(propertyValue != null) {
							retVal.DeterminerConcept = (ObveLor.Core.Model.DataTypes.Concept)(propertyValue);
						}
					}
					else if(((string)"creationAct").Equals((string)r.Value))
					{
						r.Read();
						var propertyValue = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("creationAct", context.JsonContext, retVal, context));
						if(propertyValue != null) {
							retVal.CreationActKey = (System.Guid?)(propertyValue);
						}
					}
					else if(((string)"creationActModel").Equals((string)r.Value))
					{
						r.Read();
						// The creation act is read as a full Act object; the creationAct branch
						// above supplies only its key.
						var propertyValue = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Acts.Act), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("creationActModel", context.JsonContext, retVal, context));
						if(propertyValue != null) {
							retVal.CreationAct = (ObveLor.Core.Model.Acts.Act)(propertyValue);
						}
					}
					else if(((string)"classConcept").Equals((string)r.Value))
					{
						r.Read();
						var propertyValue = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("classConcept", context.JsonContext, retVal, context));
						if(propertyValue != null) {
							retVal.ClassConceptKey = (System.Guid?)(propertyValue);
						}
					}
					else if(((string)"classConceptModel").Equals((string)r.Value))
					{
						r.Read();
						var propertyValue = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("classConceptModel", context.JsonContext, retVal, context));
						if(propertyValue != null) {
							retVal.ClassConcept = (ObveLor.Core.Model.DataTypes.Concept)(propertyValue);
						}
					}
					else if(((string)"address").Equals((string)r.Value))
					{
						r.Read();
						var propertyValue = context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.Entities.EntityAddress>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("address", context.JsonContext, retVal, context));
						if(propertyValue != null) {
							retVal.Addresses = (System.Collections.Generic.List<ObveLor.Core.Model.Entities.EntityAddress>)(propertyValue);
						}
					}
					else if(((string)"quantityConcept").Equals((string)r.Value))
					{
						r.Read();
						var propertyValue = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("quantityConcept", context.JsonContext, retVal, context));
						if(propertyValue != null) {
							retVal.QuantityConceptKey = (System.Guid?)(propertyValue);
						}
					}
					else if(((string)"quantityConceptModel").Equals((string)r.Value))
					{
						r.Read();
						var propertyValue = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("quantityConceptModel", context.JsonContext, retVal, context));
						if(propertyValue != null) {
							retVal.QuantityConcept = (ObveLor.Core.Model.DataTypes.Concept)(propertyValue);
						}
					}
					else if(((string)"quantity").Equals((string)r.Value))
					{
						r.Read();
						// Quantity is read as a nullable decimal and assigned only when a value
						// comes back.
						var propertyValue = context.JsonContext.ReadElementUtil(r, typeof(decimal?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("quantity", context.JsonContext, retVal, context));
						if(propertyValue != null) {
							retVal.Quantity = (decimal?)(propertyValue);
						}
					}
					else if(((string)"isAdministrative").Equals((string)r.Value))
					{
						r.Read();
						// The flag is requested as a non-nullable Boolean, so a value that comes
						// back is always true or false.
						var propertyValue = context.JsonContext.ReadElementUtil(r, typeof(System.Boolean), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("isAdministrative", context.JsonContext, retVal, context));
						if(propertyValue != null) {
							retVal.IsAdministrative = (System.Boolean)(propertyValue);
						}
					}
					else if(((string)"formConcept").Equals((string)r.Value))
					{
						r.Read();
						var propertyValue = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("formConcept", context.JsonContext, retVal, context));
						if(propertyValue != null) {
							retVal.FormConceptKey = (System.Guid?)(propertyValue);
						}
					}
					else if(((string)"formConceptModel").Equals((string)r.Value))
					{
						r.Read();
						var propertyValue = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("formConceptModel", context.JsonContext, retVal, context));
						if(propertyValue != null) {
							retVal.FormConcept = (ObveLor.Core.Model.DataTypes.Concept)(propertyValue);
						}
					}
					else if(((string)"expiryDate").Equals((string)r.Value))
					{
						r.Read();
						var propertyValue = context.JsonContext.ReadElementUtil(r, typeof(System.DateTime?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("expiryDate", context.JsonContext, retVal, context));
						if(propertyValue != null) {
							retVal.ExpiryDate = (System.DateTime?)(propertyValue);
						}
					}
					else if(((string)"lotNumber").Equals((string)r.Value))
					{
						r.Read();
						var propertyValue = context.JsonContext.ReadElementUtil(r, typeof(String), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("lotNumber", context.JsonContext, retVal, context));
						if(propertyValue != null) {
							retVal.LotNumber = (System.String)(propertyValue);
						}
					}
					else if(((string)"$type").Equals((string)r.Value))
					{
						// ReadAsString moves the reader onto the $type value and returns it, and
						// the binder resolves that name against the assembly named in the first
						// argument. When the result is ManufacturedMaterial itself, parsing simply
						// continues in this loop.
						var type = this.m_binder.BindToType("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString());
						if(type != typeof(ManufacturedMaterial)) {
							// For another type, that type's formatter reads the rest of the object
							// from the current reader position. The values already read into
							// retVal are then copied onto its result through CopyObjectData. The
							// resolved type must be ManufacturedMaterial or derive from it, or the
							// cast throws. For example, with $type as the third property, the
							// first two values travel from retVal to the derived instance.
							var derivedSerializer = context.JsonContext.GetFormatter(type);
							var retVal2 = (ManufacturedMaterial)derivedSerializer.Deserialize(r, type, context);
							retVal2.CopyObjectData(retVal, true);
							return retVal2;
						}
					}
					else 
						r.Skip();
				}
				else if(r.TokenType == JsonToken.EndObject && r.Depth == startDepth)
					return retVal;
				else
					throw new Newtonsoft.Json.JsonSerializationException("JSON in invalid state");

			}
			// Reached only when Read returns false before the closing brace at startDepth; the
			// instance built so far is returned without an error.
			return retVal;

		}

        /// <summary>
        /// Returns null for every input; no ManufacturedMaterial is built from a simple value here.
        /// </summary>
        public object FromSimpleValue(object o)
        {
            return null;
        }

        /// <summary>
        /// Gets application data from specified instance
        /// </summary>
        /// <param name="o">The object to get simple data</param>
        /// <returns>The simple value</returns>
        public object GetSimpleValue(object o)
        {
            // Whatever o is, null comes back; this formatter produces no simple form of a
            // ManufacturedMaterial.
            return null;
        }
    }
}
