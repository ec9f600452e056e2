/*
 * Converts an Observation to and from JSON, one named property at a time, through the shared
 * JsonSerializationContext. Serialize asks the context whether to emit each property. It writes
 * keys and values directly. It can fetch missing related objects or collections when the context
 * asks it to force-load them, and stores them back on the observation. If anything was fetched
 * that way, the enriched observation is added to the data cache at the end. Deserialize walks the
 * reader's tokens until the closing brace of its own object and fills a new Observation. A "$type"
 * property can hand the rest of the object to another formatter.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using ObveLor.Core.Applets.ViewModel.Json;
using ObveLor.Core.Model.Acts;
using ObveLor.Core.Diagnostics;
using ObveLor.Core.Model.Serialization;
using ObveLor.Core.Applets.ViewModel;
using ObveLor.Core.Model.Query;
using ObveLor.Core.Applets.ViewModel.Description;
using ObveLor.Core.Model.Collection;
using ObveLor.Core.Services;

namespace ObveLor.Core.Model.Json.Formatter
{
    /// <summary>
    /// View model serializer.
    /// </summary>
    /// 
    public class ObservationViewModelSerializer : IJsonViewModelTypeFormatter {

 		/// <summary>
		/// Gets the handles type.
		/// </summary>
		/// <value>The handles type.</value>
		public Type HandlesType
		{
            // Reports Observation as the type this formatter covers; Serialize and Deserialize
            // both cast to Observation.
            get { return typeof(Observation); }
		}
		/// <summary>
		/// Writes the specified object to the stream
		/// </summary>
		/// <param name="w">The JSON text writer.</param>
		/// <param name="o">The object to be written.</param>
		/// <param name="context">The json serialization context.</param>
		/// <exception cref="System.ArgumentNullException">Thrown if o is null.</exception>
		/// <exception cref="ArgumentException">Thrown if o is not an Observation object.</exception>
		public void Serialize(JsonWriter w, IdentifiedData o, JsonSerializationContext context)
		{
            // Checked before the cast so a null argument fails with ArgumentNullException instead
            // of reaching the cast and being reported as a wrong type.
            if (o == null) throw new ArgumentNullException(nameof(o));

            // obj is filled by the cast below; it stays null only on the failing path, which
            // throws.
            Observation obj = null;
            // Set to true whenever a related object or collection is loaded during this call; the
            // cache step at the end runs only when it is true.
            bool fetchFast = false;
            try
            {
                // An explicit cast from IdentifiedData throws InvalidCastException for any object
                // that is not an Observation or a subtype, which the catch below turns into an
                // ArgumentException.
                obj  = (Observation)o;
            }
            catch(Exception e)
            {
                // The cast failure is traced before the ArgumentException is thrown, so the cause
                // still reaches the trace log.
                m_tracer.TraceError(string.Format("Casting Error: {0}", e));
                // The message names both the actual runtime type and the expected Observation
                // type.
                throw new ArgumentException(String.Format("Invalid type {0} provided, expected {1}", o.GetType(), typeof(Observation)));
            }
			 //Write property interpretationConcept
			if(context.ShouldSerialize("interpretationConcept"))
			{
			 // Pattern for key-only properties: a property is written only when the context allows
			 // it and the nullable key has a value, so an absent key produces no JSON property at
			 // all, not a null.
			 if (!obj.InterpretationConceptKey.HasValue)
			 {
			 } else
			 {
				context.JsonContext.WritePropertyUtil(w, "interpretationConcept", obj.InterpretationConceptKey, context, false);
			 }
			}
			 //Write property valueType
			if(context.ShouldSerialize("valueType"))
			{
			 // valueType is a string, so the presence check is a null test rather than HasValue;
			 // an empty string is still written.
			 if (obj.ValueType == null)
			 {
			 } else
			 {
				context.JsonContext.WritePropertyUtil(w, "valueType", obj.ValueType, context, false);
			 }
			}
			 //Write property interpretationConceptModel
			if (context.ShouldSerialize("interpretationConceptModel"))
			{
			    // Pattern for "...Model" properties: an object already attached is written as is.
			    // Otherwise it may be fetched, but only when the observation has its own Key and
			    // the context asks for a forced load of this property.
			    if (obj.InterpretationConcept == null)
			    {
			        // The observation's own Key, not the related key, is what ShouldForceLoad and
			        // RegisterMissTarget are given, so an observation without a Key never triggers
			        // a fetch here.
			        if (obj.Key.HasValue && context.ShouldForceLoad("interpretationConceptModel", obj.Key.Value))
			        {
				        // The related concept is looked up by the foreign key held on the
				        // observation, InterpretationConceptKey.
				        var fetchResult = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept>(obj.InterpretationConceptKey);
				        // A null result writes nothing and records a miss for this property name
				        // and observation key; a found concept is written and kept.
				        if (fetchResult != null)
				        {
					        // The fetched concept is stored on the caller's observation, so the
					        // input object is changed by serializing it.
					        obj.InterpretationConcept = fetchResult;
					        // Marks that data was loaded, which makes the observation eligible for
					        // caching after all properties are written.
					        fetchFast = true;
					        context.JsonContext.WritePropertyUtil(w, "interpretationConceptModel", obj.InterpretationConcept, context, false);
				        }
				        else
					        context.RegisterMissTarget("interpretationConceptModel", obj.Key.Value);
			        }
			    }
			    else
			    {
				    // A concept already attached is written without checking that it matches
				    // InterpretationConceptKey.
				    context.JsonContext.WritePropertyUtil(w, "interpretationConceptModel", obj.InterpretationConcept, context, false);
			    }
			}
			 //Write property isNegated
			if(context.ShouldSerialize("isNegated"))
			{
                // IsNegated is a non-nullable bool, so it has no absence check and is written
                // whenever the context allows it, including when false.
                context.JsonContext.WritePropertyUtil(w, "isNegated", obj.IsNegated, context, false);
			}
			 //Write property template
			if(context.ShouldSerialize("template"))
			{
			 // Same key-only pattern as interpretationConcept, for the template reference.
			 if (!obj.TemplateKey.HasValue)
			 {
			 } else
			 {
				context.JsonContext.WritePropertyUtil(w, "template", obj.TemplateKey, context, false);
			 }
			}
			 //Write property templateModel
			if (context.ShouldSerialize("templateModel"))
			{
			    // Same load-or-write pattern as interpretationConceptModel, but the fetch is typed
			    // as TemplateDefinition and keyed by TemplateKey.
			    if (obj.Template == null)
			    {
			        if (obj.Key.HasValue && context.ShouldForceLoad("templateModel", obj.Key.Value))
			        {
				        var fetchResult = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.TemplateDefinition>(obj.TemplateKey);
				        if (fetchResult != null)
				        {
					        // Stores the fetched template on the observation, as with the concept
					        // models above.
					        obj.Template = fetchResult;
					        fetchFast = true;
					        context.JsonContext.WritePropertyUtil(w, "templateModel", obj.Template, context, false);
				        }
				        else
					        context.RegisterMissTarget("templateModel", obj.Key.Value);
			        }
			    }
			    else
			    {
				    context.JsonContext.WritePropertyUtil(w, "templateModel", obj.Template, context, false);
			    }
			}
			 //Write property actTime
			if(context.ShouldSerialize("actTime"))
			{
			 // The act time is written from its string form, ActTimeXml, and only when that string
			 // is not null; startTime and stopTime below follow the same rule.
			 if (obj.ActTimeXml == null)
			 {
			 } else
			 {
				context.JsonContext.WritePropertyUtil(w, "actTime", obj.ActTimeXml, context, false);
			 }
			}
			 //Write property startTime
			if(context.ShouldSerialize("startTime"))
			{
			 if (obj.StartTimeXml == null)
			 {
			 } else
			 {
				context.JsonContext.WritePropertyUtil(w, "startTime", obj.StartTimeXml, context, false);
			 }
			}
			 //Write property stopTime
			if(context.ShouldSerialize("stopTime"))
			{
			 if (obj.StopTimeXml == null)
			 {
			 } else
			 {
				context.JsonContext.WritePropertyUtil(w, "stopTime", obj.StopTimeXml, context, false);
			 }
			}
			 //Write property classConcept
			if(context.ShouldSerialize("classConcept"))
			{
			 // The class, mood, reason, status and type concept keys each follow the key-only
			 // pattern: written only when HasValue is true.
			 if (!obj.ClassConceptKey.HasValue)
			 {
			 } else
			 {
				context.JsonContext.WritePropertyUtil(w, "classConcept", obj.ClassConceptKey, context, false);
			 }
			}
			 //Write property moodConcept
			if(context.ShouldSerialize("moodConcept"))
			{
			 if (!obj.MoodConceptKey.HasValue)
			 {
			 } else
			 {
				context.JsonContext.WritePropertyUtil(w, "moodConcept", obj.MoodConceptKey, context, false);
			 }
			}
			 //Write property reasonConcept
			if(context.ShouldSerialize("reasonConcept"))
			{
			 if (!obj.ReasonConceptKey.HasValue)
			 {
			 } else
			 {
				context.JsonContext.WritePropertyUtil(w, "reasonConcept", obj.ReasonConceptKey, context, false);
			 }
			}
			 //Write property statusConcept
			if(context.ShouldSerialize("statusConcept"))
			{
			 if (!obj.StatusConceptKey.HasValue)
			 {
			 } else
			 {
				context.JsonContext.WritePropertyUtil(w, "statusConcept", obj.StatusConceptKey, context, false);
			 }
			}
			 //Write property typeConcept
			if(context.ShouldSerialize("typeConcept"))
			{
			 if (!obj.TypeConceptKey.HasValue)
			 {
			 } else
			 {
				context.JsonContext.WritePropertyUtil(w, "typeConcept", obj.TypeConceptKey, context, false);
			 }
			}
			 //Write property classConceptModel
			if (context.ShouldSerialize("classConceptModel"))
			{
			    // The concept models below repeat the load-or-write pattern. Each one fetches by
			    // its own foreign key, stores the result on the matching property and sets
			    // fetchFast.
			    if (obj.ClassConcept == null)
			    {
			        if (obj.Key.HasValue && context.ShouldForceLoad("classConceptModel", obj.Key.Value))
			        {
				        var fetchResult = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept>(obj.ClassConceptKey);
				        if (fetchResult != null)
				        {
					        obj.ClassConcept = fetchResult;
					        fetchFast = true;
					        context.JsonContext.WritePropertyUtil(w, "classConceptModel", obj.ClassConcept, context, false);
				        }
				        else
					        context.RegisterMissTarget("classConceptModel", obj.Key.Value);
			        }
			    }
			    else
			    {
				    context.JsonContext.WritePropertyUtil(w, "classConceptModel", obj.ClassConcept, context, false);
			    }
			}
			 //Write property moodConceptModel
			if (context.ShouldSerialize("moodConceptModel"))
			{
			    // Mood concept, fetched by MoodConceptKey when forced and not already attached.
			    if (obj.MoodConcept == null)
			    {
			        if (obj.Key.HasValue && context.ShouldForceLoad("moodConceptModel", obj.Key.Value))
			        {
				        var fetchResult = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept>(obj.MoodConceptKey);
				        if (fetchResult != null)
				        {
					        obj.MoodConcept = fetchResult;
					        fetchFast = true;
					        context.JsonContext.WritePropertyUtil(w, "moodConceptModel", obj.MoodConcept, context, false);
				        }
				        else
					        context.RegisterMissTarget("moodConceptModel", obj.Key.Value);
			        }
			    }
			    else
			    {
				    context.JsonContext.WritePropertyUtil(w, "moodConceptModel", obj.MoodConcept, context, false);
			    }
			}
			 //Write property reasonConceptModel
			if (context.ShouldSerialize("reasonConceptModel"))
			{
			    // Reason concept, fetched by ReasonConceptKey when forced and not already
			    // attached.
			    if (obj.ReasonConcept == null)
			    {
			        if (obj.Key.HasValue && context.ShouldForceLoad("reasonConceptModel", obj.Key.Value))
			        {
				        var fetchResult = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept>(obj.ReasonConceptKey);
				        if (fetchResult != null)
				        {
					        obj.ReasonConcept = fetchResult;
					        fetchFast = true;
					        context.JsonContext.WritePropertyUtil(w, "reasonConceptModel", obj.ReasonConcept, context, false);
				        }
				        else
					        context.RegisterMissTarget("reasonConceptModel", obj.Key.Value);
			        }
			    }
			    else
			    {
				    context.JsonContext.WritePropertyUtil(w, "reasonConceptModel", obj.ReasonConcept, context, false);
			    }
			}
			 //Write property statusConceptModel
			if (context.ShouldSerialize("statusConceptModel"))
			{
			    // Status concept, fetched by StatusConceptKey when forced and not already
			    // attached.
			    if (obj.StatusConcept == null)
			    {
			        if (obj.Key.HasValue && context.ShouldForceLoad("statusConceptModel", obj.Key.Value))
			        {
				        var fetchResult = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept>(obj.StatusConceptKey);
				        if (fetchResult != null)
				        {
					        obj.StatusConcept = fetchResult;
					        fetchFast = true;
					        context.JsonContext.WritePropertyUtil(w, "statusConceptModel", obj.StatusConcept, context, false);
				        }
				        else
					        context.RegisterMissTarget("statusConceptModel", obj.Key.Value);
			        }
			    }
			    else
			    {
				    context.JsonContext.WritePropertyUtil(w, "statusConceptModel", obj.StatusConcept, context, false);
			    }
			}
			 //Write property typeConceptModel
			if (context.ShouldSerialize("typeConceptModel"))
			{
			    // Type concept, fetched by TypeConceptKey when forced and not already attached.
			    if (obj.TypeConcept == null)
			    {
			        if (obj.Key.HasValue && context.ShouldForceLoad("typeConceptModel", obj.Key.Value))
			        {
				        var fetchResult = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept>(obj.TypeConceptKey);
				        if (fetchResult != null)
				        {
					        obj.TypeConcept = fetchResult;
					        fetchFast = true;
					        context.JsonContext.WritePropertyUtil(w, "typeConceptModel", obj.TypeConcept, context, false);
				        }
				        else
					        context.RegisterMissTarget("typeConceptModel", obj.Key.Value);
			        }
			    }
			    else
			    {
				    context.JsonContext.WritePropertyUtil(w, "typeConceptModel", obj.TypeConcept, context, false);
			    }
			}
			 //Write property identifier
			if (context.ShouldSerialize("identifier"))
			{
			    // Pattern for collections: a null list and an empty list both count as not loaded.
			    // An empty collection is never written as an empty array. It is either replaced by
			    // a non-empty fetched list or left out of the output.
			    if (obj.Identifiers == null || obj.Identifiers.Count == 0)
			    {
			        if(obj.Key.HasValue && context.ShouldForceLoad("identifier", obj.Key.Value))
			        {
				        // Collections are loaded by the observation's own Key, unlike the
				        // "...Model" objects, which are loaded by a foreign key. The result is
				        // copied into a new List so it can be counted and assigned.
				        var fetchResult = new List<ObveLor.Core.Model.DataTypes.ActIdentifier>(context.JsonContext.LoadCollection
				        					<ObveLor.Core.Model.DataTypes.ActIdentifier>(obj.Key.Value));
				        // Only a non-empty result counts as found: for example, 2 identifiers are
				        // assigned and written, while 0 registers a miss and writes nothing.
				        if (fetchResult.Count > 0)
				        {
					        obj.Identifiers = fetchResult;
					        fetchFast = true;
				    			context.JsonContext.WritePropertyUtil(w, "identifier", obj.Identifiers, context, false);
				        }
				        else
					        context.RegisterMissTarget("identifier", obj.Key.Value);
			        }
			    }
			    else
			    {
					// An existing non-empty list is written as it stands, with no load attempt.
					context.JsonContext.WritePropertyUtil(w, "identifier", obj.Identifiers, context, false);
			    }
			}
			 //Write property relationship
			if (context.ShouldSerialize("relationship"))
			{
			    // Relationships follow the same collection pattern, loaded by the observation's
			    // Key.
			    if (obj.Relationships == null || obj.Relationships.Count == 0)
			    {
			        if(obj.Key.HasValue && context.ShouldForceLoad("relationship", obj.Key.Value))
			        {
				        var fetchResult = new List<ObveLor.Core.Model.Acts.ActRelationship>(context.JsonContext.LoadCollection
				        					<ObveLor.Core.Model.Acts.ActRelationship>(obj.Key.Value));
				        if (fetchResult.Count > 0)
				        {
					        obj.Relationships = fetchResult;
					        fetchFast = true;
				    			context.JsonContext.WritePropertyUtil(w, "relationship", obj.Relationships, context, false);
				        }
				        else
					        context.RegisterMissTarget("relationship", obj.Key.Value);
			        }
			    }
			    else
			    {
					context.JsonContext.WritePropertyUtil(w, "relationship", obj.Relationships, context, false);
			    }
			}
			 //Write property policy
			if (context.ShouldSerialize("policy"))
			{
			    // Security policy instances follow the same collection pattern.
			    if (obj.Policies == null || obj.Policies.Count == 0)
			    {
			        if(obj.Key.HasValue && context.ShouldForceLoad("policy", obj.Key.Value))
			        {
				        var fetchResult = new List<ObveLor.Core.Model.Security.SecurityPolicyInstance>(context.JsonContext.LoadCollection
				        					<ObveLor.Core.Model.Security.SecurityPolicyInstance>(obj.Key.Value));
				        if (fetchResult.Count > 0)
				        {
					        obj.Policies = fetchResult;
					        fetchFast = true;
				    			context.JsonContext.WritePropertyUtil(w, "policy", obj.Policies, context, false);
				        }
				        else
					        context.RegisterMissTarget("policy", obj.Key.Value);
			        }
			    }
			    else
			    {
					context.JsonContext.WritePropertyUtil(w, "policy", obj.Policies, context, false);
			    }
			}
			 //Write property extension
			if (context.ShouldSerialize("extension"))
			{
			    // Extensions follow the same collection pattern.
			    if (obj.Extensions == null || obj.Extensions.Count == 0)
			    {
			        if(obj.Key.HasValue && context.ShouldForceLoad("extension", obj.Key.Value))
			        {
				        var fetchResult = new List<ObveLor.Core.Model.DataTypes.ActExtension>(context.JsonContext.LoadCollection
				        					<ObveLor.Core.Model.DataTypes.ActExtension>(obj.Key.Value));
				        if (fetchResult.Count > 0)
				        {
					        obj.Extensions = fetchResult;
					        fetchFast = true;
				    			context.JsonContext.WritePropertyUtil(w, "extension", obj.Extensions, context, false);
				        }
				        else
					        context.RegisterMissTarget("extension", obj.Key.Value);
			        }
			    }
			    else
			    {
					context.JsonContext.WritePropertyUtil(w, "extension", obj.Extensions, context, false);
			    }
			}
			 //Write property note
			if (context.ShouldSerialize("note"))
			{
			    // Notes follow the same collection pattern.
			    if (obj.Notes == null || obj.Notes.Count == 0)
			    {
			        if(obj.Key.HasValue && context.ShouldForceLoad("note", obj.Key.Value))
			        {
				        var fetchResult = new List<ObveLor.Core.Model.DataTypes.ActNote>(context.JsonContext.LoadCollection
				        					<ObveLor.Core.Model.DataTypes.ActNote>(obj.Key.Value));
				        if (fetchResult.Count > 0)
				        {
					        obj.Notes = fetchResult;
					        fetchFast = true;
				    			context.JsonContext.WritePropertyUtil(w, "note", obj.Notes, context, false);
				        }
				        else
					        context.RegisterMissTarget("note", obj.Key.Value);
			        }
			    }
			    else
			    {
					context.JsonContext.WritePropertyUtil(w, "note", obj.Notes, context, false);
			    }
			}
			 //Write property tag
			if (context.ShouldSerialize("tag"))
			{
			    // Tags follow the same collection pattern.
			    if (obj.Tags == null || obj.Tags.Count == 0)
			    {
			        if(obj.Key.HasValue && context.ShouldForceLoad("tag", obj.Key.Value))
			        {
				        var fetchResult = new List<ObveLor.Core.Model.DataTypes.ActTag>(context.JsonContext.LoadCollection
				        					<ObveLor.Core.Model.DataTypes.ActTag>(obj.Key.Value));
				        if (fetchResult.Count > 0)
				        {
					        obj.Tags = fetchResult;
					        fetchFast = true;
				    			context.JsonContext.WritePropertyUtil(w, "tag", obj.Tags, context, false);
				        }
				        else
					        context.RegisterMissTarget("tag", obj.Key.Value);
			        }
			    }
			    else
			    {
					context.JsonContext.WritePropertyUtil(w, "tag", obj.Tags, context, false);
			    }
			}
			 //Write property protocol
			if (context.ShouldSerialize("protocol"))
			{
			    // Protocols follow the same collection pattern.
			    if (obj.Protocols == null || obj.Protocols.Count == 0)
			    {
			        if(obj.Key.HasValue && context.ShouldForceLoad("protocol", obj.Key.Value))
			        {
				        var fetchResult = new List<ObveLor.Core.Model.Acts.ActProtocol>(context.JsonContext.LoadCollection
				        					<ObveLor.Core.Model.Acts.ActProtocol>(obj.Key.Value));
				        if (fetchResult.Count > 0)
				        {
					        obj.Protocols = fetchResult;
					        fetchFast = true;
				    			context.JsonContext.WritePropertyUtil(w, "protocol", obj.Protocols, context, false);
				        }
				        else
					        context.RegisterMissTarget("protocol", obj.Key.Value);
			        }
			    }
			    else
			    {
					context.JsonContext.WritePropertyUtil(w, "protocol", obj.Protocols, context, false);
			    }
			}
			 //Write property participation
			if (context.ShouldSerialize("participation"))
			{
			    // Participations follow the same collection pattern; it is the last collection
			    // written.
			    if (obj.Participations == null || obj.Participations.Count == 0)
			    {
			        if(obj.Key.HasValue && context.ShouldForceLoad("participation", obj.Key.Value))
			        {
				        var fetchResult = new List<ObveLor.Core.Model.Acts.ActParticipation>(context.JsonContext.LoadCollection
				        					<ObveLor.Core.Model.Acts.ActParticipation>(obj.Key.Value));
				        if (fetchResult.Count > 0)
				        {
					        obj.Participations = fetchResult;
					        fetchFast = true;
				    			context.JsonContext.WritePropertyUtil(w, "participation", obj.Participations, context, false);
				        }
				        else
					        context.RegisterMissTarget("participation", obj.Key.Value);
			        }
			    }
			    else
			    {
					context.JsonContext.WritePropertyUtil(w, "participation", obj.Participations, context, false);
			    }
			}
			 //Write property previousVersion
			if(context.ShouldSerialize("previousVersion"))
			{
			 // The version-related keys, previousVersion, version and sequence, are each written
			 // only when present.
			 if (!obj.PreviousVersionKey.HasValue)
			 {
			 } else
			 {
				context.JsonContext.WritePropertyUtil(w, "previousVersion", obj.PreviousVersionKey, context, false);
			 }
			}
			 //Write property version
			if(context.ShouldSerialize("version"))
			{
			 if (!obj.VersionKey.HasValue)
			 {
			 } else
			 {
				context.JsonContext.WritePropertyUtil(w, "version", obj.VersionKey, context, false);
			 }
			}
			 //Write property sequence
			if(context.ShouldSerialize("sequence"))
			{
			 // VersionSequence is a nullable decimal and is written under the JSON name
			 // "sequence", which Deserialize reads back into the same property.
			 if (!obj.VersionSequence.HasValue)
			 {
			 } else
			 {
				context.JsonContext.WritePropertyUtil(w, "sequence", obj.VersionSequence, context, false);
			 }
			}
			 //Write property creationTimeModel
			if(context.ShouldSerialize("creationTimeModel"))
			{
                // CreationTime has no absence check, so "creationTimeModel" is always written when
                // allowed; "creationTime" below carries the string form of the same moment.
                context.JsonContext.WritePropertyUtil(w, "creationTimeModel", obj.CreationTime, context, false);
			}
			 //Write property creationTime
			if(context.ShouldSerialize("creationTime"))
			{
			 // The string form is skipped when null even if the "creationTimeModel" value above
			 // was written.
			 if (obj.CreationTimeXml == null)
			 {
			 } else
			 {
				context.JsonContext.WritePropertyUtil(w, "creationTime", obj.CreationTimeXml, context, false);
			 }
			}
			 //Write property obsoletionTimeModel
			if(context.ShouldSerialize("obsoletionTimeModel"))
			{
			 // ObsoletionTime is nullable, so both obsoletion forms are left out for an
			 // observation that has none.
			 if (!obj.ObsoletionTime.HasValue)
			 {
			 } else
			 {
				context.JsonContext.WritePropertyUtil(w, "obsoletionTimeModel", obj.ObsoletionTime, context, false);
			 }
			}
			 //Write property obsoletionTime
			if(context.ShouldSerialize("obsoletionTime"))
			{
			 if (obj.ObsoletionTimeXml == null)
			 {
			 } else
			 {
				context.JsonContext.WritePropertyUtil(w, "obsoletionTime", obj.ObsoletionTimeXml, context, false);
			 }
			}
			 //Write property createdBy
			if(context.ShouldSerialize("createdBy"))
			{
			 if (!obj.CreatedByKey.HasValue)
			 {
			 } else
			 {
				// createdBy and obsoletedBy are written only as keys; Serialize never writes the
				// createdByModel or obsoletedByModel objects, although Deserialize accepts them.
				context.JsonContext.WritePropertyUtil(w, "createdBy", obj.CreatedByKey, context, false);
			 }
			}
			 //Write property obsoletedBy
			if(context.ShouldSerialize("obsoletedBy"))
			{
			 if (!obj.ObsoletedByKey.HasValue)
			 {
			 } else
			 {
				context.JsonContext.WritePropertyUtil(w, "obsoletedBy", obj.ObsoletedByKey, context, false);
			 }
			}
			 //Write property id
			if(context.ShouldSerialize("id"))
			{
			 // The observation's own id is written last, and only when the Key has a value.
			 if (!obj.Key.HasValue)
			 {
			 } else
			 {
				context.JsonContext.WritePropertyUtil(w, "id", obj.Key, context, false);
			 }
			}
            // The cache is updated only when something was fetched in this call, the object is not
            // in the New load state, and both the Key and the VersionKey are set. If the
            // observation arrived complete, no cache write happens.
            if (fetchFast && obj.LoadState != LoadState.New && obj.Key.HasValue && obj.VersionKey.HasValue)
            {
                // The caching service is looked up on each qualifying call through the application
                // service context rather than held in a field.
                var cacheService = (IDataCachingService)ObveLor.Core.ApplicationServiceContext.Current.GetService(typeof(IDataCachingService));
                // The null-conditional call makes a missing caching service a silent no-op instead
                // of an error.
                cacheService?.Add(obj);
            }
		}

		/// <summary>
		/// Reads the specified object from the stream
		/// </summary>
		/// <param name="r">The JSON text reader.</param>
		/// <param name="asType">As type.</param>
		/// <param name="context">The json serialization context.</param>
		public object Deserialize(JsonReader r, Type asType, JsonSerializationContext context)
		{
			// Every property read from JSON is applied to this fresh instance; anything absent
			// from the JSON keeps the instance's defaults.
			Observation retVal = new Observation();

			// skip is the depth of the EndObject that closes this object. On a StartObject at
			// depth 0, skip is 0. On a token inside the object, such as the "$type" value at depth
			// 1 after another formatter handed over, it becomes 0 as well.
			int skip = r.Depth;
			if (r.TokenType != JsonToken.StartObject)
				skip -= 1;

			// Each pass reads one token; this loop consumes the whole object, nested values
			// included, before the method returns.
			while(r.Read())
			{
				// We want properties
				if (r.TokenType == JsonToken.PropertyName)
				{
					// Every known property follows one pattern: advance onto the value, read it as
					// the expected type with a child context named after the property, then assign
					// it if not null. Each branch must leave the reader on the value's last token,
					// or the next Read lands on a non-property token and throws below.
					if ("id".Equals(r.Value)) {
						r.Read();
						// The child context carries the property name, the shared JsonContext, the
						// observation being built and the parent context.
						var propVal = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("id", context.JsonContext, retVal, context));
						// A null result leaves the property unassigned, so a JSON null and an
						// absent property end the same way.
						if(propVal != null)
							retVal.Key = (Guid?)propVal;
					}				
					else if ("obsoletedBy".Equals(r.Value)) {
						r.Read();
						var propVal = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("obsoletedBy", context.JsonContext, retVal, context));
						if(propVal != null)
							retVal.ObsoletedByKey = (Guid?)propVal;
					}				
					else if ("createdBy".Equals(r.Value)) {
						r.Read();
						var propVal = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("createdBy", context.JsonContext, retVal, context));
						if(propVal != null)
							retVal.CreatedByKey = (Guid?)propVal;
					}				
					else if ("obsoletedByModel".Equals(r.Value)) {
						r.Read();
						// The user objects read here are assigned to ObsoletedBy and CreatedBy;
						// Serialize has no matching output for them.
						var propVal = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Security.SecurityUser), new JsonSerializationContext("obsoletedByModel", context.JsonContext, retVal, context));
						if(propVal != null)
							retVal.ObsoletedBy = (ObveLor.Core.Model.Security.SecurityUser)propVal;
					}				
					else if ("createdByModel".Equals(r.Value)) {
						r.Read();
						var propVal = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Security.SecurityUser), new JsonSerializationContext("createdByModel", context.JsonContext, retVal, context));
						if(propVal != null)
							retVal.CreatedBy = (ObveLor.Core.Model.Security.SecurityUser)propVal;
					}				
					else if ("obsoletionTime".Equals(r.Value)) {
						r.Read();
						// Time properties arrive in two forms: the plain names hold strings and
						// are assigned to the ...Xml properties, while the "...Model" names are
						// read as DateTimeOffset values.
						var propVal = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("obsoletionTime", context.JsonContext, retVal, context));
						if(propVal != null)
							retVal.ObsoletionTimeXml = (string)propVal;
					}				
					else if ("obsoletionTimeModel".Equals(r.Value)) {
						r.Read();
						var propVal = context.JsonContext.ReadElementUtil(r, typeof(DateTimeOffset?), new JsonSerializationContext("obsoletionTimeModel", context.JsonContext, retVal, context));
						if(propVal != null)
							retVal.ObsoletionTime = (DateTimeOffset?)propVal;
					}				
					else if ("creationTime".Equals(r.Value)) {
						r.Read();
						var propVal = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("creationTime", context.JsonContext, retVal, context));
						if(propVal != null)
							retVal.CreationTimeXml = (string)propVal;
					}				
					else if ("creationTimeModel".Equals(r.Value)) {
						r.Read();
						// CreationTime is non-nullable, so the value is read and unboxed as
						// DateTimeOffset, not DateTimeOffset?.
						var propVal = context.JsonContext.ReadElementUtil(r, typeof(DateTimeOffset), new JsonSerializationContext("creationTimeModel", context.JsonContext, retVal, context));
						if(propVal != null)
							retVal.CreationTime = (DateTimeOffset)propVal;
					}				
					else if ("sequence".Equals(r.Value)) {
						r.Read();
						// The sequence is read as a nullable decimal, matching the VersionSequence
						// type written by Serialize.
						var propVal = context.JsonContext.ReadElementUtil(r, typeof(decimal?), new JsonSerializationContext("sequence", context.JsonContext, retVal, context));
						if(propVal != null)
							retVal.VersionSequence = (decimal?)propVal;
					}				
					else if ("version".Equals(r.Value)) {
						r.Read();
						var propVal = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("version", context.JsonContext, retVal, context));
						if(propVal != null)
							retVal.VersionKey = (Guid?)propVal;
					}				
					else if ("previousVersion".Equals(r.Value)) {
						r.Read();
						var propVal = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("previousVersion", context.JsonContext, retVal, context));
						if(propVal != null)
							retVal.PreviousVersionKey = (Guid?)propVal;
					}				
					else if ("participation".Equals(r.Value)) {
						r.Read();
						// Collections are read as concrete List types and assigned whole,
						// replacing any list already on the new instance rather than adding to it.
						var propVal = context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.Acts.ActParticipation>), new JsonSerializationContext("participation", context.JsonContext, retVal, context));
						if(propVal != null)
							retVal.Participations = (List<ObveLor.Core.Model.Acts.ActParticipation>)propVal;
					}				
					else if ("protocol".Equals(r.Value)) {
						r.Read();
						var propVal = context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.Acts.ActProtocol>), new JsonSerializationContext("protocol", context.JsonContext, retVal, context));
						if(propVal != null)
							retVal.Protocols = (List<ObveLor.Core.Model.Acts.ActProtocol>)propVal;
					}				
					else if ("tag".Equals(r.Value)) {
						r.Read();
						var propVal = context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.DataTypes.ActTag>), new JsonSerializationContext("tag", context.JsonContext, retVal, context));
						if(propVal != null)
							retVal.Tags = (List<ObveLor.Core.Model.DataTypes.ActTag>)propVal;
					}				
					else if ("note".Equals(r.Value)) {
						r.Read();
						var propVal = context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.DataTypes.ActNote>), new JsonSerializationContext("note", context.JsonContext, retVal, context));
						if(propVal != null)
							retVal.Notes = (List<ObveLor.Core.Model.DataTypes.ActNote>)propVal;
					}				
					else if ("extension".Equals(r.Value)) {
						r.Read();
						var propVal = context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.DataTypes.ActExtension>), new JsonSerializationContext("extension", context.JsonContext, retVal, context));
						if(propVal != null)
							retVal.Extensions = (List<ObveLor.Core.Model.DataTypes.ActExtension>)propVal;
					}				
					else if ("policy".Equals(r.Value)) {
						r.Read();
						var propVal = context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.Security.SecurityPolicyInstance>), new JsonSerializationContext("policy", context.JsonContext, retVal, context));
						if(propVal != null)
							retVal.Policies = (List<ObveLor.Core.Model.Security.SecurityPolicyInstance>)propVal;
					}				
					else if ("relationship".Equals(r.Value)) {
						r.Read();
						var propVal = context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.Acts.ActRelationship>), new JsonSerializationContext("relationship", context.JsonContext, retVal, context));
						if(propVal != null)
							retVal.Relationships = (List<ObveLor.Core.Model.Acts.ActRelationship>)propVal;
					}				
					else if ("identifier".Equals(r.Value)) {
						r.Read();
						var propVal = context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.DataTypes.ActIdentifier>), new JsonSerializationContext("identifier", context.JsonContext, retVal, context));
						if(propVal != null)
							retVal.Identifiers = (List<ObveLor.Core.Model.DataTypes.ActIdentifier>)propVal;
					}				
					else if ("typeConceptModel".Equals(r.Value)) {
						r.Read();
						// The concept models are read as full Concept objects, separately from
						// their keys. JSON holding both "typeConcept" and "typeConceptModel"
						// assigns both, in document order.
						var propVal = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new JsonSerializationContext("typeConceptModel", context.JsonContext, retVal, context));
						if(propVal != null)
							retVal.TypeConcept = (ObveLor.Core.Model.DataTypes.Concept)propVal;
					}				
					else if ("statusConceptModel".Equals(r.Value)) {
						r.Read();
						var propVal = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new JsonSerializationContext("statusConceptModel", context.JsonContext, retVal, context));
						if(propVal != null)
							retVal.StatusConcept = (ObveLor.Core.Model.DataTypes.Concept)propVal;
					}				
					else if ("reasonConceptModel".Equals(r.Value)) {
						r.Read();
						var propVal = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new JsonSerializationContext("reasonConceptModel", context.JsonContext, retVal, context));
						if(propVal != null)
							retVal.ReasonConcept = (ObveLor.Core.Model.DataTypes.Concept)propVal;
					}				
					else if ("moodConceptModel".Equals(r.Value)) {
						r.Read();
						var propVal = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new JsonSerializationContext("moodConceptModel", context.JsonContext, retVal, context));
						if(propVal != null)
							retVal.MoodConcept = (ObveLor.Core.Model.DataTypes.Concept)propVal;
					}				
					else if ("classConceptModel".Equals(r.Value)) {
						r.Read();
						var propVal = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new JsonSerializationContext("classConceptModel", context.JsonContext, retVal, context));
						if(propVal != null)
							retVal.ClassConcept = (ObveLor.Core.Model.DataTypes.Concept)propVal;
					}				
					else if ("typeConcept".Equals(r.Value)) {
						r.Read();
						var propVal = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("typeConcept", context.JsonContext, retVal, context));
						if(propVal != null)
							retVal.TypeConceptKey = (Guid?)propVal;
					}				
					else if ("statusConcept".Equals(r.Value)) {
						r.Read();
						var propVal = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("statusConcept", context.JsonContext, retVal, context));
						if(propVal != null)
							retVal.StatusConceptKey = (Guid?)propVal;
					}				
					else if ("reasonConcept".Equals(r.Value)) {
						r.Read();
						var propVal = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("reasonConcept", context.JsonContext, retVal, context));
						if(propVal != null)
							retVal.ReasonConceptKey = (Guid?)propVal;
					}				
					else if ("moodConcept".Equals(r.Value)) {
						r.Read();
						var propVal = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("moodConcept", context.JsonContext, retVal, context));
						if(propVal != null)
							retVal.MoodConceptKey = (Guid?)propVal;
					}				
					else if ("classConcept".Equals(r.Value)) {
						r.Read();
						var propVal = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("classConcept", context.JsonContext, retVal, context));
						if(propVal != null)
							retVal.ClassConceptKey = (Guid?)propVal;
					}				
					else if ("stopTime".Equals(r.Value)) {
						r.Read();
						var propVal = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("stopTime", context.JsonContext, retVal, context));
						if(propVal != null)
							retVal.StopTimeXml = (string)propVal;
					}				
					else if ("startTime".Equals(r.Value)) {
						r.Read();
						var propVal = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("startTime", context.JsonContext, retVal, context));
						if(propVal != null)
							retVal.StartTimeXml = (string)propVal;
					}				
					else if ("actTime".Equals(r.Value)) {
						r.Read();
						var propVal = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("actTime", context.JsonContext, retVal, context));
						if(propVal != null)
							retVal.ActTimeXml = (string)propVal;
					}				
					else if ("templateModel".Equals(r.Value)) {
						r.Read();
						// The template model is read as a TemplateDefinition; its key arrives
						// separately under "template".
						var propVal = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.TemplateDefinition), new JsonSerializationContext("templateModel", context.JsonContext, retVal, context));
						if(propVal != null)
							retVal.Template = (ObveLor.Core.Model.DataTypes.TemplateDefinition)propVal;
					}				
					else if ("template".Equals(r.Value)) {
						r.Read();
						var propVal = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("template", context.JsonContext, retVal, context));
						if(propVal != null)
							retVal.TemplateKey = (Guid?)propVal;
					}				
					else if ("isNegated".Equals(r.Value)) {
						r.Read();
						// IsNegated is unboxed to a non-nullable bool, so any non-null value the
						// reader returns must be a bool.
						var propVal = context.JsonContext.ReadElementUtil(r, typeof(bool), new JsonSerializationContext("isNegated", context.JsonContext, retVal, context));
						if(propVal != null)
							retVal.IsNegated = (bool)propVal;
					}				
					else if ("interpretationConceptModel".Equals(r.Value)) {
						r.Read();
						var propVal = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new JsonSerializationContext("interpretationConceptModel", context.JsonContext, retVal, context));
						if(propVal != null)
							retVal.InterpretationConcept = (ObveLor.Core.Model.DataTypes.Concept)propVal;
					}				
					else if ("valueType".Equals(r.Value)) {
						r.Read();
						// valueType is taken as a plain string and assigned without checks.
						var propVal = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("valueType", context.JsonContext, retVal, context));
						if(propVal != null)
							retVal.ValueType = (string)propVal;
					}				
					else if ("interpretationConcept".Equals(r.Value)) {
						r.Read();
						var propVal = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("interpretationConcept", context.JsonContext, retVal, context));
						if(propVal != null)
							retVal.InterpretationConceptKey = (Guid?)propVal;
					}
					else if ("$type".Equals(r.Value)) {
                        // ReadAsString moves the reader onto the "$type" string value. The binder
                        // turns that name into a runtime Type using the fixed assembly name given
                        // as its first argument.
                        var typeName = m_binder.BindToType("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString());
                        // When the named type is Observation itself, nothing happens and the loop
                        // carries on reading properties into retVal.
                        if (typeName != typeof(Observation)) {
                            // For a subtype, that type's formatter continues from the reader's
                            // current position. Its own skip calculation starts below StartObject,
                            // so it stops at this object's closing EndObject.
                            var subData = (Observation)context.JsonContext.GetFormatter(typeName).Deserialize(r, typeName, context);
                            // CopyObjectData is called on the subtype instance with the partly
                            // filled retVal and true, for the properties that came before "$type".
                            subData.CopyObjectData(retVal, true);
                            // The subtype instance is returned in place of retVal, and this
                            // method's loop does not see the rest of the object.
                            return subData;
                        }
					}
					else
						r.Skip();
				} else {
					// The only non-property token accepted is the EndObject whose depth matches
					// skip; EndObject tokens of nested values should have been consumed by the
					// branch that read them.
					if (r.TokenType == JsonToken.EndObject && r.Depth == skip)
						return retVal;
					// Any other token here, such as a stray value or a closing token at the wrong
					// depth, ends deserialization with an exception.
					throw new JsonSerializationException("JSON in invalid state");
				}
			}
			// Reached only when the reader runs out of tokens before the closing EndObject; the
			// partly filled observation is returned without an error.
			return retVal;
		}


		/// <summary>
		/// Both simple-value conversions return null for every input, so this formatter gives no
		/// scalar form of an Observation.
		/// </summary>
		public object FromSimpleValue(object o) { return null; }
		public object GetSimpleValue(object o) { return null; }

		/// <summary>
		/// The binder used to resolve type names.
		/// </summary>
		private ModelSerializationBinder m_binder = new ModelSerializationBinder();

		/// <summary>
		/// The tracer for this serializer.
		/// </summary>
		private Tracer m_tracer = Tracer.GetTracer(typeof(ObservationViewModelSerializer));

	}
}
