/*
 * Converts CodedObservation objects to and from JSON for the view-model JSON layer, one named
 * property at a time. Serialize walks a fixed sequence of properties and asks the serialization
 * context which ones to emit. It writes keys and values that are not null, and for related objects
 * or collections that are missing it may load them on demand, attach them to the object and record
 * misses. Deserialize reads property names in a loop, sends each through a chain of exact name
 * comparisons to the matching setter, and skips names it does not know. When a "$type" names a
 * different type, it hands the rest of the object to that type's formatter. The binder and tracer
 * fields serve both directions, and Serialize may change the object it is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObveLor.Core.Applets.ViewModel.Json;
using ObveLor.Core.Applets.ViewModel;
using Newtonsoft.Json;
using ObveLor.Core.Model;
using ObveLor.Core.Diagnostics;
using ObveLor.Core.Model.Serialization;
using ObveLor.Core.Model.DataTypes;
using ObveLor.Core.Model.Acts;
using ObveLor.Core.Model.Entities;
using ObveLor.Core.Model.Constants;
using ObveLor.Core;
using ObveLor.Core.Services;
using ObveLor.Core.Model.Attributes;

namespace ObveLor.Core.Model.Json.Formatter
{
    /// <summary>
    /// CodedObservation Json Serializer
    /// </summary>
    public class CodedObservationViewModelSerializer : IJsonViewModelTypeFormatter
    {


        /// <summary>
        /// Model Serialization Binder
        /// </summary>
        private ModelSerializationBinder m_binder = new ModelSerializationBinder();

        /// <summary>
        /// Internal trace source
        /// </summary>
        private Tracer m_tracer = Tracer.GetTracer(typeof(CodedObservationViewModelSerializer));

        /// <summary>
        /// Gets handles type.
        /// </summary>
        public Type HandlesType
        {
            // Reports the single concrete type this formatter handles. The "$type" check in
            // Deserialize compares the bound type against this same type to decide whether to keep
            // reading itself or delegate to another formatter.
            get
            {
                // The exact type object is returned, not a base type, so the comparison in
                // Deserialize is an identity test against CodedObservation.
                return typeof(CodedObservation);
            }
        }

        /// <summary>
        /// Serialize the object
        /// </summary>
        public void Serialize(JsonWriter w, IdentifiedData o, JsonSerializationContext context)
        {
            // A null object fails at once, naming the parameter, before anything is written. No
            // partial property output reaches the writer in that case.
            if (o == null)
                throw new ArgumentNullException("o");
            // Holds the cast input. Every later block reads from this instance, and the
            // load-on-demand blocks write fetched concepts, templates and collections back into
            // it, so the caller's object is changed in place.
            CodedObservation data = null;
            JsonSerializationContext nestedContext = null;
            // Becomes true as soon as any block fetches a related object or a non-empty
            // collection. After the id block, the object is offered to the data caching service
            // only if this flag is set, its LoadState is not None and both Key and VersionKey have
            // values.
            Boolean loadedRelated = false;

            // An explicit reference cast throws InvalidCastException when o is neither a
            // CodedObservation nor a type derived from it. The catch turns any such failure into
            // an ArgumentException that names both types.
            try
            {
                // Derived types pass this cast, so a subtype instance is serialized here using
                // only the CodedObservation properties listed below.
                data = (CodedObservation)o;
            }
            catch (Exception e)
            {
                // Logs the full original exception through this class's tracer before throwing.
                // The new ArgumentException is built from a message alone and does not carry the
                // original as its inner exception.
                m_tracer.TraceError("Casting Error: {0}", e);
                // The message reports the runtime type of o and the expected type, which helps a
                // caller spot the wrong formatter being chosen for an object.
                throw new ArgumentException(String.Format("Invalid type {0} provided, expected {1}", o.GetType(), typeof(CodedObservation)));
            }

            // Every block below starts by asking the context whether this JSON name is wanted. A
            // value is written only when it is not null, so an absent value is left out rather
            // than emitted as JSON null. For example, with ValueType null, no "valueType" name
            // appears in the output at all.
            if (context.ShouldSerialize("valueType"))
            {
                // The empty branch is the omit case. Only a string that is not null reaches the
                // writer; an empty string is still written.
                if (data.ValueType == null)
                {
                }
                else
                {
                    // Writing goes through the shared JsonContext rather than straight to w, and
                    // the current context is passed along with the property name and value.
                    context.JsonContext.WritePropertyUtil(w, "valueType", data.ValueType, context);
                }
            }
            // The foreign key of the coded value goes under "value" and the loaded concept under
            // "valueModel". The context selects the two names independently, so a caller may
            // receive either one, both or neither.
            if (context.ShouldSerialize("value"))
            {
                // Copied into a nullable local so the same null test used by the other blocks
                // applies. The value actually written is read again from data.ValueKey.
                Guid? dataValue = data.ValueKey;
                if (dataValue == null)
                {
                }
                else
                {
                    // Written only when ValueKey has a value. An unset key produces no "value"
                    // property, so a reader of this JSON cannot tell an unset key from a filtered
                    // one.
                    context.JsonContext.WritePropertyUtil(w, "value", data.ValueKey, context);
                }
            }
            // Model blocks write the related object itself, not just its key. An object already
            // attached is written as is. When it is null, the context decides whether it should be
            // fetched now.
            if (context.ShouldSerialize("valueModel"))
            {
                // A null Value is the only case in which loading is considered. Loading never
                // replaces an object that is already attached.
                if (data.Value == null)
                {
                    // Loading needs the observation's own Key, because ShouldForceLoad and
                    // RegisterMissTarget identify this object by its Key rather than by the
                    // concept's key. An unsaved observation with no Key never triggers a load and
                    // simply has no valueModel in the output.
                    if (data.Key.HasValue && context.ShouldForceLoad("valueModel", data.Key.Value)) {
                        // The lookup uses the foreign key ValueKey, so the concept fetched is the
                        // one that the "value" property points at.
                        var result = context.JsonContext.LoadRelated<Concept>(data.ValueKey);
                        // A null result, whatever its cause, is treated as not found. The else
                        // branch then records a miss for this property name and this object
                        // instead of writing anything.
                        if(result != null) {
                            // Attaches the loaded concept to the observation, so it stays there
                            // after Serialize returns. A later serialization of the same instance
                            // writes it without another lookup.
                            data.Value = result;
                            // Notes that this call added data to the object, which is one of the
                            // conditions for the cache update at the end of the method.
                            loadedRelated = true;
                            // Written only after a successful load, so a failed load leaves no
                            // valueModel property in the output, not even a null.
                            context.JsonContext.WritePropertyUtil(w, "valueModel", data.Value, context);
                        }
                        else
                            context.RegisterMissTarget("valueModel", data.Key.Value);
                    }
                }
                else
                {
                    // A concept that is already attached is written without consulting
                    // ShouldForceLoad. Force-loading only matters when the model is missing.
                    context.JsonContext.WritePropertyUtil(w, "valueModel", data.Value, context);
                }
            }
            // The interpretation concept key is emitted only when it is set. Its model counterpart
            // below follows the same load-on-demand pattern as valueModel.
            if (context.ShouldSerialize("interpretationConcept"))
            {
                if (data.InterpretationConceptKey == null)
                {
                }
                else
                {
                    // Only the key is written here. The Concept object itself is handled by the
                    // separate interpretationConceptModel name.
                    context.JsonContext.WritePropertyUtil(w, "interpretationConcept", data.InterpretationConceptKey, context);
                }
            }
            // Second model block. Here the string interpretationConceptModel is used for the
            // filter, the force-load question and the miss record, so all three refer to the same
            // entry in the context.
            if (context.ShouldSerialize("interpretationConceptModel"))
            {
                if (data.InterpretationConcept == null)
                {
                    // Same guard as for valueModel. Both a Key on the observation and the
                    // context's consent for this property name are needed before any fetch.
                    if (data.Key.HasValue && context.ShouldForceLoad("interpretationConceptModel", data.Key.Value)) {
                        // Fetches by InterpretationConceptKey. Any null result is handled below as
                        // a miss, and nothing is written for this property.
                        var result = context.JsonContext.LoadRelated<Concept>(data.InterpretationConceptKey);
                        if(result != null) {
                            // Attaches the loaded interpretation concept to the caller's instance
                            // and then writes it, in that order.
                            data.InterpretationConcept = result;
                            loadedRelated = true;
                            context.JsonContext.WritePropertyUtil(w, "interpretationConceptModel", data.InterpretationConcept, context);
                        }
                        else
                            context.RegisterMissTarget("interpretationConceptModel", data.Key.Value);
                    }
                }
                else
                {
                    // An attached interpretation concept is written directly, with no load check
                    // and no miss recording.
                    context.JsonContext.WritePropertyUtil(w, "interpretationConceptModel", data.InterpretationConcept, context);
                }
            }
            // IsNegated is read into a nullable Boolean so that the rule of leaving out null
            // values applies here too. When a value is present, false is written just like true,
            // so false is not treated as absent.
            if (context.ShouldSerialize("isNegated"))
            {
                Boolean? dataValue = data.IsNegated;
                if (dataValue == null)
                {
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "isNegated", data.IsNegated, context);
                }
            }
            // The template key goes under "template". The full TemplateDefinition goes under
            // "templateModel", which follows below.
            if (context.ShouldSerialize("template"))
            {
                if (data.TemplateKey == null)
                {
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "template", data.TemplateKey, context);
                }
            }
            if (context.ShouldSerialize("templateModel"))
            {
                // A missing Template may be loaded the same way as the concept models, but with a
                // different target type.
                if (data.Template == null)
                {
                    // Same guard pattern: both the observation's Key and the context's consent for
                    // templateModel must be present before anything is fetched.
                    if (data.Key.HasValue && context.ShouldForceLoad("templateModel", data.Key.Value)) {
                        // The typed LoadRelated call asks for a TemplateDefinition instead of a
                        // Concept, keyed by TemplateKey.
                        var result = context.JsonContext.LoadRelated<TemplateDefinition>(data.TemplateKey);
                        if(result != null) {
                            // Attaches the loaded template to the observation, which again changes
                            // the caller's instance, and marks that related data was loaded.
                            data.Template = result;
                            loadedRelated = true;
                            context.JsonContext.WritePropertyUtil(w, "templateModel", data.Template, context);
                        }
                        else
                            context.RegisterMissTarget("templateModel", data.Key.Value);
                    }
                }
                else
                {
                    // An attached template is written as it is, whatever ShouldForceLoad would
                    // answer.
                    context.JsonContext.WritePropertyUtil(w, "templateModel", data.Template, context);
                }
            }
            // Act times are emitted through their XML string forms (ActTimeXml, StartTimeXml,
            // StopTimeXml). Deserialize reads the same names back as strings into the same
            // properties, so these fields round-trip as text.
            if (context.ShouldSerialize("actTime"))
            {
                if (data.ActTimeXml == null)
                {
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "actTime", data.ActTimeXml, context);
                }
            }
            // Start of the act's time span, with the same string form and null rule as actTime.
            if (context.ShouldSerialize("startTime"))
            {
                if (data.StartTimeXml == null)
                {
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "startTime", data.StartTimeXml, context);
                }
            }
            // End of the span. A null StopTimeXml leaves stopTime out of the output entirely.
            if (context.ShouldSerialize("stopTime"))
            {
                if (data.StopTimeXml == null)
                {
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "stopTime", data.StopTimeXml, context);
                }
            }
            // The five concept keys (class, mood, reason, status, type) are all written before any
            // of their model forms. In the output, each key therefore comes before the group of
            // loaded concept objects.
            if (context.ShouldSerialize("classConcept"))
            {
                if (data.ClassConceptKey == null)
                {
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "classConcept", data.ClassConceptKey, context);
                }
            }
            // The mood concept key is written only when set. Its model form is handled later, in
            // moodConceptModel.
            if (context.ShouldSerialize("moodConcept"))
            {
                if (data.MoodConceptKey == null)
                {
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "moodConcept", data.MoodConceptKey, context);
                }
            }
            // The reason concept key is written only when it has a value.
            if (context.ShouldSerialize("reasonConcept"))
            {
                if (data.ReasonConceptKey == null)
                {
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "reasonConcept", data.ReasonConceptKey, context);
                }
            }
            // The status concept key follows the same omit-on-null rule.
            if (context.ShouldSerialize("statusConcept"))
            {
                if (data.StatusConceptKey == null)
                {
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "statusConcept", data.StatusConceptKey, context);
                }
            }
            // The type concept key is the last of the five keys; the five model blocks follow it.
            if (context.ShouldSerialize("typeConcept"))
            {
                if (data.TypeConceptKey == null)
                {
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "typeConcept", data.TypeConceptKey, context);
                }
            }
            // Each of the five concept model blocks repeats the valueModel pattern with its own
            // key and property name. Changing how concepts load means changing all five blocks,
            // plus valueModel and interpretationConceptModel.
            if (context.ShouldSerialize("classConceptModel"))
            {
                if (data.ClassConcept == null)
                {
                    // The guard again uses the observation's own Key. A class concept can only be
                    // force-loaded for an observation that already has an identity.
                    if (data.Key.HasValue && context.ShouldForceLoad("classConceptModel", data.Key.Value)) {
                        // ClassConcept is looked up by ClassConceptKey. The string
                        // classConceptModel is used for the filter, the load question and the miss
                        // record alike.
                        var result = context.JsonContext.LoadRelated<Concept>(data.ClassConceptKey);
                        if(result != null) {
                            // Attaches the fetched class concept to the caller's object before
                            // writing it.
                            data.ClassConcept = result;
                            loadedRelated = true;
                            context.JsonContext.WritePropertyUtil(w, "classConceptModel", data.ClassConcept, context);
                        }
                        else
                            context.RegisterMissTarget("classConceptModel", data.Key.Value);
                    }
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "classConceptModel", data.ClassConcept, context);
                }
            }
            if (context.ShouldSerialize("moodConceptModel"))
            {
                if (data.MoodConcept == null)
                {
                    // Mood concept: same guard, with moodConceptModel as the name passed to the
                    // context.
                    if (data.Key.HasValue && context.ShouldForceLoad("moodConceptModel", data.Key.Value)) {
                        // Looked up by MoodConceptKey as a Concept. A null result becomes a
                        // registered miss.
                        var result = context.JsonContext.LoadRelated<Concept>(data.MoodConceptKey);
                        if(result != null) {
                            data.MoodConcept = result;
                            loadedRelated = true;
                            context.JsonContext.WritePropertyUtil(w, "moodConceptModel", data.MoodConcept, context);
                        }
                        else
                            context.RegisterMissTarget("moodConceptModel", data.Key.Value);
                    }
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "moodConceptModel", data.MoodConcept, context);
                }
            }
            if (context.ShouldSerialize("reasonConceptModel"))
            {
                if (data.ReasonConcept == null)
                {
                    // Reason concept: same guard, with reasonConceptModel as the name.
                    if (data.Key.HasValue && context.ShouldForceLoad("reasonConceptModel", data.Key.Value)) {
                        // Fetched by ReasonConceptKey. When found, it is attached to ReasonConcept
                        // and written.
                        var result = context.JsonContext.LoadRelated<Concept>(data.ReasonConceptKey);
                        if(result != null) {
                            data.ReasonConcept = result;
                            loadedRelated = true;
                            context.JsonContext.WritePropertyUtil(w, "reasonConceptModel", data.ReasonConcept, context);
                        }
                        else
                            context.RegisterMissTarget("reasonConceptModel", data.Key.Value);
                    }
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "reasonConceptModel", data.ReasonConcept, context);
                }
            }
            if (context.ShouldSerialize("statusConceptModel"))
            {
                if (data.StatusConcept == null)
                {
                    // Status concept: same guard, with statusConceptModel as the name.
                    if (data.Key.HasValue && context.ShouldForceLoad("statusConceptModel", data.Key.Value)) {
                        // Fetched by StatusConceptKey. A null result registers a miss under
                        // statusConceptModel for this object's Key.
                        var result = context.JsonContext.LoadRelated<Concept>(data.StatusConceptKey);
                        if(result != null) {
                            data.StatusConcept = result;
                            loadedRelated = true;
                            context.JsonContext.WritePropertyUtil(w, "statusConceptModel", data.StatusConcept, context);
                        }
                        else
                            context.RegisterMissTarget("statusConceptModel", data.Key.Value);
                    }
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "statusConceptModel", data.StatusConcept, context);
                }
            }
            if (context.ShouldSerialize("typeConceptModel"))
            {
                if (data.TypeConcept == null)
                {
                    // Type concept: same guard, with typeConceptModel as the name.
                    if (data.Key.HasValue && context.ShouldForceLoad("typeConceptModel", data.Key.Value)) {
                        // Fetched by TypeConceptKey. This is the last of the single-object loads
                        // before the collections.
                        var result = context.JsonContext.LoadRelated<Concept>(data.TypeConceptKey);
                        if(result != null) {
                            data.TypeConcept = result;
                            loadedRelated = true;
                            context.JsonContext.WritePropertyUtil(w, "typeConceptModel", data.TypeConcept, context);
                        }
                        else
                            context.RegisterMissTarget("typeConceptModel", data.Key.Value);
                    }
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "typeConceptModel", data.TypeConcept, context);
                }
            }
            // Collection blocks treat an empty list the same as null, so an object with zero
            // identifiers may still trigger a load. Only a non-empty list is written without
            // loading.
            if (context.ShouldSerialize("identifier"))
            {
                // A null list and an empty list both fall into the load branch. An empty list that
                // is not loaded is therefore never written as an empty array.
                if (data.Identifiers == null || data.Identifiers.Count == 0)
                {
                    // Collections use the same guard as single objects: the observation needs a
                    // Key, and the context must agree to load this property name.
                    if (data.Key.HasValue && context.ShouldForceLoad("identifier", data.Key.Value)) {
                        // LoadCollection is keyed by the observation's own Key, not by a foreign
                        // key. Its items are copied into a new List so that Count can be tested
                        // and the list assigned to Identifiers.
                        var result = new List<ActIdentifier>(context.JsonContext.LoadCollection<ActIdentifier>(data.Key.Value));
                        // Zero items loaded counts as a miss. Nothing is written and a miss is
                        // registered, so this path never emits "identifier" as an empty array.
                        if(result.Count > 0) {
                            // Replaces the null or empty list on the caller's object with the
                            // loaded items.
                            data.Identifiers = result;
                            loadedRelated = true;
                            context.JsonContext.WritePropertyUtil(w, "identifier", data.Identifiers, context);
                        }
                        else
                            context.RegisterMissTarget("identifier", data.Key.Value);
                    }
                }
                else
                {
                    // Identifiers that are already present and non-empty are written without any
                    // load check.
                    context.JsonContext.WritePropertyUtil(w, "identifier", data.Identifiers, context);
                }
            }
            if (context.ShouldSerialize("relationship"))
            {
                // Relationships follow the same rule: null or empty leads to the load branch, and
                // anything else is written directly.
                if (data.Relationships == null || data.Relationships.Count == 0)
                {
                    if (data.Key.HasValue && context.ShouldForceLoad("relationship", data.Key.Value)) {
                        // Relationships, like every collection in this method, are fetched by the
                        // owning observation's Key.
                        var result = new List<ActRelationship>(context.JsonContext.LoadCollection<ActRelationship>(data.Key.Value));
                        if(result.Count > 0) {
                            // The loaded relationships become the object's Relationships list, and
                            // loadedRelated is set.
                            data.Relationships = result;
                            loadedRelated = true;
                            context.JsonContext.WritePropertyUtil(w, "relationship", data.Relationships, context);
                        }
                        else
                            context.RegisterMissTarget("relationship", data.Key.Value);
                    }
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "relationship", data.Relationships, context);
                }
            }
            if (context.ShouldSerialize("policy"))
            {
                // Policies follow the same collection pattern as identifiers.
                if (data.Policies == null || data.Policies.Count == 0)
                {
                    if (data.Key.HasValue && context.ShouldForceLoad("policy", data.Key.Value)) {
                        // Security policy instances live in another namespace and are named by
                        // their full type name. Apart from that, the block is the same as the
                        // other collection blocks.
                        var result = new List<ObveLor.Core.Model.Security.SecurityPolicyInstance>(context.JsonContext.LoadCollection<ObveLor.Core.Model.Security.SecurityPolicyInstance>(data.Key.Value));
                        if(result.Count > 0) {
                            data.Policies = result;
                            loadedRelated = true;
                            context.JsonContext.WritePropertyUtil(w, "policy", data.Policies, context);
                        }
                        else
                            context.RegisterMissTarget("policy", data.Key.Value);
                    }
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "policy", data.Policies, context);
                }
            }
            if (context.ShouldSerialize("extension"))
            {
                // Extensions: an empty or null list may be loaded, and only a non-empty result is
                // written.
                if (data.Extensions == null || data.Extensions.Count == 0)
                {
                    if (data.Key.HasValue && context.ShouldForceLoad("extension", data.Key.Value)) {
                        // Extensions are loaded by the observation's Key and copied into a new
                        // list before the Count test.
                        var result = new List<ActExtension>(context.JsonContext.LoadCollection<ActExtension>(data.Key.Value));
                        if(result.Count > 0) {
                            data.Extensions = result;
                            loadedRelated = true;
                            context.JsonContext.WritePropertyUtil(w, "extension", data.Extensions, context);
                        }
                        else
                            context.RegisterMissTarget("extension", data.Key.Value);
                    }
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "extension", data.Extensions, context);
                }
            }
            if (context.ShouldSerialize("note"))
            {
                // Notes: an empty or null list may be loaded, and only a non-empty result is
                // written.
                if (data.Notes == null || data.Notes.Count == 0)
                {
                    if (data.Key.HasValue && context.ShouldForceLoad("note", data.Key.Value)) {
                        // Notes are loaded and checked the same way; an empty result registers a
                        // miss under "note".
                        var result = new List<ActNote>(context.JsonContext.LoadCollection<ActNote>(data.Key.Value));
                        if(result.Count > 0) {
                            data.Notes = result;
                            loadedRelated = true;
                            context.JsonContext.WritePropertyUtil(w, "note", data.Notes, context);
                        }
                        else
                            context.RegisterMissTarget("note", data.Key.Value);
                    }
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "note", data.Notes, context);
                }
            }
            if (context.ShouldSerialize("tag"))
            {
                if (data.Tags == null || data.Tags.Count == 0)
                {
                    if (data.Key.HasValue && context.ShouldForceLoad("tag", data.Key.Value)) {
                        // Tags are fetched by the observation's Key. An empty result registers a
                        // miss and nothing is written.
                        var result = new List<ActTag>(context.JsonContext.LoadCollection<ActTag>(data.Key.Value));
                        if(result.Count > 0) {
                            data.Tags = result;
                            loadedRelated = true;
                            context.JsonContext.WritePropertyUtil(w, "tag", data.Tags, context);
                        }
                        else
                            context.RegisterMissTarget("tag", data.Key.Value);
                    }
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "tag", data.Tags, context);
                }
            }
            if (context.ShouldSerialize("protocol"))
            {
                if (data.Protocols == null || data.Protocols.Count == 0)
                {
                    if (data.Key.HasValue && context.ShouldForceLoad("protocol", data.Key.Value)) {
                        // Protocols are fetched by the observation's Key. An empty result
                        // registers a miss and nothing is written.
                        var result = new List<ActProtocol>(context.JsonContext.LoadCollection<ActProtocol>(data.Key.Value));
                        if(result.Count > 0) {
                            data.Protocols = result;
                            loadedRelated = true;
                            context.JsonContext.WritePropertyUtil(w, "protocol", data.Protocols, context);
                        }
                        else
                            context.RegisterMissTarget("protocol", data.Key.Value);
                    }
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "protocol", data.Protocols, context);
                }
            }
            if (context.ShouldSerialize("participation"))
            {
                if (data.Participations == null || data.Participations.Count == 0)
                {
                    if (data.Key.HasValue && context.ShouldForceLoad("participation", data.Key.Value)) {
                        // Participations are the last collection. The same load, attach, flag and
                        // write sequence applies here.
                        var result = new List<ActParticipation>(context.JsonContext.LoadCollection<ActParticipation>(data.Key.Value));
                        if(result.Count > 0) {
                            data.Participations = result;
                            loadedRelated = true;
                            context.JsonContext.WritePropertyUtil(w, "participation", data.Participations, context);
                        }
                        else
                            context.RegisterMissTarget("participation", data.Key.Value);
                    }
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "participation", data.Participations, context);
                }
            }
            // Version metadata follows: previous version key, version key and sequence, each left
            // out when null.
            if (context.ShouldSerialize("previousVersion"))
            {
                if (data.PreviousVersionKey == null)
                {
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "previousVersion", data.PreviousVersionKey, context);
                }
            }
            // VersionKey is also one of the two keys required for the cache update at the end of
            // this method.
            if (context.ShouldSerialize("version"))
            {
                if (data.VersionKey == null)
                {
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "version", data.VersionKey, context);
                }
            }
            // VersionSequence is written as stored. Deserialize reads it back as a nullable
            // decimal.
            if (context.ShouldSerialize("sequence"))
            {
                if (data.VersionSequence == null)
                {
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "sequence", data.VersionSequence, context);
                }
            }
            // Creation time can be written twice when both names are requested: the DateTimeOffset
            // under creationTimeModel and the string form under creationTime.
            if (context.ShouldSerialize("creationTimeModel"))
            {
                // Copied into a nullable local so the shared null test applies; the value written
                // comes from data.CreationTime.
                DateTimeOffset? dataValue = data.CreationTime;
                if (dataValue == null)
                {
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "creationTimeModel", data.CreationTime, context);
                }
            }
            if (context.ShouldSerialize("creationTime"))
            {
                if (data.CreationTimeXml == null)
                {
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "creationTime", data.CreationTimeXml, context);
                }
            }
            // Obsoletion time uses the same pair of names: the DateTimeOffset under
            // obsoletionTimeModel and the string form under obsoletionTime.
            if (context.ShouldSerialize("obsoletionTimeModel"))
            {
                if (data.ObsoletionTime == null)
                {
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "obsoletionTimeModel", data.ObsoletionTime, context);
                }
            }
            if (context.ShouldSerialize("obsoletionTime"))
            {
                if (data.ObsoletionTimeXml == null)
                {
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "obsoletionTime", data.ObsoletionTimeXml, context);
                }
            }
            // Only the key of the creating user is written here, under createdBy.
            if (context.ShouldSerialize("createdBy"))
            {
                if (data.CreatedByKey == null)
                {
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "createdBy", data.CreatedByKey, context);
                }
            }
            // Only the key of the obsoleting user is written, under obsoletedBy.
            if (context.ShouldSerialize("obsoletedBy"))
            {
                if (data.ObsoletedByKey == null)
                {
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "obsoletedBy", data.ObsoletedByKey, context);
                }
            }
            // The identifier is written last, so id comes after every other property in the
            // output. Right after this block, the object is added to the data caching service when
            // the conditions on loadedRelated, LoadState, Key and VersionKey hold. If the service
            // lookup yields null, the null-conditional call skips the add.
            if (context.ShouldSerialize("id"))
            {
                Guid? dataValue = data.Key;
                if (dataValue == null)
                {
                }
                else
                {
                    // The Key written here is the same one used above to key every load request
                    // and miss record.
                    context.JsonContext.WritePropertyUtil(w, "id", data.Key, context);
                }
            }

            // Add to cache?
            if (loadedRelated && data.LoadState != LoadState.None && data.Key.HasValue && data.VersionKey.HasValue)
                ((IDataCachingService)ApplicationServiceContext.Current.GetService(typeof(IDataCachingService)))?.Add(data);
        }

        /// <summary>
        /// De-serialize the object
        /// </summary>
        public object Deserialize(JsonReader r, Type asType, JsonSerializationContext context)
        {

            // Starts from a new, empty observation. A property is set only when its JSON value
            // reads back as not null, so absent or null properties keep the constructor's
            // defaults.
            CodedObservation retVal = new CodedObservation();

            // Records the depth of the object being read, so the loop can recognise this object's
            // own closing brace among any nested ones.
            int firstDepth = r.Depth;
            // On the StartObject token, the depth equals that of the matching EndObject. When the
            // parent already consumed StartObject, the reader sits one level deeper, so one is
            // subtracted. For a root object, StartObject and EndObject are at depth 0 and its
            // property names at depth 1, which gives firstDepth 0 either way.
            if (r.TokenType != JsonToken.StartObject)// already read by parent
                firstDepth -= 1;
            // Reads token by token. Each iteration should land on a property name or on this
            // object's closing brace, because every handled property consumes its value before the
            // next Read. Any other token causes a JsonSerializationException, and the EndObject at
            // firstDepth returns the object.
            while (r.Read())
            {
                // Property names are matched by a chain of exact, case-sensitive comparisons. The
                // first match reads the value and the rest of the chain is skipped. A name that
                // matches nothing reaches r.Skip, which moves past that property's value,
                // including any nested object or array.
                if (r.TokenType == JsonToken.PropertyName)
                {
                    // The id branch sits at the head of the chain, so a plain id is found with the
                    // fewest comparisons.
                    if ("id".Equals(r.Value))
                    {
                        // Moves from the property name onto its value, so ReadElementUtil starts
                        // on the value token.
                        r.Read();
                        // Each read gets a new context built from the property name, the shared
                        // JsonContext, the object under construction and the caller's context.
                        var result = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("id", context.JsonContext, retVal, context));
                        // A null result leaves Key as it was instead of overwriting it with null.
                        if (result != null)
                        {
                            retVal.Key = (Guid?)result;
                        }
                    }
                    else
                    {
                        // Key of the obsoleting user, read as a nullable Guid.
                        if ("obsoletedBy".Equals(r.Value))
                        {
                            r.Read();
                            var result = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("obsoletedBy", context.JsonContext, retVal, context));
                            if (result != null)
                            {
                                retVal.ObsoletedByKey = (Guid?)result;
                            }
                        }
                        else
                        {
                            // Key of the creating user, read as a nullable Guid.
                            if ("createdBy".Equals(r.Value))
                            {
                                r.Read();
                                var result = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("createdBy", context.JsonContext, retVal, context));
                                if (result != null)
                                {
                                    retVal.CreatedByKey = (Guid?)result;
                                }
                            }
                            else
                            {
                                // obsoletedByModel and createdByModel are accepted as SecurityUser
                                // objects and attached to ObsoletedBy and CreatedBy.
                                if ("obsoletedByModel".Equals(r.Value))
                                {
                                    r.Read();
                                    var result = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Security.SecurityUser), new JsonSerializationContext("obsoletedByModel", context.JsonContext, retVal, context));
                                    if (result != null)
                                    {
                                        retVal.ObsoletedBy = (ObveLor.Core.Model.Security.SecurityUser)result;
                                    }
                                }
                                else
                                {
                                    if ("createdByModel".Equals(r.Value))
                                    {
                                        r.Read();
                                        var result = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Security.SecurityUser), new JsonSerializationContext("createdByModel", context.JsonContext, retVal, context));
                                        if (result != null)
                                        {
                                            retVal.CreatedBy = (ObveLor.Core.Model.Security.SecurityUser)result;
                                        }
                                    }
                                    else
                                    {
                                        // The obsoletion time string goes into ObsoletionTimeXml,
                                        // matching what Serialize writes under obsoletionTime.
                                        if ("obsoletionTime".Equals(r.Value))
                                        {
                                            r.Read();
                                            var result = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("obsoletionTime", context.JsonContext, retVal, context));
                                            if (result != null)
                                            {
                                                retVal.ObsoletionTimeXml = (string)result;
                                            }
                                        }
                                        else
                                        {
                                            // The DateTimeOffset form goes into ObsoletionTime, as
                                            // a nullable value.
                                            if ("obsoletionTimeModel".Equals(r.Value))
                                            {
                                                r.Read();
                                                var result = context.JsonContext.ReadElementUtil(r, typeof(DateTimeOffset?), new JsonSerializationContext("obsoletionTimeModel", context.JsonContext, retVal, context));
                                                if (result != null)
                                                {
                                                    retVal.ObsoletionTime = (DateTimeOffset?)result;
                                                }
                                            }
                                            else
                                            {
                                                // The creation time string goes into
                                                // CreationTimeXml.
                                                if ("creationTime".Equals(r.Value))
                                                {
                                                    r.Read();
                                                    var result = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("creationTime", context.JsonContext, retVal, context));
                                                    if (result != null)
                                                    {
                                                        retVal.CreationTimeXml = (string)result;
                                                    }
                                                }
                                                else
                                                {
                                                    if ("creationTimeModel".Equals(r.Value))
                                                    {
                                                        r.Read();
                                                        // Requested as a non-nullable DateTimeOffset and
                                                        // unboxed, so only a result that is not null is
                                                        // assigned to CreationTime.
                                                        var result = context.JsonContext.ReadElementUtil(r, typeof(DateTimeOffset), new JsonSerializationContext("creationTimeModel", context.JsonContext, retVal, context));
                                                        if (result != null)
                                                        {
                                                            retVal.CreationTime = (DateTimeOffset)result;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if ("sequence".Equals(r.Value))
                                                        {
                                                            r.Read();
                                                            // The version sequence is read as a nullable
                                                            // decimal, whatever numeric form the JSON uses.
                                                            var result = context.JsonContext.ReadElementUtil(r, typeof(decimal?), new JsonSerializationContext("sequence", context.JsonContext, retVal, context));
                                                            if (result != null)
                                                            {
                                                                retVal.VersionSequence = (decimal?)result;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if ("version".Equals(r.Value))
                                                            {
                                                                r.Read();
                                                                // The version key is one of the two keys that
                                                                // Serialize checks before caching.
                                                                var result = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("version", context.JsonContext, retVal, context));
                                                                if (result != null)
                                                                {
                                                                    retVal.VersionKey = (Guid?)result;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                if ("previousVersion".Equals(r.Value))
                                                                {
                                                                    r.Read();
                                                                    // The previous version key, read as a nullable Guid.
                                                                    var result = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("previousVersion", context.JsonContext, retVal, context));
                                                                    if (result != null)
                                                                    {
                                                                        retVal.PreviousVersionKey = (Guid?)result;
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    if ("participation".Equals(r.Value))
                                                                    {
                                                                        r.Read();
                                                                        // Collections are read as whole List instances and
                                                                        // replace the property. A JSON array becomes the new
                                                                        // list and is not merged with any items already
                                                                        // there.
                                                                        var result = context.JsonContext.ReadElementUtil(r, typeof(List<ActParticipation>), new JsonSerializationContext("participation", context.JsonContext, retVal, context));
                                                                        if (result != null)
                                                                        {
                                                                            retVal.Participations = (List<ActParticipation>)result;
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        if ("protocol".Equals(r.Value))
                                                                        {
                                                                            r.Read();
                                                                            // Protocols: the list read here replaces Protocols
                                                                            // whenever the result is not null.
                                                                            var result = context.JsonContext.ReadElementUtil(r, typeof(List<ActProtocol>), new JsonSerializationContext("protocol", context.JsonContext, retVal, context));
                                                                            if (result != null)
                                                                            {
                                                                                retVal.Protocols = (List<ActProtocol>)result;
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            if ("tag".Equals(r.Value))
                                                                            {
                                                                                r.Read();
                                                                                // Tags: the list read here replaces Tags.
                                                                                var result = context.JsonContext.ReadElementUtil(r, typeof(List<ActTag>), new JsonSerializationContext("tag", context.JsonContext, retVal, context));
                                                                                if (result != null)
                                                                                {
                                                                                    retVal.Tags = (List<ActTag>)result;
                                                                                }
                                                                            }
                                                                            else
                                                                            {
                                                                                if ("note".Equals(r.Value))
                                                                                {
                                                                                    r.Read();
                                                                                    // Notes: the list read here replaces Notes.
                                                                                    var result = context.JsonContext.ReadElementUtil(r, typeof(List<ActNote>), new JsonSerializationContext("note", context.JsonContext, retVal, context));
                                                                                    if (result != null)
                                                                                    {
                                                                                        retVal.Notes = (List<ActNote>)result;
                                                                                    }
                                                                                }
                                                                                else
                                                                                {
                                                                                    if ("extension".Equals(r.Value))
                                                                                    {
                                                                                        r.Read();
                                                                                        // Extensions: the list read here replaces
                                                                                        // Extensions.
                                                                                        var result = context.JsonContext.ReadElementUtil(r, typeof(List<ActExtension>), new JsonSerializationContext("extension", context.JsonContext, retVal, context));
                                                                                        if (result != null)
                                                                                        {
                                                                                            retVal.Extensions = (List<ActExtension>)result;
                                                                                        }
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        if ("policy".Equals(r.Value))
                                                                                        {
                                                                                            r.Read();
                                                                                            // Security policies are read as a list of the fully
                                                                                            // named SecurityPolicyInstance type.
                                                                                            var result = context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.Security.SecurityPolicyInstance>), new JsonSerializationContext("policy", context.JsonContext, retVal, context));
                                                                                            if (result != null)
                                                                                            {
                                                                                                retVal.Policies = (List<ObveLor.Core.Model.Security.SecurityPolicyInstance>)result;
                                                                                            }
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            if ("relationship".Equals(r.Value))
                                                                                            {
                                                                                                r.Read();
                                                                                                // Relationships: the list read here replaces
                                                                                                // Relationships.
                                                                                                var result = context.JsonContext.ReadElementUtil(r, typeof(List<ActRelationship>), new JsonSerializationContext("relationship", context.JsonContext, retVal, context));
                                                                                                if (result != null)
                                                                                                {
                                                                                                    retVal.Relationships = (List<ActRelationship>)result;
                                                                                                }
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                if ("identifier".Equals(r.Value))
                                                                                                {
                                                                                                    r.Read();
                                                                                                    // Identifiers: the list read here replaces
                                                                                                    // Identifiers. It is the last collection in the
                                                                                                    // chain.
                                                                                                    var result = context.JsonContext.ReadElementUtil(r, typeof(List<ActIdentifier>), new JsonSerializationContext("identifier", context.JsonContext, retVal, context));
                                                                                                    if (result != null)
                                                                                                    {
                                                                                                        retVal.Identifiers = (List<ActIdentifier>)result;
                                                                                                    }
                                                                                                }
                                                                                                else
                                                                                                {
                                                                                                    if ("typeConceptModel".Equals(r.Value))
                                                                                                    {
                                                                                                        r.Read();
                                                                                                        // Concept model branches read a full Concept and
                                                                                                        // attach it. The matching key property is not
                                                                                                        // derived from it here.
                                                                                                        var result = context.JsonContext.ReadElementUtil(r, typeof(Concept), new JsonSerializationContext("typeConceptModel", context.JsonContext, retVal, context));
                                                                                                        if (result != null)
                                                                                                        {
                                                                                                            retVal.TypeConcept = (Concept)result;
                                                                                                        }
                                                                                                    }
                                                                                                    else
                                                                                                    {
                                                                                                        if ("statusConceptModel".Equals(r.Value))
                                                                                                        {
                                                                                                            r.Read();
                                                                                                            // The status concept model is attached to
                                                                                                            // StatusConcept.
                                                                                                            var result = context.JsonContext.ReadElementUtil(r, typeof(Concept), new JsonSerializationContext("statusConceptModel", context.JsonContext, retVal, context));
                                                                                                            if (result != null)
                                                                                                            {
                                                                                                                retVal.StatusConcept = (Concept)result;
                                                                                                            }
                                                                                                        }
                                                                                                        else
                                                                                                        {
                                                                                                            if ("reasonConceptModel".Equals(r.Value))
                                                                                                            {
                                                                                                                r.Read();
                                                                                                                // The reason concept model is attached to
                                                                                                                // ReasonConcept.
                                                                                                                var result = context.JsonContext.ReadElementUtil(r, typeof(Concept), new JsonSerializationContext("reasonConceptModel", context.JsonContext, retVal, context));
                                                                                                                if (result != null)
                                                                                                                {
                                                                                                                    retVal.ReasonConcept = (Concept)result;
                                                                                                                }
                                                                                                            }
                                                                                                            else
                                                                                                            {
                                                                                                                if ("moodConceptModel".Equals(r.Value))
                                                                                                                {
                                                                                                                    r.Read();
                                                                                                                    // The mood concept model is attached to MoodConcept.
                                                                                                                    var result = context.JsonContext.ReadElementUtil(r, typeof(Concept), new JsonSerializationContext("moodConceptModel", context.JsonContext, retVal, context));
                                                                                                                    if (result != null)
                                                                                                                    {
                                                                                                                        retVal.MoodConcept = (Concept)result;
                                                                                                                    }
                                                                                                                }
                                                                                                                else
                                                                                                                {
                                                                                                                    if ("classConceptModel".Equals(r.Value))
                                                                                                                    {
                                                                                                                        r.Read();
                                                                                                                        // The class concept model is attached to
                                                                                                                        // ClassConcept.
                                                                                                                        var result = context.JsonContext.ReadElementUtil(r, typeof(Concept), new JsonSerializationContext("classConceptModel", context.JsonContext, retVal, context));
                                                                                                                        if (result != null)
                                                                                                                        {
                                                                                                                            retVal.ClassConcept = (Concept)result;
                                                                                                                        }
                                                                                                                    }
                                                                                                                    else
                                                                                                                    {
                                                                                                                        if ("typeConcept".Equals(r.Value))
                                                                                                                        {
                                                                                                                            r.Read();
                                                                                                                            // Concept keys are read as nullable Guids, one
                                                                                                                            // branch per key name, in the reverse of the order
                                                                                                                            // Serialize writes them.
                                                                                                                            var result = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("typeConcept", context.JsonContext, retVal, context));
                                                                                                                            if (result != null)
                                                                                                                            {
                                                                                                                                retVal.TypeConceptKey = (Guid?)result;
                                                                                                                            }
                                                                                                                        }
                                                                                                                        else
                                                                                                                        {
                                                                                                                            if ("statusConcept".Equals(r.Value))
                                                                                                                            {
                                                                                                                                r.Read();
                                                                                                                                var result = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("statusConcept", context.JsonContext, retVal, context));
                                                                                                                                if (result != null)
                                                                                                                                {
                                                                                                                                    retVal.StatusConceptKey = (Guid?)result;
                                                                                                                                }
                                                                                                                            }
                                                                                                                            else
                                                                                                                            {
                                                                                                                                if ("reasonConcept".Equals(r.Value))
                                                                                                                                {
                                                                                                                                    r.Read();
                                                                                                                                    var result = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("reasonConcept", context.JsonContext, retVal, context));
                                                                                                                                    if (result != null)
                                                                                                                                    {
                                                                                                                                        retVal.ReasonConceptKey = (Guid?)result;
                                                                                                                                    }
                                                                                                                                }
                                                                                                                                else
                                                                                                                                {
                                                                                                                                    if ("moodConcept".Equals(r.Value))
                                                                                                                                    {
                                                                                                                                        r.Read();
                                                                                                                                        var result = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("moodConcept", context.JsonContext, retVal, context));
                                                                                                                                        if (result != null)
                                                                                                                                        {
                                                                                                                                            retVal.MoodConceptKey = (Guid?)result;
                                                                                                                                        }
                                                                                                                                    }
                                                                                                                                    else
                                                                                                                                    {
                                                                                                                                        if ("classConcept".Equals(r.Value))
                                                                                                                                        {
                                                                                                                                            r.Read();
                                                                                                                                            // The class concept key is the last of the five key
                                                                                                                                            // branches.
                                                                                                                                            var result = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("classConcept", context.JsonContext, retVal, context));
                                                                                                                                            if (result != null)
                                                                                                                                            {
                                                                                                                                                retVal.ClassConceptKey = (Guid?)result;
                                                                                                                                            }
                                                                                                                                        }
                                                                                                                                        else
                                                                                                                                        {
                                                                                                                                            if ("stopTime".Equals(r.Value))
                                                                                                                                            {
                                                                                                                                                r.Read();
                                                                                                                                                // Act time strings are assigned straight to the XML
                                                                                                                                                // properties, matching the names Serialize writes.
                                                                                                                                                var result = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("stopTime", context.JsonContext, retVal, context));
                                                                                                                                                if (result != null)
                                                                                                                                                {
                                                                                                                                                    retVal.StopTimeXml = (string)result;
                                                                                                                                                }
                                                                                                                                            }
                                                                                                                                            else
                                                                                                                                            {
                                                                                                                                                if ("startTime".Equals(r.Value))
                                                                                                                                                {
                                                                                                                                                    r.Read();
                                                                                                                                                    var result = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("startTime", context.JsonContext, retVal, context));
                                                                                                                                                    if (result != null)
                                                                                                                                                    {
                                                                                                                                                        retVal.StartTimeXml = (string)result;
                                                                                                                                                    }
                                                                                                                                                }
                                                                                                                                                else
                                                                                                                                                {
                                                                                                                                                    if ("actTime".Equals(r.Value))
                                                                                                                                                    {
                                                                                                                                                        r.Read();
                                                                                                                                                        // actTime goes into ActTimeXml.
                                                                                                                                                        var result = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("actTime", context.JsonContext, retVal, context));
                                                                                                                                                        if (result != null)
                                                                                                                                                        {
                                                                                                                                                            retVal.ActTimeXml = (string)result;
                                                                                                                                                        }
                                                                                                                                                    }
                                                                                                                                                    else
                                                                                                                                                    {
                                                                                                                                                        if ("templateModel".Equals(r.Value))
                                                                                                                                                        {
                                                                                                                                                            r.Read();
                                                                                                                                                            // The template model is read as a TemplateDefinition
                                                                                                                                                            // and attached to Template.
                                                                                                                                                            var result = context.JsonContext.ReadElementUtil(r, typeof(TemplateDefinition), new JsonSerializationContext("templateModel", context.JsonContext, retVal, context));
                                                                                                                                                            if (result != null)
                                                                                                                                                            {
                                                                                                                                                                retVal.Template = (TemplateDefinition)result;
                                                                                                                                                            }
                                                                                                                                                        }
                                                                                                                                                        else
                                                                                                                                                        {
                                                                                                                                                            if ("template".Equals(r.Value))
                                                                                                                                                            {
                                                                                                                                                                r.Read();
                                                                                                                                                                // The template key, read as a nullable Guid.
                                                                                                                                                                var result = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("template", context.JsonContext, retVal, context));
                                                                                                                                                                if (result != null)
                                                                                                                                                                {
                                                                                                                                                                    retVal.TemplateKey = (Guid?)result;
                                                                                                                                                                }
                                                                                                                                                            }
                                                                                                                                                            else
                                                                                                                                                            {
                                                                                                                                                                if ("isNegated".Equals(r.Value))
                                                                                                                                                                {
                                                                                                                                                                    r.Read();
                                                                                                                                                                    // Requested as a non-nullable Boolean. A result that
                                                                                                                                                                    // is not null is unboxed and assigned, so JSON false
                                                                                                                                                                    // is kept as false.
                                                                                                                                                                    var result = context.JsonContext.ReadElementUtil(r, typeof(Boolean), new JsonSerializationContext("isNegated", context.JsonContext, retVal, context));
                                                                                                                                                                    if (result != null)
                                                                                                                                                                    {
                                                                                                                                                                        retVal.IsNegated = (Boolean)result;
                                                                                                                                                                    }
                                                                                                                                                                }
                                                                                                                                                                else
                                                                                                                                                                {
                                                                                                                                                                    if ("interpretationConceptModel".Equals(r.Value))
                                                                                                                                                                    {
                                                                                                                                                                        r.Read();
                                                                                                                                                                        // The interpretation concept model is attached to
                                                                                                                                                                        // InterpretationConcept.
                                                                                                                                                                        var result = context.JsonContext.ReadElementUtil(r, typeof(Concept), new JsonSerializationContext("interpretationConceptModel", context.JsonContext, retVal, context));
                                                                                                                                                                        if (result != null)
                                                                                                                                                                        {
                                                                                                                                                                            retVal.InterpretationConcept = (Concept)result;
                                                                                                                                                                        }
                                                                                                                                                                    }
                                                                                                                                                                    else
                                                                                                                                                                    {
                                                                                                                                                                        if ("interpretationConcept".Equals(r.Value))
                                                                                                                                                                        {
                                                                                                                                                                            r.Read();
                                                                                                                                                                            // The interpretation concept key, read as a nullable
                                                                                                                                                                            // Guid.
                                                                                                                                                                            var result = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("interpretationConcept", context.JsonContext, retVal, context));
                                                                                                                                                                            if (result != null)
                                                                                                                                                                            {
                                                                                                                                                                                retVal.InterpretationConceptKey = (Guid?)result;
                                                                                                                                                                            }
                                                                                                                                                                        }
                                                                                                                                                                        else
                                                                                                                                                                        {
                                                                                                                                                                            if ("valueModel".Equals(r.Value))
                                                                                                                                                                            {
                                                                                                                                                                                r.Read();
                                                                                                                                                                                // The coded value's concept object is attached to
                                                                                                                                                                                // Value.
                                                                                                                                                                                var result = context.JsonContext.ReadElementUtil(r, typeof(Concept), new JsonSerializationContext("valueModel", context.JsonContext, retVal, context));
                                                                                                                                                                                if (result != null)
                                                                                                                                                                                {
                                                                                                                                                                                    retVal.Value = (Concept)result;
                                                                                                                                                                                }
                                                                                                                                                                            }
                                                                                                                                                                            else
                                                                                                                                                                            {
                                                                                                                                                                                if ("value".Equals(r.Value))
                                                                                                                                                                                {
                                                                                                                                                                                    r.Read();
                                                                                                                                                                                    var result = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("value", context.JsonContext, retVal, context));
                                                                                                                                                                                    if (result != null)
                                                                                                                                                                                    {
                                                                                                                                                                                        // Requested as Guid? but unboxed as Guid. A nullable
                                                                                                                                                                                        // that holds a value boxes as a plain Guid, so the
                                                                                                                                                                                        // unboxing succeeds and the value is then assigned
                                                                                                                                                                                        // to ValueKey.
                                                                                                                                                                                        retVal.ValueKey = (Guid)result;
                                                                                                                                                                                    }
                                                                                                                                                                                }
                                                                                                                                                                                else
                                                                                                                                                                                {
                                                                                                                                                                                    if ("valueType".Equals(r.Value))
                                                                                                                                                                                    {
                                                                                                                                                                                        r.Read();
                                                                                                                                                                                        // The valueType string is stored as it is read, with
                                                                                                                                                                                        // no check against this type.
                                                                                                                                                                                        var result = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("valueType", context.JsonContext, retVal, context));
                                                                                                                                                                                        if (result != null)
                                                                                                                                                                                        {
                                                                                                                                                                                            retVal.ValueType = (string)result;
                                                                                                                                                                                        }
                                                                                                                                                                                    }
                                                                                                                                                                                    else
                                                                                                                                                                                    {
                                                                                                                                                                                        // The only branch that does not call r.Read first.
                                                                                                                                                                                        // ReadAsString itself moves onto the type name value
                                                                                                                                                                                        // and returns it as text.
                                                                                                                                                                                        if ("$type".Equals(r.Value))
                                                                                                                                                                                        {
                                                                                                                                                                                            // The binder resolves the name read from the JSON
                                                                                                                                                                                            // together with a fixed assembly string. Which type
                                                                                                                                                                                            // comes back depends on ModelSerializationBinder.
                                                                                                                                                                                            var asTypeTypeField = m_binder.BindToType("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString());
                                                                                                                                                                                            // When the bound type is exactly CodedObservation,
                                                                                                                                                                                            // nothing more happens and the loop goes on to the
                                                                                                                                                                                            // next property.
                                                                                                                                                                                            if (asTypeTypeField != typeof(CodedObservation))
                                                                                                                                                                                            {
                                                                                                                                                                                                // Otherwise the reader, now just past the $type
                                                                                                                                                                                                // value, goes to the formatter for the bound type,
                                                                                                                                                                                                // which reads the rest of this JSON object with the
                                                                                                                                                                                                // caller's context. Its result is cast to
                                                                                                                                                                                                // CodedObservation, so the bound type must be this
                                                                                                                                                                                                // type or derive from it.
                                                                                                                                                                                                var objResult = (CodedObservation)context.JsonContext.GetFormatter(asTypeTypeField).Deserialize(r, asTypeTypeField, context);
                                                                                                                                                                                                // Gives CopyObjectData both the delegated result and
                                                                                                                                                                                                // retVal, which holds any properties read before
                                                                                                                                                                                                // $type, with the flag set to true.
                                                                                                                                                                                                ExtensionMethods.CopyObjectData(objResult, retVal, true);
                                                                                                                                                                                                // Returns the delegated instance at once, ending
                                                                                                                                                                                                // this loop; retVal itself is not returned in this
                                                                                                                                                                                                // case.
                                                                                                                                                                                                return objResult;
                                                                                                                                                                                            }
                                                                                                                                                                                        }
                                                                                                                                                                                        else r.Skip();
                                                                                                                                                                                    }
                                                                                                                                                                                }
                                                                                                                                                                            }
                                                                                                                                                                        }
                                                                                                                                                                    }
                                                                                                                                                                }
                                                                                                                                                            }
                                                                                                                                                        }
                                                                                                                                                    }
                                                                                                                                                }
                                                                                                                                            }
                                                                                                                                        }
                                                                                                                                    }
                                                                                                                                }
                                                                                                                            }
                                                                                                                        }
                                                                                                                    }
                                                                                                                }
                                                                                                            }
                                                                                                        }
                                                                                                    }
                                                                                                }
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else if (r.TokenType == JsonToken.EndObject && r.Depth == firstDepth) //0 props
                    return retVal;
                else
                    throw new JsonSerializationException("JSON in invalid state");
            }
            // Reached only when the reader runs out of tokens before this object's closing brace.
            // Whatever has been filled in so far is returned.
            return retVal;
        }

		/// <summary>
		/// From simple value.
		/// </summary>
		/// <returns>The simple value.</returns>
		/// <param name="o">O.</param>
		public object FromSimpleValue(object o)
		{
			// Returns null for any argument, so this type has no conversion from a simple value.
			return null;

		}

		/// <summary>
		/// Gets the simple value.
		/// </summary>
		/// <returns>The simple value.</returns>
		/// <param name="o">O.</param>
		public object GetSimpleValue(object o)
		{
			// Returns null for every object, so no simple-value form of a CodedObservation is
			// produced.
			return null;
		}
    }
}
