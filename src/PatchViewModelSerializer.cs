/*
 * Converts Patch objects to and from JSON by hand, one named property at a time. Serialize casts
 * the incoming IdentifiedData to Patch and writes each property the context allows, leaving out
 * null values. Deserialize walks the reader token by token and fills a new Patch from the property
 * names it recognises. When a $type member names a different type, Deserialize hands the rest of
 * the object to that type's formatter. In both directions each value goes through the shared
 * JsonContext helpers; when reading, each value gets a child JsonSerializationContext named after
 * its property.
 */
using Newtonsoft.Json;
using ObveLor.Core.Applets.ViewModel;
using ObveLor.Core.Applets.ViewModel.Json;
using ObveLor.Core.Diagnostics;
using ObveLor.Core.Model;
using ObveLor.Core.Model.Patch;
using ObveLor.Core.Model.Security;
using ObveLor.Core.Model.Serialization;
using ObveLor.Core.Services;
using System;
using System.Collections.Generic;

namespace ObveLor.Core.Model.Json.Formatter
{
    /// <summary>
    /// Represents a JSON view model serializer.
    /// </summary> 
    public class PatchViewModelSerializer : IJsonViewModelTypeFormatter
	{

		// Binder
		ModelSerializationBinder m_binder = new ModelSerializationBinder();

		// Trace source
		Tracer m_tracer = Tracer.GetTracer(typeof(PatchViewModelSerializer));

		/// <summary>
		/// Gets the handles type. 
		/// </summary> 
		public Type HandlesType
		{
			get
			{
				// Reported as the type this formatter reads and writes.
				return typeof(ObveLor.Core.Model.Patch.Patch);
			}
		}

		/// <summary>
		/// Serialize the specified instance.
		/// </summary>
		public void Serialize(JsonWriter w, IdentifiedData o, JsonSerializationContext context)
		{
			// Null is rejected up front because the cast below would succeed with null, and the
			// first property access would then fail instead.
			if (o == null)
				throw new ArgumentNullException(nameof(o));
			ObveLor.Core.Model.Patch.Patch obj = null;
			JsonSerializationContext jsontargetContext = null;
			bool cacheable = false;
			// A failed cast is traced with the original exception and rethrown as an
			// ArgumentException that names both the actual and the expected type.
			try
			{
				obj = (ObveLor.Core.Model.Patch.Patch)o;
			}
			catch (Exception ex)
			{
				this.m_tracer.TraceError("Casting Error: {0}", ex);
				throw new ArgumentException(String.Format("Invalid type {0} provided, expected {1}", o.GetType(), typeof(ObveLor.Core.Model.Patch.Patch)));
			}

			// Every property follows the same pattern: it is skipped unless the context asks for
			// it, and left out entirely when null, so the output never holds explicit null
			// members. Only name/value pairs are written here; the enclosing object braces are
			// not.
			if (context.ShouldSerialize("version"))
			{
				if (obj.Version == null)
				{ /* No Op */ }
				else
				{
					context.JsonContext.WritePropertyUtil(w, "version", obj.Version, context);
				}						
			}

			if (context.ShouldSerialize("appliesTo"))
			{
				if (obj.AppliesTo == null)
				{ /* No Op */ }
				else
				{
					context.JsonContext.WritePropertyUtil(w, "appliesTo", obj.AppliesTo, context);
				}						
			}

			if (context.ShouldSerialize("change"))
			{
				// An empty operation list is treated like null, so a patch with zero operations
				// gets no change member.
				if (obj.Operation == null || obj.Operation.Count == 0)
				{ /* No Op */ }
				else
				{
					context.JsonContext.WritePropertyUtil(w, "change", obj.Operation, context);
				}						
			}

			// Each time can be written twice: the Model name carries the typed value, and the
			// plain name carries the Xml string form.
			if (context.ShouldSerialize("creationTimeModel"))
			{
				var datavalue = obj.CreationTime;
				if (datavalue == null)
				{ /* No Op */ }
				else
				{
					context.JsonContext.WritePropertyUtil(w, "creationTimeModel", obj.CreationTime, context);
				}						
			}

			if (context.ShouldSerialize("creationTime"))
			{
				if (obj.CreationTimeXml == null)
				{ /* No Op */ }
				else
				{
					context.JsonContext.WritePropertyUtil(w, "creationTime", obj.CreationTimeXml, context);
				}						
			}

			if (context.ShouldSerialize("obsoletionTimeModel"))
			{
				if (obj.ObsoletionTime == null)
				{ /* No Op */ }
				else
				{
					context.JsonContext.WritePropertyUtil(w, "obsoletionTimeModel", obj.ObsoletionTime, context);
				}						
			}

			if (context.ShouldSerialize("obsoletionTime"))
			{
				if (obj.ObsoletionTimeXml == null)
				{ /* No Op */ }
				else
				{
					context.JsonContext.WritePropertyUtil(w, "obsoletionTime", obj.ObsoletionTimeXml, context);
				}						
			}

			if (context.ShouldSerialize("createdBy"))
			{
				if (obj.CreatedByKey == null)
				{ /* No Op */ }
				else
				{
					context.JsonContext.WritePropertyUtil(w, "createdBy", obj.CreatedByKey, context);
				}						
			}

			if (context.ShouldSerialize("obsoletedBy"))
			{
				if (obj.ObsoletedByKey == null)
				{ /* No Op */ }
				else
				{
					context.JsonContext.WritePropertyUtil(w, "obsoletedBy", obj.ObsoletedByKey, context);
				}						
			}

			if (context.ShouldSerialize("id"))
			{
				if (obj.Key == null)
				{ /* No Op */ }
				else
				{
					context.JsonContext.WritePropertyUtil(w, "id", obj.Key, context);
				}						
			}

			if (cacheable && obj.LoadState != LoadState.None && obj.Key != null)
				((IDataCachingService)ApplicationServiceContext.Current.GetService(typeof(IDataCachingService)))?.Add(obj);
		}

		/// <summary>
		/// Deserialize the specified object.
		/// </summary>
		public object Deserialize(JsonReader r, Type asType, JsonSerializationContext context)
		{
			ObveLor.Core.Model.Patch.Patch retVal = new ObveLor.Core.Model.Patch.Patch();
			// Sets d to the depth of the closing brace that ends this object. If the reader sits
			// on StartObject at depth 2, d is 2. If it already sits inside the object, for example
			// on a value at depth 3, then d becomes 2.
			int d = r.Depth;
			if (r.TokenType != JsonToken.StartObject)
				d--;

			while (r.Read())
			{
				// Each token at this level must be a property name or this object's closing brace;
				// any other token throws.
				if (r.TokenType == JsonToken.PropertyName)
				{
					// Each recognised name moves the reader onto its value before ReadElementUtil
					// consumes it. A value that comes back null leaves the default on retVal.
					if ("id".Equals(r.Value))
					{
						r.Read();
						var val = (System.Nullable<Guid>)context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<Guid>), new JsonSerializationContext("id", context.JsonContext, retVal, context));
						if (val != null)
							retVal.Key = val;
					}
					else if ("obsoletedBy".Equals(r.Value))
					{
						r.Read();
						var val = (System.Nullable<Guid>)context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<Guid>), new JsonSerializationContext("obsoletedBy", context.JsonContext, retVal, context));
						if (val != null)
							retVal.ObsoletedByKey = val;
					}
					else if ("createdBy".Equals(r.Value))
					{
						r.Read();
						var val = (System.Nullable<Guid>)context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<Guid>), new JsonSerializationContext("createdBy", context.JsonContext, retVal, context));
						if (val != null)
							retVal.CreatedByKey = val;
					}
					else if ("obsoletedByModel".Equals(r.Value))
					{
						// The user objects under the Model names are accepted here, although
						// Serialize never writes them.
						r.Read();
						var val = (SecurityUser)context.JsonContext.ReadElementUtil(r, typeof(SecurityUser), new JsonSerializationContext("obsoletedByModel", context.JsonContext, retVal, context));
						if (val != null)
							retVal.ObsoletedBy = val;
					}
					else if ("createdByModel".Equals(r.Value))
					{
						r.Read();
						var val = (SecurityUser)context.JsonContext.ReadElementUtil(r, typeof(SecurityUser), new JsonSerializationContext("createdByModel", context.JsonContext, retVal, context));
						if (val != null)
							retVal.CreatedBy = val;
					}
					else if ("obsoletionTime".Equals(r.Value))
					{
						r.Read();
						var val = (String)context.JsonContext.ReadElementUtil(r, typeof(System.String), new JsonSerializationContext("obsoletionTime", context.JsonContext, retVal, context));
						if (val != null)
							retVal.ObsoletionTimeXml = val;
					}
					else if ("obsoletionTimeModel".Equals(r.Value))
					{
						r.Read();
						var val = (System.Nullable<DateTimeOffset>)context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<DateTimeOffset>), new JsonSerializationContext("obsoletionTimeModel", context.JsonContext, retVal, context));
						if (val != null)
							retVal.ObsoletionTime = val;
					}
					else if ("creationTime".Equals(r.Value))
					{
						r.Read();
						var val = (String)context.JsonContext.ReadElementUtil(r, typeof(System.String), new JsonSerializationContext("creationTime", context.JsonContext, retVal, context));
						if (val != null)
							retVal.CreationTimeXml = val;
					}
					else if ("creationTimeModel".Equals(r.Value))
					{
						r.Read();
						// Read as a non-nullable DateTimeOffset, unlike obsoletionTimeModel, and
						// unboxed only when a value came back.
						var val = context.JsonContext.ReadElementUtil(r, typeof(DateTimeOffset), new JsonSerializationContext("creationTimeModel", context.JsonContext, retVal, context));
						if (val != null)
							retVal.CreationTime = (DateTimeOffset)val;
					}
					else if ("change".Equals(r.Value))
					{
						r.Read();
						var val = (List<ObveLor.Core.Model.Patch.PatchOperation>)context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.Patch.PatchOperation>), new JsonSerializationContext("change", context.JsonContext, retVal, context));
						if (val != null)
							retVal.Operation = val;
					}
					else if ("appliesTo".Equals(r.Value))
					{
						r.Read();
						var val = (PatchTarget)context.JsonContext.ReadElementUtil(r, typeof(PatchTarget), new JsonSerializationContext("appliesTo", context.JsonContext, retVal, context));
						if (val != null)
							retVal.AppliesTo = val;
					}
					else if ("version".Equals(r.Value))
					{
						r.Read();
						var val = (String)context.JsonContext.ReadElementUtil(r, typeof(String), new JsonSerializationContext("version", context.JsonContext, retVal, context));
						if (val != null)
							retVal.Version = val;
					}
					else if ("$type".Equals(r.Value))
					{
						// ReadAsString moves the reader onto the $type value and returns it. The
						// binder then resolves that value against the fixed assembly name.
						Type pType = this.m_binder.BindToType("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString());
						// For a different type, that type's formatter reads the rest of the object
						// from the current reader position. Its depth check still finds this
						// object's closing brace, because the reader is on the string value and d
						// drops by one. retVal holds whatever was read before $type and is passed
						// to CopyObjectData on the result. When $type names Patch itself, reading
						// simply continues in this loop.
						if (pType != typeof(ObveLor.Core.Model.Patch.Patch))
						{
							var evt = (ObveLor.Core.Model.Patch.Patch)context.JsonContext.GetFormatter(pType).Deserialize(r, pType, context);
							evt.CopyObjectData(retVal, true);
							return evt;
						}
					}
					else
						r.Skip();
				}
				else if(r.TokenType == JsonToken.EndObject && r.Depth == d)
					return retVal;
				else
					throw new JsonSerializationException("JSON in invalid state");
			}
			// Reached only if the reader runs out before the closing brace; the partly filled
			// patch is returned as it stands.
			return retVal;
		}
		/// <summary>
		/// From the specified model instance.
		/// </summary>
		public object FromSimpleValue(object o)
		{
			return null;
		}

		/// <summary>
		/// Gets the model instance as a simple value object
		/// </summary>
		public object GetSimpleValue(object o)
		{
			return null;
		}
	}
}
