/*
 * Converts a control act to and from the view-model JSON shape, one named property at a time.
 * Serialize writes each property the context asks for. Missing related objects or collections can
 * be loaded on demand, stored back onto the act, and then written. Deserialize walks the reader's
 * tokens and fills a new act. A "$type" value naming another type hands the rest of the object to
 * that type's formatter. The nested JSON for keys, times, concepts and collections goes through
 * the context's shared read and write helpers, and each nested value gets a child context named
 * after its property.
 */
using Newtonsoft.Json;
using ObveLor.Core.Applets.ViewModel.Json;
using ObveLor.Core.Model.Constants;
using ObveLor.Core.Model.DataTypes;
using ObveLor.Core.Model.Serialization;
using ObveLor.Core.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObveLor.Core.Model.Json.Formatter
{
	/// <summary>
	/// Represents a json view model serializer
	/// </summary>
	public class ControlActViewModelSerializer : IJsonViewModelTypeFormatter
	{
		#region IApplletViewModelFormatter implementation

		/// <summary>
		/// Serialize object
		/// </summary>
		public void Serialize(Newtonsoft.Json.JsonWriter w, IdentifiedData o, JsonSerializationContext context)
		{
			// Writes only property name/value pairs and never opens or closes an object, so the
			// caller has to wrap this call in the enclosing object's start and end tokens. Each
			// property is guarded by context.ShouldSerialize, so the context's selection decides
			// which properties appear. The order of the checks below is the order the properties
			// appear in the output. A null input fails here, before any output is written.
			if (o == null) throw new ArgumentNullException(nameof(o));
            ObveLor.Core.Model.Acts.ControlAct data = null;
            JsonSerializationContext cacheContext = null;
            // Becomes true only when a related object or collection was fetched during this call
            // and then attached to the act. The cache step at the end of the method depends on it.
            bool deepLoaded = false;

            try
			{
				// An explicit cast, so any object that is not a control act or a subtype of it
				// throws InvalidCastException here instead of failing partway through writing.
				data = (ObveLor.Core.Model.Acts.ControlAct)o;
			}
			catch (Exception e)
			{   
				// The original exception is only logged. The ArgumentException thrown next carries
				// the actual and expected types in its message but does not wrap the cast error.
				m_tracer.TraceError($"Casting Error: { e }");
				throw new ArgumentException($"Invalid type { o.GetType() } provided, expected { typeof(ObveLor.Core.Model.Acts.ControlAct) }");
			}

			// IsNegated is a plain bool with no presence test, so the property is written whenever
			// it is selected, including a value of false.
			if(context.ShouldSerialize("isNegated"))
			       context.JsonContext.WritePropertyUtil(w, "isNegated", ((ObveLor.Core.Model.Acts.Act)data).IsNegated, context, false); 
			// Key properties are written only when the nullable key has a value. An unset key
			// leaves the property out of the output instead of writing a JSON null.
			if(context.ShouldSerialize("template") && data.TemplateKey.HasValue)
                    context.JsonContext.WritePropertyUtil(w, "template", data.TemplateKey, context, false); 
			// Embedded objects have three outcomes. If the object is already present, it is
			// written. If it is absent, the act has its own key, and the context asks to
			// force-load it, a lookup by the template key is tried; a hit is written and a miss is
			// recorded in the context. Otherwise nothing is written. Example: Template null, Key
			// set, force-load true, lookup returns a definition, so "templateModel" is written and
			// deepLoaded becomes true.
			if(context.ShouldSerialize("templateModel"))
                {
                    // Embedded object is null but it's been asked to be loaded, so let's see what we can do
                    if (data.Template == null && data.Key.HasValue && context.ShouldForceLoad("templateModel", data.Key.Value))
                    {
	 	                // The lookup uses the act's TemplateKey, while the force-load decision and
	 	                // the miss record use the act's own Key.
	 	                var rd = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.TemplateDefinition>(data.TemplateKey);
                        if (rd != null)
                        {
                            // The loaded object is assigned onto the caller's act, so the input is
                            // changed by serialization and keeps the template after this call
                            // returns.
                            data.Template = rd;
                            deepLoaded = true;
	 	                    // Written only after a successful load. When the lookup returns null,
	 	                    // nothing is written for this property and the miss is registered
	 	                    // under the property name and the act key.
	 	                    context.JsonContext.WritePropertyUtil(w, "templateModel", data.Template, context, false); 
                        }
                        else
                            context.RegisterMissTarget("templateModel", data.Key.Value);
                    }
                    else if (data.Template != null)
	 	                context.JsonContext.WritePropertyUtil(w, "templateModel", data.Template, context, false); 

                }
			// Act, start and stop times are written only in their Xml string form, and only when
			// that string is not null. No DateTimeOffset form of these three is written here.
			if(context.ShouldSerialize("actTime") && data.ActTimeXml != null)
                    context.JsonContext.WritePropertyUtil(w, "actTime", data.ActTimeXml, context, false); 
			if(context.ShouldSerialize("startTime") && data.StartTimeXml != null)
                    context.JsonContext.WritePropertyUtil(w, "startTime", data.StartTimeXml, context, false); 
			if(context.ShouldSerialize("stopTime") && data.StopTimeXml != null)
                    context.JsonContext.WritePropertyUtil(w, "stopTime", data.StopTimeXml, context, false); 
			// Each concept key follows the same rule as the template key: it is written only when
			// present, under the name without the "Model" suffix.
			if(context.ShouldSerialize("classConcept") && data.ClassConceptKey.HasValue)
                    context.JsonContext.WritePropertyUtil(w, "classConcept", data.ClassConceptKey, context, false); 
			if(context.ShouldSerialize("moodConcept") && data.MoodConceptKey.HasValue)
                    context.JsonContext.WritePropertyUtil(w, "moodConcept", data.MoodConceptKey, context, false); 
			if(context.ShouldSerialize("reasonConcept") && data.ReasonConceptKey.HasValue)
                    context.JsonContext.WritePropertyUtil(w, "reasonConcept", data.ReasonConceptKey, context, false); 
			if(context.ShouldSerialize("statusConcept") && data.StatusConceptKey.HasValue)
                    context.JsonContext.WritePropertyUtil(w, "statusConcept", data.StatusConceptKey, context, false); 
			if(context.ShouldSerialize("typeConcept") && data.TypeConceptKey.HasValue)
                    context.JsonContext.WritePropertyUtil(w, "typeConcept", data.TypeConceptKey, context, false); 
			// Same load-or-write pattern as templateModel. The lookup is by ClassConceptKey and a
			// found concept is stored onto the act.
			if(context.ShouldSerialize("classConceptModel"))
                {
                    // Embedded object is null but it's been asked to be loaded, so let's see what we can do
                    if (data.ClassConcept == null && data.Key.HasValue && context.ShouldForceLoad("classConceptModel", data.Key.Value))
                    {
	 	                // Returns a Concept or null. A null result leads to the miss registration
	 	                // below instead of an empty property.
	 	                var rd = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept>(data.ClassConceptKey);
                        if (rd != null)
                        {
                            data.ClassConcept = rd;
                            deepLoaded = true;
	 	                    context.JsonContext.WritePropertyUtil(w, "classConceptModel", data.ClassConcept, context, false); 
                        }
                        else
                            context.RegisterMissTarget("classConceptModel", data.Key.Value);
                    }
                    else if (data.ClassConcept != null)
	 	                context.JsonContext.WritePropertyUtil(w, "classConceptModel", data.ClassConcept, context, false); 

                }
			// Same pattern for the mood concept, looked up by MoodConceptKey.
			if(context.ShouldSerialize("moodConceptModel"))
                {
                    // Embedded object is null but it's been asked to be loaded, so let's see what we can do
                    if (data.MoodConcept == null && data.Key.HasValue && context.ShouldForceLoad("moodConceptModel", data.Key.Value))
                    {
	 	                var rd = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept>(data.MoodConceptKey);
                        if (rd != null)
                        {
                            data.MoodConcept = rd;
                            deepLoaded = true;
	 	                    context.JsonContext.WritePropertyUtil(w, "moodConceptModel", data.MoodConcept, context, false); 
                        }
                        else
                            context.RegisterMissTarget("moodConceptModel", data.Key.Value);
                    }
                    else if (data.MoodConcept != null)
	 	                context.JsonContext.WritePropertyUtil(w, "moodConceptModel", data.MoodConcept, context, false); 

                }
			// Same pattern for the reason concept, looked up by ReasonConceptKey.
			if(context.ShouldSerialize("reasonConceptModel"))
                {
                    // Embedded object is null but it's been asked to be loaded, so let's see what we can do
                    if (data.ReasonConcept == null && data.Key.HasValue && context.ShouldForceLoad("reasonConceptModel", data.Key.Value))
                    {
	 	                var rd = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept>(data.ReasonConceptKey);
                        if (rd != null)
                        {
                            data.ReasonConcept = rd;
                            deepLoaded = true;
	 	                    context.JsonContext.WritePropertyUtil(w, "reasonConceptModel", data.ReasonConcept, context, false); 
                        }
                        else
                            context.RegisterMissTarget("reasonConceptModel", data.Key.Value);
                    }
                    else if (data.ReasonConcept != null)
	 	                context.JsonContext.WritePropertyUtil(w, "reasonConceptModel", data.ReasonConcept, context, false); 

                }
			// Same pattern for the status concept, looked up by StatusConceptKey.
			if(context.ShouldSerialize("statusConceptModel"))
                {
                    // Embedded object is null but it's been asked to be loaded, so let's see what we can do
                    if (data.StatusConcept == null && data.Key.HasValue && context.ShouldForceLoad("statusConceptModel", data.Key.Value))
                    {
	 	                var rd = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept>(data.StatusConceptKey);
                        if (rd != null)
                        {
                            data.StatusConcept = rd;
                            deepLoaded = true;
	 	                    context.JsonContext.WritePropertyUtil(w, "statusConceptModel", data.StatusConcept, context, false); 
                        }
                        else
                            context.RegisterMissTarget("statusConceptModel", data.Key.Value);
                    }
                    else if (data.StatusConcept != null)
	 	                context.JsonContext.WritePropertyUtil(w, "statusConceptModel", data.StatusConcept, context, false); 

                }
			// Same pattern for the type concept, looked up by TypeConceptKey.
			if(context.ShouldSerialize("typeConceptModel"))
                {
                    // Embedded object is null but it's been asked to be loaded, so let's see what we can do
                    if (data.TypeConcept == null && data.Key.HasValue && context.ShouldForceLoad("typeConceptModel", data.Key.Value))
                    {
	 	                var rd = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept>(data.TypeConceptKey);
                        if (rd != null)
                        {
                            data.TypeConcept = rd;
                            deepLoaded = true;
	 	                    context.JsonContext.WritePropertyUtil(w, "typeConceptModel", data.TypeConcept, context, false); 
                        }
                        else
                            context.RegisterMissTarget("typeConceptModel", data.Key.Value);
                    }
                    else if (data.TypeConcept != null)
	 	                context.JsonContext.WritePropertyUtil(w, "typeConceptModel", data.TypeConcept, context, false); 

                }
			// Collections differ from single objects in two ways: an empty list counts the same as
			// null, and the load is by the act's own Key, not by a separate key property. An
			// existing non-empty list is written as is. An empty or null list is never written.
			// Example: Identifiers is an empty list and force-load is true, the load yields 2
			// identifiers, so the list is replaced and written; if the load yields 0, the miss is
			// registered and no "identifier" property appears.
			if(context.ShouldSerialize("identifier"))
                {
                    // Embedded object is null but it's been asked to be loaded, so let's see what we can do
                    if ((data.Identifiers == null || data.Identifiers.Count == 0) && data.Key.HasValue && context.ShouldForceLoad("identifier", data.Key.Value))
                    {
	 	                // Copying the loaded sequence into a new List runs the sequence once, so
	 	                // the count check and the stored list use the same items.
	 	                var rd = new List<ObveLor.Core.Model.DataTypes.ActIdentifier>(context.JsonContext.LoadCollection<ObveLor.Core.Model.DataTypes.ActIdentifier>(data.Key.Value));
                        if (rd.Count > 0)
                        {
                            // The act's list is replaced with the loaded one, so the caller's
                            // object keeps the loaded identifiers after serialization.
                            data.Identifiers = rd;
                            deepLoaded = true;
	 	                    context.JsonContext.WritePropertyUtil(w, "identifier", data.Identifiers, context, false); 
                        }
                        else
                            context.RegisterMissTarget("identifier", data.Key.Value);
                    }
                    else if (data.Identifiers != null && data.Identifiers.Count > 0) 
	 	                context.JsonContext.WritePropertyUtil(w, "identifier", data.Identifiers, context, false); 

                }
			// Relationships follow the same collection rule, loaded by the act's Key.
			if(context.ShouldSerialize("relationship"))
                {
                    // Embedded object is null but it's been asked to be loaded, so let's see what we can do
                    if ((data.Relationships == null || data.Relationships.Count == 0) && data.Key.HasValue && context.ShouldForceLoad("relationship", data.Key.Value))
                    {
	 	                var rd = new List<ObveLor.Core.Model.Acts.ActRelationship>(context.JsonContext.LoadCollection<ObveLor.Core.Model.Acts.ActRelationship>(data.Key.Value));
                        if (rd.Count > 0)
                        {
                            data.Relationships = rd;
                            deepLoaded = true;
	 	                    context.JsonContext.WritePropertyUtil(w, "relationship", data.Relationships, context, false); 
                        }
                        else
                            context.RegisterMissTarget("relationship", data.Key.Value);
                    }
                    else if (data.Relationships != null && data.Relationships.Count > 0) 
	 	                context.JsonContext.WritePropertyUtil(w, "relationship", data.Relationships, context, false); 

                }
			// Policies follow the same collection rule, loaded by the act's Key.
			if(context.ShouldSerialize("policy"))
                {
                    // Embedded object is null but it's been asked to be loaded, so let's see what we can do
                    if ((data.Policies == null || data.Policies.Count == 0) && data.Key.HasValue && context.ShouldForceLoad("policy", data.Key.Value))
                    {
	 	                var rd = new List<ObveLor.Core.Model.Security.SecurityPolicyInstance>(context.JsonContext.LoadCollection<ObveLor.Core.Model.Security.SecurityPolicyInstance>(data.Key.Value));
                        if (rd.Count > 0)
                        {
                            data.Policies = rd;
                            deepLoaded = true;
	 	                    context.JsonContext.WritePropertyUtil(w, "policy", data.Policies, context, false); 
                        }
                        else
                            context.RegisterMissTarget("policy", data.Key.Value);
                    }
                    else if (data.Policies != null && data.Policies.Count > 0) 
	 	                context.JsonContext.WritePropertyUtil(w, "policy", data.Policies, context, false); 

                }
			// Extensions follow the same collection rule, loaded by the act's Key.
			if(context.ShouldSerialize("extension"))
                {
                    // Embedded object is null but it's been asked to be loaded, so let's see what we can do
                    if ((data.Extensions == null || data.Extensions.Count == 0) && data.Key.HasValue && context.ShouldForceLoad("extension", data.Key.Value))
                    {
	 	                var rd = new List<ObveLor.Core.Model.DataTypes.ActExtension>(context.JsonContext.LoadCollection<ObveLor.Core.Model.DataTypes.ActExtension>(data.Key.Value));
                        if (rd.Count > 0)
                        {
                            data.Extensions = rd;
                            deepLoaded = true;
	 	                    context.JsonContext.WritePropertyUtil(w, "extension", data.Extensions, context, false); 
                        }
                        else
                            context.RegisterMissTarget("extension", data.Key.Value);
                    }
                    else if (data.Extensions != null && data.Extensions.Count > 0) 
	 	                context.JsonContext.WritePropertyUtil(w, "extension", data.Extensions, context, false); 

                }
			// Notes follow the same collection rule, loaded by the act's Key.
			if(context.ShouldSerialize("note"))
                {
                    // Embedded object is null but it's been asked to be loaded, so let's see what we can do
                    if ((data.Notes == null || data.Notes.Count == 0) && data.Key.HasValue && context.ShouldForceLoad("note", data.Key.Value))
                    {
	 	                var rd = new List<ObveLor.Core.Model.DataTypes.ActNote>(context.JsonContext.LoadCollection<ObveLor.Core.Model.DataTypes.ActNote>(data.Key.Value));
                        if (rd.Count > 0)
                        {
                            data.Notes = rd;
                            deepLoaded = true;
	 	                    context.JsonContext.WritePropertyUtil(w, "note", data.Notes, context, false); 
                        }
                        else
                            context.RegisterMissTarget("note", data.Key.Value);
                    }
                    else if (data.Notes != null && data.Notes.Count > 0) 
	 	                context.JsonContext.WritePropertyUtil(w, "note", data.Notes, context, false); 

                }
			// Tags follow the same collection rule, loaded by the act's Key.
			if(context.ShouldSerialize("tag"))
                {
                    // Embedded object is null but it's been asked to be loaded, so let's see what we can do
                    if ((data.Tags == null || data.Tags.Count == 0) && data.Key.HasValue && context.ShouldForceLoad("tag", data.Key.Value))
                    {
	 	                var rd = new List<ObveLor.Core.Model.DataTypes.ActTag>(context.JsonContext.LoadCollection<ObveLor.Core.Model.DataTypes.ActTag>(data.Key.Value));
                        if (rd.Count > 0)
                        {
                            data.Tags = rd;
                            deepLoaded = true;
	 	                    context.JsonContext.WritePropertyUtil(w, "tag", data.Tags, context, false); 
                        }
                        else
                            context.RegisterMissTarget("tag", data.Key.Value);
                    }
                    else if (data.Tags != null && data.Tags.Count > 0) 
	 	                context.JsonContext.WritePropertyUtil(w, "tag", data.Tags, context, false); 

                }
			// Protocols follow the same collection rule, loaded by the act's Key.
			if(context.ShouldSerialize("protocol"))
                {
                    // Embedded object is null but it's been asked to be loaded, so let's see what we can do
                    if ((data.Protocols == null || data.Protocols.Count == 0) && data.Key.HasValue && context.ShouldForceLoad("protocol", data.Key.Value))
                    {
	 	                var rd = new List<ObveLor.Core.Model.Acts.ActProtocol>(context.JsonContext.LoadCollection<ObveLor.Core.Model.Acts.ActProtocol>(data.Key.Value));
                        if (rd.Count > 0)
                        {
                            data.Protocols = rd;
                            deepLoaded = true;
	 	                    context.JsonContext.WritePropertyUtil(w, "protocol", data.Protocols, context, false); 
                        }
                        else
                            context.RegisterMissTarget("protocol", data.Key.Value);
                    }
                    else if (data.Protocols != null && data.Protocols.Count > 0) 
	 	                context.JsonContext.WritePropertyUtil(w, "protocol", data.Protocols, context, false); 

                }
			// Participations follow the same collection rule, loaded by the act's Key.
			if(context.ShouldSerialize("participation"))
                {
                    // Embedded object is null but it's been asked to be loaded, so let's see what we can do
                    if ((data.Participations == null || data.Participations.Count == 0) && data.Key.HasValue && context.ShouldForceLoad("participation", data.Key.Value))
                    {
	 	                var rd = new List<ObveLor.Core.Model.Acts.ActParticipation>(context.JsonContext.LoadCollection<ObveLor.Core.Model.Acts.ActParticipation>(data.Key.Value));
                        if (rd.Count > 0)
                        {
                            data.Participations = rd;
                            deepLoaded = true;
	 	                    context.JsonContext.WritePropertyUtil(w, "participation", data.Participations, context, false); 
                        }
                        else
                            context.RegisterMissTarget("participation", data.Key.Value);
                    }
                    else if (data.Participations != null && data.Participations.Count > 0) 
	 	                context.JsonContext.WritePropertyUtil(w, "participation", data.Participations, context, false); 

                }
			// Version keys and the sequence are each written only when present, so an act without
			// version data produces none of these three properties.
			if(context.ShouldSerialize("previousVersion") && data.PreviousVersionKey.HasValue)
                    context.JsonContext.WritePropertyUtil(w, "previousVersion", data.PreviousVersionKey, context, false); 
			if(context.ShouldSerialize("version") && data.VersionKey.HasValue)
                    context.JsonContext.WritePropertyUtil(w, "version", data.VersionKey, context, false); 
			if(context.ShouldSerialize("sequence") && data.VersionSequence.HasValue)
                    context.JsonContext.WritePropertyUtil(w, "sequence", data.VersionSequence, context, false); 
			// No presence test on the creation time model, so it is written whenever selected,
			// even for an act that was never stored. The obsoletion time model next to it is
			// written only when not null.
			if(context.ShouldSerialize("creationTimeModel"))
			       context.JsonContext.WritePropertyUtil(w, "creationTimeModel", ((BaseEntityData)data).CreationTime, context, false); 
			// The string creation time is written separately from the model value, so both forms
			// can appear in the same output.
			if(context.ShouldSerialize("creationTime") && data.CreationTimeXml != null)
                    context.JsonContext.WritePropertyUtil(w, "creationTime", data.CreationTimeXml, context, false); 
			if(context.ShouldSerialize("obsoletionTimeModel") && data.ObsoletionTime != null)
                    context.JsonContext.WritePropertyUtil(w, "obsoletionTimeModel", data.ObsoletionTime, context, false); 
			if(context.ShouldSerialize("obsoletionTime") && data.ObsoletionTimeXml != null)
                    context.JsonContext.WritePropertyUtil(w, "obsoletionTime", data.ObsoletionTimeXml, context, false); 
			if(context.ShouldSerialize("createdBy") && data.CreatedByKey.HasValue)
                    context.JsonContext.WritePropertyUtil(w, "createdBy", data.CreatedByKey, context, false); 
			if(context.ShouldSerialize("obsoletedBy") && data.ObsoletedByKey.HasValue)
                    context.JsonContext.WritePropertyUtil(w, "obsoletedBy", data.ObsoletedByKey, context, false); 
			// The act's own key is written last among the properties. When the key is unset, no
			// "id" appears.
			if(context.ShouldSerialize("id") && data.Key.HasValue)
                    context.JsonContext.WritePropertyUtil(w, "id", data.Key, context, false); 

            // Caching happens only when something was deep-loaded, LoadState is not its default
            // value, and both Key and VersionKey are set. Example: one collection loaded, key and
            // version present, so the enriched act is added to the cache. The null-conditional
            // call skips caching when no caching service is registered.
            if (deepLoaded && data.LoadState != default(ObveLor.Core.Model.LoadState) && data.Key.HasValue && data.VersionKey.HasValue)
                ((IDataCachingService)ApplicationServiceContext.Current.GetService(typeof(IDataCachingService)))?.Add(data);
		}

		/// <summary>
		/// Deserialize object
		/// </summary>
		public object Deserialize(Newtonsoft.Json.JsonReader r, Type asType, JsonSerializationContext context)
		{
            // Builds a new control act and fills it from the properties of one JSON object. Names
            // it recognizes are read through the shared element reader, and any other name is
            // skipped with its whole value. The method returns when the reader reaches the
            // EndObject at the starting depth, or when the input runs out. A "$type" naming a
            // different type hands the rest of the object to that type's formatter.
            ObveLor.Core.Model.Acts.ControlAct retVal = new ObveLor.Core.Model.Acts.ControlAct();
			// The depth at which the closing EndObject is expected. If the reader is already
			// inside the object, for example on a value at depth 1 right after another formatter
			// read "$type", subtracting one gives 0. That is the depth the object's own
			// StartObject and EndObject report in Newtonsoft.Json.
			var initialDepth = r.Depth;
			if (r.TokenType != JsonToken.StartObject)
				initialDepth--;
			// Each loop step reads one token. A property name is matched against the known names,
			// and an unknown name is skipped together with its value, including any nested object
			// or array. The matching EndObject returns the act. Any other token at this level,
			// such as a stray value or an EndObject at another depth, throws
			// JsonSerializationException.
			while (r.Read())
				if (r.TokenType == JsonToken.PropertyName)
					if ("id".Equals(r.Value))
					{
						// Moves from the property name onto its value, so the element reader
						// starts at the value token.
						r.Read();
						// Each value is read with a child context named after the property and
						// with the act being built as its parent, so nested formatters see where
						// they are in the object.
						var _id = context.JsonContext.ReadElementUtil(r, typeof(System.Guid? /* System.Nullable`1[[System.Guid, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]] */), new JsonSerializationContext("id", context.JsonContext, retVal, context));
						// A null result leaves the property at whatever the new act holds by
						// default. A JSON null therefore never clears a value.
						if(_id != null)
						    retVal.Key = (System.Guid? /* System.Nullable`1[[System.Guid, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]] */)_id;
					}
					else if ("obsoletedBy".Equals(r.Value))
					{
						r.Read();
						var _obsoletedBy = context.JsonContext.ReadElementUtil(r, typeof(System.Guid? /* System.Nullable`1[[System.Guid, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]] */), new JsonSerializationContext("obsoletedBy", context.JsonContext, retVal, context));
						// The key is assigned through the base entity type. The same assignment
						// pattern is used for every recognized property, each through the base
						// type that declares it.
						if(_obsoletedBy != null)
						    ((BaseEntityData)retVal).ObsoletedByKey = (System.Guid? /* System.Nullable`1[[System.Guid, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]] */)_obsoletedBy;
					}
					else if ("createdBy".Equals(r.Value))
					{
						r.Read();
						var _createdBy = context.JsonContext.ReadElementUtil(r, typeof(System.Guid? /* System.Nullable`1[[System.Guid, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]] */), new JsonSerializationContext("createdBy", context.JsonContext, retVal, context));
						if(_createdBy != null)
						    ((BaseEntityData)retVal).CreatedByKey = (System.Guid? /* System.Nullable`1[[System.Guid, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]] */)_createdBy;
					}
					else if ("obsoletedByModel".Equals(r.Value))
					{
						r.Read();
						// Creator and obsoleter users are read as full security user objects,
						// separately from their key properties, so JSON that carries both sets
						// both.
						var _obsoletedByModel = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Security.SecurityUser), new JsonSerializationContext("obsoletedByModel", context.JsonContext, retVal, context));
						if(_obsoletedByModel != null)
						    ((BaseEntityData)retVal).ObsoletedBy = (ObveLor.Core.Model.Security.SecurityUser)_obsoletedByModel;
					}
					else if ("createdByModel".Equals(r.Value))
					{
						r.Read();
						var _createdByModel = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Security.SecurityUser), new JsonSerializationContext("createdByModel", context.JsonContext, retVal, context));
						if(_createdByModel != null)
						    ((BaseEntityData)retVal).CreatedBy = (ObveLor.Core.Model.Security.SecurityUser)_createdByModel;
					}
					else if ("obsoletionTime".Equals(r.Value))
					{
						r.Read();
						// Obsoletion and creation times arrive in two forms: a string for the Xml
						// properties and a DateTimeOffset for the Model properties. Each is
						// assigned independently.
						var _obsoletionTime = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("obsoletionTime", context.JsonContext, retVal, context));
						if(_obsoletionTime != null)
						    ((BaseEntityData)retVal).ObsoletionTimeXml = (string)_obsoletionTime;
					}
					else if ("obsoletionTimeModel".Equals(r.Value))
					{
						r.Read();
						var _obsoletionTimeModel = context.JsonContext.ReadElementUtil(r, typeof(System.DateTimeOffset? /* System.Nullable`1[[System.DateTimeOffset, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]] */), new JsonSerializationContext("obsoletionTimeModel", context.JsonContext, retVal, context));
						if(_obsoletionTimeModel != null)
						    ((BaseEntityData)retVal).ObsoletionTime = (System.DateTimeOffset? /* System.Nullable`1[[System.DateTimeOffset, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]] */)_obsoletionTimeModel;
					}
					else if ("creationTime".Equals(r.Value))
					{
						r.Read();
						var _creationTime = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("creationTime", context.JsonContext, retVal, context));
						if(_creationTime != null)
						    ((BaseEntityData)retVal).CreationTimeXml = (string)_creationTime;
					}
					else if ("creationTimeModel".Equals(r.Value))
					{
						r.Read();
						// Creation time is read as a non-nullable DateTimeOffset, so the cast
						// below only works when the reader returns that exact value type.
						var _creationTimeModel = context.JsonContext.ReadElementUtil(r, typeof(System.DateTimeOffset /* System.DateTimeOffset */), new JsonSerializationContext("creationTimeModel", context.JsonContext, retVal, context));
						if(_creationTimeModel != null)
						    ((BaseEntityData)retVal).CreationTime = (System.DateTimeOffset /* System.DateTimeOffset */)_creationTimeModel;
					}
					else if ("sequence".Equals(r.Value))
					{
						r.Read();
						var _sequence = context.JsonContext.ReadElementUtil(r, typeof(System.Decimal? /* System.Nullable`1[[System.Decimal, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]] */), new JsonSerializationContext("sequence", context.JsonContext, retVal, context));
						// The version sequence is read as a nullable decimal and assigned through
						// the versioned entity base type.
						if(_sequence != null)
						    ((VersionedEntityData<ObveLor.Core.Model.Acts.Act>)retVal).VersionSequence = (System.Decimal? /* System.Nullable`1[[System.Decimal, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]] */)_sequence;
					}
					else if ("version".Equals(r.Value))
					{
						r.Read();
						var _version = context.JsonContext.ReadElementUtil(r, typeof(System.Guid? /* System.Nullable`1[[System.Guid, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]] */), new JsonSerializationContext("version", context.JsonContext, retVal, context));
						if(_version != null)
						    ((VersionedEntityData<ObveLor.Core.Model.Acts.Act>)retVal).VersionKey = (System.Guid? /* System.Nullable`1[[System.Guid, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]] */)_version;
					}
					else if ("previousVersion".Equals(r.Value))
					{
						r.Read();
						var _previousVersion = context.JsonContext.ReadElementUtil(r, typeof(System.Guid? /* System.Nullable`1[[System.Guid, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]] */), new JsonSerializationContext("previousVersion", context.JsonContext, retVal, context));
						if(_previousVersion != null)
						    ((VersionedEntityData<ObveLor.Core.Model.Acts.Act>)retVal).PreviousVersionKey = (System.Guid? /* System.Nullable`1[[System.Guid, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]] */)_previousVersion;
					}
					else if ("participation".Equals(r.Value))
					{
						r.Read();
						// A collection property replaces the whole list on the act with the
						// deserialized list. A second occurrence of the same name in one object
						// replaces the earlier list.
						var _participation = context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.Acts.ActParticipation> /* System.Collections.Generic.List`1[[ObveLor.Core.Model.Acts.ActParticipation, ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null]] */), new JsonSerializationContext("participation", context.JsonContext, retVal, context));
						if(_participation != null)
						    ((ObveLor.Core.Model.Acts.Act)retVal).Participations = (System.Collections.Generic.List<ObveLor.Core.Model.Acts.ActParticipation> /* System.Collections.Generic.List`1[[ObveLor.Core.Model.Acts.ActParticipation, ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null]] */)_participation;
					}
					else if ("protocol".Equals(r.Value))
					{
						r.Read();
						var _protocol = context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.Acts.ActProtocol> /* System.Collections.Generic.List`1[[ObveLor.Core.Model.Acts.ActProtocol, ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null]] */), new JsonSerializationContext("protocol", context.JsonContext, retVal, context));
						if(_protocol != null)
						    ((ObveLor.Core.Model.Acts.Act)retVal).Protocols = (System.Collections.Generic.List<ObveLor.Core.Model.Acts.ActProtocol> /* System.Collections.Generic.List`1[[ObveLor.Core.Model.Acts.ActProtocol, ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null]] */)_protocol;
					}
					else if ("tag".Equals(r.Value))
					{
						r.Read();
						var _tag = context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.ActTag> /* System.Collections.Generic.List`1[[ObveLor.Core.Model.DataTypes.ActTag, ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null]] */), new JsonSerializationContext("tag", context.JsonContext, retVal, context));
						if(_tag != null)
						    ((ObveLor.Core.Model.Acts.Act)retVal).Tags = (System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.ActTag> /* System.Collections.Generic.List`1[[ObveLor.Core.Model.DataTypes.ActTag, ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null]] */)_tag;
					}
					else if ("note".Equals(r.Value))
					{
						r.Read();
						var _note = context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.ActNote> /* System.Collections.Generic.List`1[[ObveLor.Core.Model.DataTypes.ActNote, ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null]] */), new JsonSerializationContext("note", context.JsonContext, retVal, context));
						if(_note != null)
						    ((ObveLor.Core.Model.Acts.Act)retVal).Notes = (System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.ActNote> /* System.Collections.Generic.List`1[[ObveLor.Core.Model.DataTypes.ActNote, ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null]] */)_note;
					}
					else if ("extension".Equals(r.Value))
					{
						r.Read();
						var _extension = context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.ActExtension> /* System.Collections.Generic.List`1[[ObveLor.Core.Model.DataTypes.ActExtension, ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null]] */), new JsonSerializationContext("extension", context.JsonContext, retVal, context));
						if(_extension != null)
						    ((ObveLor.Core.Model.Acts.Act)retVal).Extensions = (System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.ActExtension> /* System.Collections.Generic.List`1[[ObveLor.Core.Model.DataTypes.ActExtension, ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null]] */)_extension;
					}
					else if ("policy".Equals(r.Value))
					{
						r.Read();
						var _policy = context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.Security.SecurityPolicyInstance> /* System.Collections.Generic.List`1[[ObveLor.Core.Model.Security.SecurityPolicyInstance, ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null]] */), new JsonSerializationContext("policy", context.JsonContext, retVal, context));
						if(_policy != null)
						    ((ObveLor.Core.Model.Acts.Act)retVal).Policies = (System.Collections.Generic.List<ObveLor.Core.Model.Security.SecurityPolicyInstance> /* System.Collections.Generic.List`1[[ObveLor.Core.Model.Security.SecurityPolicyInstance, ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null]] */)_policy;
					}
					else if ("relationship".Equals(r.Value))
					{
						r.Read();
						var _relationship = context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.Acts.ActRelationship> /* System.Collections.Generic.List`1[[ObveLor.Core.Model.Acts.ActRelationship, ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null]] */), new JsonSerializationContext("relationship", context.JsonContext, retVal, context));
						if(_relationship != null)
						    ((ObveLor.Core.Model.Acts.Act)retVal).Relationships = (System.Collections.Generic.List<ObveLor.Core.Model.Acts.ActRelationship> /* System.Collections.Generic.List`1[[ObveLor.Core.Model.Acts.ActRelationship, ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null]] */)_relationship;
					}
					else if ("identifier".Equals(r.Value))
					{
						r.Read();
						var _identifier = context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.ActIdentifier> /* System.Collections.Generic.List`1[[ObveLor.Core.Model.DataTypes.ActIdentifier, ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null]] */), new JsonSerializationContext("identifier", context.JsonContext, retVal, context));
						if(_identifier != null)
						    ((ObveLor.Core.Model.Acts.Act)retVal).Identifiers = (System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.ActIdentifier> /* System.Collections.Generic.List`1[[ObveLor.Core.Model.DataTypes.ActIdentifier, ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null]] */)_identifier;
					}
					else if ("typeConceptModel".Equals(r.Value))
					{
						r.Read();
						// Concept model objects and their keys are separate JSON properties and
						// are assigned independently of each other. This method does not check
						// that a model and its key agree.
						var _typeConceptModel = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new JsonSerializationContext("typeConceptModel", context.JsonContext, retVal, context));
						if(_typeConceptModel != null)
						    ((ObveLor.Core.Model.Acts.Act)retVal).TypeConcept = (ObveLor.Core.Model.DataTypes.Concept)_typeConceptModel;
					}
					else if ("statusConceptModel".Equals(r.Value))
					{
						r.Read();
						var _statusConceptModel = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new JsonSerializationContext("statusConceptModel", context.JsonContext, retVal, context));
						if(_statusConceptModel != null)
						    ((ObveLor.Core.Model.Acts.Act)retVal).StatusConcept = (ObveLor.Core.Model.DataTypes.Concept)_statusConceptModel;
					}
					else if ("reasonConceptModel".Equals(r.Value))
					{
						r.Read();
						var _reasonConceptModel = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new JsonSerializationContext("reasonConceptModel", context.JsonContext, retVal, context));
						if(_reasonConceptModel != null)
						    ((ObveLor.Core.Model.Acts.Act)retVal).ReasonConcept = (ObveLor.Core.Model.DataTypes.Concept)_reasonConceptModel;
					}
					else if ("moodConceptModel".Equals(r.Value))
					{
						r.Read();
						var _moodConceptModel = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new JsonSerializationContext("moodConceptModel", context.JsonContext, retVal, context));
						if(_moodConceptModel != null)
						    ((ObveLor.Core.Model.Acts.Act)retVal).MoodConcept = (ObveLor.Core.Model.DataTypes.Concept)_moodConceptModel;
					}
					else if ("classConceptModel".Equals(r.Value))
					{
						r.Read();
						var _classConceptModel = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new JsonSerializationContext("classConceptModel", context.JsonContext, retVal, context));
						if(_classConceptModel != null)
						    ((ObveLor.Core.Model.Acts.Act)retVal).ClassConcept = (ObveLor.Core.Model.DataTypes.Concept)_classConceptModel;
					}
					else if ("typeConcept".Equals(r.Value))
					{
						r.Read();
						// Concept keys are read as nullable GUIDs, so a JSON null returns null and
						// leaves the key unset.
						var _typeConcept = context.JsonContext.ReadElementUtil(r, typeof(System.Guid? /* System.Nullable`1[[System.Guid, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]] */), new JsonSerializationContext("typeConcept", context.JsonContext, retVal, context));
						if(_typeConcept != null)
						    ((ObveLor.Core.Model.Acts.Act)retVal).TypeConceptKey = (System.Guid? /* System.Nullable`1[[System.Guid, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]] */)_typeConcept;
					}
					else if ("statusConcept".Equals(r.Value))
					{
						r.Read();
						var _statusConcept = context.JsonContext.ReadElementUtil(r, typeof(System.Guid? /* System.Nullable`1[[System.Guid, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]] */), new JsonSerializationContext("statusConcept", context.JsonContext, retVal, context));
						if(_statusConcept != null)
						    ((ObveLor.Core.Model.Acts.Act)retVal).StatusConceptKey = (System.Guid? /* System.Nullable`1[[System.Guid, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]] */)_statusConcept;
					}
					else if ("reasonConcept".Equals(r.Value))
					{
						r.Read();
						var _reasonConcept = context.JsonContext.ReadElementUtil(r, typeof(System.Guid? /* System.Nullable`1[[System.Guid, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]] */), new JsonSerializationContext("reasonConcept", context.JsonContext, retVal, context));
						if(_reasonConcept != null)
						    ((ObveLor.Core.Model.Acts.Act)retVal).ReasonConceptKey = (System.Guid? /* System.Nullable`1[[System.Guid, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]] */)_reasonConcept;
					}
					else if ("moodConcept".Equals(r.Value))
					{
						r.Read();
						var _moodConcept = context.JsonContext.ReadElementUtil(r, typeof(System.Guid? /* System.Nullable`1[[System.Guid, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]] */), new JsonSerializationContext("moodConcept", context.JsonContext, retVal, context));
						if(_moodConcept != null)
						    ((ObveLor.Core.Model.Acts.Act)retVal).MoodConceptKey = (System.Guid? /* System.Nullable`1[[System.Guid, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]] */)_moodConcept;
					}
					else if ("classConcept".Equals(r.Value))
					{
						r.Read();
						var _classConcept = context.JsonContext.ReadElementUtil(r, typeof(System.Guid? /* System.Nullable`1[[System.Guid, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]] */), new JsonSerializationContext("classConcept", context.JsonContext, retVal, context));
						if(_classConcept != null)
						    ((ObveLor.Core.Model.Acts.Act)retVal).ClassConceptKey = (System.Guid? /* System.Nullable`1[[System.Guid, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]] */)_classConcept;
					}
					else if ("stopTime".Equals(r.Value))
					{
						r.Read();
						// Act, start and stop times are accepted only in their string form,
						// matching what Serialize writes for them.
						var _stopTime = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("stopTime", context.JsonContext, retVal, context));
						if(_stopTime != null)
						    ((ObveLor.Core.Model.Acts.Act)retVal).StopTimeXml = (string)_stopTime;
					}
					else if ("startTime".Equals(r.Value))
					{
						r.Read();
						var _startTime = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("startTime", context.JsonContext, retVal, context));
						if(_startTime != null)
						    ((ObveLor.Core.Model.Acts.Act)retVal).StartTimeXml = (string)_startTime;
					}
					else if ("actTime".Equals(r.Value))
					{
						r.Read();
						var _actTime = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("actTime", context.JsonContext, retVal, context));
						if(_actTime != null)
						    ((ObveLor.Core.Model.Acts.Act)retVal).ActTimeXml = (string)_actTime;
					}
					else if ("templateModel".Equals(r.Value))
					{
						r.Read();
						// The template arrives as a full definition object under "templateModel"
						// and as a key under "template". Both may be set.
						var _templateModel = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.TemplateDefinition), new JsonSerializationContext("templateModel", context.JsonContext, retVal, context));
						if(_templateModel != null)
						    ((ObveLor.Core.Model.Acts.Act)retVal).Template = (ObveLor.Core.Model.DataTypes.TemplateDefinition)_templateModel;
					}
					else if ("template".Equals(r.Value))
					{
						r.Read();
						var _template = context.JsonContext.ReadElementUtil(r, typeof(System.Guid? /* System.Nullable`1[[System.Guid, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]] */), new JsonSerializationContext("template", context.JsonContext, retVal, context));
						if(_template != null)
						    ((ObveLor.Core.Model.Acts.Act)retVal).TemplateKey = (System.Guid? /* System.Nullable`1[[System.Guid, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]] */)_template;
					}
					else if ("isNegated".Equals(r.Value))
					{
						r.Read();
						// Read as a non-nullable bool, so only a boolean result is assigned.
						var _isNegated = context.JsonContext.ReadElementUtil(r, typeof(System.Boolean /* System.Boolean */), new JsonSerializationContext("isNegated", context.JsonContext, retVal, context));
						if(_isNegated != null)
						    ((ObveLor.Core.Model.Acts.Act)retVal).IsNegated = (System.Boolean /* System.Boolean */)_isNegated;
					}
					else if ("$type".Equals(r.Value))
					{
						// Reads the "$type" value as a string and binds it to a type through the
						// model binder. Only a type other than control act changes the flow. A
						// matching type just continues the loop.
						Type type = m_binder.BindToType("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString());
						if (type != typeof(ObveLor.Core.Model.Acts.ControlAct))
						{
							// The other formatter continues from the current reader position. That
							// is why the depth adjustment at the start of Deserialize exists.
							var jser = context.JsonContext.GetFormatter(type);
							// The delegated result is cast back to control act, so the named type
							// has to be a control act or derive from it, or this cast throws.
							var retVal_alt = (ObveLor.Core.Model.Acts.ControlAct)jser.Deserialize(r, type, context);
							// Copies what was already read into the new object, so properties that
							// appeared before "$type" are kept. Properties after it are read by
							// the other formatter.
							retVal_alt.CopyObjectData(retVal, true);
							return retVal_alt;
						}
					}
					else
						r.Skip();
				else if (r.TokenType == JsonToken.EndObject && r.Depth == initialDepth)
					return retVal;
				else
					throw new JsonSerializationException("JSON in invalid state");
			// Reached only when the reader runs out of tokens before the closing EndObject, in
			// which case the partly filled act is returned without an error.
			return retVal;
		}

		/// <summary>
		/// From simple value
		/// </summary>
		public object FromSimpleValue(object o)
		{
			// Always returns null, whatever the input: control acts have no simple-value form in
			// this formatter.
			return null;
		}

		/// <summary>
		/// Gets the simple value of the the type formatter
		/// </summary>
		public object GetSimpleValue(object o)
		{
			// Always returns null, so no control act is reduced to a single scalar by this
			// formatter.
			return null;
		}

		#endregion

		/// <summary>
		/// Gets the type handler for this context
		/// </summary>
		public Type HandlesType
		{
			get
			{
				// The type reported here is the same one Deserialize compares against when it sees
				// "$type".
				return typeof(ObveLor.Core.Model.Acts.ControlAct);
			}
		}

		// Model binder 
		private ModelSerializationBinder m_binder = new ModelSerializationBinder();

        /// <summary>
        /// Trace source for this object
        /// </summary>
        private ObveLor.Core.Diagnostics.Tracer m_tracer = Diagnostics.Tracer.GetTracer(typeof(ControlActViewModelSerializer));


    }
}
