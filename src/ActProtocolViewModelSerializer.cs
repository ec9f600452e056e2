/*
 * Converts ActProtocol objects to and from view-model JSON in the same way as the participation
 * formatter. Serialize emits the properties the context selects and can load the linked Protocol
 * on demand. Deserialize reads one JSON object into a new ActProtocol and defers to another
 * formatter when $type names a different type. When a protocol is loaded during serialization, the
 * ActProtocol is added to the data caching service if that service is registered, the object has a
 * key and its load state is not New.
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
	/// Type formatter for <see cref="ActProtocol"/>
	/// </summary>
	public class ActProtocolViewModelSerializer : IJsonViewModelTypeFormatter
	{

		/// <summary>
		/// Gets or sets the model binder used by Newtonsoft.JSON
		/// </summary>
		private Model.Serialization.ModelSerializationBinder m_binder = new Model.Serialization.ModelSerializationBinder();
		/// <summary>
		/// Gets or sets the tracer for this formatter
		/// </summary>
		private Tracer m_tracer = Tracer.GetTracer(typeof(ActProtocolViewModelSerializer));

		/// <summary>
		/// Gets the handles type
		/// </summary>
		public Type HandlesType
		{
			get
			{
				return typeof(ActProtocol);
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

			// shouldRegister becomes true only when Serialize itself loads and attaches the
			// Protocol.
			ActProtocol obj = null;
			bool shouldRegister = false;
			try
			{
				// A failed cast is traced and turned into an ArgumentException that names both
				// types.
				obj = (ActProtocol)o;
			}
			catch (Exception ex)
			{
				this.m_tracer.TraceError("Casting Error: {0}", ex);
				throw new ArgumentException(String.Format("Invalid type {0} provided, expected {1}", o.GetType(), typeof(ActProtocol)));
			}

			// ProtocolKey is a non-nullable Guid, so protocol is written whenever it is selected,
			// unlike the optional source and id keys.
			if (context.ShouldSerialize("protocol"))
				context.JsonContext.WritePropertyUtil(w, "protocol", obj.ProtocolKey, context, false);
			if (context.ShouldSerialize("protocolModel"))
			{
				if (obj.Protocol == null)
				{
					// An unattached Protocol is fetched by ProtocolKey only when this ActProtocol
					// has a key and the context forces protocolModel for it. A failed lookup is
					// recorded as a miss against that key, and protocolModel is then omitted.
					if (obj.Key.HasValue && context.ShouldForceLoad("protocolModel", obj.Key.Value))
					{
						Protocol iobj = null;
						iobj = context.JsonContext.LoadRelated<Protocol>(obj.ProtocolKey);
						if (iobj != null)
						{
							obj.Protocol = iobj;
							shouldRegister = true;
							context.JsonContext.WritePropertyUtil(w, "protocolModel", obj.Protocol, context, false);
						}
						else
							context.RegisterMissTarget("protocolModel", obj.Key.Value);
					}
				}
				else
					context.JsonContext.WritePropertyUtil(w, "protocolModel", obj.Protocol, context, false);
			}
			// sequence is a plain int and is always written when selected. state is written only
			// when StateData is non-null.
			if (context.ShouldSerialize("sequence"))
				context.JsonContext.WritePropertyUtil(w, "sequence", obj.Sequence, context, false);
			if (context.ShouldSerialize("state"))
				if (obj.StateData != null)
					context.JsonContext.WritePropertyUtil(w, "state", obj.StateData, context, false);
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
			// Properties missing from the JSON keep the defaults of a new ActProtocol.
			var retVal = new ActProtocol();

			// jsonDepth marks the depth of the closing EndObject. For example, a reader already on
			// a property name at depth 1 gives a target of 0, which is the depth of its enclosing
			// object's end.
			int jsonDepth = r.Depth;
			if (r.TokenType != JsonToken.StartObject) jsonDepth--;

			while (r.Read())
			{
				// Unknown property names are skipped with their value. Any token other than a
				// property name or the matching EndObject stops the read with a
				// JsonSerializationException.
				if (r.TokenType == JsonToken.PropertyName)
				{
					if (((object)r.Value).Equals("id"))
					{
						// Each property moves the reader onto its value and reads it with a child
						// context named after the property. A null result leaves the current value
						// in place.
						r.Read();
						var kData = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("id", context.JsonContext, retVal, context));
						if (kData != null)
							retVal.Key = (Guid?)kData;
					}
					else if (((object)r.Value).Equals("sourceModel"))
					{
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
					else if (((object)r.Value).Equals("state"))
					{
						r.Read();
						var kData = context.JsonContext.ReadElementUtil(r, typeof(Byte[]), new JsonSerializationContext("state", context.JsonContext, retVal, context));
						if (kData != null)
							retVal.StateData = (Byte[])kData;
					}
					else if (((object)r.Value).Equals("sequence"))
					{
						r.Read();
						// sequence and protocol are read as non-nullable types, but the null check
						// still guards the assignment.
						var kData = context.JsonContext.ReadElementUtil(r, typeof(Int32), new JsonSerializationContext("sequence", context.JsonContext, retVal, context));
						if (kData != null)
							retVal.Sequence = (Int32)kData;
					}
					else if (((object)r.Value).Equals("protocolModel"))
					{
						r.Read();
						var kData = context.JsonContext.ReadElementUtil(r, typeof(Protocol), new JsonSerializationContext("protocolModel", context.JsonContext, retVal, context));
						if (kData != null)
							retVal.Protocol = (Protocol)kData;
					}
					else if (((object)r.Value).Equals("protocol"))
					{
						r.Read();
						var kData = context.JsonContext.ReadElementUtil(r, typeof(Guid), new JsonSerializationContext("protocol", context.JsonContext, retVal, context));
						if (kData != null)
							retVal.ProtocolKey = (Guid)kData;
					}
					else if (((object)r.Value).Equals("$type"))
					{
						// The $type value is read and bound to a Type. A different type hands the
						// rest of the object to that type's formatter, passes the partly filled
						// retVal to CopyObjectData on the result, and returns the result instead.
						Type type = this.m_binder.BindToType("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString());
						if (type != typeof(ActProtocol))
						{
							ActProtocol rVal = (ActProtocol)context.JsonContext.GetFormatter(type).Deserialize(r, type, context);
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
			// This is reached only when the reader runs out of tokens before the closing
			// EndObject.
			return retVal;
		}

        /// <summary>
        /// From simple value
        /// </summary>
        /// <returns>The simple value.</returns>
        public object FromSimpleValue(object o)
        {
            // There is no simple-value form, so both conversions return null.
            return null;
        }

        /// <summary>
        /// Get simple value
        /// </summary>
        /// <returns>The simple value.</returns>
        public object GetSimpleValue(object o)
        {
            return null;
        }
    }
}
