/*
 * Converts Procedure objects to and from JSON one property at a time, under a
 * JsonSerializationContext that decides which properties are wanted and which related objects may
 * be fetched. Serialize walks a fixed list of properties and writes foreign keys, times and flags
 * directly. For related objects and child collections not yet in memory, it can load them through
 * the context, attach them to the object and note that the object changed. A changed object that
 * already has a key and a version is then added to the data caching service. Deserialize reads a
 * JSON object token by token into a new Procedure, and hands off to another formatter when a
 * "$type" property names a different type.
 */
using Newtonsoft.Json;
using ObveLor.Core.Applets.ViewModel;
using ObveLor.Core.Applets.ViewModel.Json;
using ObveLor.Core.Diagnostics;
using ObveLor.Core.Model.Acts;
using ObveLor.Core.Model.DataTypes;
using ObveLor.Core.Model.Security;
using ObveLor.Core.Model.Serialization;
using ObveLor.Core.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObveLor.Core.Model.Json.Formatter
{
	/// <summary>
	/// Implements IJsonViewModelTypeFormatter for Procedure. The only state it holds between calls
	/// is the binder and tracer below; everything else lives in locals or in the context passed in.
	/// </summary>
	public class ProcedureViewModelSerializer : IJsonViewModelTypeFormatter
	{
		/// <summary>
		/// Maps the type name read from a "$type" property to a CLR type; only Deserialize uses it.
		/// </summary>
		private ModelSerializationBinder m_binder = new ModelSerializationBinder();
		/// <summary>
		/// Tracer scoped to this class. Serialize logs here when the object it receives cannot be
		/// cast to Procedure, then throws.
		/// </summary>
		private Tracer m_tracer = Tracer.GetTracer(typeof(ProcedureViewModelSerializer));
		/// <summary>
		/// Gets the handles type.
		/// </summary>
		public Type HandlesType
		{
			get {
				// Always Procedure. Deserialize compares a bound "$type" against this same type
				// before deciding whether to hand off to another formatter.
				return typeof(Procedure);
			}
		}
		/// <summary>
		/// Serialize
		/// </summary>
		public void Serialize(JsonWriter w, IdentifiedData o, JsonSerializationContext context)
		{
			// A null object is rejected up front, so the cast below only has to handle wrong
			// types, not missing ones.
			if (o == null)
			{
				throw new ArgumentNullException("o");
			}
			// Holds the cast result. Related objects loaded below are attached to this instance,
			// so the caller's object is changed in place.
			Procedure data = null;
			JsonSerializationContext referenceContext = null;
			// Set to true as soon as any related object or collection is loaded and attached
			// below. At the end it decides whether the object goes into the cache.
			bool isModified = false;
			try {
				// A direct cast rather than "as", so an object of another type throws
				// InvalidCastException. The catch turns that into an ArgumentException naming both
				// types.
				data = (Procedure)o;
			}
			catch (Exception e) {
				// The original exception text goes only to the trace log. The thrown
				// ArgumentException carries the two type names but not the inner exception.
				m_tracer.TraceError($"Casting Error: {e}");
				throw new ArgumentException($"Invalid type {o.GetType()} provided, expected {typeof(Procedure)}");
			}
			// Every block below uses the same gate: a property is written only when
			// context.ShouldSerialize approves its JSON name. These names are the ones Deserialize
			// matches. Properties appear in the output in the order of these blocks, with "id"
			// last. The method writes properties only and never calls WriteStartObject or
			// WriteEndObject itself.
			if (context.ShouldSerialize("method"))
			{
				// A key with no value produces no property at all, not a JSON null. The empty
				// branch exists only so that nothing is written.
				if (!data.MethodKey.HasValue)
				{
				}
				else
					context.JsonContext.WritePropertyUtil(w, "method", data.MethodKey, context, false);

			}
			// Same key-only rule as "method": the approach site Guid is written when present and
			// omitted otherwise.
			if (context.ShouldSerialize("approachSite"))
			{
				if (!data.ApproachSiteKey.HasValue)
				{
				}
				else
					context.JsonContext.WritePropertyUtil(w, "approachSite", data.ApproachSiteKey, context, false);

			}
			// Same key-only rule, applied to TargetSiteKey.
			if (context.ShouldSerialize("targetSite"))
			{
				if (!data.TargetSiteKey.HasValue)
				{
				}
				else
					context.JsonContext.WritePropertyUtil(w, "targetSite", data.TargetSiteKey, context, false);

			}
			// Related-object pattern, repeated for every loadable single object below. A Method
			// already in memory is written as is. When it is null, it is fetched only if the
			// procedure has a Key and the context asks to force-load "methodModel" for that Key.
			// The fetch uses MethodKey, not the procedure's own Key. If no load is attempted,
			// nothing is written and nothing is recorded.
			if (context.ShouldSerialize("methodModel"))
			{
				if (data.Method == null)
				{
					// The Key check matters because both ShouldForceLoad and RegisterMissTarget
					// are given data.Key.Value. Without a Key, nothing is loaded or recorded.
					if (data.Key != null &&
						context.ShouldForceLoad("methodModel", data.Key.Value))
					{
						Concept methodModel = null;
						// The value passed is the nullable MethodKey itself; what LoadRelated does
						// when it has no value is up to the JSON context.
						methodModel = context.JsonContext.LoadRelated<Concept>(data.MethodKey);
						if (methodModel != null)
						{
							data.Method = methodModel;
							// Marks the object as changed, so the final step can cache the
							// enriched copy.
							isModified = true;
							// A freshly loaded object goes out through the same writer call as one
							// that was already present, so the output does not show which case
							// occurred.
							context.JsonContext.WritePropertyUtil(w, "methodModel", data.Method, context, false);
						}
						else
							context.RegisterMissTarget("methodModel", data.Key.Value);

					}

				}
				else
					context.JsonContext.WritePropertyUtil(w, "methodModel", data.Method, context, false);

			}
			// Same load-or-skip pattern as methodModel, keyed on ApproachSiteKey, with misses
			// registered under "approachSiteModel".
			if (context.ShouldSerialize("approachSiteModel"))
			{
				if (data.ApproachSite == null)
				{
					if (data.Key != null &&
						context.ShouldForceLoad("approachSiteModel", data.Key.Value))
					{
						Concept approachSiteModel = null;
						// The loaded Concept is attached to data.ApproachSite, so later
						// serializations of this instance find it already present.
						approachSiteModel = context.JsonContext.LoadRelated<Concept>(data.ApproachSiteKey);
						if (approachSiteModel != null)
						{
							data.ApproachSite = approachSiteModel;
							isModified = true;
							context.JsonContext.WritePropertyUtil(w, "approachSiteModel", data.ApproachSite, context, false);
						}
						else
							context.RegisterMissTarget("approachSiteModel", data.Key.Value);

					}

				}
				else
					context.JsonContext.WritePropertyUtil(w, "approachSiteModel", data.ApproachSite, context, false);

			}
			// Same load-or-skip pattern, keyed on TargetSiteKey, with misses registered under
			// "targetSiteModel".
			if (context.ShouldSerialize("targetSiteModel"))
			{
				if (data.TargetSite == null)
				{
					if (data.Key != null &&
						context.ShouldForceLoad("targetSiteModel", data.Key.Value))
					{
						Concept targetSiteModel = null;
						targetSiteModel = context.JsonContext.LoadRelated<Concept>(data.TargetSiteKey);
						if (targetSiteModel != null)
						{
							data.TargetSite = targetSiteModel;
							isModified = true;
							context.JsonContext.WritePropertyUtil(w, "targetSiteModel", data.TargetSite, context, false);
						}
						else
							context.RegisterMissTarget("targetSiteModel", data.Key.Value);

					}

				}
				else
					context.JsonContext.WritePropertyUtil(w, "targetSiteModel", data.TargetSite, context, false);

			}
			// IsNegated is written whenever it is requested, with no emptiness check, so false
			// appears in the output just as true does.
			if (context.ShouldSerialize("isNegated"))
			{
				context.JsonContext.WritePropertyUtil(w, "isNegated", data.IsNegated, context, false);

			}
			// The template key follows the key-only rule: written when present, omitted when
			// unset.
			if (context.ShouldSerialize("template"))
			{
				if (!data.TemplateKey.HasValue)
				{
				}
				else
					context.JsonContext.WritePropertyUtil(w, "template", data.TemplateKey, context, false);

			}
			// Same pattern as the concept objects, but the loaded type is TemplateDefinition,
			// fetched by TemplateKey.
			if (context.ShouldSerialize("templateModel"))
			{
				if (data.Template == null)
				{
					if (data.Key != null &&
						context.ShouldForceLoad("templateModel", data.Key.Value))
					{
						TemplateDefinition templateModel = null;
						// A null result, which includes a TemplateKey that matches nothing, leads
						// to RegisterMissTarget rather than to writing a null.
						templateModel = context.JsonContext.LoadRelated<TemplateDefinition>(data.TemplateKey);
						if (templateModel != null)
						{
							data.Template = templateModel;
							isModified = true;
							context.JsonContext.WritePropertyUtil(w, "templateModel", data.Template, context, false);
						}
						else
							context.RegisterMissTarget("templateModel", data.Key.Value);

					}

				}
				else
					context.JsonContext.WritePropertyUtil(w, "templateModel", data.Template, context, false);

			}
			// Times are written from their XML string forms: ActTimeXml, StartTimeXml and
			// StopTimeXml. A null string means the property is left out. Deserialize reads them
			// back into the same string properties.
			if (context.ShouldSerialize("actTime"))
			{
				if (data.ActTimeXml == null)
				{
				}
				else
					context.JsonContext.WritePropertyUtil(w, "actTime", data.ActTimeXml, context, false);

			}
			if (context.ShouldSerialize("startTime"))
			{
				if (data.StartTimeXml == null)
				{
				}
				else
					context.JsonContext.WritePropertyUtil(w, "startTime", data.StartTimeXml, context, false);

			}
			if (context.ShouldSerialize("stopTime"))
			{
				if (data.StopTimeXml == null)
				{
				}
				else
					context.JsonContext.WritePropertyUtil(w, "stopTime", data.StopTimeXml, context, false);

			}
			// The five concept keys that follow share the key-only rule: each is written when its
			// Guid is present and omitted otherwise.
			if (context.ShouldSerialize("classConcept"))
			{
				if (!data.ClassConceptKey.HasValue)
				{
				}
				else
					context.JsonContext.WritePropertyUtil(w, "classConcept", data.ClassConceptKey, context, false);

			}
			if (context.ShouldSerialize("moodConcept"))
			{
				if (!data.MoodConceptKey.HasValue)
				{
				}
				else
					context.JsonContext.WritePropertyUtil(w, "moodConcept", data.MoodConceptKey, context, false);

			}
			if (context.ShouldSerialize("reasonConcept"))
			{
				if (!data.ReasonConceptKey.HasValue)
				{
				}
				else
					context.JsonContext.WritePropertyUtil(w, "reasonConcept", data.ReasonConceptKey, context, false);

			}
			if (context.ShouldSerialize("statusConcept"))
			{
				if (!data.StatusConceptKey.HasValue)
				{
				}
				else
					context.JsonContext.WritePropertyUtil(w, "statusConcept", data.StatusConceptKey, context, false);

			}
			if (context.ShouldSerialize("typeConcept"))
			{
				if (!data.TypeConceptKey.HasValue)
				{
				}
				else
					context.JsonContext.WritePropertyUtil(w, "typeConcept", data.TypeConceptKey, context, false);

			}
			// The five concept objects repeat the methodModel pattern, each loaded by its own key
			// property, here ClassConceptKey.
			if (context.ShouldSerialize("classConceptModel"))
			{
				if (data.ClassConcept == null)
				{
					if (data.Key != null &&
						context.ShouldForceLoad("classConceptModel", data.Key.Value))
					{
						Concept classConceptModel = null;
						// Example: a procedure with Key K has a null ClassConcept and a
						// ClassConceptKey of C. A force-load asks LoadRelated for C. A returned
						// Concept is attached and written; a null result registers
						// "classConceptModel" as a miss for K.
						classConceptModel = context.JsonContext.LoadRelated<Concept>(data.ClassConceptKey);
						if (classConceptModel != null)
						{
							data.ClassConcept = classConceptModel;
							isModified = true;
							context.JsonContext.WritePropertyUtil(w, "classConceptModel", data.ClassConcept, context, false);
						}
						else
							context.RegisterMissTarget("classConceptModel", data.Key.Value);

					}

				}
				else
					context.JsonContext.WritePropertyUtil(w, "classConceptModel", data.ClassConcept, context, false);

			}
			if (context.ShouldSerialize("moodConceptModel"))
			{
				if (data.MoodConcept == null)
				{
					if (data.Key != null &&
						context.ShouldForceLoad("moodConceptModel", data.Key.Value))
					{
						Concept moodConceptModel = null;
						// Loaded by MoodConceptKey and stored on MoodConcept; a miss is recorded
						// under "moodConceptModel".
						moodConceptModel = context.JsonContext.LoadRelated<Concept>(data.MoodConceptKey);
						if (moodConceptModel != null)
						{
							data.MoodConcept = moodConceptModel;
							isModified = true;
							context.JsonContext.WritePropertyUtil(w, "moodConceptModel", data.MoodConcept, context, false);
						}
						else
							context.RegisterMissTarget("moodConceptModel", data.Key.Value);

					}

				}
				else
					context.JsonContext.WritePropertyUtil(w, "moodConceptModel", data.MoodConcept, context, false);

			}
			if (context.ShouldSerialize("reasonConceptModel"))
			{
				if (data.ReasonConcept == null)
				{
					if (data.Key != null &&
						context.ShouldForceLoad("reasonConceptModel", data.Key.Value))
					{
						Concept reasonConceptModel = null;
						// Loaded by ReasonConceptKey; the other concept keys play no part in this
						// lookup.
						reasonConceptModel = context.JsonContext.LoadRelated<Concept>(data.ReasonConceptKey);
						if (reasonConceptModel != null)
						{
							data.ReasonConcept = reasonConceptModel;
							isModified = true;
							context.JsonContext.WritePropertyUtil(w, "reasonConceptModel", data.ReasonConcept, context, false);
						}
						else
							context.RegisterMissTarget("reasonConceptModel", data.Key.Value);

					}

				}
				else
					context.JsonContext.WritePropertyUtil(w, "reasonConceptModel", data.ReasonConcept, context, false);

			}
			if (context.ShouldSerialize("statusConceptModel"))
			{
				if (data.StatusConcept == null)
				{
					if (data.Key != null &&
						context.ShouldForceLoad("statusConceptModel", data.Key.Value))
					{
						Concept statusConceptModel = null;
						// Loaded by StatusConceptKey; a success sets isModified just like the
						// other loads.
						statusConceptModel = context.JsonContext.LoadRelated<Concept>(data.StatusConceptKey);
						if (statusConceptModel != null)
						{
							data.StatusConcept = statusConceptModel;
							isModified = true;
							context.JsonContext.WritePropertyUtil(w, "statusConceptModel", data.StatusConcept, context, false);
						}
						else
							context.RegisterMissTarget("statusConceptModel", data.Key.Value);

					}

				}
				else
					context.JsonContext.WritePropertyUtil(w, "statusConceptModel", data.StatusConcept, context, false);

			}
			if (context.ShouldSerialize("typeConceptModel"))
			{
				if (data.TypeConcept == null)
				{
					if (data.Key != null &&
						context.ShouldForceLoad("typeConceptModel", data.Key.Value))
					{
						Concept typeConceptModel = null;
						// Loaded by TypeConceptKey, the last of the five concept lookups.
						typeConceptModel = context.JsonContext.LoadRelated<Concept>(data.TypeConceptKey);
						if (typeConceptModel != null)
						{
							data.TypeConcept = typeConceptModel;
							isModified = true;
							context.JsonContext.WritePropertyUtil(w, "typeConceptModel", data.TypeConcept, context, false);
						}
						else
							context.RegisterMissTarget("typeConceptModel", data.Key.Value);

					}

				}
				else
					context.JsonContext.WritePropertyUtil(w, "typeConceptModel", data.TypeConcept, context, false);

			}
			// Collection pattern, repeated for every child list below. A null or empty list counts
			// as not loaded. Unlike the concept objects, the load is keyed by the procedure's own
			// Key, because LoadCollection is asked for the items belonging to it. A non-empty
			// result replaces the list on data and is written. An empty result is registered as a
			// miss, so an empty list never reaches the output as [].
			if (context.ShouldSerialize("identifier"))
			{
				if (data.Identifiers == null || data.Identifiers.Count == 0)
				{
					if (data.Key != null &&
						context.ShouldForceLoad("identifier", data.Key.Value))
					{
						List<ActIdentifier> identifierModel = null;
						// The loaded sequence is copied into a new List, so its Count can be
						// checked and the list stored on the model.
						identifierModel = new List<ActIdentifier>(context.JsonContext.LoadCollection<ActIdentifier>(data.Key.Value));
						// Example: three identifiers loaded give Count 3 and an "identifier" array
						// of three; zero give no property and a miss entry.
						if (identifierModel.Count > 0)
						{
							data.Identifiers = identifierModel;
							isModified = true;
							context.JsonContext.WritePropertyUtil(w, "identifier", data.Identifiers, context, false);
						}
						else
							context.RegisterMissTarget("identifier", data.Key.Value);

					}

				}
				else
					context.JsonContext.WritePropertyUtil(w, "identifier", data.Identifiers, context, false);

			}
			// Relationships follow the collection pattern, loaded as ActRelationship items for the
			// procedure's Key.
			if (context.ShouldSerialize("relationship"))
			{
				if (data.Relationships == null || data.Relationships.Count == 0)
				{
					if (data.Key != null &&
						context.ShouldForceLoad("relationship", data.Key.Value))
					{
						List<ActRelationship> relationshipModel = null;
						relationshipModel = new List<ActRelationship>(context.JsonContext.LoadCollection<ActRelationship>(data.Key.Value));
						if (relationshipModel.Count > 0)
						{
							data.Relationships = relationshipModel;
							isModified = true;
							context.JsonContext.WritePropertyUtil(w, "relationship", data.Relationships, context, false);
						}
						else
							context.RegisterMissTarget("relationship", data.Key.Value);

					}

				}
				else
					context.JsonContext.WritePropertyUtil(w, "relationship", data.Relationships, context, false);

			}
			// Security policy instances follow the same collection pattern.
			if (context.ShouldSerialize("policy"))
			{
				if (data.Policies == null || data.Policies.Count == 0)
				{
					if (data.Key != null &&
						context.ShouldForceLoad("policy", data.Key.Value))
					{
						List<SecurityPolicyInstance> policyModel = null;
						policyModel = new List<SecurityPolicyInstance>(context.JsonContext.LoadCollection<SecurityPolicyInstance>(data.Key.Value));
						if (policyModel.Count > 0)
						{
							data.Policies = policyModel;
							isModified = true;
							context.JsonContext.WritePropertyUtil(w, "policy", data.Policies, context, false);
						}
						else
							context.RegisterMissTarget("policy", data.Key.Value);

					}

				}
				else
					context.JsonContext.WritePropertyUtil(w, "policy", data.Policies, context, false);

			}
			// Extensions follow the same collection pattern.
			if (context.ShouldSerialize("extension"))
			{
				if (data.Extensions == null || data.Extensions.Count == 0)
				{
					if (data.Key != null &&
						context.ShouldForceLoad("extension", data.Key.Value))
					{
						List<ActExtension> extensionModel = null;
						extensionModel = new List<ActExtension>(context.JsonContext.LoadCollection<ActExtension>(data.Key.Value));
						if (extensionModel.Count > 0)
						{
							data.Extensions = extensionModel;
							isModified = true;
							context.JsonContext.WritePropertyUtil(w, "extension", data.Extensions, context, false);
						}
						else
							context.RegisterMissTarget("extension", data.Key.Value);

					}

				}
				else
					context.JsonContext.WritePropertyUtil(w, "extension", data.Extensions, context, false);

			}
			// Notes follow the same collection pattern.
			if (context.ShouldSerialize("note"))
			{
				if (data.Notes == null || data.Notes.Count == 0)
				{
					if (data.Key != null &&
						context.ShouldForceLoad("note", data.Key.Value))
					{
						List<ActNote> noteModel = null;
						noteModel = new List<ActNote>(context.JsonContext.LoadCollection<ActNote>(data.Key.Value));
						if (noteModel.Count > 0)
						{
							data.Notes = noteModel;
							isModified = true;
							context.JsonContext.WritePropertyUtil(w, "note", data.Notes, context, false);
						}
						else
							context.RegisterMissTarget("note", data.Key.Value);

					}

				}
				else
					context.JsonContext.WritePropertyUtil(w, "note", data.Notes, context, false);

			}
			// Tags follow the same collection pattern.
			if (context.ShouldSerialize("tag"))
			{
				if (data.Tags == null || data.Tags.Count == 0)
				{
					if (data.Key != null &&
						context.ShouldForceLoad("tag", data.Key.Value))
					{
						List<ActTag> tagModel = null;
						tagModel = new List<ActTag>(context.JsonContext.LoadCollection<ActTag>(data.Key.Value));
						if (tagModel.Count > 0)
						{
							data.Tags = tagModel;
							isModified = true;
							context.JsonContext.WritePropertyUtil(w, "tag", data.Tags, context, false);
						}
						else
							context.RegisterMissTarget("tag", data.Key.Value);

					}

				}
				else
					context.JsonContext.WritePropertyUtil(w, "tag", data.Tags, context, false);

			}
			// Protocols follow the same collection pattern.
			if (context.ShouldSerialize("protocol"))
			{
				if (data.Protocols == null || data.Protocols.Count == 0)
				{
					if (data.Key != null &&
						context.ShouldForceLoad("protocol", data.Key.Value))
					{
						List<ActProtocol> protocolModel = null;
						protocolModel = new List<ActProtocol>(context.JsonContext.LoadCollection<ActProtocol>(data.Key.Value));
						if (protocolModel.Count > 0)
						{
							data.Protocols = protocolModel;
							isModified = true;
							context.JsonContext.WritePropertyUtil(w, "protocol", data.Protocols, context, false);
						}
						else
							context.RegisterMissTarget("protocol", data.Key.Value);

					}

				}
				else
					context.JsonContext.WritePropertyUtil(w, "protocol", data.Protocols, context, false);

			}
			// Participations follow the same collection pattern. This is the last collection that
			// can be force-loaded and can set isModified.
			if (context.ShouldSerialize("participation"))
			{
				if (data.Participations == null || data.Participations.Count == 0)
				{
					if (data.Key != null &&
						context.ShouldForceLoad("participation", data.Key.Value))
					{
						List<ActParticipation> participationModel = null;
						participationModel = new List<ActParticipation>(context.JsonContext.LoadCollection<ActParticipation>(data.Key.Value));
						if (participationModel.Count > 0)
						{
							data.Participations = participationModel;
							isModified = true;
							context.JsonContext.WritePropertyUtil(w, "participation", data.Participations, context, false);
						}
						else
							context.RegisterMissTarget("participation", data.Key.Value);

					}

				}
				else
					context.JsonContext.WritePropertyUtil(w, "participation", data.Participations, context, false);

			}
			// Version bookkeeping follows. Previous version, version and sequence are each written
			// only when they have a value.
			if (context.ShouldSerialize("previousVersion"))
			{
				if (!data.PreviousVersionKey.HasValue)
				{
				}
				else
					context.JsonContext.WritePropertyUtil(w, "previousVersion", data.PreviousVersionKey, context, false);

			}
			if (context.ShouldSerialize("version"))
			{
				if (!data.VersionKey.HasValue)
				{
				}
				else
					context.JsonContext.WritePropertyUtil(w, "version", data.VersionKey, context, false);

			}
			// VersionSequence is a nullable decimal, and Deserialize reads it back as one.
			if (context.ShouldSerialize("sequence"))
			{
				if (!data.VersionSequence.HasValue)
				{
				}
				else
					context.JsonContext.WritePropertyUtil(w, "sequence", data.VersionSequence, context, false);

			}
			// CreationTime itself is written whenever requested, with no emptiness check. Its XML
			// string form under "creationTime" is skipped when null.
			if (context.ShouldSerialize("creationTimeModel"))
			{
				context.JsonContext.WritePropertyUtil(w, "creationTimeModel", data.CreationTime, context, false);

			}
			if (context.ShouldSerialize("creationTime"))
			{
				if (data.CreationTimeXml == null)
				{
				}
				else
					context.JsonContext.WritePropertyUtil(w, "creationTime", data.CreationTimeXml, context, false);

			}
			// Obsoletion time is nullable, unlike creation time, and is left out when unset, in
			// both its value and string forms.
			if (context.ShouldSerialize("obsoletionTimeModel"))
			{
				if (!data.ObsoletionTime.HasValue)
				{
				}
				else
					context.JsonContext.WritePropertyUtil(w, "obsoletionTimeModel", data.ObsoletionTime, context, false);

			}
			if (context.ShouldSerialize("obsoletionTime"))
			{
				if (data.ObsoletionTimeXml == null)
				{
				}
				else
					context.JsonContext.WritePropertyUtil(w, "obsoletionTime", data.ObsoletionTimeXml, context, false);

			}
			// Only the creator and obsoleter keys are written here. Deserialize also accepts full
			// user objects under "createdByModel" and "obsoletedByModel".
			if (context.ShouldSerialize("createdBy"))
			{
				if (!data.CreatedByKey.HasValue)
				{
				}
				else
					context.JsonContext.WritePropertyUtil(w, "createdBy", data.CreatedByKey, context, false);

			}
			if (context.ShouldSerialize("obsoletedBy"))
			{
				if (!data.ObsoletedByKey.HasValue)
				{
				}
				else
					context.JsonContext.WritePropertyUtil(w, "obsoletedBy", data.ObsoletedByKey, context, false);

			}
			// The procedure's own Key is written last as "id". The force-load checks above read
			// the same Key.
			if (context.ShouldSerialize("id"))
			{
				if (!data.Key.HasValue)
				{
				}
				else
					context.JsonContext.WritePropertyUtil(w, "id", data.Key, context, false);

			}
			// The object is cached only when all four conditions hold: something was actually
			// loaded, the object is not in LoadState.New, and it has both a Key and a VersionKey.
			// The service is looked up on each call. If none is registered, the null-conditional
			// call skips the add.
			if (isModified && data.LoadState != Model.LoadState.New && data.Key.HasValue && data.VersionKey.HasValue)
				(ApplicationServiceContext.Current.GetService(typeof(IDataCachingService)) as IDataCachingService)?.Add(data);

		}
		/// <summary>
		/// Deserialize
		/// </summary>
		public object Deserialize(JsonReader r, Type asType, JsonSerializationContext context)
		{
			// Properties are filled into a fresh Procedure as they appear, so JSON property order
			// does not matter. Properties missing from the input keep whatever the Procedure
			// constructor gives them.
			var retVal = new Procedure();
			// Records the depth of the object being read, so the loop can tell its own closing
			// brace from those of nested objects.
			var depth = r.Depth;
			// When the reader is not on StartObject, the current token sits one level inside the
			// object, so depth is lowered by one. This happens when the "$type" branch below hands
			// off, leaving the reader on the type value. Example: an object at depth 2 entered on
			// its "$type" value at depth 3 gives depth 2, which matches its EndObject.
			if (r.TokenType != JsonToken.StartObject)
				depth--;
			// Each pass starts on the next token. Property branches advance past their own values,
			// so the loop expects only a property name or the object's closing token.
			while (r.Read())
			{
				// Unknown property names are skipped together with their value. An EndObject at
				// the recorded depth ends the object. Any other token here raises
				// JsonSerializationException.
				if (r.TokenType == JsonToken.PropertyName)
				{
					// Every named property except "$type" has one shape. Read moves onto the
					// value, and ReadElementUtil converts it to the declared CLR type. A non-null
					// result is assigned; a JSON null leaves the property as it was rather than
					// clearing it.
					if ("id".Equals(r.Value))
					{
						r.Read();
						// Each value gets a child context named after the property, with retVal as
						// its parent and the current context as its outer context.
						var value = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>), new JsonSerializationContext("id", context.JsonContext, retVal, context));
						if (value != null)
							(retVal as IdentifiedData).Key = (System.Nullable<System.Guid>)value;

					}
					else if ("obsoletedBy".Equals(r.Value))
					{
						r.Read();
						var value = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>), new JsonSerializationContext("obsoletedBy", context.JsonContext, retVal, context));
						// Inherited members are set through casts to the base types that declare
						// them: BaseEntityData, VersionedEntityData<Act> and Act.
						if (value != null)
							(retVal as BaseEntityData).ObsoletedByKey = (System.Nullable<System.Guid>)value;

					}
					else if ("createdBy".Equals(r.Value))
					{
						r.Read();
						var value = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>), new JsonSerializationContext("createdBy", context.JsonContext, retVal, context));
						if (value != null)
							(retVal as BaseEntityData).CreatedByKey = (System.Nullable<System.Guid>)value;

					}
					else if ("obsoletedByModel".Equals(r.Value))
					{
						r.Read();
						// A full user object for the obsoleter is accepted and stored, although
						// Serialize never writes this property.
						var value = context.JsonContext.ReadElementUtil(r, typeof(SecurityUser), new JsonSerializationContext("obsoletedByModel", context.JsonContext, retVal, context));
						if (value != null)
							(retVal as BaseEntityData).ObsoletedBy = (SecurityUser)value;

					}
					else if ("createdByModel".Equals(r.Value))
					{
						r.Read();
						// A full creator user object is accepted on the same terms as
						// "obsoletedByModel".
						var value = context.JsonContext.ReadElementUtil(r, typeof(SecurityUser), new JsonSerializationContext("createdByModel", context.JsonContext, retVal, context));
						if (value != null)
							(retVal as BaseEntityData).CreatedBy = (SecurityUser)value;

					}
					else if ("obsoletionTime".Equals(r.Value))
					{
						r.Read();
						// The obsoletion time arrives as a string and is stored in
						// ObsoletionTimeXml, mirroring what Serialize writes under this name.
						var value = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("obsoletionTime", context.JsonContext, retVal, context));
						if (value != null)
							(retVal as BaseEntityData).ObsoletionTimeXml = (string)value;

					}
					else if ("obsoletionTimeModel".Equals(r.Value))
					{
						r.Read();
						// Read as a nullable DateTimeOffset, matching the nullable ObsoletionTime
						// property.
						var value = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.DateTimeOffset>), new JsonSerializationContext("obsoletionTimeModel", context.JsonContext, retVal, context));
						if (value != null)
							(retVal as BaseEntityData).ObsoletionTime = (System.Nullable<System.DateTimeOffset>)value;

					}
					else if ("creationTime".Equals(r.Value))
					{
						r.Read();
						var value = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("creationTime", context.JsonContext, retVal, context));
						if (value != null)
							(retVal as BaseEntityData).CreationTimeXml = (string)value;

					}
					else if ("creationTimeModel".Equals(r.Value))
					{
						r.Read();
						// Read as a non-nullable DateTimeOffset and unboxed directly into
						// CreationTime.
						var value = context.JsonContext.ReadElementUtil(r, typeof(System.DateTimeOffset), new JsonSerializationContext("creationTimeModel", context.JsonContext, retVal, context));
						if (value != null)
							(retVal as BaseEntityData).CreationTime = (System.DateTimeOffset)value;

					}
					else if ("sequence".Equals(r.Value))
					{
						r.Read();
						// The sequence is read as a nullable decimal into VersionSequence.
						var value = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Decimal>), new JsonSerializationContext("sequence", context.JsonContext, retVal, context));
						if (value != null)
							(retVal as VersionedEntityData<Act>).VersionSequence = (System.Nullable<System.Decimal>)value;

					}
					else if ("version".Equals(r.Value))
					{
						r.Read();
						// The version Guid lands in VersionKey. Serialize later requires it, along
						// with Key, before caching.
						var value = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>), new JsonSerializationContext("version", context.JsonContext, retVal, context));
						if (value != null)
							(retVal as VersionedEntityData<Act>).VersionKey = (System.Nullable<System.Guid>)value;

					}
					else if ("previousVersion".Equals(r.Value))
					{
						r.Read();
						var value = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>), new JsonSerializationContext("previousVersion", context.JsonContext, retVal, context));
						if (value != null)
							(retVal as VersionedEntityData<Act>).PreviousVersionKey = (System.Nullable<System.Guid>)value;

					}
					else if ("participation".Equals(r.Value))
					{
						r.Read();
						// Child collections are read whole as lists, and each one replaces any
						// list already on retVal.
						var value = context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.Acts.ActParticipation>), new JsonSerializationContext("participation", context.JsonContext, retVal, context));
						if (value != null)
							(retVal as Act).Participations = (System.Collections.Generic.List<ObveLor.Core.Model.Acts.ActParticipation>)value;

					}
					else if ("protocol".Equals(r.Value))
					{
						r.Read();
						var value = context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.Acts.ActProtocol>), new JsonSerializationContext("protocol", context.JsonContext, retVal, context));
						if (value != null)
							(retVal as Act).Protocols = (System.Collections.Generic.List<ObveLor.Core.Model.Acts.ActProtocol>)value;

					}
					else if ("tag".Equals(r.Value))
					{
						r.Read();
						var value = context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.ActTag>), new JsonSerializationContext("tag", context.JsonContext, retVal, context));
						if (value != null)
							(retVal as Act).Tags = (System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.ActTag>)value;

					}
					else if ("note".Equals(r.Value))
					{
						r.Read();
						var value = context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.ActNote>), new JsonSerializationContext("note", context.JsonContext, retVal, context));
						if (value != null)
							(retVal as Act).Notes = (System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.ActNote>)value;

					}
					else if ("extension".Equals(r.Value))
					{
						r.Read();
						var value = context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.ActExtension>), new JsonSerializationContext("extension", context.JsonContext, retVal, context));
						if (value != null)
							(retVal as Act).Extensions = (System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.ActExtension>)value;

					}
					else if ("policy".Equals(r.Value))
					{
						r.Read();
						var value = context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.Security.SecurityPolicyInstance>), new JsonSerializationContext("policy", context.JsonContext, retVal, context));
						if (value != null)
							(retVal as Act).Policies = (System.Collections.Generic.List<ObveLor.Core.Model.Security.SecurityPolicyInstance>)value;

					}
					else if ("relationship".Equals(r.Value))
					{
						r.Read();
						var value = context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.Acts.ActRelationship>), new JsonSerializationContext("relationship", context.JsonContext, retVal, context));
						if (value != null)
							(retVal as Act).Relationships = (System.Collections.Generic.List<ObveLor.Core.Model.Acts.ActRelationship>)value;

					}
					else if ("identifier".Equals(r.Value))
					{
						r.Read();
						var value = context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.ActIdentifier>), new JsonSerializationContext("identifier", context.JsonContext, retVal, context));
						if (value != null)
							(retVal as Act).Identifiers = (System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.ActIdentifier>)value;

					}
					else if ("typeConceptModel".Equals(r.Value))
					{
						r.Read();
						// Concept objects are read as complete Concept instances and attached
						// directly; the matching key properties are set only if their own JSON
						// names appear.
						var value = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new JsonSerializationContext("typeConceptModel", context.JsonContext, retVal, context));
						if (value != null)
							(retVal as Act).TypeConcept = (ObveLor.Core.Model.DataTypes.Concept)value;

					}
					else if ("statusConceptModel".Equals(r.Value))
					{
						r.Read();
						var value = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new JsonSerializationContext("statusConceptModel", context.JsonContext, retVal, context));
						if (value != null)
							(retVal as Act).StatusConcept = (ObveLor.Core.Model.DataTypes.Concept)value;

					}
					else if ("reasonConceptModel".Equals(r.Value))
					{
						r.Read();
						var value = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new JsonSerializationContext("reasonConceptModel", context.JsonContext, retVal, context));
						if (value != null)
							(retVal as Act).ReasonConcept = (ObveLor.Core.Model.DataTypes.Concept)value;

					}
					else if ("moodConceptModel".Equals(r.Value))
					{
						r.Read();
						var value = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new JsonSerializationContext("moodConceptModel", context.JsonContext, retVal, context));
						if (value != null)
							(retVal as Act).MoodConcept = (ObveLor.Core.Model.DataTypes.Concept)value;

					}
					else if ("classConceptModel".Equals(r.Value))
					{
						r.Read();
						var value = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new JsonSerializationContext("classConceptModel", context.JsonContext, retVal, context));
						if (value != null)
							(retVal as Act).ClassConcept = (ObveLor.Core.Model.DataTypes.Concept)value;

					}
					else if ("typeConcept".Equals(r.Value))
					{
						r.Read();
						// Concept keys are read as nullable Guids, separately from the concept
						// objects above.
						var value = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>), new JsonSerializationContext("typeConcept", context.JsonContext, retVal, context));
						if (value != null)
							(retVal as Act).TypeConceptKey = (System.Nullable<System.Guid>)value;

					}
					else if ("statusConcept".Equals(r.Value))
					{
						r.Read();
						var value = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>), new JsonSerializationContext("statusConcept", context.JsonContext, retVal, context));
						if (value != null)
							(retVal as Act).StatusConceptKey = (System.Nullable<System.Guid>)value;

					}
					else if ("reasonConcept".Equals(r.Value))
					{
						r.Read();
						var value = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>), new JsonSerializationContext("reasonConcept", context.JsonContext, retVal, context));
						if (value != null)
							(retVal as Act).ReasonConceptKey = (System.Nullable<System.Guid>)value;

					}
					else if ("moodConcept".Equals(r.Value))
					{
						r.Read();
						var value = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>), new JsonSerializationContext("moodConcept", context.JsonContext, retVal, context));
						if (value != null)
							(retVal as Act).MoodConceptKey = (System.Nullable<System.Guid>)value;

					}
					else if ("classConcept".Equals(r.Value))
					{
						r.Read();
						var value = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>), new JsonSerializationContext("classConcept", context.JsonContext, retVal, context));
						if (value != null)
							(retVal as Act).ClassConceptKey = (System.Nullable<System.Guid>)value;

					}
					else if ("stopTime".Equals(r.Value))
					{
						r.Read();
						// Act times stay in their string form, here StopTimeXml, just as Serialize
						// writes them.
						var value = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("stopTime", context.JsonContext, retVal, context));
						if (value != null)
							(retVal as Act).StopTimeXml = (string)value;

					}
					else if ("startTime".Equals(r.Value))
					{
						r.Read();
						var value = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("startTime", context.JsonContext, retVal, context));
						if (value != null)
							(retVal as Act).StartTimeXml = (string)value;

					}
					else if ("actTime".Equals(r.Value))
					{
						r.Read();
						var value = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("actTime", context.JsonContext, retVal, context));
						if (value != null)
							(retVal as Act).ActTimeXml = (string)value;

					}
					else if ("templateModel".Equals(r.Value))
					{
						r.Read();
						// A template object is read as a full TemplateDefinition and attached to
						// Template.
						var value = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.TemplateDefinition), new JsonSerializationContext("templateModel", context.JsonContext, retVal, context));
						if (value != null)
							(retVal as Act).Template = (ObveLor.Core.Model.DataTypes.TemplateDefinition)value;

					}
					else if ("template".Equals(r.Value))
					{
						r.Read();
						var value = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>), new JsonSerializationContext("template", context.JsonContext, retVal, context));
						if (value != null)
							(retVal as Act).TemplateKey = (System.Nullable<System.Guid>)value;

					}
					else if ("isNegated".Equals(r.Value))
					{
						r.Read();
						// Read as a non-nullable Boolean, matching Serialize, which always writes
						// it when requested.
						var value = context.JsonContext.ReadElementUtil(r, typeof(System.Boolean), new JsonSerializationContext("isNegated", context.JsonContext, retVal, context));
						if (value != null)
							(retVal as Act).IsNegated = (System.Boolean)value;

					}
					else if ("targetSiteModel".Equals(r.Value))
					{
						r.Read();
						var value = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new JsonSerializationContext("targetSiteModel", context.JsonContext, retVal, context));
						// The three Procedure-specific objects follow: target site, approach site
						// and method, each a Concept.
						if (value != null)
							(retVal as Procedure).TargetSite = (ObveLor.Core.Model.DataTypes.Concept)value;

					}
					else if ("approachSiteModel".Equals(r.Value))
					{
						r.Read();
						var value = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new JsonSerializationContext("approachSiteModel", context.JsonContext, retVal, context));
						if (value != null)
							(retVal as Procedure).ApproachSite = (ObveLor.Core.Model.DataTypes.Concept)value;

					}
					else if ("methodModel".Equals(r.Value))
					{
						r.Read();
						var value = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new JsonSerializationContext("methodModel", context.JsonContext, retVal, context));
						if (value != null)
							(retVal as Procedure).Method = (ObveLor.Core.Model.DataTypes.Concept)value;

					}
					else if ("targetSite".Equals(r.Value))
					{
						r.Read();
						// The Procedure-specific keys end the list; each is a nullable Guid like
						// the other keys.
						var value = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>), new JsonSerializationContext("targetSite", context.JsonContext, retVal, context));
						if (value != null)
							(retVal as Procedure).TargetSiteKey = (System.Nullable<System.Guid>)value;

					}
					else if ("approachSite".Equals(r.Value))
					{
						r.Read();
						var value = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>), new JsonSerializationContext("approachSite", context.JsonContext, retVal, context));
						if (value != null)
							(retVal as Procedure).ApproachSiteKey = (System.Nullable<System.Guid>)value;

					}
					else if ("method".Equals(r.Value))
					{
						r.Read();
						var value = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>), new JsonSerializationContext("method", context.JsonContext, retVal, context));
						if (value != null)
							(retVal as Procedure).MethodKey = (System.Nullable<System.Guid>)value;

					}
					else if ("$type".Equals(r.Value))
					{
						// Reads the "$type" value as a string and binds it against the model
						// assembly name given here. The reader is left on that value.
						var typeSpec = m_binder.BindToType("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString());
						// When the bound type is Procedure itself, reading simply continues in
						// this loop.
						if (typeSpec != typeof(Procedure))
						{
							// For a different type, that type's formatter takes over the same
							// reader and context and reads the rest of the object. Its result must
							// be a Procedure, or the cast throws InvalidCastException.
							var subRetVal = (Procedure)context.JsonContext.GetFormatter(typeSpec).Deserialize(r, typeSpec, context);
							// Properties read before "$type" were stored on retVal, so they are
							// copied onto the subtype instance, which is returned in place of
							// retVal.
							subRetVal.CopyObjectData(retVal, true);
							return subRetVal;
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
			// Reached only if the reader runs out of tokens before the closing brace. Whatever was
			// read so far is returned, and no error is raised.
			return retVal;
		}
		/// <summary>
		/// From the simple
		/// </summary>
		public object FromSimpleValue(object o)
		{
			// Returns null for any input; this formatter offers no conversion from a simple value
			// to a Procedure.
			return null;
		}
		/// <summary>
		/// Gets the simple value.
		/// </summary>
		public object GetSimpleValue(object o)
		{
			// Returns null for any input; a Procedure is never reduced to a simple value here.
			return null;
		}
	}
}
