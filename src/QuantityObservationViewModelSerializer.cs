/*
 * Converts QuantityObservation objects to and from view-model JSON through Json.NET. Serialize
 * writes each property the serialization context allows. Related data comes in pairs: a key
 * property such as unitOfMeasure and a model property such as unitOfMeasureModel. When a model or
 * collection is missing and the context asks for a forced load, Serialize fetches it through the
 * context and stores it back on the object being written. Deserialize reads one JSON object's
 * properties into a new QuantityObservation, hands off to another formatter when $type names a
 * different type, and skips unknown names. The two simple-value methods return null.
 */
using Newtonsoft.Json;
using ObveLor.Core.Applets.ViewModel.Json;
using ObveLor.Core.Diagnostics;
using ObveLor.Core.Model.Acts;
using ObveLor.Core.Model.DataTypes;
using ObveLor.Core.Model.Serialization;
using ObveLor.Core.Services;
using System;
using System.Collections.Generic;

namespace ObveLor.Core.Model.Json.Formatter
{
	/// <summary>
	/// Represents a concrete JSON view model type formatter for the type QuantityObservation
	/// </summary>
	public class QuantityObservationViewModelSerializer : IJsonViewModelTypeFormatter
	{
		
		/// <summary>
		/// Model serialization binding
		/// </summary>
		private ModelSerializationBinder m_binder = new ModelSerializationBinder();

		/// <summary>
		/// Tracer for this object
		/// </summary>
		private Tracer m_tracer = Tracer.GetTracer(typeof(QuantityObservationViewModelSerializer));
		
        /// <summary>
        /// Gets the handles type.
        /// </summary>
		public Type HandlesType { get { return typeof(QuantityObservation); } }

        /// <summary>
        /// Serialize the specified object using JSON.NET
        /// </summary>
		public void Serialize(JsonWriter w, Model.IdentifiedData o, ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext context)
		{
		    // The null check comes before the cast, so a missing object is reported as
		    // ArgumentNullException instead of reaching the cast handler below.
		    if (o == null)
		        throw new ArgumentNullException(nameof(o));
            // into is the typed view of o used by every block below. Forced loads assign fetched
            // objects onto it, so serialization changes the caller's instance as well as writing
            // JSON.
            QuantityObservation into = null;
            // Becomes true once any related object or collection is fetched during this call. At
            // the end it alone decides whether the object is offered to the data caching service.
            bool backLoaded = false;
            // A direct cast makes a wrong type fail with InvalidCastException. The catch turns
            // that into an ArgumentException naming the actual and expected types.
            try { into = (QuantityObservation)o; }
            catch(Exception e)
            {
                // The cast exception's text goes only to the tracer. The exception thrown next
                // carries just the two type names.
                m_tracer.TraceError($"Casting Error: {e}");
                throw new ArgumentException($"Invalid type {o.GetType()} provided, expected {typeof(QuantityObservation)}");
            }
			// Each block is gated by context.ShouldSerialize with the JSON property name, so the
			// context picks which properties appear. The blocks run in a fixed order, and that is
			// the order in which properties are written.
			if (context.ShouldSerialize("value"))
			{
			    // Value is written with no null test whenever the context allows it.
			    var tValue = into.Value;
				context.JsonContext.WritePropertyUtil(w, "value", tValue, context);
			}
			if (context.ShouldSerialize("valueType"))
			{
			    // Reference and nullable properties use an empty if-branch for null. A null value
			    // therefore produces no JSON property at all, not an explicit null.
			    var tValueType = into.ValueType;
			    if(tValueType == null)
			    {}
			    else
                {
                    context.JsonContext.WritePropertyUtil(w, "valueType", tValueType, context);
                }
			}
			// Only the key is written here; the full Concept goes under unitOfMeasureModel in the
			// next block. The two blocks are independent, so the output may hold either, both or
			// neither.
			if (context.ShouldSerialize("unitOfMeasure"))
			{
			    // UnitOfMeasureKey is compared with null, so an unset key leaves unitOfMeasure out
			    // even when the context allows it.
			    var tUnitOfMeasure = into.UnitOfMeasureKey;
			    if(tUnitOfMeasure == null)
			    {}
			    else
                {
				    context.JsonContext.WritePropertyUtil(w, "unitOfMeasure", tUnitOfMeasure, context);
                }
			}
			// Model properties follow a three-way rule. If the model is already loaded, it is
			// written. If it is missing, the observation has a Key, and the context asks to
			// force-load this property for that Key, it is fetched by the related key. Otherwise
			// nothing is written.
			if (context.ShouldSerialize("unitOfMeasureModel"))
			{
			    var tUnitOfMeasureModel = into.UnitOfMeasure;
			    if(tUnitOfMeasureModel == null)
                {
                    // ShouldForceLoad and RegisterMissTarget take the property name and the
                    // observation's own Key, not the unit key. An observation without a Key never
                    // triggers a load here.
                    if (into.Key.HasValue && context.ShouldForceLoad("unitOfMeasureModel", into.Key.Value))
                    {
                        // LoadRelated receives UnitOfMeasureKey, which may itself be null.
                        // Whatever comes back is tested for null on the next line.
                        var backLoad = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept>(into.UnitOfMeasureKey);
                        // When the load returns null, the miss is recorded with the context under
                        // this property name and the observation's Key. Nothing is written, so the
                        // property is absent from the output.
                        if (backLoad != null)
                        {
                            // The fetched concept is stored on the observation before it is
                            // written. Later reads of into.UnitOfMeasure, and the cache step at
                            // the end, see the loaded concept.
                            into.UnitOfMeasure = backLoad;
                            backLoaded = true;
                            context.JsonContext.WritePropertyUtil(w, "unitOfMeasureModel", into.UnitOfMeasure, context);
                        }
                        else
                            context.RegisterMissTarget("unitOfMeasureModel", into.Key.Value);
                    }
                }
                else
                {
                    // An already-present model is written as it is, with no check that it matches
                    // UnitOfMeasureKey.
                    context.JsonContext.WritePropertyUtil(w, "unitOfMeasureModel", into.UnitOfMeasure, context);
                }
			}
			if (context.ShouldSerialize("interpretationConcept"))
			{
			    // The interpretation key is written alone, like unitOfMeasure, and only when it
			    // has a value.
			    var tInterpretationConcept = into.InterpretationConceptKey;
			    if(tInterpretationConcept == null)
			    {}
			    else
                {
				    context.JsonContext.WritePropertyUtil(w, "interpretationConcept", tInterpretationConcept, context);
                }
			}
			// Same load-or-miss rule as unitOfMeasureModel, fetching by InterpretationConceptKey
			// and recording misses under interpretationConceptModel.
			if (context.ShouldSerialize("interpretationConceptModel"))
			{
			    var tInterpretationConceptModel = into.InterpretationConcept;
			    if(tInterpretationConceptModel == null)
                {
                    // As with the unit, a forced load needs the observation's Key even though the
                    // fetch itself uses the interpretation key.
                    if (into.Key.HasValue && context.ShouldForceLoad("interpretationConceptModel", into.Key.Value))
                    {
                        var backLoad = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept>(into.InterpretationConceptKey);
                        if (backLoad != null)
                        {
                            into.InterpretationConcept = backLoad;
                            backLoaded = true;
                            context.JsonContext.WritePropertyUtil(w, "interpretationConceptModel", into.InterpretationConcept, context);
                        }
                        else
                            context.RegisterMissTarget("interpretationConceptModel", into.Key.Value);
                    }
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "interpretationConceptModel", into.InterpretationConcept, context);
                }
			}
			// IsNegated is written with no null test whenever the context allows it, so a false
			// value still yields a property.
			if (context.ShouldSerialize("isNegated"))
			{
			    var tIsNegated = into.IsNegated;
				context.JsonContext.WritePropertyUtil(w, "isNegated", tIsNegated, context);
			}
			if (context.ShouldSerialize("template"))
			{
			    // TemplateKey is written only when set; the TemplateDefinition itself is handled
			    // by the next block.
			    var tTemplate = into.TemplateKey;
			    if(tTemplate == null)
			    {}
			    else
                {
				    context.JsonContext.WritePropertyUtil(w, "template", tTemplate, context);
                }
			}
			// templateModel follows the same load-or-miss rule but loads a TemplateDefinition
			// rather than a Concept.
			if (context.ShouldSerialize("templateModel"))
			{
			    var tTemplateModel = into.Template;
			    if(tTemplateModel == null)
                {
                    if (into.Key.HasValue && context.ShouldForceLoad("templateModel", into.Key.Value))
                    {
                        // The generic argument must match the type of into.Template for the
                        // assignment below to compile, which is why this load differs from the
                        // concept loads.
                        var backLoad = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.TemplateDefinition>(into.TemplateKey);
                        if (backLoad != null)
                        {
                            into.Template = backLoad;
                            backLoaded = true;
                            context.JsonContext.WritePropertyUtil(w, "templateModel", into.Template, context);
                        }
                        else
                            context.RegisterMissTarget("templateModel", into.Key.Value);
                    }
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "templateModel", into.Template, context);
                }
			}
			// The three act times are written from their Xml string forms. Deserialize reads the
			// same names back as strings into the same Xml properties.
			if (context.ShouldSerialize("actTime"))
			{
			    var tActTime = into.ActTimeXml;
			    if(tActTime == null)
			    {}
			    else
                {
				    context.JsonContext.WritePropertyUtil(w, "actTime", tActTime, context);
                }
			}
			if (context.ShouldSerialize("startTime"))
			{
			    // startTime follows actTime: written from StartTimeXml only when that string is
			    // not null.
			    var tStartTime = into.StartTimeXml;
			    if(tStartTime == null)
			    {}
			    else
                {
				    context.JsonContext.WritePropertyUtil(w, "startTime", tStartTime, context);
                }
			}
			if (context.ShouldSerialize("stopTime"))
			{
			    // stopTime likewise comes from StopTimeXml and is left out when null.
			    var tStopTime = into.StopTimeXml;
			    if(tStopTime == null)
			    {}
			    else
                {
				    context.JsonContext.WritePropertyUtil(w, "stopTime", tStopTime, context);
                }
			}
			// The five concept keys are written together, ahead of their five model counterparts
			// that begin at classConceptModel.
			if (context.ShouldSerialize("classConcept"))
			{
			    var tClassConcept = into.ClassConceptKey;
			    if(tClassConcept == null)
			    {}
			    else
                {
				    context.JsonContext.WritePropertyUtil(w, "classConcept", tClassConcept, context);
                }
			}
			if (context.ShouldSerialize("moodConcept"))
			{
			    // moodConcept, reasonConcept, statusConcept and typeConcept repeat the key-only
			    // pattern of classConcept.
			    var tMoodConcept = into.MoodConceptKey;
			    if(tMoodConcept == null)
			    {}
			    else
                {
				    context.JsonContext.WritePropertyUtil(w, "moodConcept", tMoodConcept, context);
                }
			}
			if (context.ShouldSerialize("reasonConcept"))
			{
			    var tReasonConcept = into.ReasonConceptKey;
			    if(tReasonConcept == null)
			    {}
			    else
                {
				    context.JsonContext.WritePropertyUtil(w, "reasonConcept", tReasonConcept, context);
                }
			}
			if (context.ShouldSerialize("statusConcept"))
			{
			    var tStatusConcept = into.StatusConceptKey;
			    if(tStatusConcept == null)
			    {}
			    else
                {
				    context.JsonContext.WritePropertyUtil(w, "statusConcept", tStatusConcept, context);
                }
			}
			if (context.ShouldSerialize("typeConcept"))
			{
			    var tTypeConcept = into.TypeConceptKey;
			    if(tTypeConcept == null)
			    {}
			    else
                {
				    context.JsonContext.WritePropertyUtil(w, "typeConcept", tTypeConcept, context);
                }
			}
			// From here each concept model repeats the load-or-miss rule with its own key. A miss
			// on one does not stop the others, and any single success sets backLoaded.
			if (context.ShouldSerialize("classConceptModel"))
			{
			    var tClassConceptModel = into.ClassConcept;
			    if(tClassConceptModel == null)
                {
                    if (into.Key.HasValue && context.ShouldForceLoad("classConceptModel", into.Key.Value))
                    {
                        // ClassConceptKey is the related key used for the fetch; the observation's
                        // Key only gates whether the fetch happens.
                        var backLoad = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept>(into.ClassConceptKey);
                        if (backLoad != null)
                        {
                            into.ClassConcept = backLoad;
                            backLoaded = true;
                            context.JsonContext.WritePropertyUtil(w, "classConceptModel", into.ClassConcept, context);
                        }
                        else
                            context.RegisterMissTarget("classConceptModel", into.Key.Value);
                    }
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "classConceptModel", into.ClassConcept, context);
                }
			}
			if (context.ShouldSerialize("moodConceptModel"))
			{
			    var tMoodConceptModel = into.MoodConcept;
			    if(tMoodConceptModel == null)
                {
                    if (into.Key.HasValue && context.ShouldForceLoad("moodConceptModel", into.Key.Value))
                    {
                        // Each of these loads writes back to its own navigation property, so one
                        // serialization call may fill several concepts on the observation.
                        var backLoad = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept>(into.MoodConceptKey);
                        if (backLoad != null)
                        {
                            into.MoodConcept = backLoad;
                            backLoaded = true;
                            context.JsonContext.WritePropertyUtil(w, "moodConceptModel", into.MoodConcept, context);
                        }
                        else
                            context.RegisterMissTarget("moodConceptModel", into.Key.Value);
                    }
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "moodConceptModel", into.MoodConcept, context);
                }
			}
			if (context.ShouldSerialize("reasonConceptModel"))
			{
			    var tReasonConceptModel = into.ReasonConcept;
			    if(tReasonConceptModel == null)
                {
                    if (into.Key.HasValue && context.ShouldForceLoad("reasonConceptModel", into.Key.Value))
                    {
                        var backLoad = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept>(into.ReasonConceptKey);
                        if (backLoad != null)
                        {
                            into.ReasonConcept = backLoad;
                            backLoaded = true;
                            context.JsonContext.WritePropertyUtil(w, "reasonConceptModel", into.ReasonConcept, context);
                        }
                        else
                            context.RegisterMissTarget("reasonConceptModel", into.Key.Value);
                    }
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "reasonConceptModel", into.ReasonConcept, context);
                }
			}
			if (context.ShouldSerialize("statusConceptModel"))
			{
			    var tStatusConceptModel = into.StatusConcept;
			    if(tStatusConceptModel == null)
                {
                    if (into.Key.HasValue && context.ShouldForceLoad("statusConceptModel", into.Key.Value))
                    {
                        var backLoad = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept>(into.StatusConceptKey);
                        if (backLoad != null)
                        {
                            into.StatusConcept = backLoad;
                            backLoaded = true;
                            context.JsonContext.WritePropertyUtil(w, "statusConceptModel", into.StatusConcept, context);
                        }
                        else
                            context.RegisterMissTarget("statusConceptModel", into.Key.Value);
                    }
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "statusConceptModel", into.StatusConcept, context);
                }
			}
			if (context.ShouldSerialize("typeConceptModel"))
			{
			    var tTypeConceptModel = into.TypeConcept;
			    if(tTypeConceptModel == null)
                {
                    if (into.Key.HasValue && context.ShouldForceLoad("typeConceptModel", into.Key.Value))
                    {
                        var backLoad = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept>(into.TypeConceptKey);
                        if (backLoad != null)
                        {
                            into.TypeConcept = backLoad;
                            backLoaded = true;
                            context.JsonContext.WritePropertyUtil(w, "typeConceptModel", into.TypeConcept, context);
                        }
                        else
                            context.RegisterMissTarget("typeConceptModel", into.Key.Value);
                    }
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "typeConceptModel", into.TypeConcept, context);
                }
			}
			// Collections count as missing when null or empty, so an empty list is never written.
			// When forced, they are fetched by the observation's own Key, not by a related key.
			if (context.ShouldSerialize("identifier"))
			{
			    var tIdentifier = into.Identifiers;
			    if(tIdentifier == null || tIdentifier.Count == 0)
                {
                    if (into.Key.HasValue && context.ShouldForceLoad("identifier", into.Key.Value))
                    {
                        // The loaded sequence is copied into a new List so it can be counted and
                        // assigned to Identifiers. A forced load that returns two identifiers
                        // writes both and sets backLoaded. One that returns none registers a miss
                        // for identifier, just like a failed single lookup.
                        var backLoad = new List<ObveLor.Core.Model.DataTypes.ActIdentifier>(context.JsonContext.LoadCollection<ObveLor.Core.Model.DataTypes.ActIdentifier>(into.Key.Value));
                        if (backLoad.Count > 0)
                        {
                            into.Identifiers = backLoad;
                            backLoaded = true;
                            context.JsonContext.WritePropertyUtil(w, "identifier", into.Identifiers, context);
                        }
                        else
                            context.RegisterMissTarget("identifier", into.Key.Value);
                    }
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "identifier", into.Identifiers, context);
                }
			}
			// Relationships follow the identifier pattern with ActRelationship items, loaded by
			// the observation's Key.
			if (context.ShouldSerialize("relationship"))
			{
			    var tRelationship = into.Relationships;
			    if(tRelationship == null || tRelationship.Count == 0)
                {
                    if (into.Key.HasValue && context.ShouldForceLoad("relationship", into.Key.Value))
                    {
                        var backLoad = new List<ObveLor.Core.Model.Acts.ActRelationship>(context.JsonContext.LoadCollection<ObveLor.Core.Model.Acts.ActRelationship>(into.Key.Value));
                        if (backLoad.Count > 0)
                        {
                            into.Relationships = backLoad;
                            backLoaded = true;
                            context.JsonContext.WritePropertyUtil(w, "relationship", into.Relationships, context);
                        }
                        else
                            context.RegisterMissTarget("relationship", into.Key.Value);
                    }
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "relationship", into.Relationships, context);
                }
			}
			// Policies repeat the collection pattern with SecurityPolicyInstance items; an empty
			// loaded list is recorded as a miss for policy.
			if (context.ShouldSerialize("policy"))
			{
			    var tPolicy = into.Policies;
			    if(tPolicy == null || tPolicy.Count == 0)
                {
                    if (into.Key.HasValue && context.ShouldForceLoad("policy", into.Key.Value))
                    {
                        var backLoad = new List<ObveLor.Core.Model.Security.SecurityPolicyInstance>(context.JsonContext.LoadCollection<ObveLor.Core.Model.Security.SecurityPolicyInstance>(into.Key.Value));
                        if (backLoad.Count > 0)
                        {
                            into.Policies = backLoad;
                            backLoaded = true;
                            context.JsonContext.WritePropertyUtil(w, "policy", into.Policies, context);
                        }
                        else
                            context.RegisterMissTarget("policy", into.Key.Value);
                    }
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "policy", into.Policies, context);
                }
			}
			// Extensions, notes, tags, protocols and participations below each repeat the same
			// collection rule with their own item type.
			if (context.ShouldSerialize("extension"))
			{
			    var tExtension = into.Extensions;
			    if(tExtension == null || tExtension.Count == 0)
                {
                    if (into.Key.HasValue && context.ShouldForceLoad("extension", into.Key.Value))
                    {
                        var backLoad = new List<ObveLor.Core.Model.DataTypes.ActExtension>(context.JsonContext.LoadCollection<ObveLor.Core.Model.DataTypes.ActExtension>(into.Key.Value));
                        if (backLoad.Count > 0)
                        {
                            into.Extensions = backLoad;
                            backLoaded = true;
                            context.JsonContext.WritePropertyUtil(w, "extension", into.Extensions, context);
                        }
                        else
                            context.RegisterMissTarget("extension", into.Key.Value);
                    }
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "extension", into.Extensions, context);
                }
			}
			if (context.ShouldSerialize("note"))
			{
			    var tNote = into.Notes;
			    if(tNote == null || tNote.Count == 0)
                {
                    if (into.Key.HasValue && context.ShouldForceLoad("note", into.Key.Value))
                    {
                        var backLoad = new List<ObveLor.Core.Model.DataTypes.ActNote>(context.JsonContext.LoadCollection<ObveLor.Core.Model.DataTypes.ActNote>(into.Key.Value));
                        if (backLoad.Count > 0)
                        {
                            into.Notes = backLoad;
                            backLoaded = true;
                            context.JsonContext.WritePropertyUtil(w, "note", into.Notes, context);
                        }
                        else
                            context.RegisterMissTarget("note", into.Key.Value);
                    }
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "note", into.Notes, context);
                }
			}
			if (context.ShouldSerialize("tag"))
			{
			    var tTag = into.Tags;
			    if(tTag == null || tTag.Count == 0)
                {
                    if (into.Key.HasValue && context.ShouldForceLoad("tag", into.Key.Value))
                    {
                        var backLoad = new List<ObveLor.Core.Model.DataTypes.ActTag>(context.JsonContext.LoadCollection<ObveLor.Core.Model.DataTypes.ActTag>(into.Key.Value));
                        if (backLoad.Count > 0)
                        {
                            into.Tags = backLoad;
                            backLoaded = true;
                            context.JsonContext.WritePropertyUtil(w, "tag", into.Tags, context);
                        }
                        else
                            context.RegisterMissTarget("tag", into.Key.Value);
                    }
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "tag", into.Tags, context);
                }
			}
			if (context.ShouldSerialize("protocol"))
			{
			    var tProtocol = into.Protocols;
			    if(tProtocol == null || tProtocol.Count == 0)
                {
                    if (into.Key.HasValue && context.ShouldForceLoad("protocol", into.Key.Value))
                    {
                        var backLoad = new List<ObveLor.Core.Model.Acts.ActProtocol>(context.JsonContext.LoadCollection<ObveLor.Core.Model.Acts.ActProtocol>(into.Key.Value));
                        if (backLoad.Count > 0)
                        {
                            into.Protocols = backLoad;
                            backLoaded = true;
                            context.JsonContext.WritePropertyUtil(w, "protocol", into.Protocols, context);
                        }
                        else
                            context.RegisterMissTarget("protocol", into.Key.Value);
                    }
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "protocol", into.Protocols, context);
                }
			}
			// Participations are the last collection. Any of the collection loads above can set
			// backLoaded, which feeds the cache step at the end.
			if (context.ShouldSerialize("participation"))
			{
			    var tParticipation = into.Participations;
			    if(tParticipation == null || tParticipation.Count == 0)
                {
                    if (into.Key.HasValue && context.ShouldForceLoad("participation", into.Key.Value))
                    {
                        var backLoad = new List<ObveLor.Core.Model.Acts.ActParticipation>(context.JsonContext.LoadCollection<ObveLor.Core.Model.Acts.ActParticipation>(into.Key.Value));
                        if (backLoad.Count > 0)
                        {
                            into.Participations = backLoad;
                            backLoaded = true;
                            context.JsonContext.WritePropertyUtil(w, "participation", into.Participations, context);
                        }
                        else
                            context.RegisterMissTarget("participation", into.Key.Value);
                    }
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "participation", into.Participations, context);
                }
			}
			// Version bookkeeping: previousVersion, version and sequence are each written only
			// when they have a value.
			if (context.ShouldSerialize("previousVersion"))
			{
			    var tPreviousVersion = into.PreviousVersionKey;
			    if(tPreviousVersion == null)
			    {}
			    else
                {
				    context.JsonContext.WritePropertyUtil(w, "previousVersion", tPreviousVersion, context);
                }
			}
			if (context.ShouldSerialize("version"))
			{
			    var tVersion = into.VersionKey;
			    if(tVersion == null)
			    {}
			    else
                {
				    context.JsonContext.WritePropertyUtil(w, "version", tVersion, context);
                }
			}
			if (context.ShouldSerialize("sequence"))
			{
			    // VersionSequence is nullable here, as Deserialize reads it as a nullable decimal.
			    // A missing sequence is left out rather than written as null.
			    var tSequence = into.VersionSequence;
			    if(tSequence == null)
			    {}
			    else
                {
				    context.JsonContext.WritePropertyUtil(w, "sequence", tSequence, context);
                }
			}
			// creationTimeModel has no null test and is written whenever allowed. Its string twin
			// creationTime, and the obsoletion pair after it, are skipped when null.
			if (context.ShouldSerialize("creationTimeModel"))
			{
			    var tCreationTimeModel = into.CreationTime;
				context.JsonContext.WritePropertyUtil(w, "creationTimeModel", tCreationTimeModel, context);
			}
			if (context.ShouldSerialize("creationTime"))
			{
			    var tCreationTime = into.CreationTimeXml;
			    if(tCreationTime == null)
			    {}
			    else
                {
				    context.JsonContext.WritePropertyUtil(w, "creationTime", tCreationTime, context);
                }
			}
			if (context.ShouldSerialize("obsoletionTimeModel"))
			{
			    // The obsoletion time is written in both forms, the value and the Xml string, each
			    // under its own name and each only when present.
			    var tObsoletionTimeModel = into.ObsoletionTime;
			    if(tObsoletionTimeModel == null)
			    {}
			    else
                {
				    context.JsonContext.WritePropertyUtil(w, "obsoletionTimeModel", tObsoletionTimeModel, context);
                }
			}
			if (context.ShouldSerialize("obsoletionTime"))
			{
			    var tObsoletionTime = into.ObsoletionTimeXml;
			    if(tObsoletionTime == null)
			    {}
			    else
                {
				    context.JsonContext.WritePropertyUtil(w, "obsoletionTime", tObsoletionTime, context);
                }
			}
			// createdBy and obsoletedBy are written only as keys. This method never writes
			// createdByModel or obsoletedByModel, although Deserialize accepts both.
			if (context.ShouldSerialize("createdBy"))
			{
			    var tCreatedBy = into.CreatedByKey;
			    if(tCreatedBy == null)
			    {}
			    else
                {
				    context.JsonContext.WritePropertyUtil(w, "createdBy", tCreatedBy, context);
                }
			}
			if (context.ShouldSerialize("obsoletedBy"))
			{
			    var tObsoletedBy = into.ObsoletedByKey;
			    if(tObsoletedBy == null)
			    {}
			    else
                {
				    context.JsonContext.WritePropertyUtil(w, "obsoletedBy", tObsoletedBy, context);
                }
			}
			// id comes from Key and is written last, only when it has a value.
			if (context.ShouldSerialize("id"))
			{
			    var tKey = into.Key;
			    if(tKey == null)
			    {}
			    else
                {
				    context.JsonContext.WritePropertyUtil(w, "id", tKey, context);
                }
			}

            // The object is offered to the cache only when something was fetched during this call,
            // its LoadState is not New, and it has both a Key and a VersionKey. GetService's
            // result is cast and called through ?., so the step is skipped when no caching service
            // is registered. For example, an observation with Key and VersionKey whose unit was
            // force-loaded is added. One whose LoadState is New is not.
            if (backLoaded && into.LoadState != LoadState.New && into.Key.HasValue && into.VersionKey.HasValue)
                ((IDataCachingService)ApplicationServiceContext.Current.GetService(typeof(IDataCachingService)))?.Add(into);

		}

        /// <summary>
        /// Deserialize the specified object using JSON.NET
        /// </summary>
        public object Deserialize(JsonReader r, Type asType, ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext context)
		{
	        // retVal is filled in as properties are read. Properties absent from the JSON keep
	        // whatever the QuantityObservation constructor sets.
	        var retVal = new QuantityObservation();

		    // initialDepth is the depth at which this object's own EndObject will appear. It
		    // separates the end of this object from the end of a nested one.
		    var initialDepth = r.Depth;

		    // When the reader is already past the StartObject, its depth is one level deeper than
		    // the object. For example, after a $type hand-off the reader sits on the $type string
		    // value at depth 1 inside an object at depth 0. initialDepth then becomes 0, the depth
		    // of that object's EndObject.
		    if (r.TokenType != JsonToken.StartObject)
		        initialDepth--;
		    // Each pass expects a PropertyName or this object's EndObject. Values, including
		    // nested objects and arrays, are consumed inside the branch for their name. Unknown
		    // names go through r.Skip, which passes over the whole value. Any other token raises
		    // JsonSerializationException.
		    while (r.Read())
		    {
		        // Names are matched against r.Value with exact, case-sensitive comparison in a
		        // fixed chain. Property order in the JSON does not matter, except that $type can
		        // end the loop early.
		        if (r.TokenType == JsonToken.PropertyName)
		        {
		            if ("id".Equals(r.Value))
		            {
		                // r.Read moves from the property name onto its value before
		                // ReadElementUtil reads it. ReadElementUtil gets a child context carrying
		                // the property name, the parent context and retVal. When it returns null,
		                // the property is left as it was.
		                r.Read();
		                var tValue = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>), new Applets.ViewModel.Json.JsonSerializationContext("id", context.JsonContext, retVal, context)); if (tValue != null) {retVal.Key = (System.Nullable<System.Guid>)tValue;};
		            }
			else
			if ("obsoletedBy".Equals(r.Value))
		            {
		                r.Read();
		                // obsoletedBy and createdBy are read as nullable Guids into the key
		                // properties, mirroring what Serialize writes.
		                var tValue = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>), new Applets.ViewModel.Json.JsonSerializationContext("obsoletedBy", context.JsonContext, retVal, context)); if (tValue != null) {retVal.ObsoletedByKey = (System.Nullable<System.Guid>)tValue;};
		            }
			else
			if ("createdBy".Equals(r.Value))
		            {
		                r.Read();
		                var tValue = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>), new Applets.ViewModel.Json.JsonSerializationContext("createdBy", context.JsonContext, retVal, context)); if (tValue != null) {retVal.CreatedByKey = (System.Nullable<System.Guid>)tValue;};
		            }
			else
			if ("obsoletedByModel".Equals(r.Value))
		            {
		                r.Read();
		                // obsoletedByModel and createdByModel are read into SecurityUser objects,
		                // although Serialize never writes these names.
		                var tValue = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Security.SecurityUser), new Applets.ViewModel.Json.JsonSerializationContext("obsoletedByModel", context.JsonContext, retVal, context)); if (tValue != null) {retVal.ObsoletedBy = (ObveLor.Core.Model.Security.SecurityUser)tValue;};
		            }
			else
			if ("createdByModel".Equals(r.Value))
		            {
		                r.Read();
		                var tValue = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Security.SecurityUser), new Applets.ViewModel.Json.JsonSerializationContext("createdByModel", context.JsonContext, retVal, context)); if (tValue != null) {retVal.CreatedBy = (ObveLor.Core.Model.Security.SecurityUser)tValue;};
		            }
			else
			if ("obsoletionTime".Equals(r.Value))
		            {
		                r.Read();
		                // Times arrive either as strings (obsoletionTime, creationTime) or as
		                // DateTimeOffset values (the Model names). Each form is stored in its own
		                // property.
		                var tValue = context.JsonContext.ReadElementUtil(r, typeof(System.String), new Applets.ViewModel.Json.JsonSerializationContext("obsoletionTime", context.JsonContext, retVal, context)); if (tValue != null) {retVal.ObsoletionTimeXml = (System.String)tValue;};
		            }
			else
			if ("obsoletionTimeModel".Equals(r.Value))
		            {
		                r.Read();
		                var tValue = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.DateTimeOffset>), new Applets.ViewModel.Json.JsonSerializationContext("obsoletionTimeModel", context.JsonContext, retVal, context)); if (tValue != null) {retVal.ObsoletionTime = (System.Nullable<System.DateTimeOffset>)tValue;};
		            }
			else
			if ("creationTime".Equals(r.Value))
		            {
		                r.Read();
		                var tValue = context.JsonContext.ReadElementUtil(r, typeof(System.String), new Applets.ViewModel.Json.JsonSerializationContext("creationTime", context.JsonContext, retVal, context)); if (tValue != null) {retVal.CreationTimeXml = (System.String)tValue;};
		            }
			else
			if ("creationTimeModel".Equals(r.Value))
		            {
		                r.Read();
		                // creationTimeModel is read as a non-nullable DateTimeOffset and unboxed
		                // with a direct cast, matching Serialize writing it without a null test.
		                var tValue = context.JsonContext.ReadElementUtil(r, typeof(System.DateTimeOffset), new Applets.ViewModel.Json.JsonSerializationContext("creationTimeModel", context.JsonContext, retVal, context)); if (tValue != null) {retVal.CreationTime = (System.DateTimeOffset)tValue;};
		            }
			else
			if ("sequence".Equals(r.Value))
		            {
		                r.Read();
		                // sequence is read as a nullable decimal into VersionSequence, the same
		                // property Serialize writes under this name.
		                var tValue = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Decimal>), new Applets.ViewModel.Json.JsonSerializationContext("sequence", context.JsonContext, retVal, context)); if (tValue != null) {retVal.VersionSequence = (System.Nullable<System.Decimal>)tValue;};
		            }
			else
			if ("version".Equals(r.Value))
		            {
		                r.Read();
		                var tValue = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>), new Applets.ViewModel.Json.JsonSerializationContext("version", context.JsonContext, retVal, context)); if (tValue != null) {retVal.VersionKey = (System.Nullable<System.Guid>)tValue;};
		            }
			else
			if ("previousVersion".Equals(r.Value))
		            {
		                r.Read();
		                var tValue = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>), new Applets.ViewModel.Json.JsonSerializationContext("previousVersion", context.JsonContext, retVal, context)); if (tValue != null) {retVal.PreviousVersionKey = (System.Nullable<System.Guid>)tValue;};
		            }
			else
			if ("participation".Equals(r.Value))
		            {
		                r.Read();
		                // Collections are read whole as List instances. Each one replaces any list
		                // already on retVal for that property.
		                var tValue = context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.Acts.ActParticipation>), new Applets.ViewModel.Json.JsonSerializationContext("participation", context.JsonContext, retVal, context)); if (tValue != null) {retVal.Participations = (System.Collections.Generic.List<ObveLor.Core.Model.Acts.ActParticipation>)tValue;};
		            }
			else
			if ("protocol".Equals(r.Value))
		            {
		                r.Read();
		                var tValue = context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.Acts.ActProtocol>), new Applets.ViewModel.Json.JsonSerializationContext("protocol", context.JsonContext, retVal, context)); if (tValue != null) {retVal.Protocols = (System.Collections.Generic.List<ObveLor.Core.Model.Acts.ActProtocol>)tValue;};
		            }
			else
			if ("tag".Equals(r.Value))
		            {
		                r.Read();
		                // Tags, notes, extensions, policies, relationships and identifiers below
		                // follow the same whole-list read with their own item types.
		                var tValue = context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.ActTag>), new Applets.ViewModel.Json.JsonSerializationContext("tag", context.JsonContext, retVal, context)); if (tValue != null) {retVal.Tags = (System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.ActTag>)tValue;};
		            }
			else
			if ("note".Equals(r.Value))
		            {
		                r.Read();
		                var tValue = context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.ActNote>), new Applets.ViewModel.Json.JsonSerializationContext("note", context.JsonContext, retVal, context)); if (tValue != null) {retVal.Notes = (System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.ActNote>)tValue;};
		            }
			else
			if ("extension".Equals(r.Value))
		            {
		                r.Read();
		                var tValue = context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.ActExtension>), new Applets.ViewModel.Json.JsonSerializationContext("extension", context.JsonContext, retVal, context)); if (tValue != null) {retVal.Extensions = (System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.ActExtension>)tValue;};
		            }
			else
			if ("policy".Equals(r.Value))
		            {
		                r.Read();
		                var tValue = context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.Security.SecurityPolicyInstance>), new Applets.ViewModel.Json.JsonSerializationContext("policy", context.JsonContext, retVal, context)); if (tValue != null) {retVal.Policies = (System.Collections.Generic.List<ObveLor.Core.Model.Security.SecurityPolicyInstance>)tValue;};
		            }
			else
			if ("relationship".Equals(r.Value))
		            {
		                r.Read();
		                var tValue = context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.Acts.ActRelationship>), new Applets.ViewModel.Json.JsonSerializationContext("relationship", context.JsonContext, retVal, context)); if (tValue != null) {retVal.Relationships = (System.Collections.Generic.List<ObveLor.Core.Model.Acts.ActRelationship>)tValue;};
		            }
			else
			if ("identifier".Equals(r.Value))
		            {
		                r.Read();
		                var tValue = context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.ActIdentifier>), new Applets.ViewModel.Json.JsonSerializationContext("identifier", context.JsonContext, retVal, context)); if (tValue != null) {retVal.Identifiers = (System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.ActIdentifier>)tValue;};
		            }
			else
			if ("typeConceptModel".Equals(r.Value))
		            {
		                r.Read();
		                // Concept models are read as full Concept objects into the navigation
		                // properties. The matching key properties are set only if their own names
		                // also appear.
		                var tValue = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new Applets.ViewModel.Json.JsonSerializationContext("typeConceptModel", context.JsonContext, retVal, context)); if (tValue != null) {retVal.TypeConcept = (ObveLor.Core.Model.DataTypes.Concept)tValue;};
		            }
			else
			if ("statusConceptModel".Equals(r.Value))
		            {
		                r.Read();
		                var tValue = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new Applets.ViewModel.Json.JsonSerializationContext("statusConceptModel", context.JsonContext, retVal, context)); if (tValue != null) {retVal.StatusConcept = (ObveLor.Core.Model.DataTypes.Concept)tValue;};
		            }
			else
			if ("reasonConceptModel".Equals(r.Value))
		            {
		                r.Read();
		                var tValue = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new Applets.ViewModel.Json.JsonSerializationContext("reasonConceptModel", context.JsonContext, retVal, context)); if (tValue != null) {retVal.ReasonConcept = (ObveLor.Core.Model.DataTypes.Concept)tValue;};
		            }
			else
			if ("moodConceptModel".Equals(r.Value))
		            {
		                r.Read();
		                var tValue = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new Applets.ViewModel.Json.JsonSerializationContext("moodConceptModel", context.JsonContext, retVal, context)); if (tValue != null) {retVal.MoodConcept = (ObveLor.Core.Model.DataTypes.Concept)tValue;};
		            }
			else
			if ("classConceptModel".Equals(r.Value))
		            {
		                r.Read();
		                var tValue = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new Applets.ViewModel.Json.JsonSerializationContext("classConceptModel", context.JsonContext, retVal, context)); if (tValue != null) {retVal.ClassConcept = (ObveLor.Core.Model.DataTypes.Concept)tValue;};
		            }
			else
			if ("typeConcept".Equals(r.Value))
		            {
		                r.Read();
		                // Concept keys are read as nullable Guids. Reading a key does not fetch or
		                // set the matching Concept.
		                var tValue = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>), new Applets.ViewModel.Json.JsonSerializationContext("typeConcept", context.JsonContext, retVal, context)); if (tValue != null) {retVal.TypeConceptKey = (System.Nullable<System.Guid>)tValue;};
		            }
			else
			if ("statusConcept".Equals(r.Value))
		            {
		                r.Read();
		                var tValue = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>), new Applets.ViewModel.Json.JsonSerializationContext("statusConcept", context.JsonContext, retVal, context)); if (tValue != null) {retVal.StatusConceptKey = (System.Nullable<System.Guid>)tValue;};
		            }
		            else if ("reasonConcept".Equals(r.Value))
		            {
		                r.Read();
		                var tValue = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>), new Applets.ViewModel.Json.JsonSerializationContext("reasonConcept", context.JsonContext, retVal, context)); if (tValue != null) {retVal.ReasonConceptKey = (System.Nullable<System.Guid>)tValue;};
		            }
			else
			if ("moodConcept".Equals(r.Value))
		            {
		                r.Read();
		                var tValue = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>), new Applets.ViewModel.Json.JsonSerializationContext("moodConcept", context.JsonContext, retVal, context)); if (tValue != null) {retVal.MoodConceptKey = (System.Nullable<System.Guid>)tValue;};
		            }
			else
			if ("classConcept".Equals(r.Value))
		            {
		                r.Read();
		                var tValue = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>), new Applets.ViewModel.Json.JsonSerializationContext("classConcept", context.JsonContext, retVal, context)); if (tValue != null) {retVal.ClassConceptKey = (System.Nullable<System.Guid>)tValue;};
		            }
			else
			if ("stopTime".Equals(r.Value))
		            {
		                r.Read();
		                // Act times are read as strings into the Xml properties, matching the
		                // string forms that Serialize writes.
		                var tValue = context.JsonContext.ReadElementUtil(r, typeof(System.String), new Applets.ViewModel.Json.JsonSerializationContext("stopTime", context.JsonContext, retVal, context)); if (tValue != null) {retVal.StopTimeXml = (System.String)tValue;};
		            }
			else
			if ("startTime".Equals(r.Value))
		            {
		                r.Read();
		                var tValue = context.JsonContext.ReadElementUtil(r, typeof(System.String), new Applets.ViewModel.Json.JsonSerializationContext("startTime", context.JsonContext, retVal, context)); if (tValue != null) {retVal.StartTimeXml = (System.String)tValue;};
		            }
			else
			if ("actTime".Equals(r.Value))
		            {
		                r.Read();
		                var tValue = context.JsonContext.ReadElementUtil(r, typeof(System.String), new Applets.ViewModel.Json.JsonSerializationContext("actTime", context.JsonContext, retVal, context)); if (tValue != null) {retVal.ActTimeXml = (System.String)tValue;};
		            }
			else
			if ("templateModel".Equals(r.Value))
		            {
		                r.Read();
		                // templateModel is read as a TemplateDefinition, and template as its
		                // nullable Guid key.
		                var tValue = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.TemplateDefinition), new Applets.ViewModel.Json.JsonSerializationContext("templateModel", context.JsonContext, retVal, context)); if (tValue != null) {retVal.Template = (ObveLor.Core.Model.DataTypes.TemplateDefinition)tValue;};
		            }
			else
			if ("template".Equals(r.Value))
		            {
		                r.Read();
		                var tValue = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>), new Applets.ViewModel.Json.JsonSerializationContext("template", context.JsonContext, retVal, context)); if (tValue != null) {retVal.TemplateKey = (System.Nullable<System.Guid>)tValue;};
		            }
		            else if ("isNegated".Equals(r.Value))
		            {
		                r.Read();
		                // isNegated is read as a Boolean and unboxed directly into IsNegated.
		                var tValue = context.JsonContext.ReadElementUtil(r, typeof(System.Boolean), new Applets.ViewModel.Json.JsonSerializationContext("isNegated", context.JsonContext, retVal, context)); if (tValue != null) {retVal.IsNegated = (System.Boolean)tValue;};
		            }
			else
			if ("interpretationConceptModel".Equals(r.Value))
		            {
		                r.Read();
		                var tValue = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new Applets.ViewModel.Json.JsonSerializationContext("interpretationConceptModel", context.JsonContext, retVal, context)); if (tValue != null) {retVal.InterpretationConcept = (ObveLor.Core.Model.DataTypes.Concept)tValue;};
		            }
			else
			if ("interpretationConcept".Equals(r.Value))
		            {
		                r.Read();
		                var tValue = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>), new Applets.ViewModel.Json.JsonSerializationContext("interpretationConcept", context.JsonContext, retVal, context)); if (tValue != null) {retVal.InterpretationConceptKey = (System.Nullable<System.Guid>)tValue;};
		            }
			else
			if ("unitOfMeasureModel".Equals(r.Value))
		            {
		                r.Read();
		                // The unit is accepted both as a full Concept (unitOfMeasureModel) and as
		                // a key (unitOfMeasure), each set independently.
		                var tValue = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new Applets.ViewModel.Json.JsonSerializationContext("unitOfMeasureModel", context.JsonContext, retVal, context)); if (tValue != null) {retVal.UnitOfMeasure = (ObveLor.Core.Model.DataTypes.Concept)tValue;};
		            }
			else
			if ("unitOfMeasure".Equals(r.Value))
		            {
		                r.Read();
		                var tValue = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>), new Applets.ViewModel.Json.JsonSerializationContext("unitOfMeasure", context.JsonContext, retVal, context)); if (tValue != null) {retVal.UnitOfMeasureKey = (System.Nullable<System.Guid>)tValue;};
		            }
			else
			if ("valueType".Equals(r.Value))
		            {
		                r.Read();
		                // valueType is read as a string and assigned only when ReadElementUtil
		                // returns a value.
		                var tValue = context.JsonContext.ReadElementUtil(r, typeof(System.String), new Applets.ViewModel.Json.JsonSerializationContext("valueType", context.JsonContext, retVal, context)); if (tValue != null) {retVal.ValueType = (System.String)tValue;};
		            }
		            else if ("value".Equals(r.Value))
		            {
		                r.Read();
		                // value is read as a decimal and unboxed directly into Value.
		                var tValue = context.JsonContext.ReadElementUtil(r, typeof(System.Decimal), new Applets.ViewModel.Json.JsonSerializationContext("value", context.JsonContext, retVal, context)); if (tValue != null) {retVal.Value = (System.Decimal)tValue;};
		            }

		            else if ("$type".Equals(r.Value))
		            {
		                // ReadAsString advances onto the $type value and returns it as a string.
		                // The reader stays on that value token, which is the position the
		                // delegated formatter's depth logic expects.
		                var typeNameString = r.ReadAsString();
		                // The type name is resolved through the model serialization binder, using
		                // the fixed assembly name given here.
		                var type = m_binder.BindToType("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", typeNameString);
		                // When $type names QuantityObservation itself, the loop simply continues
		                // with retVal. Any other type is handed to that type's formatter.
		                if (type != typeof(ObveLor.Core.Model.Acts.QuantityObservation))
		                {
		                    // The delegated formatter reads the rest of the same JSON object from
		                    // the current position. Its result is cast to QuantityObservation, so
		                    // the bound type has to be QuantityObservation or derive from it.
		                    var json = (ObveLor.Core.Model.Acts.QuantityObservation)context.JsonContext.GetFormatter(type).Deserialize(r, type, context);
                            // CopyObjectData is called with json and retVal, which holds the
                            // properties read before $type, before the delegated result is
                            // returned. The caller receives json, not retVal.
                            ExtensionMethods.CopyObjectData(json, retVal, true);
		                    return json;
		                }
		            }
		            else
		                r.Skip();
		        }
		        else if (r.TokenType == JsonToken.EndObject && r.Depth == initialDepth)
		            return retVal;
		        else
		            throw new JsonSerializationException("JSON in invalid state");
		    }
		    // Reached only when the reader runs out of tokens before this object's EndObject. The
		    // partly filled retVal is returned without error.
		    return retVal;
		}

        /// <summary>
        /// Serialize from a simplified value object
        /// </summary>
        public object FromSimpleValue(object o)
        {
			// Returns null for every input; this formatter offers no conversion from a simple
			// value.
			return null;
        }

        /// <summary>
        /// Deserialize a simplified value object
        /// </summary>
        public object GetSimpleValue(object o)
        {
			// Also returns null for every input, so no simplified form of a QuantityObservation is
			// produced.
			return null;
        }


    }
}
