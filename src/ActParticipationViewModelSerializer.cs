/*
 * Converts ActParticipation objects to and from view-model JSON through the shared
 * JsonSerializationContext. Serialize writes each property only when the context selects it, and
 * can load the player entity or role concept on demand. When it does, it offers the participation
 * to the data caching service. Deserialize walks the reader's tokens for one object and fills a
 * new ActParticipation one property at a time. It hands the rest of the object to another
 * formatter when a $type tag names a different type.
 */
using ObveLor.Core.Applets.ViewModel;
using ObveLor.Core.Applets.ViewModel.Json;
using ObveLor.Core.Diagnostics;
using ObveLor.Core.Model;
using ObveLor.Core.Model.Acts;
using ObveLor.Core.Model.DataTypes;
using ObveLor.Core.Model.Entities;
using ObveLor.Core.Model.Interfaces;
using ObveLor.Core.Services;
using Newtonsoft.Json;
using System;

namespace ObveLor.Core.Model.Json.Formatter
{
	/// <summary>
	/// Type formatter for <see cref="ActParticipation"/>
	/// </summary>
	public class ActParticipationViewModelSerializer : IJsonViewModelTypeFormatter
	{

		/// <summary>
		/// Gets or sets the model binder used by Newtonsoft.JSON
		/// </summary>
		private Model.Serialization.ModelSerializationBinder m_binder = new Model.Serialization.ModelSerializationBinder();
		/// <summary>
		/// Gets or sets the tracer for this formatter
		/// </summary>
		private Tracer m_tracer = Tracer.GetTracer(typeof(ActParticipationViewModelSerializer));

		/// <summary>
		/// Gets the handles type
		/// </summary>
		public Type HandlesType
		{
			get
			{
				return typeof(ActParticipation);
			}
		}

		/// <summary>
		/// Serialize the specified object
		/// </summary>
		public void Serialize(JsonWriter w, IdentifiedData o, JsonSerializationContext context)
		{

			// Ensure o is not null
			if (o == null)
				throw new ArgumentNullException(nameof(o));

			// obj and shouldRegister are declared outside the try so the later steps can use them.
			// shouldRegister becomes true only when a related object is loaded here and attached
			// to obj.
			ActParticipation obj = null;
			bool shouldRegister = false;
			try
			{
				// A failed cast is traced and rethrown as an ArgumentException that names the
				// actual and expected types.
				obj = (ActParticipation)o;
			}
			catch (Exception ex)
			{
				this.m_tracer.TraceError("Casting Error: {0}", ex);
				throw new ArgumentException(String.Format("Invalid type {0} provided, expected {1}", o.GetType(), typeof(ActParticipation)));
			}

			// Key properties are written only when the context selects them and the nullable key
			// has a value, so a missing key leaves the property out rather than writing null.
			if (context.ShouldSerialize("player"))
				if (obj.PlayerEntityKey.HasValue)
					context.JsonContext.WritePropertyUtil(w, "player", obj.PlayerEntityKey, context, false);
			if (context.ShouldSerialize("participationRole"))
				if (obj.ParticipationRoleKey.HasValue)
					context.JsonContext.WritePropertyUtil(w, "participationRole", obj.ParticipationRoleKey, context, false);
			if (context.ShouldSerialize("playerModel"))
			{
				// When no player entity is attached, one is fetched only if the participation has
				// its own key and the context forces loading of playerModel for that key. Without
				// a key, nothing is written and no miss is recorded.
				if (obj.PlayerEntity == null)
				{
					if (obj.Key.HasValue && context.ShouldForceLoad("playerModel", obj.Key.Value))
					{
						Entity iobj = null;
						// LoadRelated looks the entity up by PlayerEntityKey. A null result is
						// registered as a miss against this participation's key, and playerModel
						// is left out.
						iobj = context.JsonContext.LoadRelated<Entity>(obj.PlayerEntityKey);
						if (iobj != null)
						{
							// Attaching the loaded entity and setting shouldRegister means the
							// enriched participation is offered to the cache at the end of
							// Serialize.
							obj.PlayerEntity = iobj;
							shouldRegister = true;
							context.JsonContext.WritePropertyUtil(w, "playerModel", obj.PlayerEntity, context, false);
						}
						else
							context.RegisterMissTarget("playerModel", obj.Key.Value);
					}
				}
				else
					context.JsonContext.WritePropertyUtil(w, "playerModel", obj.PlayerEntity, context, false);
			}
			if (context.ShouldSerialize("participationRoleModel"))
			{
				// The same rule as playerModel, applied to the role concept looked up by
				// ParticipationRoleKey.
				if (obj.ParticipationRole == null)
				{
					if (obj.Key.HasValue && context.ShouldForceLoad("participationRoleModel", obj.Key.Value))
					{
						Concept iobj = null;
						iobj = context.JsonContext.LoadRelated<Concept>(obj.ParticipationRoleKey);
						if (iobj != null)
						{
							obj.ParticipationRole = iobj;
							shouldRegister = true;
							context.JsonContext.WritePropertyUtil(w, "participationRoleModel", obj.ParticipationRole, context, false);
						}
						else
							context.RegisterMissTarget("participationRoleModel", obj.Key.Value);
					}
				}
				else
					context.JsonContext.WritePropertyUtil(w, "participationRoleModel", obj.ParticipationRole, context, false);
			}
			if (context.ShouldSerialize("act"))
				if (obj.ActKey.HasValue)
					context.JsonContext.WritePropertyUtil(w, "act", obj.ActKey, context, false);
			if (context.ShouldSerialize("quantity"))
				if (obj.Quantity.HasValue)
					context.JsonContext.WritePropertyUtil(w, "quantity", obj.Quantity, context, false);
			if (context.ShouldSerialize("effectiveVersionSequence"))
				if (obj.EffectiveVersionSequenceId.HasValue)
					context.JsonContext.WritePropertyUtil(w, "effectiveVersionSequence", obj.EffectiveVersionSequenceId, context, false);
			if (context.ShouldSerialize("obsoleteVersionSequence"))
				if (obj.ObsoleteVersionSequenceId.HasValue)
					context.JsonContext.WritePropertyUtil(w, "obsoleteVersionSequence", obj.ObsoleteVersionSequenceId, context, false);
			// modifiedOn has no value check, so it is written whenever the context selects it.
			if (context.ShouldSerialize("modifiedOn"))
				context.JsonContext.WritePropertyUtil(w, "modifiedOn", obj.ModifiedOn, context, false);
			if (context.ShouldSerialize("source"))
				if (obj.SourceEntityKey.HasValue)
					context.JsonContext.WritePropertyUtil(w, "source", obj.SourceEntityKey, context, false);
			if (context.ShouldSerialize("id"))
				if (obj.Key.HasValue)
					context.JsonContext.WritePropertyUtil(w, "id", obj.Key, context, false);

			// Should register?
			if(shouldRegister && obj.LoadState != LoadState.New && obj.Key.HasValue)
			{
				((IDataCachingService)ApplicationServiceContext.Current.GetService(typeof(IDataCachingService)))?.Add(obj);
			}
        }

		/// <summary>
		/// De-serializes the specified JSON
		/// </summary>
		public object Deserialize(JsonReader r, Type asType, JsonSerializationContext context)
		{
			// Each call builds a fresh ActParticipation, and properties absent from the JSON keep
			// their defaults.
			var retVal = new ActParticipation();

			// jsonDepth is the depth of the EndObject that closes this object. If the reader sits
			// on StartObject at depth 0, the closing token is also at depth 0. If it already sits
			// on the first property name at depth 1, the target drops to 0.
			int jsonDepth = r.Depth;
			if (r.TokenType != JsonToken.StartObject) jsonDepth--;

			while (r.Read())
			{
				// At this level only property names are expected, and unknown names are skipped
				// together with their whole value. The matching EndObject returns the result, and
				// any other token raises a JsonSerializationException.
				if (r.TokenType == JsonToken.PropertyName)
				{
					if (((object)r.Value).Equals("id"))
					{
						// Each recognised property advances to its value and reads it through
						// ReadElementUtil, using a child context named after the property with
						// retVal as parent. A null result leaves the property unchanged.
						r.Read();
						var kData = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("id", context.JsonContext, retVal, context));
						if (kData != null)
							retVal.Key = (Guid?)kData;
					}
					else if (((object)r.Value).Equals("sourceModel"))
					{
						// sourceModel and actModel are accepted here even though Serialize never
						// writes them.
						r.Read();
						var kData = context.JsonContext.ReadElementUtil(r, typeof(Act), new JsonSerializationContext("sourceModel", context.JsonContext, retVal, context));
						if (kData != null)
							retVal.SourceEntity = (Act)kData;
					}
					else if (((object)r.Value).Equals("source"))
					{
						r.Read();
						var kData = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("source", context.JsonContext, retVal, context));
						if (kData != null)
							retVal.SourceEntityKey = (Guid?)kData;
					}
					else if (((object)r.Value).Equals("obsoleteVersionSequence"))
					{
						r.Read();
						var kData = context.JsonContext.ReadElementUtil(r, typeof(decimal?), new JsonSerializationContext("obsoleteVersionSequence", context.JsonContext, retVal, context));
						if (kData != null)
							retVal.ObsoleteVersionSequenceId = (decimal?)kData;
					}
					else if (((object)r.Value).Equals("effectiveVersionSequence"))
					{
						r.Read();
						var kData = context.JsonContext.ReadElementUtil(r, typeof(decimal?), new JsonSerializationContext("effectiveVersionSequence", context.JsonContext, retVal, context));
						if (kData != null)
							retVal.EffectiveVersionSequenceId = (decimal?)kData;
					}
					else if (((object)r.Value).Equals("quantity"))
					{
						r.Read();
						var kData = context.JsonContext.ReadElementUtil(r, typeof(Int32?), new JsonSerializationContext("quantity", context.JsonContext, retVal, context));
						if (kData != null)
							retVal.Quantity = (Int32?)kData;
					}
					else if (((object)r.Value).Equals("actModel"))
					{
						r.Read();
						var kData = context.JsonContext.ReadElementUtil(r, typeof(Act), new JsonSerializationContext("actModel", context.JsonContext, retVal, context));
						if (kData != null)
							retVal.Act = (Act)kData;
					}
					else if (((object)r.Value).Equals("act"))
					{
						r.Read();
						var kData = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("act", context.JsonContext, retVal, context));
						if (kData != null)
							retVal.ActKey = (Guid?)kData;
					}
					else if (((object)r.Value).Equals("participationRoleModel"))
					{
						r.Read();
						var kData = context.JsonContext.ReadElementUtil(r, typeof(Concept), new JsonSerializationContext("participationRoleModel", context.JsonContext, retVal, context));
						if (kData != null)
							retVal.ParticipationRole = (Concept)kData;
					}
					else if (((object)r.Value).Equals("playerModel"))
					{
						r.Read();
						var kData = context.JsonContext.ReadElementUtil(r, typeof(Entity), new JsonSerializationContext("playerModel", context.JsonContext, retVal, context));
						if (kData != null)
							retVal.PlayerEntity = (Entity)kData;
					}
					else if (((object)r.Value).Equals("participationRole"))
					{
						r.Read();
						var kData = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("participationRole", context.JsonContext, retVal, context));
						if (kData != null)
							retVal.ParticipationRoleKey = (Guid?)kData;
					}
					else if (((object)r.Value).Equals("player"))
					{
						r.Read();
						var kData = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("player", context.JsonContext, retVal, context));
						if (kData != null)
							retVal.PlayerEntityKey = (Guid?)kData;
					}
					else if (((object)r.Value).Equals("$type"))
					{
						// ReadAsString consumes the $type value, and the binder resolves it to a
						// Type within a fixed assembly name. If that type is ActParticipation
						// itself, reading simply continues.
						Type type = this.m_binder.BindToType("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString());
						if (type != typeof(ActParticipation))
						{
							// For another type, that type's formatter reads the rest of the object
							// from the current reader position. The partly filled retVal is passed
							// to CopyObjectData on the result, which is returned in place of
							// retVal.
							ActParticipation rVal = (ActParticipation)context.JsonContext.GetFormatter(type).Deserialize(r, type, context);
							rVal.CopyObjectData(retVal, true);
							return rVal;
						}
					}
					else
						r.Skip() ;
				}
				else if (r.TokenType == JsonToken.EndObject && r.Depth == jsonDepth)
					return retVal;
				else
					throw new JsonSerializationException("JSON in invalid state");
			}
			// This is reached only if the reader runs out of tokens before the closing EndObject,
			// in which case the partly filled object is returned.
			return retVal;
		}

        /// <summary>
        /// From simple value
        /// </summary>
        /// <returns>The simple value.</returns>
        public object FromSimpleValue(object o)
        {
            // This type has no simple-value form, so the conversion returns null whatever the
            // input.
            return null;
        }

        /// <summary>
        /// Get simple value
        /// </summary>
        /// <returns>The simple value.</returns>
        public object GetSimpleValue(object o)
        {
            // This always returns null, matching FromSimpleValue.
            return null;
        }
    }
}
