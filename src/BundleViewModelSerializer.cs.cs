/*
 * Converts a Bundle to and from its JSON view-model form using Newtonsoft's JsonWriter and
 * JsonReader. Serialize writes each property only when context.ShouldSerialize allows its JSON
 * name, and passes every value to the context's WritePropertyUtil. Deserialize walks the tokens of
 * one JSON object and reads each known property through ReadElementUtil, giving it a child context
 * that names the property. If a "$type" property names another type, the rest of the object goes
 * to that type's formatter. Simple-value conversion is not offered: both conversion methods return
 * null.
 */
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
using ObveLor.Core.Applets.ViewModel;
using ObveLor.Core.Applets.ViewModel.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace ObveLor.Core.Model.Json.Formatter
{
    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using ObveLor.Core.Model.Serialization;
    
    
    /// <summary>
    /// JSON view model serializer for the <see cref="Bundle" /> type
    /// </summary>
    public class BundleViewModelSerializer : IJsonViewModelTypeFormatter
    {
        
        /// <summary>
        /// Gets the type that this formatter handles
        /// </summary>
        public System.Type HandlesType
        {
            get
            {
                return typeof(Bundle);
            }
        }
        
        /// <summary>
        /// Gets the model binder
        /// </summary>
        private ModelSerializationBinder m_binder = new ModelSerializationBinder();
        
        /// <summary>
        /// Tracer for diagnostics
        /// </summary>
        private Tracer m_tracer = Tracer.GetTracer(typeof(BundleViewModelSerializer));
        
        /// <summary>
        /// Serializes the specified object.
        /// </summary>
        public void Serialize(JsonWriter w, IdentifiedData o, JsonSerializationContext context)
        {
            
            // Validate parameters
            if ((null == o))
            {
                // A null object is rejected here. Casting null to Bundle would succeed and would
                // only fail later, at the first property access.
                throw new System.ArgumentNullException("o");
            }
            Bundle instance = null;
            // An explicit cast of a non-Bundle object throws InvalidCastException. The catch logs
            // it and rethrows it as an ArgumentException naming the actual and expected types.
            try
            {
                instance = ((Bundle)(o));
            }
            catch (System.Exception e)
            {
                this.m_tracer.TraceError("Casting Error: {0}", e);
                throw new System.ArgumentException(String.Format("Invalid type {0} provided, expected {1}", o.GetType(), typeof(Bundle)));
            }
            // Properties are written in a fixed order: modifiedOn, item, entry, offset, count,
            // totalResults, result, id. Value-type properties are written whenever they are
            // allowed; nullable keys and lists are left out when they have no value.
            if (context.ShouldSerialize("modifiedOn")) {
                context.JsonContext.WritePropertyUtil(w, "modifiedOn", instance.ModifiedOn, context, false);
            }
            if (context.ShouldSerialize("item")) {
                // A null or empty Item list produces no item property at all, not an empty array.
                if (((instance.Item == null) 
                            || (instance.Item.Count == 0)))
                {
                    if ((instance.Key.HasValue && context.ShouldForceLoad("item", instance.Key.Value)))
                    {
                    }
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "item", instance.Item, context, false);
                }
            }
            if (context.ShouldSerialize("entry")) {
                if (!instance.EntryKey.HasValue)
                {
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "entry", instance.EntryKey, context, false);
                }
            }
            if (context.ShouldSerialize("offset")) {
                context.JsonContext.WritePropertyUtil(w, "offset", instance.Offset, context, false);
            }
            if (context.ShouldSerialize("count")) {
                context.JsonContext.WritePropertyUtil(w, "count", instance.Count, context, false);
            }
            if (context.ShouldSerialize("totalResults")) {
                context.JsonContext.WritePropertyUtil(w, "totalResults", instance.TotalResults, context, false);
            }
            if (context.ShouldSerialize("result")) {
                // ExpansionKeys goes out under the JSON name result, and Deserialize maps result
                // back to ExpansionKeys, so both names must change together.
                if (((instance.ExpansionKeys == null) 
                            || (instance.ExpansionKeys.Count == 0)))
                {
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, "result", instance.ExpansionKeys, context, false);
                }
            }
            if (context.ShouldSerialize("id")) {
                // Key is written as id, last of all; a Bundle with no key is written with no id.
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
            Bundle retVal = new Bundle();
            // initialDepth is the depth at which this object's closing EndObject will be seen.
            // Called on a StartObject at depth 2, the loop ends at the EndObject at depth 2.
            // Called on a token one level inside, such as the $type value at depth 3 handed over
            // by another formatter, 3 minus 1 again gives 2.
            int initialDepth = r.Depth;
            if ((r.TokenType != JsonToken.StartObject))
            {
                initialDepth -= 1;
            }
            // Iterate
            while (r.Read())
            {
                // At this level only property names and the closing EndObject are expected. Each
                // property value is consumed inside its branch by ReadElementUtil, and unknown
                // names are dropped with Skip together with their whole value, nested objects
                // included. Any other token, or an EndObject at another depth, throws.
                if ((r.TokenType == JsonToken.PropertyName))
                {
                    if (("id" == ((string)(r.Value))))
                    {
                        // Moves from the property name onto its value, so ReadElementUtil starts
                        // on the value token; retVal is passed as the parent in the child context.
                        r.Read();
						object parmValue = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new JsonSerializationContext("id", context.JsonContext, retVal, context));
                        // A null result skips the assignment, so an explicit JSON null and a
                        // missing property both leave the default from new Bundle().
                        if ((parmValue != null))
                        {
                            retVal.Key = ((System.Guid?)(parmValue));
                        }
                    }
                    else if (("result" == ((string)(r.Value))))
                    {
                        r.Read();
						object parmValue = context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<System.Guid>), new JsonSerializationContext("result", context.JsonContext, retVal, context));
                        if ((parmValue != null))
                        {
                            retVal.ExpansionKeys = ((System.Collections.Generic.List<System.Guid>)(parmValue));
                        }
                    }
                    else if (("totalResults" == ((string)(r.Value))))
                    {
                        r.Read();
						// The int properties are unboxed directly, so ReadElementUtil must return
						// a boxed int or null for them.
						object parmValue = context.JsonContext.ReadElementUtil(r, typeof(int), new JsonSerializationContext("totalResults", context.JsonContext, retVal, context));
                        if ((parmValue != null))
                        {
                            retVal.TotalResults = ((int)(parmValue));
                        }
                    }
                    else if (("count" == ((string)(r.Value))))
                    {
                        r.Read();
						object parmValue = context.JsonContext.ReadElementUtil(r, typeof(int), new JsonSerializationContext("count", context.JsonContext, retVal, context));
                        if ((parmValue != null))
                        {
                            retVal.Count = ((int)(parmValue));
                        }
                    }
                    else if (("offset" == ((string)(r.Value))))
                    {
                        r.Read();
						object parmValue = context.JsonContext.ReadElementUtil(r, typeof(int), new JsonSerializationContext("offset", context.JsonContext, retVal, context));
                        if ((parmValue != null))
                        {
                            retVal.Offset = ((int)(parmValue));
                        }
                    }
                    else if (("entry" == ((string)(r.Value))))
                    {
                        r.Read();
						object parmValue = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new JsonSerializationContext("entry", context.JsonContext, retVal, context));
                        if ((parmValue != null))
                        {
                            retVal.EntryKey = ((System.Guid?)(parmValue));
                        }
                    }
                    else if (("item" == ((string)(r.Value))))
                    {
                        r.Read();
						// Items are read as a list of IdentifiedData; the concrete type of each
						// element is left to ReadElementUtil.
						object parmValue = context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.IdentifiedData>), new JsonSerializationContext("item", context.JsonContext, retVal, context));
                        if ((parmValue != null))
                        {
                            retVal.Item = ((System.Collections.Generic.List<ObveLor.Core.Model.IdentifiedData>)(parmValue));
                        }
                    }
                    else if (("$type" == ((string)(r.Value))))
                    {
						// Polymorphism?
                        Type tmpType = this.m_binder.BindToType("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString());
                        // ReadAsString has moved the reader onto the $type value. If that value
                        // binds to Bundle itself, reading carries on in this loop; any other type
                        // takes over the rest of the object.
                        if ((tmpType != typeof(Bundle)))
                        {
							// Hand off
                            Bundle hserResult = ((Bundle)(context.JsonContext.GetFormatter(tmpType).Deserialize(r, tmpType, context)));
                            // CopyObjectData receives the subtype result and retVal, which holds
                            // any properties read before $type appeared. The subtype result is
                            // what gets returned, and that formatter continued reading from the
                            // $type value.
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
                    return retVal;
                }
                else
                {
                    throw new JsonSerializationException("JSON in invalid state");
                }
            }
            // Reached only when the reader runs out of tokens before the closing EndObject; the
            // partly filled Bundle is then returned without an error.
            return retVal;
        }
        
        /// <summary>
        /// Convert from simple value
        /// </summary>
        public object FromSimpleValue(object o)
        {
            // Returns null for every input, so Bundle has no simple-value form here.
            return null;
        }
        
        /// <summary>
        /// Convert content to a simple value
        /// </summary>
        public object GetSimpleValue(object o)
        {
            // Likewise null for any object, whatever it contains.
            return null;
        }
    }
}
