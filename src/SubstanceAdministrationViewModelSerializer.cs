// C# Generation
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Collections.Generic;
using ObveLor.Core.Model.Entities;
using ObveLor.Core.Model.EntityLoader;
using ObveLor.Core.Services;
using ObveLor.Core.Applets.ViewModel.Json;
using ObveLor.Core.Applets;
using ObveLor.Core.Model;
using Newtonsoft.Json;
using ObveLor.Core.Diagnostics;
using ObveLor.Core.Model.Query;
using ObveLor.Core.Model.Serialization;

namespace ObveLor.Core.Model.Json.Formatter
{
	
	/// <summary>
	/// Substance administration view model serializer.
	/// </summary>
	public class SubstanceAdministrationViewModelSerializer : IJsonViewModelTypeFormatter
	{

		// The binder
		private ModelSerializationBinder m_binder = new ModelSerializationBinder ();

		// The tracer
		private Tracer m_tracer = Tracer.GetTracer (typeof(SubstanceAdministrationViewModelSerializer));

		/// <summary>
		/// When overridden, gets the type that this formatter handles
		/// </summary>
		public Type HandlesType
		{
			// Returns the same type on every call. Serialize casts its input to this type and
			// Deserialize creates an instance of it by default, so the three must stay in step.
			get
			{
				return typeof(ObveLor.Core.Model.Acts.SubstanceAdministration);
			}
		}

		/// <summary>
		/// When overridden, serializes the object <paramref name="o"/> to the serialization stream <paramref name="w"/>
		/// </summary>
		public void Serialize (JsonWriter w, IdentifiedData o, JsonSerializationContext context)
		{

			// A null object is rejected before anything is written, so the writer never receives a
			// partial member list for it.
			if (o == null)
				throw new ArgumentNullException (nameof (o));

			ObveLor.Core.Model.Acts.SubstanceAdministration v = null;
			ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext jsowner = null;
			// This is set to true only when a related model or collection is loaded from storage
			// during this call. It decides whether the act is put back into the data cache after
			// all members are written.
			bool forceUpdate = false;
	
		// Type safety check
		try {
			// A plain cast, so instances of this act type and of its subclasses pass. Any other
			// IdentifiedData raises InvalidCastException, which is traced and then rethrown below
			// as an ArgumentException.
			v = (ObveLor.Core.Model.Acts.SubstanceAdministration)o;
		}
		catch(Exception e) {
			m_tracer.TraceError ("Casting Error: {0}", e);
			// The message names the runtime type that was actually received and the expected type.
			// The original cast exception goes only to the tracer, not into the thrown exception.
			throw new ArgumentException (String.Format("Invalid type {0} provided, expected {1}", o?.GetType (), typeof(ObveLor.Core.Model.Acts.SubstanceAdministration)));
		}

			// Route Property


			if (context.ShouldSerialize ("route"))
			{
			// Key members are written only when the key has a value. A missing route key therefore
			// leaves out the "route" member entirely instead of writing a JSON null.
			if (v.RouteKey.HasValue)
				context.JsonContext.WritePropertyUtil (w, "route", v.RouteKey, context, false);
		}

			// Dose Unit Property


			if (context.ShouldSerialize ("doseUnit"))
			{
			// Same rule as the route key: "doseUnit" appears only when DoseUnitKey holds a value.
			if (v.DoseUnitKey.HasValue)
				context.JsonContext.WritePropertyUtil (w, "doseUnit", v.DoseUnitKey, context, false);
		}

			// Route Model Property
if (context.ShouldSerialize ("routeModel")) 
			{

			// Model members follow a three-way rule. A route object already on the act is written
			// as it is. If it is absent, loading is tried only when the act has its own key and
			// the context asks for "routeModel" to be force-loaded. Otherwise nothing is written.
			if (v.Route == null)
			{
				// The decision and any miss record both use the act's own Key, not RouteKey.
				// Without an act key no load is tried and no miss is recorded.
				if (v.Key.HasValue && context.ShouldForceLoad ("routeModel", v.Key.Value))
				{
				// The lookup uses the related key RouteKey. For example, an act with Key set and
				// RouteKey set but Route null, under a forcing context, loads the concept for
				// RouteKey here.
				var tValue = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept> (v.RouteKey);
				if(tValue != null)
				{
				    // The loaded concept is stored on the act itself, so serializing changes the
				    // object. Later reads of Route see it, and the cache step at the end may store
				    // the updated act.
				    v.Route = tValue;
					forceUpdate = true;
					context.JsonContext.WritePropertyUtil (w, "routeModel", v.Route, context, false);
				}
				else
					context.RegisterMissTarget("routeModel", v.Key.Value);
				}
			}
			else 
				context.JsonContext.WritePropertyUtil (w, "routeModel", v.Route, context, false);
}
			// Dose Unit Model Property
if (context.ShouldSerialize ("doseUnitModel")) 
			{

			// Dose unit model, same pattern as the route model: write if present, else force-load
			// by DoseUnitKey, else register a miss under "doseUnitModel" with the act key.
			if (v.DoseUnit == null)
			{
				if (v.Key.HasValue && context.ShouldForceLoad ("doseUnitModel", v.Key.Value))
				{
				// Loaded as a Concept. Only a non-null result is written; a null result is
				// recorded as a miss instead.
				var tValue = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept> (v.DoseUnitKey);
				if(tValue != null)
				{
				    v.DoseUnit = tValue;
					forceUpdate = true;
					context.JsonContext.WritePropertyUtil (w, "doseUnitModel", v.DoseUnit, context, false);
				}
				else
					context.RegisterMissTarget("doseUnitModel", v.Key.Value);
				}
			}
			else 
				context.JsonContext.WritePropertyUtil (w, "doseUnitModel", v.DoseUnit, context, false);
}

			// Dose Quantity Property
			if(context.ShouldSerialize("doseQuantity"))
			{
				// The dose quantity has no presence check, so it is written whenever the member is
				// requested, including a zero amount.
				context.JsonContext.WritePropertyUtil (w, "doseQuantity", v.DoseQuantity, context, false);
			}

			// Sequence Id Property
			if(context.ShouldSerialize("doseSequence"))
			{
				// The JSON name "doseSequence" differs from the property SequenceId. Deserialize
				// maps the same name back to SequenceId, so both places must change together.
				context.JsonContext.WritePropertyUtil (w, "doseSequence", v.SequenceId, context, false);
			}

			// Site Property


			if (context.ShouldSerialize ("site"))
			{
			// "site" is written only when SiteKey has a value.
			if (v.SiteKey.HasValue)
				context.JsonContext.WritePropertyUtil (w, "site", v.SiteKey, context, false);
		}

			// Site Model Property
if (context.ShouldSerialize ("siteModel")) 
			{

			// Site model, same load-or-miss pattern: an existing Site is written; otherwise a load
			// by SiteKey is tried only for an act with its own key and a forcing context.
			if (v.Site == null)
			{
				if (v.Key.HasValue && context.ShouldForceLoad ("siteModel", v.Key.Value))
				{
				var tValue = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept> (v.SiteKey);
				if(tValue != null)
				{
				    // Storing the loaded site and setting forceUpdate lets the final cache step
				    // persist the fuller object.
				    v.Site = tValue;
					forceUpdate = true;
					context.JsonContext.WritePropertyUtil (w, "siteModel", v.Site, context, false);
				}
				else
					context.RegisterMissTarget("siteModel", v.Key.Value);
				}
			}
			else 
				context.JsonContext.WritePropertyUtil (w, "siteModel", v.Site, context, false);
}
			// IsNegated Property
			if(context.ShouldSerialize("isNegated"))
			{
				// IsNegated is written without any check whenever requested, so false is emitted
				// explicitly rather than omitted.
				context.JsonContext.WritePropertyUtil (w, "isNegated", v.IsNegated, context, false);
			}

			// Template Property


			if (context.ShouldSerialize ("template"))
			{
			// "template" appears only when TemplateKey has a value.
			if (v.TemplateKey.HasValue)
				context.JsonContext.WritePropertyUtil (w, "template", v.TemplateKey, context, false);
		}

			// Template Model Property
if (context.ShouldSerialize ("templateModel")) 
			{

			// Template model follows the same pattern as the concept models. The only difference
			// is the loaded type: a TemplateDefinition instead of a Concept.
			if (v.Template == null)
			{
				if (v.Key.HasValue && context.ShouldForceLoad ("templateModel", v.Key.Value))
				{
				// Loaded by TemplateKey. A null result means the member is left out and
				// "templateModel" is registered as a miss for this act's key.
				var tValue = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.TemplateDefinition> (v.TemplateKey);
				if(tValue != null)
				{
				    v.Template = tValue;
					forceUpdate = true;
					context.JsonContext.WritePropertyUtil (w, "templateModel", v.Template, context, false);
				}
				else
					context.RegisterMissTarget("templateModel", v.Key.Value);
				}
			}
			else 
				context.JsonContext.WritePropertyUtil (w, "templateModel", v.Template, context, false);
}
			// ActTime Property
			if(context.ShouldSerialize("actTime"))
			{
				// Times go out in their string form under the plain names. A null string leaves
				// the member out, so an act with no act time produces no "actTime" at all.
				var vCandidate = v.ActTimeXml; 
				if(vCandidate != null) 
					context.JsonContext.WritePropertyUtil (w, "actTime", v.ActTimeXml, context, false);
			}

			// StartTime Property
			if(context.ShouldSerialize("startTime"))
			{
				// Start time uses the same null check on its string form.
				var vCandidate = v.StartTimeXml; 
				if(vCandidate != null) 
					context.JsonContext.WritePropertyUtil (w, "startTime", v.StartTimeXml, context, false);
			}

			// StopTime Property
			if(context.ShouldSerialize("stopTime"))
			{
				// Stop time uses the same null check on its string form.
				var vCandidate = v.StopTimeXml; 
				if(vCandidate != null) 
					context.JsonContext.WritePropertyUtil (w, "stopTime", v.StopTimeXml, context, false);
			}

			// Class Property


			if (context.ShouldSerialize ("classConcept"))
			{
			// Concept keys for class, mood, reason, status and type are each written only when
			// set. Their model counterparts follow further down.
			if (v.ClassConceptKey.HasValue)
				context.JsonContext.WritePropertyUtil (w, "classConcept", v.ClassConceptKey, context, false);
		}

			// Mood Property


			if (context.ShouldSerialize ("moodConcept"))
			{
			// Mood key written only when present.
			if (v.MoodConceptKey.HasValue)
				context.JsonContext.WritePropertyUtil (w, "moodConcept", v.MoodConceptKey, context, false);
		}

			// Reason Property


			if (context.ShouldSerialize ("reasonConcept"))
			{
			// Reason key written only when present.
			if (v.ReasonConceptKey.HasValue)
				context.JsonContext.WritePropertyUtil (w, "reasonConcept", v.ReasonConceptKey, context, false);
		}

			// Status Property


			if (context.ShouldSerialize ("statusConcept"))
			{
			// Status key written only when present.
			if (v.StatusConceptKey.HasValue)
				context.JsonContext.WritePropertyUtil (w, "statusConcept", v.StatusConceptKey, context, false);
		}

			// Type Property


			if (context.ShouldSerialize ("typeConcept"))
			{
			// Type key written only when present.
			if (v.TypeConceptKey.HasValue)
				context.JsonContext.WritePropertyUtil (w, "typeConcept", v.TypeConceptKey, context, false);
		}

			// Class Model Property
if (context.ShouldSerialize ("classConceptModel")) 
			{

			// Class concept model follows the load-or-miss pattern, loading a Concept by
			// ClassConceptKey when the act has a key and the context forces "classConceptModel".
			if (v.ClassConcept == null)
			{
				if (v.Key.HasValue && context.ShouldForceLoad ("classConceptModel", v.Key.Value))
				{
				var tValue = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept> (v.ClassConceptKey);
				if(tValue != null)
				{
				    // The loaded class concept is stored on the act before it is written, so the
				    // same instance is emitted and kept.
				    v.ClassConcept = tValue;
					forceUpdate = true;
					context.JsonContext.WritePropertyUtil (w, "classConceptModel", v.ClassConcept, context, false);
				}
				else
					context.RegisterMissTarget("classConceptModel", v.Key.Value);
				}
			}
			else 
				context.JsonContext.WritePropertyUtil (w, "classConceptModel", v.ClassConcept, context, false);
}
			// Mood Model Property
if (context.ShouldSerialize ("moodConceptModel")) 
			{

			// Mood concept model follows the same pattern, loading by MoodConceptKey.
			if (v.MoodConcept == null)
			{
				if (v.Key.HasValue && context.ShouldForceLoad ("moodConceptModel", v.Key.Value))
				{
				var tValue = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept> (v.MoodConceptKey);
				if(tValue != null)
				{
				    v.MoodConcept = tValue;
					forceUpdate = true;
					context.JsonContext.WritePropertyUtil (w, "moodConceptModel", v.MoodConcept, context, false);
				}
				else
					context.RegisterMissTarget("moodConceptModel", v.Key.Value);
				}
			}
			else 
				context.JsonContext.WritePropertyUtil (w, "moodConceptModel", v.MoodConcept, context, false);
}
			// Reason Model Property
if (context.ShouldSerialize ("reasonConceptModel")) 
			{

			// Reason concept model follows the same pattern, loading by ReasonConceptKey.
			if (v.ReasonConcept == null)
			{
				if (v.Key.HasValue && context.ShouldForceLoad ("reasonConceptModel", v.Key.Value))
				{
				var tValue = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept> (v.ReasonConceptKey);
				if(tValue != null)
				{
				    v.ReasonConcept = tValue;
					forceUpdate = true;
					context.JsonContext.WritePropertyUtil (w, "reasonConceptModel", v.ReasonConcept, context, false);
				}
				else
					context.RegisterMissTarget("reasonConceptModel", v.Key.Value);
				}
			}
			else 
				context.JsonContext.WritePropertyUtil (w, "reasonConceptModel", v.ReasonConcept, context, false);
}
			// Status Model Property
if (context.ShouldSerialize ("statusConceptModel")) 
			{

			// Status concept model follows the same pattern, loading by StatusConceptKey.
			if (v.StatusConcept == null)
			{
				if (v.Key.HasValue && context.ShouldForceLoad ("statusConceptModel", v.Key.Value))
				{
				var tValue = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept> (v.StatusConceptKey);
				if(tValue != null)
				{
				    v.StatusConcept = tValue;
					forceUpdate = true;
					context.JsonContext.WritePropertyUtil (w, "statusConceptModel", v.StatusConcept, context, false);
				}
				else
					context.RegisterMissTarget("statusConceptModel", v.Key.Value);
				}
			}
			else 
				context.JsonContext.WritePropertyUtil (w, "statusConceptModel", v.StatusConcept, context, false);
}
			// Type Model Property
if (context.ShouldSerialize ("typeConceptModel")) 
			{

			// Type concept model follows the same pattern, loading by TypeConceptKey.
			if (v.TypeConcept == null)
			{
				if (v.Key.HasValue && context.ShouldForceLoad ("typeConceptModel", v.Key.Value))
				{
				var tValue = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept> (v.TypeConceptKey);
				if(tValue != null)
				{
				    v.TypeConcept = tValue;
					forceUpdate = true;
					context.JsonContext.WritePropertyUtil (w, "typeConceptModel", v.TypeConcept, context, false);
				}
				else
					context.RegisterMissTarget("typeConceptModel", v.Key.Value);
				}
			}
			else 
				context.JsonContext.WritePropertyUtil (w, "typeConceptModel", v.TypeConcept, context, false);
}

			// Identifiers Property
			if(context.ShouldSerialize("identifier"))
			{
				// Collections treat null and empty alike as "not loaded". In either case nothing
				// is written unless the act has a key and "identifier" is force-loaded. A
				// non-empty list is written as it is.
				var vCandidate = v.Identifiers; 
				if(vCandidate == null || vCandidate.Count == 0) 
				{
					if(v.Key.HasValue && context.ShouldForceLoad("identifier", v.Key.Value))
					{
						List<ObveLor.Core.Model.DataTypes.ActIdentifier> containeridentifierValue = null;
						
						// The whole collection is fetched by the act's own key and copied into a
						// new List, which gives a countable list to assign. For example, two
						// stored identifiers give Count 2; they are assigned, written and mark
						// forceUpdate.
						containeridentifierValue = new List<ObveLor.Core.Model.DataTypes.ActIdentifier>(context.JsonContext.LoadCollection<ObveLor.Core.Model.DataTypes.ActIdentifier> (v.Key.Value));						
						// An empty load writes nothing and registers "identifier" as a miss for
						// this act. This lets the context know a load was tried and found nothing.
						if(containeridentifierValue.Count > 0)
						{
						    v.Identifiers = containeridentifierValue;
							forceUpdate = true;
							
							context.JsonContext.WritePropertyUtil (w, "identifier", v.Identifiers, context, false);
							
						}							
						else
							context.RegisterMissTarget("identifier", v.Key.Value);
					}
				}
				else 
					context.JsonContext.WritePropertyUtil (w, "identifier", v.Identifiers, context, false);
			}

			
			// Relationships Property
			if(context.ShouldSerialize("relationship"))
			{
				// Relationships follow the collection rule: null or empty triggers a keyed load
				// only when forced; a filled list is written directly.
				var vCandidate = v.Relationships; 
				if(vCandidate == null || vCandidate.Count == 0) 
				{
					if(v.Key.HasValue && context.ShouldForceLoad("relationship", v.Key.Value))
					{
						List<ObveLor.Core.Model.Acts.ActRelationship> containerrelationshipValue = null;
						
						// Loaded by the act key into a new List of ActRelationship, which replaces
						// the empty or null property when at least one item came back.
						containerrelationshipValue = new List<ObveLor.Core.Model.Acts.ActRelationship>(context.JsonContext.LoadCollection<ObveLor.Core.Model.Acts.ActRelationship> (v.Key.Value));						
						if(containerrelationshipValue.Count > 0)
						{
						    v.Relationships = containerrelationshipValue;
							forceUpdate = true;
							
							context.JsonContext.WritePropertyUtil (w, "relationship", v.Relationships, context, false);
							
						}							
						else
							context.RegisterMissTarget("relationship", v.Key.Value);
					}
				}
				else 
					context.JsonContext.WritePropertyUtil (w, "relationship", v.Relationships, context, false);
			}

			
			// Policy Property
			if(context.ShouldSerialize("policy"))
			{
				// Security policies follow the same collection rule.
				var vCandidate = v.Policies; 
				if(vCandidate == null || vCandidate.Count == 0) 
				{
					if(v.Key.HasValue && context.ShouldForceLoad("policy", v.Key.Value))
					{
						List<ObveLor.Core.Model.Security.SecurityPolicyInstance> containerpolicyValue = null;
						
						// Loaded by the act key. If no policy instances come back, "policy" is
						// recorded as a miss and the member is left out.
						containerpolicyValue = new List<ObveLor.Core.Model.Security.SecurityPolicyInstance>(context.JsonContext.LoadCollection<ObveLor.Core.Model.Security.SecurityPolicyInstance> (v.Key.Value));						
						if(containerpolicyValue.Count > 0)
						{
						    v.Policies = containerpolicyValue;
							forceUpdate = true;
							
							context.JsonContext.WritePropertyUtil (w, "policy", v.Policies, context, false);
							
						}							
						else
							context.RegisterMissTarget("policy", v.Key.Value);
					}
				}
				else 
					context.JsonContext.WritePropertyUtil (w, "policy", v.Policies, context, false);
			}

			
			// Extensions Property
			if(context.ShouldSerialize("extension"))
			{
				// Extensions follow the same collection rule.
				var vCandidate = v.Extensions; 
				if(vCandidate == null || vCandidate.Count == 0) 
				{
					if(v.Key.HasValue && context.ShouldForceLoad("extension", v.Key.Value))
					{
						List<ObveLor.Core.Model.DataTypes.ActExtension> containerextensionValue = null;
						
						// Loaded by the act key. A non-empty result replaces the property and sets
						// forceUpdate.
						containerextensionValue = new List<ObveLor.Core.Model.DataTypes.ActExtension>(context.JsonContext.LoadCollection<ObveLor.Core.Model.DataTypes.ActExtension> (v.Key.Value));						
						if(containerextensionValue.Count > 0)
						{
						    v.Extensions = containerextensionValue;
							forceUpdate = true;
							
							context.JsonContext.WritePropertyUtil (w, "extension", v.Extensions, context, false);
							
						}							
						else
							context.RegisterMissTarget("extension", v.Key.Value);
					}
				}
				else 
					context.JsonContext.WritePropertyUtil (w, "extension", v.Extensions, context, false);
			}

			
			// Notes Property
			if(context.ShouldSerialize("note"))
			{
				// Notes follow the same collection rule.
				var vCandidate = v.Notes; 
				if(vCandidate == null || vCandidate.Count == 0) 
				{
					if(v.Key.HasValue && context.ShouldForceLoad("note", v.Key.Value))
					{
						List<ObveLor.Core.Model.DataTypes.ActNote> containernoteValue = null;
						
						// Loaded by the act key. An empty result is recorded as a miss under
						// "note".
						containernoteValue = new List<ObveLor.Core.Model.DataTypes.ActNote>(context.JsonContext.LoadCollection<ObveLor.Core.Model.DataTypes.ActNote> (v.Key.Value));						
						if(containernoteValue.Count > 0)
						{
						    v.Notes = containernoteValue;
							forceUpdate = true;
							
							context.JsonContext.WritePropertyUtil (w, "note", v.Notes, context, false);
							
						}							
						else
							context.RegisterMissTarget("note", v.Key.Value);
					}
				}
				else 
					context.JsonContext.WritePropertyUtil (w, "note", v.Notes, context, false);
			}

			
			// Tags Property
			if(context.ShouldSerialize("tag"))
			{
				// Tags follow the same collection rule.
				var vCandidate = v.Tags; 
				if(vCandidate == null || vCandidate.Count == 0) 
				{
					if(v.Key.HasValue && context.ShouldForceLoad("tag", v.Key.Value))
					{
						List<ObveLor.Core.Model.DataTypes.ActTag> containertagValue = null;
						
						// Loaded by the act key. At least one tag is needed before anything is
						// assigned or written.
						containertagValue = new List<ObveLor.Core.Model.DataTypes.ActTag>(context.JsonContext.LoadCollection<ObveLor.Core.Model.DataTypes.ActTag> (v.Key.Value));						
						if(containertagValue.Count > 0)
						{
						    v.Tags = containertagValue;
							forceUpdate = true;
							
							context.JsonContext.WritePropertyUtil (w, "tag", v.Tags, context, false);
							
						}							
						else
							context.RegisterMissTarget("tag", v.Key.Value);
					}
				}
				else 
					context.JsonContext.WritePropertyUtil (w, "tag", v.Tags, context, false);
			}

			
			// Protocols Property
			if(context.ShouldSerialize("protocol"))
			{
				// Protocols follow the same collection rule.
				var vCandidate = v.Protocols; 
				if(vCandidate == null || vCandidate.Count == 0) 
				{
					if(v.Key.HasValue && context.ShouldForceLoad("protocol", v.Key.Value))
					{
						List<ObveLor.Core.Model.Acts.ActProtocol> containerprotocolValue = null;
						
						// Loaded by the act key into a new List of ActProtocol.
						containerprotocolValue = new List<ObveLor.Core.Model.Acts.ActProtocol>(context.JsonContext.LoadCollection<ObveLor.Core.Model.Acts.ActProtocol> (v.Key.Value));						
						if(containerprotocolValue.Count > 0)
						{
						    v.Protocols = containerprotocolValue;
							forceUpdate = true;
							
							context.JsonContext.WritePropertyUtil (w, "protocol", v.Protocols, context, false);
							
						}							
						else
							context.RegisterMissTarget("protocol", v.Key.Value);
					}
				}
				else 
					context.JsonContext.WritePropertyUtil (w, "protocol", v.Protocols, context, false);
			}

			
			// Participations Property
			if(context.ShouldSerialize("participation"))
			{
				// Participations follow the same collection rule.
				var vCandidate = v.Participations; 
				if(vCandidate == null || vCandidate.Count == 0) 
				{
					if(v.Key.HasValue && context.ShouldForceLoad("participation", v.Key.Value))
					{
						List<ObveLor.Core.Model.Acts.ActParticipation> containerparticipationValue = null;
						
						// Loaded by the act key. A non-empty result is stored on the act, which
						// may trigger the cache step below.
						containerparticipationValue = new List<ObveLor.Core.Model.Acts.ActParticipation>(context.JsonContext.LoadCollection<ObveLor.Core.Model.Acts.ActParticipation> (v.Key.Value));						
						if(containerparticipationValue.Count > 0)
						{
						    v.Participations = containerparticipationValue;
							forceUpdate = true;
							
							context.JsonContext.WritePropertyUtil (w, "participation", v.Participations, context, false);
							
						}							
						else
							context.RegisterMissTarget("participation", v.Key.Value);
					}
				}
				else 
					context.JsonContext.WritePropertyUtil (w, "participation", v.Participations, context, false);
			}

			// PreviousVersion Property


			if (context.ShouldSerialize ("previousVersion"))
			{
			// Previous version key written only when present.
			if (v.PreviousVersionKey.HasValue)
				context.JsonContext.WritePropertyUtil (w, "previousVersion", v.PreviousVersionKey, context, false);
		}

			// Version Property


			if (context.ShouldSerialize ("version"))
			{
			// Version key written only when present. The cache step below also needs it.
			if (v.VersionKey.HasValue)
				context.JsonContext.WritePropertyUtil (w, "version", v.VersionKey, context, false);
		}

			// VersionSequenceId Property
			if(context.ShouldSerialize("sequence"))
			{
				var vCandidate = v.VersionSequence; 
				// The version sequence is nullable and written only when it has a value.
				if(vCandidate.HasValue) 
					context.JsonContext.WritePropertyUtil (w, "sequence", v.VersionSequence, context, false);
			}

			// CreationTime Property
			if(context.ShouldSerialize("creationTimeModel"))
			{
				// The creation time in model form is written with no check, beside the string form
				// under "creationTime". A reader may therefore get both members for one value.
				context.JsonContext.WritePropertyUtil (w, "creationTimeModel", v.CreationTime, context, false);
			}

			// CreationTime Property
			if(context.ShouldSerialize("creationTime"))
			{
				// The string form of the creation time is written only when not null.
				var vCandidate = v.CreationTimeXml; 
				if(vCandidate != null) 
					context.JsonContext.WritePropertyUtil (w, "creationTime", v.CreationTimeXml, context, false);
			}

			// ObsoletionTime Property
			if(context.ShouldSerialize("obsoletionTimeModel"))
			{
				var vCandidate = v.ObsoletionTime; 
				// The obsoletion time in model form is nullable and left out when it has no value.
				if(vCandidate.HasValue) 
					context.JsonContext.WritePropertyUtil (w, "obsoletionTimeModel", v.ObsoletionTime, context, false);
			}

			// ObsoletionTime Property
			if(context.ShouldSerialize("obsoletionTime"))
			{
				var vCandidate = v.ObsoletionTimeXml; 
				// The string form of the obsoletion time is written only when not null.
				if(vCandidate != null) 
					context.JsonContext.WritePropertyUtil (w, "obsoletionTime", v.ObsoletionTimeXml, context, false);
			}

			// CreatedBy Property


			if (context.ShouldSerialize ("createdBy"))
			{
			// Creator key written only when present. Only the key form of the creator is written.
			if (v.CreatedByKey.HasValue)
				context.JsonContext.WritePropertyUtil (w, "createdBy", v.CreatedByKey, context, false);
		}

			// ObsoletedBy Property


			if (context.ShouldSerialize ("obsoletedBy"))
			{
			// Obsoleting user key written only when present.
			if (v.ObsoletedByKey.HasValue)
				context.JsonContext.WritePropertyUtil (w, "obsoletedBy", v.ObsoletedByKey, context, false);
		}

			// Key Property


			if (context.ShouldSerialize ("id"))
			{
			// The act's own id is written last, and only when the act has a key.
			if (v.Key.HasValue)
				context.JsonContext.WritePropertyUtil (w, "id", v.Key, context, false);
		}
		
			// cache fixup?
			if (forceUpdate && v.LoadState != ObveLor.Core.Model.LoadState.New && v.Key.HasValue && v.VersionKey.HasValue)
			{
				// The act is re-cached only if a related item was loaded above, the act is not
				// newly created, and it has both Key and VersionKey. The service is looked up on
				// each call; if none is registered, the as-cast yields null and the ?. call does
				// nothing.
				var pservice = ApplicationServiceContext.Current.GetService (typeof(ObveLor.Core.Services.IDataCachingService)) as ObveLor.Core.Services.IDataCachingService;
				pservice?.Add(v);	
			}
		}
		
		/// <summary>
		/// When overridden, deserializes the serialization stream <paramref name="r"/> in JSON
		/// </summary>
		public object Deserialize (JsonReader r, Type asType, JsonSerializationContext context)
		{
		
			// Members are filled into this new instance as they appear in the input. A later
			// duplicate member overwrites an earlier one.
			var retVal = new ObveLor.Core.Model.Acts.SubstanceAdministration ();
			// nextDepth is the depth of the EndObject that closes this object. Starting on
			// StartObject, that depth equals the current depth.
			var nextDepth = r.Depth;
			// Starting inside the object, on a property-level token, the current depth is one
			// deeper than the closing EndObject, so one is subtracted. For example, a value token
			// at depth 1 inside a root object gives nextDepth 0.
			if (r.TokenType != JsonToken.StartObject)
				nextDepth--;
			// Each pass handles one property name. The matching EndObject ends the method. Any
			// other token, such as a stray value, throws JsonSerializationException.
			while (r.Read ()) {
				// Names are compared with string Equals on the token value, which is exact and
				// case-sensitive, so "Id" would not match "id" and would be skipped.
				if (r.TokenType == JsonToken.PropertyName) {
				if ("id".Equals (r.Value))
				{
					// Moves from the property name onto its value, so that ReadElementUtil starts
					// on the value token.
					r.Read ();
					// Each member is read through a child context that carries the member name,
					// the object being built and the parent context.
					var candidateId = context.JsonContext.ReadElementUtil (r, typeof(Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("id", context.JsonContext, retVal, context));
					
					// A null result leaves the key unset instead of assigning a null over an
					// earlier value.
					if(candidateId != null)
						retVal.Key = (Guid?)candidateId;
				}
			else if ("obsoletedBy".Equals (r.Value))
				{
					r.Read ();
					// Obsoleting user key, read as a nullable Guid.
					var candidateobsoletedBy = context.JsonContext.ReadElementUtil (r, typeof(Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("obsoletedBy", context.JsonContext, retVal, context));
					
					if(candidateobsoletedBy != null)
						retVal.ObsoletedByKey = (Guid?)candidateobsoletedBy;
				} 
			else if ("createdBy".Equals (r.Value))
				{
					r.Read ();
					// Creator key, read as a nullable Guid.
					var candidatecreatedBy = context.JsonContext.ReadElementUtil (r, typeof(Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("createdBy", context.JsonContext, retVal, context));
					
					if(candidatecreatedBy != null)
						retVal.CreatedByKey = (Guid?)candidatecreatedBy;
				} 
			else if ("obsoletedByModel".Equals (r.Value))
				{
					r.Read ();
					// Serialize never writes this member, but input that carries it is read as a
					// SecurityUser object and set on the act.
					var candidateobsoletedByModel = context.JsonContext.ReadElementUtil (r, typeof(ObveLor.Core.Model.Security.SecurityUser), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("obsoletedByModel", context.JsonContext, retVal, context));
					
					if(candidateobsoletedByModel != null)
						retVal.ObsoletedBy = (ObveLor.Core.Model.Security.SecurityUser)candidateobsoletedByModel;
				} 
			else if ("createdByModel".Equals (r.Value))
				{
					r.Read ();
					// The creator model is read as a SecurityUser. Serialize does not write it
					// either.
					var candidatecreatedByModel = context.JsonContext.ReadElementUtil (r, typeof(ObveLor.Core.Model.Security.SecurityUser), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("createdByModel", context.JsonContext, retVal, context));
					
					if(candidatecreatedByModel != null)
						retVal.CreatedBy = (ObveLor.Core.Model.Security.SecurityUser)candidatecreatedByModel;
				} 
			else if ("obsoletionTime".Equals (r.Value))
				{
					r.Read ();
					// The string form of the obsoletion time. The model form under
					// "obsoletionTimeModel" is also accepted; if both appear, each setter runs in
					// input order.
					var candidateobsoletionTime = context.JsonContext.ReadElementUtil (r, typeof(string), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("obsoletionTime", context.JsonContext, retVal, context));
					
					if(candidateobsoletionTime != null)
						retVal.ObsoletionTimeXml = (string)candidateobsoletionTime;
				} 
			else if ("obsoletionTimeModel".Equals (r.Value))
				{
					r.Read ();
					// The obsoletion time in model form, read as a nullable DateTimeOffset.
					var candidateobsoletionTimeModel = context.JsonContext.ReadElementUtil (r, typeof(DateTimeOffset?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("obsoletionTimeModel", context.JsonContext, retVal, context));
					
					if(candidateobsoletionTimeModel != null)
						retVal.ObsoletionTime = (DateTimeOffset?)candidateobsoletionTimeModel;
				} 
			else if ("creationTime".Equals (r.Value))
				{
					r.Read ();
					// The string form of the creation time, as Serialize writes it under
					// "creationTime".
					var candidatecreationTime = context.JsonContext.ReadElementUtil (r, typeof(string), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("creationTime", context.JsonContext, retVal, context));
					
					if(candidatecreationTime != null)
						retVal.CreationTimeXml = (string)candidatecreationTime;
				} 
			else if ("creationTimeModel".Equals (r.Value))
				{
					r.Read ();
					// The creation time is read as a non-nullable DateTimeOffset and assigned only
					// when the reader returns a value.
					var candidatecreationTimeModel = context.JsonContext.ReadElementUtil (r, typeof(System.DateTimeOffset), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("creationTimeModel", context.JsonContext, retVal, context));
					
					if(candidatecreationTimeModel != null)
						retVal.CreationTime = (System.DateTimeOffset)candidatecreationTimeModel;
				} 
			else if ("sequence".Equals (r.Value))
				{
					r.Read ();
					// The version sequence is read as a nullable decimal under "sequence".
					var candidatesequence = context.JsonContext.ReadElementUtil (r, typeof(decimal?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("sequence", context.JsonContext, retVal, context));
					
					if(candidatesequence != null)
						retVal.VersionSequence = (decimal?)candidatesequence;
				} 
			else if ("version".Equals (r.Value))
				{
					r.Read ();
					// Version key as a nullable Guid.
					var candidateversion = context.JsonContext.ReadElementUtil (r, typeof(Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("version", context.JsonContext, retVal, context));
					
					if(candidateversion != null)
						retVal.VersionKey = (Guid?)candidateversion;
				} 
			else if ("previousVersion".Equals (r.Value))
				{
					r.Read ();
					// Previous version key as a nullable Guid.
					var candidatepreviousVersion = context.JsonContext.ReadElementUtil (r, typeof(Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("previousVersion", context.JsonContext, retVal, context));
					
					if(candidatepreviousVersion != null)
						retVal.PreviousVersionKey = (Guid?)candidatepreviousVersion;
				} 
			else if ("participation".Equals (r.Value))
				{
					r.Read ();
					// Collections are requested as concrete List types and cast back to the same
					// type when assigned.
					var candidateparticipation = context.JsonContext.ReadElementUtil (r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.Acts.ActParticipation>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("participation", context.JsonContext, retVal, context));
					
					if(candidateparticipation != null)
						retVal.Participations = (System.Collections.Generic.List<ObveLor.Core.Model.Acts.ActParticipation>)candidateparticipation;
				} 
			else if ("protocol".Equals (r.Value))
				{
					r.Read ();
					// Protocols read as a List of ActProtocol.
					var candidateprotocol = context.JsonContext.ReadElementUtil (r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.Acts.ActProtocol>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("protocol", context.JsonContext, retVal, context));
					
					if(candidateprotocol != null)
						retVal.Protocols = (System.Collections.Generic.List<ObveLor.Core.Model.Acts.ActProtocol>)candidateprotocol;
				} 
			else if ("tag".Equals (r.Value))
				{
					r.Read ();
					// Tags read as a List of ActTag.
					var candidatetag = context.JsonContext.ReadElementUtil (r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.ActTag>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("tag", context.JsonContext, retVal, context));
					
					if(candidatetag != null)
						retVal.Tags = (System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.ActTag>)candidatetag;
				} 
			else if ("note".Equals (r.Value))
				{
					r.Read ();
					// Notes read as a List of ActNote.
					var candidatenote = context.JsonContext.ReadElementUtil (r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.ActNote>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("note", context.JsonContext, retVal, context));
					
					if(candidatenote != null)
						retVal.Notes = (System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.ActNote>)candidatenote;
				} 
			else if ("extension".Equals (r.Value))
				{
					r.Read ();
					// Extensions read as a List of ActExtension.
					var candidateextension = context.JsonContext.ReadElementUtil (r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.ActExtension>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("extension", context.JsonContext, retVal, context));
					
					if(candidateextension != null)
						retVal.Extensions = (System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.ActExtension>)candidateextension;
				} 
			else if ("policy".Equals (r.Value))
				{
					r.Read ();
					// Policies read as a List of SecurityPolicyInstance.
					var candidatepolicy = context.JsonContext.ReadElementUtil (r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.Security.SecurityPolicyInstance>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("policy", context.JsonContext, retVal, context));
					
					if(candidatepolicy != null)
						retVal.Policies = (System.Collections.Generic.List<ObveLor.Core.Model.Security.SecurityPolicyInstance>)candidatepolicy;
				} 
			else if ("relationship".Equals (r.Value))
				{
					r.Read ();
					// Relationships read as a List of ActRelationship.
					var candidaterelationship = context.JsonContext.ReadElementUtil (r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.Acts.ActRelationship>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("relationship", context.JsonContext, retVal, context));
					
					if(candidaterelationship != null)
						retVal.Relationships = (System.Collections.Generic.List<ObveLor.Core.Model.Acts.ActRelationship>)candidaterelationship;
				} 
			else if ("identifier".Equals (r.Value))
				{
					r.Read ();
					// Identifiers read as a List of ActIdentifier. A null result keeps whatever
					// Identifiers the new instance already has.
					var candidateidentifier = context.JsonContext.ReadElementUtil (r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.ActIdentifier>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("identifier", context.JsonContext, retVal, context));
					
					if(candidateidentifier != null)
						retVal.Identifiers = (System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.ActIdentifier>)candidateidentifier;
				} 
			else if ("typeConceptModel".Equals (r.Value))
				{
					r.Read ();
					// Concept models are read as full Concept objects. Their key counterparts are
					// read separately, and neither is derived from the other here.
					var candidatetypeConceptModel = context.JsonContext.ReadElementUtil (r, typeof(ObveLor.Core.Model.DataTypes.Concept), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("typeConceptModel", context.JsonContext, retVal, context));
					
					if(candidatetypeConceptModel != null)
						retVal.TypeConcept = (ObveLor.Core.Model.DataTypes.Concept)candidatetypeConceptModel;
				} 
			else if ("statusConceptModel".Equals (r.Value))
				{
					r.Read ();
					// Status concept model read as a Concept.
					var candidatestatusConceptModel = context.JsonContext.ReadElementUtil (r, typeof(ObveLor.Core.Model.DataTypes.Concept), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("statusConceptModel", context.JsonContext, retVal, context));
					
					if(candidatestatusConceptModel != null)
						retVal.StatusConcept = (ObveLor.Core.Model.DataTypes.Concept)candidatestatusConceptModel;
				} 
			else if ("reasonConceptModel".Equals (r.Value))
				{
					r.Read ();
					// Reason concept model read as a Concept.
					var candidatereasonConceptModel = context.JsonContext.ReadElementUtil (r, typeof(ObveLor.Core.Model.DataTypes.Concept), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("reasonConceptModel", context.JsonContext, retVal, context));
					
					if(candidatereasonConceptModel != null)
						retVal.ReasonConcept = (ObveLor.Core.Model.DataTypes.Concept)candidatereasonConceptModel;
				} 
			else if ("moodConceptModel".Equals (r.Value))
				{
					r.Read ();
					// Mood concept model read as a Concept.
					var candidatemoodConceptModel = context.JsonContext.ReadElementUtil (r, typeof(ObveLor.Core.Model.DataTypes.Concept), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("moodConceptModel", context.JsonContext, retVal, context));
					
					if(candidatemoodConceptModel != null)
						retVal.MoodConcept = (ObveLor.Core.Model.DataTypes.Concept)candidatemoodConceptModel;
				} 
			else if ("classConceptModel".Equals (r.Value))
				{
					r.Read ();
					// Class concept model read as a Concept.
					var candidateclassConceptModel = context.JsonContext.ReadElementUtil (r, typeof(ObveLor.Core.Model.DataTypes.Concept), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("classConceptModel", context.JsonContext, retVal, context));
					
					if(candidateclassConceptModel != null)
						retVal.ClassConcept = (ObveLor.Core.Model.DataTypes.Concept)candidateclassConceptModel;
				} 
			else if ("typeConcept".Equals (r.Value))
				{
					r.Read ();
					// Concept keys are read as nullable Guids and set only when non-null.
					var candidatetypeConcept = context.JsonContext.ReadElementUtil (r, typeof(Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("typeConcept", context.JsonContext, retVal, context));
					
					if(candidatetypeConcept != null)
						retVal.TypeConceptKey = (Guid?)candidatetypeConcept;
				} 
			else if ("statusConcept".Equals (r.Value))
				{
					r.Read ();
					// Status concept key as a nullable Guid.
					var candidatestatusConcept = context.JsonContext.ReadElementUtil (r, typeof(Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("statusConcept", context.JsonContext, retVal, context));
					
					if(candidatestatusConcept != null)
						retVal.StatusConceptKey = (Guid?)candidatestatusConcept;
				} 
			else if ("reasonConcept".Equals (r.Value))
				{
					r.Read ();
					// Reason concept key as a nullable Guid.
					var candidatereasonConcept = context.JsonContext.ReadElementUtil (r, typeof(Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("reasonConcept", context.JsonContext, retVal, context));
					
					if(candidatereasonConcept != null)
						retVal.ReasonConceptKey = (Guid?)candidatereasonConcept;
				} 
			else if ("moodConcept".Equals (r.Value))
				{
					r.Read ();
					// Mood concept key as a nullable Guid.
					var candidatemoodConcept = context.JsonContext.ReadElementUtil (r, typeof(Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("moodConcept", context.JsonContext, retVal, context));
					
					if(candidatemoodConcept != null)
						retVal.MoodConceptKey = (Guid?)candidatemoodConcept;
				} 
			else if ("classConcept".Equals (r.Value))
				{
					r.Read ();
					// Class concept key as a nullable Guid.
					var candidateclassConcept = context.JsonContext.ReadElementUtil (r, typeof(Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("classConcept", context.JsonContext, retVal, context));
					
					if(candidateclassConcept != null)
						retVal.ClassConceptKey = (Guid?)candidateclassConcept;
				} 
			else if ("stopTime".Equals (r.Value))
				{
					r.Read ();
					// Times are taken in string form, the same form Serialize writes under these
					// names.
					var candidatestopTime = context.JsonContext.ReadElementUtil (r, typeof(string), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("stopTime", context.JsonContext, retVal, context));
					
					if(candidatestopTime != null)
						retVal.StopTimeXml = (string)candidatestopTime;
				} 
			else if ("startTime".Equals (r.Value))
				{
					r.Read ();
					// Start time in string form.
					var candidatestartTime = context.JsonContext.ReadElementUtil (r, typeof(string), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("startTime", context.JsonContext, retVal, context));
					
					if(candidatestartTime != null)
						retVal.StartTimeXml = (string)candidatestartTime;
				} 
			else if ("actTime".Equals (r.Value))
				{
					r.Read ();
					// Act time in string form.
					var candidateactTime = context.JsonContext.ReadElementUtil (r, typeof(string), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("actTime", context.JsonContext, retVal, context));
					
					if(candidateactTime != null)
						retVal.ActTimeXml = (string)candidateactTime;
				} 
			else if ("templateModel".Equals (r.Value))
				{
					r.Read ();
					// Template model read as a TemplateDefinition, the same type Serialize loads
					// for "templateModel".
					var candidatetemplateModel = context.JsonContext.ReadElementUtil (r, typeof(ObveLor.Core.Model.DataTypes.TemplateDefinition), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("templateModel", context.JsonContext, retVal, context));
					
					if(candidatetemplateModel != null)
						retVal.Template = (ObveLor.Core.Model.DataTypes.TemplateDefinition)candidatetemplateModel;
				} 
			else if ("template".Equals (r.Value))
				{
					r.Read ();
					// Template key as a nullable Guid.
					var candidatetemplate = context.JsonContext.ReadElementUtil (r, typeof(Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("template", context.JsonContext, retVal, context));
					
					if(candidatetemplate != null)
						retVal.TemplateKey = (Guid?)candidatetemplate;
				} 
			else if ("isNegated".Equals (r.Value))
				{
					r.Read ();
					// Read as bool. A null result leaves IsNegated as the new instance set it.
					var candidateisNegated = context.JsonContext.ReadElementUtil (r, typeof(bool), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("isNegated", context.JsonContext, retVal, context));
					
					if(candidateisNegated != null)
						retVal.IsNegated = (bool)candidateisNegated;
				} 
			else if ("siteModel".Equals (r.Value))
				{
					r.Read ();
					// Site model read as a Concept.
					var candidatesiteModel = context.JsonContext.ReadElementUtil (r, typeof(ObveLor.Core.Model.DataTypes.Concept), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("siteModel", context.JsonContext, retVal, context));
					
					if(candidatesiteModel != null)
						retVal.Site = (ObveLor.Core.Model.DataTypes.Concept)candidatesiteModel;
				} 
			else if ("site".Equals (r.Value))
				{
					r.Read ();
					// Site key as a nullable Guid.
					var candidatesite = context.JsonContext.ReadElementUtil (r, typeof(Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("site", context.JsonContext, retVal, context));
					
					if(candidatesite != null)
						retVal.SiteKey = (Guid?)candidatesite;
				} 
			else if ("doseSequence".Equals (r.Value))
				{
					r.Read ();
					// "doseSequence" maps back to SequenceId as an int, mirroring Serialize.
					var candidatedoseSequence = context.JsonContext.ReadElementUtil (r, typeof(int), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("doseSequence", context.JsonContext, retVal, context));
					
					if(candidatedoseSequence != null)
						retVal.SequenceId = (int)candidatedoseSequence;
				} 
			else if ("doseQuantity".Equals (r.Value))
				{
					r.Read ();
					// Dose quantity read as a decimal.
					var candidatedoseQuantity = context.JsonContext.ReadElementUtil (r, typeof(decimal), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("doseQuantity", context.JsonContext, retVal, context));
					
					if(candidatedoseQuantity != null)
						retVal.DoseQuantity = (decimal)candidatedoseQuantity;
				} 
			else if ("doseUnitModel".Equals (r.Value))
				{
					r.Read ();
					// Dose unit model read as a Concept.
					var candidatedoseUnitModel = context.JsonContext.ReadElementUtil (r, typeof(ObveLor.Core.Model.DataTypes.Concept), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("doseUnitModel", context.JsonContext, retVal, context));
					
					if(candidatedoseUnitModel != null)
						retVal.DoseUnit = (ObveLor.Core.Model.DataTypes.Concept)candidatedoseUnitModel;
				} 
			else if ("routeModel".Equals (r.Value))
				{
					r.Read ();
					// Route model read as a Concept.
					var candidateroutemodel = context.JsonContext.ReadElementUtil (r, typeof(ObveLor.Core.Model.DataTypes.Concept), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("routeModel", context.JsonContext, retVal, context));
					
					if(candidateroutemodel != null)
						retVal.Route = (ObveLor.Core.Model.DataTypes.Concept)candidateroutemodel;
				} 
			else if ("doseUnit".Equals (r.Value))
				{
					r.Read ();
					// Dose unit key as a nullable Guid.
					var candidatedoseUnit = context.JsonContext.ReadElementUtil (r, typeof(Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("doseUnit", context.JsonContext, retVal, context));
					
					if(candidatedoseUnit != null)
						retVal.DoseUnitKey = (Guid?)candidatedoseUnit;
				} 
			else if ("route".Equals (r.Value))
				{
					r.Read ();
					// Route key as a nullable Guid.
					var candidateroute = context.JsonContext.ReadElementUtil (r, typeof(Guid?), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("route", context.JsonContext, retVal, context));
					
					if(candidateroute != null)
						retVal.RouteKey = (Guid?)candidateroute;
				} 
			else if ("$type".Equals (r.Value)) {
					// Unlike the other members, no separate Read comes first: ReadAsString moves
					// onto the type name and returns it. The binder then resolves that name within
					// the fixed model assembly name given here.
					var tpe = m_binder.BindToType ("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString());										
					// When "$type" names this same act type, nothing more happens. The next loop
					// Read moves past the string and reading continues into retVal.
					if (tpe != typeof(ObveLor.Core.Model.Acts.SubstanceAdministration)) {
						// Reading is handed to the formatter for the named type. That formatter
						// starts on the string token, not StartObject, so it lowers its depth by
						// one and stops at this object's closing EndObject.
						var tretVal = (ObveLor.Core.Model.Acts.SubstanceAdministration)context.JsonContext.GetFormatter (tpe).Deserialize (r, tpe, context);
						// The partly filled retVal, holding any members read before "$type", is
						// passed to CopyObjectData on the instance the other formatter returned.
						tretVal.CopyObjectData (retVal, true);
						// Returns at once, because the nested call has already consumed the rest
						// of this object up to its EndObject.
						return tretVal;
					}
				}
			  else
				r.Skip ();
				}
			else if (r.TokenType == JsonToken.EndObject && r.Depth == nextDepth)
				return retVal;
			else
				throw new JsonSerializationException ("JSON in invalid state");
			}

			// Reached only when the reader runs out of tokens before the closing EndObject.
			// Whatever was read so far is returned.
			return retVal;
		}

		/// <summary>
		/// Get the simple value
		/// </summary>
		public object FromSimpleValue (object o)
		{
			// Returns null whatever is passed.
			return null;
		}

		/// <summary>
		/// To simple value
		/// </summary>
		public object GetSimpleValue (object o)
		{
			// Returns null whatever is passed.
			return null;
		}
	}
}
