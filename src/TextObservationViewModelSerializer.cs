/*
 * Converts a TextObservation to and from JSON one property at a time, for a view-model JSON layer.
 * Serialize goes through the observation's own fields, then the act fields, then the version and
 * base entity fields, and writes each property the context asks for through WritePropertyUtil.
 * Related objects and collections that are missing can be loaded on demand, stored back on the
 * object, and the updated object then handed to a data caching service. Deserialize reads property
 * names in any order into a new TextObservation and skips names it does not know. When a $type
 * hint names a different type, it hands the rest of the object to that type's formatter. Both
 * directions share one JsonSerializationContext, which decides what is written, what is
 * force-loaded and where a load missed.
 */
using Newtonsoft.Json;
using ObveLor.Core.Diagnostics;
using ObveLor.Core.Model.Acts;
using ObveLor.Core.Model.DataTypes;
using ObveLor.Core.Model.Security;
using ObveLor.Core.Model.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ObveLor.Core.Applets.ViewModel.Json;
using ObveLor.Core.Services;

namespace ObveLor.Core.Model.Json.Formatter
{
    /// <summary>
    /// View model serializer for the text observation class.
    /// </summary>
    public class TextObservationViewModelSerializer : Applets.ViewModel.Json.IJsonViewModelTypeFormatter
    {
        // Binder used to resolve $type hints
        private ModelSerializationBinder m_binder = new ModelSerializationBinder();

        // Tracer
        private Tracer m_tracer = Tracer.GetTracer(typeof(TextObservationViewModelSerializer));

        /// <summary>
        /// Gets the type name that this formatter handles.
        /// </summary>
        public Type HandlesType
        {
            // Reports the exact TextObservation type; a different type named by a $type hint while
            // reading is passed on to the formatter for that type inside Deserialize.
            get
            {
                return typeof(TextObservation);
            }
        }

        /// <summary>
        /// Serialize the specified object.
        /// </summary>
        public void Serialize(JsonWriter w, IdentifiedData o, JsonSerializationContext context)
        {
            // A null object is rejected before the cast, so the ArgumentException below is raised
            // only for a non-null object of the wrong type.
            if (o == null)
                throw new ArgumentNullException(nameof(o));
            TextObservation obj = null;
            // Casting anything that is not a TextObservation throws InvalidCastException; it is
            // logged through the tracer and replaced by an ArgumentException naming both the
            // actual and the expected type, so callers see an argument error rather than a cast
            // error.
            try
            {
                // An explicit cast rather than as, so a wrong type lands in the catch below
                // instead of leaving obj null.
                obj = (TextObservation)o;
            }
            catch (Exception e)
            {
                m_tracer.TraceError("Casting Error: {0}", e);
                throw new ArgumentException(String.Format("Invalid type {0} provided, expected {1}", o.GetType(), typeof(TextObservation)));
            }

            // Set whenever a related object or collection is fetched in this call and assigned
            // onto obj, which changes obj; the last step uses it to decide whether to push the
            // enriched object into the cache, and it stays false if every written value was
            // already present.
            var fireRetrieve = false;
            // Properties are written in this order: observation fields, act fields, version
            // fields, base entity fields, then id. Each one is gated by ShouldSerialize, so the
            // context can leave out any name. A plain key or scalar is written only when it is
            // non-null, so an absent value produces no property at all rather than a JSON null.
            if (context.ShouldSerialize("valueType"))
            {
                // valueType is held on the Observation base class and is written only when it is
                // not null.
                if ((obj as Observation).ValueType == null)
                {
                }
                else
                {
                    // Now we write it out
                    context.JsonContext.WritePropertyUtil(w, "valueType", (obj as Observation).ValueType, context);
                }
            }
            // The text itself; a null Value produces no value property, and Deserialize then
            // leaves Value as the new TextObservation had it.
            if (context.ShouldSerialize("value"))
            {
                if ((obj as TextObservation).Value == null)
                {
                }
                else
                {
                    // Now we write it out
                    context.JsonContext.WritePropertyUtil(w, "value", (obj as TextObservation).Value, context);
                }
            }
            // Key and model form a pair: interpretationConcept carries only the concept's Guid,
            // while interpretationConceptModel below carries the full Concept object, and both can
            // appear in the same output.
            if (context.ShouldSerialize("interpretationConcept"))
            {
                if ((obj as Observation).InterpretationConceptKey == null)
                {
                }
                else
                {
                    // Now we write it out
                    context.JsonContext.WritePropertyUtil(w, "interpretationConcept", (obj as Observation).InterpretationConceptKey, context);
                }
            }
            // Every ...Model property follows this pattern. An object already loaded is written as
            // it is. Otherwise, only when obj has a Key and the context asks to force-load this
            // property, the related Concept is fetched by InterpretationConceptKey, stored on obj
            // and written. If nothing is found, the miss is recorded with RegisterMissTarget and
            // nothing is written. With no Key or no force-load request, nothing is written or
            // recorded.
            if (context.ShouldSerialize("interpretationConceptModel"))
            {
                // An InterpretationConcept already on obj is written as is, with no check against
                // InterpretationConceptKey.
                if ((obj as Observation).InterpretationConcept == null)
                {
                    // ShouldForceLoad receives the property name and obj's own Key, not the key of
                    // the related concept.
                    if (obj.Key.HasValue && context.ShouldForceLoad("interpretationConceptModel", obj.Key.Value))
                    {
                        // Fetch related
                        ObveLor.Core.Model.DataTypes.Concept tvalue = null;
                        // The lookup uses the related key, and the loaded concept is assigned onto
                        // obj, so serializing the object changes the caller's instance.
                        tvalue = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept>((obj as Observation).InterpretationConceptKey);
                        // A null result from LoadRelated means nothing was found; the else branch
                        // then records the miss under this property name instead of writing a null
                        // property.
                        if (tvalue != null)
                        {
                            (obj as Observation).InterpretationConcept = tvalue;
                            // Marks that obj gained data here, so it becomes a candidate for the
                            // cache update at the end of the method.
                            fireRetrieve = true;
                            context.JsonContext.WritePropertyUtil(w, "interpretationConceptModel", (obj as Observation).InterpretationConcept, context);
                        }
                        else
                            context.RegisterMissTarget("interpretationConceptModel", obj.Key.Value);
                    }
                }
                else
                {
                    // Now we write it out
                    context.JsonContext.WritePropertyUtil(w, "interpretationConceptModel", (obj as Observation).InterpretationConcept, context);
                }
            }
            // IsNegated is a non-nullable bool (Deserialize reads it as bool), so it has no absent
            // case: when requested it is always written, false included.
            if (context.ShouldSerialize("isNegated"))
            {
                _ = (obj as Act).IsNegated;
                if (false)
                {
                }
                else
                {
                    // Now we write it out
                    context.JsonContext.WritePropertyUtil(w, "isNegated", (obj as Act).IsNegated, context);
                }
            }
            // Template key, paired with templateModel below; like the other keys it is written
            // only when non-null.
            if (context.ShouldSerialize("template"))
            {
                if ((obj as Act).TemplateKey == null)
                {
                }
                else
                {
                    // Now we write it out
                    context.JsonContext.WritePropertyUtil(w, "template", (obj as Act).TemplateKey, context);
                }
            }
            // Same load-on-demand pattern as interpretationConceptModel, but the related object is
            // a TemplateDefinition fetched through TemplateKey; a successful fetch fills
            // obj.Template and sets fireRetrieve.
            if (context.ShouldSerialize("templateModel"))
            {
                if ((obj as Act).Template == null)
                {
                    if (obj.Key.HasValue && context.ShouldForceLoad("templateModel", obj.Key.Value))
                    {
                        // Fetch related
                        ObveLor.Core.Model.DataTypes.TemplateDefinition tvalue = null;
                        tvalue = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.TemplateDefinition>((obj as Act).TemplateKey);
                        if (tvalue != null)
                        {
                            (obj as Act).Template = tvalue;
                            fireRetrieve = true;
                            context.JsonContext.WritePropertyUtil(w, "templateModel", (obj as Act).Template, context);
                        }
                        else
                            context.RegisterMissTarget("templateModel", obj.Key.Value);
                    }
                }
                else
                {
                    // Now we write it out
                    context.JsonContext.WritePropertyUtil(w, "templateModel", (obj as Act).Template, context);
                }
            }
            // The three act times are written from their Xml string forms, not from date values,
            // and each is skipped when its string is null; Deserialize reads the same names as
            // strings and assigns them back to the same Xml properties.
            if (context.ShouldSerialize("actTime"))
            {
                if ((obj as Act).ActTimeXml == null)
                {
                }
                else
                {
                    // Now we write it out
                    context.JsonContext.WritePropertyUtil(w, "actTime", (obj as Act).ActTimeXml, context);
                }
            }
            // startTime follows the same string rule as actTime; a null StartTimeXml writes
            // nothing.
            if (context.ShouldSerialize("startTime"))
            {
                if ((obj as Act).StartTimeXml == null)
                {
                }
                else
                {
                    // Now we write it out
                    context.JsonContext.WritePropertyUtil(w, "startTime", (obj as Act).StartTimeXml, context);
                }
            }
            // stopTime likewise comes from StopTimeXml and is omitted when that string is null.
            if (context.ShouldSerialize("stopTime"))
            {
                if ((obj as Act).StopTimeXml == null)
                {
                }
                else
                {
                    // Now we write it out
                    context.JsonContext.WritePropertyUtil(w, "stopTime", (obj as Act).StopTimeXml, context);
                }
            }
            // Five concept keys of the act follow, each a Guid written only when set; the matching
            // ...Model properties further down may be force-loaded using these very keys.
            if (context.ShouldSerialize("classConcept"))
            {
                if ((obj as Act).ClassConceptKey == null)
                {
                }
                else
                {
                    // Now we write it out
                    context.JsonContext.WritePropertyUtil(w, "classConcept", (obj as Act).ClassConceptKey, context);
                }
            }
            if (context.ShouldSerialize("moodConcept"))
            {
                if ((obj as Act).MoodConceptKey == null)
                {
                }
                else
                {
                    // Now we write it out
                    context.JsonContext.WritePropertyUtil(w, "moodConcept", (obj as Act).MoodConceptKey, context);
                }
            }
            if (context.ShouldSerialize("reasonConcept"))
            {
                if ((obj as Act).ReasonConceptKey == null)
                {
                }
                else
                {
                    // Now we write it out
                    context.JsonContext.WritePropertyUtil(w, "reasonConcept", (obj as Act).ReasonConceptKey, context);
                }
            }
            if (context.ShouldSerialize("statusConcept"))
            {
                if ((obj as Act).StatusConceptKey == null)
                {
                }
                else
                {
                    // Now we write it out
                    context.JsonContext.WritePropertyUtil(w, "statusConcept", (obj as Act).StatusConceptKey, context);
                }
            }
            if (context.ShouldSerialize("typeConcept"))
            {
                if ((obj as Act).TypeConceptKey == null)
                {
                }
                else
                {
                    // Now we write it out
                    context.JsonContext.WritePropertyUtil(w, "typeConcept", (obj as Act).TypeConceptKey, context);
                }
            }
            // The five concept model blocks repeat the interpretationConceptModel pattern with the
            // class, mood, reason, status and type keys in turn. Each successful load writes the
            // property and also changes obj, so serializing the same object a second time finds
            // the concept already present and skips the lookup.
            if (context.ShouldSerialize("classConceptModel"))
            {
                if ((obj as Act).ClassConcept == null)
                {
                    if (obj.Key.HasValue && context.ShouldForceLoad("classConceptModel", obj.Key.Value))
                    {
                        // Fetch related
                        ObveLor.Core.Model.DataTypes.Concept tvalue = null;
                        tvalue = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept>((obj as Act).ClassConceptKey);
                        if (tvalue != null)
                        {
                            (obj as Act).ClassConcept = tvalue;
                            fireRetrieve = true;
                            context.JsonContext.WritePropertyUtil(w, "classConceptModel", (obj as Act).ClassConcept, context);
                        }
                        else
                            context.RegisterMissTarget("classConceptModel", obj.Key.Value);
                    }
                }
                else
                {
                    // Now we write it out
                    context.JsonContext.WritePropertyUtil(w, "classConceptModel", (obj as Act).ClassConcept, context);
                }
            }
            // Mood concept loaded through MoodConceptKey when forced; a null result registers a
            // miss under moodConceptModel with obj's Key.
            if (context.ShouldSerialize("moodConceptModel"))
            {
                if ((obj as Act).MoodConcept == null)
                {
                    if (obj.Key.HasValue && context.ShouldForceLoad("moodConceptModel", obj.Key.Value))
                    {
                        // Fetch related
                        ObveLor.Core.Model.DataTypes.Concept tvalue = null;
                        tvalue = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept>((obj as Act).MoodConceptKey);
                        if (tvalue != null)
                        {
                            (obj as Act).MoodConcept = tvalue;
                            fireRetrieve = true;
                            context.JsonContext.WritePropertyUtil(w, "moodConceptModel", (obj as Act).MoodConcept, context);
                        }
                        else
                            context.RegisterMissTarget("moodConceptModel", obj.Key.Value);
                    }
                }
                else
                {
                    // Now we write it out
                    context.JsonContext.WritePropertyUtil(w, "moodConceptModel", (obj as Act).MoodConcept, context);
                }
            }
            // Reason concept, fetched through ReasonConceptKey under the same force-load and miss
            // rules.
            if (context.ShouldSerialize("reasonConceptModel"))
            {
                if ((obj as Act).ReasonConcept == null)
                {
                    if (obj.Key.HasValue && context.ShouldForceLoad("reasonConceptModel", obj.Key.Value))
                    {
                        // Fetch related
                        ObveLor.Core.Model.DataTypes.Concept tvalue = null;
                        tvalue = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept>((obj as Act).ReasonConceptKey);
                        if (tvalue != null)
                        {
                            (obj as Act).ReasonConcept = tvalue;
                            fireRetrieve = true;
                            context.JsonContext.WritePropertyUtil(w, "reasonConceptModel", (obj as Act).ReasonConcept, context);
                        }
                        else
                            context.RegisterMissTarget("reasonConceptModel", obj.Key.Value);
                    }
                }
                else
                {
                    // Now we write it out
                    context.JsonContext.WritePropertyUtil(w, "reasonConceptModel", (obj as Act).ReasonConcept, context);
                }
            }
            // Status concept, fetched through StatusConceptKey under the same rules; a found
            // concept is stored on obj before it is written.
            if (context.ShouldSerialize("statusConceptModel"))
            {
                if ((obj as Act).StatusConcept == null)
                {
                    if (obj.Key.HasValue && context.ShouldForceLoad("statusConceptModel", obj.Key.Value))
                    {
                        // Fetch related
                        ObveLor.Core.Model.DataTypes.Concept tvalue = null;
                        tvalue = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept>((obj as Act).StatusConceptKey);
                        if (tvalue != null)
                        {
                            (obj as Act).StatusConcept = tvalue;
                            fireRetrieve = true;
                            context.JsonContext.WritePropertyUtil(w, "statusConceptModel", (obj as Act).StatusConcept, context);
                        }
                        else
                            context.RegisterMissTarget("statusConceptModel", obj.Key.Value);
                    }
                }
                else
                {
                    // Now we write it out
                    context.JsonContext.WritePropertyUtil(w, "statusConceptModel", (obj as Act).StatusConcept, context);
                }
            }
            // Type concept, the last of the five concept models; after it only collections,
            // version and base entity fields remain.
            if (context.ShouldSerialize("typeConceptModel"))
            {
                if ((obj as Act).TypeConcept == null)
                {
                    if (obj.Key.HasValue && context.ShouldForceLoad("typeConceptModel", obj.Key.Value))
                    {
                        // Fetch related
                        ObveLor.Core.Model.DataTypes.Concept tvalue = null;
                        tvalue = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept>((obj as Act).TypeConceptKey);
                        if (tvalue != null)
                        {
                            (obj as Act).TypeConcept = tvalue;
                            fireRetrieve = true;
                            context.JsonContext.WritePropertyUtil(w, "typeConceptModel", (obj as Act).TypeConcept, context);
                        }
                        else
                            context.RegisterMissTarget("typeConceptModel", obj.Key.Value);
                    }
                }
                else
                {
                    // Now we write it out
                    context.JsonContext.WritePropertyUtil(w, "typeConceptModel", (obj as Act).TypeConcept, context);
                }
            }
            // Collections follow a different rule: a null list and an empty list both count as not
            // loaded. A forced load asks LoadCollection for all ActIdentifier items by obj's own
            // Key, copies them into a new List, and uses them only if there is at least one; an
            // empty result registers a miss. For example, an act with zero identifiers and a
            // force-load request writes nothing and records a miss for identifier.
            if (context.ShouldSerialize("identifier"))
            {
                // Because an empty list takes this branch, and this branch writes only a non-empty
                // loaded list, an empty collection is never written as an empty JSON array.
                if ((obj as Act).Identifiers == null || (obj as Act).Identifiers.Count == 0)
                {
                    if (obj.Key.HasValue && context.ShouldForceLoad("identifier", obj.Key.Value))
                    {
                        // Fetch related
                        var tvalue = new List<ActIdentifier>(context.JsonContext.LoadCollection<ObveLor.Core.Model.DataTypes.ActIdentifier>(obj.Key.Value));
                        // Success means at least one item came back; the new list then replaces
                        // the empty or null one on obj.
                        if (tvalue.Count > 0)
                        {
                            (obj as Act).Identifiers = tvalue;
                            fireRetrieve = true;
                            context.JsonContext.WritePropertyUtil(w, "identifier", (obj as Act).Identifiers, context);
                        }
                        else
                            context.RegisterMissTarget("identifier", obj.Key.Value);
                    }
                }
                else
                {
                    // Now we write it out
                    context.JsonContext.WritePropertyUtil(w, "identifier", (obj as Act).Identifiers, context);
                }
            }
            // Relationships of the act, loaded by obj's Key like the identifiers; in every
            // collection block the lookup key is the owning act's Key, never a key of a member.
            if (context.ShouldSerialize("relationship"))
            {
                if ((obj as Act).Relationships == null || (obj as Act).Relationships.Count == 0)
                {
                    if (obj.Key.HasValue && context.ShouldForceLoad("relationship", obj.Key.Value))
                    {
                        // Fetch related
                        var tvalue = new List<ActRelationship>(context.JsonContext.LoadCollection<ObveLor.Core.Model.Acts.ActRelationship>(obj.Key.Value));
                        if (tvalue.Count > 0)
                        {
                            (obj as Act).Relationships = tvalue;
                            fireRetrieve = true;
                            context.JsonContext.WritePropertyUtil(w, "relationship", (obj as Act).Relationships, context);
                        }
                        else
                            context.RegisterMissTarget("relationship", obj.Key.Value);
                    }
                }
                else
                {
                    // Now we write it out
                    context.JsonContext.WritePropertyUtil(w, "relationship", (obj as Act).Relationships, context);
                }
            }
            // Security policy instances attached to the act, with the same null-or-empty test and
            // force-load path, loading SecurityPolicyInstance items.
            if (context.ShouldSerialize("policy"))
            {
                if ((obj as Act).Policies == null || (obj as Act).Policies.Count == 0)
                {
                    if (obj.Key.HasValue && context.ShouldForceLoad("policy", obj.Key.Value))
                    {
                        // Fetch related
                        var tvalue = new List<SecurityPolicyInstance>(context.JsonContext.LoadCollection<ObveLor.Core.Model.Security.SecurityPolicyInstance>(obj.Key.Value));
                        if (tvalue.Count > 0)
                        {
                            (obj as Act).Policies = tvalue;
                            fireRetrieve = true;
                            context.JsonContext.WritePropertyUtil(w, "policy", (obj as Act).Policies, context);
                        }
                        else
                            context.RegisterMissTarget("policy", obj.Key.Value);
                    }
                }
                else
                {
                    // Now we write it out
                    context.JsonContext.WritePropertyUtil(w, "policy", (obj as Act).Policies, context);
                }
            }
            // Extensions use the same pattern; a non-empty loaded list replaces obj.Extensions and
            // sets fireRetrieve.
            if (context.ShouldSerialize("extension"))
            {
                if ((obj as Act).Extensions == null || (obj as Act).Extensions.Count == 0)
                {
                    if (obj.Key.HasValue && context.ShouldForceLoad("extension", obj.Key.Value))
                    {
                        // Fetch related
                        var tvalue = new List<ActExtension>(context.JsonContext.LoadCollection<ObveLor.Core.Model.DataTypes.ActExtension>(obj.Key.Value));
                        if (tvalue.Count > 0)
                        {
                            (obj as Act).Extensions = tvalue;
                            fireRetrieve = true;
                            context.JsonContext.WritePropertyUtil(w, "extension", (obj as Act).Extensions, context);
                        }
                        else
                            context.RegisterMissTarget("extension", obj.Key.Value);
                    }
                }
                else
                {
                    // Now we write it out
                    context.JsonContext.WritePropertyUtil(w, "extension", (obj as Act).Extensions, context);
                }
            }
            // Notes use the same pattern; an empty load registers a miss under note and leaves
            // obj.Notes unchanged.
            if (context.ShouldSerialize("note"))
            {
                if ((obj as Act).Notes == null || (obj as Act).Notes.Count == 0)
                {
                    if (obj.Key.HasValue && context.ShouldForceLoad("note", obj.Key.Value))
                    {
                        // Fetch related
                        var tvalue = new List<ActNote>(context.JsonContext.LoadCollection<ObveLor.Core.Model.DataTypes.ActNote>(obj.Key.Value));
                        if (tvalue.Count > 0)
                        {
                            (obj as Act).Notes = tvalue;
                            fireRetrieve = true;
                            context.JsonContext.WritePropertyUtil(w, "note", (obj as Act).Notes, context);
                        }
                        else
                            context.RegisterMissTarget("note", obj.Key.Value);
                    }
                }
                else
                {
                    // Now we write it out
                    context.JsonContext.WritePropertyUtil(w, "note", (obj as Act).Notes, context);
                }
            }
            // Tags use the same pattern, loading ActTag items by obj's Key.
            if (context.ShouldSerialize("tag"))
            {
                if ((obj as Act).Tags == null || (obj as Act).Tags.Count == 0)
                {
                    if (obj.Key.HasValue && context.ShouldForceLoad("tag", obj.Key.Value))
                    {
                        // Fetch related
                        var tvalue = new List<ActTag>(context.JsonContext.LoadCollection<ObveLor.Core.Model.DataTypes.ActTag>(obj.Key.Value));
                        if (tvalue.Count > 0)
                        {
                            (obj as Act).Tags = tvalue;
                            fireRetrieve = true;
                            context.JsonContext.WritePropertyUtil(w, "tag", (obj as Act).Tags, context);
                        }
                        else
                            context.RegisterMissTarget("tag", obj.Key.Value);
                    }
                }
                else
                {
                    // Now we write it out
                    context.JsonContext.WritePropertyUtil(w, "tag", (obj as Act).Tags, context);
                }
            }
            // Protocols use the same pattern, loading ActProtocol items by obj's Key.
            if (context.ShouldSerialize("protocol"))
            {
                if ((obj as Act).Protocols == null || (obj as Act).Protocols.Count == 0)
                {
                    if (obj.Key.HasValue && context.ShouldForceLoad("protocol", obj.Key.Value))
                    {
                        // Fetch related
                        var tvalue = new List<ActProtocol>(context.JsonContext.LoadCollection<ObveLor.Core.Model.Acts.ActProtocol>(obj.Key.Value));
                        if (tvalue.Count > 0)
                        {
                            (obj as Act).Protocols = tvalue;
                            fireRetrieve = true;
                            context.JsonContext.WritePropertyUtil(w, "protocol", (obj as Act).Protocols, context);
                        }
                        else
                            context.RegisterMissTarget("protocol", obj.Key.Value);
                    }
                }
                else
                {
                    // Now we write it out
                    context.JsonContext.WritePropertyUtil(w, "protocol", (obj as Act).Protocols, context);
                }
            }
            // Participations are the last of the eight act collections; no block after this one
            // loads anything, so fireRetrieve is final once this block completes.
            if (context.ShouldSerialize("participation"))
            {
                if ((obj as Act).Participations == null || (obj as Act).Participations.Count == 0)
                {
                    if (obj.Key.HasValue && context.ShouldForceLoad("participation", obj.Key.Value))
                    {
                        // Fetch related
                        var tvalue = new List<ActParticipation>(context.JsonContext.LoadCollection<ObveLor.Core.Model.Acts.ActParticipation>(obj.Key.Value));
                        if (tvalue.Count > 0)
                        {
                            (obj as Act).Participations = tvalue;
                            fireRetrieve = true;
                            context.JsonContext.WritePropertyUtil(w, "participation", (obj as Act).Participations, context);
                        }
                        else
                            context.RegisterMissTarget("participation", obj.Key.Value);
                    }
                }
                else
                {
                    // Now we write it out
                    context.JsonContext.WritePropertyUtil(w, "participation", (obj as Act).Participations, context);
                }
            }
            // The version fields are read through VersionedEntityData<Act>; previousVersion,
            // version and sequence are each written only when set.
            if (context.ShouldSerialize("previousVersion"))
            {
                if ((obj as VersionedEntityData<Act>).PreviousVersionKey == null)
                {
                }
                else
                {
                    // Now we write it out
                    context.JsonContext.WritePropertyUtil(w, "previousVersion", (obj as VersionedEntityData<Act>).PreviousVersionKey, context);
                }
            }
            if (context.ShouldSerialize("version"))
            {
                if ((obj as VersionedEntityData<Act>).VersionKey == null)
                {
                }
                else
                {
                    // Now we write it out
                    context.JsonContext.WritePropertyUtil(w, "version", (obj as VersionedEntityData<Act>).VersionKey, context);
                }
            }
            // The sequence is a nullable decimal, matching the decimal? that Deserialize reads
            // back.
            if (context.ShouldSerialize("sequence"))
            {
                if ((obj as VersionedEntityData<Act>).VersionSequence == null)
                {
                }
                else
                {
                    // Now we write it out
                    context.JsonContext.WritePropertyUtil(w, "sequence", (obj as VersionedEntityData<Act>).VersionSequence, context);
                }
            }
            // CreationTime is a non-nullable DateTimeOffset, so creationTimeModel is always
            // written when requested, while creationTime below is the Xml string form and is
            // skipped when that string is null.
            if (context.ShouldSerialize("creationTimeModel"))
            {
                _ = (obj as BaseEntityData).CreationTime;
                if (false)
                {
                }
                else
                {
                    // Now we write it out
                    context.JsonContext.WritePropertyUtil(w, "creationTimeModel", (obj as BaseEntityData).CreationTime, context);
                }
            }
            // String form of the creation time; Deserialize assigns it back to CreationTimeXml.
            if (context.ShouldSerialize("creationTime"))
            {
                if ((obj as BaseEntityData).CreationTimeXml == null)
                {
                }
                else
                {
                    // Now we write it out
                    context.JsonContext.WritePropertyUtil(w, "creationTime", (obj as BaseEntityData).CreationTimeXml, context);
                }
            }
            // ObsoletionTime is nullable, so unlike creationTimeModel it is omitted for an object
            // that has no obsoletion time.
            if (context.ShouldSerialize("obsoletionTimeModel"))
            {
                if ((obj as BaseEntityData).ObsoletionTime == null)
                {
                }
                else
                {
                    // Now we write it out
                    context.JsonContext.WritePropertyUtil(w, "obsoletionTimeModel", (obj as BaseEntityData).ObsoletionTime, context);
                }
            }
            // String form of the obsoletion time, written only when ObsoletionTimeXml is not null.
            if (context.ShouldSerialize("obsoletionTime"))
            {
                if ((obj as BaseEntityData).ObsoletionTimeXml == null)
                {
                }
                else
                {
                    // Now we write it out
                    context.JsonContext.WritePropertyUtil(w, "obsoletionTime", (obj as BaseEntityData).ObsoletionTimeXml, context);
                }
            }
            // Only the user keys are written here; Deserialize also accepts full createdByModel
            // and obsoletedByModel objects, which this method does not emit.
            if (context.ShouldSerialize("createdBy"))
            {
                if ((obj as BaseEntityData).CreatedByKey == null)
                {
                }
                else
                {
                    // Now we write it out
                    context.JsonContext.WritePropertyUtil(w, "createdBy", (obj as BaseEntityData).CreatedByKey, context);
                }
            }
            if (context.ShouldSerialize("obsoletedBy"))
            {
                if ((obj as BaseEntityData).ObsoletedByKey == null)
                {
                }
                else
                {
                    // Now we write it out
                    context.JsonContext.WritePropertyUtil(w, "obsoletedBy", (obj as BaseEntityData).ObsoletedByKey, context);
                }
            }
            // The id comes last and is written only when Key has a value; an object without a Key
            // produces no id and also never reaches the cache step below.
            if (context.ShouldSerialize("id"))
            {
                if ((obj as TextObservation).Key == null)
                {
                }
                else
                {
                    // Now we write it out
                    context.JsonContext.WritePropertyUtil(w, "id", (obj as TextObservation).Key, context);
                }
            }
            // The cache is updated only when something was loaded above, the object is not in the
            // New load state, and both Key and VersionKey are present, so an added object always
            // carries an identity and a version. If GetService returns null, the ?. skips the Add.
            // Example: a stored observation whose typeConceptModel was force-loaded is added with
            // TypeConcept now filled in.
            if (fireRetrieve && obj.LoadState != LoadState.New && obj.Key.HasValue && obj.VersionKey.HasValue)
            {
                ((IDataCachingService)ApplicationServiceContext.Current.GetService(typeof(IDataCachingService)))?.Add(obj);
            }
        }

        /// <summary>
        /// Deserialize the specified object
        /// </summary>
        public object Deserialize(JsonReader r, Type asType, JsonSerializationContext context)
        {
            // Starts from a new TextObservation; any property the JSON omits, or gives as null,
            // keeps whatever value this constructor leaves.
            TextObservation retVal = new TextObservation();

            int currentDepth = r.Depth;
            // The stop depth is that of the EndObject closing this object. Starting on StartObject,
            // it is the same depth. Starting inside the object (on a $type value handed on by
            // another formatter), it is one level up. Example: a $type value at depth 2 gives 1.
            if (r.TokenType != JsonToken.StartObject)
                currentDepth--;
            // Each pass expects the reader to be on a property name; the value after it is
            // consumed inside the matching branch, so the next Read lands on the next name or on
            // the closing EndObject.
            while (r.Read())
            {
                // Only two kinds of token are accepted at this level. A property name is handled
                // below, and an unknown name is skipped together with its value. The EndObject at
                // the stop depth returns retVal. Any other token throws
                // JsonSerializationException.
                if (r.TokenType == JsonToken.PropertyName)
                {
                    // Names are matched exactly and case-sensitively by string.Equals against the
                    // reader's value, so a name in another case falls through to Skip.
                    if ("id".Equals(r.Value))
                    {
                        // Moves from the property name onto its value token before ReadElementUtil
                        // reads it; every branch below repeats this step except $type, which uses
                        // ReadAsString instead.
                        r.Read();
                        // Each value is read through ReadElementUtil with a child
                        // JsonSerializationContext built from the property name, the shared
                        // JsonContext, retVal and the current context; the result is cast with as,
                        // so a value of another type becomes null.
                        var jvalue = (context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("id", context.JsonContext, retVal, context)) as Guid?);
                        // A null result, whether from a JSON null or from a value of another type,
                        // leaves Key as it was instead of clearing it.
                        if (jvalue != null)
                            (retVal as TextObservation).Key = (Guid?)jvalue;
                    }
                    else if ("obsoletedBy".Equals(r.Value))
                    {
                        r.Read();
                        // obsoletedBy and createdBy carry only user Guids, the same key forms that
                        // Serialize writes.
                        var jvalue = (context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("obsoletedBy", context.JsonContext, retVal, context)) as Guid?);
                        if (jvalue != null)
                            (retVal as TextObservation).ObsoletedByKey = (Guid?)jvalue;
                    }
                    else if ("createdBy".Equals(r.Value))
                    {
                        r.Read();
                        var jvalue = (context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("createdBy", context.JsonContext, retVal, context)) as Guid?);
                        if (jvalue != null)
                            (retVal as TextObservation).CreatedByKey = (Guid?)jvalue;
                    }
                    else if ("obsoletedByModel".Equals(r.Value))
                    {
                        // Full SecurityUser objects are accepted for obsoletedByModel and
                        // createdByModel, although Serialize writes only the key forms of these
                        // users.
                        r.Read();
                        var jvalue = (context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Security.SecurityUser), new JsonSerializationContext("obsoletedByModel", context.JsonContext, retVal, context)) as ObveLor.Core.Model.Security.SecurityUser);
                        if (jvalue != null)
                            (retVal as TextObservation).ObsoletedBy = (ObveLor.Core.Model.Security.SecurityUser)jvalue;
                    }
                    else if ("createdByModel".Equals(r.Value))
                    {
                        r.Read();
                        var jvalue = (context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Security.SecurityUser), new JsonSerializationContext("createdByModel", context.JsonContext, retVal, context)) as ObveLor.Core.Model.Security.SecurityUser);
                        if (jvalue != null)
                            (retVal as TextObservation).CreatedBy = (ObveLor.Core.Model.Security.SecurityUser)jvalue;
                    }
                    else if ("obsoletionTime".Equals(r.Value))
                    {
                        r.Read();
                        // Time strings go to the Xml properties, while obsoletionTimeModel below
                        // sets the DateTimeOffset form directly.
                        var jvalue = (context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("obsoletionTime", context.JsonContext, retVal, context)) as String);
                        if (jvalue != null)
                            (retVal as BaseEntityData).ObsoletionTimeXml = (string)jvalue;
                    }
                    else if ("obsoletionTimeModel".Equals(r.Value))
                    {
                        r.Read();
                        // Read as a nullable DateTimeOffset; a JSON null leaves ObsoletionTime
                        // unchanged rather than setting it to null.
                        var jvalue = (context.JsonContext.ReadElementUtil(r, typeof(Nullable<DateTimeOffset>), new JsonSerializationContext("obsoletionTimeModel", context.JsonContext, retVal, context)) as Nullable<DateTimeOffset>);
                        if (jvalue != null)
                            (retVal as BaseEntityData).ObsoletionTime = (Nullable<DateTimeOffset>)jvalue;
                    }
                    else if ("creationTime".Equals(r.Value))
                    {
                        r.Read();
                        var jvalue = (context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("creationTime", context.JsonContext, retVal, context)) as String);
                        if (jvalue != null)
                            (retVal as BaseEntityData).CreationTimeXml = (string)jvalue;
                    }
                    else if ("creationTimeModel".Equals(r.Value))
                    {
                        r.Read();
                        // The type asked for is DateTimeOffset and the boxed result is unboxed
                        // with as DateTimeOffset?; anything else gives null, and CreationTime
                        // keeps its constructed value.
                        var jvalue = (context.JsonContext.ReadElementUtil(r, typeof(DateTimeOffset), new JsonSerializationContext("creationTimeModel", context.JsonContext, retVal, context)) as DateTimeOffset?);
                        if (jvalue != null)
                            (retVal as BaseEntityData).CreationTime = (DateTimeOffset)jvalue;
                    }
                    else if ("sequence".Equals(r.Value))
                    {
                        r.Read();
                        // sequence is read as decimal?, the type Serialize writes it from.
                        var jvalue = (context.JsonContext.ReadElementUtil(r, typeof(decimal?), new JsonSerializationContext("sequence", context.JsonContext, retVal, context)) as decimal?);
                        if (jvalue != null)
                            (retVal as VersionedEntityData<Act>).VersionSequence = (decimal?)jvalue;
                    }
                    else if ("version".Equals(r.Value))
                    {
                        r.Read();
                        // version and previousVersion are Guids set onto the versioned base, each
                        // only when a value came back.
                        var jvalue = (context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("version", context.JsonContext, retVal, context)) as Guid?);
                        if (jvalue != null)
                            (retVal as VersionedEntityData<Act>).VersionKey = (Guid?)jvalue;
                    }
                    else if ("previousVersion".Equals(r.Value))
                    {
                        r.Read();
                        var jvalue = (context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("previousVersion", context.JsonContext, retVal, context)) as Guid?);
                        if (jvalue != null)
                            (retVal as VersionedEntityData<Act>).PreviousVersionKey = (Guid?)jvalue;
                    }
                    else if ("participation".Equals(r.Value))
                    {
                        r.Read();
                        // Each collection replaces the whole list on retVal; items are not merged
                        // with an existing list, and a JSON null leaves the constructed list as it
                        // was.
                        var jvalue = (context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.Acts.ActParticipation>), new JsonSerializationContext("participation", context.JsonContext, retVal, context)) as List<ObveLor.Core.Model.Acts.ActParticipation>);
                        if (jvalue != null)
                            (retVal as Act).Participations = (List<ObveLor.Core.Model.Acts.ActParticipation>)jvalue;
                    }
                    else if ("protocol".Equals(r.Value))
                    {
                        r.Read();
                        var jvalue = (context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.Acts.ActProtocol>), new JsonSerializationContext("protocol", context.JsonContext, retVal, context)) as List<ObveLor.Core.Model.Acts.ActProtocol>);
                        if (jvalue != null)
                            (retVal as Act).Protocols = (List<ObveLor.Core.Model.Acts.ActProtocol>)jvalue;
                    }
                    else if ("tag".Equals(r.Value))
                    {
                        r.Read();
                        var jvalue = (context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.DataTypes.ActTag>), new JsonSerializationContext("tag", context.JsonContext, retVal, context)) as List<ObveLor.Core.Model.DataTypes.ActTag>);
                        if (jvalue != null)
                            (retVal as Act).Tags = (List<ObveLor.Core.Model.DataTypes.ActTag>)jvalue;
                    }
                    else if ("note".Equals(r.Value))
                    {
                        r.Read();
                        var jvalue = (context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.DataTypes.ActNote>), new JsonSerializationContext("note", context.JsonContext, retVal, context)) as List<ObveLor.Core.Model.DataTypes.ActNote>);
                        if (jvalue != null)
                            (retVal as Act).Notes = (List<ObveLor.Core.Model.DataTypes.ActNote>)jvalue;
                    }
                    else if ("extension".Equals(r.Value))
                    {
                        r.Read();
                        var jvalue = (context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.DataTypes.ActExtension>), new JsonSerializationContext("extension", context.JsonContext, retVal, context)) as List<ObveLor.Core.Model.DataTypes.ActExtension>);
                        if (jvalue != null)
                            (retVal as Act).Extensions = (List<ObveLor.Core.Model.DataTypes.ActExtension>)jvalue;
                    }
                    else if ("policy".Equals(r.Value))
                    {
                        r.Read();
                        // Policies arrive as a list of SecurityPolicyInstance, the same type
                        // Serialize loads and writes under policy.
                        var jvalue = (context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.Security.SecurityPolicyInstance>), new JsonSerializationContext("policy", context.JsonContext, retVal, context)) as List<ObveLor.Core.Model.Security.SecurityPolicyInstance>);
                        if (jvalue != null)
                            (retVal as Act).Policies = (List<ObveLor.Core.Model.Security.SecurityPolicyInstance>)jvalue;
                    }
                    else if ("relationship".Equals(r.Value))
                    {
                        r.Read();
                        var jvalue = (context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.Acts.ActRelationship>), new JsonSerializationContext("relationship", context.JsonContext, retVal, context)) as List<ObveLor.Core.Model.Acts.ActRelationship>);
                        if (jvalue != null)
                            (retVal as Act).Relationships = (List<ObveLor.Core.Model.Acts.ActRelationship>)jvalue;
                    }
                    else if ("identifier".Equals(r.Value))
                    {
                        r.Read();
                        var jvalue = (context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.DataTypes.ActIdentifier>), new JsonSerializationContext("identifier", context.JsonContext, retVal, context)) as List<ObveLor.Core.Model.DataTypes.ActIdentifier>);
                        if (jvalue != null)
                            (retVal as Act).Identifiers = (List<ObveLor.Core.Model.DataTypes.ActIdentifier>)jvalue;
                    }
                    else if ("typeConceptModel".Equals(r.Value))
                    {
                        r.Read();
                        // Concept objects for the five act concept models are each set separately
                        // from their key counterparts below; the JSON may contain either form or
                        // both.
                        var jvalue = (context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new JsonSerializationContext("typeConceptModel", context.JsonContext, retVal, context)) as ObveLor.Core.Model.DataTypes.Concept);
                        if (jvalue != null)
                            (retVal as Act).TypeConcept = (ObveLor.Core.Model.DataTypes.Concept)jvalue;
                    }
                    else if ("statusConceptModel".Equals(r.Value))
                    {
                        r.Read();
                        var jvalue = (context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new JsonSerializationContext("statusConceptModel", context.JsonContext, retVal, context)) as ObveLor.Core.Model.DataTypes.Concept);
                        if (jvalue != null)
                            (retVal as Act).StatusConcept = (ObveLor.Core.Model.DataTypes.Concept)jvalue;
                    }
                    else if ("reasonConceptModel".Equals(r.Value))
                    {
                        r.Read();
                        var jvalue = (context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new JsonSerializationContext("reasonConceptModel", context.JsonContext, retVal, context)) as ObveLor.Core.Model.DataTypes.Concept);
                        if (jvalue != null)
                            (retVal as Act).ReasonConcept = (ObveLor.Core.Model.DataTypes.Concept)jvalue;
                    }
                    else if ("moodConceptModel".Equals(r.Value))
                    {
                        r.Read();
                        var jvalue = (context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new JsonSerializationContext("moodConceptModel", context.JsonContext, retVal, context)) as ObveLor.Core.Model.DataTypes.Concept);
                        if (jvalue != null)
                            (retVal as Act).MoodConcept = (ObveLor.Core.Model.DataTypes.Concept)jvalue;
                    }
                    else if ("classConceptModel".Equals(r.Value))
                    {
                        r.Read();
                        var jvalue = (context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new JsonSerializationContext("classConceptModel", context.JsonContext, retVal, context)) as ObveLor.Core.Model.DataTypes.Concept);
                        if (jvalue != null)
                            (retVal as Act).ClassConcept = (ObveLor.Core.Model.DataTypes.Concept)jvalue;
                    }
                    else if ("typeConcept".Equals(r.Value))
                    {
                        r.Read();
                        // The five concept keys are plain Guids; each replaces the key on retVal
                        // only when a value came back.
                        var jvalue = (context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("typeConcept", context.JsonContext, retVal, context)) as Guid?);
                        if (jvalue != null)
                            (retVal as Act).TypeConceptKey = (Guid?)jvalue;
                    }
                    else if ("statusConcept".Equals(r.Value))
                    {
                        r.Read();
                        var jvalue = (context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("statusConcept", context.JsonContext, retVal, context)) as Guid?);
                        if (jvalue != null)
                            (retVal as Act).StatusConceptKey = (Guid?)jvalue;
                    }
                    else if ("reasonConcept".Equals(r.Value))
                    {
                        r.Read();
                        var jvalue = (context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("reasonConcept", context.JsonContext, retVal, context)) as Guid?);
                        if (jvalue != null)
                            (retVal as Act).ReasonConceptKey = (Guid?)jvalue;
                    }
                    else if ("moodConcept".Equals(r.Value))
                    {
                        r.Read();
                        var jvalue = (context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("moodConcept", context.JsonContext, retVal, context)) as Guid?);
                        if (jvalue != null)
                            (retVal as Act).MoodConceptKey = (Guid?)jvalue;
                    }
                    else if ("classConcept".Equals(r.Value))
                    {
                        r.Read();
                        var jvalue = (context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("classConcept", context.JsonContext, retVal, context)) as Guid?);
                        if (jvalue != null)
                            (retVal as Act).ClassConceptKey = (Guid?)jvalue;
                    }
                    else if ("stopTime".Equals(r.Value))
                    {
                        r.Read();
                        // stopTime, startTime and actTime are read as strings into the Xml
                        // properties, the same forms Serialize writes.
                        var jvalue = (context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("stopTime", context.JsonContext, retVal, context)) as String);
                        if (jvalue != null)
                            (retVal as Act).StopTimeXml = (string)jvalue;
                    }
                    else if ("startTime".Equals(r.Value))
                    {
                        r.Read();
                        var jvalue = (context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("startTime", context.JsonContext, retVal, context)) as String);
                        if (jvalue != null)
                            (retVal as Act).StartTimeXml = (string)jvalue;
                    }
                    else if ("actTime".Equals(r.Value))
                    {
                        r.Read();
                        var jvalue = (context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("actTime", context.JsonContext, retVal, context)) as String);
                        if (jvalue != null)
                            (retVal as Act).ActTimeXml = (string)jvalue;
                    }
                    else if ("templateModel".Equals(r.Value))
                    {
                        r.Read();
                        // A full TemplateDefinition object; the template key is read separately
                        // just below.
                        var jvalue = (context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.TemplateDefinition), new JsonSerializationContext("templateModel", context.JsonContext, retVal, context)) as ObveLor.Core.Model.DataTypes.TemplateDefinition);
                        if (jvalue != null)
                            (retVal as Act).Template = (ObveLor.Core.Model.DataTypes.TemplateDefinition)jvalue;
                    }
                    else if ("template".Equals(r.Value))
                    {
                        r.Read();
                        var jvalue = (context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("template", context.JsonContext, retVal, context)) as Guid?);
                        if (jvalue != null)
                            (retVal as Act).TemplateKey = (Guid?)jvalue;
                    }
                    else if ("isNegated".Equals(r.Value))
                    {
                        r.Read();
                        // isNegated is requested as bool; the boxed value unboxes to bool? and,
                        // when present, is assigned as a plain bool.
                        var jvalue = (context.JsonContext.ReadElementUtil(r, typeof(bool), new JsonSerializationContext("isNegated", context.JsonContext, retVal, context)) as Boolean?);
                        if (jvalue != null)
                            (retVal as Act).IsNegated = (Boolean)jvalue;
                    }
                    else if ("interpretationConceptModel".Equals(r.Value))
                    {
                        r.Read();
                        // The interpretation concept object and its key are read separately, as on
                        // the write side.
                        var jvalue = (context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new JsonSerializationContext("interpretationConceptModel", context.JsonContext, retVal, context)) as ObveLor.Core.Model.DataTypes.Concept);
                        if (jvalue != null)
                            (retVal as Observation).InterpretationConcept = (ObveLor.Core.Model.DataTypes.Concept)jvalue;
                    }
                    else if ("interpretationConcept".Equals(r.Value))
                    {
                        r.Read();
                        var jvalue = (context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("interpretationConcept", context.JsonContext, retVal, context)) as Guid?);
                        if (jvalue != null)
                            (retVal as Observation).InterpretationConceptKey = (Guid?)jvalue;
                    }
                    else if ("value".Equals(r.Value))
                    {
                        r.Read();
                        // The observation's text; retVal is already a TextObservation, so no cast
                        // is needed here.
                        var jvalue = (context.JsonContext.ReadElementUtil(r, typeof(System.String), new JsonSerializationContext("value", context.JsonContext, retVal, context)) as System.String);
                        if (jvalue != null)
                            retVal.Value = (System.String)jvalue;
                    }
                    else if ("valueType".Equals(r.Value))
                    {
                        r.Read();
                        // valueType is a string stored on the Observation base class.
                        var jvalue = (context.JsonContext.ReadElementUtil(r, typeof(String), new JsonSerializationContext("valueType", context.JsonContext, retVal, context)) as System.String);
                        if (jvalue != null)
                            (retVal as Observation).ValueType = (System.String)jvalue;
                    }
                    else if ("$type".Equals(r.Value))
                    {
                        // ReadAsString moves to the $type value and returns it, and the binder
                        // resolves it against the fixed model assembly name given here.
                        var type = this.m_binder.BindToType("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString());
                        // When the hint names TextObservation itself, nothing more happens and the
                        // loop goes on reading properties into retVal.
                        if (type != typeof(TextObservation))
                        {
                            // For another type the reader is still on the $type value inside the
                            // object, and the chosen formatter continues from there; this is the
                            // case the depth adjustment at the top of Deserialize serves. The
                            // result is cast to TextObservation, so the bound type must be one or
                            // the cast throws.
                            var dret = (ObveLor.Core.Model.Acts.TextObservation)context.JsonContext.GetFormatter(type).Deserialize(r, type, context);
                            // CopyObjectData is called on the delegated result with retVal, which
                            // already holds any properties that came before $type in the JSON.
                            dret.CopyObjectData(retVal, true);
                            // The loop stops here and returns the delegated object; retVal itself
                            // is not returned.
                            return dret;
                        }
                    }
                    else
                        r.Skip();
                }
                else if (r.TokenType == JsonToken.EndObject && r.Depth == currentDepth)
                    return retVal;
                else
                    throw new JsonSerializationException("JSON in invalid state");
            }
            // Reached only if the reader runs out of tokens before the closing EndObject; the
            // partly filled object is then returned without an error.
            return retVal;
        }

        /// <summary>
        /// Gets the object from a simple value; this formatter has no simple form
        /// </summary>
        public object FromSimpleValue(object o)
        {
            // This type has no simple form, so every input gives null.
            return null;
        }

        /// <summary>
        /// Gets the simple value of the object; this formatter has no simple form
        /// </summary>
        public object GetSimpleValue(object o)
        {
            // Likewise null for every input, including a TextObservation.
            return null;
        }
    }
}
