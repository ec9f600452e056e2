/*
 * Converts EntityTag objects to and from JSON, and to and from a plain string value. Serialize
 * writes scalar fields one by one, each gated by the context's property filter and skipped when
 * null. Deserialize walks property tokens until the object's closing brace. When a "$type" names a
 * different class, it hands the rest of the stream to that class's formatter. FromSimpleValue and
 * GetSimpleValue map only the tag's Value text, so the tag key and the audit fields do not survive
 * that route.
 */
using Newtonsoft.Json;
using ObveLor.Core.Applets.ViewModel;
using ObveLor.Core.Applets.ViewModel.Json;
using ObveLor.Core.Diagnostics;
using ObveLor.Core.Model.DataTypes;
using ObveLor.Core.Model.Serialization;
using ObveLor.Core.Services;
using System;
using System.Linq;

namespace ObveLor.Core.Model.Json.Formatter
{
	/// <summary>
	/// Represents a type formatter for EntityTag
	/// </summary>
	public class EntityTagViewModelSerializer : IJsonViewModelTypeFormatter
	{
		/// <summary>
		/// Used only by Deserialize, to turn a "$type" name into a Type.
		/// </summary>
		private ModelSerializationBinder m_binder = new ModelSerializationBinder();

		/// <summary>
		/// Records cast failures in Serialize, FromSimpleValue and GetSimpleValue before they throw
		/// or return null.
		/// </summary>
		private Tracer m_tracer = Tracer.GetTracer(typeof(EntityTagViewModelSerializer));

		/// <summary>
		/// Gets the type which this formatter handles
		/// </summary>
		public Type HandlesType
		{
			get
			{
				// Declares the one type this formatter is written for; subtypes named by "$type"
				// during Deserialize are passed to whatever formatter GetFormatter returns for
				// them.
				return typeof(EntityTag);
			}
		}

		/// <summary>
		/// Serialize the object onto the JSON stream
		/// </summary>
		public void Serialize(JsonWriter w, IdentifiedData o, JsonSerializationContext context)
		{
			if (o == null)
				throw new ArgumentNullException(nameof(o));

			EntityTag obj = null;
			bool isErrorState = false;
			try
			{
				// A non-EntityTag argument makes this cast throw InvalidCastException, which is
				// logged and rethrown below as an ArgumentException naming both types.
				obj = (EntityTag)o;

				
			}
			catch (Exception e)
			{
				this.m_tracer.TraceError("Casting Error: {0}", e);
				throw new ArgumentException($"Invalid type {o.GetType()} provided, expected {typeof(EntityTag)}");
			}

			// Each property is written only if the context's filter allows its JSON name. A null
			// value writes nothing at all rather than a JSON null. Only key fields such as source
			// and createdBy are written, never the linked objects that Deserialize also accepts.
			if (context.ShouldSerialize("key"))
			{
				var value = obj.TagKey;
				if (value == null) { }
				else
					context.JsonContext.WritePropertyUtil(w, "key", value, context, false);
			}
			if (context.ShouldSerialize("value"))
			{
				var value = obj.Value;
				if (value == null) { }
				else
					context.JsonContext.WritePropertyUtil(w, "value", value, context, false);
			}
			if (context.ShouldSerialize("source"))
			{
				var value = obj.SourceEntityKey;
				if (value == null) { }
				else
					context.JsonContext.WritePropertyUtil(w, "source", value, context, false);
			}
			// Serialize creationTimeModel property (DateTimeOffset)
			if (context.ShouldSerialize("creationTimeModel"))
			{
				// Each time is written twice: under the "Model" name as the DateTimeOffset itself,
				// and under the plain name as the Xml string form.
				var value = obj.CreationTime;
				if (value == null) { }
				else
					context.JsonContext.WritePropertyUtil(w, "creationTimeModel", value, context, false);
			}
			if (context.ShouldSerialize("creationTime"))
			{
				var value = obj.CreationTimeXml;
				if (value == null) { }
				else
					context.JsonContext.WritePropertyUtil(w, "creationTime", value, context, false);
			}
			// Serialize obsoletionTimeModel property (DateTimeOffset)
			if (context.ShouldSerialize("obsoletionTimeModel"))
			{
				var value = obj.ObsoletionTime;
				if (value == null) { }
				else
					context.JsonContext.WritePropertyUtil(w, "obsoletionTimeModel", value, context, false);
			}
			if (context.ShouldSerialize("obsoletionTime"))
			{
				var value = obj.ObsoletionTimeXml;
				if (value == null) { }
				else
					context.JsonContext.WritePropertyUtil(w, "obsoletionTime", value, context, false);
			}
			if (context.ShouldSerialize("createdBy"))
			{
				var value = obj.CreatedByKey;
				if (value == null) { }
				else
					context.JsonContext.WritePropertyUtil(w, "createdBy", value, context, false);
			}
			if (context.ShouldSerialize("obsoletedBy"))
			{
				var value = obj.ObsoletedByKey;
				if (value == null) { }
				else
					context.JsonContext.WritePropertyUtil(w, "obsoletedBy", value, context, false);
			}
			if (context.ShouldSerialize("id"))
			{
				var value = obj.Key;
				if (value == null) { }
				else
					context.JsonContext.WritePropertyUtil(w, "id", value, context, false);
			}

			// Cache if required
			if (isErrorState && obj.LoadState != LoadState.New && obj.Key != null)
				((IDataCachingService)ApplicationServiceContext.Current.GetService(typeof(IDataCachingService)))?.Add(obj);
		}
		/// <summary>
		/// Deserialize object
		/// </summary>
		public object Deserialize(JsonReader r, Type asType, JsonSerializationContext context)
		{
			// Properties that arrive before any "$type" collect in this object; if "$type"
			// redirects, they are handed to the new object below.
			EntityTag retVal = new EntityTag();
			var startDepth = r.Depth;
			// When the reader already sits on a property inside the object, its depth is one
			// deeper than the closing brace. For a root object, properties are at depth 1 and
			// EndObject is at 0, so the loop stops at the right brace in both cases.
			if (r.TokenType != JsonToken.StartObject) startDepth--;

			// Parse property tokens
			while (r.Read())
			{
				// Class definition
				if (r.TokenType == JsonToken.PropertyName)
				{
					// Next step
					if ("id".Equals(r.Value))
					{
						// Moves from the property name onto its value token, which ReadElementUtil
						// then consumes. A value read as null leaves the property at its default.
						r.Read();
						var tvalue = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("id", context.JsonContext, retVal, context));
						if (tvalue != null)
							retVal.Key = (Guid?)tvalue;
					}
					else if ("obsoletedBy".Equals(r.Value))
					{
						r.Read();
						var tvalue = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("obsoletedBy", context.JsonContext, retVal, context));
						if (tvalue != null)
							retVal.ObsoletedByKey = (Guid?)tvalue;
					}
					else if ("createdBy".Equals(r.Value))
					{
						r.Read();
						var tvalue = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("createdBy", context.JsonContext, retVal, context));
						if (tvalue != null)
							retVal.CreatedByKey = (Guid?)tvalue;
					}
					else if ("obsoletedByModel".Equals(r.Value))
					{
						r.Read();
						// Accepts a full SecurityUser object, which Serialize itself never writes.
						var tvalue = context.JsonContext.ReadElementUtil(r, typeof(Security.SecurityUser), new JsonSerializationContext("obsoletedByModel", context.JsonContext, retVal, context));
						if (tvalue != null)
							retVal.ObsoletedBy = (Security.SecurityUser)tvalue;
					}
					else if ("createdByModel".Equals(r.Value))
					{
						r.Read();
						var tvalue = context.JsonContext.ReadElementUtil(r, typeof(Security.SecurityUser), new JsonSerializationContext("createdByModel", context.JsonContext, retVal, context));
						if (tvalue != null)
							retVal.CreatedBy = (Security.SecurityUser)tvalue;
					}
					else if ("obsoletionTime".Equals(r.Value))
					{
						r.Read();
						var tvalue = context.JsonContext.ReadElementUtil(r, typeof(String), new JsonSerializationContext("obsoletionTime", context.JsonContext, retVal, context));
						if (tvalue != null)
							retVal.ObsoletionTimeXml = (String)tvalue;
					}
					else if ("obsoletionTimeModel".Equals(r.Value))
					{
						r.Read();
						var tvalue = context.JsonContext.ReadElementUtil(r, typeof(DateTimeOffset?), new JsonSerializationContext("obsoletionTimeModel", context.JsonContext, retVal, context));
						if (tvalue != null)
							retVal.ObsoletionTime = (DateTimeOffset?)tvalue;
					}
					else if ("creationTime".Equals(r.Value))
					{
						r.Read();
						var tvalue = context.JsonContext.ReadElementUtil(r, typeof(String), new JsonSerializationContext("creationTime", context.JsonContext, retVal, context));
						if (tvalue != null)
							retVal.CreationTimeXml = (String)tvalue;
					}
					else if ("creationTimeModel".Equals(r.Value))
					{
						r.Read();
						// The creation time is read as a non-nullable DateTimeOffset, unlike the
						// nullable obsoletion time above.
						var tvalue = context.JsonContext.ReadElementUtil(r, typeof(DateTimeOffset), new JsonSerializationContext("creationTimeModel", context.JsonContext, retVal, context));
						if (tvalue != null)
							retVal.CreationTime = (DateTimeOffset)tvalue;
					}
					else if ("sourceModel".Equals(r.Value))
					{
						r.Read();
						var tvalue = context.JsonContext.ReadElementUtil(r, typeof(Entities.Entity), new JsonSerializationContext("sourceModel", context.JsonContext, retVal, context));
						if (tvalue != null)
							retVal.SourceEntity = (Entities.Entity)tvalue;
					}
					else if ("source".Equals(r.Value))
					{
						r.Read();
						var tvalue = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("source", context.JsonContext, retVal, context));
						if (tvalue != null)
							retVal.SourceEntityKey = (Guid?)tvalue;
					}
					else if ("value".Equals(r.Value))
					{
						r.Read();
						var tvalue = context.JsonContext.ReadElementUtil(r, typeof(String), new JsonSerializationContext("value", context.JsonContext, retVal, context));
						if (tvalue != null)
							retVal.Value = (String)tvalue;
					}
					else if ("key".Equals(r.Value))
					{
						r.Read();
						var tvalue = context.JsonContext.ReadElementUtil(r, typeof(String), new JsonSerializationContext("key", context.JsonContext, retVal, context));
						if (tvalue != null)
							retVal.TagKey = (String)tvalue;
					}

					else if ("$type".Equals(r.Value))
					{
						// ReadAsString advances the reader to the value and returns it as text.
						var typeName = r.ReadAsString();
						// The binder resolves the type name against the given assembly name.
						var rt = m_binder.BindToType("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", typeName);
						if (typeof(EntityTag) != rt)
						{
							// The delegate formatter keeps reading from the same reader. Because
							// the reader is not on StartObject, its own startDepth is lowered by
							// one, so it stops at this object's closing brace.
							var rretVal = (EntityTag)context.JsonContext.GetFormatter(rt).Deserialize(r, rt, context);
							// The partly filled retVal is passed to CopyObjectData on the new
							// object, so fields parsed before "$type" are not lost.
							rretVal.CopyObjectData(retVal, true);
							// Rebased onto a new value
							return rretVal;
						}
					}
					else r.Skip();
				}
				else if (r.TokenType == JsonToken.EndObject && r.Depth == startDepth)
					break;
				else
					throw new JsonSerializationException("JSON in invalid state");
			}
			// Reached when the closing brace at the start depth ends the loop. Unknown properties
			// have been skipped along with their nested values. Any other stray token throws
			// instead of being returned.
			return retVal;
		}

		/// <summary>
		/// Convert from the specified simple value to an object
		/// </summary>
		public object FromSimpleValue(object o)
		{
			String value = null;
			// Null input maps to null rather than to an empty tag.
			if (o == null)
				return null;
			try
			{
				// For example, 42 becomes "42" and ends up in the Value of a new tag with no key.
				value = o.ToString();
			}
			catch (Exception e)
			{
				this.m_tracer.TraceError("Casting Error: {0}", e);
				return null;
			}

			// Only Value is set; TagKey and every other field stay at their defaults.
			var rv = new EntityTag();
			rv.Value = value;
			return rv;

		}
		/// <summary>
		/// Convert the object to a simple value
		/// </summary>
		public object GetSimpleValue(object o)
		{
			// Null gives null, and a non-EntityTag is logged and also gives null, so callers
			// cannot tell these cases apart from a tag whose Value is null.
			if (o == null)
				return null;

			EntityTag obj = null;
			try
			{
				obj = (EntityTag)o;
			}
			catch (Exception e)
			{
				this.m_tracer.TraceError("Casting Error: {0}", e);
				return null;
			}
			// Passing the result back to FromSimpleValue gives a tag with the same Value and
			// nothing else.
			return obj.Value;
		}
	}
}
