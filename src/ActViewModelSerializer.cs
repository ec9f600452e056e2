/*
 * Converts an Act to and from JSON one property at a time, using the JsonSerializationContext
 * passed in to decide which properties are emitted and how nested values are read and written.
 * Serialize writes simple keys, times in their string form, and related models or collections.
 * When a related value is absent and the context asks for it to be force-loaded, Serialize fetches
 * it through the JSON context, attaches it to the act, writes it, and records a miss when nothing
 * is found. If anything was fetched and the act is a stored, versioned record, the act is handed
 * to the data caching service. Deserialize walks the property names of one JSON object, reads each
 * known one into a new Act, and hands off to another formatter when a $type names a subtype.
 */
using Newtonsoft.Json;
using ObveLor.Core.Applets.ViewModel;
using ObveLor.Core.Applets.ViewModel.Json;
using ObveLor.Core.Diagnostics;
using ObveLor.Core.Model.DataTypes;
using ObveLor.Core.Model.Serialization;
using ObveLor.Core.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace ObveLor.Core.Model.Json.Formatter
{
	/// <summary>
	/// Represents a view model serializer for class Act.
	/// </summary>
	public class ActViewModelSerializer : IJsonViewModelTypeFormatter
	{
		/// <summary>
		/// Gets the type this formatter handles.
		/// </summary>
		public Type HandlesType
		{
			// Deserialize compares a bound $type against this same class, so a $type naming Act
			// keeps reading into the Act built here instead of delegating.
			get
			{
				return typeof(ObveLor.Core.Model.Acts.Act);
			}
		}

		/// <summary>
		/// Serialize to a stream.
		/// </summary>
		public void Serialize(JsonWriter w, IdentifiedData o, JsonSerializationContext context)
		{
			// The null check comes before the cast, so a null argument reports
			// ArgumentNullException instead of reaching the catch block below.
			if (o == null) throw new ArgumentNullException("o");
			// propLoaded turns true whenever a related model or collection is fetched during this
			// call; it is the first condition of the caching step at the end.
			Acts.Act ext = null;
			bool propLoaded = false;
			try
			{
				// A cast to a type that is not Act or a subclass of it throws
				// InvalidCastException; the catch traces it and rethrows it as ArgumentException
				// naming the actual and expected types, without the original as inner exception.
				ext = (ObveLor.Core.Model.Acts.Act)o;
			}
			catch (Exception e)
			{
				m_tracer.TraceError(String.Format("Casting Error: {0}", e));
				throw new ArgumentException(String.Format("Invalid type {0} provided, expected {1}", o.GetType(), typeof(Acts.Act)));
			}

			// Write property IsNegated
			if (context.ShouldSerialize("isNegated"))
			{
				// IsNegated has no presence check, so false is written as well as true whenever
				// the name is selected.
				context.JsonContext.WritePropertyUtil(w, "isNegated", ext.IsNegated, context, false);
			}

			// Write property TemplateKey
			if (context.ShouldSerialize("template"))
			{
				// Nullable keys are written only when they have a value, so a missing key leaves
				// the property out of the JSON instead of writing null.
				if (ext.TemplateKey.HasValue)
					context.JsonContext.WritePropertyUtil(w, "template", ext.TemplateKey, context, false);
			}

			// Write property Template
			if (context.ShouldSerialize("templateModel"))
			{
				// Related-model pattern shared by the template and the five concepts: an attached
				// model is written as it is; otherwise it is fetched only if the act has a Key and
				// the context asks for a force load. If the act has no Key, nothing is written and
				// no miss is recorded.
				if (ext.Template == null)
				{
					// The force-load decision is keyed by the property name and the act's own Key,
					// while the fetch below uses the related TemplateKey.
					if (ext.Key.HasValue && context.ShouldForceLoad("templateModel", ext.Key.Value))
					{
						DataTypes.TemplateDefinition propResult = null;
						// The nullable TemplateKey is passed through as is; a null result falls
						// into the miss branch below.
						propResult =  context.JsonContext.LoadRelated<DataTypes.TemplateDefinition>(ext.TemplateKey);
						if (propResult != null)
						{
							// The loaded model is assigned to the caller's act, so the object is
							// changed by serializing it, and a later pass over the same instance
							// takes the else branch.
							ext.Template = propResult;
							propLoaded = true;
							context.JsonContext.WritePropertyUtil(w, "templateModel", ext.Template, context, false);
						}
						else
						{
							// The miss is recorded under the property name and the act's Key, the
							// same pair that was given to ShouldForceLoad.
							context.RegisterMissTarget("templateModel", ext.Key.Value);
						}
					}
				}
				else 
				{
					context.JsonContext.WritePropertyUtil(w, "templateModel", ext.Template, context, false);
				}
			}

			// Write property ActTime
			if (context.ShouldSerialize("actTime"))
			{
				// Times are written from their string form (ActTimeXml) and not from a date value;
				// a null string leaves the property out.
				if (ext.ActTimeXml != null)
					context.JsonContext.WritePropertyUtil(w, "actTime", ext.ActTimeXml, context, false);
			}

			// Write property StartTime
			if (context.ShouldSerialize("startTime"))
			{
				if (ext.StartTimeXml != null)
					context.JsonContext.WritePropertyUtil(w, "startTime", ext.StartTimeXml, context, false);
			}

			// Write property StopTime
			if (context.ShouldSerialize("stopTime"))
			{
				if (ext.StopTimeXml != null)
					context.JsonContext.WritePropertyUtil(w, "stopTime", ext.StopTimeXml, context, false);
			}

			// Write property ClassConceptKey
			if (context.ShouldSerialize("classConcept"))
			{
				if (ext.ClassConceptKey.HasValue)
					context.JsonContext.WritePropertyUtil(w, "classConcept", ext.ClassConceptKey, context, false);
			}

			// Write property MoodConceptKey
			if (context.ShouldSerialize("moodConcept"))
			{
				if (ext.MoodConceptKey.HasValue)
					context.JsonContext.WritePropertyUtil(w, "moodConcept", ext.MoodConceptKey, context, false);
			}

			// Write property ReasonConceptKey
			if (context.ShouldSerialize("reasonConcept"))
			{
				if (ext.ReasonConceptKey.HasValue)
					context.JsonContext.WritePropertyUtil(w, "reasonConcept", ext.ReasonConceptKey, context, false);
			}

			// Write property StatusConceptKey
			if (context.ShouldSerialize("statusConcept"))
			{
				if (ext.StatusConceptKey.HasValue)
					context.JsonContext.WritePropertyUtil(w, "statusConcept", ext.StatusConceptKey, context, false);
			}

			// Write property TypeConceptKey
			if (context.ShouldSerialize("typeConcept"))
			{
				if (ext.TypeConceptKey.HasValue)
					context.JsonContext.WritePropertyUtil(w, "typeConcept", ext.TypeConceptKey, context, false);
			}

			// Write property ClassConcept
			if (context.ShouldSerialize("classConceptModel"))
			{
				// Same fetch-or-write pattern as the template, with the model looked up by
				// ClassConceptKey.
				if (ext.ClassConcept == null)
				{
					if (ext.Key.HasValue && context.ShouldForceLoad("classConceptModel", ext.Key.Value))
					{
						DataTypes.Concept propResult = null;
						// If ClassConceptKey is null the lookup still runs, and a null result is
						// recorded as a miss under "classConceptModel".
						propResult =  context.JsonContext.LoadRelated<DataTypes.Concept>(ext.ClassConceptKey);
						if (propResult != null)
						{
							ext.ClassConcept = propResult;
							propLoaded = true;
							context.JsonContext.WritePropertyUtil(w, "classConceptModel", ext.ClassConcept, context, false);
						}
						else
						{
							context.RegisterMissTarget("classConceptModel", ext.Key.Value);
						}
					}
				}
				else 
				{
					context.JsonContext.WritePropertyUtil(w, "classConceptModel", ext.ClassConcept, context, false);
				}
			}

			// Write property MoodConcept
			if (context.ShouldSerialize("moodConceptModel"))
			{
				// Mood concept follows the same pattern, looked up by MoodConceptKey.
				if (ext.MoodConcept == null)
				{
					if (ext.Key.HasValue && context.ShouldForceLoad("moodConceptModel", ext.Key.Value))
					{
						DataTypes.Concept propResult = null;
						propResult =  context.JsonContext.LoadRelated<DataTypes.Concept>(ext.MoodConceptKey);
						if (propResult != null)
						{
							ext.MoodConcept = propResult;
							propLoaded = true;
							context.JsonContext.WritePropertyUtil(w, "moodConceptModel", ext.MoodConcept, context, false);
						}
						else
						{
							context.RegisterMissTarget("moodConceptModel", ext.Key.Value);
						}
					}
				}
				else 
				{
					context.JsonContext.WritePropertyUtil(w, "moodConceptModel", ext.MoodConcept, context, false);
				}
			}

			// Write property ReasonConcept
			if (context.ShouldSerialize("reasonConceptModel"))
			{
				// Reason concept follows the same pattern, looked up by ReasonConceptKey.
				if (ext.ReasonConcept == null)
				{
					if (ext.Key.HasValue && context.ShouldForceLoad("reasonConceptModel", ext.Key.Value))
					{
						DataTypes.Concept propResult = null;
						propResult =  context.JsonContext.LoadRelated<DataTypes.Concept>(ext.ReasonConceptKey);
						if (propResult != null)
						{
							ext.ReasonConcept = propResult;
							propLoaded = true;
							context.JsonContext.WritePropertyUtil(w, "reasonConceptModel", ext.ReasonConcept, context, false);
						}
						else
						{
							context.RegisterMissTarget("reasonConceptModel", ext.Key.Value);
						}
					}
				}
				else 
				{
					context.JsonContext.WritePropertyUtil(w, "reasonConceptModel", ext.ReasonConcept, context, false);
				}
			}

			// Write property StatusConcept
			if (context.ShouldSerialize("statusConceptModel"))
			{
				// Status concept follows the same pattern, looked up by StatusConceptKey.
				if (ext.StatusConcept == null)
				{
					if (ext.Key.HasValue && context.ShouldForceLoad("statusConceptModel", ext.Key.Value))
					{
						DataTypes.Concept propResult = null;
						propResult =  context.JsonContext.LoadRelated<DataTypes.Concept>(ext.StatusConceptKey);
						if (propResult != null)
						{
							ext.StatusConcept = propResult;
							propLoaded = true;
							context.JsonContext.WritePropertyUtil(w, "statusConceptModel", ext.StatusConcept, context, false);
						}
						else
						{
							context.RegisterMissTarget("statusConceptModel", ext.Key.Value);
						}
					}
				}
				else 
				{
					context.JsonContext.WritePropertyUtil(w, "statusConceptModel", ext.StatusConcept, context, false);
				}
			}

			// Write property TypeConcept
			if (context.ShouldSerialize("typeConceptModel"))
			{
				// Type concept follows the same pattern, looked up by TypeConceptKey.
				if (ext.TypeConcept == null)
				{
					if (ext.Key.HasValue && context.ShouldForceLoad("typeConceptModel", ext.Key.Value))
					{
						DataTypes.Concept propResult = null;
						propResult =  context.JsonContext.LoadRelated<DataTypes.Concept>(ext.TypeConceptKey);
						if (propResult != null)
						{
							ext.TypeConcept = propResult;
							propLoaded = true;
							context.JsonContext.WritePropertyUtil(w, "typeConceptModel", ext.TypeConcept, context, false);
						}
						else
						{
							context.RegisterMissTarget("typeConceptModel", ext.Key.Value);
						}
					}
				}
				else 
				{
					context.JsonContext.WritePropertyUtil(w, "typeConceptModel", ext.TypeConcept, context, false);
				}
			}

			// Write property Identifiers
			if (context.ShouldSerialize("identifier"))
			{
				// Collection pattern used by identifiers, relationships, policies, extensions,
				// notes, tags, protocols and participations: a null or empty list counts as not
				// loaded. For example, with Identifiers empty and a force load granted, a fetch
				// returning 2 items assigns and writes those 2; a fetch returning 0 records a miss
				// and writes no "identifier" property.
				if (ext.Identifiers == null || ext.Identifiers.Count == 0)
				{
					if (ext.Key.HasValue && context.ShouldForceLoad("identifier", ext.Key.Value))
					{
						List<DataTypes.ActIdentifier> propResult = null;
						// Collections are fetched by the act's own Key, not by a related key; the
						// results are copied into a new List so Count can be tested and the list
						// assigned to the act.
						propResult =  new List<DataTypes.ActIdentifier>(context.JsonContext.LoadCollection<DataTypes.ActIdentifier>(ext.Key.Value));
						if (propResult.Count > 0)
						{
							ext.Identifiers = propResult;
							propLoaded = true;
							context.JsonContext.WritePropertyUtil(w, "identifier", ext.Identifiers, context, false);
						}
						else
						{
							context.RegisterMissTarget("identifier", ext.Key.Value);
						}
					}
				}
				else 
				{
					context.JsonContext.WritePropertyUtil(w, "identifier", ext.Identifiers, context, false);
				}
			}

			// Write property Relationships
			if (context.ShouldSerialize("relationship"))
			{
				// An empty Relationships list is treated like a null one, so a loaded but empty
				// list triggers a fetch when force loading is granted.
				if (ext.Relationships == null || ext.Relationships.Count == 0)
				{
					if (ext.Key.HasValue && context.ShouldForceLoad("relationship", ext.Key.Value))
					{
						List<ObveLor.Core.Model.Acts.ActRelationship> propResult = null;
						propResult =  new List<ObveLor.Core.Model.Acts.ActRelationship>(context.JsonContext.LoadCollection<ObveLor.Core.Model.Acts.ActRelationship>(ext.Key.Value));
						if (propResult.Count > 0)
						{
							ext.Relationships = propResult;
							propLoaded = true;
							context.JsonContext.WritePropertyUtil(w, "relationship", ext.Relationships, context, false);
						}
						else
						{
							context.RegisterMissTarget("relationship", ext.Key.Value);
						}
					}
				}
				else 
				{
					context.JsonContext.WritePropertyUtil(w, "relationship", ext.Relationships, context, false);
				}
			}

			// Write property Policies
			if (context.ShouldSerialize("policy"))
			{
				// Policies follow the same collection pattern; the list is typed on the security
				// policy instance model.
				if (ext.Policies == null || ext.Policies.Count == 0)
				{
					if (ext.Key.HasValue && context.ShouldForceLoad("policy", ext.Key.Value))
					{
						List<ObveLor.Core.Model.Security.SecurityPolicyInstance> propResult = null;
						propResult =  new List<ObveLor.Core.Model.Security.SecurityPolicyInstance>(context.JsonContext.LoadCollection<ObveLor.Core.Model.Security.SecurityPolicyInstance>(ext.Key.Value));
						if (propResult.Count > 0)
						{
							ext.Policies = propResult;
							propLoaded = true;
							context.JsonContext.WritePropertyUtil(w, "policy", ext.Policies, context, false);
						}
						else
						{
							context.RegisterMissTarget("policy", ext.Key.Value);
						}
					}
				}
				else 
				{
					context.JsonContext.WritePropertyUtil(w, "policy", ext.Policies, context, false);
				}
			}

			// Write property Extensions
			if (context.ShouldSerialize("extension"))
			{
				// Extensions follow the same collection pattern, fetched by the act's Key.
				if (ext.Extensions == null || ext.Extensions.Count == 0)
				{
					if (ext.Key.HasValue && context.ShouldForceLoad("extension", ext.Key.Value))
					{
						List<DataTypes.ActExtension> propResult = null;
						propResult =  new List<DataTypes.ActExtension>(context.JsonContext.LoadCollection<DataTypes.ActExtension>(ext.Key.Value));
						if (propResult.Count > 0)
						{
							ext.Extensions = propResult;
							propLoaded = true;
							context.JsonContext.WritePropertyUtil(w, "extension", ext.Extensions, context, false);
						}
						else
						{
							context.RegisterMissTarget("extension", ext.Key.Value);
						}
					}
				}
				else 
				{
					context.JsonContext.WritePropertyUtil(w, "extension", ext.Extensions, context, false);
				}
			}

			// Write property Notes
			if (context.ShouldSerialize("note"))
			{
				// Notes follow the same collection pattern, fetched by the act's Key.
				if (ext.Notes == null || ext.Notes.Count == 0)
				{
					if (ext.Key.HasValue && context.ShouldForceLoad("note", ext.Key.Value))
					{
						List<DataTypes.ActNote> propResult = null;
						propResult =  new List<DataTypes.ActNote>(context.JsonContext.LoadCollection<DataTypes.ActNote>(ext.Key.Value));
						if (propResult.Count > 0)
						{
							ext.Notes = propResult;
							propLoaded = true;
							context.JsonContext.WritePropertyUtil(w, "note", ext.Notes, context, false);
						}
						else
						{
							context.RegisterMissTarget("note", ext.Key.Value);
						}
					}
				}
				else 
				{
					context.JsonContext.WritePropertyUtil(w, "note", ext.Notes, context, false);
				}
			}

			// Write property Tags
			if (context.ShouldSerialize("tag"))
			{
				// Tags follow the same collection pattern, fetched by the act's Key.
				if (ext.Tags == null || ext.Tags.Count == 0)
				{
					if (ext.Key.HasValue && context.ShouldForceLoad("tag", ext.Key.Value))
					{
						List<DataTypes.ActTag> propResult = null;
						propResult =  new List<DataTypes.ActTag>(context.JsonContext.LoadCollection<DataTypes.ActTag>(ext.Key.Value));
						if (propResult.Count > 0)
						{
							ext.Tags = propResult;
							propLoaded = true;
							context.JsonContext.WritePropertyUtil(w, "tag", ext.Tags, context, false);
						}
						else
						{
							context.RegisterMissTarget("tag", ext.Key.Value);
						}
					}
				}
				else 
				{
					context.JsonContext.WritePropertyUtil(w, "tag", ext.Tags, context, false);
				}
			}

			// Write property Protocols
			if (context.ShouldSerialize("protocol"))
			{
				// Protocols follow the same collection pattern, fetched by the act's Key.
				if (ext.Protocols == null || ext.Protocols.Count == 0)
				{
					if (ext.Key.HasValue && context.ShouldForceLoad("protocol", ext.Key.Value))
					{
						List<ObveLor.Core.Model.Acts.ActProtocol> propResult = null;
						propResult =  new List<ObveLor.Core.Model.Acts.ActProtocol>(context.JsonContext.LoadCollection<ObveLor.Core.Model.Acts.ActProtocol>(ext.Key.Value));
						if (propResult.Count > 0)
						{
							ext.Protocols = propResult;
							propLoaded = true;
							context.JsonContext.WritePropertyUtil(w, "protocol", ext.Protocols, context, false);
						}
						else
						{
							context.RegisterMissTarget("protocol", ext.Key.Value);
						}
					}
				}
				else 
				{
					context.JsonContext.WritePropertyUtil(w, "protocol", ext.Protocols, context, false);
				}
			}

			// Write property Participations
			if (context.ShouldSerialize("participation"))
			{
				// Participations follow the same collection pattern and are the last collection
				// written, before the version fields.
				if (ext.Participations == null || ext.Participations.Count == 0)
				{
					if (ext.Key.HasValue && context.ShouldForceLoad("participation", ext.Key.Value))
					{
						List<ObveLor.Core.Model.Acts.ActParticipation> propResult = null;
						propResult =  new List<ObveLor.Core.Model.Acts.ActParticipation>(context.JsonContext.LoadCollection<ObveLor.Core.Model.Acts.ActParticipation>(ext.Key.Value));
						if (propResult.Count > 0)
						{
							ext.Participations = propResult;
							propLoaded = true;
							context.JsonContext.WritePropertyUtil(w, "participation", ext.Participations, context, false);
						}
						else
						{
							context.RegisterMissTarget("participation", ext.Key.Value);
						}
					}
				}
				else 
				{
					context.JsonContext.WritePropertyUtil(w, "participation", ext.Participations, context, false);
				}
			}

			// Write property PreviousVersionKey
			if (context.ShouldSerialize("previousVersion"))
			{
				// The version fields are plain nullable values and are written only when present;
				// no loading happens for them.
				if (ext.PreviousVersionKey.HasValue)
					context.JsonContext.WritePropertyUtil(w, "previousVersion", ext.PreviousVersionKey, context, false);
			}

			// Write property VersionKey
			if (context.ShouldSerialize("version"))
			{
				if (ext.VersionKey.HasValue)
					context.JsonContext.WritePropertyUtil(w, "version", ext.VersionKey, context, false);
			}

			// Write property VersionSequence
			if (context.ShouldSerialize("sequence"))
			{
				// VersionSequence is read back as a nullable decimal by Deserialize under the same
				// "sequence" name.
				if (ext.VersionSequence.HasValue)
					context.JsonContext.WritePropertyUtil(w, "sequence", ext.VersionSequence, context, false);
			}

			// Write property CreationTime
			if (context.ShouldSerialize("creationTimeModel"))
			{
				// CreationTime is a non-nullable DateTimeOffset (Deserialize casts it that way),
				// so it has no presence check; if both names are selected, both the value form and
				// the string form below are emitted.
				context.JsonContext.WritePropertyUtil(w, "creationTimeModel", ext.CreationTime, context, false);
			}

			// Write property CreationTime
			if (context.ShouldSerialize("creationTime"))
			{
				if (ext.CreationTimeXml != null)
					context.JsonContext.WritePropertyUtil(w, "creationTime", ext.CreationTimeXml, context, false);
			}

			// Write property ObsoletionTime
			if (context.ShouldSerialize("obsoletionTimeModel"))
			{
				// ObsoletionTime is nullable, so the value form is written only when it is set,
				// next to its string form under "obsoletionTime".
				if (ext.ObsoletionTime.HasValue)
					context.JsonContext.WritePropertyUtil(w, "obsoletionTimeModel", ext.ObsoletionTime, context, false);
			}

			// Write property ObsoletionTime
			if (context.ShouldSerialize("obsoletionTime"))
			{
				if (ext.ObsoletionTimeXml != null)
					context.JsonContext.WritePropertyUtil(w, "obsoletionTime", ext.ObsoletionTimeXml, context, false);
			}

			// Write property CreatedByKey
			if (context.ShouldSerialize("createdBy"))
			{
				// createdBy and obsoletedBy carry only keys here; Deserialize also accepts full
				// user models under createdByModel and obsoletedByModel, which this method does
				// not write.
				if (ext.CreatedByKey.HasValue)
					context.JsonContext.WritePropertyUtil(w, "createdBy", ext.CreatedByKey, context, false);
			}

			// Write property ObsoletedByKey
			if (context.ShouldSerialize("obsoletedBy"))
			{
				if (ext.ObsoletedByKey.HasValue)
					context.JsonContext.WritePropertyUtil(w, "obsoletedBy", ext.ObsoletedByKey, context, false);
			}

			// Write property Key
			if (context.ShouldSerialize("id"))
			{
				// The act's own id is written last; the loading steps above still work without it
				// being selected because they read ext.Key directly.
				if (ext.Key.HasValue)
					context.JsonContext.WritePropertyUtil(w, "id", ext.Key, context, false);
			}

			// Caching runs only when this call fetched something, the act is not New, and both Key
			// and VersionKey are set. If the service lookup returns null, the null-conditional
			// call skips the add.
			if (propLoaded && ext.LoadState != LoadState.New && ext.Key.HasValue && ext.VersionKey.HasValue)
			{
				((IDataCachingService)ApplicationServiceContext.Current.GetService(typeof(IDataCachingService)))?.Add(ext);
			}

		}

		/// <summary>
		/// Deserialize an object.
		/// </summary>
		public object Deserialize(JsonReader r, Type asType, JsonSerializationContext context)
		{
			// Properties are filled into this new Act as their names arrive, so JSON property
			// order does not matter, except for the $type handoff.
			Acts.Act retVal = new Acts.Act();
			// stack is the depth at which the object's closing EndObject will appear. On a
			// StartObject at depth 0 it stays 0. When entered on the $type value from the handoff
			// below (depth 1 inside the object), it drops to 0 to match the enclosing object's
			// EndObject.
			var stack = r.Depth;
			if (r.TokenType != JsonToken.StartObject)
				stack--;

			// Each PropertyName token is dispatched by name, unknown names are skipped together
			// with their value, and any other token must be the matching EndObject; anything else
			// throws JsonSerializationException.
			while(r.Read())
			{
				if(r.TokenType == JsonToken.PropertyName)
				{
					// Every branch advances to the value with r.Read and reads it through
					// ReadElementUtil, using a child context that carries the property name and
					// retVal as parent. It assigns only a non-null result, so a JSON null leaves
					// the Act's default in place.
					if("id".Equals(r.Value))
					{
						r.Read();
						// Keys are read as Guid?, so the cast to Guid? below matches what
						// ReadElementUtil was asked for.
						var propValue = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("id", context.JsonContext, retVal, context));
						if (propValue != null)
							retVal.Key = (Guid?)propValue;
					}
					else if("obsoletedBy".Equals(r.Value))
					{
						r.Read();
						var propValue = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("obsoletedBy", context.JsonContext, retVal, context));
						if (propValue != null)
							retVal.ObsoletedByKey = (Guid?)propValue;
					}
					else if("createdBy".Equals(r.Value))
					{
						r.Read();
						var propValue = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("createdBy", context.JsonContext, retVal, context));
						if (propValue != null)
							retVal.CreatedByKey = (Guid?)propValue;
					}
					else if("obsoletedByModel".Equals(r.Value))
					{
						r.Read();
						// The full user models are read into ObsoletedBy and CreatedBy; both are
						// separate from the key properties handled above.
						var propValue = context.JsonContext.ReadElementUtil(r, typeof(Security.SecurityUser), new JsonSerializationContext("obsoletedByModel", context.JsonContext, retVal, context));
						if (propValue != null)
							retVal.ObsoletedBy = (Security.SecurityUser)propValue;
					}
					else if("createdByModel".Equals(r.Value))
					{
						r.Read();
						var propValue = context.JsonContext.ReadElementUtil(r, typeof(Security.SecurityUser), new JsonSerializationContext("createdByModel", context.JsonContext, retVal, context));
						if (propValue != null)
							retVal.CreatedBy = (Security.SecurityUser)propValue;
					}

					else if("obsoletionTime".Equals(r.Value))
					{
						r.Read();
						// Time strings are stored in the Xml string properties as received; this
						// method does no date parsing.
						var propValue = context.JsonContext.ReadElementUtil(r, typeof(String), new JsonSerializationContext("obsoletionTime", context.JsonContext, retVal, context));
						if (propValue != null)
							retVal.ObsoletionTimeXml = (String)propValue;
					}
					else if("obsoletionTimeModel".Equals(r.Value))
					{
						r.Read();
						// obsoletionTimeModel is read as a nullable date, while creationTimeModel
						// below is read as a non-nullable one, matching how Serialize treats each.
						var propValue = context.JsonContext.ReadElementUtil(r, typeof(DateTimeOffset?), new JsonSerializationContext("obsoletionTimeModel", context.JsonContext, retVal, context));
						if (propValue != null)
							retVal.ObsoletionTime = (DateTimeOffset?)propValue;
					}
					else if("creationTime".Equals(r.Value))
					{
						r.Read();
						var propValue = context.JsonContext.ReadElementUtil(r, typeof(String), new JsonSerializationContext("creationTime", context.JsonContext, retVal, context));
						if (propValue != null)
							retVal.CreationTimeXml = (String)propValue;
					}
					else if("creationTimeModel".Equals(r.Value))
					{
						r.Read();
						var propValue = context.JsonContext.ReadElementUtil(r, typeof(DateTimeOffset), new JsonSerializationContext("creationTimeModel", context.JsonContext, retVal, context));
						// A non-null result is unboxed as DateTimeOffset, the same type requested
						// from ReadElementUtil.
						if (propValue != null)
							retVal.CreationTime = (DateTimeOffset)propValue;
					}

					else if("sequence".Equals(r.Value))
					{
						r.Read();
						// The sequence is read as decimal?, the same nullable type that Serialize
						// checks with HasValue before writing.
						var propValue = context.JsonContext.ReadElementUtil(r, typeof(decimal?), new JsonSerializationContext("sequence", context.JsonContext, retVal, context));
						if (propValue != null)
							retVal.VersionSequence = (decimal?)propValue;
					}
					else if("version".Equals(r.Value))
					{
						r.Read();
						var propValue = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("version", context.JsonContext, retVal, context));
						if (propValue != null)
							retVal.VersionKey = (Guid?)propValue;
					}
					else if("previousVersion".Equals(r.Value))
					{
						r.Read();
						var propValue = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("previousVersion", context.JsonContext, retVal, context));
						if (propValue != null)
							retVal.PreviousVersionKey = (Guid?)propValue;
					}

					else if("participation".Equals(r.Value))
					{
						r.Read();
						// Collections replace the act's whole list with the one read from JSON;
						// items are not merged into an existing list.
						var propValue = context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.Acts.ActParticipation>), new JsonSerializationContext("participation", context.JsonContext, retVal, context));
						if (propValue != null)
							retVal.Participations = (List<ObveLor.Core.Model.Acts.ActParticipation>)propValue;
					}
					else if("protocol".Equals(r.Value))
					{
						r.Read();
						var propValue = context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.Acts.ActProtocol>), new JsonSerializationContext("protocol", context.JsonContext, retVal, context));
						if (propValue != null)
							retVal.Protocols = (List<ObveLor.Core.Model.Acts.ActProtocol>)propValue;
					}
					else if("tag".Equals(r.Value))
					{
						r.Read();
						var propValue = context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.DataTypes.ActTag>), new JsonSerializationContext("tag", context.JsonContext, retVal, context));
						if (propValue != null)
							retVal.Tags = (List<ObveLor.Core.Model.DataTypes.ActTag>)propValue;
					}
					else if("note".Equals(r.Value))
					{
						r.Read();
						var propValue = context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.DataTypes.ActNote>), new JsonSerializationContext("note", context.JsonContext, retVal, context));
						if (propValue != null)
							retVal.Notes = (List<ObveLor.Core.Model.DataTypes.ActNote>)propValue;
					}
					else if("extension".Equals(r.Value))
					{
						r.Read();
						var propValue = context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.DataTypes.ActExtension>), new JsonSerializationContext("extension", context.JsonContext, retVal, context));
						if (propValue != null)
							retVal.Extensions = (List<ObveLor.Core.Model.DataTypes.ActExtension>)propValue;
					}
					else if("policy".Equals(r.Value))
					{
						r.Read();
						var propValue = context.JsonContext.ReadElementUtil(r, typeof(List<Security.SecurityPolicyInstance>), new JsonSerializationContext("policy", context.JsonContext, retVal, context));
						if (propValue != null)
							retVal.Policies = (List<Security.SecurityPolicyInstance>)propValue;
					}
					else if("relationship".Equals(r.Value))
					{
						r.Read();
						var propValue = context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.Acts.ActRelationship>), new JsonSerializationContext("relationship", context.JsonContext, retVal, context));
						if (propValue != null)
							retVal.Relationships = (List<ObveLor.Core.Model.Acts.ActRelationship>)propValue;
					}
					else if("identifier".Equals(r.Value))
					{
						r.Read();
						var propValue = context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.DataTypes.ActIdentifier>), new JsonSerializationContext("identifier", context.JsonContext, retVal, context));
						if (propValue != null)
							retVal.Identifiers = (List<ObveLor.Core.Model.DataTypes.ActIdentifier>)propValue;
					}
					else if("typeConceptModel".Equals(r.Value))
					{
						r.Read();
						// Related models read here are attached as objects and do not set the
						// matching key properties; a separate key property in the JSON sets those.
						var propValue = context.JsonContext.ReadElementUtil(r, typeof(DataTypes.Concept), new JsonSerializationContext("typeConceptModel", context.JsonContext, retVal, context));
						if (propValue != null)
							retVal.TypeConcept = (DataTypes.Concept)propValue;
					}
					else if("statusConceptModel".Equals(r.Value))
					{
						r.Read();
						var propValue = context.JsonContext.ReadElementUtil(r, typeof(DataTypes.Concept), new JsonSerializationContext("statusConceptModel", context.JsonContext, retVal, context));
						if (propValue != null)
							retVal.StatusConcept = (DataTypes.Concept)propValue;
					}
					else if("reasonConceptModel".Equals(r.Value))
					{
						r.Read();
						var propValue = context.JsonContext.ReadElementUtil(r, typeof(DataTypes.Concept), new JsonSerializationContext("reasonConceptModel", context.JsonContext, retVal, context));
						if (propValue != null)
							retVal.ReasonConcept = (DataTypes.Concept)propValue;
					}
					else if("moodConceptModel".Equals(r.Value))
					{
						r.Read();
						var propValue = context.JsonContext.ReadElementUtil(r, typeof(DataTypes.Concept), new JsonSerializationContext("moodConceptModel", context.JsonContext, retVal, context));
						if (propValue != null)
							retVal.MoodConcept = (DataTypes.Concept)propValue;
					}
					else if("classConceptModel".Equals(r.Value))
					{
						r.Read();
						var propValue = context.JsonContext.ReadElementUtil(r, typeof(DataTypes.Concept), new JsonSerializationContext("classConceptModel", context.JsonContext, retVal, context));
						if (propValue != null)
							retVal.ClassConcept = (DataTypes.Concept)propValue;
					}
					else if("typeConcept".Equals(r.Value))
					{
						r.Read();
						// Concept keys are independent of the concept models above, so JSON can
						// carry either, both, or neither.
						var propValue = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("typeConcept", context.JsonContext, retVal, context));
						if (propValue != null)
							retVal.TypeConceptKey = (Guid?)propValue;
					}
					else if("statusConcept".Equals(r.Value))
					{
						r.Read();
						var propValue = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("statusConcept", context.JsonContext, retVal, context));
						if (propValue != null)
							retVal.StatusConceptKey = (Guid?)propValue;
					}
					else if("reasonConcept".Equals(r.Value))
					{
						r.Read();
						var propValue = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("reasonConcept", context.JsonContext, retVal, context));
						if (propValue != null)
							retVal.ReasonConceptKey = (Guid?)propValue;
					}
					else if("moodConcept".Equals(r.Value))
					{
						r.Read();
						var propValue = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("moodConcept", context.JsonContext, retVal, context));
						if (propValue != null)
							retVal.MoodConceptKey = (Guid?)propValue;
					}
					else if("classConcept".Equals(r.Value))
					{
						r.Read();
						var propValue = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("classConcept", context.JsonContext, retVal, context));
						if (propValue != null)
							retVal.ClassConceptKey = (Guid?)propValue;
					}
					else if("stopTime".Equals(r.Value))
					{
						r.Read();
						var propValue = context.JsonContext.ReadElementUtil(r, typeof(String), new JsonSerializationContext("stopTime", context.JsonContext, retVal, context));
						if (propValue != null)
							retVal.StopTimeXml = (String)propValue;
					}
					else if("startTime".Equals(r.Value))
					{
						r.Read();
						var propValue = context.JsonContext.ReadElementUtil(r, typeof(String), new JsonSerializationContext("startTime", context.JsonContext, retVal, context));
						if (propValue != null)
							retVal.StartTimeXml = (String)propValue;
					}
					else if("actTime".Equals(r.Value))
					{
						r.Read();
						var propValue = context.JsonContext.ReadElementUtil(r, typeof(String), new JsonSerializationContext("actTime", context.JsonContext, retVal, context));
						if (propValue != null)
							retVal.ActTimeXml = (String)propValue;
					}
					else if("templateModel".Equals(r.Value))
					{
						r.Read();
						// The template model and the template key are read into separate
						// properties, mirroring "templateModel" and "template" in Serialize.
						var propValue = context.JsonContext.ReadElementUtil(r, typeof(DataTypes.TemplateDefinition), new JsonSerializationContext("templateModel", context.JsonContext, retVal, context));
						if (propValue != null)
							retVal.Template = (DataTypes.TemplateDefinition)propValue;
					}
					else if("template".Equals(r.Value))
					{
						r.Read();
						var propValue = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("template", context.JsonContext, retVal, context));
						if (propValue != null)
							retVal.TemplateKey = (Guid?)propValue;
					}
					else if("isNegated".Equals(r.Value))
					{
						r.Read();
						// isNegated is read as a non-nullable Boolean, so an absent or null value
						// leaves the Act's default.
						var propValue = context.JsonContext.ReadElementUtil(r, typeof(Boolean), new JsonSerializationContext("isNegated", context.JsonContext, retVal, context));
						if (propValue != null)
							retVal.IsNegated = (Boolean)propValue;
					}
					else if("$type".Equals(r.Value))
						{
							// ReadAsString consumes the $type value, and the binder resolves it
							// against the fixed model assembly name given here. When the result is
							// Act itself, reading continues into retVal.
							var typeValue = this.m_binder.BindToType("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString());
							if (typeValue != typeof(Acts.Act))
								{
									// For a subtype, that type's formatter continues on the same
									// reader from the $type value to the end of this object, so
									// this loop does not resume. CopyObjectData is then called on
									// its result with retVal, which holds any properties read
									// before $type, for example an "id" that preceded it.
									var propValue = (Acts.Act)context.JsonContext.GetFormatter(typeValue).Deserialize(r, typeValue, context);
									propValue.CopyObjectData(retVal, true);
									return propValue;
								}
						}
					else
						r.Skip();
				}
				else
					if (r.TokenType == JsonToken.EndObject && r.Depth == stack)
					return retVal;
					else
					throw new JsonSerializationException("JSON in invalid state");
			}
			// Reached only if the reader runs out of tokens before the matching EndObject, in
			// which case the partly filled Act is returned.
			return retVal;
		}

		/// <summary>
		/// Converts to a simple value
		/// </summary>
		public object FromSimpleValue(object o)
		{
			// Returns null for every input, so an Act has no simple-value form through this
			// formatter.
			return null;
		}

		/// <summary>
		/// Gets a simple value
		/// </summary>
		public object GetSimpleValue(object o)
		{
			// Also returns null for every input, the counterpart of FromSimpleValue above.
			return null;
		}

		/// <summary>
		/// Serialization binder
		/// </summary>
		private ModelSerializationBinder m_binder = new ModelSerializationBinder();
		/// <summary>
		/// The tracer is used only by Serialize, to record the cast failure before it is rethrown.
		/// </summary>
		private Tracer m_tracer = Tracer.GetTracer(typeof(ActViewModelSerializer));
	}
}
