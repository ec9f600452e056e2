/*
 * Converts EntityExtension objects to and from their JSON view-model form, and to and from a plain
 * string. Serialize checks each property name with the context in a fixed order and writes the
 * requested ones that hold a value. It can also load a missing extension type and then register
 * the object with a caching service. Deserialize reads property tokens into a new EntityExtension
 * and passes control to another formatter when $type names a different type. FromSimpleValue and
 * GetSimpleValue link the object with its ExtensionValueString.
 */
using ObveLor.Core.Applets.ViewModel.Json;
using Newtonsoft.Json;
using ObveLor.Core.Model.DataTypes;
using ObveLor.Core.Model.Entities;
using ObveLor.Core.Model.Serialization;
using ObveLor.Core.Services;
using System;
using ObveLor.Core.Diagnostics;

namespace ObveLor.Core.Model.Json.Formatter
{
    /// <summary>
    /// A view formatter that converts EntityExtension to JSON
    /// </summary>
    public class EntityExtensionViewModelSerializer : IJsonViewModelTypeFormatter
    {

		/// <summary>
        /// Gets the type that this formatter handles
        /// </summary>
        public Type HandlesType { get { return typeof(EntityExtension); } }

        // Model binder
		private ModelSerializationBinder m_binder = new ModelSerializationBinder();

        // Tracer
        private Tracer m_tracer = Tracer.GetTracer(typeof(EntityExtensionViewModelSerializer));

        /// <summary>
        /// Serialize the object o to the it's view model format.
        /// </summary>
        /// <param name="w">The JsonWriter to serialize to</param>
		/// <param name="o">The data to serialize</param>
		/// <param name="context">The context that formatting is occurring in</param>
        public void Serialize(JsonWriter w, IdentifiedData o, JsonSerializationContext context)
        {

            // A null object is rejected before any output is produced.
            if (o == null)
                throw new ArgumentNullException(nameof(o));

            EntityExtension imod = null;
	        // Becomes true only if the extension type is fetched in this call, and it controls the
	        // cache step at the end.
	        bool shouldLoad = false;
            // Casting any other IdentifiedData type throws InvalidCastException. It is logged and
            // rethrown as an ArgumentException that names the given and expected types, so the
            // writer stays untouched.
            try
            {
				imod = (EntityExtension)o;
            }
            catch (Exception e) {
                this.m_tracer.TraceError("Casting Error: {0}", e);
	            throw new ArgumentException(string.Format("Invalid type {0} provided, expected {1}", o.GetType(), typeof(EntityExtension)));
            }
            
		// The output order is value, valueModel, extensionTypeModel, extensionType,
		// effectiveVersionSequence, obsoleteVersionSequence, modifiedOn, source, id. A name the
		// context does not request, or a null value, produces no property rather than a JSON null.
		if(context.ShouldSerialize("value"))
		{
			
			if(imod.ExtensionValueXml == null) 
			{
				
			}
			else
			{
				    
				context.JsonContext.WritePropertyUtil(w, "value", imod.ExtensionValueXml, context, false);
			}
		}

		if(context.ShouldSerialize("valueModel"))
		{
			
			if(imod.ExtensionValueString == null) 
			{
				
			}
			else
			{
				    
				context.JsonContext.WritePropertyUtil(w, "valueModel", imod.ExtensionValueString, context, false);
			}
		}

		if(context.ShouldSerialize("extensionTypeModel"))
		{
			
			if(imod.ExtensionType == null) 
			{
				// Loading happens only when the extension has a key and the context asks for a
				// forced load of extensionTypeModel for that key. The fetch is made with
				// ExtensionTypeKey, which can be null.
				if(imod.Key.HasValue && context.ShouldForceLoad("extensionTypeModel", imod.Key.Value)) // force load of extensionTypeModel
				{
					                
					ExtensionType extensionTypeModel = null;
					extensionTypeModel = context.JsonContext.LoadRelated<ExtensionType>(
                        imod.ExtensionTypeKey); 
						
					if (extensionTypeModel != null)
					{
						// Storing the loaded type on the caller's object means a second Serialize
						// writes it directly through the else branch.
						imod.ExtensionType = extensionTypeModel;
						shouldLoad = true;
						                
						context.JsonContext.WritePropertyUtil(w, "extensionTypeModel", imod.ExtensionType, context, false);
					}
					else { // register a missed target
						// A failed fetch is registered as a miss under this extension's key rather
						// than the type key, and the property is omitted.
						context.RegisterMissTarget("extensionTypeModel", imod.Key.Value);
					}
				}
			}
			else
			{
				    
				context.JsonContext.WritePropertyUtil(w, "extensionTypeModel", imod.ExtensionType, context, false);
			}
		}

		if(context.ShouldSerialize("extensionType"))
		{
			
			if(!imod.ExtensionTypeKey.HasValue) 
			{
				
			}
			else
			{
				    
				context.JsonContext.WritePropertyUtil(w, "extensionType", imod.ExtensionTypeKey, context, false);
			}
		}

		if(context.ShouldSerialize("effectiveVersionSequence"))
		{
			
			if(!imod.EffectiveVersionSequenceId.HasValue) 
			{
				
			}
			else
			{
				    
				context.JsonContext.WritePropertyUtil(w, "effectiveVersionSequence", imod.EffectiveVersionSequenceId, context, false);
			}
		}

		if(context.ShouldSerialize("obsoleteVersionSequence"))
		{
			
			if(!imod.ObsoleteVersionSequenceId.HasValue) 
			{
				
			}
			else
			{
				    
				context.JsonContext.WritePropertyUtil(w, "obsoleteVersionSequence", imod.ObsoleteVersionSequenceId, context, false);
			}
		}

		if(context.ShouldSerialize("modifiedOn"))
		{
			// modifiedOn is written whenever requested, with no null check.
			context.JsonContext.WritePropertyUtil(w, "modifiedOn", imod.ModifiedOn, context, false);
		}

		if(context.ShouldSerialize("source"))
		{
			
			if(!imod.SourceEntityKey.HasValue) 
			{
				
			}
			else
			{
				    
				context.JsonContext.WritePropertyUtil(w, "source", imod.SourceEntityKey, context, false);
			}
		}

		if(context.ShouldSerialize("id"))
		{
			
			if(!imod.Key.HasValue) 
			{
				
			}
			else
			{
				    
				context.JsonContext.WritePropertyUtil(w, "id", imod.Key, context, false);
			}
		}


	        // Caching happens only after a load in this call, with a load state other than None
	        // and a key present. A missing caching service makes the null-conditional call a
	        // no-op.
	        if(shouldLoad && imod.LoadState != LoadState.None && imod.Key.HasValue)
		        ((IDataCachingService)ApplicationServiceContext.Current.GetService(typeof(IDataCachingService)))?.Add(imod);
	        
        }

		/// <summary>
		/// Deserializes the data in r to the appropriate type given in context
		/// </summary>
		/// <param name="r">The reader to read the JSON from</param>
		/// <param name="context">The serialization context</param>
		/// <param name="asType">The type in which the JSON object is to be deserialized to </param>
		public object Deserialize(JsonReader r, Type asType, JsonSerializationContext context)
		{
			// Depth records where this object closes. Starting at StartObject with depth 2, its
			// EndObject is also at depth 2. Starting at a $type value at depth 3, handed over by
			// another formatter, one is subtracted to reach 2.
			EntityExtension retVal = new EntityExtension();
			int depth = r.Depth;
			if (r.TokenType != JsonToken.StartObject)
				depth--;
			// Each token at this level must be a property name or this object's EndObject, and
			// anything else throws. Unrecognised names, modifiedOn among them, are skipped with
			// their value.
			while (r.Read())
			{
				if (r.TokenType == JsonToken.PropertyName)
				{
					if ("id".Equals(r.Value)) 
					{
                 		  // Steps past the property name onto its value; a null value leaves the
                 		  // field unset.
                 		  r.Read();
                   		object id = context.JsonContext.ReadElementUtil(r, typeof(Guid?), 
							new JsonSerializationContext("id", context.JsonContext, retVal, context));
                   		if (id != null)
                       		retVal.Key = (Guid?)id;
					}
					else if ("sourceModel".Equals(r.Value)) 
					{
                 		  r.Read();
                   		// sourceModel is parsed as a full Entity object, whereas Serialize only
                   		// writes the source key.
                   		object sourceModel = context.JsonContext.ReadElementUtil(r, typeof(Entity), 
							new JsonSerializationContext("sourceModel", context.JsonContext, retVal, context));
                   		if (sourceModel != null)
                       		retVal.SourceEntity = (Entity)sourceModel;
					}
					else if ("source".Equals(r.Value)) 
					{
                 		  r.Read();
                   		object source = context.JsonContext.ReadElementUtil(r, typeof(Guid?), 
							new JsonSerializationContext("source", context.JsonContext, retVal, context));
                   		if (source != null)
                       		retVal.SourceEntityKey = (Guid?)source;
					}
					else if ("obsoleteVersionSequence".Equals(r.Value)) 
					{
                 		  r.Read();
                   		object obsoleteVersionSequence = context.JsonContext.ReadElementUtil(r, typeof(Decimal?), 
							new JsonSerializationContext("obsoleteVersionSequence", context.JsonContext, retVal, context));
                   		if (obsoleteVersionSequence != null)
                       		retVal.ObsoleteVersionSequenceId = (Decimal?)obsoleteVersionSequence;
					}
					else if ("effectiveVersionSequence".Equals(r.Value)) 
					{
                 		  r.Read();
                   		object effectiveVersionSequence = context.JsonContext.ReadElementUtil(r, typeof(Decimal?), 
							new JsonSerializationContext("effectiveVersionSequence", context.JsonContext, retVal, context));
                   		if (effectiveVersionSequence != null)
                       		retVal.EffectiveVersionSequenceId = (Decimal?)effectiveVersionSequence;
					}
					else if ("extensionType".Equals(r.Value)) 
					{
                 		  r.Read();
                   		object extensionType = context.JsonContext.ReadElementUtil(r, typeof(Guid?), 
							new JsonSerializationContext("extensionType", context.JsonContext, retVal, context));
                   		if (extensionType != null)
                       		retVal.ExtensionTypeKey = (Guid?)extensionType;
					}
					else if ("extensionTypeModel".Equals(r.Value)) 
					{
                 		  r.Read();
                   		object extensionTypeModel = context.JsonContext.ReadElementUtil(r, typeof(ExtensionType), 
							new JsonSerializationContext("extensionTypeModel", context.JsonContext, retVal, context));
                   		if (extensionTypeModel != null)
                       		retVal.ExtensionType = (ExtensionType)extensionTypeModel;
					}
					else if ("valueModel".Equals(r.Value)) 
					{
                 		  r.Read();
                   		object valueModel = context.JsonContext.ReadElementUtil(r, typeof(string), 
							new JsonSerializationContext("valueModel", context.JsonContext, retVal, context));
                   		if (valueModel != null)
                       		retVal.ExtensionValueString = (string)valueModel;
					}
					else if ("value".Equals(r.Value)) 
					{
                 		  r.Read();
                   		object value = context.JsonContext.ReadElementUtil(r, typeof(byte[]), 
							new JsonSerializationContext("value", context.JsonContext, retVal, context));
                   		if (value != null)
                       		retVal.ExtensionValueXml = (byte[])value;
					}
					else if("$type".Equals(r.Value))
					{
						// The $type text is resolved through the model binder. If it resolves to
						// EntityExtension, reading simply goes on; any other type is delegated to
						// its own formatter at the current reader position.
						Type realType = m_binder.BindToType("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString());
						if(realType != typeof(EntityExtension))
						{
							// Data already read into retVal is passed to CopyObjectData on the
							// delegated result, which replaces retVal as the return value. A
							// result that is not an EntityExtension makes the cast throw.
							var realObject = (EntityExtension)context.JsonContext.GetFormatter(realType).Deserialize(r, realType, context);
							realObject.CopyObjectData(retVal, true);
							return realObject;
						}
					}
					else  
						r.Skip();
				}
				else if (r.TokenType == JsonToken.EndObject && r.Depth == depth)
					return retVal;
				else
					throw new JsonSerializationException("JSON in invalid state");
			}
			// Reached only when the reader ends before the closing brace, returning whatever was
			// read so far.
			return retVal;		
		}

		/// <summary>
		/// From a simple value
		/// </summary>
		public object FromSimpleValue(object o)
		{
			string s = null;
			if (o == null)
				return null;
			// A non-null input is stored as its ToString text, so the decimal 1.5 becomes an
			// EntityExtension with ExtensionValueString "1.5". A throwing ToString is logged and
			// produces null.
			try
			{
				s = o.ToString();
			}
			catch (Exception e)
			{
                this.m_tracer.TraceError("Casting Error: {0}", e);
                return null;
			}
			EntityExtension retVal = new EntityExtension();
			retVal.ExtensionValueString = s;
			return retVal;
		}
						
		/// <summary>
		/// Gets a simple value
		/// </summary>
		public object GetSimpleValue(object o)
		{
			
			if (o == null)
				return null;
			EntityExtension imod = null;
			// A wrong type is logged and returns null rather than throwing. Only
			// ExtensionValueString is returned, so an extension that holds just ExtensionValueXml
			// gives null.
			try
			{
				imod = (EntityExtension)o;
			}
			catch (Exception e)
			{
                this.m_tracer.TraceError("Casting Error: {0}", e);
                return null;
			}
			
			return imod.ExtensionValueString;
			}

    }

}
