/*
 * Converts PersonLanguageCommunication entities to and from JSON through the shared JSON context.
 * Serialize casts the incoming data and writes each scalar property that the context allows and
 * that is non-null, handing the actual value writing to the context's WritePropertyUtil.
 * Deserialize walks one object's property tokens, reads each known property through
 * ReadElementUtil and skips unknown ones. A $type property can hand the rest of the read to a
 * derived type's formatter, whose result is then combined with the values already read.
 */
using System;
using System.Diagnostics.Tracing;
using System.Linq;
using ObveLor.Core.Model;
using ObveLor.Core.Model.Entities;
using ObveLor.Core.Model.Interfaces;
using ObveLor.Core.Model.Serialization;
using ObveLor.Core.Model.DataTypes;
using ObveLor.Core.Applets.ViewModel.Json;
using Newtonsoft.Json;
using ObveLor.Core;
using ObveLor.Core.Services;
using ObveLor.Core.Model.Constants;
using ObveLor.Core.Diagnostics;

namespace ObveLor.Core.Model.Json.Formatter
{
    /// <summary>
    /// Formatter for applets
    /// </summary>
    public class PersonLanguageCommunicationViewModelSerializer : IJsonViewModelTypeFormatter
    {
		/// <summary>
		/// Resolves the type name found in a $type property during Deserialize.
		/// </summary>
		private ObveLor.Core.Model.Serialization.ModelSerializationBinder m_binder = new ObveLor.Core.Model.Serialization.ModelSerializationBinder();
        
		// Tracer
        private Tracer m_tracer = Tracer.GetTracer(typeof(PersonLanguageCommunicationViewModelSerializer));
		
		/// <summary>
        /// Gets the type this formatter handles
        /// </summary>
        public Type HandlesType
        {
            get
            {
                return typeof(ObveLor.Core.Model.Entities.PersonLanguageCommunication);
            }
        }

       
        /// <summary>
        /// Write JSON data to the stream writer
        /// </summary>
        public void Serialize(JsonWriter w, IdentifiedData o, JsonSerializationContext context)
        {

            if (o == null)
                throw new ArgumentNullException(nameof(o));

            PersonLanguageCommunication obj = null;
            bool cacheData = false;

            try
            {                
                // A failed cast is traced and reported as an ArgumentException naming both the
                // actual and the expected type, so callers see the type mismatch rather than the
                // raw cast exception.
                obj = (PersonLanguageCommunication)o;
            }
            catch (Exception e) {
                this.m_tracer.TraceError("Casting Error: {0}", e);
                throw new ArgumentException(string.Format("Invalid type {0} provided, expected {1}", o.GetType(), typeof(ObveLor.Core.Model.Entities.PersonLanguageCommunication)));
            }
                        // Each property is written only when the context asks for it and its value
                        // is non-null, so a property missing from the output was either excluded
                        // or null. The SourceEntity object itself is never written, only its key
                        // under source.
                        if(context.ShouldSerialize("isPreferred"))
            {
                
                if(!obj.IsPreferred != null)
                    context.JsonContext.WritePropertyUtil(w, "isPreferred", obj.IsPreferred, context, false);
            }
            if(context.ShouldSerialize("languageCode"))
            {
                
                if(obj.LanguageCode != null)
                    context.JsonContext.WritePropertyUtil(w, "languageCode", obj.LanguageCode, context, false);
            }
            if(context.ShouldSerialize("effectiveVersionSequence"))
            {
                
                if(obj.EffectiveVersionSequenceId != null)
                    context.JsonContext.WritePropertyUtil(w, "effectiveVersionSequence", obj.EffectiveVersionSequenceId, context, false);
            }
            if(context.ShouldSerialize("obsoleteVersionSequence"))
            {
                
                if(obj.ObsoleteVersionSequenceId != null)
                    context.JsonContext.WritePropertyUtil(w, "obsoleteVersionSequence", obj.ObsoleteVersionSequenceId, context, false);
            }
            if(context.ShouldSerialize("modifiedOn"))
            {
                
                if(obj.ModifiedOn != null)
                    context.JsonContext.WritePropertyUtil(w, "modifiedOn", obj.ModifiedOn, context, false);
            }
            if(context.ShouldSerialize("source"))
            {
                
                if(obj.SourceEntityKey != null)
                    context.JsonContext.WritePropertyUtil(w, "source", obj.SourceEntityKey, context, false);
            }
            if(context.ShouldSerialize("id"))
            {
                
                if(obj.Key != null)
                    context.JsonContext.WritePropertyUtil(w, "id", obj.Key, context, false);
            }

            if(cacheData && obj.LoadState != ObveLor.Core.Model.LoadState.New && obj.Key != null) 
                (ApplicationServiceContext.Current.GetService(typeof(IDataCachingService)) as IDataCachingService)?.Add(obj);
        }
		
		/// <summary>
        /// Deserialize the JSON object
        /// </summary>
         public object Deserialize(JsonReader r, Type asType, JsonSerializationContext context)
        {
            
			
			PersonLanguageCommunication retVal =new ObveLor.Core.Model.Entities.PersonLanguageCommunication();
            // depth marks the level of the closing brace that ends this object. If the reader
            // already sits on StartObject, its own depth is used. Otherwise the reader is inside
            // the object, for example on the $type string value at depth 1 that a parent formatter
            // has just read; depth then becomes 0, the depth of this object's EndObject.
            int depth = r.Depth;
            // Read start of object
            if(r.TokenType != JsonToken.StartObject)
                depth--;

            // Advance from the start of parent
			while (r.Read())
            {
                // Reaching that EndObject finishes the read. Any token other than a property name
                // at this point means the stream is out of step with the expected property and
                // value pairs.
                if(r.TokenType == JsonToken.EndObject && r.Depth == depth)
                    return retVal;
                else if(r.TokenType != JsonToken.PropertyName)
                    throw new JsonSerializationException("JSON in invalid state");

				// Unrecognised property names fall through to Skip, which discards the whole
				// value, including any nested object or array.
				if("id" == (string)r.Value)
				{
					r.Read();
					
                    // Each value is read with a child context named after the property and
                    // parented to retVal. A null result leaves the property at its default.
                    var value = context.JsonContext.ReadElementUtil(r,typeof(Guid?), new JsonSerializationContext("id", context.JsonContext, retVal, context));
					if(value != null)
					    retVal.Key = (Guid?)value;
					


				}
				else if("sourceModel" == (string)r.Value)
				{
					r.Read();
					
                    // sourceModel carries the full source entity, while source below carries only
                    // its key, and both may appear in the same object.
                    var value = context.JsonContext.ReadElementUtil(r,typeof(ObveLor.Core.Model.Entities.Entity), new JsonSerializationContext("sourceModel", context.JsonContext, retVal, context));
					if(value != null)
					    retVal.SourceEntity = (ObveLor.Core.Model.Entities.Entity)value;
					


				}
				else if("source" == (string)r.Value)
				{
					r.Read();
					
                    var value = context.JsonContext.ReadElementUtil(r,typeof(Guid?), new JsonSerializationContext("source", context.JsonContext, retVal, context));
					if(value != null)
					    retVal.SourceEntityKey = (Guid?)value;
					


				}
				else if("obsoleteVersionSequence" == (string)r.Value)
				{
					r.Read();
					
                    var value = context.JsonContext.ReadElementUtil(r,typeof(decimal?), new JsonSerializationContext("obsoleteVersionSequence", context.JsonContext, retVal, context));
					if(value != null)
					    retVal.ObsoleteVersionSequenceId = (decimal?)value;
					


				}
				else if("effectiveVersionSequence" == (string)r.Value)
				{
					r.Read();
					
                    var value = context.JsonContext.ReadElementUtil(r,typeof(decimal?), new JsonSerializationContext("effectiveVersionSequence", context.JsonContext, retVal, context));
					if(value != null)
					    retVal.EffectiveVersionSequenceId = (decimal?)value;
					


				}
				else if("languageCode" == (string)r.Value)
				{
					r.Read();
					
                    var value = context.JsonContext.ReadElementUtil(r,typeof(string), new JsonSerializationContext("languageCode", context.JsonContext, retVal, context));
					if(value != null)
					    retVal.LanguageCode = (string)value;
					


				}
				else if("isPreferred" == (string)r.Value)
				{
					r.Read();
					
                    var value = context.JsonContext.ReadElementUtil(r,typeof(bool), new JsonSerializationContext("isPreferred", context.JsonContext, retVal, context));
					if(value != null)
					    retVal.IsPreferred = (bool)value;
					


				}
				else if("$type" == (string)r.Value)
				{
                    // ReadAsString advances onto the type name, which the binder then resolves
                    // against the model assembly.
                    Type type = this.m_binder.BindToType("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString());
					if(typeof(ObveLor.Core.Model.Entities.PersonLanguageCommunication) != type)
					{
                        // For a derived type, that type's formatter continues reading from the
                        // current position to the end of this object. Its result is then combined
                        // with retVal through CopyObjectData before being returned, so properties
                        // read before $type are not simply dropped.
                        PersonLanguageCommunication retVale = (PersonLanguageCommunication)context.JsonContext.GetFormatter(type).Deserialize(r, type, context);
						retVale.CopyObjectData(retVal, true);
                        return retVale;
					}
					

				}        
				else         
					r.Skip();
            }

		// This line is reached only if the reader runs out of tokens before the closing brace. In
		// that case the partly filled entity is returned without an error.
		return retVal;
        }


        /// <summary>
        /// Convert from a simple value
        /// </summary>
        public object FromSimpleValue(object o)
        {
            return null;
        }
        
        /// <summary>
        /// Convert to a simple value
        /// </summary>
        public object GetSimpleValue(object o)
        {
            return null;
        }
    }
}
