/*
 * Converts SecurityPolicyInstance objects to and from JSON view-model form. Serialize writes each
 * property with context.JsonContext.WritePropertyUtil, but only when context.ShouldSerialize
 * accepts the property name and, for keys, only when a value is present. Deserialize reads the
 * properties of one JSON object into a new instance, reading each known name through
 * ReadElementUtil and skipping unknown ones. When a $type names a different type, it hands the
 * rest of the object to that type's formatter. The two simple-value members return null.
 */
using Newtonsoft.Json;
using ObveLor.Core.Applets.ViewModel;
using ObveLor.Core.Applets.ViewModel.Json;
using ObveLor.Core.Diagnostics;
using ObveLor.Core.Model.Security;
using ObveLor.Core.Model.Serialization;
using ObveLor.Core.Services;
using System;
using System.Xml.Serialization;

namespace ObveLor.Core.Model.Json.Formatter
{
    /// <summary>
    /// Represents a view model serializer for security policy instances
    /// </summary>
    public class SecurityPolicyInstanceViewModelSerializer : IJsonViewModelTypeFormatter
    {

        /// <summary>	
        /// Gets the type that this formatter handles	
        /// </summary>	
        public Type HandlesType { get { return typeof(SecurityPolicyInstance); } }

        /// <summary>
        /// Model binder
        /// </summary>
        private ModelSerializationBinder m_binder = new ModelSerializationBinder();

        /// <summary>
        /// Trace source
        /// </summary>
        private Tracer m_tracer = Tracer.GetTracer(typeof(SecurityPolicyInstanceViewModelSerializer));

        /// <summary>	
        /// Serialize the specified object to the buffer
        /// </summary>	
        /// <param name="w">The writer to serialize the object to</param>	
        /// <param name="o">The object to serialize</param>		
        /// <param name="context">The context in which the object is being serialized</param>
        public void Serialize(JsonWriter w, IdentifiedData o, JsonSerializationContext context)
        {
            // A null object is rejected before the cast, so the exception names the argument
            // instead of failing further on.
            if (o == null)
                throw new ArgumentNullException(nameof(o));


            SecurityPolicyInstance source = null;
            try
            {
                // A wrong runtime type makes this cast throw InvalidCastException; the catch logs
                // it and throws an ArgumentException naming the actual and expected types, without
                // the original as inner exception.
                source = (SecurityPolicyInstance)o;

            }
            catch (Exception e) {
                m_tracer.TraceError("Casting Error: {0}", e);
                throw new ArgumentException($"Invalid type {o.GetType()} provided, expected {typeof(SecurityPolicyInstance)}");
            }

            // Each block asks the context whether the property name passes its filter, and a
            // rejected name is left out of the output entirely. Properties are written in this
            // order: policykeyModel, policyModel, granttypeModel, modifiedOn, source, id.
            if (context.ShouldSerialize("policykeyModel"))
            {
                {
                    // An empty key is omitted rather than written as a JSON null.
                    if (!source.PolicyKey.HasValue);
                    else
                    {
                        context.JsonContext.WritePropertyUtil(w, "policykeyModel", source.PolicyKey, context, false);
                    }

                }
            }

            if (context.ShouldSerialize("policyModel"))
            {
                // When no Policy object is loaded, nothing is written under policyModel; if the
                // instance has its own Key, that key and the property name are passed to
                // ShouldForceLoad instead.
                if (source.Policy == null) {
                    if (source.Key.HasValue)
                        context.ShouldForceLoad("policyModel", source.Key.Value);
                }                else
                {
                    context.JsonContext.WritePropertyUtil(w, "policyModel", source.Policy, context, false);
                }

            }

            if (context.ShouldSerialize("granttypeModel"))
            {
                {
                    // GrantType has no null or empty check and is written whenever the filter
                    // accepts its name.
                    context.JsonContext.WritePropertyUtil(w, "granttypeModel", source.GrantType, context, false);
                }
            }

            if (context.ShouldSerialize("modifiedOn"))
            {
                {
                    // modifiedOn is written here but is not among the names Deserialize
                    // recognises, so when read back it falls through to r.Skip.
                    context.JsonContext.WritePropertyUtil(w, "modifiedOn", source.ModifiedOn, context, false);
                }
            }

            if (context.ShouldSerialize("source"))
            {
                {
                    if (!source.SourceEntityKey.HasValue);
                    else
                    {
                        context.JsonContext.WritePropertyUtil(w, "source", source.SourceEntityKey, context, false);
                    }

                }
            }

          
            // id goes last and, like the other keys, is written only when Key has a value.
            if (context.ShouldSerialize("id"))
            {
                {
                    if (!source.Key.HasValue);
                    else
                    {
                        context.JsonContext.WritePropertyUtil(w, "id", source.Key, context, false);
                    }

                }
            }
        }

        /// <summary>	
        /// Deserialize <paramref name="r" /> as <paramref name="asType"/> with <paramref name="context"/>	
        /// </summary>	
        /// <param name="r">The reader to be read</param>	
        /// <param name="asType">The type that <paramref name="r"/> should be read as</param>
        /// <param name="context">The context that the data should be read in</param>
        public object Deserialize(JsonReader r, Type asType, JsonSerializationContext context)
        {
            // Starts from a blank instance, so properties missing from the JSON keep their default
            // values.
            var retVal = new ObveLor.Core.Model.Security.SecurityPolicyInstance();
            var parentDepth = r.Depth;
            // parentDepth is the depth of the EndObject that closes this object. If the reader
            // sits on a root StartObject at depth 0, the properties inside are at depth 1 and the
            // closing EndObject is back at 0, so the loop stops there. From any other token the
            // expected depth is taken as one less.
            if (r.TokenType != JsonToken.StartObject) parentDepth--;

            while (r.Read())
            {
                SecurityPolicyInstance polymoprhDereference = null;
                // Unknown property names fall through to r.Skip, which passes over their whole
                // value, nested objects and arrays included. Any token other than a property name
                // or the EndObject at parentDepth throws JsonSerializationException.
                if (r.TokenType == JsonToken.PropertyName)
                {

                    if (((object)"id").Equals((object)r.Value))
                    {
                        // Moves from the property name onto its value before ReadElementUtil reads
                        // it. Each branch gets a child context that records the property name and
                        // holds retVal as the parent.
                        r.Read();
                        var val = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("id", context.JsonContext, retVal, context));
                        // A null result from ReadElementUtil leaves Key unchanged; the same
                        // pattern guards every property below.
                        if (val != null)
                            retVal.Key = (System.Nullable<System.Guid>)val;
                    }

                    else if (((object)"sourceModel").Equals((object)r.Value))
                    {
                        r.Read();
                        // sourceModel is read as a full SecurityEntity, although Serialize only
                        // writes the source key.
                        var val = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Security.SecurityEntity), new JsonSerializationContext("sourceModel", context.JsonContext, retVal, context));
                        if (val != null)
                            retVal.SourceEntity = (ObveLor.Core.Model.Security.SecurityEntity)val;
                    }

                    else if (((object)"source").Equals((object)r.Value))
                    {
                        r.Read();
                        var val = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("source", context.JsonContext, retVal, context));
                        if (val != null)
                            retVal.SourceEntityKey = (System.Nullable<System.Guid>)val;
                    }

                    else if (((object)"granttypeModel").Equals((object)r.Value))
                    {
                        r.Read();
                        var val = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Security.PolicyGrantType), new JsonSerializationContext("granttypeModel", context.JsonContext, retVal, context));
                        if (val != null)
                            retVal.GrantType = (ObveLor.Core.Model.Security.PolicyGrantType)val;
                    }

                    else if (((object)"policyModel").Equals((object)r.Value))
                    {
                        r.Read();
                        var val = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Security.SecurityPolicy), new JsonSerializationContext("policyModel", context.JsonContext, retVal, context));
                        if (val != null)
                            retVal.Policy = (ObveLor.Core.Model.Security.SecurityPolicy)val;
                    }

                    else if (((object)"policykeyModel").Equals((object)r.Value))
                    {
                        r.Read();
                        var val = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("policykeyModel", context.JsonContext, retVal, context));
                        if (val != null)
                            retVal.PolicyKey = (System.Nullable<System.Guid>)val;
                    }

                    else if (((object)"$type").Equals((object)r.Value))
                    {
                        // ReadAsString advances onto the $type value and returns it as a string.
                        // The binder resolves it to a Type, using the fixed assembly name as the
                        // one to resolve against.
                        Type binderType = m_binder.BindToType("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString());
                        // If $type names SecurityPolicyInstance itself, reading continues with the
                        // next property.
                        if (binderType != typeof(ObveLor.Core.Model.Security.SecurityPolicyInstance))
                        {
                            // For any other type, that type's formatter reads the rest of the
                            // object from the same reader. Its result gets CopyObjectData with the
                            // retVal built so far, so properties read before $type are carried
                            // over, and that result is returned in place of retVal.
                            polymoprhDereference = (SecurityPolicyInstance)context.JsonContext.GetFormatter(binderType).Deserialize(r, binderType, context);
                            polymoprhDereference.CopyObjectData(retVal, true);
                            return polymoprhDereference;
                        }
                    }

                    else r.Skip();
                }
                else if (r.TokenType == JsonToken.EndObject && r.Depth == parentDepth)
                    break;
                else
                    throw new Newtonsoft.Json.JsonSerializationException("JSON in invalid state");

            }
            // Reached when the matching EndObject breaks the loop, or when the reader runs out of
            // tokens first.
            return retVal;
        }

        /// <summary>	
        /// Gets a simple (non-structural) value from the specified object	
        /// </summary>		
        /// <param name="o">The object to get the simple value from</param>		
        /// <returns>Returns the value</returns>
        public object FromSimpleValue(object o)
        {

            // Returns null for every input.
            return null;
        }

        /// <summary>	
        /// Gets the specified simple value	
        /// </summary>	
        /// <param name="o">The object to get the simple value from</param>	
        /// <returns>Returns the value</returns>
        public object GetSimpleValue(object o)
        {

            // Returns null whatever object is passed.
            return null;
        }
    }

}
