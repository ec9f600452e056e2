/*
 * Converts a ConceptRelationship to and from its JSON view-model form, writing and reading each
 * property explicitly. Serialize emits the target concept and relationship type both as keys and
 * as full models. A missing model is fetched by key only when the context forces a load, or
 * registered as a miss otherwise; any successful fetch queues the relationship for the data cache
 * after all properties are out. Deserialize reads properties by name into a new instance until its
 * own closing brace. A "$type" naming another type passes the rest of the object to that type's
 * formatter.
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
	/// Represents the view model serializer for concept relationships
	/// </summary>
	public class ConceptRelationshipViewModelSerializer : IJsonViewModelTypeFormatter
	{

		/// <summary>
		/// Resolves the "$type" string during Deserialize; Serialize does not use it.
		/// </summary>
		private ModelSerializationBinder m_binder = new ModelSerializationBinder ();
		// Tracer
		private Tracer m_tracer = Tracer.GetTracer (typeof (ConceptRelationshipViewModelSerializer));

		/// <summary>
		/// Gets the handling type of the formatter
		/// </summary>
		public Type HandlesType
		{
			get { return typeof (ConceptRelationship); }
		}

		/// <summary>
		/// Serialize the specified object to the JSON writer
		/// </summary>
		public void Serialize(JsonWriter w, IdentifiedData o, JsonSerializationContext context)
		{

			// Null is refused before the cast, because casting null would not throw and the
			// failure would surface later.
			if (o == null)
				throw new ArgumentNullException (nameof (o));

			ConceptRelationship me = null;
			JsonSerializationContext jsonInfo = null;
			// Becomes true only after a successful fetch below. At the end it, together with a
			// LoadState other than None and a Key, adds the relationship to the registered data
			// caching service; the null-conditional call skips this when no such service exists.
			bool loadMiss = false;

			// A wrong runtime type makes the cast throw; the error is traced and rethrown as an
			// ArgumentException with the actual and expected types.
			try
			{
				me = (ConceptRelationship)o;
			}
			catch (Exception e)
			{
				m_tracer.TraceError ($"Casting Error: {e}");
				throw new ArgumentException ($"Invalid type {o.GetType ()} provided, expected {typeof (ConceptRelationship)}");
			}


			// Keys are emitted only when requested and present; a null key produces no
			// "targetConcept" property at all, not a JSON null.
			if(context.ShouldSerialize("targetConcept"))
			{

				if (!me.TargetConceptKey.HasValue)
				{

				}
				else

					context.JsonContext.WritePropertyUtil (w, "targetConcept", me.TargetConceptKey, context, false);
			}

			// "targetConceptModel" is the full target concept. A held object is written directly;
			// without one, a fetch happens only if this relationship has a Key and the context
			// forces a load for it.
			if(context.ShouldSerialize("targetConceptModel"))
			{

				if (me.TargetConcept == null)
				{
					if (me.Key.HasValue && context.ShouldForceLoad("targetConceptModel", me.Key.Value))
					{

						// Lookup uses TargetConceptKey. On success the concept is attached to the
						// relationship and written. On failure the miss is registered under
						// "targetConceptModel" for this Key, and nothing is written.
						var relationship = context.JsonContext.LoadRelated<Concept> (me.TargetConceptKey);
						if (relationship != null)
						{
							me.TargetConcept = relationship;
							loadMiss = true;
							context.JsonContext.WritePropertyUtil (w, "targetConceptModel", me.TargetConcept, context, false);
						}
				

				
						else
							context.RegisterMissTarget ("targetConceptModel", me.Key.Value);
					}

				}
				else
					context.JsonContext.WritePropertyUtil (w, "targetConceptModel", me.TargetConcept, context, false);
			}

			if(context.ShouldSerialize("relationshipType"))
			{

				if (!me.RelationshipTypeKey.HasValue)
				{

				}
				else

					context.JsonContext.WritePropertyUtil (w, "relationshipType", me.RelationshipTypeKey, context, false);
			}

			// Mirrors the target concept handling for the relationship type, loaded by
			// RelationshipTypeKey.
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

				// No value check applies here, so "modifiedOn" appears whenever the context
				// requests it.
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

			// The Key goes out last; forced loads and the final cache add also require it.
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
			ConceptRelationship retVal = new ConceptRelationship();
			// The depth to stop at is the closing brace's depth. It equals the reader's depth when
			// starting on StartObject. When starting inside the object, one is subtracted: after a
			// "$type" hand-off the reader is on the type string at depth 1, so the loop ends at
			// the EndObject with depth 0.
			int startingDepth = r.Depth;

			if (r.TokenType != JsonToken.StartObject) // we're already in the object
				startingDepth--;
			// Each iteration consumes one property: it matches the name, advances onto the value,
			// and reads it with a child context labelled with the property name.
			while (r.Read())
			{
				// Unrecognised names are skipped with their value; any other token at this level,
				// apart from the matching EndObject, throws.
				if (r.TokenType == JsonToken.PropertyName)
				{

					// A null result keeps the instance's default, so an explicit JSON null and an
					// absent property give the same outcome.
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
						// "sourceModel" fills the source Concept and "source" its key; both may
						// appear in one document.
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
					if ("targetConceptModel".Equals(r.Value))
					{
						r.Read();
						// "targetConceptModel" and "targetConcept" are read independently, so the
						// model and the key can both be set from one document.
						var __targetConcept = context.JsonContext.ReadElementUtil (r, typeof (Concept), new JsonSerializationContext("targetConceptModel", context.JsonContext, retVal, context));
						if(__targetConcept != null)
						 	retVal.TargetConcept = (Concept)__targetConcept ;
					}
				

					else
					if ("targetConcept".Equals(r.Value))
					{
						r.Read();
						var _targetConceptKey = context.JsonContext.ReadElementUtil (r, typeof (Guid?), new JsonSerializationContext("targetConcept", context.JsonContext, retVal, context));
						if(_targetConceptKey != null)
						 	retVal.TargetConceptKey = (Guid?)_targetConceptKey ;
					}
				

					else
					if ("$type".Equals(r.Value))
					{
						// Emulate type
						Type t = this.m_binder.BindToType ("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString ());
						// A "$type" equal to this formatter's type changes nothing. Any other type
						// has the remaining tokens read by that type's formatter from the current
						// position.
						if (t != typeof (ConceptRelationship))
						{
							var actVal = (ConceptRelationship)context.JsonContext.GetFormatter (t).Deserialize (r, t, context);
							// Copy data back into local value
							actVal.CopyObjectData (retVal, true);
							// That formatter's instance replaces retVal once CopyObjectData has
							// been called with retVal and true.
							return actVal;
						}
					}
					else
						r.Skip ();
				}
				else if (r.TokenType == JsonToken.EndObject && r.Depth == startingDepth)
				{
					// Ends the read at this object's own closing brace; an EndObject at another
					// depth falls through to the exception.
					return retVal;
				}
				else
					throw new JsonSerializationException("JSON in invalid state");
			}
			// Only reached if the input ends before the closing brace; whatever was filled in is
			// returned without an error.
			return retVal;
		}

		/// <summary>
		/// From a simple value type
		/// </summary>
		public object FromSimpleValue(object o)
		{
			// ConceptRelationship has no simple-value representation, so both simple-value
			// conversions give null.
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
