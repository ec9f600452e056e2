/*
 * Converts an Organization entity to and from the JSON view-model form through a formatter
 * registered for that type. Serialize writes each property that the context asks for. When a
 * related model or child collection is not yet in memory and the context requests a forced load,
 * it fetches it through the JSON context, attaches it to the entity and writes it. If anything was
 * loaded that way, the enriched entity is handed to the caching service at the end. Deserialize
 * walks one JSON object token by token and fills a new Organization. When a "$type" property names
 * another type, it hands off to that type's formatter.
 */
using Newtonsoft.Json;
using ObveLor.Core.Diagnostics;
using ObveLor.Core.Model.Serialization;
using System;
 
namespace ObveLor.Core.Model.Json.Formatter
{
	/// <summary>
	/// JSON Organization formatter
	/// </summary>
	public class OrganizationViewModelSerializer : ObveLor.Core.Applets.ViewModel.Json.IJsonViewModelTypeFormatter
	{
 
		/// <summary>Gets the handled type.</summary>
		public Type HandlesType
		{
			get
			{
				// Returns the entity type this formatter is matched against, so the JSON context
				// can pick it for Organization values.
				return typeof(ObveLor.Core.Model.Entities.Organization);
			}
		}
 
		/// <summary>Serializes the specified object.</summary>
		public void Serialize(Newtonsoft.Json.JsonWriter w, ObveLor.Core.Model.IdentifiedData o, ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext context)
		{
 
			// A null entity is rejected before the cast. Without this check the cast below would
			// succeed with null and every property access after it would fail.
			if (o == null)
			{
				throw new ArgumentNullException(nameof(o));
			}
			// _lazySet records whether any property was fetched during this call. It stays false
			// unless a load returns data, and it decides the caching step at the end of the
			// method.
			ObveLor.Core.Model.Entities.Organization _realData = null; ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext _refContext = null; bool _lazySet = false;
			// The cast throws InvalidCastException when the object is some other IdentifiedData
			// type. A subclass of Organization passes the cast.
			try
			{
				_realData = (ObveLor.Core.Model.Entities.Organization)o;
			}
			catch (Exception e) {
				// The original exception only goes to the trace. The ArgumentException thrown next
				// carries the actual and expected type names but no inner exception.
				this.m_tracer.TraceError(string.Format("Casting Error: {0}", e));
				throw new ArgumentException(string.Format("Invalid type {0} provided, expected {1}", o.GetType(), typeof(ObveLor.Core.Model.Entities.Organization)));
			}
			// Every "Model" property follows one pattern. If the context excludes the name,
			// nothing is written. If the object is already attached, it is written as is. If it is
			// missing, a load happens only when the entity has a Key and the context forces a load
			// for that name and key. For example, with IndustryConcept null, Key set and a forced
			// load, a found Concept is attached and written. A null result is recorded as a miss
			// and nothing is written.
			if (context.ShouldSerialize("industryConceptModel"))
			{
				if (_realData.IndustryConcept == null)
				{
					// An entity without a Key never loads anything, because both the force check
					// and the miss registration need Key.Value. The property is then simply left
					// out of the output.
					if (_realData.Key.HasValue && context.ShouldForceLoad("industryConceptModel", _realData.Key.Value))
					{
						{
							ObveLor.Core.Model.DataTypes.Concept _loaded = null;
							// The related object is looked up by the entity's own foreign key,
							// IndustryConceptKey, not by the Organization Key. The Organization
							// Key only takes part in the force-load check.
							_loaded = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept>(_realData.IndustryConceptKey);
							if (_loaded != null)
							{
								// The loaded Concept is assigned onto the caller's entity, so the
								// object passed in is changed by serializing it, not just read.
								_realData.IndustryConcept = _loaded;
								// Marks that the entity now holds data it did not have before,
								// which makes it a candidate for the cache at the end.
								_lazySet = true;
								context.JsonContext.WritePropertyUtil(w, "industryConceptModel", _realData.IndustryConcept, context, false);
							}
							else
							{
								// A failed load is recorded against the property name and entity
								// Key in the context. That tells the context this lookup came back
								// empty for this entity.
								context.RegisterMissTarget("industryConceptModel", _realData.Key.Value);
							}
						}
					}
				}
				else
				{
					// An already attached model is written without checking whether it matches
					// IndustryConceptKey. The model and the key are written as two separate
					// properties.
					context.JsonContext.WritePropertyUtil(w, "industryConceptModel", _realData.IndustryConcept, context, false);
				}
			}
			// The plain key property is written on its own, after the model. A null key writes
			// nothing, so the JSON then has no "industryConcept" field at all rather than a null
			// value.
			if (context.ShouldSerialize("industryConcept"))
			{
				if (_realData.IndustryConceptKey == null)
					;
				else
				{
					context.JsonContext.WritePropertyUtil(w, "industryConcept", _realData.IndustryConceptKey, context, false);
				}
			}
			if (context.ShouldSerialize("address"))
			{
				// Collections use the same pattern as models. The difference is that both null and
				// empty count as "not loaded", so an entity whose address list is empty may still
				// trigger a load when the context forces it.
				if (_realData.Addresses == null || _realData.Addresses.Count == 0)
				{
					if (_realData.Key.HasValue && context.ShouldForceLoad("address", _realData.Key.Value))
					{
						{
							System.Collections.Generic.List<ObveLor.Core.Model.Entities.EntityAddress> _loaded = null;
							// Child collections are fetched by the Organization Key itself. The
							// result is copied into a new List, so the entity gets a list it owns,
							// whatever enumerable LoadCollection returns.
							_loaded = new System.Collections.Generic.List<ObveLor.Core.Model.Entities.EntityAddress>(context.JsonContext.LoadCollection<ObveLor.Core.Model.Entities.EntityAddress>(_realData.Key.Value));
							// A load that returns zero items counts as a miss, just like a null
							// from LoadRelated. The empty list is not assigned, so the entity's
							// original null or empty collection stays in place.
							if (_loaded.Count > 0)
							{
								_realData.Addresses = _loaded;
								_lazySet = true;
								context.JsonContext.WritePropertyUtil(w, "address", _realData.Addresses, context, false);
							}
							else
							{
								context.RegisterMissTarget("address", _realData.Key.Value);
							}
						}
					}
				}
				else
				{
					// A non-empty in-memory collection is written whole, with no load and no
					// change to the entity.
					context.JsonContext.WritePropertyUtil(w, "address", _realData.Addresses, context, false);
				}
			}
			// The class concept follows the same model pattern as the industry concept. It is
			// looked up through ClassConceptKey and then written before its plain key property.
			if (context.ShouldSerialize("classConceptModel"))
			{
				if (_realData.ClassConcept == null)
				{
					if (_realData.Key.HasValue && context.ShouldForceLoad("classConceptModel", _realData.Key.Value))
					{
						{
							ObveLor.Core.Model.DataTypes.Concept _loaded = null;
							_loaded = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept>(_realData.ClassConceptKey);
							if (_loaded != null)
							{
								_realData.ClassConcept = _loaded;
								_lazySet = true;
								context.JsonContext.WritePropertyUtil(w, "classConceptModel", _realData.ClassConcept, context, false);
							}
							else
							{
								context.RegisterMissTarget("classConceptModel", _realData.Key.Value);
							}
						}
					}
				}
				else
				{
					context.JsonContext.WritePropertyUtil(w, "classConceptModel", _realData.ClassConcept, context, false);
				}
			}
			if (context.ShouldSerialize("classConcept"))
			{
				if (_realData.ClassConceptKey == null)
					;
				else
				{
					context.JsonContext.WritePropertyUtil(w, "classConcept", _realData.ClassConceptKey, context, false);
				}
			}
			// The creation act is loaded as an Act rather than a Concept. Otherwise it goes
			// through the same force-load, attach-and-write or register-miss steps.
			if (context.ShouldSerialize("creationActModel"))
			{
				if (_realData.CreationAct == null)
				{
					if (_realData.Key.HasValue && context.ShouldForceLoad("creationActModel", _realData.Key.Value))
					{
						{
							ObveLor.Core.Model.Acts.Act _loaded = null;
							_loaded = context.JsonContext.LoadRelated<ObveLor.Core.Model.Acts.Act>(_realData.CreationActKey);
							if (_loaded != null)
							{
								_realData.CreationAct = _loaded;
								_lazySet = true;
								context.JsonContext.WritePropertyUtil(w, "creationActModel", _realData.CreationAct, context, false);
							}
							else
							{
								context.RegisterMissTarget("creationActModel", _realData.Key.Value);
							}
						}
					}
				}
				else
				{
					context.JsonContext.WritePropertyUtil(w, "creationActModel", _realData.CreationAct, context, false);
				}
			}
			if (context.ShouldSerialize("creationAct"))
			{
				if (_realData.CreationActKey == null)
					;
				else
				{
					context.JsonContext.WritePropertyUtil(w, "creationAct", _realData.CreationActKey, context, false);
				}
			}
			// The determiner concept is looked up through DeterminerConceptKey with the same
			// lazy-load rules. On a miss, nothing is written for "determinerConceptModel".
			if (context.ShouldSerialize("determinerConceptModel"))
			{
				if (_realData.DeterminerConcept == null)
				{
					if (_realData.Key.HasValue && context.ShouldForceLoad("determinerConceptModel", _realData.Key.Value))
					{
						{
							ObveLor.Core.Model.DataTypes.Concept _loaded = null;
							_loaded = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept>(_realData.DeterminerConceptKey);
							if (_loaded != null)
							{
								_realData.DeterminerConcept = _loaded;
								_lazySet = true;
								context.JsonContext.WritePropertyUtil(w, "determinerConceptModel", _realData.DeterminerConcept, context, false);
							}
							else
							{
								context.RegisterMissTarget("determinerConceptModel", _realData.Key.Value);
							}
						}
					}
				}
				else
				{
					context.JsonContext.WritePropertyUtil(w, "determinerConceptModel", _realData.DeterminerConcept, context, false);
				}
			}
			if (context.ShouldSerialize("determinerConcept"))
			{
				if (_realData.DeterminerConceptKey == null)
					;
				else
				{
					context.JsonContext.WritePropertyUtil(w, "determinerConcept", _realData.DeterminerConceptKey, context, false);
				}
			}
			// Extensions, identifiers, names, notes, participations, relationships, tags and
			// telecoms all repeat the collection pattern. Each loads by the entity Key and
			// replaces the entity's list only when the load returns at least one item.
			if (context.ShouldSerialize("extension"))
			{
				if (_realData.Extensions == null || _realData.Extensions.Count == 0)
				{
					if (_realData.Key.HasValue && context.ShouldForceLoad("extension", _realData.Key.Value))
					{
						{
							System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.EntityExtension> _loaded = null;
							_loaded = new System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.EntityExtension>(context.JsonContext.LoadCollection<ObveLor.Core.Model.DataTypes.EntityExtension>(_realData.Key.Value));
							if (_loaded.Count > 0)
							{
								_realData.Extensions = _loaded;
								_lazySet = true;
								context.JsonContext.WritePropertyUtil(w, "extension", _realData.Extensions, context, false);
							}
							else
							{
								context.RegisterMissTarget("extension", _realData.Key.Value);
							}
						}
					}
				}
				else
				{
					context.JsonContext.WritePropertyUtil(w, "extension", _realData.Extensions, context, false);
				}
			}
			// Identifiers are fetched as EntityIdentifier items. An empty result registers a miss
			// under "identifier" with the entity Key.
			if (context.ShouldSerialize("identifier"))
			{
				if (_realData.Identifiers == null || _realData.Identifiers.Count == 0)
				{
					if (_realData.Key.HasValue && context.ShouldForceLoad("identifier", _realData.Key.Value))
					{
						{
							System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.EntityIdentifier> _loaded = null;
							_loaded = new System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.EntityIdentifier>(context.JsonContext.LoadCollection<ObveLor.Core.Model.DataTypes.EntityIdentifier>(_realData.Key.Value));
							if (_loaded.Count > 0)
							{
								_realData.Identifiers = _loaded;
								_lazySet = true;
								context.JsonContext.WritePropertyUtil(w, "identifier", _realData.Identifiers, context, false);
							}
							else
							{
								context.RegisterMissTarget("identifier", _realData.Key.Value);
							}
						}
					}
				}
				else
				{
					context.JsonContext.WritePropertyUtil(w, "identifier", _realData.Identifiers, context, false);
				}
			}
			// Names are handled the same way. Once loaded, the name list stays on the entity and
			// the caching step at the end may store it with that list.
			if (context.ShouldSerialize("name"))
			{
				if (_realData.Names == null || _realData.Names.Count == 0)
				{
					if (_realData.Key.HasValue && context.ShouldForceLoad("name", _realData.Key.Value))
					{
						{
							System.Collections.Generic.List<ObveLor.Core.Model.Entities.EntityName> _loaded = null;
							_loaded = new System.Collections.Generic.List<ObveLor.Core.Model.Entities.EntityName>(context.JsonContext.LoadCollection<ObveLor.Core.Model.Entities.EntityName>(_realData.Key.Value));
							if (_loaded.Count > 0)
							{
								_realData.Names = _loaded;
								_lazySet = true;
								context.JsonContext.WritePropertyUtil(w, "name", _realData.Names, context, false);
							}
							else
							{
								context.RegisterMissTarget("name", _realData.Key.Value);
							}
						}
					}
				}
				else
				{
					context.JsonContext.WritePropertyUtil(w, "name", _realData.Names, context, false);
				}
			}
			if (context.ShouldSerialize("note"))
			{
				if (_realData.Notes == null || _realData.Notes.Count == 0)
				{
					if (_realData.Key.HasValue && context.ShouldForceLoad("note", _realData.Key.Value))
					{
						{
							System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.EntityNote> _loaded = null;
							_loaded = new System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.EntityNote>(context.JsonContext.LoadCollection<ObveLor.Core.Model.DataTypes.EntityNote>(_realData.Key.Value));
							if (_loaded.Count > 0)
							{
								_realData.Notes = _loaded;
								_lazySet = true;
								context.JsonContext.WritePropertyUtil(w, "note", _realData.Notes, context, false);
							}
							else
							{
								context.RegisterMissTarget("note", _realData.Key.Value);
							}
						}
					}
				}
				else
				{
					context.JsonContext.WritePropertyUtil(w, "note", _realData.Notes, context, false);
				}
			}
			// Participations are fetched as ActParticipation items, keyed by the Organization Key
			// like every other child collection here.
			if (context.ShouldSerialize("participation"))
			{
				if (_realData.Participations == null || _realData.Participations.Count == 0)
				{
					if (_realData.Key.HasValue && context.ShouldForceLoad("participation", _realData.Key.Value))
					{
						{
							System.Collections.Generic.List<ObveLor.Core.Model.Acts.ActParticipation> _loaded = null;
							_loaded = new System.Collections.Generic.List<ObveLor.Core.Model.Acts.ActParticipation>(context.JsonContext.LoadCollection<ObveLor.Core.Model.Acts.ActParticipation>(_realData.Key.Value));
							if (_loaded.Count > 0)
							{
								_realData.Participations = _loaded;
								_lazySet = true;
								context.JsonContext.WritePropertyUtil(w, "participation", _realData.Participations, context, false);
							}
							else
							{
								context.RegisterMissTarget("participation", _realData.Key.Value);
							}
						}
					}
				}
				else
				{
					context.JsonContext.WritePropertyUtil(w, "participation", _realData.Participations, context, false);
				}
			}
			// Relationships are loaded by the same entity-key lookup. A non-empty result replaces
			// the entity's Relationships list before it is written.
			if (context.ShouldSerialize("relationship"))
			{
				if (_realData.Relationships == null || _realData.Relationships.Count == 0)
				{
					if (_realData.Key.HasValue && context.ShouldForceLoad("relationship", _realData.Key.Value))
					{
						{
							System.Collections.Generic.List<ObveLor.Core.Model.Entities.EntityRelationship> _loaded = null;
							_loaded = new System.Collections.Generic.List<ObveLor.Core.Model.Entities.EntityRelationship>(context.JsonContext.LoadCollection<ObveLor.Core.Model.Entities.EntityRelationship>(_realData.Key.Value));
							if (_loaded.Count > 0)
							{
								_realData.Relationships = _loaded;
								_lazySet = true;
								context.JsonContext.WritePropertyUtil(w, "relationship", _realData.Relationships, context, false);
							}
							else
							{
								context.RegisterMissTarget("relationship", _realData.Key.Value);
							}
						}
					}
				}
				else
				{
					context.JsonContext.WritePropertyUtil(w, "relationship", _realData.Relationships, context, false);
				}
			}
			// The status concept follows the model pattern through StatusConceptKey. A found
			// Concept is attached to StatusConcept and written as "statusConceptModel".
			if (context.ShouldSerialize("statusConceptModel"))
			{
				if (_realData.StatusConcept == null)
				{
					if (_realData.Key.HasValue && context.ShouldForceLoad("statusConceptModel", _realData.Key.Value))
					{
						{
							ObveLor.Core.Model.DataTypes.Concept _loaded = null;
							_loaded = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept>(_realData.StatusConceptKey);
							if (_loaded != null)
							{
								_realData.StatusConcept = _loaded;
								_lazySet = true;
								context.JsonContext.WritePropertyUtil(w, "statusConceptModel", _realData.StatusConcept, context, false);
							}
							else
							{
								context.RegisterMissTarget("statusConceptModel", _realData.Key.Value);
							}
						}
					}
				}
				else
				{
					context.JsonContext.WritePropertyUtil(w, "statusConceptModel", _realData.StatusConcept, context, false);
				}
			}
			if (context.ShouldSerialize("statusConcept"))
			{
				if (_realData.StatusConceptKey == null)
					;
				else
				{
					context.JsonContext.WritePropertyUtil(w, "statusConcept", _realData.StatusConceptKey, context, false);
				}
			}
			// Tags are fetched as EntityTag items by entity Key. An empty fetch leaves Tags
			// untouched and is registered as a miss.
			if (context.ShouldSerialize("tag"))
			{
				if (_realData.Tags == null || _realData.Tags.Count == 0)
				{
					if (_realData.Key.HasValue && context.ShouldForceLoad("tag", _realData.Key.Value))
					{
						{
							System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.EntityTag> _loaded = null;
							_loaded = new System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.EntityTag>(context.JsonContext.LoadCollection<ObveLor.Core.Model.DataTypes.EntityTag>(_realData.Key.Value));
							if (_loaded.Count > 0)
							{
								_realData.Tags = _loaded;
								_lazySet = true;
								context.JsonContext.WritePropertyUtil(w, "tag", _realData.Tags, context, false);
							}
							else
							{
								context.RegisterMissTarget("tag", _realData.Key.Value);
							}
						}
					}
				}
				else
				{
					context.JsonContext.WritePropertyUtil(w, "tag", _realData.Tags, context, false);
				}
			}
			// Telecom addresses follow the collection pattern. Loaded items become the entity's
			// Telecoms list.
			if (context.ShouldSerialize("telecom"))
			{
				if (_realData.Telecoms == null || _realData.Telecoms.Count == 0)
				{
					if (_realData.Key.HasValue && context.ShouldForceLoad("telecom", _realData.Key.Value))
					{
						{
							System.Collections.Generic.List<ObveLor.Core.Model.Entities.EntityTelecomAddress> _loaded = null;
							_loaded = new System.Collections.Generic.List<ObveLor.Core.Model.Entities.EntityTelecomAddress>(context.JsonContext.LoadCollection<ObveLor.Core.Model.Entities.EntityTelecomAddress>(_realData.Key.Value));
							if (_loaded.Count > 0)
							{
								_realData.Telecoms = _loaded;
								_lazySet = true;
								context.JsonContext.WritePropertyUtil(w, "telecom", _realData.Telecoms, context, false);
							}
							else
							{
								context.RegisterMissTarget("telecom", _realData.Key.Value);
							}
						}
					}
				}
				else
				{
					context.JsonContext.WritePropertyUtil(w, "telecom", _realData.Telecoms, context, false);
				}
			}
			// For the template, the key property "template" is written before "templateModel". The
			// output order of properties is exactly the order of these blocks.
			if (context.ShouldSerialize("template"))
			{
				if (_realData.TemplateKey == null)
					;
				else
				{
					context.JsonContext.WritePropertyUtil(w, "template", _realData.TemplateKey, context, false);
				}
			}
			if (context.ShouldSerialize("templateModel"))
			{
				if (_realData.Template == null)
				{
					if (_realData.Key.HasValue && context.ShouldForceLoad("templateModel", _realData.Key.Value))
					{
						{
							ObveLor.Core.Model.DataTypes.TemplateDefinition _loaded = null;
							// The template is loaded as a TemplateDefinition through TemplateKey.
							// The force-load check still uses the entity Key.
							_loaded = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.TemplateDefinition>(_realData.TemplateKey);
							if (_loaded != null)
							{
								_realData.Template = _loaded;
								_lazySet = true;
								context.JsonContext.WritePropertyUtil(w, "templateModel", _realData.Template, context, false);
							}
							else
							{
								context.RegisterMissTarget("templateModel", _realData.Key.Value);
							}
						}
					}
				}
				else
				{
					context.JsonContext.WritePropertyUtil(w, "templateModel", _realData.Template, context, false);
				}
			}
			// The type concept is looked up through TypeConceptKey, written as "typeConceptModel"
			// and then followed by its plain key.
			if (context.ShouldSerialize("typeConceptModel"))
			{
				if (_realData.TypeConcept == null)
				{
					if (_realData.Key.HasValue && context.ShouldForceLoad("typeConceptModel", _realData.Key.Value))
					{
						{
							ObveLor.Core.Model.DataTypes.Concept _loaded = null;
							_loaded = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept>(_realData.TypeConceptKey);
							if (_loaded != null)
							{
								_realData.TypeConcept = _loaded;
								_lazySet = true;
								context.JsonContext.WritePropertyUtil(w, "typeConceptModel", _realData.TypeConcept, context, false);
							}
							else
							{
								context.RegisterMissTarget("typeConceptModel", _realData.Key.Value);
							}
						}
					}
				}
				else
				{
					context.JsonContext.WritePropertyUtil(w, "typeConceptModel", _realData.TypeConcept, context, false);
				}
			}
			if (context.ShouldSerialize("typeConcept"))
			{
				if (_realData.TypeConceptKey == null)
					;
				else
				{
					context.JsonContext.WritePropertyUtil(w, "typeConcept", _realData.TypeConceptKey, context, false);
				}
			}
			// The version metadata is written only when present: previous version key, version key
			// and sequence. These properties never load anything.
			if (context.ShouldSerialize("previousVersion"))
			{
				if (_realData.PreviousVersionKey == null)
					;
				else
				{
					context.JsonContext.WritePropertyUtil(w, "previousVersion", _realData.PreviousVersionKey, context, false);
				}
			}
			if (context.ShouldSerialize("version"))
			{
				if (_realData.VersionKey == null)
					;
				else
				{
					context.JsonContext.WritePropertyUtil(w, "version", _realData.VersionKey, context, false);
				}
			}
			if (context.ShouldSerialize("sequence"))
			{
				if (_realData.VersionSequence == null)
					;
				else
				{
					context.JsonContext.WritePropertyUtil(w, "sequence", _realData.VersionSequence, context, false);
				}
			}
			// The creation time is written whenever the context asks for it, with no null check.
			// This differs from the obsoletion time below, which is skipped when null.
			if (context.ShouldSerialize("creationTimeModel"))
			{
				object _tmpData = _realData.CreationTime;
				if (false)
					;
				else
				{
					context.JsonContext.WritePropertyUtil(w, "creationTimeModel", _realData.CreationTime, context, false);
				}
			}
			if (context.ShouldSerialize("creationTime"))
			{
				// The string form of the creation time is written separately, as "creationTime",
				// and only when that string is not null.
				if (_realData.CreationTimeXml == null)
					;
				else
				{
					context.JsonContext.WritePropertyUtil(w, "creationTime", _realData.CreationTimeXml, context, false);
				}
			}
			if (context.ShouldSerialize("obsoletionTimeModel"))
			{
				// A null obsoletion time writes nothing, so active entities have no
				// "obsoletionTimeModel" field.
				if (_realData.ObsoletionTime == null)
					;
				else
				{
					context.JsonContext.WritePropertyUtil(w, "obsoletionTimeModel", _realData.ObsoletionTime, context, false);
				}
			}
			if (context.ShouldSerialize("obsoletionTime"))
			{
				if (_realData.ObsoletionTimeXml == null)
					;
				else
				{
					context.JsonContext.WritePropertyUtil(w, "obsoletionTime", _realData.ObsoletionTimeXml, context, false);
				}
			}
			// Only the creator and obsoleter keys are written. Deserialize also accepts
			// "createdByModel" and "obsoletedByModel", but Serialize never emits them.
			if (context.ShouldSerialize("createdBy"))
			{
				if (_realData.CreatedByKey == null)
					;
				else
				{
					context.JsonContext.WritePropertyUtil(w, "createdBy", _realData.CreatedByKey, context, false);
				}
			}
			if (context.ShouldSerialize("obsoletedBy"))
			{
				if (_realData.ObsoletedByKey == null)
					;
				else
				{
					context.JsonContext.WritePropertyUtil(w, "obsoletedBy", _realData.ObsoletedByKey, context, false);
				}
			}
			// The Key goes out last, as "id". A null Key omits it, which also means no lazy loads
			// happened earlier in the same call.
			if (context.ShouldSerialize("id"))
			{
				if (_realData.Key == null)
					;
				else
				{
					context.JsonContext.WritePropertyUtil(w, "id", _realData.Key, context, false);
				}
			}
			// Caching needs four things: something was loaded in this call, the entity is not
			// marked New, and it has both a Key and a VersionKey. For example, an entity fresh
			// from storage, with both keys set and names just loaded, is added. A New entity, or
			// one without a version key, is not. The service lookup may return null, and the
			// null-conditional call then skips the add.
			if (_lazySet && _realData.LoadState != LoadState.New && _realData.Key.HasValue && _realData.VersionKey != null)
			{
				((ObveLor.Core.Services.IDataCachingService)ObveLor.Core.ApplicationServiceContext.Current.GetService(typeof(ObveLor.Core.Services.IDataCachingService)))?.Add(_realData);
			}
		}
 
		/// <summary>Deserializes the specified object.</summary>
		public object Deserialize(Newtonsoft.Json.JsonReader r, Type asType, ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext context)
		{
			// A fresh Organization collects the values read. Properties absent from the JSON keep
			// whatever the constructor gave them.
			ObveLor.Core.Model.Entities.Organization retVal = new ObveLor.Core.Model.Entities.Organization();
			// _rootDepth is the depth of the EndObject token that closes this object. If the
			// reader sits on StartObject at depth 2, its EndObject is also at depth 2. If the
			// reader arrives already inside the object, for example on a value at depth 3 after
			// another formatter read "$type", one is subtracted to get 2.
			var _rootDepth = r.Depth;
			if (r.TokenType != JsonToken.StartObject)
				_rootDepth--;
			// Each pass must land on a property name or on this object's closing brace. Nested
			// values are consumed whole by ReadElementUtil or Skip, so any other token here raises
			// JsonSerializationException.
			while (r.Read())
			{
				if (r.TokenType == JsonToken.PropertyName)
				{
					// Property names are matched with string.Equals on the boxed token value,
					// which is ordinal and case-sensitive. "ID" or "Id" therefore falls through to
					// Skip.
					if ("id".Equals(r.Value))
					{
						// Advances from the property name to its value, so ReadElementUtil starts
						// on the value token.
						r.Read();
						// Each value is read with a child context that names the property and
						// points to retVal and the parent context as its owners.
						var _tvalue = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("id", context.JsonContext, retVal, context));
						// A null result leaves the field unchanged rather than clearing it. If a
						// property appears twice, the last non-null value wins.
						if (_tvalue != null)
						{
							retVal.Key = (System.Guid?)_tvalue;
						}
						// Skips the Skip call at the bottom of the loop. The reader already stands
						// past this property's value.
						continue;
					}
					else if ("obsoletedBy".Equals(r.Value))
					{
						r.Read();
						var _tvalue = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("obsoletedBy", context.JsonContext, retVal, context));
						if (_tvalue != null)
						{
							retVal.ObsoletedByKey = (System.Guid?)_tvalue;
						}
						continue;
					}
					else if ("createdBy".Equals(r.Value))
					{
						r.Read();
						var _tvalue = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("createdBy", context.JsonContext, retVal, context));
						if (_tvalue != null)
						{
							retVal.CreatedByKey = (System.Guid?)_tvalue;
						}
						continue;
					}
					else if ("obsoletedByModel".Equals(r.Value))
					{
						r.Read();
						// The user behind obsoletion is read as a full SecurityUser model,
						// separate from the obsoletedBy key. The two are set independently, with
						// no check that they agree.
						var _tvalue = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Security.SecurityUser), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("obsoletedByModel", context.JsonContext, retVal, context));
						if (_tvalue != null)
						{
							retVal.ObsoletedBy = (ObveLor.Core.Model.Security.SecurityUser)_tvalue;
						}
						continue;
					}
					else if ("createdByModel".Equals(r.Value))
					{
						r.Read();
						var _tvalue = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Security.SecurityUser), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("createdByModel", context.JsonContext, retVal, context));
						if (_tvalue != null)
						{
							retVal.CreatedBy = (ObveLor.Core.Model.Security.SecurityUser)_tvalue;
						}
						continue;
					}
					else if ("obsoletionTime".Equals(r.Value))
					{
						r.Read();
						// The obsoletion time can arrive as a string, "obsoletionTime", or as a
						// DateTimeOffset, "obsoletionTimeModel". Each goes into its own property.
						var _tvalue = context.JsonContext.ReadElementUtil(r, typeof(string), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("obsoletionTime", context.JsonContext, retVal, context));
						if (_tvalue != null)
						{
							retVal.ObsoletionTimeXml = (string)_tvalue;
						}
						continue;
					}
					else if ("obsoletionTimeModel".Equals(r.Value))
					{
						r.Read();
						var _tvalue = context.JsonContext.ReadElementUtil(r, typeof(System.DateTimeOffset?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("obsoletionTimeModel", context.JsonContext, retVal, context));
						if (_tvalue != null)
						{
							retVal.ObsoletionTime = (System.DateTimeOffset?)_tvalue;
						}
						continue;
					}
					else if ("creationTime".Equals(r.Value))
					{
						r.Read();
						var _tvalue = context.JsonContext.ReadElementUtil(r, typeof(string), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("creationTime", context.JsonContext, retVal, context));
						if (_tvalue != null)
						{
							retVal.CreationTimeXml = (string)_tvalue;
						}
						continue;
					}
					else if ("creationTimeModel".Equals(r.Value))
					{
						r.Read();
						// This value is unboxed to a non-nullable DateTimeOffset, unlike
						// obsoletionTimeModel, which is read as nullable.
						var _tvalue = context.JsonContext.ReadElementUtil(r, typeof(System.DateTimeOffset), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("creationTimeModel", context.JsonContext, retVal, context));
						if (_tvalue != null)
						{
							retVal.CreationTime = (System.DateTimeOffset)_tvalue;
						}
						continue;
					}
					else if ("sequence".Equals(r.Value))
					{
						r.Read();
						// The sequence is read as a nullable decimal and assigned only when a
						// value was produced.
						var _tvalue = context.JsonContext.ReadElementUtil(r, typeof(decimal?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("sequence", context.JsonContext, retVal, context));
						if (_tvalue != null)
						{
							retVal.VersionSequence = (decimal?)_tvalue;
						}
						continue;
					}
					else if ("version".Equals(r.Value))
					{
						r.Read();
						var _tvalue = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("version", context.JsonContext, retVal, context));
						if (_tvalue != null)
						{
							retVal.VersionKey = (System.Guid?)_tvalue;
						}
						continue;
					}
					else if ("previousVersion".Equals(r.Value))
					{
						r.Read();
						var _tvalue = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("previousVersion", context.JsonContext, retVal, context));
						if (_tvalue != null)
						{
							retVal.PreviousVersionKey = (System.Guid?)_tvalue;
						}
						continue;
					}
					else if ("typeConcept".Equals(r.Value))
					{
						r.Read();
						var _tvalue = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("typeConcept", context.JsonContext, retVal, context));
						if (_tvalue != null)
						{
							retVal.TypeConceptKey = (System.Guid?)_tvalue;
						}
						continue;
					}
					else if ("typeConceptModel".Equals(r.Value))
					{
						r.Read();
						// A type concept model read here is attached directly. TypeConceptKey is
						// set only if "typeConcept" also appears in the JSON.
						var _tvalue = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("typeConceptModel", context.JsonContext, retVal, context));
						if (_tvalue != null)
						{
							retVal.TypeConcept = (ObveLor.Core.Model.DataTypes.Concept)_tvalue;
						}
						continue;
					}
					else if ("templateModel".Equals(r.Value))
					{
						r.Read();
						var _tvalue = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.TemplateDefinition), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("templateModel", context.JsonContext, retVal, context));
						if (_tvalue != null)
						{
							retVal.Template = (ObveLor.Core.Model.DataTypes.TemplateDefinition)_tvalue;
						}
						continue;
					}
					else if ("template".Equals(r.Value))
					{
						r.Read();
						var _tvalue = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("template", context.JsonContext, retVal, context));
						if (_tvalue != null)
						{
							retVal.TemplateKey = (System.Guid?)_tvalue;
						}
						continue;
					}
					else if ("telecom".Equals(r.Value))
					{
						r.Read();
						// A collection property replaces the whole list on the new instance. Its
						// items are built by ReadElementUtil for the list type given.
						var _tvalue = context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.Entities.EntityTelecomAddress>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("telecom", context.JsonContext, retVal, context));
						if (_tvalue != null)
						{
							retVal.Telecoms = (System.Collections.Generic.List<ObveLor.Core.Model.Entities.EntityTelecomAddress>)_tvalue;
						}
						continue;
					}
					else if ("tag".Equals(r.Value))
					{
						r.Read();
						var _tvalue = context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.EntityTag>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("tag", context.JsonContext, retVal, context));
						if (_tvalue != null)
						{
							retVal.Tags = (System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.EntityTag>)_tvalue;
						}
						continue;
					}
					else if ("statusConcept".Equals(r.Value))
					{
						r.Read();
						var _tvalue = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("statusConcept", context.JsonContext, retVal, context));
						if (_tvalue != null)
						{
							retVal.StatusConceptKey = (System.Guid?)_tvalue;
						}
						continue;
					}
					else if ("statusConceptModel".Equals(r.Value))
					{
						r.Read();
						var _tvalue = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("statusConceptModel", context.JsonContext, retVal, context));
						if (_tvalue != null)
						{
							retVal.StatusConcept = (ObveLor.Core.Model.DataTypes.Concept)_tvalue;
						}
						continue;
					}
					else if ("relationship".Equals(r.Value))
					{
						r.Read();
						var _tvalue = context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.Entities.EntityRelationship>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("relationship", context.JsonContext, retVal, context));
						if (_tvalue != null)
						{
							retVal.Relationships = (System.Collections.Generic.List<ObveLor.Core.Model.Entities.EntityRelationship>)_tvalue;
						}
						continue;
					}
					else if ("participation".Equals(r.Value))
					{
						r.Read();
						var _tvalue = context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.Acts.ActParticipation>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("participation", context.JsonContext, retVal, context));
						if (_tvalue != null)
						{
							retVal.Participations = (System.Collections.Generic.List<ObveLor.Core.Model.Acts.ActParticipation>)_tvalue;
						}
						continue;
					}
					else if ("note".Equals(r.Value))
					{
						r.Read();
						var _tvalue = context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.EntityNote>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("note", context.JsonContext, retVal, context));
						if (_tvalue != null)
						{
							retVal.Notes = (System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.EntityNote>)_tvalue;
						}
						continue;
					}
					else if ("name".Equals(r.Value))
					{
						r.Read();
						var _tvalue = context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.Entities.EntityName>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("name", context.JsonContext, retVal, context));
						if (_tvalue != null)
						{
							retVal.Names = (System.Collections.Generic.List<ObveLor.Core.Model.Entities.EntityName>)_tvalue;
						}
						continue;
					}
					else if ("identifier".Equals(r.Value))
					{
						r.Read();
						var _tvalue = context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.EntityIdentifier>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("identifier", context.JsonContext, retVal, context));
						if (_tvalue != null)
						{
							retVal.Identifiers = (System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.EntityIdentifier>)_tvalue;
						}
						continue;
					}
					else if ("extension".Equals(r.Value))
					{
						r.Read();
						var _tvalue = context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.EntityExtension>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("extension", context.JsonContext, retVal, context));
						if (_tvalue != null)
						{
							retVal.Extensions = (System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.EntityExtension>)_tvalue;
						}
						continue;
					}
					else if ("determinerConcept".Equals(r.Value))
					{
						r.Read();
						var _tvalue = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("determinerConcept", context.JsonContext, retVal, context));
						if (_tvalue != null)
						{
							retVal.DeterminerConceptKey = (System.Guid?)_tvalue;
						}
						continue;
					}
					else if ("determinerConceptModel".Equals(r.Value))
					{
						r.Read();
						var _tvalue = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("determinerConceptModel", context.JsonContext, retVal, context));
						if (_tvalue != null)
						{
							retVal.DeterminerConcept = (ObveLor.Core.Model.DataTypes.Concept)_tvalue;
						}
						continue;
					}
					else if ("creationAct".Equals(r.Value))
					{
						r.Read();
						var _tvalue = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("creationAct", context.JsonContext, retVal, context));
						if (_tvalue != null)
						{
							retVal.CreationActKey = (System.Guid?)_tvalue;
						}
						continue;
					}
					else if ("creationActModel".Equals(r.Value))
					{
						r.Read();
						var _tvalue = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Acts.Act), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("creationActModel", context.JsonContext, retVal, context));
						if (_tvalue != null)
						{
							retVal.CreationAct = (ObveLor.Core.Model.Acts.Act)_tvalue;
						}
						continue;
					}
					else if ("classConcept".Equals(r.Value))
					{
						r.Read();
						var _tvalue = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("classConcept", context.JsonContext, retVal, context));
						if (_tvalue != null)
						{
							retVal.ClassConceptKey = (System.Guid?)_tvalue;
						}
						continue;
					}
					else if ("classConceptModel".Equals(r.Value))
					{
						r.Read();
						var _tvalue = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("classConceptModel", context.JsonContext, retVal, context));
						if (_tvalue != null)
						{
							retVal.ClassConcept = (ObveLor.Core.Model.DataTypes.Concept)_tvalue;
						}
						continue;
					}
					else if ("address".Equals(r.Value))
					{
						r.Read();
						var _tvalue = context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.Entities.EntityAddress>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("address", context.JsonContext, retVal, context));
						if (_tvalue != null)
						{
							retVal.Addresses = (System.Collections.Generic.List<ObveLor.Core.Model.Entities.EntityAddress>)_tvalue;
						}
						continue;
					}
					else if ("industryConcept".Equals(r.Value))
					{
						r.Read();
						var _tvalue = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("industryConcept", context.JsonContext, retVal, context));
						if (_tvalue != null)
						{
							retVal.IndustryConceptKey = (System.Guid?)_tvalue;
						}
						continue;
					}
					else if ("industryConceptModel".Equals(r.Value))
					{
						r.Read();
						var _tvalue = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("industryConceptModel", context.JsonContext, retVal, context));
						if (_tvalue != null)
						{
							retVal.IndustryConcept = (ObveLor.Core.Model.DataTypes.Concept)_tvalue;
						}
						continue;
					}
					else if ("$type".Equals(r.Value))
					{
						// The "$type" value is read as a string and resolved through the model
						// serialization binder against the model assembly name given here.
						Type objType = this.m_binder.BindToType("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString());
						// If the resolved type is Organization itself, reading simply goes on with
						// this instance.
						if (objType != typeof(ObveLor.Core.Model.Entities.Organization))
						{
							// For another type, that type's formatter continues reading from the
							// same reader position, and its result is cast to Organization. A type
							// outside the Organization hierarchy makes this cast throw
							// InvalidCastException.
							var _retVal = ((ObveLor.Core.Model.Entities.Organization)context.JsonContext.GetFormatter(objType).Deserialize(r, objType, context));
							// CopyObjectData is called on the subtype result with the partly
							// filled retVal, to bring in the properties already read before
							// "$type". Because of this, "$type" can appear after other properties.
							_retVal.CopyObjectData(retVal, true);
							return _retVal;
						}
						continue;
					}
					// An unrecognized property name is skipped together with its whole value,
					// nested objects and arrays included, so the next pass lands on a property
					// name or the closing brace.
					r.Skip();
				}
				else if (r.TokenType == JsonToken.EndObject && r.Depth == _rootDepth)
					return retVal;
				else
					throw new JsonSerializationException("JSON in invalid state");
			}
			// Reached only when the reader runs out of tokens before this object's closing brace.
			// Whatever was read up to then is returned.
			return retVal;
		}
 
		/// <summary>Unpack instance information from simple value</summary>
		public object FromSimpleValue(object o)
		{
			// Always returns null, whatever is passed in, so an Organization cannot be rebuilt
			// from a simple value.
			return null;
		}
 
		/// <summary>Convert object to simple value</summary>
		public object GetSimpleValue(object o)
		{
			// Always returns null, so an Organization has no simple-value form.
			return null;
		}
 
		/// <summary>Model Serialization Binder</summary>
		private ObveLor.Core.Model.Serialization.ModelSerializationBinder m_binder = new ModelSerializationBinder();
 
		/// <summary>
		/// Used by Serialize to trace the exception from a failed cast before the ArgumentException
		/// is thrown.
		/// </summary>
		private Tracer m_tracer = Tracer.GetTracer(typeof(OrganizationViewModelSerializer));
	}
}
