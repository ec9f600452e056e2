/*
 * Converts a ConceptReferenceTerm to and from its JSON view-model form by hand, one property at a
 * time. Serialize writes each requested key. For the two linked objects it writes the object
 * already held, or fetches it by key when the context forces a load, or records a miss; any fetch
 * marks the term for the data cache at the end. Deserialize walks the object's tokens and fills a
 * new instance by property name. It hands off to another formatter when a "$type" names a
 * different type. The two simple-value methods give no simple form.
 */
using Newtonsoft.Json;
using ObveLor.Core.Applets.ViewModel;
using ObveLor.Core.Applets.ViewModel.Json;
using ObveLor.Core.Diagnostics;
using ObveLor.Core.Model.DataTypes;
using ObveLor.Core.Model.Entities;
using ObveLor.Core.Model.Interfaces;
using ObveLor.Core.Model.Roles;
using ObveLor.Core.Model.Serialization;
using ObveLor.Core.Security;
using ObveLor.Core.Services;
using System;

namespace ObveLor.Core.Model.Json.Formatter
{
	/// <summary>
	/// Represents the view model serializer for concept reference terms
	/// </summary>
	public class ConceptReferenceTermViewModelSerializer : IJsonViewModelTypeFormatter
	{

		/// <summary>
		/// Used only in Deserialize, to turn a "$type" string into a Type.
		/// </summary>
		private ModelSerializationBinder m_binder = new ModelSerializationBinder ();
		// Tracer
		private Tracer m_tracer = Tracer.GetTracer (typeof (ConceptReferenceTermViewModelSerializer));

		/// <summary>
		/// Gets the handling type of the formatter
		/// </summary>
		public Type HandlesType
		{
			get { return typeof (ConceptReferenceTerm); }
		}

		/// <summary>
		/// Serialize the specified object to the JSON writer
		/// </summary>
		public void Serialize(JsonWriter w, IdentifiedData o, JsonSerializationContext context)
		{

			// A null object is rejected here, since casting null would succeed and only fail later
			// on member access.
			if (o == null)
				throw new ArgumentNullException (nameof (o));

			ConceptReferenceTerm me = null;
			JsonSerializationContext jsonInfo = null;
			// Set only when a linked object had to be fetched during this call. After every
			// property is written, this flag, a LoadState other than None and a present Key
			// together cause the term to be added to the data caching service, if one is
			// registered.
			bool loadMiss = false;

			// An explicit cast of the wrong type throws InvalidCastException, which is traced and
			// turned into an ArgumentException naming both types.
			try
			{
				me = (ConceptReferenceTerm)o;
			}
			catch (Exception e)
			{
				m_tracer.TraceError ($"Casting Error: {e}");
				throw new ArgumentException ($"Invalid type {o.GetType ()} provided, expected {typeof (ConceptReferenceTerm)}");
			}


			// A key property is written only when the context asks for it and the key has a value,
			// so an absent key leaves the property out of the JSON instead of writing null.
			if(context.ShouldSerialize("term"))
			{

				if (!me.ReferenceTermKey.HasValue)
				{

				}
				else

					context.JsonContext.WritePropertyUtil (w, "term", me.ReferenceTermKey, context, false);
			}

			// "termModel" carries the whole reference term. It is written from memory when
			// present; otherwise it is fetched only when the term has its own Key and the context
			// forces a load for that Key.
			if(context.ShouldSerialize("termModel"))
			{

				if (me.ReferenceTerm == null)
				{
					if (me.Key.HasValue && context.ShouldForceLoad("termModel", me.Key.Value))
					{

						// The fetch goes by ReferenceTermKey. A hit is stored on the term and then
						// written. A miss is registered against "termModel" and this term's Key,
						// and no property is written.
						var relationship = context.JsonContext.LoadRelated<ReferenceTerm> (me.ReferenceTermKey);
						if (relationship != null)
						{
							me.ReferenceTerm = relationship;
							loadMiss = true;
							context.JsonContext.WritePropertyUtil (w, "termModel", me.ReferenceTerm, context, false);
						}
				

				
						else
							context.RegisterMissTarget ("termModel", me.Key.Value);
					}

				}
				else
					context.JsonContext.WritePropertyUtil (w, "termModel", me.ReferenceTerm, context, false);
			}

			if(context.ShouldSerialize("relationshipType"))
			{

				if (!me.RelationshipTypeKey.HasValue)
				{

				}
				else

					context.JsonContext.WritePropertyUtil (w, "relationshipType", me.RelationshipTypeKey, context, false);
			}

			// Same load-or-register pattern as "termModel", here for the relationship type,
			// fetched by RelationshipTypeKey.
			if(context.ShouldSerialize("relationshipTypeModel"))
			{

				if (me.RelationshipType == null)
				{
					if (me.Key.HasValue && context.ShouldForceLoad("relationshipTypeModel", me.Key.Value))
					{

						var relationship = context.JsonContext.LoadRelated<ConceptRelationshipType> (me.RelationshipTypeKey);
						if (relationship != null)
						{
							me.RelationshipType = relationship;
							loadMiss = true;
							context.JsonContext.WritePropertyUtil (w, "relationshipTypeModel", me.RelationshipType, context, false);
						}
				

				
						else
							context.RegisterMissTarget ("relationshipTypeModel", me.Key.Value);
					}

				}
				else
					context.JsonContext.WritePropertyUtil (w, "relationshipTypeModel", me.RelationshipType, context, false);
			}

			if(context.ShouldSerialize("effectiveVersionSequence"))
			{

				if (!me.EffectiveVersionSequenceId.HasValue)
				{

				}
				else

					context.JsonContext.WritePropertyUtil (w, "effectiveVersionSequence", me.EffectiveVersionSequenceId, context, false);
			}

			if(context.ShouldSerialize("obsoleteVersionSequence"))
			{

				if (!me.ObsoleteVersionSequenceId.HasValue)
				{

				}
				else

					context.JsonContext.WritePropertyUtil (w, "obsoleteVersionSequence", me.ObsoleteVersionSequenceId, context, false);
			}

			if(context.ShouldSerialize("modifiedOn"))
			{

				// ModifiedOn has no value test, so "modifiedOn" is written whenever the context
				// asks for it.
				if (false)
				{

				}
				else

					context.JsonContext.WritePropertyUtil (w, "modifiedOn", me.ModifiedOn, context, false);
			}

			if(context.ShouldSerialize("source"))
			{

				if (!me.SourceEntityKey.HasValue)
				{

				}
				else

					context.JsonContext.WritePropertyUtil (w, "source", me.SourceEntityKey, context, false);
			}

			// The Key is written last; the same Key also gates the forced loads above and the
			// cache add below.
			if(context.ShouldSerialize("id"))
			{

				if (!me.Key.HasValue)
				{

				}
				else

					context.JsonContext.WritePropertyUtil (w, "id", me.Key, context, false);
			}

			// Load misses?
			if (loadMiss && me.LoadState != ObveLor.Core.Model.LoadState.None && me.Key.HasValue)
				((IDataCachingService)ApplicationServiceContext.Current.GetService (typeof (IDataCachingService)))?.Add (me);

		}

		/// <summary>
		/// De-serialize the object
		/// </summary>
		public object Deserialize(JsonReader r, Type asType, JsonSerializationContext context)
		{
			ConceptReferenceTerm retVal = new ConceptReferenceTerm();
			// The closing EndObject has the same Depth as its StartObject. Called on the
			// StartObject, that depth is used as is. Called from inside the object, one is
			// subtracted: after a "$type" hand-off the reader sits on the type string at depth 1,
			// giving 0, the depth of the closing brace.
			int startingDepth = r.Depth;

			if (r.TokenType != JsonToken.StartObject) // we're already in the object
				startingDepth--;
			// Each pass handles one property: the name is matched, the reader is moved onto the
			// value, and the value is read with a child context named after the property.
			while (r.Read())
			{
				// Unknown property names are skipped along with their value; any token at this
				// level other than a property name or the matching EndObject throws.
				if (r.TokenType == JsonToken.PropertyName)
				{

					// A value that reads as null leaves the default on the new instance, so a JSON
					// null and a missing property end the same way.
					if ("id".Equals(r.Value))
					{
						r.Read();
						var _id = context.JsonContext.ReadElementUtil (r, typeof (Guid?), new JsonSerializationContext("id", context.JsonContext, retVal, context));
						if(_id != null)
						 	retVal.Key = (Guid?)_id ;
					}
				

					else
					if ("sourceModel".Equals(r.Value))
					{
						// "sourceModel" is read as a Concept and "source" as its key; one document
						// can set both.
						r.Read();
						var _sourceEntity = context.JsonContext.ReadElementUtil (r, typeof (Concept), new JsonSerializationContext("sourceModel", context.JsonContext, retVal, context));
						if(_sourceEntity != null)
						 	retVal.SourceEntity = (Concept)_sourceEntity ;
					}
				

					else
					if ("source".Equals(r.Value))
					{
						r.Read();
						var _sourceEntityKey = context.JsonContext.ReadElementUtil (r, typeof (Guid?), new JsonSerializationContext("source", context.JsonContext, retVal, context));
						if(_sourceEntityKey != null)
						 	retVal.SourceEntityKey = (Guid?)_sourceEntityKey ;
					}
				

					else
					if ("obsoleteVersionSequence".Equals(r.Value))
					{
						r.Read();
						var _obsoleteVersionSequenceId = context.JsonContext.ReadElementUtil (r, typeof (decimal?), new JsonSerializationContext("obsoleteVersionSequence", context.JsonContext, retVal, context));
						if(_obsoleteVersionSequenceId != null)
						 	retVal.ObsoleteVersionSequenceId = (decimal?)_obsoleteVersionSequenceId ;
					}
				

					else
					if ("effectiveVersionSequence".Equals(r.Value))
					{
						r.Read();
						var _effectiveVersionSequenceId = context.JsonContext.ReadElementUtil (r, typeof (decimal?), new JsonSerializationContext("effectiveVersionSequence", context.JsonContext, retVal, context));
						if(_effectiveVersionSequenceId != null)
						 	retVal.EffectiveVersionSequenceId = (decimal?)_effectiveVersionSequenceId ;
					}
				

					else
					if ("relationshipTypeModel".Equals(r.Value))
					{
						r.Read();
						var __relationshipType = context.JsonContext.ReadElementUtil (r, typeof (ConceptRelationshipType), new JsonSerializationContext("relationshipTypeModel", context.JsonContext, retVal, context));
						if(__relationshipType != null)
						 	retVal.RelationshipType = (ConceptRelationshipType)__relationshipType ;
					}
				

					else
					if ("relationshipType".Equals(r.Value))
					{
						r.Read();
						var _relationshipTypeKey = context.JsonContext.ReadElementUtil (r, typeof (Guid?), new JsonSerializationContext("relationshipType", context.JsonContext, retVal, context));
						if(_relationshipTypeKey != null)
						 	retVal.RelationshipTypeKey = (Guid?)_relationshipTypeKey ;
					}
				

					else
					if ("termModel".Equals(r.Value))
					{
						r.Read();
						var __term = context.JsonContext.ReadElementUtil (r, typeof (ReferenceTerm), new JsonSerializationContext("termModel", context.JsonContext, retVal, context));
						if(__term != null)
						 	retVal.ReferenceTerm = (ReferenceTerm)__term ;
					}
				

					else
					if ("term".Equals(r.Value))
					{
						r.Read();
						var _referenceTermKey = context.JsonContext.ReadElementUtil (r, typeof (Guid?), new JsonSerializationContext("term", context.JsonContext, retVal, context));
						if(_referenceTermKey != null)
						 	retVal.ReferenceTermKey = (Guid?)_referenceTermKey ;
					}
				

					else
					if ("$type".Equals(r.Value))
					{
						// Emulate type
						Type t = this.m_binder.BindToType ("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString ());
						// When the named type is this one, the loop simply goes on. Otherwise the
						// rest of the object is read by the formatter for the named type, starting
						// from the current token.
						if (t != typeof (ConceptReferenceTerm))
						{
							var actVal = (ConceptReferenceTerm)context.JsonContext.GetFormatter (t).Deserialize (r, t, context);
							// Copy data back into local value
							actVal.CopyObjectData (retVal, true);
							// The instance from that formatter is returned in place of retVal,
							// after CopyObjectData is called with retVal and true.
							return actVal;
						}
					}
					else
						r.Skip ();
				}
				else if (r.TokenType == JsonToken.EndObject && r.Depth == startingDepth)
				{
					// Reached on this object's own closing brace; an EndObject at any other depth
					// throws below.
					return retVal;
				}
				else
					throw new JsonSerializationException("JSON in invalid state");
			}
			// Reached only if the reader runs out of tokens before the closing brace; the partly
			// filled instance is then returned without error.
			return retVal;
		}

		/// <summary>
		/// From a simple value type
		/// </summary>
		public object FromSimpleValue(object o)
		{
			// This type has no simple-value form, so both conversions return null for any input.
			return null;
		}

		/// <summary>
		/// Get the simple value from the type 
		/// </summary>
		public object GetSimpleValue(object o)
		{
			return null;
		}
	}

}
