/*
 * Writes an ExtensionType as a JSON view model object and reads one back, as a formatter for the
 * type reported by HandlesType. Serialize casts the incoming object and writes each selected
 * property through WritePropertyUtil, leaving out properties that are null or have no value.
 * Several timestamps appear twice, once as a typed value under a "...Model" name and once in a
 * separately stored form under the plain name. Deserialize reads tokens into a new ExtensionType,
 * dispatching on property names, and switches to another formatter when "$type" names a different
 * type. Both simple-value methods return null.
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
    /// ExtensionType view model serializer
    /// </summary>
    public class ExtensionTypeViewModelSerializer : IJsonViewModelTypeFormatter
    {



        /// <summary>
        /// Resolves the type name read from a "$type" property in Deserialize into a Type.
        /// </summary>
        private ModelSerializationBinder m_binder = new ModelSerializationBinder();
        /// <summary>
        /// Used in this class only to log a failed cast in Serialize before the ArgumentException
        /// is thrown.
        /// </summary>
        private Tracer m_tracer = Tracer.GetTracer(typeof(ExtensionTypeViewModelSerializer));
        /// <summary>
        /// Handles the specified type
        /// </summary>
        public Type HandlesType
        {
            get
            {
                // Both Serialize and Deserialize cast to this type, so objects handled here must
                // be ExtensionType instances.
                return typeof(ExtensionType);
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
                        
            ExtensionType data = null;
    	    JsonSerializationContext johnData = null;
            bool cacheLoads = false;
            try
            {
                // Any other IdentifiedData subtype makes this cast throw; the catch logs the
                // exception and rethrows it as an ArgumentException naming the actual and expected
                // types.
                data = (ExtensionType)o;
            }
            catch(Exception e)
            {
                this.m_tracer.TraceError("Casting Error: {0}", e);
                throw new ArgumentException(String.Format("Invalid type {0} provided, expected {1}", o.GetType(), typeof(ExtensionType)));
            }

            
                        
                // Each block writes its property only when the context selects the JSON name and
                // the value is present; a missing value produces no key at all rather than a JSON
                // null.
                if(context.ShouldSerialize("handlerClass"))
                {
                        if(null == data.ExtensionHandlerXml)
            {
            

            }
            else
            {
                    // The handler is written from ExtensionHandlerXml under "handlerClass", and
                    // Deserialize reads it back into the same property.
                    context.JsonContext.WritePropertyUtil(w, "handlerClass", data.ExtensionHandlerXml, context, false); // property: ExtensionHandlerXml
            }
            
                }
            
                if(context.ShouldSerialize("name"))
                {
                        if(null == data.Name)
            {
            

            }
            else
            {
                    // The name is written only when it is not null.
                    context.JsonContext.WritePropertyUtil(w, "name", data.Name, context, false); // property: Name
            }
            
                }
            
                if(context.ShouldSerialize("updatedTime"))
                {
                        if(null == data.UpdatedTimeXml)
            {
            

            }
            else
            {
                    // The update time is written only in its UpdatedTimeXml form; no typed
                    // "updatedTimeModel" counterpart exists in this class.
                    context.JsonContext.WritePropertyUtil(w, "updatedTime", data.UpdatedTimeXml, context, false); // property: UpdatedTimeXml
            }
            
                }
            
                if(context.ShouldSerialize("updatedBy"))
                {
                        if(!data.UpdatedByKey.HasValue)
            {
            

            }
            else
            {
                    // Only the key of the updating user is written, never a user object.
                    context.JsonContext.WritePropertyUtil(w, "updatedBy", data.UpdatedByKey, context, false); // property: UpdatedByKey
            }
            
                }
            
                if(context.ShouldSerialize("creationTimeModel"))
                {
                    var polymorphValue = data.CreationTime;
                        if(false)
            {
            

            }
            else
            {
                    // CreationTime is written whenever "creationTimeModel" is selected, with no
                    // null check. If both names are selected, the same moment appears twice, here
                    // and under "creationTime".
                    context.JsonContext.WritePropertyUtil(w, "creationTimeModel", data.CreationTime, context, false); // property: CreationTime
            }
            
                }
            
                if(context.ShouldSerialize("creationTime"))
                {
                        if(null == data.CreationTimeXml)
            {
            

            }
            else
            {
                    // This is the CreationTimeXml form under the plain name; it is written only
                    // when not null.
                    context.JsonContext.WritePropertyUtil(w, "creationTime", data.CreationTimeXml, context, false); // property: CreationTimeXml
            }
            
                }
            
                if(context.ShouldSerialize("obsoletionTimeModel"))
                {
                        if(!data.ObsoletionTime.HasValue)
            {
            

            }
            else
            {
                    // The obsoletion time is a nullable value here and is written only when set.
                    context.JsonContext.WritePropertyUtil(w, "obsoletionTimeModel", data.ObsoletionTime, context, false); // property: ObsoletionTime
            }
            
                }
            
                if(context.ShouldSerialize("obsoletionTime"))
                {
                        if(null == data.ObsoletionTimeXml)
            {
            

            }
            else
            {
                    // ObsoletionTimeXml is checked separately from ObsoletionTime, so the output
                    // can contain either form, both or neither.
                    context.JsonContext.WritePropertyUtil(w, "obsoletionTime", data.ObsoletionTimeXml, context, false); // property: ObsoletionTimeXml
            }
            
                }
            
                if(context.ShouldSerialize("createdBy"))
                {
                        if(!data.CreatedByKey.HasValue)
            {
            

            }
            else
            {
                    // Only the creator's key is written; Deserialize also accepts a full user
                    // under "createdByModel", but Serialize never writes one.
                    context.JsonContext.WritePropertyUtil(w, "createdBy", data.CreatedByKey, context, false); // property: CreatedByKey
            }
            
                }
            
                if(context.ShouldSerialize("obsoletedBy"))
                {
                        if(!data.ObsoletedByKey.HasValue)
            {
            

            }
            else
            {
                    // Only the obsoleting user's key is written; a full user can arrive only
                    // through "obsoletedByModel" in Deserialize.
                    context.JsonContext.WritePropertyUtil(w, "obsoletedBy", data.ObsoletedByKey, context, false); // property: ObsoletedByKey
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
                

            if (cacheLoads && (data.LoadState != LoadState.New && data.Key != null))
                ((IDataCachingService)ApplicationServiceContext.Current.GetService(typeof(IDataCachingService)))?.Add(data);
        }

        /// <summary>
        /// Deserialize
        /// </summary>
        public object Deserialize(JsonReader r, Type asType, Applets.ViewModel.Json.JsonSerializationContext context)
        {

            // Properties missing from the JSON keep the defaults of a newly constructed
            // ExtensionType.
            ExtensionType retVal = new ExtensionType();
            // rdepth is the depth of this object's closing brace. From StartObject the current
            // depth already matches. If the reader is one token further in, for example on a
            // property name at depth 1, rdepth becomes 0.
            int rdepth = r.Depth;
            if (r.TokenType != JsonToken.StartObject)
                rdepth--;
            // Tokens are handled at this object's level: property names are dispatched, the
            // matching EndObject returns the result, and any other token throws a
            // JsonSerializationException.
            while(r.Read())
            {
                // Unrecognised property names are passed to r.Skip, which consumes the name
                // together with its whole value.
                if (r.TokenType == JsonToken.PropertyName)
                    if("id".Equals(r.Value))
                    {
                        // Moves the reader from the property name onto its value before
                        // ReadElementUtil reads it.
                        r.Read();


                            // Each value is read with a child context built from the property
                            // name, the object being filled and the outer context.
                            var _idPropertyValue = context.JsonContext.ReadElementUtil(r, typeof (Guid?), new Applets.ViewModel.Json.JsonSerializationContext("id", context.JsonContext, retVal, context));
                            if(null != _idPropertyValue)
                            {
                                // Unlike the identifier formatter, the casts here have no
                                // try/catch, so a value of the wrong type throws out of
                                // Deserialize.
                                retVal.Key = (Guid?)_idPropertyValue;
                            }


                    }
                    else 
                        if("obsoletedBy".Equals(r.Value))
                    {
                        r.Read();


                            // "obsoletedBy" and "createdBy" carry only user keys, while the
                            // "...Model" names below carry full SecurityUser objects.
                            var _obsoletedByPropertyValue = context.JsonContext.ReadElementUtil(r, typeof (Guid?), new Applets.ViewModel.Json.JsonSerializationContext("obsoletedBy", context.JsonContext, retVal, context));
                            if(null != _obsoletedByPropertyValue)
                            {
                                retVal.ObsoletedByKey = (Guid?)_obsoletedByPropertyValue;
                            }


                    }
                    else 
                        if("createdBy".Equals(r.Value))
                    {
                        r.Read();


                            var _createdByPropertyValue = context.JsonContext.ReadElementUtil(r, typeof (Guid?), new Applets.ViewModel.Json.JsonSerializationContext("createdBy", context.JsonContext, retVal, context));
                            if(null != _createdByPropertyValue)
                            {
                                retVal.CreatedByKey = (Guid?)_createdByPropertyValue;
                            }


                    }
                    else 
                        if("obsoletedByModel".Equals(r.Value))
                    {
                        r.Read();


                            // A full SecurityUser read here is stored in ObsoletedBy; its key
                            // under "obsoletedBy" is handled separately.
                            var _obsoletedByModelPropertyValue = context.JsonContext.ReadElementUtil(r, typeof (Model.Security.SecurityUser), new Applets.ViewModel.Json.JsonSerializationContext("obsoletedByModel", context.JsonContext, retVal, context));
                            if(null != _obsoletedByModelPropertyValue)
                            {
                                retVal.ObsoletedBy = (Model.Security.SecurityUser)_obsoletedByModelPropertyValue;
                            }


                    }
                    else 
                        if("createdByModel".Equals(r.Value))
                    {
                        r.Read();


                            // The same applies to the creator: the full user goes to CreatedBy,
                            // and the key under "createdBy" is set independently.
                            var _createdByModelPropertyValue = context.JsonContext.ReadElementUtil(r, typeof (Model.Security.SecurityUser), new Applets.ViewModel.Json.JsonSerializationContext("createdByModel", context.JsonContext, retVal, context));
                            if(null != _createdByModelPropertyValue)
                            {
                                retVal.CreatedBy = (Model.Security.SecurityUser)_createdByModelPropertyValue;
                            }


                    }
                    else 
                        if("obsoletionTime".Equals(r.Value))
                    {
                        r.Read();


                            // The plain "obsoletionTime" name is read as a string into
                            // ObsoletionTimeXml, which matches what Serialize writes under that
                            // name.
                            var _obsoletionTimePropertyValue = context.JsonContext.ReadElementUtil(r, typeof (string), new Applets.ViewModel.Json.JsonSerializationContext("obsoletionTime", context.JsonContext, retVal, context));
                            if(null != _obsoletionTimePropertyValue)
                            {
                                retVal.ObsoletionTimeXml = (string)_obsoletionTimePropertyValue;
                            }


                    }
                    else 
                        if("obsoletionTimeModel".Equals(r.Value))
                    {
                        r.Read();


                            // The "...Model" name carries the typed, nullable DateTimeOffset
                            // value.
                            var _obsoletionTimeModelPropertyValue = context.JsonContext.ReadElementUtil(r, typeof (DateTimeOffset?), new Applets.ViewModel.Json.JsonSerializationContext("obsoletionTimeModel", context.JsonContext, retVal, context));
                            if(null != _obsoletionTimeModelPropertyValue)
                            {
                                retVal.ObsoletionTime = (DateTimeOffset?)_obsoletionTimeModelPropertyValue;
                            }


                    }
                    else 
                        if("creationTime".Equals(r.Value))
                    {
                        r.Read();


                            // The creation time arrives as a string under "creationTime" and is
                            // stored in CreationTimeXml.
                            var _creationTimePropertyValue = context.JsonContext.ReadElementUtil(r, typeof (string), new Applets.ViewModel.Json.JsonSerializationContext("creationTime", context.JsonContext, retVal, context));
                            if(null != _creationTimePropertyValue)
                            {
                                retVal.CreationTimeXml = (string)_creationTimePropertyValue;
                            }


                    }
                    else 
                        if("creationTimeModel".Equals(r.Value))
                    {
                        r.Read();


                            // CreationTime is not nullable, so it is requested as DateTimeOffset;
                            // a null result leaves the default value in place.
                            var _creationTimeModelPropertyValue = context.JsonContext.ReadElementUtil(r, typeof (DateTimeOffset), new Applets.ViewModel.Json.JsonSerializationContext("creationTimeModel", context.JsonContext, retVal, context));
                            if(null != _creationTimeModelPropertyValue)
                            {
                                retVal.CreationTime = (DateTimeOffset)_creationTimeModelPropertyValue;
                            }


                    }
                    else 
                        if("updatedBy".Equals(r.Value))
                    {
                        r.Read();


                            // Only the updating user's key is read; no full-user form is accepted
                            // for updates.
                            var _updatedByPropertyValue = context.JsonContext.ReadElementUtil(r, typeof (Guid?), new Applets.ViewModel.Json.JsonSerializationContext("updatedBy", context.JsonContext, retVal, context));
                            if(null != _updatedByPropertyValue)
                            {
                                retVal.UpdatedByKey = (Guid?)_updatedByPropertyValue;
                            }


                    }
                    else 
                        if("updatedTime".Equals(r.Value))
                    {
                        r.Read();


                            // The update time is read only in its string form, which matches
                            // Serialize.
                            var _updatedTimePropertyValue = context.JsonContext.ReadElementUtil(r, typeof (string), new Applets.ViewModel.Json.JsonSerializationContext("updatedTime", context.JsonContext, retVal, context));
                            if(null != _updatedTimePropertyValue)
                            {
                                retVal.UpdatedTimeXml = (string)_updatedTimePropertyValue;
                            }


                    }
                    else 
                        if("name".Equals(r.Value))
                    {
                        r.Read();


                            // The name is read as a string and assigned only when not null.
                            var _namePropertyValue = context.JsonContext.ReadElementUtil(r, typeof (string), new Applets.ViewModel.Json.JsonSerializationContext("name", context.JsonContext, retVal, context));
                            if(null != _namePropertyValue)
                            {
                                        retVal.Name = (string)_namePropertyValue;


                            



                            }


                    }
                    else 
                        if("handlerClass".Equals(r.Value))
                    {
                        r.Read();


                            // "handlerClass" is read as a string into ExtensionHandlerXml, which
                            // matches Serialize.
                            var _handlerClassPropertyValue = context.JsonContext.ReadElementUtil(r, typeof (string), new Applets.ViewModel.Json.JsonSerializationContext("handlerClass", context.JsonContext, retVal, context));
                            if(null != _handlerClassPropertyValue)
                            {
                                retVal.ExtensionHandlerXml = (string)_handlerClassPropertyValue;
                            }


                    }
                    else 
                        if ("$type".Equals(r.Value))
                        {
                            // ReadAsString moves onto the "$type" value and returns it; the binder
                            // resolves it against the assembly named in the first argument.
                            var asSchema = m_binder.BindToType(
                                "ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null",
                                r.ReadAsString()
                            );
                            // When the named type is ExtensionType itself, reading continues into
                            // retVal.
                            if(asSchema != typeof(ExtensionType))
                            {
                                // The named type's formatter reads the rest of the object from the
                                // current position, and the cast requires that type to be
                                // ExtensionType or derived from it.
                                var retVal2 = (ExtensionType)context.JsonContext.GetFormatter(asSchema).Deserialize(r, asSchema, context);
                                // Properties read before "$type" exist only on retVal, which is
                                // handed to CopyObjectData on the replacement object before that
                                // object is returned.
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
                // Reached only when the reader runs out of tokens before the closing brace; the
                // partly filled object is returned without error.
                return retVal;
            
        }

        /// <summary>
        /// From simple value
        /// </summary>
        public object FromSimpleValue(object o)
        {
            // No simple-value form exists for extension types, so null is always returned.
            return null;
        }

        /// <summary>
        /// Get simple value
        /// </summary>
        public object GetSimpleValue(object o)
        {
            // Likewise always null; an ExtensionType is never reduced to a simple value.
            return null;
        }

    }
}
