/*
 * Converts IdentifierType objects to and from JSON for the view model layer. Serialize writes each
 * permitted, non-null property. When the type or scope concept object is missing, it may fetch it
 * through the JSON context, write it, and at the end add the enriched object to the data caching
 * service. Deserialize reads tokens into a new IdentifierType, taking both the key form and the
 * full-object form of several references. It skips unknown keys and defers to another formatter
 * when $type names a different type.
 */
using Newtonsoft.Json;
using ObveLor.Core.Applets.ViewModel.Json;
using ObveLor.Core.Diagnostics;
using ObveLor.Core.Model.DataTypes;
using ObveLor.Core.Model.Security;
using ObveLor.Core.Model.Serialization;
using ObveLor.Core.Services;
using System;

namespace ObveLor.Core.Model.Json.Formatter
{
	/// <summary>
	/// Represents a view model serializer that is used to convert <see cref="IdentifierType"/> instances
	/// to and from javascript object notation
	/// </summary>
	public class IdentifierTypeViewModelSerializer : IJsonViewModelTypeFormatter
	{

		// Model binder
		private ModelSerializationBinder m_binder = new ModelSerializationBinder();

		// Tracer
		private Tracer m_tracer = Tracer.GetTracer(typeof(IdentifierTypeViewModelSerializer));

		/// <summary>
		/// Gets the type that is handled by this serializer
		/// </summary>
		public Type HandlesType
		{ get { return typeof(IdentifierType); } }



		/// <summary>
		/// Serialize the specified object to the specified text stream
		/// </summary>
		public void Serialize(JsonWriter w, IdentifiedData o, JsonSerializationContext context)
		{
			// Null is refused up front, before any cast or write.
			if(o == null)
				throw new ArgumentNullException(nameof(o));

			IdentifierType identifierType = null;
// Set to true when either concept is fetched during this call; either fetch alone is enough to
// trigger the cache add at the end.
bool forceFlush = false;
			// A cast failure is traced and turned into an ArgumentException that names the type
			// received and the type expected.
			try
			{
				identifierType = (IdentifierType)o;
			}
			catch (Exception e)
			{
				this.m_tracer.TraceError("Casting Error: {0}", e);
				throw new ArgumentException(String.Format("Invalid type {0} provided, expected {1}", o.GetType(), typeof(IdentifierType)));
			}

		// Every property is gated by the context's filter and left out when null. Keys are written
		// in this order: scopeConcept, typeConcept, typeConceptModel, scopeConceptModel,
		// creationTimeModel, creationTime, obsoletionTimeModel, obsoletionTime, createdBy,
		// obsoletedBy, id.
		if(context.ShouldSerialize("scopeConcept")) { 
		if(!identifierType.ScopeConceptKey.HasValue) { 
		}
		else { 
				 context.JsonContext.WritePropertyUtil(w, @"scopeConcept", identifierType.ScopeConceptKey, context, false);
				}
		}
		if(context.ShouldSerialize("typeConcept")) { 
		if(!identifierType.TypeConceptKey.HasValue) { 
		}
		else { 
				 context.JsonContext.WritePropertyUtil(w, @"typeConcept", identifierType.TypeConceptKey, context, false);
				}
		}
		if(context.ShouldSerialize("typeConceptModel")) { 
		if(identifierType.TypeConcept == null) { 
		// A fetch needs three things: no concept object present, a key on this identifier type,
		// and a force-load request for typeConceptModel. The concept is then looked up by
		// TypeConceptKey. A hit is kept on the object, sets forceFlush and is written. A miss goes
		// to RegisterMissTarget with this object's key.
		if(identifierType.Key.HasValue && context.ShouldForceLoad("typeConceptModel", identifierType.Key.Value))
		{ 
var model = context.JsonContext.LoadRelated<Concept>(identifierType.TypeConceptKey);
if(model != null) { 
					identifierType.TypeConcept = model;
					forceFlush = true;
					context.JsonContext.WritePropertyUtil(w, @"typeConceptModel", identifierType.TypeConcept, context, false);
				}
				else { 
										context.RegisterMissTarget("typeConceptModel", identifierType.Key.Value);
					}
			}
		}
		else { 
				 context.JsonContext.WritePropertyUtil(w, @"typeConceptModel", identifierType.TypeConcept, context, false);
				}
		}
		if(context.ShouldSerialize("scopeConceptModel")) { 
		if(identifierType.ScopeConcept == null) { 
		// The scope concept follows the same steps, looked up by ScopeConceptKey, so one call can
		// fetch and write both concepts.
		if(identifierType.Key.HasValue && context.ShouldForceLoad("scopeConceptModel", identifierType.Key.Value))
		{ 
var model = context.JsonContext.LoadRelated<Concept>(identifierType.ScopeConceptKey);
if(model != null) { 
					identifierType.ScopeConcept = model;
					forceFlush = true;
					context.JsonContext.WritePropertyUtil(w, @"scopeConceptModel", identifierType.ScopeConcept, context, false);
				}
				else { 
										context.RegisterMissTarget("scopeConceptModel", identifierType.Key.Value);
					}
			}
		}
		else { 
				 context.JsonContext.WritePropertyUtil(w, @"scopeConceptModel", identifierType.ScopeConcept, context, false);
				}
		}
		// creationTimeModel carries CreationTime and is written with no null check. creationTime,
		// just below, carries the string CreationTimeXml and is skipped when that is null.
		if(context.ShouldSerialize("creationTimeModel")) { 
				 context.JsonContext.WritePropertyUtil(w, @"creationTimeModel", identifierType.CreationTime, context, false);
		}
		if(context.ShouldSerialize("creationTime")) { 
		if(identifierType.CreationTimeXml == null) { 
		}
		else { 
				 context.JsonContext.WritePropertyUtil(w, @"creationTime", identifierType.CreationTimeXml, context, false);
				}
		}
		// Obsoletion time comes in the same two forms: ObsoletionTime under obsoletionTimeModel
		// and ObsoletionTimeXml under obsoletionTime, each left out when null.
		if(context.ShouldSerialize("obsoletionTimeModel")) { 
		if(!identifierType.ObsoletionTime.HasValue) { 
		}
		else { 
				 context.JsonContext.WritePropertyUtil(w, @"obsoletionTimeModel", identifierType.ObsoletionTime, context, false);
				}
		}
		if(context.ShouldSerialize("obsoletionTime")) { 
		if(identifierType.ObsoletionTimeXml == null) { 
		}
		else { 
				 context.JsonContext.WritePropertyUtil(w, @"obsoletionTime", identifierType.ObsoletionTimeXml, context, false);
				}
		}
		// Only the creator and obsoleter keys are written here. The SecurityUser objects that
		// Deserialize accepts under createdByModel and obsoletedByModel are not emitted.
		if(context.ShouldSerialize("createdBy")) { 
		if(!identifierType.CreatedByKey.HasValue) { 
		}
		else { 
				 context.JsonContext.WritePropertyUtil(w, @"createdBy", identifierType.CreatedByKey, context, false);
				}
		}
		if(context.ShouldSerialize("obsoletedBy")) { 
		if(!identifierType.ObsoletedByKey.HasValue) { 
		}
		else { 
				 context.JsonContext.WritePropertyUtil(w, @"obsoletedBy", identifierType.ObsoletedByKey, context, false);
				}
		}
		if(context.ShouldSerialize("id")) { 
		if(!identifierType.Key.HasValue) { 
		}
		else { 
				 context.JsonContext.WritePropertyUtil(w, @"id", identifierType.Key, context, false);
				}
		}
// The object is cached only if a concept was loaded here, its load state is not None and it has a
// key. If no caching service is registered, the null-conditional call does nothing.
if(forceFlush && identifierType.LoadState != LoadState.None && identifierType.Key.HasValue) // Flush cached object
				(ApplicationServiceContext.Current.GetService(typeof(IDataCachingService)) as IDataCachingService)?.Add(identifierType);
		}
		/// <summary>
		/// Deserialize the specified JSON stream
		/// </summary>
		public object Deserialize(JsonReader r, Type asType, JsonSerializationContext context)
		{
			IdentifierType identifierType = new IdentifierType();
			// baseDepth marks the depth of the closing EndObject. It is one less than the current
			// depth when the reader enters mid-object, as happens when another formatter delegates
			// here after reading $type.
			int baseDepth = r.Depth;
if(r.TokenType != JsonToken.StartObject)
	baseDepth--;

			while (r.Read())
			{
				switch(r.TokenType)
				{
					case JsonToken.PropertyName:

						// Every recognised key advances the reader to its value and converts it
						// with ReadElementUtil to the listed type, under a child context carrying
						// the key and this object. A null result leaves the property untouched.
						if(r.Value.Equals("id")) 
						{
						r.Read();
						var value = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("id", context.JsonContext, identifierType, context));
						if(value != null)
							identifierType.Key = (Guid?)value;
					}
				else if(r.Value.Equals("obsoletedBy")) 
						{
						r.Read();
						var value = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("obsoletedBy", context.JsonContext, identifierType, context));
						if(value != null)
							identifierType.ObsoletedByKey = (Guid?)value;
					}
				else if(r.Value.Equals("createdBy")) 
						{
						r.Read();
						var value = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("createdBy", context.JsonContext, identifierType, context));
						if(value != null)
							identifierType.CreatedByKey = (Guid?)value;
					}
				else if(r.Value.Equals("obsoletedByModel")) 
						{
						r.Read();
						// A full SecurityUser object under createdByModel or obsoletedByModel sets
						// the reference property. The plain createdBy and obsoletedBy keys set
						// only the Guid keys, so a payload may carry either form.
						var value = context.JsonContext.ReadElementUtil(r, typeof(SecurityUser), new JsonSerializationContext("obsoletedByModel", context.JsonContext, identifierType, context));
						if(value != null)
							identifierType.ObsoletedBy = (SecurityUser)value;
					}
				else if(r.Value.Equals("createdByModel")) 
						{
						r.Read();
						var value = context.JsonContext.ReadElementUtil(r, typeof(SecurityUser), new JsonSerializationContext("createdByModel", context.JsonContext, identifierType, context));
						if(value != null)
							identifierType.CreatedBy = (SecurityUser)value;
					}
				else if(r.Value.Equals("obsoletionTime")) 
						{
						r.Read();
						var value = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("obsoletionTime", context.JsonContext, identifierType, context));
						if(value != null)
							identifierType.ObsoletionTimeXml = (String)value;
					}
				else if(r.Value.Equals("obsoletionTimeModel")) 
						{
						r.Read();
						var value = context.JsonContext.ReadElementUtil(r, typeof(DateTimeOffset?), new JsonSerializationContext("obsoletionTimeModel", context.JsonContext, identifierType, context));
						if(value != null)
							identifierType.ObsoletionTime = (DateTimeOffset?)value;
					}
				else if(r.Value.Equals("creationTime")) 
						{
						r.Read();
						var value = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("creationTime", context.JsonContext, identifierType, context));
						if(value != null)
							identifierType.CreationTimeXml = (String)value;
					}
				else if(r.Value.Equals("creationTimeModel")) 
						{
						r.Read();
						// This value is read as a non-nullable DateTimeOffset, matching
						// CreationTime, whereas obsoletionTimeModel is read as nullable.
						var value = context.JsonContext.ReadElementUtil(r, typeof(DateTimeOffset), new JsonSerializationContext("creationTimeModel", context.JsonContext, identifierType, context));
						if(value != null)
							identifierType.CreationTime = (DateTimeOffset)value;
					}
				else if(r.Value.Equals("scopeConceptModel")) 
						{
						r.Read();
						// Concept objects under scopeConceptModel and typeConceptModel fill the
						// references, and scopeConcept and typeConcept fill only the keys; each is
						// set independently of the other.
						var value = context.JsonContext.ReadElementUtil(r, typeof(Concept), new JsonSerializationContext("scopeConceptModel", context.JsonContext, identifierType, context));
						if(value != null)
							identifierType.ScopeConcept = (Concept)value;
					}
				else if(r.Value.Equals("typeConceptModel")) 
						{
						r.Read();
						var value = context.JsonContext.ReadElementUtil(r, typeof(Concept), new JsonSerializationContext("typeConceptModel", context.JsonContext, identifierType, context));
						if(value != null)
							identifierType.TypeConcept = (Concept)value;
					}
				else if(r.Value.Equals("typeConcept")) 
						{
						r.Read();
						var value = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("typeConcept", context.JsonContext, identifierType, context));
						if(value != null)
							identifierType.TypeConceptKey = (Guid?)value;
					}
				else if(r.Value.Equals("scopeConcept")) 
						{
						r.Read();
						var value = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("scopeConcept", context.JsonContext, identifierType, context));
						if(value != null)
							identifierType.ScopeConceptKey = (Guid?)value;
					}
				else if(r.Value.Equals("$type"))
						{
							// The $type string is bound to a type in the model assembly. If it
							// differs from IdentifierType, that type's formatter reads the rest of
							// the object from here. CopyObjectData is called on its result with
							// what was read so far, and that result replaces this one.
							var hradType = m_binder.BindToType("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString());
							if(hradType != typeof(IdentifierType)) {
							var retVal = (IdentifierType)context.JsonContext.GetFormatter(hradType).Deserialize(r, hradType, context);
							retVal.CopyObjectData(identifierType, true);
							return retVal;
						}
						}
						else
							r.Skip();
						// Unrecognised keys fall to Skip, which consumes the value and any nested
						// structure so the loop resumes at the next key.
						break;
					// Only the EndObject at baseDepth ends the object; one at any other depth
					// throws.
					case JsonToken.EndObject:
						if (r.Depth == baseDepth)
							return identifierType;
						throw new JsonSerializationException("JSON in invalid state");
					// Tokens other than property names and the closing brace are rejected as
					// malformed.
					default:
						throw new JsonSerializationException("JSON in invalid state");
				}
			}
			// Reached only when the input ends before the closing brace; the partly filled object
			// is returned.
			return identifierType;
		}

		/// <summary>
		/// Simple serialized to flat
		/// </summary>
		public object FromSimpleValue(object o)
		{
			// Always returns null, so no simple-value form is produced.
			return null;
		}

		/// <summary>
		/// Get as a simple value primitve
		/// </summary>
		public object GetSimpleValue(object o)
		{
			// Returns null for any object passed in.
			return null;
		}
	}
}
