/*
 * Writes a Provider's properties into a JSON object that the caller has already opened, and reads
 * such an object back into a new Provider. Serialize goes through a fixed list of property names
 * and asks the JsonSerializationContext which ones to emit. It writes keys only when they are set,
 * and writes related objects or collections either as they are already attached or, when the
 * context asks for a forced load, after fetching them through JsonContext and attaching them to
 * the Provider. Any fetch during the call makes the Provider a candidate for the data caching
 * service at the end. Deserialize maps property names to Provider members in any order until the
 * matching closing brace, and hands off to another formatter when a $type property binds to a
 * different type.
 */
using Newtonsoft.Json;
using ObveLor.Core.Applets.ViewModel.Json;
using ObveLor.Core.Diagnostics;
using ObveLor.Core.Model.Acts;
using ObveLor.Core.Model.DataTypes;
using ObveLor.Core.Model.Roles;
using ObveLor.Core.Model.Map;
using System;
using System.Collections.Generic;
using System.Linq;
using ObveLor.Core.Model.Serialization;
using ObveLor.Core.Services;
using ObveLor.Core.Model.Entities;
using ObveLor.Core.Model.Security;
using System.Reflection;
using ObveLor.Core.Model.Attributes;
using ObveLor.Core.Applets.ViewModel;

namespace ObveLor.Core.Model.Json.Formatter
{
	/// <summary>
	/// Represents a view model serializer for the provider type.
	/// </summary>
	public class ProviderViewModelSerializer : IJsonViewModelTypeFormatter
	{

		// Binder
		private ModelSerializationBinder m_binder = new ModelSerializationBinder();
		// Tracer
		private Tracer m_tracer = Tracer.GetTracer(typeof(ProviderViewModelSerializer));

		/// <summary>
		/// Gets the type that this formatter handles
		/// </summary>
		public Type HandlesType
		{
			get
			{
				// Provider is the type Serialize casts its input to, the type Deserialize
				// constructs, and the type a bound $type is compared against to decide whether to
				// hand off.
				return typeof(Provider);
			}
		}

		/// <summary>
		/// Serialize the object
		/// </summary>
		public void Serialize(JsonWriter w, IdentifiedData o, JsonSerializationContext context)
		{
			// A null object is rejected here with ArgumentNullException, before the cast, so it
			// never reaches the cast-failure path below.
			if (o == null) throw new ArgumentNullException(nameof(o));

			Provider m = null;
			try
			{
				// A direct cast accepts a Provider or any type derived from it. Any other
				// IdentifiedData throws InvalidCastException, which the catch logs through the
				// tracer and then reports as an ArgumentException naming the actual and expected
				// types.
				m = (Provider)o;

			}
			catch (Exception e) {
				this.m_tracer.TraceError("Casting Error: {0}", e);

				throw new ArgumentException("Invalid type " + o.GetType().ToString() + " provided, expected " + typeof(Provider).ToString());
			}
			// Turns true only when some related object or collection was fetched during this call
			// and attached to m. It is one of the conditions for the cache update after the last
			// property.
			bool shouldLoad = false;
			// Every block first asks ShouldSerialize with the JSON property name, so an excluded
			// property is neither written nor loaded. Key properties such as providerSpecialty are
			// written only when the nullable Guid has a value; a null key leaves the property out
			// rather than writing a JSON null.
			if (context.ShouldSerialize("providerSpecialty"))
			{

				if (!m.ProviderSpecialtyKey.HasValue) { }
				else
				{
					context.JsonContext.WritePropertyUtil(w, "providerSpecialty", m.ProviderSpecialtyKey, context, false);
				}
			}
			// An attached ProviderSpecialty is written as is. When it is null, a fetch happens
			// only if the Provider has its own Key and ShouldForceLoad approves this property name
			// for that key. The fetch itself looks up ProviderSpecialtyKey, not the Provider's
			// Key.
			if (context.ShouldSerialize("providerSpecialtyModel"))
			{

				if (m.ProviderSpecialty == null)
				{
					if (m.Key.HasValue && context.ShouldForceLoad("providerSpecialtyModel", m.Key.Value))
					{
						var providerSpecialtyModelInstance = (Concept)null;
						providerSpecialtyModelInstance = context.JsonContext.LoadRelated<Concept>(m.ProviderSpecialtyKey);
						// A null lookup result writes nothing and records the property name with
						// the Provider's key through RegisterMissTarget. A non-null result is
						// written under the same name an attached value would use.
						if (providerSpecialtyModelInstance != null)
						{
							// Assigning the loaded concept to m changes the caller's object, so
							// after Serialize returns the Provider holds the related model it
							// lacked before the call.
							m.ProviderSpecialty = providerSpecialtyModelInstance;
							shouldLoad = true;
							context.JsonContext.WritePropertyUtil(w, "providerSpecialtyModel", m.ProviderSpecialty, context, false);

						}
						else
							context.RegisterMissTarget("providerSpecialtyModel", m.Key.Value);
					}
				}
				else
				{
					context.JsonContext.WritePropertyUtil(w, "providerSpecialtyModel", m.ProviderSpecialty, context, false);
				}
			}

			if (context.ShouldSerialize("dateOfBirthPrecision"))
			{

				if (!m.DateOfBirthPrecision.HasValue) { }
				else
				{
					context.JsonContext.WritePropertyUtil(w, "dateOfBirthPrecision", m.DateOfBirthPrecision, context, false);
				}
			}
			// The birth date goes out as its string form DateOfBirthXml, and the precision was
			// written separately just above. A null string leaves dateOfBirth out.
			if (context.ShouldSerialize("dateOfBirth"))
			{

				if (m.DateOfBirthXml == null)
				{

				}
				else
				{
					context.JsonContext.WritePropertyUtil(w, "dateOfBirth", m.DateOfBirthXml, context, false);

				}
			}
			// Null and empty collections are treated alike, and both fall through to the
			// force-load check, so an empty list is never written as an empty JSON array. Unlike
			// the single related models, collections are loaded by the Provider's own Key.
			if (context.ShouldSerialize("language"))
			{

				if (m.LanguageCommunication == null || m.LanguageCommunication.Count == 0)
				{
					if (m.Key.HasValue && context.ShouldForceLoad("language", m.Key.Value))
					{
						var languageInstances = new List<PersonLanguageCommunication>();
						// The loaded sequence is copied into a concrete List so its Count can be
						// checked and the list can be assigned to m. For example, two language
						// rows give Count 2, which are assigned, written and mark shouldLoad. Zero
						// rows register a miss and leave the property out.
						languageInstances = new List<PersonLanguageCommunication>(context.JsonContext.LoadCollection<PersonLanguageCommunication>(m.Key.Value));
						if (languageInstances.Count > 0)
						{
							m.LanguageCommunication = languageInstances;
							shouldLoad = true;
							context.JsonContext.WritePropertyUtil(w, "language", m.LanguageCommunication, context, false);
						}
						else
							context.RegisterMissTarget("language", m.Key.Value);
					}
				}
				else
				{
					context.JsonContext.WritePropertyUtil(w, "language", m.LanguageCommunication, context, false);
				}
			}

			if (context.ShouldSerialize("address"))
			{

				if (m.Addresses == null || m.Addresses.Count == 0)
				{
					if (m.Key.HasValue && context.ShouldForceLoad("address", m.Key.Value))
					{
						var addressInstances = new List<EntityAddress>();
						addressInstances = new List<EntityAddress>(context.JsonContext.LoadCollection<EntityAddress>(m.Key.Value));
						if (addressInstances.Count > 0)
						{
							m.Addresses = addressInstances;
							shouldLoad = true;
							context.JsonContext.WritePropertyUtil(w, "address", m.Addresses, context, false);
						}
						else
							context.RegisterMissTarget("address", m.Key.Value);
					}
				}
				else
				{
					context.JsonContext.WritePropertyUtil(w, "address", m.Addresses, context, false);
				}
			}

			// Here the Model property is written before its key, the reverse of providerSpecialty.
			// The output order of properties follows the order of these blocks.
			if (context.ShouldSerialize("classConceptModel"))
			{

				if (m.ClassConcept == null)
				{
					if (m.Key.HasValue && context.ShouldForceLoad("classConceptModel", m.Key.Value))
					{
						var classConceptModelInstance = (Concept)null;
						// The class concept is looked up by ClassConceptKey. If that key is null,
						// the lookup still runs, and a null result registers a miss for the
						// Provider's key.
						classConceptModelInstance = context.JsonContext.LoadRelated<Concept>(m.ClassConceptKey);
						if (classConceptModelInstance != null)
						{
							m.ClassConcept = classConceptModelInstance;
							shouldLoad = true;
							context.JsonContext.WritePropertyUtil(w, "classConceptModel", m.ClassConcept, context, false);

						}
						else
							context.RegisterMissTarget("classConceptModel", m.Key.Value);
					}
				}
				else
				{
					context.JsonContext.WritePropertyUtil(w, "classConceptModel", m.ClassConcept, context, false);
				}
			}
			if (context.ShouldSerialize("classConcept"))
			{

				if (!m.ClassConceptKey.HasValue) { }
				else
				{
					context.JsonContext.WritePropertyUtil(w, "classConcept", m.ClassConceptKey, context, false);
				}
			}
			if (context.ShouldSerialize("creationActModel"))
			{

				if (m.CreationAct == null)
				{
					if (m.Key.HasValue && context.ShouldForceLoad("creationActModel", m.Key.Value))
					{
						// The creation act is loaded as an Act rather than a Concept, using
						// CreationActKey. The write, the miss handling and the shouldLoad rules
						// are the same as for the concept models.
						var creationActModelInstance = (Act)null;
						creationActModelInstance = context.JsonContext.LoadRelated<Act>(m.CreationActKey);
						if (creationActModelInstance != null)
						{
							m.CreationAct = creationActModelInstance;
							shouldLoad = true;
							context.JsonContext.WritePropertyUtil(w, "creationActModel", m.CreationAct, context, false);

						}
						else
							context.RegisterMissTarget("creationActModel", m.Key.Value);
					}
				}
				else
				{
					context.JsonContext.WritePropertyUtil(w, "creationActModel", m.CreationAct, context, false);
				}
			}
			if (context.ShouldSerialize("creationAct"))
			{

				if (!m.CreationActKey.HasValue) { }
				else
				{
					context.JsonContext.WritePropertyUtil(w, "creationAct", m.CreationActKey, context, false);
				}
			}
			if (context.ShouldSerialize("determinerConceptModel"))
			{

				if (m.DeterminerConcept == null)
				{
					if (m.Key.HasValue && context.ShouldForceLoad("determinerConceptModel", m.Key.Value))
					{
						var determinerConceptModelInstance = (Concept)null;
						determinerConceptModelInstance = context.JsonContext.LoadRelated<Concept>(m.DeterminerConceptKey);
						if (determinerConceptModelInstance != null)
						{
							m.DeterminerConcept = determinerConceptModelInstance;
							shouldLoad = true;
							context.JsonContext.WritePropertyUtil(w, "determinerConceptModel", m.DeterminerConcept, context, false);

						}
						else
							context.RegisterMissTarget("determinerConceptModel", m.Key.Value);
					}
				}
				else
				{
					context.JsonContext.WritePropertyUtil(w, "determinerConceptModel", m.DeterminerConcept, context, false);
				}
			}
			if (context.ShouldSerialize("determinerConcept"))
			{

				if (!m.DeterminerConceptKey.HasValue) { }
				else
				{
					context.JsonContext.WritePropertyUtil(w, "determinerConcept", m.DeterminerConceptKey, context, false);
				}
			}

			// Extensions, identifiers, names, notes, participations, relationships, tags and
			// telecoms below all repeat the collection pattern. A collection that is already
			// filled is written without any lookup or ShouldForceLoad call.
			if (context.ShouldSerialize("extension"))
			{

				if (m.Extensions == null || m.Extensions.Count == 0)
				{
					if (m.Key.HasValue && context.ShouldForceLoad("extension", m.Key.Value))
					{
						var extensionInstances = new List<EntityExtension>();
						extensionInstances = new List<EntityExtension>(context.JsonContext.LoadCollection<EntityExtension>(m.Key.Value));
						if (extensionInstances.Count > 0)
						{
							m.Extensions = extensionInstances;
							shouldLoad = true;
							context.JsonContext.WritePropertyUtil(w, "extension", m.Extensions, context, false);
						}
						else
							context.RegisterMissTarget("extension", m.Key.Value);
					}
				}
				else
				{
					context.JsonContext.WritePropertyUtil(w, "extension", m.Extensions, context, false);
				}
			}

			if (context.ShouldSerialize("identifier"))
			{

				if (m.Identifiers == null || m.Identifiers.Count == 0)
				{
					if (m.Key.HasValue && context.ShouldForceLoad("identifier", m.Key.Value))
					{
						var identifierInstances = new List<EntityIdentifier>();
						identifierInstances = new List<EntityIdentifier>(context.JsonContext.LoadCollection<EntityIdentifier>(m.Key.Value));
						if (identifierInstances.Count > 0)
						{
							m.Identifiers = identifierInstances;
							shouldLoad = true;
							context.JsonContext.WritePropertyUtil(w, "identifier", m.Identifiers, context, false);
						}
						else
							context.RegisterMissTarget("identifier", m.Key.Value);
					}
				}
				else
				{
					context.JsonContext.WritePropertyUtil(w, "identifier", m.Identifiers, context, false);
				}
			}

			if (context.ShouldSerialize("name"))
			{

				if (m.Names == null || m.Names.Count == 0)
				{
					if (m.Key.HasValue && context.ShouldForceLoad("name", m.Key.Value))
					{
						var nameInstances = new List<EntityName>();
						nameInstances = new List<EntityName>(context.JsonContext.LoadCollection<EntityName>(m.Key.Value));
						if (nameInstances.Count > 0)
						{
							m.Names = nameInstances;
							shouldLoad = true;
							context.JsonContext.WritePropertyUtil(w, "name", m.Names, context, false);
						}
						else
							context.RegisterMissTarget("name", m.Key.Value);
					}
				}
				else
				{
					context.JsonContext.WritePropertyUtil(w, "name", m.Names, context, false);
				}
			}

			if (context.ShouldSerialize("note"))
			{

				if (m.Notes == null || m.Notes.Count == 0)
				{
					if (m.Key.HasValue && context.ShouldForceLoad("note", m.Key.Value))
					{
						var noteInstances = new List<EntityNote>();
						noteInstances = new List<EntityNote>(context.JsonContext.LoadCollection<EntityNote>(m.Key.Value));
						if (noteInstances.Count > 0)
						{
							m.Notes = noteInstances;
							shouldLoad = true;
							context.JsonContext.WritePropertyUtil(w, "note", m.Notes, context, false);
						}
						else
							context.RegisterMissTarget("note", m.Key.Value);
					}
				}
				else
				{
					context.JsonContext.WritePropertyUtil(w, "note", m.Notes, context, false);
				}
			}

			if (context.ShouldSerialize("participation"))
			{

				if (m.Participations == null || m.Participations.Count == 0)
				{
					if (m.Key.HasValue && context.ShouldForceLoad("participation", m.Key.Value))
					{
						var participationInstances = new List<ActParticipation>();
						// Participations are ActParticipation rows but are still fetched by the
						// Provider's Key, like the entity-owned collections around them.
						participationInstances = new List<ActParticipation>(context.JsonContext.LoadCollection<ActParticipation>(m.Key.Value));
						if (participationInstances.Count > 0)
						{
							m.Participations = participationInstances;
							shouldLoad = true;
							context.JsonContext.WritePropertyUtil(w, "participation", m.Participations, context, false);
						}
						else
							context.RegisterMissTarget("participation", m.Key.Value);
					}
				}
				else
				{
					context.JsonContext.WritePropertyUtil(w, "participation", m.Participations, context, false);
				}
			}

			if (context.ShouldSerialize("relationship"))
			{

				if (m.Relationships == null || m.Relationships.Count == 0)
				{
					if (m.Key.HasValue && context.ShouldForceLoad("relationship", m.Key.Value))
					{
						var relationshipInstances = new List<EntityRelationship>();
						relationshipInstances = new List<EntityRelationship>(context.JsonContext.LoadCollection<EntityRelationship>(m.Key.Value));
						if (relationshipInstances.Count > 0)
						{
							m.Relationships = relationshipInstances;
							shouldLoad = true;
							context.JsonContext.WritePropertyUtil(w, "relationship", m.Relationships, context, false);
						}
						else
							context.RegisterMissTarget("relationship", m.Key.Value);
					}
				}
				else
				{
					context.JsonContext.WritePropertyUtil(w, "relationship", m.Relationships, context, false);
				}
			}

			if (context.ShouldSerialize("statusConceptModel"))
			{

				if (m.StatusConcept == null)
				{
					if (m.Key.HasValue && context.ShouldForceLoad("statusConceptModel", m.Key.Value))
					{
						var statusConceptModelInstance = (Concept)null;
						statusConceptModelInstance = context.JsonContext.LoadRelated<Concept>(m.StatusConceptKey);
						if (statusConceptModelInstance != null)
						{
							m.StatusConcept = statusConceptModelInstance;
							shouldLoad = true;
							context.JsonContext.WritePropertyUtil(w, "statusConceptModel", m.StatusConcept, context, false);

						}
						else
							context.RegisterMissTarget("statusConceptModel", m.Key.Value);
					}
				}
				else
				{
					context.JsonContext.WritePropertyUtil(w, "statusConceptModel", m.StatusConcept, context, false);
				}
			}
			if (context.ShouldSerialize("statusConcept"))
			{

				if (!m.StatusConceptKey.HasValue) { }
				else
				{
					context.JsonContext.WritePropertyUtil(w, "statusConcept", m.StatusConceptKey, context, false);
				}
			}

			if (context.ShouldSerialize("tag"))
			{

				if (m.Tags == null || m.Tags.Count == 0)
				{
					if (m.Key.HasValue && context.ShouldForceLoad("tag", m.Key.Value))
					{
						var tagInstances = new List<EntityTag>();
						tagInstances = new List<EntityTag>(context.JsonContext.LoadCollection<EntityTag>(m.Key.Value));
						if (tagInstances.Count > 0)
						{
							m.Tags = tagInstances;
							shouldLoad = true;
							context.JsonContext.WritePropertyUtil(w, "tag", m.Tags, context, false);
						}
						else
							context.RegisterMissTarget("tag", m.Key.Value);
					}
				}
				else
				{
					context.JsonContext.WritePropertyUtil(w, "tag", m.Tags, context, false);
				}
			}

			if (context.ShouldSerialize("telecom"))
			{

				if (m.Telecoms == null || m.Telecoms.Count == 0)
				{
					if (m.Key.HasValue && context.ShouldForceLoad("telecom", m.Key.Value))
					{
						var telecomInstances = new List<EntityTelecomAddress>();
						telecomInstances = new List<EntityTelecomAddress>(context.JsonContext.LoadCollection<EntityTelecomAddress>(m.Key.Value));
						if (telecomInstances.Count > 0)
						{
							m.Telecoms = telecomInstances;
							shouldLoad = true;
							context.JsonContext.WritePropertyUtil(w, "telecom", m.Telecoms, context, false);
						}
						else
							context.RegisterMissTarget("telecom", m.Key.Value);
					}
				}
				else
				{
					context.JsonContext.WritePropertyUtil(w, "telecom", m.Telecoms, context, false);
				}
			}
			// The template key is written before templateModel. The model is loaded as a
			// TemplateDefinition through TemplateKey when it is missing and a forced load is
			// approved.
			if (context.ShouldSerialize("template"))
			{

				if (!m.TemplateKey.HasValue) { }
				else
				{
					context.JsonContext.WritePropertyUtil(w, "template", m.TemplateKey, context, false);
				}
			}
			if (context.ShouldSerialize("templateModel"))
			{

				if (m.Template == null)
				{
					if (m.Key.HasValue && context.ShouldForceLoad("templateModel", m.Key.Value))
					{
						var templateModelInstance = (TemplateDefinition)null;
						templateModelInstance = context.JsonContext.LoadRelated<TemplateDefinition>(m.TemplateKey);
						if (templateModelInstance != null)
						{
							m.Template = templateModelInstance;
							shouldLoad = true;
							context.JsonContext.WritePropertyUtil(w, "templateModel", m.Template, context, false);

						}
						else
							context.RegisterMissTarget("templateModel", m.Key.Value);
					}
				}
				else
				{
					context.JsonContext.WritePropertyUtil(w, "templateModel", m.Template, context, false);
				}
			}
			if (context.ShouldSerialize("typeConceptModel"))
			{

				if (m.TypeConcept == null)
				{
					if (m.Key.HasValue && context.ShouldForceLoad("typeConceptModel", m.Key.Value))
					{
						var typeConceptModelInstance = (Concept)null;
						typeConceptModelInstance = context.JsonContext.LoadRelated<Concept>(m.TypeConceptKey);
						if (typeConceptModelInstance != null)
						{
							m.TypeConcept = typeConceptModelInstance;
							shouldLoad = true;
							context.JsonContext.WritePropertyUtil(w, "typeConceptModel", m.TypeConcept, context, false);

						}
						else
							context.RegisterMissTarget("typeConceptModel", m.Key.Value);
					}
				}
				else
				{
					context.JsonContext.WritePropertyUtil(w, "typeConceptModel", m.TypeConcept, context, false);
				}
			}
			if (context.ShouldSerialize("typeConcept"))
			{

				if (!m.TypeConceptKey.HasValue) { }
				else
				{
					context.JsonContext.WritePropertyUtil(w, "typeConcept", m.TypeConceptKey, context, false);
				}
			}
			// Version identifiers and the sequence number are written only when present. A missing
			// VersionKey also stops the cache update at the end, even if related data was loaded.
			if (context.ShouldSerialize("previousVersion"))
			{

				if (!m.PreviousVersionKey.HasValue) { }
				else
				{
					context.JsonContext.WritePropertyUtil(w, "previousVersion", m.PreviousVersionKey, context, false);
				}
			}
			if (context.ShouldSerialize("version"))
			{

				if (!m.VersionKey.HasValue) { }
				else
				{
					context.JsonContext.WritePropertyUtil(w, "version", m.VersionKey, context, false);
				}
			}
			if (context.ShouldSerialize("sequence"))
			{

				if (!m.VersionSequence.HasValue) { }
				else
				{
					context.JsonContext.WritePropertyUtil(w, "sequence", m.VersionSequence, context, false);
				}
			}

			if (context.ShouldSerialize("creationTimeModel"))
			{

				var creationTimeModelString = m.CreationTime;
				// The condition is the constant false, so the else branch always runs.
				// creationTimeModel is therefore written whenever the context selects it, even for
				// a default timestamp.
				if (false) { }
				else
				{
					context.JsonContext.WritePropertyUtil(w, "creationTimeModel", m.CreationTime, context, false);
				}
			}
			if (context.ShouldSerialize("creationTime"))
			{

				// The string form creationTime is independent of creationTimeModel, so both can
				// appear in the same object. A null string leaves only the model form.
				if (m.CreationTimeXml == null)
				{

				}
				else
				{
					context.JsonContext.WritePropertyUtil(w, "creationTime", m.CreationTimeXml, context, false);

				}
			}
			if (context.ShouldSerialize("obsoletionTimeModel"))
			{

				// ObsoletionTime is nullable, so a Provider that is not obsolete emits neither
				// obsoletionTimeModel nor, when its string form is also null, obsoletionTime.
				if (!m.ObsoletionTime.HasValue) { }
				else
				{
					context.JsonContext.WritePropertyUtil(w, "obsoletionTimeModel", m.ObsoletionTime, context, false);
				}
			}
			if (context.ShouldSerialize("obsoletionTime"))
			{

				if (m.ObsoletionTimeXml == null)
				{

				}
				else
				{
					context.JsonContext.WritePropertyUtil(w, "obsoletionTime", m.ObsoletionTimeXml, context, false);

				}
			}
			if (context.ShouldSerialize("createdBy"))
			{

				// Only the keys of the creating and obsoleting users are written. Deserialize also
				// accepts the createdByModel and obsoletedByModel objects as SecurityUser values.
				if (!m.CreatedByKey.HasValue) { }
				else
				{
					context.JsonContext.WritePropertyUtil(w, "createdBy", m.CreatedByKey, context, false);
				}
			}
			if (context.ShouldSerialize("obsoletedBy"))
			{

				if (!m.ObsoletedByKey.HasValue) { }
				else
				{
					context.JsonContext.WritePropertyUtil(w, "obsoletedBy", m.ObsoletedByKey, context, false);
				}
			}
			if (context.ShouldSerialize("id"))
			{

				// The id is written last. The same Key gates every forced load above, so a
				// Provider without a Key never triggers a lookup or a missed-target registration.
				if (!m.Key.HasValue) { }
				else
				{
					context.JsonContext.WritePropertyUtil(w, "id", m.Key, context, false);
				}
			}
			// All four conditions must hold. For example, a Provider with Key and VersionKey whose
			// names were just force-loaded and whose LoadState is nonzero is added to the cache.
			// The same Provider with every property already attached is not, because shouldLoad
			// stays false.
			if (shouldLoad && m.LoadState != 0 && m.Key.HasValue && m.VersionKey.HasValue)
			{
				// If no IDataCachingService is registered, the as-cast gives null and the
				// null-conditional call skips Add, so serialization still succeeds without a
				// cache.
				var cacheService = ApplicationServiceContext.Current.GetService(typeof(IDataCachingService)) as IDataCachingService;
				cacheService?.Add(m);
						}

		}
		/// <summary>
		/// Deserialize the object
		/// </summary>
		public object Deserialize(JsonReader r, Type asType, JsonSerializationContext context)
		{
			// Members with no matching JSON property keep the values a new Provider starts with.
			var retVal = new Provider();
			var depth = r.Depth;
			// depth is the reader depth at which this object's EndObject will appear. Called on a
			// StartObject at depth 0, the matching EndObject is also at depth 0. Called after a
			// $type value that sits at depth 1 inside a root object, the decrement gives 0, which
			// matches the root's closing brace.
			if (r.TokenType != JsonToken.StartObject)
				depth--;
			// Each pass reads one token. Only a property name or this object's own EndObject is
			// expected here, because every branch consumes a whole property.
			while (r.Read())
			{
				// Names are compared with string.Equals against r.Value, which is ordinal and
				// case-sensitive, so "ID" or "Id" falls to the skip branch.
				if (r.TokenType == JsonToken.PropertyName) // data
				{
					if ("id".Equals(r.Value))
					{
						// The extra Read moves from the property name to its value before
						// ReadElementUtil. Each value gets a new JsonSerializationContext built
						// from the property name, the shared JsonContext, retVal and the current
						// context.
						r.Read();
						var result = context.JsonContext.ReadElementUtil(r, typeof(Guid?),new JsonSerializationContext("id", context.JsonContext, retVal, context));
						// A null result leaves the member unchanged, so an explicit JSON null and
						// a missing property end the same way. If a name appears twice, the later
						// non-null value overwrites the earlier one.
						if (result != null)
						{
										retVal.Key = (Guid?)result;

						}
					}
					else if ("obsoletedBy".Equals(r.Value))
					{
						r.Read();
						var result = context.JsonContext.ReadElementUtil(r, typeof(Guid?),new JsonSerializationContext("obsoletedBy", context.JsonContext, retVal, context));
						if (result != null)
						{
										retVal.ObsoletedByKey = (Guid?)result;

						}
					}
					else if ("createdBy".Equals(r.Value))
					{
						r.Read();
						var result = context.JsonContext.ReadElementUtil(r, typeof(Guid?),new JsonSerializationContext("createdBy", context.JsonContext, retVal, context));
						if (result != null)
						{
										retVal.CreatedByKey = (Guid?)result;

						}
					}
					else if ("obsoletedByModel".Equals(r.Value))
					{
						r.Read();
						// The user objects are read as full SecurityUser values under the Model
						// names, while the plain createdBy and obsoletedBy names above hold only
						// their Guid keys.
						var result = context.JsonContext.ReadElementUtil(r, typeof(SecurityUser),new JsonSerializationContext("obsoletedByModel", context.JsonContext, retVal, context));
						if (result != null)
						{
										retVal.ObsoletedBy = (SecurityUser)result;

						}
					}
					else if ("createdByModel".Equals(r.Value))
					{
						r.Read();
						var result = context.JsonContext.ReadElementUtil(r, typeof(SecurityUser),new JsonSerializationContext("createdByModel", context.JsonContext, retVal, context));
						if (result != null)
						{
										retVal.CreatedBy = (SecurityUser)result;

						}
					}
					else if ("obsoletionTime".Equals(r.Value))
					{
						r.Read();
						var result = context.JsonContext.ReadElementUtil(r, typeof(string),new JsonSerializationContext("obsoletionTime", context.JsonContext, retVal, context));
						if (result != null)
						{
										retVal.ObsoletionTimeXml = (string)result;

						}
					}
					else if ("obsoletionTimeModel".Equals(r.Value))
					{
						r.Read();
						var result = context.JsonContext.ReadElementUtil(r, typeof(DateTimeOffset?),new JsonSerializationContext("obsoletionTimeModel", context.JsonContext, retVal, context));
						if (result != null)
						{
										retVal.ObsoletionTime = (DateTimeOffset?)result;

						}
					}
					else if ("creationTime".Equals(r.Value))
					{
						r.Read();
						var result = context.JsonContext.ReadElementUtil(r, typeof(string),new JsonSerializationContext("creationTime", context.JsonContext, retVal, context));
						if (result != null)
						{
										retVal.CreationTimeXml = (string)result;

						}
					}
					else if ("creationTimeModel".Equals(r.Value))
					{
						r.Read();
						// creationTimeModel is read as a non-nullable DateTimeOffset, and the
						// boxed result is unboxed by the cast. The string form creationTime above
						// is stored separately in CreationTimeXml.
						var result = context.JsonContext.ReadElementUtil(r, typeof(DateTimeOffset),new JsonSerializationContext("creationTimeModel", context.JsonContext, retVal, context));
						if (result != null)
						{
										retVal.CreationTime = (DateTimeOffset)result;

						}
					}
					else if ("sequence".Equals(r.Value))
					{
						r.Read();
						// The version sequence is read as a nullable decimal into VersionSequence,
						// the same member Serialize writes under sequence.
						var result = context.JsonContext.ReadElementUtil(r, typeof(decimal?),new JsonSerializationContext("sequence", context.JsonContext, retVal, context));
						if (result != null)
						{
										retVal.VersionSequence = (decimal?)result;

						}
					}
					else if ("version".Equals(r.Value))
					{
						r.Read();
						var result = context.JsonContext.ReadElementUtil(r, typeof(Guid?),new JsonSerializationContext("version", context.JsonContext, retVal, context));
						if (result != null)
						{
										retVal.VersionKey = (Guid?)result;

						}
					}
					else if ("previousVersion".Equals(r.Value))
					{
						r.Read();
						var result = context.JsonContext.ReadElementUtil(r, typeof(Guid?),new JsonSerializationContext("previousVersion", context.JsonContext, retVal, context));
						if (result != null)
						{
										retVal.PreviousVersionKey = (Guid?)result;

						}
					}
					else if ("typeConcept".Equals(r.Value))
					{
						r.Read();
						var result = context.JsonContext.ReadElementUtil(r, typeof(Guid?),new JsonSerializationContext("typeConcept", context.JsonContext, retVal, context));
						if (result != null)
						{
										retVal.TypeConceptKey = (Guid?)result;

						}
					}
					else if ("typeConceptModel".Equals(r.Value))
					{
						r.Read();
						var result = context.JsonContext.ReadElementUtil(r, typeof(Concept),new JsonSerializationContext("typeConceptModel", context.JsonContext, retVal, context));
						if (result != null)
						{
										retVal.TypeConcept = (Concept)result;

						}
					}
					else if ("templateModel".Equals(r.Value))
					{
						r.Read();
						var result = context.JsonContext.ReadElementUtil(r, typeof(TemplateDefinition),new JsonSerializationContext("templateModel", context.JsonContext, retVal, context));
						if (result != null)
						{
										retVal.Template = (TemplateDefinition)result;

						}
					}
					else if ("template".Equals(r.Value))
					{
						r.Read();
						var result = context.JsonContext.ReadElementUtil(r, typeof(Guid?),new JsonSerializationContext("template", context.JsonContext, retVal, context));
						if (result != null)
						{
										retVal.TemplateKey = (Guid?)result;

						}
					}
					else if ("telecom".Equals(r.Value))
					{
						r.Read();
						// Collections come back as concrete List instances and replace any list
						// already on retVal as a whole, rather than being merged with it.
						var result = context.JsonContext.ReadElementUtil(r, typeof(List<EntityTelecomAddress>),new JsonSerializationContext("telecom", context.JsonContext, retVal, context));
						if (result != null)
						{
										retVal.Telecoms = (List<EntityTelecomAddress>)result;

						}
					}
					else if ("tag".Equals(r.Value))
					{
						r.Read();
						var result = context.JsonContext.ReadElementUtil(r, typeof(List<EntityTag>),new JsonSerializationContext("tag", context.JsonContext, retVal, context));
						if (result != null)
						{
										retVal.Tags = (List<EntityTag>)result;

						}
					}
					else if ("statusConcept".Equals(r.Value))
					{
						r.Read();
						var result = context.JsonContext.ReadElementUtil(r, typeof(Guid?),new JsonSerializationContext("statusConcept", context.JsonContext, retVal, context));
						if (result != null)
						{
										retVal.StatusConceptKey = (Guid?)result;

						}
					}
					else if ("statusConceptModel".Equals(r.Value))
					{
						r.Read();
						var result = context.JsonContext.ReadElementUtil(r, typeof(Concept),new JsonSerializationContext("statusConceptModel", context.JsonContext, retVal, context));
						if (result != null)
						{
										retVal.StatusConcept = (Concept)result;

						}
					}
					else if ("relationship".Equals(r.Value))
					{
						r.Read();
						var result = context.JsonContext.ReadElementUtil(r, typeof(List<EntityRelationship>),new JsonSerializationContext("relationship", context.JsonContext, retVal, context));
						if (result != null)
						{
										retVal.Relationships = (List<EntityRelationship>)result;

						}
					}
					else if ("participation".Equals(r.Value))
					{
						r.Read();
						var result = context.JsonContext.ReadElementUtil(r, typeof(List<ActParticipation>),new JsonSerializationContext("participation", context.JsonContext, retVal, context));
						if (result != null)
						{
										retVal.Participations = (List<ActParticipation>)result;

						}
					}
					else if ("note".Equals(r.Value))
					{
						r.Read();
						var result = context.JsonContext.ReadElementUtil(r, typeof(List<EntityNote>),new JsonSerializationContext("note", context.JsonContext, retVal, context));
						if (result != null)
						{
										retVal.Notes = (List<EntityNote>)result;

						}
					}
					else if ("name".Equals(r.Value))
					{
						r.Read();
						var result = context.JsonContext.ReadElementUtil(r, typeof(List<EntityName>),new JsonSerializationContext("name", context.JsonContext, retVal, context));
						if (result != null)
						{
										retVal.Names = (List<EntityName>)result;

						}
					}
					else if ("identifier".Equals(r.Value))
					{
						r.Read();
						var result = context.JsonContext.ReadElementUtil(r, typeof(List<EntityIdentifier>),new JsonSerializationContext("identifier", context.JsonContext, retVal, context));
						if (result != null)
						{
										retVal.Identifiers = (List<EntityIdentifier>)result;

						}
					}
					else if ("extension".Equals(r.Value))
					{
						r.Read();
						var result = context.JsonContext.ReadElementUtil(r, typeof(List<EntityExtension>),new JsonSerializationContext("extension", context.JsonContext, retVal, context));
						if (result != null)
						{
										retVal.Extensions = (List<EntityExtension>)result;

						}
					}
					else if ("determinerConcept".Equals(r.Value))
					{
						r.Read();
						var result = context.JsonContext.ReadElementUtil(r, typeof(Guid?),new JsonSerializationContext("determinerConcept", context.JsonContext, retVal, context));
						if (result != null)
						{
										retVal.DeterminerConceptKey = (Guid?)result;

						}
					}
					else if ("determinerConceptModel".Equals(r.Value))
					{
						r.Read();
						var result = context.JsonContext.ReadElementUtil(r, typeof(Concept),new JsonSerializationContext("determinerConceptModel", context.JsonContext, retVal, context));
						if (result != null)
						{
										retVal.DeterminerConcept = (Concept)result;

						}
					}
					else if ("creationAct".Equals(r.Value))
					{
						r.Read();
						var result = context.JsonContext.ReadElementUtil(r, typeof(Guid?),new JsonSerializationContext("creationAct", context.JsonContext, retVal, context));
						if (result != null)
						{
										retVal.CreationActKey = (Guid?)result;

						}
					}
					else if ("creationActModel".Equals(r.Value))
					{
						r.Read();
						var result = context.JsonContext.ReadElementUtil(r, typeof(Act),new JsonSerializationContext("creationActModel", context.JsonContext, retVal, context));
						if (result != null)
						{
										retVal.CreationAct = (Act)result;

						}
					}
					else if ("classConcept".Equals(r.Value))
					{
						r.Read();
						var result = context.JsonContext.ReadElementUtil(r, typeof(Guid?),new JsonSerializationContext("classConcept", context.JsonContext, retVal, context));
						if (result != null)
						{
										retVal.ClassConceptKey = (Guid?)result;

						}
					}
					else if ("classConceptModel".Equals(r.Value))
					{
						r.Read();
						var result = context.JsonContext.ReadElementUtil(r, typeof(Concept),new JsonSerializationContext("classConceptModel", context.JsonContext, retVal, context));
						if (result != null)
						{
										retVal.ClassConcept = (Concept)result;

						}
					}
					else if ("address".Equals(r.Value))
					{
						r.Read();
						var result = context.JsonContext.ReadElementUtil(r, typeof(List<EntityAddress>),new JsonSerializationContext("address", context.JsonContext, retVal, context));
						if (result != null)
						{
										retVal.Addresses = (List<EntityAddress>)result;

						}
					}
					else if ("language".Equals(r.Value))
					{
						r.Read();
						var result = context.JsonContext.ReadElementUtil(r, typeof(List<PersonLanguageCommunication>),new JsonSerializationContext("language", context.JsonContext, retVal, context));
						if (result != null)
						{
										((Person)retVal).LanguageCommunication = (List<PersonLanguageCommunication>)result;

						}
					}
					else if ("dateOfBirth".Equals(r.Value))
					{
						r.Read();
						var result = context.JsonContext.ReadElementUtil(r, typeof(string),new JsonSerializationContext("dateOfBirth", context.JsonContext, retVal, context));
						if (result != null)
						{
										((Person)retVal).DateOfBirthXml = (string)result;

						}
					}
					else if ("dateOfBirthPrecision".Equals(r.Value))
					{
						r.Read();
						// The precision is read as a nullable DatePrecision, separately from the
						// dateOfBirth string. Either one can arrive without the other.
						var result = context.JsonContext.ReadElementUtil(r, typeof(DatePrecision?),new JsonSerializationContext("dateOfBirthPrecision", context.JsonContext, retVal, context));
						if (result != null)
						{
										((Person)retVal).DateOfBirthPrecision = (DatePrecision?)result;

						}
					}
					else if ("providerSpecialtyModel".Equals(r.Value))
					{
						r.Read();
						// retVal is always a Provider in this method, so the as-cast here never
						// yields null.
						var result = context.JsonContext.ReadElementUtil(r, typeof(Concept),new JsonSerializationContext("providerSpecialtyModel", context.JsonContext, retVal, context));
						if (result != null)
						{
										(retVal as Provider).ProviderSpecialty = (Concept)result;

						}
					}
					else if ("providerSpecialty".Equals(r.Value))
					{
						r.Read();
						var result = context.JsonContext.ReadElementUtil(r, typeof(Guid?),new JsonSerializationContext("providerSpecialty", context.JsonContext, retVal, context));
						if (result != null)
						{
										(retVal as Provider).ProviderSpecialtyKey = (Guid?)result;

						}
					}
					else if ("$type" == r.Value as String)
					{
						// ReadAsString moves the reader onto the $type value and returns it as a
						// string. The binder maps that name, together with the fixed assembly
						// name, to a Type.
						var typeName = this.m_binder.BindToType("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString());
						// When the bound type is Provider itself, nothing changes: reading
						// continues into retVal, and properties before and after $type all land
						// there.
						if (typeName != typeof(Provider))
						{
							// For another type, that type's formatter continues from the current
							// reader position, so properties after $type are read only by it. The
							// Provider cast throws InvalidCastException if that formatter's result
							// is not a Provider or a subtype.
							var retVal2 = (Provider)context.JsonContext.GetFormatter(typeName).Deserialize(r, typeName, context);
							// Properties read before $type exist only in retVal, so retVal is
							// passed to CopyObjectData on the subtype result before that result is
							// returned in place of retVal.
							retVal2.CopyObjectData(retVal, true);
							return retVal2;
						}
					}
					else
						r.Skip();
				}
				else if (r.TokenType == JsonToken.EndObject && r.Depth == depth)
					return retVal;
				else
					throw new JsonSerializationException("JSON in invalid state");
			}
			// This is reached only when the reader runs out of tokens before the matching
			// EndObject, and it returns whatever was read so far instead of raising an error.
			return retVal;
		}
		/// <summary>
		/// Not supported
		/// </summary>
		public Object FromSimpleValue(Object o)
		{
			// Returns null for every input, so a Provider cannot be rebuilt from a simple value
			// through this formatter.
			return null;
		}

		/// <summary>
		/// Get simple value
		/// </summary>
		public object GetSimpleValue(object o)
		{
			// Returns null for every input, so no Provider is reduced to a simple value; only the
			// full object form from Serialize is produced.
			return null;
		}
	}
}
