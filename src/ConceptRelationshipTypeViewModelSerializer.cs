/*
 * Converts ConceptRelationshipType objects to and from JSON for the view model layer, one property
 * at a time. Serialize casts the incoming data and then handles each property the context allows.
 * If that property holds a value, it passes the name and value to the context's JsonContext
 * writer. Deserialize walks the reader token by token through the current object, reading each
 * known property through the same JsonContext into a new instance and skipping unknown ones. A
 * "$type" property can hand the rest of the read to another type's formatter, which is found
 * through the binder field.
 */
using Newtonsoft.Json;
using ObveLor.Core.Applets.ViewModel.Json;
using ObveLor.Core.Diagnostics;
using ObveLor.Core.Model;
using ObveLor.Core.Model.DataTypes;
using ObveLor.Core.Model.Map;
using ObveLor.Core.Model.Serialization;
using ObveLor.Core.Security;
using System;
using ObveLor.Core.Model.Security;
using ObveLor.Core.Applets.ViewModel;
using ObveLor.Core.Services;

namespace ObveLor.Core.Model.Json.Formatter
{
	/// <summary>
	/// Represents a specialized formatter for the Concept relationship type 
	/// </summary>
	public class ConceptRelationshipTypeViewModelSerializer : IJsonViewModelTypeFormatter
	{
		/// <summary>
		/// Maps the "$type" string read during Deserialize to a CLR type; each formatter instance
		/// keeps its own binder.
		/// </summary>
		private ModelSerializationBinder m_binder = new ModelSerializationBinder();

		/// <summary>
		/// Used only to log the cast failure in Serialize before it is turned into an
		/// ArgumentException.
		/// </summary>
		private Tracer m_tracer = Tracer.GetTracer(typeof(ConceptRelationshipTypeViewModelSerializer));

		/// <summary>
		/// Handes the type 
		/// </summary>
		public Type HandlesType
		{
			get
			{
				// The JSON layer uses this type to choose this formatter; a different type named
				// by "$type" is read by its own formatter.
				return typeof(ConceptRelationshipType);
			}
		}

		/// <summary>
		/// Serialize the specified object
		/// </summary>
		public void Serialize(JsonWriter w, IdentifiedData o, JsonSerializationContext context)
		{
            // Checked before the try so that a null gives ArgumentNullException rather than a cast
            // error; context is not checked and a null context fails at the first ShouldSerialize
            // call.
            if (o == null)
                throw new ArgumentNullException(nameof(o));

            ConceptRelationshipType instance = null;
            JsonSerializationContext ctx = null;
            bool hasCached = false;
			try
			{
				// A wrong type raises InvalidCastException here, which is logged with its details
				// and replaced by an ArgumentException naming both types.
				instance = (ConceptRelationshipType)o;
            } catch(Exception e)
            {
                m_tracer.TraceError($"Casting Error: {e}");
				throw new ArgumentException($"Invalid type {o.GetType()} provided, expected {typeof(ConceptRelationshipType)}");
			}

			// Each property follows the same pattern: ShouldSerialize filters by JSON name, and a
			// null value writes nothing, so the property is left out of the output rather than
			// written as null.
			if (context.ShouldSerialize("name"))
			{
				if (instance.Name == null)
				{
				}
				else
				{
 					context.JsonContext.WritePropertyUtil(w, "name", instance.Name, context, false);
				}
			}

			if (context.ShouldSerialize("mnemonic"))
			{
				if (instance.Mnemonic == null)
				{
				}
				else
				{
 					context.JsonContext.WritePropertyUtil(w, "mnemonic", instance.Mnemonic, context, false);
				}
			}

			// Timestamps go out as their Xml string forms under the plain names, while the typed
			// values use the names ending in "Model"; Deserialize reads both pairs back.
			if (context.ShouldSerialize("updatedTime"))
			{
				if (instance.UpdatedTimeXml == null)
				{
				}
				else
				{
 					context.JsonContext.WritePropertyUtil(w, "updatedTime", instance.UpdatedTimeXml, context, false);
				}
			}

			if (context.ShouldSerialize("updatedBy"))
			{
				if (instance.UpdatedByKey == null)
				{
				}
				else
				{
 					context.JsonContext.WritePropertyUtil(w, "updatedBy", instance.UpdatedByKey, context, false);
				}
			}

			// CreationTime is a non-nullable DateTimeOffset, as its cast in Deserialize shows, so
			// it is written every time this name is requested.
			if (context.ShouldSerialize("creationTimeModel"))
			{
				var tvar = instance.CreationTime;
				if(false) { }
				else
				{
 					context.JsonContext.WritePropertyUtil(w, "creationTimeModel", instance.CreationTime, context, false);
				}
			}

			if (context.ShouldSerialize("creationTime"))
			{
				if (instance.CreationTimeXml == null)
				{
				}
				else
				{
 					context.JsonContext.WritePropertyUtil(w, "creationTime", instance.CreationTimeXml, context, false);
				}
			}

			if (context.ShouldSerialize("obsoletionTimeModel"))
			{
				if (instance.ObsoletionTime == null)
				{
				}
				else
				{
 					context.JsonContext.WritePropertyUtil(w, "obsoletionTimeModel", instance.ObsoletionTime, context, false);
				}
			}

			if (context.ShouldSerialize("obsoletionTime"))
			{
				if (instance.ObsoletionTimeXml == null)
				{
				}
				else
				{
 					context.JsonContext.WritePropertyUtil(w, "obsoletionTime", instance.ObsoletionTimeXml, context, false);
				}
			}

			// Only the user keys are written; the full SecurityUser objects that Deserialize
			// accepts under "createdByModel" and "obsoletedByModel" are not written.
			if (context.ShouldSerialize("createdBy"))
			{
				if (instance.CreatedByKey == null)
				{
				}
				else
				{
 					context.JsonContext.WritePropertyUtil(w, "createdBy", instance.CreatedByKey, context, false);
				}
			}

			if (context.ShouldSerialize("obsoletedBy"))
			{
				if (instance.ObsoletedByKey == null)
				{
				}
				else
				{
 					context.JsonContext.WritePropertyUtil(w, "obsoletedBy", instance.ObsoletedByKey, context, false);
				}
			}

			if (context.ShouldSerialize("id"))
			{
				if (instance.Key == null)
				{
				}
				else
				{
 					context.JsonContext.WritePropertyUtil(w, "id", instance.Key, context, false);
				}
			}

			// Adds the instance to the data caching service, if one is registered, only when
			// hasCached is set, the load state is not None and a key is present.
			if (hasCached && instance.LoadState != LoadState.None && instance.Key != null)
				(ApplicationServiceContext.Current.GetService(typeof(IDataCachingService)) as IDataCachingService)?.Add(instance);
		}

		/// <summary>
		/// Deserialize the <paramref name="r"/> in to the specified type
		/// </summary>
		public object Deserialize(JsonReader r, Type asType, JsonSerializationContext context)
		{
			ConceptRelationshipType o = new ConceptRelationshipType();
			// When the reader already sits on StartObject, that depth matches the closing
			// EndObject; otherwise one level lower is taken. For example, starting on a
			// StartObject at depth 1, only the EndObject at depth 1 returns o, because the end
			// tokens of nested values are consumed by ReadElementUtil or Skip.
			int thisDepth = r.Depth;
			if (r.TokenType != JsonToken.StartObject)
				thisDepth--;

			// Each pass expects a property name at this level; any other token, such as a stray
			// value, throws JsonSerializationException.
			while (r.Read())
			{
				if(r.TokenType == JsonToken.PropertyName)
				{
					if ("id".Equals(r.Value))
					{
// The value is read only after this Read moves the reader from the property name onto it.
r.Read();
// The JsonSerializationContext passed in carries the property name, the object being built and the
// parent context.
var guardvar = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new JsonSerializationContext("id", context.JsonContext, o, context));
// A null result leaves the property at its default, so "id": null leaves Key null.
if (guardvar != null) 
{
 					o.Key = (System.Guid?)guardvar;
}

					}
					else
					if ("obsoletedBy".Equals(r.Value))
					{
r.Read();
var guardvar = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new JsonSerializationContext("obsoletedBy", context.JsonContext, o, context));
if (guardvar != null) 
{
 					o.ObsoletedByKey = (System.Guid?)guardvar;
}

					}
					else
					if ("createdBy".Equals(r.Value))
					{
r.Read();
var guardvar = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new JsonSerializationContext("createdBy", context.JsonContext, o, context));
if (guardvar != null) 
{
 					o.CreatedByKey = (System.Guid?)guardvar;
}

					}
					else
					if ("obsoletedByModel".Equals(r.Value))
					{
r.Read();
var guardvar = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Security.SecurityUser), new JsonSerializationContext("obsoletedByModel", context.JsonContext, o, context));
if (guardvar != null) 
{
 					o.ObsoletedBy = (ObveLor.Core.Model.Security.SecurityUser)guardvar;
}

					}
					else
					if ("createdByModel".Equals(r.Value))
					{
r.Read();
var guardvar = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Security.SecurityUser), new JsonSerializationContext("createdByModel", context.JsonContext, o, context));
if (guardvar != null) 
{
 					o.CreatedBy = (ObveLor.Core.Model.Security.SecurityUser)guardvar;
}

					}
					else
					if ("obsoletionTime".Equals(r.Value))
					{
r.Read();
var guardvar = context.JsonContext.ReadElementUtil(r, typeof(System.String), new JsonSerializationContext("obsoletionTime", context.JsonContext, o, context));
if (guardvar != null) 
{
 					o.ObsoletionTimeXml = (System.String)guardvar;
}

					}
					else
					if ("obsoletionTimeModel".Equals(r.Value))
					{
r.Read();
var guardvar = context.JsonContext.ReadElementUtil(r, typeof(System.DateTimeOffset?), new JsonSerializationContext("obsoletionTimeModel", context.JsonContext, o, context));
if (guardvar != null) 
{
 					o.ObsoletionTime = (System.DateTimeOffset?)guardvar;
}

					}
					else
					if ("creationTime".Equals(r.Value))
					{
r.Read();
var guardvar = context.JsonContext.ReadElementUtil(r, typeof(System.String), new JsonSerializationContext("creationTime", context.JsonContext, o, context));
if (guardvar != null) 
{
 					o.CreationTimeXml = (System.String)guardvar;
}

					}
					else
					if ("creationTimeModel".Equals(r.Value))
					{
r.Read();
// Unlike the other branches, this one asks for a non-nullable DateTimeOffset and unboxes the
// result directly into CreationTime.
var guardvar = context.JsonContext.ReadElementUtil(r, typeof(System.DateTimeOffset), new JsonSerializationContext("creationTimeModel", context.JsonContext, o, context));
if (guardvar != null) 
{
 					o.CreationTime = (System.DateTimeOffset)guardvar;
}

					}
					else
					if ("updatedBy".Equals(r.Value))
					{
r.Read();
var guardvar = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new JsonSerializationContext("updatedBy", context.JsonContext, o, context));
if (guardvar != null) 
{
 					o.UpdatedByKey = (System.Guid?)guardvar;
}

					}
					else
					if ("updatedTime".Equals(r.Value))
					{
r.Read();
var guardvar = context.JsonContext.ReadElementUtil(r, typeof(System.String), new JsonSerializationContext("updatedTime", context.JsonContext, o, context));
if (guardvar != null) 
{
 					o.UpdatedTimeXml = (System.String)guardvar;
}

					}
					else
					if ("mnemonic".Equals(r.Value))
					{
r.Read();
var guardvar = context.JsonContext.ReadElementUtil(r, typeof(System.String), new JsonSerializationContext("mnemonic", context.JsonContext, o, context));
if (guardvar != null) 
{
 					o.Mnemonic = (System.String)guardvar;
}

					}
					else
					if ("name".Equals(r.Value))
					{
r.Read();
var guardvar = context.JsonContext.ReadElementUtil(r, typeof(System.String), new JsonSerializationContext("name", context.JsonContext, o, context));
if (guardvar != null) 
{
 					o.Name = (System.String)guardvar;
}

					}
					else
					if("$type".Equals(r.Value))
					{
						// ReadAsString advances to the type name and returns it, and the binder
						// resolves that name against the assembly name given here.
						var tvar = this.m_binder.BindToType("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString());
						// When the name resolves to ConceptRelationshipType itself, the loop goes
						// on filling o.
						if(tvar != typeof(ConceptRelationshipType))
						{
								// Otherwise the rest of the object is read by the resolved type's
								// formatter, whose result must cast to ConceptRelationshipType.
								// CopyObjectData is then called with that result and o, with
								// overwritePopulated set, and the result is returned in place of
								// o.
								var dvar = (ConceptRelationshipType)context.JsonContext.GetFormatter(tvar).Deserialize(r, tvar, context);
								ExtensionMethods.CopyObjectData(dvar, o, overwritePopulated: true);
								return dvar;
						}
					}
					else
					{
						// Skip on a property name also consumes its value, including a nested
						// object or array, so an unknown property is dropped without upsetting the
						// depth check.
						r.Skip();
					}
				}
				else if (r.TokenType == JsonToken.EndObject && r.Depth == thisDepth)
					return o;
				else
					throw new JsonSerializationException($"JSON in invalid state");
			}

			// Reached only when the reader runs out of tokens before the closing EndObject, so
			// truncated JSON yields a partly filled object rather than an error.
			return o;
		}

		/// <summary>
		/// Simple value getter
		/// </summary>
		public object GetSimpleValue(object o)
		{
			return null;
		}

		/// <summary>
		/// Simple value convert
		/// </summary>
		public object FromSimpleValue(object o)
		{
			return null;
		}
	}
}
