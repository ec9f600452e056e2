/*
 * Converts ReferenceTermName objects to and from a JSON view-model form, and to and from a plain
 * string. Serialize writes each property the context asks for and leaves out null ones. It can
 * also force-load the phonetic algorithm, and in that case it then puts the instance into the data
 * caching service. Deserialize reads property tokens until the object's closing brace, and hands
 * the rest of the object to another formatter when "$type" binds to a different type. Both
 * directions go through the context's JsonContext helpers, which also handle nested values.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using ObveLor.Core.Model;
using ObveLor.Core.Model.DataTypes;
using ObveLor.Core.Model.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObveLor.Core.Model.Interfaces;
using ObveLor.Core;
using ObveLor.Core.Applets.ViewModel.Json;
using ObveLor.Core.Applets.ViewModel;

namespace ObveLor.Core.Model.Json.Formatter
{
    /// <summary>
    /// Reference term name formatter
    /// </summary>
    public class ReferenceTermNameViewModelSerializer : IJsonViewModelTypeFormatter
    {

        // Model binder
       private Core.Model.Serialization.ModelSerializationBinder m_binder = new Core.Model.Serialization.ModelSerializationBinder();
        // Tracer
        private Core.Diagnostics.Tracer m_tracer = ObveLor.Core.Diagnostics.Tracer.GetTracer(typeof(ReferenceTermNameViewModelSerializer));

        /// <summary>
        /// Ctor
        /// </summary>
        public ReferenceTermNameViewModelSerializer() { }

        #region IViewModelTypeFormatter Members

        /// <summary>
        /// Gets the type that this formatter formats
        /// </summary>
        public Type HandlesType
        {
            // Deserialize builds only this exact type; when "$type" binds to any other type it
            // delegates the rest of the object to that type's formatter.
            get { return typeof(ReferenceTermName); }
        }

        /// <summary>
        /// Serialize <paramref name="o"/> into <paramref name="w"/>
        /// </summary>
        public void Serialize(JsonWriter w, Core.Model.IdentifiedData o, JsonSerializationContext context)
        {
            if (o == null)
                throw new ArgumentNullException(nameof(o));

            // Serialize
            ReferenceTermName instance = null;
            JsonSerializationContext childContext = null;
            // Becomes true only when this call loads the phonetic algorithm itself; it gates the
            // cache insert at the end of the method.
            bool cacheMe = false;
            try
            {
                // A direct cast throws on a wrong type; the catch traces the error and throws it
                // again as an ArgumentException that names both the actual type and the expected
                // type.
                instance = (ReferenceTermName)o;
            }
            catch(Exception e)
            {
                m_tracer.TraceError("Casting Error: {0}", e);
                throw new ArgumentException($"Invalid type {o.GetType()} provided, expected {typeof(ReferenceTermName)}");
            }
#pragma warning disable CS0612
			// Language serialization
			if (context.ShouldSerialize("language"))
			{
				// Every property below follows the same pattern: it is written only when the
				// context asks for it and its value is non-null, so nulls are left out of the
				// output instead of written as JSON null.
				if (instance.Language == null)

				{
				}
				else
				{
context.JsonContext.WritePropertyUtil(w,"language",instance.Language,context, false);
				}
			}

			// Value serialization
			if (context.ShouldSerialize("value"))
			{
				// The JSON name "value" carries the Name property, and Deserialize maps it back
				// the same way.
				if (instance.Name == null)

				{
				}
				else
				{
context.JsonContext.WritePropertyUtil(w,"value",instance.Name,context, false);
				}
			}

			// Phonetic code serialization
			if (context.ShouldSerialize("phoneticCode"))
			{
				if (instance.PhoneticCode == null)

				{
				}
				else
				{
context.JsonContext.WritePropertyUtil(w,"phoneticCode",instance.PhoneticCode,context, false);
				}
			}

			// Phonetic algorithm identifier serialization
			if (context.ShouldSerialize("phoneticAlgorithm"))
			{
				// "phoneticAlgorithm" holds only the key, while "phoneticAlgorithmModel" holds the
				// full object.
				if (instance.PhoneticAlgorithmKey == null)

				{
				}
				else
				{
context.JsonContext.WritePropertyUtil(w,"phoneticAlgorithm",instance.PhoneticAlgorithmKey,context, false);
				}
			}

			// Phonetic algorithm serialization
			if (context.ShouldSerialize("phoneticAlgorithmModel"))
			{
				if (instance.PhoneticAlgorithm == null)

				{
// Force-loading needs the term name's own Key, because both the ShouldForceLoad check and any miss
// registration are keyed by that Key, not by PhoneticAlgorithmKey.
if ((instance.Key.HasValue) && context.ShouldForceLoad("phoneticAlgorithmModel", instance.Key.Value))
	{
		// The related object is looked up by PhoneticAlgorithmKey.
		var phoneticAlgorithmModel = (context as JsonSerializationContext)?.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.PhoneticAlgorithm >(instance.PhoneticAlgorithmKey);
		// A successful load is stored on the instance itself, so it is written now and is part of
		// what gets cached; a failed load is recorded as a miss for this property and key, and
		// nothing is written.
		if (phoneticAlgorithmModel != null)
		{
			instance.PhoneticAlgorithm = phoneticAlgorithmModel;
			cacheMe = true;
context.JsonContext.WritePropertyUtil(w,"phoneticAlgorithmModel",instance.PhoneticAlgorithm,context, false);
		}
		else
			context.RegisterMissTarget("phoneticAlgorithmModel", instance.Key.Value);
	}
				}
				else
				{
context.JsonContext.WritePropertyUtil(w,"phoneticAlgorithmModel",instance.PhoneticAlgorithm,context, false);
				}
			}

			// Source entity serialization
			if (context.ShouldSerialize("source"))
			{
				// Only the source key is written; no source object is emitted.
				if (instance.SourceEntityKey == null)

				{
				}
				else
				{
					
								
context.JsonContext.WritePropertyUtil(w,"source",instance.SourceEntityKey,context, false);
				}
			}

			// Effective creation time model serialization
			if (context.ShouldSerialize("creationTimeModel"))
			{
				// The value is written as creationTimeModel, and the separate CreationTimeXml
				// string form is written under "creationTime" below.
				var creationTimeModel = instance.CreationTime;
				if (creationTimeModel == null)
				{
				}
				else
				{
context.JsonContext.WritePropertyUtil(w,"creationTimeModel",instance.CreationTime,context, false);
				}
			}

			// Effective creation time serialization
			if (context.ShouldSerialize("creationTime"))
			{
				if (instance.CreationTimeXml == null)

				{
				}
				else
				{
context.JsonContext.WritePropertyUtil(w,"creationTime",instance.CreationTimeXml,context, false);
				}
			}

			// Obsoletion time model serialization
			if (context.ShouldSerialize("obsoletionTimeModel"))
			{
				if (instance.ObsoletionTime == null)

				{
				}
				else
				{
					
								
context.JsonContext.WritePropertyUtil(w,"obsoletionTimeModel",instance.ObsoletionTime,context, false);
				}
			}

			// Effective obsoletion time serialization
			if (context.ShouldSerialize("obsoletionTime"))
			{
				if (instance.ObsoletionTimeXml == null)

				{
				}
				else
				{
context.JsonContext.WritePropertyUtil(w,"obsoletionTime",instance.ObsoletionTimeXml,context, false);
				}
			}

			// Creation user id serialization
			if (context.ShouldSerialize("createdBy"))
			{
				if (instance.CreatedByKey == null)

				{
				}
				else
				{
					
								
context.JsonContext.WritePropertyUtil(w,"createdBy",instance.CreatedByKey,context, false);
				}
			}

			// Obsoleted user id serialization
			if (context.ShouldSerialize("obsoletedBy"))
			{
				if (instance.ObsoletedByKey == null)

				{
				}
				else
				{
					
								
context.JsonContext.WritePropertyUtil(w,"obsoletedBy",instance.ObsoletedByKey,context, false);
				}
			}

			// Key serialization
			if (context.ShouldSerialize("id"))
			{
				// The id is written last, after all other properties.
				if (instance.Key == null)

				{
				}
				else
				{
					
								
context.JsonContext.WritePropertyUtil(w,"id",instance.Key,context, false);
				}
			}

			// The cache insert needs three things: this call loaded the algorithm, the instance is
			// not New, and it has a key. If the caching service cannot be resolved, the
			// null-conditional call skips the insert.
			if (cacheMe && instance.LoadState != ObveLor.Core.Model.LoadState.New && instance.Key.HasValue)
	((ObveLor.Core.Services.IDataCachingService)ObveLor.Core.ApplicationServiceContext.Current.GetService(typeof(ObveLor.Core.Services.IDataCachingService)))?.Add(instance);
#pragma warning restore CS0612
        }

		///<summary>
        /// Deserialize
        /// </summary>
        public object Deserialize(JsonReader r, Type asType, JsonSerializationContext context)
        {

#pragma warning disable CS0612
            // Create the return value
            var retVal = new ObveLor.Core.Model.DataTypes.ReferenceTermName();
            // Sets the depth at which the loop should stop. If the reader is on StartObject at
            // depth d, the matching EndObject is also at depth d. If the reader is already inside
            // the object, the subtraction fixes this: for example, on a PropertyName at depth 2,
            // startDepth becomes 1, which is the depth of the closing brace.
            var startDepth = r.Depth;
            // Sanity check
            if (r.TokenType != JsonToken.StartObject)
                startDepth--;
            // Read
            while (r.Read())
            {
                // Only two kinds of token are allowed here. A property name is handled and the
                // loop continues. The closing brace at startDepth ends the loop. Any other token
                // throws JsonSerializationException.
                if (r.TokenType == JsonToken.PropertyName)
                {
					if ("id".Equals(r.Value))
					{
						// For each known property, Read moves onto the value. ReadElementUtil then
						// reads it with a child context that names the property and has retVal as
						// parent. A null result leaves the field at its default, and continue
						// avoids the Skip call below.
						r.Read();
						// The JSON "id" fills Key.
						var val = context.JsonContext.ReadElementUtil(r,typeof(System.Guid?), new JsonSerializationContext("id", context.JsonContext, retVal, (JsonSerializationContext)context));
						if (val != null)
						{
							retVal.Key = (System.Guid?)val;
						}
						continue;
					}
					else if ("obsoletedBy".Equals(r.Value))
					{
						r.Read();
						var val = context.JsonContext.ReadElementUtil(r,typeof(System.Guid?), new JsonSerializationContext("obsoletedBy", context.JsonContext, retVal, (JsonSerializationContext)context));
						if (val != null)
						{
							retVal.ObsoletedByKey = (System.Guid?)val;
						}
						continue;
					}
					else if ("createdBy".Equals(r.Value))
					{
						r.Read();
						var val = context.JsonContext.ReadElementUtil(r,typeof(System.Guid?), new JsonSerializationContext("createdBy", context.JsonContext, retVal, (JsonSerializationContext)context));
						if (val != null)
						{
							retVal.CreatedByKey = (System.Guid?)val;
						}
						continue;
					}
					else if ("obsoletedByModel".Equals(r.Value))
					{
						r.Read();
						// obsoletedByModel and createdByModel are read as SecurityUser objects,
						// even though Serialize never writes them.
						var val = context.JsonContext.ReadElementUtil(r,typeof(ObveLor.Core.Model.Security.SecurityUser), new JsonSerializationContext("obsoletedByModel", context.JsonContext, retVal, (JsonSerializationContext)context));
						if (val != null)
						{
							retVal.ObsoletedBy = (ObveLor.Core.Model.Security.SecurityUser)val;
						}
						continue;
					}
					else if ("createdByModel".Equals(r.Value))
					{
						r.Read();
						var val = context.JsonContext.ReadElementUtil(r,typeof(ObveLor.Core.Model.Security.SecurityUser), new JsonSerializationContext("createdByModel", context.JsonContext, retVal, (JsonSerializationContext)context));
						if (val != null)
						{
							retVal.CreatedBy = (ObveLor.Core.Model.Security.SecurityUser)val;
						}
						continue;
					}
					else if ("obsoletionTime".Equals(r.Value))
					{
						r.Read();
						// "obsoletionTime" is read as the string form into ObsoletionTimeXml,
						// while "obsoletionTimeModel" fills ObsoletionTime.
						var val = context.JsonContext.ReadElementUtil(r,typeof(System.String), new JsonSerializationContext("obsoletionTime", context.JsonContext, retVal, (JsonSerializationContext)context));
						if (val != null)
						{
							retVal.ObsoletionTimeXml = (System.String)val;
						}
						continue;
					}
					else if ("obsoletionTimeModel".Equals(r.Value))
					{
						r.Read();
						var val = context.JsonContext.ReadElementUtil(r,typeof(System.DateTimeOffset?), new JsonSerializationContext("obsoletionTimeModel", context.JsonContext, retVal, (JsonSerializationContext)context));
						if (val != null)
						{
							retVal.ObsoletionTime = (System.DateTimeOffset?)val;
						}
						continue;
					}
					else if ("creationTime".Equals(r.Value))
					{
						r.Read();
						var val = context.JsonContext.ReadElementUtil(r,typeof(System.String), new JsonSerializationContext("creationTime", context.JsonContext, retVal, (JsonSerializationContext)context));
						if (val != null)
						{
							retVal.CreationTimeXml = (System.String)val;
						}
						continue;
					}
					else if ("creationTimeModel".Equals(r.Value))
					{
						r.Read();
						// Unlike obsoletionTimeModel, this value is read as a non-nullable
						// DateTimeOffset.
						var val = context.JsonContext.ReadElementUtil(r,typeof(System.DateTimeOffset), new JsonSerializationContext("creationTimeModel", context.JsonContext, retVal, (JsonSerializationContext)context));
						if (val != null)
						{
							retVal.CreationTime = (System.DateTimeOffset)val;
						}
						continue;
					}
					else if ("source".Equals(r.Value))
					{
						r.Read();
						var val = context.JsonContext.ReadElementUtil(r,typeof(System.Guid?), new JsonSerializationContext("source", context.JsonContext, retVal, (JsonSerializationContext)context));
						if (val != null)
						{
							retVal.SourceEntityKey = (System.Guid?)val;
						}
						continue;
					}
					else if ("phoneticAlgorithmModel".Equals(r.Value))
					{
						r.Read();
						var val = context.JsonContext.ReadElementUtil(r,typeof(ObveLor.Core.Model.DataTypes.PhoneticAlgorithm), new JsonSerializationContext("phoneticAlgorithmModel", context.JsonContext, retVal, (JsonSerializationContext)context));
						if (val != null)
						{
							retVal.PhoneticAlgorithm = (ObveLor.Core.Model.DataTypes.PhoneticAlgorithm)val;
						}
						continue;
					}
					else if ("phoneticAlgorithm".Equals(r.Value))
					{
						r.Read();
						// "phoneticAlgorithm" carries only the key, matching what Serialize
						// writes.
						var val = context.JsonContext.ReadElementUtil(r,typeof(System.Guid?), new JsonSerializationContext("phoneticAlgorithm", context.JsonContext, retVal, (JsonSerializationContext)context));
						if (val != null)
						{
							retVal.PhoneticAlgorithmKey = (System.Guid?)val;
						}
						continue;
					}
					else if ("phoneticCode".Equals(r.Value))
					{
						r.Read();
						var val = context.JsonContext.ReadElementUtil(r,typeof(System.String), new JsonSerializationContext("phoneticCode", context.JsonContext, retVal, (JsonSerializationContext)context));
						if (val != null)
						{
							retVal.PhoneticCode = (System.String)val;
						}
						continue;
					}
					else if ("value".Equals(r.Value))
					{
						r.Read();
						// "value" fills Name, the reverse of the mapping in Serialize.
						var val = context.JsonContext.ReadElementUtil(r,typeof(System.String), new JsonSerializationContext("value", context.JsonContext, retVal, (JsonSerializationContext)context));
						if (val != null)
						{
							retVal.Name = (System.String)val;
						}
						continue;
					}
					else if ("language".Equals(r.Value))
					{
						r.Read();
						var val = context.JsonContext.ReadElementUtil(r,typeof(System.String), new JsonSerializationContext("language", context.JsonContext, retVal, (JsonSerializationContext)context));
						if (val != null)
						{
							retVal.Language = (System.String)val;
						}
						continue;
					}
					else if ("$type".Equals(r.Value))
					{
						// ReadAsString reads the "$type" value and advances past it, and the
						// binder resolves it against the fixed assembly name.
						Type bindType = m_binder.BindToType("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString());
						// When the bound type differs, that type's formatter reads the rest of
						// this same object from the current reader position. retVal, which holds
						// any properties read before "$type", is passed to CopyObjectData on the
						// result, and the result is returned in place of retVal. When the bound
						// type is the same, reading simply goes on.
						if (bindType != typeof(ObveLor.Core.Model.DataTypes.ReferenceTermName))
						{
							var retVal2 = (ObveLor.Core.Model.DataTypes.ReferenceTermName)context.JsonContext.GetFormatter(bindType).Deserialize(r, bindType, (JsonSerializationContext)context);
							retVal2.CopyObjectData(retVal, true);
							return retVal2;
						}
						continue;
					}
	
					// An unrecognised property is skipped together with its value, including any
					// nested object or array, so unknown fields are ignored rather than rejected.
					r.Skip();
				}

                // Return
                else if (r.TokenType == JsonToken.EndObject && r.Depth == startDepth)
                    break;
                else
                    throw new JsonSerializationException("JSON in invalid state");
            }
            // Reached after the closing brace at startDepth, or when the reader runs out of
            // tokens.
            return retVal;
#pragma warning restore CS0612
        }

		/// <summary>
        /// Create from simple value
        /// </summary>
        public object FromSimpleValue(object o)
        {
            // A null input returns null, not an empty name.
            if (o == null) return null;
#pragma warning disable CS0612
			string v = null;
			try
			{
				// Any object is turned into its string, and that string becomes the Name; for
				// example, 42 gives a term name whose Name is "42" and whose other fields are
				// unset.
				v = o.ToString();
			}
			catch(Exception e)
			{
				// If ToString throws, the error is traced and null is returned instead of the
				// exception being passed on.
				this.m_tracer.TraceError("Casting Error: {0}", e);
				return null;
			}
			var retVal = new ObveLor.Core.Model.DataTypes.ReferenceTermName();
			retVal.Name = v;
			return retVal;
#pragma warning restore CS0612
        }

        /// <summary>
        /// Gets the simple value representation of <paramref name="o"/>
        /// </summary>
        public object GetSimpleValue(object o)
        {
            if (o == null) return null;
#pragma warning disable CS0612
		    ObveLor.Core.Model.DataTypes.ReferenceTermName v = null;
			try
			{
				// Unlike Serialize, a wrong type here is traced and gives null instead of
				// throwing.
				v = (ObveLor.Core.Model.DataTypes.ReferenceTermName)o;
			}
			catch(Exception e)
			{
				this.m_tracer.TraceError("Casting Error: {0}", e);
				return null;
			}

			// Only Name is returned, so a round trip through FromSimpleValue keeps the name but
			// loses the language, phonetic fields, keys and times.
			return v.Name;
#pragma warning restore CS0612
		}

        #endregion
    }
}
