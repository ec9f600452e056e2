/*
 * Converts ActIdentifier objects to and from JSON for the view model layer, one property at a
 * time. Serialize writes each property the context allows and leaves out null ones. When the
 * identifier type is missing, it may fetch it through the JSON context and afterwards add the
 * enriched object to the data caching service. Deserialize walks the reader's tokens and fills a
 * new ActIdentifier from the keys it knows, skipping the rest. When a $type value names another
 * type, it hands off to that type's formatter.
 */
using Newtonsoft.Json;
using ObveLor.Core.Applets.ViewModel.Json;
using ObveLor.Core.Diagnostics;
using ObveLor.Core.Model.Acts;
using ObveLor.Core.Model.DataTypes;
using ObveLor.Core.Model.Serialization;
using ObveLor.Core.Services;
using System;

namespace ObveLor.Core.Model.Json.Formatter
{
	/// <summary>
	/// Represents a view model serializer that is used to convert <see cref="ActIdentifier"/> instances
	/// to and from javascript object notation
	/// </summary>
	public class ActIdentifierViewModelSerializer : IJsonViewModelTypeFormatter
	{

		// Model binder
		private ModelSerializationBinder m_binder = new ModelSerializationBinder();

		// Tracer
		private Tracer m_tracer = Tracer.GetTracer(typeof(ActIdentifierViewModelSerializer));

		/// <summary>
		/// Gets the type that is handled by this serializer
		/// </summary>
		public Type HandlesType
		{ get { return typeof(ActIdentifier); } }



		/// <summary>
		/// Serialize the specified object to the specified text stream
		/// </summary>
		public void Serialize(JsonWriter w, IdentifiedData o, JsonSerializationContext context)
		{
			// A null object can't be cast or written, so it is rejected before anything reaches
			// the writer.
			if(o == null)
				throw new ArgumentNullException(nameof(o));

			ActIdentifier actIdentifier = null;
// Becomes true only when the identifier type was fetched during this call; at the end it decides
// whether the enriched object goes to the cache.
bool forceFlush = false;
			// An IdentifiedData of any other subtype fails the cast; the cast error is traced and
			// rethrown as an ArgumentException naming both the actual and the expected type.
			try
			{
				actIdentifier = (ActIdentifier)o;
			}
			catch (Exception e)
			{
				this.m_tracer.TraceError("Casting Error: {0}", e);
				throw new ArgumentException(String.Format("Invalid type {0} provided, expected {1}", o.GetType(), typeof(ActIdentifier)));
			}

		// Each property is written only if the context asks for it by name, and a null value
		// writes nothing, so the key is absent rather than null. Keys come out in this order:
		// value, type, authority, effectiveVersionSequence, obsoleteVersionSequence, modifiedOn,
		// source, id.
		if(context.ShouldSerialize("value")) { 
		if(actIdentifier.Value == null) { 
		}
		else { 
				 context.JsonContext.WritePropertyUtil(w, @"value", actIdentifier.Value, context, false);
				}
		}
		if(context.ShouldSerialize("type")) { 
		if(actIdentifier.IdentifierType == null) { 
		// With no type object present, a fetch happens only if this identifier has a key and the
		// context asks to force-load type for it; otherwise the property is left out.
		if(actIdentifier.Key.HasValue && context.ShouldForceLoad("type", actIdentifier.Key.Value))
		{ 
// The type is looked up by IdentifierTypeKey. A hit is stored back on the identifier and written.
// A miss is passed to RegisterMissTarget under the name type and this identifier's key.
var model = context.JsonContext.LoadRelated<IdentifierType>(actIdentifier.IdentifierTypeKey);
if(model != null) { 
					actIdentifier.IdentifierType = model;
					forceFlush = true;
					context.JsonContext.WritePropertyUtil(w, @"type", actIdentifier.IdentifierType, context, false);
				}
				else { 
										context.RegisterMissTarget("type", actIdentifier.Key.Value);
					}
			}
		}
		else { 
				 context.JsonContext.WritePropertyUtil(w, @"type", actIdentifier.IdentifierType, context, false);
				}
		}
		if(context.ShouldSerialize("authority")) { 
		// The authority is written from AuthorityXml and only when that value is already set on
		// the object.
		if(actIdentifier.AuthorityXml == null) { 
		if(actIdentifier.Key.HasValue && context.ShouldForceLoad("authority", actIdentifier.Key.Value))
		{ 
			}
		}
		else { 
				 context.JsonContext.WritePropertyUtil(w, @"authority", actIdentifier.AuthorityXml, context, false);
				}
		}
		if(context.ShouldSerialize("effectiveVersionSequence")) { 
		if(!actIdentifier.EffectiveVersionSequenceId.HasValue) { 
		}
		else { 
				 context.JsonContext.WritePropertyUtil(w, @"effectiveVersionSequence", actIdentifier.EffectiveVersionSequenceId, context, false);
				}
		}
		if(context.ShouldSerialize("obsoleteVersionSequence")) { 
		if(!actIdentifier.ObsoleteVersionSequenceId.HasValue) { 
		}
		else { 
				 context.JsonContext.WritePropertyUtil(w, @"obsoleteVersionSequence", actIdentifier.ObsoleteVersionSequenceId, context, false);
				}
		}
		if(context.ShouldSerialize("modifiedOn")) { 
				 // ModifiedOn has no null check, so this key is written whenever the context asks
				 // for it.
				 context.JsonContext.WritePropertyUtil(w, @"modifiedOn", actIdentifier.ModifiedOn, context, false);
		}
		if(context.ShouldSerialize("source")) { 
		if(!actIdentifier.SourceEntityKey.HasValue) { 
		}
		else { 
				 context.JsonContext.WritePropertyUtil(w, @"source", actIdentifier.SourceEntityKey, context, false);
				}
		}
		if(context.ShouldSerialize("id")) { 
		if(!actIdentifier.Key.HasValue) { 
		}
		else { 
				 context.JsonContext.WritePropertyUtil(w, @"id", actIdentifier.Key, context, false);
				}
		}
// The object is added to the cache only if it was enriched here, has a load state other than None
// and has a key. If no IDataCachingService is registered, the as-cast yields null and the add is
// skipped.
if(forceFlush && actIdentifier.LoadState != LoadState.None && actIdentifier.Key.HasValue) // Flush cached object
				(ApplicationServiceContext.Current.GetService(typeof(IDataCachingService)) as IDataCachingService)?.Add(actIdentifier);
		}
		/// <summary>
		/// Deserialize the specified JSON stream
		/// </summary>
		public object Deserialize(JsonReader r, Type asType, JsonSerializationContext context)
		{
			ActIdentifier actIdentifier = new ActIdentifier();
			// baseDepth is the depth of the EndObject that closes this object. When entered on
			// StartObject, that closing token has the same depth. When entered from another
			// formatter after a $type value, the reader is one level deeper, so one is taken off.
			// Example: an object starting at depth 0 has properties at depth 1, and 1 - 1 gives 0,
			// the depth of its EndObject.
			int baseDepth = r.Depth;
if(r.TokenType != JsonToken.StartObject)
	baseDepth--;

			while (r.Read())
			{
				switch(r.TokenType)
				{
					case JsonToken.PropertyName:

						// Each known key moves the reader onto its value and reads it with
						// ReadElementUtil, using a child context built from the key, this
						// identifier and the current context. A null result leaves the property at
						// its default.
						if(r.Value.Equals("id")) 
						{
						r.Read();
						var value = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("id", context.JsonContext, actIdentifier, context));
						if(value != null)
							actIdentifier.Key = (Guid?)value;
					}
				else if(r.Value.Equals("sourceModel")) 
						{
						// sourceModel is accepted although Serialize never writes it; it fills the
						// SourceEntity object, while source fills only the key.
						r.Read();
						var value = context.JsonContext.ReadElementUtil(r, typeof(Act), new JsonSerializationContext("sourceModel", context.JsonContext, actIdentifier, context));
						if(value != null)
							actIdentifier.SourceEntity = (Act)value;
					}
				else if(r.Value.Equals("source")) 
						{
						r.Read();
						var value = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("source", context.JsonContext, actIdentifier, context));
						if(value != null)
							actIdentifier.SourceEntityKey = (Guid?)value;
					}
				else if(r.Value.Equals("obsoleteVersionSequence")) 
						{
						r.Read();
						var value = context.JsonContext.ReadElementUtil(r, typeof(Decimal?), new JsonSerializationContext("obsoleteVersionSequence", context.JsonContext, actIdentifier, context));
						if(value != null)
							actIdentifier.ObsoleteVersionSequenceId = (Decimal?)value;
					}
				else if(r.Value.Equals("effectiveVersionSequence")) 
						{
						r.Read();
						var value = context.JsonContext.ReadElementUtil(r, typeof(Decimal?), new JsonSerializationContext("effectiveVersionSequence", context.JsonContext, actIdentifier, context));
						if(value != null)
							actIdentifier.EffectiveVersionSequenceId = (Decimal?)value;
					}
				else if(r.Value.Equals("authority")) 
						{
						r.Read();
						var value = context.JsonContext.ReadElementUtil(r, typeof(AssigningAuthority), new JsonSerializationContext("authority", context.JsonContext, actIdentifier, context));
						if(value != null)
							actIdentifier.AuthorityXml = (AssigningAuthority)value;
					}
				else if(r.Value.Equals("type")) 
						{
						r.Read();
						var value = context.JsonContext.ReadElementUtil(r, typeof(IdentifierType), new JsonSerializationContext("type", context.JsonContext, actIdentifier, context));
						if(value != null)
							actIdentifier.IdentifierType = (IdentifierType)value;
					}
				else if(r.Value.Equals("value")) 
						{
						r.Read();
						var value = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("value", context.JsonContext, actIdentifier, context));
						if(value != null)
							actIdentifier.Value = (String)value;
					}
				else if(r.Value.Equals("$type"))
						{
							// The $type value is read as a string and bound to a type in the model
							// assembly. If it names a different type, that formatter continues
							// from the current position. The fields read so far are passed to
							// CopyObjectData on its result, which is returned instead. A $type
							// naming ActIdentifier changes nothing.
							var hradType = m_binder.BindToType("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString());
							if(hradType != typeof(ActIdentifier)) {
							var retVal = (ActIdentifier)context.JsonContext.GetFormatter(hradType).Deserialize(r, hradType, context);
							retVal.CopyObjectData(actIdentifier, true);
							return retVal;
						}
						}
						else
							r.Skip();
						// Keys matched by none of the branches reach Skip, which discards their
						// whole value, including any nested object or array.
						break;
					// An EndObject at any other depth means the reader is out of step, so it
					// throws rather than return a partial object.
					case JsonToken.EndObject:
						if (r.Depth == baseDepth)
							return actIdentifier;
						throw new JsonSerializationException("JSON in invalid state");
					// Any token other than a property name or the closing brace at this level is
					// treated as malformed input.
					default:
						throw new JsonSerializationException("JSON in invalid state");
				}
			}
			// Reached only if the reader runs out of tokens before the closing brace; the fields
			// read so far are returned.
			return actIdentifier;
		}

		/// <summary>
		/// Simple serialized to flat
		/// </summary>
		public object FromSimpleValue(object o)
		{
			// Returns null for every input, so this formatter offers no simple-value form.
			return null;
		}

		/// <summary>
		/// Get as a simple value primitve
		/// </summary>
		public object GetSimpleValue(object o)
		{
			// Returns null whatever object is passed in.
			return null;
		}
	}
}
