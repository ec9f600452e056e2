/*
 * Converts SecurityPolicy objects to and from JSON view-model form, and to and from a bare name.
 * Serialize checks each property name against context.ShouldSerialize and writes it with
 * WritePropertyUtil, leaving out null strings, empty keys and empty times. Deserialize reads the
 * properties of one JSON object into a new SecurityPolicy, skipping unknown names. When $type
 * names a different type, it hands the rest of the object to that type's formatter.
 * FromSimpleValue and GetSimpleValue map between a policy and its Name, so a plain value stands
 * for a policy with only that name set.
 */
using Newtonsoft.Json;
using ObveLor.Core.Applets.ViewModel;
using ObveLor.Core.Applets.ViewModel.Json;
using ObveLor.Core.Diagnostics;
using ObveLor.Core.Model.Security;
using ObveLor.Core.Model.Serialization;
using ObveLor.Core.Services;
using System;

namespace ObveLor.Core.Model.Json.Formatter {
    /// <summary>
    /// Represents a view model serializer for security policies
    /// </summary>
    public class SecurityPolicyViewModelSerializer : IJsonViewModelTypeFormatter {

        /// <summary>	
        /// Gets the type that this formatter handles	
        /// </summary>	
        public Type HandlesType { get { return typeof(SecurityPolicy); } }

        /// <summary>
        /// Model binder
        /// </summary>
        private ModelSerializationBinder m_binder = new ModelSerializationBinder();

        /// <summary>
        /// Trace source
        /// </summary>
        private Tracer m_tracer = Tracer.GetTracer(typeof(SecurityPolicyViewModelSerializer));

        /// <summary>	
        /// Serialize the specified object to the buffer
        /// </summary>	
        /// <param name="w">The writer to serialize the object to</param>	
        /// <param name="o">The object to serialize</param>		
        /// <param name="context">The context in which the object is being serialized</param>
        public void Serialize(JsonWriter w, IdentifiedData o, JsonSerializationContext context)
        {
            // Rejected before the cast, so the exception names o.
            if (o == null)
                throw new ArgumentNullException(nameof(o));


            SecurityPolicy source = null;
            try
            {
                // A non-SecurityPolicy object fails this cast; the catch logs the
                // InvalidCastException and throws an ArgumentException giving the actual and
                // expected types.
                source = (SecurityPolicy)o;

            }
            catch (Exception e) {
                m_tracer.TraceError("Casting Error: {0}", e);
                throw new ArgumentException($"Invalid type {o.GetType()} provided, expected {typeof(SecurityPolicy)}");
            }

            // Properties are written in a fixed order: handler, name, oid, isPublic, canOverride,
            // creationTimeModel, creationTime, obsoletionTimeModel, obsoletionTime, createdBy,
            // obsoletedBy, id. Each one is written only when the context's filter accepts its
            // name.
            if (context.ShouldSerialize("handler"))
            {
                {
                    // Null strings are omitted rather than written as JSON null; the same holds
                    // for name, oid and the two Xml time strings below.
                    if (source.Handler == null);
                    else
                    {
                        context.JsonContext.WritePropertyUtil(w, "handler", source.Handler, context, false);
                    }

                }
            }

            if (context.ShouldSerialize("name"))
            {
                {
                    if (source.Name == null);
                    else
                    {
                        context.JsonContext.WritePropertyUtil(w, "name", source.Name, context, false);
                    }

                }
            }

            if (context.ShouldSerialize("oid"))
            {
                {
                    if (source.Oid == null);
                    else
                    {
                        context.JsonContext.WritePropertyUtil(w, "oid", source.Oid, context, false);
                    }

                }
            }

            if (context.ShouldSerialize("isPublic"))
            {
                {
                    // The two booleans have no null case, so they are written whenever their names
                    // pass the filter, false included.
                    context.JsonContext.WritePropertyUtil(w, "isPublic", source.IsPublic, context, false);
                }
            }

            if (context.ShouldSerialize("canOverride"))
            {
                {
                    context.JsonContext.WritePropertyUtil(w, "canOverride", source.CanOverride, context, false);
                }
            }

            if (context.ShouldSerialize("creationTimeModel"))
            {
                {
                    // CreationTime is written as a value every time its name passes the filter,
                    // while the string form creationTime below is written only when non-null; both
                    // forms can appear in the same output.
                    context.JsonContext.WritePropertyUtil(w, "creationTimeModel", source.CreationTime, context, false);
                }
            }

            if (context.ShouldSerialize("creationTime"))
            {
                {
                    if (source.CreationTimeXml == null);
                    else
                    {
                        context.JsonContext.WritePropertyUtil(w, "creationTime", source.CreationTimeXml, context, false);
                    }

                }
            }

            if (context.ShouldSerialize("obsoletionTimeModel"))
            {
                {
                    // ObsoletionTime is optional, so the model form is left out when it has no
                    // value.
                    if (!source.ObsoletionTime.HasValue);
                    else
                    {
                        context.JsonContext.WritePropertyUtil(w, "obsoletionTimeModel", source.ObsoletionTime, context, false);
                    }

                }
            }

            if (context.ShouldSerialize("obsoletionTime"))
            {
                {
                    if (source.ObsoletionTimeXml == null);
                    else
                    {
                        context.JsonContext.WritePropertyUtil(w, "obsoletionTime", source.ObsoletionTimeXml, context, false);
                    }

                }
            }

            if (context.ShouldSerialize("createdBy"))
            {
                {
                    // Only the creator and obsoleter keys are written; the createdByModel and
                    // obsoletedByModel objects that Deserialize accepts are never produced here.
                    if (!source.CreatedByKey.HasValue);
                    else
                    {
                        context.JsonContext.WritePropertyUtil(w, "createdBy", source.CreatedByKey, context, false);
                    }

                }
            }

            if (context.ShouldSerialize("obsoletedBy"))
            {
                {
                    if (!source.ObsoletedByKey.HasValue);
                    else
                    {
                        context.JsonContext.WritePropertyUtil(w, "obsoletedBy", source.ObsoletedByKey, context, false);
                    }

                }
            }

          
            // id comes last and is written only when Key has a value.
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
            // Fields the JSON leaves out keep the defaults of a new SecurityPolicy.
            var retVal = new ObveLor.Core.Model.Security.SecurityPolicy();
            var parentDepth = r.Depth;
            // parentDepth is the depth of the EndObject that ends this object. If reading starts
            // on a root StartObject at depth 0, the properties are at depth 1 and the closing
            // EndObject at 0 ends the loop. From any other starting token the expected depth is
            // one lower.
            if (r.TokenType != JsonToken.StartObject) parentDepth--;

            // Each pass consumes one property: the name is matched here, then Read moves onto the
            // value and ReadElementUtil reads through it. Unknown names have their value passed
            // over by r.Skip. Any token other than a property name or the matching EndObject
            // throws JsonSerializationException.
            while (r.Read())
            {
                SecurityPolicy polymoprhDereference = null;
                if (r.TokenType == JsonToken.PropertyName)
                {

                    if (((object)"id").Equals((object)r.Value))
                    {
                        // Each branch steps onto the value and reads it with a child context that
                        // records the property name and retVal as parent. A null result leaves
                        // that property unchanged.
                        r.Read();
                        var val = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("id", context.JsonContext, retVal, context));
                        if (val != null)
                            retVal.Key = (System.Nullable<System.Guid>)val;
                    }

                    else if (((object)"obsoletedBy").Equals((object)r.Value))
                    {
                        r.Read();
                        var val = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("obsoletedBy", context.JsonContext, retVal, context));
                        if (val != null)
                            retVal.ObsoletedByKey = (System.Nullable<System.Guid>)val;
                    }

                    else if (((object)"createdBy").Equals((object)r.Value))
                    {
                        r.Read();
                        var val = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("createdBy", context.JsonContext, retVal, context));
                        if (val != null)
                            retVal.CreatedByKey = (System.Nullable<System.Guid>)val;
                    }

                    else if (((object)"obsoletedByModel").Equals((object)r.Value))
                    {
                        r.Read();
                        // obsoletedByModel and createdByModel carry full SecurityUser objects and
                        // are assigned to their own properties, separately from the keys read just
                        // above.
                        var val = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Security.SecurityUser), new JsonSerializationContext("obsoletedByModel", context.JsonContext, retVal, context));
                        if (val != null)
                            retVal.ObsoletedBy = (ObveLor.Core.Model.Security.SecurityUser)val;
                    }

                    else if (((object)"createdByModel").Equals((object)r.Value))
                    {
                        r.Read();
                        var val = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Security.SecurityUser), new JsonSerializationContext("createdByModel", context.JsonContext, retVal, context));
                        if (val != null)
                            retVal.CreatedBy = (ObveLor.Core.Model.Security.SecurityUser)val;
                    }

                    else if (((object)"obsoletionTime").Equals((object)r.Value))
                    {
                        r.Read();
                        // The Xml time properties are read as plain strings, while the model forms
                        // are read as DateTimeOffset values, so a document may set either form or
                        // both.
                        var val = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("obsoletionTime", context.JsonContext, retVal, context));
                        if (val != null)
                            retVal.ObsoletionTimeXml = (string)val;
                    }

                    else if (((object)"obsoletionTimeModel").Equals((object)r.Value))
                    {
                        r.Read();
                        var val = context.JsonContext.ReadElementUtil(r, typeof(System.DateTimeOffset?), new JsonSerializationContext("obsoletionTimeModel", context.JsonContext, retVal, context));
                        if (val != null)
                            retVal.ObsoletionTime = (System.Nullable<System.DateTimeOffset>)val;
                    }

                    else if (((object)"creationTime").Equals((object)r.Value))
                    {
                        r.Read();
                        var val = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("creationTime", context.JsonContext, retVal, context));
                        if (val != null)
                            retVal.CreationTimeXml = (string)val;
                    }

                    else if (((object)"creationTimeModel").Equals((object)r.Value))
                    {
                        r.Read();
                        // creationTimeModel is read as a non-nullable DateTimeOffset; the null
                        // check only covers ReadElementUtil returning nothing.
                        var val = context.JsonContext.ReadElementUtil(r, typeof(System.DateTimeOffset), new JsonSerializationContext("creationTimeModel", context.JsonContext, retVal, context));
                        if (val != null)
                            retVal.CreationTime = (System.DateTimeOffset)val;
                    }

                    else if (((object)"canOverride").Equals((object)r.Value))
                    {
                        r.Read();
                        var val = context.JsonContext.ReadElementUtil(r, typeof(System.Boolean), new JsonSerializationContext("canOverride", context.JsonContext, retVal, context));
                        if (val != null)
                            retVal.CanOverride = (System.Boolean)val;
                    }

                    else if (((object)"isPublic").Equals((object)r.Value))
                    {
                        r.Read();
                        var val = context.JsonContext.ReadElementUtil(r, typeof(System.Boolean), new JsonSerializationContext("isPublic", context.JsonContext, retVal, context));
                        if (val != null)
                            retVal.IsPublic = (System.Boolean)val;
                    }

                    else if (((object)"oid").Equals((object)r.Value))
                    {
                        r.Read();
                        var val = context.JsonContext.ReadElementUtil(r, typeof(System.String), new JsonSerializationContext("oid", context.JsonContext, retVal, context));
                        if (val != null)
                            retVal.Oid = (System.String)val;
                    }

                    else if (((object)"name").Equals((object)r.Value))
                    {
                        r.Read();
                        var val = context.JsonContext.ReadElementUtil(r, typeof(System.String), new JsonSerializationContext("name", context.JsonContext, retVal, context));
                        if (val != null)
                            retVal.Name = (System.String)val;
                    }

                    else if (((object)"handler").Equals((object)r.Value))
                    {
                        r.Read();
                        var val = context.JsonContext.ReadElementUtil(r, typeof(System.String), new JsonSerializationContext("handler", context.JsonContext, retVal, context));
                        if (val != null)
                            retVal.Handler = (System.String)val;
                    }

                    else if (((object)"$type").Equals((object)r.Value))
                    {
                        // ReadAsString moves onto the $type value and returns it as a string; the
                        // binder resolves it, using the fixed assembly name as the place to look.
                        Type binderType = m_binder.BindToType("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString());
                        // A $type naming SecurityPolicy itself changes nothing, and reading
                        // continues.
                        if (binderType != typeof(ObveLor.Core.Model.Security.SecurityPolicy))
                        {
                            // For another type, that type's formatter reads the rest of the object
                            // from this reader. CopyObjectData is then called on its result with
                            // the partly filled retVal, and that result replaces retVal as the
                            // return value. Any properties after $type are therefore read by the
                            // other formatter, not by this loop.
                            polymoprhDereference = (SecurityPolicy)context.JsonContext.GetFormatter(binderType).Deserialize(r, binderType, context);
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
            // Reached after the matching EndObject, or if the reader runs out of tokens first.
            return retVal;
        }

        /// <summary>	
        /// Gets a simple (non-structural) value from the specified object	
        /// </summary>		
        /// <param name="o">The object to get the simple value from</param>		
        /// <returns>Returns the value</returns>
        public object FromSimpleValue(object o)
        {
            String value = null;

            // Null input gives null rather than a policy with no name.
            if (o == null) return null;
            try
            {
                // Any object is accepted through its ToString; if ToString throws, the exception
                // is logged and null is returned.
                value = o.ToString();

            }
            catch (Exception e) {
                m_tracer.TraceError("Casting Error: {0}", e);
                return null;
            }


            // Only Name is set: for the input "x", the result is a new SecurityPolicy named "x"
            // with no Key and every other property at its default.
            SecurityPolicy retVal = new SecurityPolicy();

            retVal.Name = value;
            return retVal;

        }

        /// <summary>	
        /// Gets the specified simple value	
        /// </summary>	
        /// <param name="o">The object to get the simple value from</param>	
        /// <returns>Returns the value</returns>
        public object GetSimpleValue(object o)
        {
            // Null input gives null before any cast is tried.
            if (o == null) return null;
            SecurityPolicy source = null;

            try
            {
                // A non-policy object makes this cast throw; the exception is logged and null is
                // returned instead.
                source = (SecurityPolicy)o;

            }
            catch (Exception e) {
                m_tracer.TraceError("Casting Error: {0}", e);
                return null;
            }

            // The simple form is the Name alone, mirroring FromSimpleValue: a policy named "x"
            // gives "x", and passing that back to FromSimpleValue yields a new policy with only
            // that name.
            return (object)source.Name;


        }
    }

}
