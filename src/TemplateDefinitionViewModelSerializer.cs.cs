/*
 * Converts a TemplateDefinition to and from its JSON view-model form using Newtonsoft's JsonWriter
 * and JsonReader. Serialize writes each property only when context.ShouldSerialize allows its JSON
 * name, and, apart from creationTimeModel, only when the property holds a value. Deserialize reads
 * one JSON object property by property through ReadElementUtil and skips names it does not know.
 * Creation and obsoletion times each have a string form under the plain name and a typed form
 * under a name ending in Model. The creating and obsoleting users are written only as keys, but
 * can be read back either as keys or as full user objects. A "$type" property naming another type
 * passes the rest of the object to that type's formatter and returns its result.
 */
using ObveLor.Core.Applets.ViewModel;
using ObveLor.Core.Applets.ViewModel.Json;
using ObveLor.Core.Diagnostics;
using ObveLor.Core.Model.Acts;
using ObveLor.Core.Model.Collection;
using ObveLor.Core.Model.Constants;
using ObveLor.Core.Model.DataTypes;
using ObveLor.Core.Model.Interfaces;
using ObveLor.Core.Model.Reflection;
using ObveLor.Core.Model.Security;
using ObveLor.Core.Model.Serialization;
using ObveLor.Core.Services;
using System;
using System.Linq;

namespace ObveLor.Core.Model.Json.Formatter
{
    using System;
    using Newtonsoft.Json;
    using ObveLor.Core.Model.Serialization;
    
    
    /// <summary>
    /// JSON view model serializer for the <see cref="TemplateDefinition" /> type
    /// </summary>
    public class TemplateDefinitionViewModelSerializer : IJsonViewModelTypeFormatter
    {
        
        /// <summary>
        /// Gets the type that this formatter handles
        /// </summary>
        public System.Type HandlesType
        {
            get
            {
                return typeof(TemplateDefinition);
            }
        }
        
        /// <summary>
        /// Gets the model binder
        /// </summary>
        private ModelSerializationBinder m_binder = new ModelSerializationBinder();
        
        /// <summary>
        /// Tracer for diagnostics
        /// </summary>
        private Tracer m_tracer = Tracer.GetTracer(typeof(TemplateDefinitionViewModelSerializer));
        
        /// <summary>
        /// Serializes the specified object.
        /// </summary>
        public void Serialize(JsonWriter w, IdentifiedData o, JsonSerializationContext context)
        {
            
            // Validate parameters
            if ((null == o))
            {
                // A null object is rejected here. Casting null to TemplateDefinition would succeed
                // and would only fail at the first property read.
                throw new System.ArgumentNullException("o");
            }
            TemplateDefinition instance = null;
            // A wrong type makes the explicit cast throw InvalidCastException. The catch logs it
            // with the tracer and rethrows it as an ArgumentException naming the actual and
            // expected types.
            try
            {
                instance = ((TemplateDefinition)(o));
            }
            catch (System.Exception e)
            {
                this.m_tracer.TraceError("Casting Error: {0}", e);
                throw new System.ArgumentException(String.Format("Invalid type {0} provided, expected {1}", o.GetType(), typeof(TemplateDefinition)));
            }
            // Properties are written in a fixed order, from mnemonic through id. Text fields that
            // are null are left out rather than written as JSON null, so a reader sees the same
            // absent property either way.
            if (context.ShouldSerialize("mnemonic")) {
                if ((instance.Mnemonic == null))
                {
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "mnemonic", instance.Mnemonic, context, false);
                }
            }
            if (context.ShouldSerialize("name")) {
                if ((instance.Name == null))
                {
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "name", instance.Name, context, false);
                }
            }
            if (context.ShouldSerialize("oid")) {
                if ((instance.Oid == null))
                {
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "oid", instance.Oid, context, false);
                }
            }
            if (context.ShouldSerialize("description")) {
                if ((instance.Description == null))
                {
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "description", instance.Description, context, false);
                }
            }
            // The update time is written only as the string UpdatedTimeXml; there is no typed
            // counterpart for it in either direction.
            if (context.ShouldSerialize("updatedTime")) {
                if ((instance.UpdatedTimeXml == null))
                {
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "updatedTime", instance.UpdatedTimeXml, context, false);
                }
            }
            if (context.ShouldSerialize("updatedBy")) {
                // The updater is written only as its key under updatedBy; if the key is null, the
                // property is left out.
                if (!instance.UpdatedByKey.HasValue)
                {
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "updatedBy", instance.UpdatedByKey, context, false);
                }
            }
            // CreationTime is a non-nullable DateTimeOffset, so creationTimeModel is written
            // whenever it is allowed, with no value check. The string form is written separately
            // under creationTime.
            if (context.ShouldSerialize("creationTimeModel")) {
                context.JsonContext.WritePropertyUtil(w, "creationTimeModel", instance.CreationTime, context, false);
            }
            if (context.ShouldSerialize("creationTime")) {
                if ((instance.CreationTimeXml == null))
                {
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "creationTime", instance.CreationTimeXml, context, false);
                }
            }
            if (context.ShouldSerialize("obsoletionTimeModel")) {
                // The typed obsoletion time is written as obsoletionTimeModel only when
                // ObsoletionTime has a value. The string form under obsoletionTime is checked
                // separately against ObsoletionTimeXml.
                if (!instance.ObsoletionTime.HasValue)
                {
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "obsoletionTimeModel", instance.ObsoletionTime, context, false);
                }
            }
            if (context.ShouldSerialize("obsoletionTime")) {
                if ((instance.ObsoletionTimeXml == null))
                {
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "obsoletionTime", instance.ObsoletionTimeXml, context, false);
                }
            }
            if (context.ShouldSerialize("createdBy")) {
                // Only the keys of the creating and obsoleting users are written. The
                // createdByModel and obsoletedByModel objects that Deserialize accepts are never
                // produced here.
                if (!instance.CreatedByKey.HasValue)
                {
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "createdBy", instance.CreatedByKey, context, false);
                }
            }
            if (context.ShouldSerialize("obsoletedBy")) {
                if (!instance.ObsoletedByKey.HasValue)
                {
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "obsoletedBy", instance.ObsoletedByKey, context, false);
                }
            }
            // Key is written last, as id; a definition with no key gets no id property.
            if (context.ShouldSerialize("id")) {
                if (!instance.Key.HasValue)
                {
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "id", instance.Key, context, false);
                }
            }
        }
        
        /// <summary>
        /// Deserializes the data
        /// </summary>
        public object Deserialize(JsonReader r, System.Type asType, JsonSerializationContext context)
        {
            
            // Initialize
            TemplateDefinition retVal = new TemplateDefinition();
            // initialDepth marks where this object's EndObject will appear. On a StartObject at
            // depth 2 it stays 2. When this formatter is entered on an inner token at depth 3,
            // such as another formatter's $type value, 3 minus 1 gives the same 2.
            int initialDepth = r.Depth;
            if ((r.TokenType != JsonToken.StartObject))
            {
                initialDepth -= 1;
            }
            // Iterate
            while (r.Read())
            {
                // Only property names and this object's EndObject may start an iteration. Each
                // value is consumed by ReadElementUtil in its branch, and unknown names are passed
                // to Skip, which drops the name and its whole value. Anything else, including an
                // EndObject at another depth, throws.
                if ((r.TokenType == JsonToken.PropertyName))
                {
                    if (("id" == ((string)(r.Value))))
                    {
                        // Moves from the property name to its value before ReadElementUtil reads
                        // it, with retVal named as parent in the child context.
                        r.Read();
						object parmValue = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new JsonSerializationContext("id", context.JsonContext, retVal, context));
                        // When the result is null the assignment is skipped, so an explicit JSON
                        // null and an absent property both leave the key unset.
                        if ((parmValue != null))
                        {
                            retVal.Key = ((System.Guid?)(parmValue));
                        }
                    }
                    else if (("obsoletedBy" == ((string)(r.Value))))
                    {
                        r.Read();
						object parmValue = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new JsonSerializationContext("obsoletedBy", context.JsonContext, retVal, context));
                        if ((parmValue != null))
                        {
                            // obsoletedBy and createdBy set only the key properties; the full user
                            // objects arrive under the separate names below.
                            retVal.ObsoletedByKey = ((System.Guid?)(parmValue));
                        }
                    }
                    else if (("createdBy" == ((string)(r.Value))))
                    {
                        r.Read();
						object parmValue = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new JsonSerializationContext("createdBy", context.JsonContext, retVal, context));
                        if ((parmValue != null))
                        {
                            retVal.CreatedByKey = ((System.Guid?)(parmValue));
                        }
                    }
                    else if (("obsoletedByModel" == ((string)(r.Value))))
                    {
                        r.Read();
						object parmValue = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Security.SecurityUser), new JsonSerializationContext("obsoletedByModel", context.JsonContext, retVal, context));
                        if ((parmValue != null))
                        {
                            // ObsoletedBy is set apart from the obsoletedBy key branch. If both
                            // names appear, their setters run in the order the properties occur in
                            // the JSON.
                            retVal.ObsoletedBy = ((ObveLor.Core.Model.Security.SecurityUser)(parmValue));
                        }
                    }
                    else if (("createdByModel" == ((string)(r.Value))))
                    {
                        r.Read();
						object parmValue = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Security.SecurityUser), new JsonSerializationContext("createdByModel", context.JsonContext, retVal, context));
                        if ((parmValue != null))
                        {
                            // The same applies to createdByModel and createdBy: each is assigned
                            // independently, in JSON order.
                            retVal.CreatedBy = ((ObveLor.Core.Model.Security.SecurityUser)(parmValue));
                        }
                    }
                    else if (("obsoletionTime" == ((string)(r.Value))))
                    {
                        r.Read();
						// obsoletionTime is taken as raw text into ObsoletionTimeXml; this
						// formatter does no date parsing.
						object parmValue = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("obsoletionTime", context.JsonContext, retVal, context));
                        if ((parmValue != null))
                        {
                            retVal.ObsoletionTimeXml = ((string)(parmValue));
                        }
                    }
                    else if (("obsoletionTimeModel" == ((string)(r.Value))))
                    {
                        r.Read();
						// The typed form is requested as a nullable DateTimeOffset; a null result
						// skips the assignment and leaves ObsoletionTime unset.
						object parmValue = context.JsonContext.ReadElementUtil(r, typeof(System.DateTimeOffset? ), new JsonSerializationContext("obsoletionTimeModel", context.JsonContext, retVal, context));
                        if ((parmValue != null))
                        {
                            retVal.ObsoletionTime = ((System.DateTimeOffset? )(parmValue));
                        }
                    }
                    else if (("creationTime" == ((string)(r.Value))))
                    {
                        r.Read();
						// If both creationTime and creationTimeModel are present, CreationTimeXml
						// and CreationTime are assigned in the order the two properties appear.
						object parmValue = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("creationTime", context.JsonContext, retVal, context));
                        if ((parmValue != null))
                        {
                            retVal.CreationTimeXml = ((string)(parmValue));
                        }
                    }
                    else if (("creationTimeModel" == ((string)(r.Value))))
                    {
                        r.Read();
						// creationTimeModel is requested as a non-nullable DateTimeOffset and
						// unboxed directly, so ReadElementUtil must return a boxed DateTimeOffset
						// or null. Null keeps the CreationTime of a newly constructed
						// TemplateDefinition.
						object parmValue = context.JsonContext.ReadElementUtil(r, typeof(System.DateTimeOffset), new JsonSerializationContext("creationTimeModel", context.JsonContext, retVal, context));
                        if ((parmValue != null))
                        {
                            retVal.CreationTime = ((System.DateTimeOffset)(parmValue));
                        }
                    }
                    else if (("updatedBy" == ((string)(r.Value))))
                    {
                        r.Read();
						object parmValue = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new JsonSerializationContext("updatedBy", context.JsonContext, retVal, context));
                        if ((parmValue != null))
                        {
                            retVal.UpdatedByKey = ((System.Guid?)(parmValue));
                        }
                    }
                    else if (("updatedTime" == ((string)(r.Value))))
                    {
                        r.Read();
						// updatedTime has only this string form, matching what Serialize writes.
						object parmValue = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("updatedTime", context.JsonContext, retVal, context));
                        if ((parmValue != null))
                        {
                            retVal.UpdatedTimeXml = ((string)(parmValue));
                        }
                    }
                    else if (("description" == ((string)(r.Value))))
                    {
                        r.Read();
						// Text properties are assigned exactly as read; a null result leaves them
						// null, as they were after construction.
						object parmValue = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("description", context.JsonContext, retVal, context));
                        if ((parmValue != null))
                        {
                            retVal.Description = ((string)(parmValue));
                        }
                    }
                    else if (("oid" == ((string)(r.Value))))
                    {
                        r.Read();
						object parmValue = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("oid", context.JsonContext, retVal, context));
                        if ((parmValue != null))
                        {
                            retVal.Oid = ((string)(parmValue));
                        }
                    }
                    else if (("name" == ((string)(r.Value))))
                    {
                        r.Read();
						object parmValue = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("name", context.JsonContext, retVal, context));
                        if ((parmValue != null))
                        {
                            retVal.Name = ((string)(parmValue));
                        }
                    }
                    else if (("mnemonic" == ((string)(r.Value))))
                    {
                        r.Read();
						object parmValue = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("mnemonic", context.JsonContext, retVal, context));
                        if ((parmValue != null))
                        {
                            retVal.Mnemonic = ((string)(parmValue));
                        }
                    }
                    else if (("$type" == ((string)(r.Value))))
                    {
						// Polymorphism?
                        Type tmpType = this.m_binder.BindToType("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString());
                        // ReadAsString has moved the reader onto the $type value. If it binds to
                        // TemplateDefinition itself, the loop carries on; any other type reads the
                        // rest of this object with its own formatter.
                        if ((tmpType != typeof(TemplateDefinition)))
                        {
							// Hand off
                            TemplateDefinition hserResult = ((TemplateDefinition)(context.JsonContext.GetFormatter(tmpType).Deserialize(r, tmpType, context)));
                            // CopyObjectData receives the subtype result and retVal, which holds
                            // whatever was read before $type. The subtype result is returned, and
                            // this loop ends without reading further.
                            ExtensionMethods.CopyObjectData(hserResult, retVal, true);
                            return hserResult;
                        }
                    }
                    else
                    {
						// No formatter or isn't an element? we just skip
                        r.Skip();
                    }
                }
                else if (((r.TokenType == JsonToken.EndObject) 
                            && (r.Depth == initialDepth)))
                {
                    // The matching EndObject ends the object, and the filled definition is
                    // returned; the reader is left positioned on that EndObject.
                    return retVal;
                }
                else
                {
                    // Raised for a value token where a property name was expected, or for an
                    // EndObject at a depth other than initialDepth.
                    throw new JsonSerializationException("JSON in invalid state");
                }
            }
            // Reached only if the reader runs out of tokens before the closing EndObject; the
            // partial definition is returned without an error.
            return retVal;
        }
        
        /// <summary>
        /// Convert from simple value
        /// </summary>
        public object FromSimpleValue(object o)
        {
            // Returns null for any input, so TemplateDefinition has no simple-value form here.
            return null;
        }
        
        /// <summary>
        /// Convert content to a simple value
        /// </summary>
        public object GetSimpleValue(object o)
        {
            // Likewise null for every object passed in.
            return null;
        }
    }
}
