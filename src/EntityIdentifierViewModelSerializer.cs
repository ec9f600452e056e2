/*
 * Writes an EntityIdentifier as a JSON view model object and reads one back, as a formatter for
 * the type reported by HandlesType. Serialize casts the incoming object. It then writes each
 * property that the context selects, leaving out properties that are null or have no value. When
 * the identifier type is absent, it can be fetched on demand, and the object goes into the data
 * cache if such a fetch succeeds. Deserialize reads the object token by token into a new
 * EntityIdentifier, dispatching on property names, and passes control to another formatter when
 * "$type" names a different type. Both simple-value methods return null.
 */
using Newtonsoft.Json;
using ObveLor.Core.Applets.ViewModel.Json;
using System;
using System.Linq;
using ObveLor.Core.Model.DataTypes;
using ObveLor.Core.Model;
using ObveLor.Core.Model.Serialization;
using ObveLor.Core.Model.Roles;
using ObveLor.Core.Model.Constants;
using ObveLor.Core.Model.Goals;
using ObveLor.Core.Model.Acts;
using ObveLor.Core.Model.Entities;
using ObveLor.Core.Services;
using ObveLor.Core.Diagnostics;

namespace ObveLor.Core.Model.Json.Formatter
{
    /// <summary>
    /// EntityIdentifier view model serializer
    /// </summary>
    public class EntityIdentifierViewModelSerializer : IJsonViewModelTypeFormatter
    {



        /// <summary>
        /// Resolves the type name read from a "$type" property in Deserialize into a Type.
        /// </summary>
        private ModelSerializationBinder m_binder = new ModelSerializationBinder();
        /// <summary>
        /// Used in this class only to log a failed cast in Serialize before the ArgumentException
        /// is thrown.
        /// </summary>
        private Tracer m_tracer = Tracer.GetTracer(typeof(EntityIdentifierViewModelSerializer));
        /// <summary>
        /// Handles the specified type
        /// </summary>
        public Type HandlesType
        {
            get
            {
                // Both Serialize and Deserialize cast to this type, so objects passed to this
                // formatter must be EntityIdentifier instances.
                return typeof(EntityIdentifier);
            }
        }

        /// <summary>
        /// Serialize the specified object
        /// </summary>
        public void Serialize(JsonWriter w, IdentifiedData o, Applets.ViewModel.Json.JsonSerializationContext context)
        {
            // Null is rejected first, so the catch around the cast below deals only with objects
            // of the wrong type.
            if (o == null) throw new ArgumentNullException("o");
                        
            EntityIdentifier data = null;
    	    JsonSerializationContext johnData = null;
            // Becomes true only when the identifier type is loaded on demand below; the last
            // statement reads it to decide whether the object is cached.
            bool cacheLoads = false;
            try
            {
                // A different IdentifiedData subtype makes this explicit cast throw; the catch
                // logs the exception and rethrows it as an ArgumentException naming the actual and
                // expected types.
                data = (EntityIdentifier)o;
            }
            catch(Exception e)
            {
                this.m_tracer.TraceError("Casting Error: {0}", e);
                throw new ArgumentException(String.Format("Invalid type {0} provided, expected {1}", o.GetType(), typeof(EntityIdentifier)));
            }

            
                        
                // Each property block follows the same pattern: the context decides whether the
                // JSON name is wanted, a null or empty value writes nothing at all (not even a
                // JSON null), and any other value goes through WritePropertyUtil under that name.
                if(context.ShouldSerialize("value"))
                {
                        if(null == data.Value)
            {
            

            }
            else
            {
                    context.JsonContext.WritePropertyUtil(w, "value", data.Value, context, false); // property: Value
            }
            
                }
            
                if(context.ShouldSerialize("type"))
                {
                        if(null == data.IdentifierType)
            {
            
                        // With no identifier type loaded, one is fetched only if this identifier
                        // has its own Key and the context asks to force-load "type" for that Key.
                        if(data.Key.HasValue && context.ShouldForceLoad("type", data.Key.Value))
                                    {
                                        DataTypes.IdentifierType forcedData = null;
                                        
                                                // The lookup uses IdentifierTypeKey; the
                                                // identifier's own Key only drives the force-load
                                                // decision and the miss registration.
                                                forcedData = context.JsonContext.LoadRelated<DataTypes.IdentifierType>(data.IdentifierTypeKey);
                                            
                                        // A null result writes nothing for "type" and registers a
                                        // miss for "type" under the identifier's Key instead.
                                        if (forcedData != null)
                                        {
                                            // The loaded type is stored on the object itself, and
                                            // the flag makes the object eligible for caching once
                                            // all properties are written.
                                            data.IdentifierType = forcedData;
                                            cacheLoads = true;
                                            
                                    context.JsonContext.WritePropertyUtil(w, "type", data.IdentifierType, context, false); // property: IdentifierType
                                        }
                                        else
                                            context.RegisterMissTarget("type", data.Key.Value);
                                    }
                                    

            }
            else
            {
                    // An identifier type that is already present is written directly, with no load
                    // and no change to the caching flag.
                    context.JsonContext.WritePropertyUtil(w, "type", data.IdentifierType, context, false); // property: IdentifierType
            }
            
                }
            
                if(context.ShouldSerialize("authority"))
                {
                        // The authority is written only from AuthorityXml; when that is null, no
                        // "authority" key appears in the output.
                        if(null == data.AuthorityXml)
            {
            
                        if(data.Key.HasValue && context.ShouldForceLoad("authority", data.Key.Value))
                        {
                                DataTypes.AssigningAuthority forcedData = null;
                                
                            
                        }
                        

            }
            else
            {
                    context.JsonContext.WritePropertyUtil(w, "authority", data.AuthorityXml, context, false); // property: AuthorityXml
            }
            
                }
            
                if(context.ShouldSerialize("effectiveVersionSequence"))
                {
                        // Both version sequence numbers are nullable decimals and are written only
                        // when they hold a value.
                        if(!data.EffectiveVersionSequenceId.HasValue)
            {
            

            }
            else
            {
                    context.JsonContext.WritePropertyUtil(w, "effectiveVersionSequence", data.EffectiveVersionSequenceId, context, false); // property: EffectiveVersionSequenceId
            }
            
                }
            
                if(context.ShouldSerialize("obsoleteVersionSequence"))
                {
                        if(!data.ObsoleteVersionSequenceId.HasValue)
            {
            

            }
            else
            {
                    context.JsonContext.WritePropertyUtil(w, "obsoleteVersionSequence", data.ObsoleteVersionSequenceId, context, false); // property: ObsoleteVersionSequenceId
            }
            
                }
            
                if(context.ShouldSerialize("modifiedOn"))
                {
                    var polymorphValue = data.ModifiedOn;
                        if(false)
            {
            

            }
            else
            {
                    // ModifiedOn is written whenever "modifiedOn" is selected, with no null or
                    // empty check.
                    context.JsonContext.WritePropertyUtil(w, "modifiedOn", data.ModifiedOn, context, false); // property: ModifiedOn
            }
            
                }
            
                if(context.ShouldSerialize("source"))
                {
                        if(!data.SourceEntityKey.HasValue)
            {
            

            }
            else
            {
                    // Only the source key is written here; the full source entity is never
                    // written, although Deserialize accepts it under "sourceModel".
                    context.JsonContext.WritePropertyUtil(w, "source", data.SourceEntityKey, context, false); // property: SourceEntityKey
            }
            
                }
            
                if(context.ShouldSerialize("id"))
                {
                        if(!data.Key.HasValue)
            {
            

            }
            else
            {
                    // The key is written last, after all other selected properties.
                    context.JsonContext.WritePropertyUtil(w, "id", data.Key, context, false); // property: Key
            }
            
                }
                

            // Caching requires a successful on-demand load, a load state other than New, and a
            // Key; if no caching service is registered, the ?. skips the Add call.
            if (cacheLoads && (data.LoadState != LoadState.New && data.Key != null))
                ((IDataCachingService)ApplicationServiceContext.Current.GetService(typeof(IDataCachingService)))?.Add(data);
        }

        /// <summary>
        /// Deserialize
        /// </summary>
        public object Deserialize(JsonReader r, Type asType, Applets.ViewModel.Json.JsonSerializationContext context)
        {

            // Properties missing from the JSON keep the defaults of a newly constructed
            // EntityIdentifier.
            EntityIdentifier retVal = new EntityIdentifier();
            // rdepth is the depth at which this object's EndObject will appear. On StartObject the
            // current depth already matches. If the reader has moved past it, for example onto the
            // first property name at depth 1, one is subtracted to give 0.
            int rdepth = r.Depth;
            if (r.TokenType != JsonToken.StartObject)
                rdepth--;
            // Each token is handled at this object's level: property names are dispatched, the
            // matching EndObject returns the result, and any other token throws.
            while(r.Read())
            {
                // Unrecognised property names are passed to r.Skip, which skips the name together
                // with its value, including any nested object or array.
                if (r.TokenType == JsonToken.PropertyName)
                    if("id".Equals(r.Value))
                    {
                        // Moves the reader from the property name onto its value before
                        // ReadElementUtil reads that value.
                        r.Read();


                            // Each value is read with a child context that carries the property
                            // name, the object being built and the outer context.
                            var _idPropertyValue = context.JsonContext.ReadElementUtil(r, typeof (Guid?), new Applets.ViewModel.Json.JsonSerializationContext("id", context.JsonContext, retVal, context));
                            if(null != _idPropertyValue)
                            {
                                            try {
                                // A null result leaves Key unset, and a value that cannot be cast
                                // is ignored instead of failing the whole read.
                                retVal.Key = (Guid?)_idPropertyValue;
                            }
                            catch {

                            }




                            }


                    }
                    else 
                        if("sourceModel".Equals(r.Value))
                    {
                        r.Read();


                            // "sourceModel" carries a full Entity read into SourceEntity, whereas
                            // "source" below carries only the key.
                            var _sourceModelPropertyValue = context.JsonContext.ReadElementUtil(r, typeof (Entity), new Applets.ViewModel.Json.JsonSerializationContext("sourceModel", context.JsonContext, retVal, context));
                            if(null != _sourceModelPropertyValue)
                            {
                                            try {
                                retVal.SourceEntity = (Entity)_sourceModelPropertyValue;
                            }
                            catch {

                            }




                            }


                    }
                    else 
                        if("source".Equals(r.Value))
                    {
                        r.Read();


                            var _sourcePropertyValue = context.JsonContext.ReadElementUtil(r, typeof (Guid?), new Applets.ViewModel.Json.JsonSerializationContext("source", context.JsonContext, retVal, context));
                            if(null != _sourcePropertyValue)
                            {
                                            try {
                                retVal.SourceEntityKey = (Guid?)_sourcePropertyValue;
                            }
                            catch {

                            }




                            }


                    }
                    else 
                        if("obsoleteVersionSequence".Equals(r.Value))
                    {
                        r.Read();


                            // Both version sequence numbers are read as nullable decimals, which
                            // matches the way Serialize writes them.
                            var _obsoleteVersionSequencePropertyValue = context.JsonContext.ReadElementUtil(r, typeof (Decimal?), new Applets.ViewModel.Json.JsonSerializationContext("obsoleteVersionSequence", context.JsonContext, retVal, context));
                            if(null != _obsoleteVersionSequencePropertyValue)
                            {
                                            try {
                                retVal.ObsoleteVersionSequenceId = (Decimal?)_obsoleteVersionSequencePropertyValue;
                            }
                            catch {

                            }




                            }


                    }
                    else 
                        if("effectiveVersionSequence".Equals(r.Value))
                    {
                        r.Read();


                            var _effectiveVersionSequencePropertyValue = context.JsonContext.ReadElementUtil(r, typeof (Decimal?), new Applets.ViewModel.Json.JsonSerializationContext("effectiveVersionSequence", context.JsonContext, retVal, context));
                            if(null != _effectiveVersionSequencePropertyValue)
                            {
                                            try {
                                retVal.EffectiveVersionSequenceId = (Decimal?)_effectiveVersionSequencePropertyValue;
                            }
                            catch {

                            }




                            }


                    }
                    else 
                        if("authority".Equals(r.Value))
                    {
                        r.Read();


                            // The authority is read as a full AssigningAuthority object and stored
                            // in AuthorityXml, the same property Serialize writes.
                            var _authorityPropertyValue = context.JsonContext.ReadElementUtil(r, typeof (AssigningAuthority), new Applets.ViewModel.Json.JsonSerializationContext("authority", context.JsonContext, retVal, context));
                            if(null != _authorityPropertyValue)
                            {
                                            try {
                                retVal.AuthorityXml = (AssigningAuthority)_authorityPropertyValue;
                            }
                            catch {

                            }




                            }


                    }
                    else 
                        if("type".Equals(r.Value))
                    {
                        r.Read();


                            // The identifier type is read as a full object; Deserialize never
                            // loads it by key.
                            var _typePropertyValue = context.JsonContext.ReadElementUtil(r, typeof (IdentifierType), new Applets.ViewModel.Json.JsonSerializationContext("type", context.JsonContext, retVal, context));
                            if(null != _typePropertyValue)
                            {
                                            try {
                                retVal.IdentifierType = (IdentifierType)_typePropertyValue;
                            }
                            catch {

                            }




                            }


                    }
                    else 
                        if("value".Equals(r.Value))
                    {
                        r.Read();


                            // The identifier value is read as a string; it stays null if the
                            // property is missing or null.
                            var _valuePropertyValue = context.JsonContext.ReadElementUtil(r, typeof (string), new Applets.ViewModel.Json.JsonSerializationContext("value", context.JsonContext, retVal, context));
                            if(null != _valuePropertyValue)
                            {
                                            try {
                                retVal.Value = (string)_valuePropertyValue;
                            }
                            catch {

                            }




                            }


                    }
                    else 
                        if ("$type".Equals(r.Value))
                        {
                            // ReadAsString advances onto the "$type" value and returns it, and the
                            // binder resolves that name against the assembly named in the first
                            // argument.
                            var asSchema = m_binder.BindToType(
                                "ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null",
                                r.ReadAsString()
                            );
                            // When the named type is EntityIdentifier itself, reading simply
                            // continues into retVal.
                            if(asSchema != typeof(EntityIdentifier))
                            {
                                // The rest of the object is read from the current reader position
                                // by the formatter for the named type. The cast then requires that
                                // type to be EntityIdentifier or derived from it.
                                var retVal2 = (EntityIdentifier)context.JsonContext.GetFormatter(asSchema).Deserialize(r, asSchema, context);
                                // Properties read before "$type" exist only on retVal, which is
                                // passed to CopyObjectData on the new object before that object is
                                // returned in its place.
                                retVal2.CopyObjectData(retVal, true);
                                return retVal2;
                            }
                        }
                        else
                            r.Skip();
                else
                    if (r.TokenType == JsonToken.EndObject && r.Depth == rdepth)
                        return retVal;
                    else
                        throw new JsonSerializationException("JSON in invalid state");
            }
                // Reached only if the reader runs out of tokens before this object's EndObject;
                // whatever was read so far is returned without error.
                return retVal;
            
        }

        /// <summary>
        /// From simple value
        /// </summary>
        public object FromSimpleValue(object o)
        {
            // No simple-value form exists for this type, so null is always returned.
            return null;
        }

        /// <summary>
        /// Get simple value
        /// </summary>
        public object GetSimpleValue(object o)
        {
            // Likewise always null; this formatter never reduces an object to a simple value.
            return null;
        }

    }
}
