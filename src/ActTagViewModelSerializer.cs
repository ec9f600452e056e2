/*
 * Converts ActTag model objects to and from JSON view-model form, and to and from a bare string.
 * Serialize writes the tag's key, value, source key, creation and obsoletion times, creator keys
 * and id as named properties. Each property is written only when the context's ShouldSerialize
 * allows it and, for all but creationTimeModel, only when it is non-null. Deserialize walks the
 * tokens of one object, matches each property name to an ActTag member and reads the value through
 * the shared JsonContext. When a $type property names a different type, Deserialize hands off to
 * that type's formatter. FromSimpleValue and GetSimpleValue map a tag to and from its Value alone,
 * and one binder and one tracer per instance serve all these methods.
 */
using System;
using ObveLor.Core.Model;
using ObveLor.Core.Applets.ViewModel;

using ObveLor.Core.Diagnostics;
using ObveLor.Core.Applets.ViewModel.Json;
using ObveLor.Core.Model.Serialization;
using Newtonsoft.Json;

namespace ObveLor.Core.Model.Json.Formatter
{
    /// <summary>
    /// Formatter for ActTag in which each JSON property name maps to one member. Each time has two
    /// names: the one with the Model suffix carries the DateTimeOffset, and the one without it
    /// carries the XML text form.
    /// </summary>
    public class ActTagViewModelSerializer : IJsonViewModelTypeFormatter
    {
        /// <summary>
        /// The type reported here is ActTag, the only type Serialize accepts without a cast error
        /// and the type Deserialize builds unless $type redirects.
        /// </summary>
        public Type HandlesType
        {
            get
            {
                return typeof(ObveLor.Core.Model.DataTypes.ActTag);
            }
        }

        /// <summary>
        /// Writes ActTag members as properties into whatever object w is currently inside. No
        /// StartObject or EndObject is written here, so the caller must frame the object. Throws
        /// ArgumentNullException for a null o and ArgumentException when o is not an ActTag.
        /// </summary>
        public void Serialize(JsonWriter w, IdentifiedData o, JsonSerializationContext context)
        {

            if (o == null)
                throw new ArgumentNullException(nameof(o));

            ObveLor.Core.Model.DataTypes.ActTag entity = null;
            // sourceContext supplies WritePropertyUtil, which does the actual writing of every
            // property below.
            var sourceContext = context.JsonContext;

            try
            {
                // A failed cast throws InvalidCastException, which is traced and then rethrown as
                // ArgumentException naming the actual and expected types.
                entity = (ObveLor.Core.Model.DataTypes.ActTag)o;
            }
            catch (Exception e)
            {
                m_tracer.TraceError($"Casting Error: {e}");
                throw new ArgumentException($"Invalid type {o.GetType()} provided, expected {typeof(ObveLor.Core.Model.DataTypes.ActTag)}");
            }


            // Every property passes the same two gates: the context's ShouldSerialize for its JSON
            // name, then a null check. A tag with no TagKey therefore writes no key even when key
            // is allowed. context is cast to SerializationContext at each use, and a context of
            // any other type makes that cast throw.
            if (((SerializationContext)context).ShouldSerialize("key"))
            {
                if (entity.TagKey != null)
                {
                    sourceContext.WritePropertyUtil(w, "key", entity.TagKey,
                        (SerializationContext)context, false);
                }
            }

            if (((SerializationContext)context).ShouldSerialize("value"))
            {
                if (entity.Value != null)
                {
                    sourceContext.WritePropertyUtil(w, "value", entity.Value,
                        (SerializationContext)context, false);
                }
            }

            if (((SerializationContext)context).ShouldSerialize("source"))
            {
                if (entity.SourceEntityKey != null)
                {
                    sourceContext.WritePropertyUtil(w, "source", entity.SourceEntityKey,
                        (SerializationContext)context, false);
                }
            }

            // creationTimeModel alone has no null check. Deserialize reads CreationTime back as a
            // non-nullable DateTimeOffset, and here it is written whenever ShouldSerialize allows
            // it.
            if (((SerializationContext)context).ShouldSerialize("creationTimeModel"))
            {
                sourceContext.WritePropertyUtil(w, "creationTimeModel", entity.CreationTime,
                    (SerializationContext)context, false);
            }

            // creationTime carries CreationTimeXml, the text form, so both time properties can be
            // emitted for the same tag.
            if (((SerializationContext)context).ShouldSerialize("creationTime"))
            {
                if (entity.CreationTimeXml != null)
                {
                    sourceContext.WritePropertyUtil(w, "creationTime", entity.CreationTimeXml,
                        (SerializationContext)context, false);
                }

            }

            // ObsoletionTime is written only when set, so a tag with no ObsoletionTime emits no
            // obsoletionTimeModel.
            if (((SerializationContext)context).ShouldSerialize("obsoletionTimeModel"))
            {
                if (entity.ObsoletionTime != null)
                {
                    sourceContext.WritePropertyUtil(w, "obsoletionTimeModel", entity.ObsoletionTime,
                        (SerializationContext)context, false);
                }
            }

            if (((SerializationContext)context).ShouldSerialize("obsoletionTime"))
            {
                if (entity.ObsoletionTimeXml != null)
                {
                    sourceContext.WritePropertyUtil(w, "obsoletionTime", entity.ObsoletionTimeXml,
                        (SerializationContext)context, false);
                }

            }

            // createdBy and obsoletedBy carry only the user keys; this method writes no user
            // objects.
            if (((SerializationContext)context).ShouldSerialize("createdBy"))
            {
                if (entity.CreatedByKey != null)
                {
                    sourceContext.WritePropertyUtil(w, "createdBy", entity.CreatedByKey,
                        (SerializationContext)context, false);
                }

            }

            if (((SerializationContext)context).ShouldSerialize("obsoletedBy"))
            {
                if (entity.ObsoletedByKey != null)
                {
                    sourceContext.WritePropertyUtil(w, "obsoletedBy", entity.ObsoletedByKey,
                        (SerializationContext)context, false);
                }

            }

            // The tag's Key goes out under the name id, which Deserialize reads back into Key.
            if (((SerializationContext)context).ShouldSerialize("id"))
            {
                if (entity.Key != null)
                {
                    sourceContext.WritePropertyUtil(w, "id", entity.Key,
                        (SerializationContext)context, false);
                }

            }


        }

        /// <summary>
        /// Resolves the $type text in Deserialize into a Type.
        /// </summary>
        private ModelSerializationBinder m_binder = new ModelSerializationBinder();

        /// <summary>
        /// Records the cast failures caught in Serialize, FromSimpleValue and GetSimpleValue.
        /// </summary>
        private Tracer m_tracer = Tracer.GetTracer(typeof(ActTagViewModelSerializer));
        /// <summary>
        /// Builds a new ActTag from the object at the reader's position and returns it when that
        /// object's closing brace is reached.
        /// </summary>
        public object Deserialize(JsonReader r, Type asType, JsonSerializationContext context)
        {
            ObveLor.Core.Model.DataTypes.ActTag retVal = new ObveLor.Core.Model.DataTypes.ActTag();

            // startDepth is the depth of the EndObject that closes this object. When r sits on
            // StartObject, that token's depth already matches the closing brace, so a StartObject
            // at depth 2 gives 2. When r has already moved past StartObject, for example onto the
            // first property name at depth 3, one is subtracted, which again gives 2.
            int startDepth = r.Depth;
            if (r.TokenType != JsonToken.StartObject)
                startDepth--;

            // Each pass expects a property name, and its branch reads that property's value,
            // leaving r on the value's last token so the next Read reaches the following property
            // or the closing brace. Any other token must be the EndObject at startDepth, which
            // returns retVal. Anything else, including an EndObject at another depth, throws
            // JsonSerializationException.
            while (r.Read())
            {
                if (r.TokenType == JsonToken.PropertyName)
                {
                    if ("id".Equals(r.Value))
                    {
                        // Moves from the property name onto its value before ReadElementUtil reads
                        // it; every branch below keeps this order.
                        r.Read();
                        // The read is given a child JsonSerializationContext chained to the
                        // current one, carrying the property name and retVal as the owning object.
                        var cpropRetVal =
                            context.JsonContext.ReadElementUtil(r, typeof(Guid?),
                            new JsonSerializationContext("id", context.JsonContext, retVal,
                            context));
                        // A null result leaves Key untouched, so a JSON null never clears a
                        // member; the same holds for every property below.
                        if (cpropRetVal != null)
                            retVal.Key = (Guid?)cpropRetVal;
                    }
                    else
                    {
                        if ("obsoletedBy".Equals(r.Value))
                        {
                            r.Read();
                            var cpropRetVal =
                                context.JsonContext.ReadElementUtil(r, typeof(Guid?),
                                new JsonSerializationContext("obsoletedBy", context.JsonContext, retVal,
                                context));
                            if (cpropRetVal != null)
                                retVal.ObsoletedByKey = (Guid?)cpropRetVal;
                        }
                        else
                        {
                            if ("createdBy".Equals(r.Value))
                            {
                                r.Read();
                                var cpropRetVal =
                                    context.JsonContext.ReadElementUtil(r, typeof(Guid?),
                                    new JsonSerializationContext("createdBy", context.JsonContext, retVal,
                                    context));
                                if (cpropRetVal != null)
                                    retVal.CreatedByKey = (Guid?)cpropRetVal;
                            }
                            else
                            {
                                // obsoletedByModel, createdByModel and sourceModel are accepted
                                // here although Serialize never writes them. They fill the related
                                // object rather than its key.
                                if ("obsoletedByModel".Equals(r.Value))
                                {
                                    r.Read();
                                    var cpropRetVal =
                                        context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Security.SecurityUser),
                                        new JsonSerializationContext("obsoletedByModel", context.JsonContext, retVal,
                                        context));
                                    if (cpropRetVal != null)
                                        retVal.ObsoletedBy = (ObveLor.Core.Model.Security.SecurityUser)cpropRetVal;
                                }
                                else
                                {
                                    if ("createdByModel".Equals(r.Value))
                                    {
                                        r.Read();
                                        var cpropRetVal =
                                            context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Security.SecurityUser),
                                            new JsonSerializationContext("createdByModel", context.JsonContext, retVal,
                                            context));
                                        if (cpropRetVal != null)
                                            retVal.CreatedBy = (ObveLor.Core.Model.Security.SecurityUser)cpropRetVal;
                                    }
                                    else
                                    {
                                        // Time properties come in pairs: obsoletionTime fills the
                                        // XML string member, while obsoletionTimeModel fills
                                        // ObsoletionTime as a DateTimeOffset.
                                        if ("obsoletionTime".Equals(r.Value))
                                        {
                                            r.Read();
                                            var cpropRetVal =
                                                context.JsonContext.ReadElementUtil(r, typeof(string),
                                                new JsonSerializationContext("obsoletionTime", context.JsonContext, retVal,
                                                context));
                                            if (cpropRetVal != null)
                                                retVal.ObsoletionTimeXml = (string)cpropRetVal;
                                        }
                                        else
                                        {
                                            if ("obsoletionTimeModel".Equals(r.Value))
                                            {
                                                r.Read();
                                                var cpropRetVal =
                                                    context.JsonContext.ReadElementUtil(r, typeof(DateTimeOffset?),
                                                    new JsonSerializationContext("obsoletionTimeModel", context.JsonContext, retVal,
                                                    context));
                                                if (cpropRetVal != null)
                                                    retVal.ObsoletionTime = (DateTimeOffset?)cpropRetVal;
                                            }
                                            else
                                            {
                                                if ("creationTime".Equals(r.Value))
                                                {
                                                    r.Read();
                                                    var cpropRetVal =
                                                        context.JsonContext.ReadElementUtil(r, typeof(string),
                                                        new JsonSerializationContext("creationTime", context.JsonContext, retVal,
                                                        context));
                                                    if (cpropRetVal != null)
                                                        retVal.CreationTimeXml = (string)cpropRetVal;
                                                }
                                                else
                                                {
                                                    if ("creationTimeModel".Equals(r.Value))
                                                    {
                                                        r.Read();
                                                        // Read as a non-nullable DateTimeOffset, matching
                                                        // how Serialize writes CreationTime without a null
                                                        // check.
                                                        var cpropRetVal =
                                                            context.JsonContext.ReadElementUtil(r, typeof(DateTimeOffset),
                                                            new JsonSerializationContext("creationTimeModel", context.JsonContext, retVal,
                                                            context));
                                                        if (cpropRetVal != null)
                                                            retVal.CreationTime = (DateTimeOffset)cpropRetVal;
                                                    }
                                                    else
                                                    {
                                                        if ("sourceModel".Equals(r.Value))
                                                        {
                                                            r.Read();
                                                            var cpropRetVal =
                                                                context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Acts.Act),
                                                                new JsonSerializationContext("sourceModel", context.JsonContext, retVal,
                                                                context));
                                                            if (cpropRetVal != null)
                                                                retVal.SourceEntity = (ObveLor.Core.Model.Acts.Act)cpropRetVal;
                                                        }
                                                        else
                                                        {
                                                            // source fills only SourceEntityKey; the Act object
                                                            // itself comes from sourceModel.
                                                            if ("source".Equals(r.Value))
                                                            {
                                                                r.Read();
                                                                var cpropRetVal =
                                                                    context.JsonContext.ReadElementUtil(r, typeof(Guid?),
                                                                    new JsonSerializationContext("source", context.JsonContext, retVal,
                                                                    context));
                                                                if (cpropRetVal != null)
                                                                    retVal.SourceEntityKey = (Guid?)cpropRetVal;
                                                            }
                                                            else
                                                            {
                                                                if ("value".Equals(r.Value))
                                                                {
                                                                    r.Read();
                                                                    var cpropRetVal =
                                                                        context.JsonContext.ReadElementUtil(r, typeof(string),
                                                                        new JsonSerializationContext("value", context.JsonContext, retVal,
                                                                        context));
                                                                    if (cpropRetVal != null)
                                                                        retVal.Value = (string)cpropRetVal;
                                                                }
                                                                else
                                                                {
                                                                    // key maps to TagKey, not to Key; the tag's identity
                                                                    // arrives under id.
                                                                    if ("key".Equals(r.Value))
                                                                    {
                                                                        r.Read();
                                                                        var cpropRetVal =
                                                                            context.JsonContext.ReadElementUtil(r, typeof(string),
                                                                            new JsonSerializationContext("key", context.JsonContext, retVal,
                                                                            context));
                                                                        if (cpropRetVal != null)
                                                                            retVal.TagKey = (string)cpropRetVal;
                                                                    }
                                                                    else
                                                                    {
                                                                        if ("$type".Equals(r.Value))
                                                                        {
                                                                            // ReadAsString moves r onto the $type value and
                                                                            // returns it as text. The binder then resolves that
                                                                            // text against the fixed assembly name into a Type.
                                                                            var hint = m_binder.BindToType("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString());
                                                                            // When the hint is ActTag itself, nothing more
                                                                            // happens here. The value has already been consumed,
                                                                            // so the loop simply continues with the next
                                                                            // property.
                                                                            if (hint != typeof(ObveLor.Core.Model.DataTypes.ActTag))
                                                                            {
                                                                                // The formatter for the hinted type continues from
                                                                                // the current reader position, reading the remaining
                                                                                // properties and the closing brace. Its result must
                                                                                // be an ActTag, or this cast throws.
                                                                                ObveLor.Core.Model.DataTypes.ActTag tRetVal = (ObveLor.Core.Model.DataTypes.ActTag)context.JsonContext.GetFormatter(hint).Deserialize(r, hint, context);
                                                                                // retVal, which holds the properties read before
                                                                                // $type, is passed to CopyObjectData on the returned
                                                                                // object with true.
                                                                                tRetVal.CopyObjectData(retVal, true);
                                                                                return tRetVal;
                                                                            }

                                                                        }
                                                                        else
                                                                        {
                                                                            // Unknown property names are passed over. Skip on a
                                                                            // property name moves past its value and any nested
                                                                            // children, so an unrecognised object or array does
                                                                            // not leave the loop on a stray token.
                                                                            r.Skip();
                                                                        }

                                                                    }

                                                                }

                                                            }

                                                        }

                                                    }

                                                }

                                            }

                                        }

                                    }
                                }
                            }
                        }
                    }
                }
                else if ((r.TokenType == JsonToken.EndObject) && r.Depth == startDepth)
                    return retVal;
                else throw new JsonSerializationException("JSON in invalid state");

            }
            // Reached only when the reader runs out of tokens before the closing brace; the partly
            // filled tag is returned as it stands.
            return retVal;
        }


        /// <summary>
        /// From simple value
        /// </summary>
        public object FromSimpleValue(object o)
        {
            string simpleValue = null;
            // Null input yields null, not an empty tag.
            if (o == null)
                return null;
            try
            {
                // Any object is accepted through ToString. For example, the integer 42 yields a
                // tag whose Value is "42", with every other member as a newly constructed ActTag
                // leaves it.
                simpleValue = o.ToString();
            }
            catch (Exception e)
            {
                // A ToString that throws is traced and yields null instead of propagating.
                m_tracer.TraceError($"Casting Error: {e}");
                return null;
            }
            ObveLor.Core.Model.DataTypes.ActTag retVal = new ObveLor.Core.Model.DataTypes.ActTag();
            retVal.Value = simpleValue;
            return retVal;
        }


        /// <summary>
        /// Get simple value
        /// </summary>
        public object GetSimpleValue(object o)
        {
            // Null input yields null.
            if (o == null)
                return null;
            ObveLor.Core.Model.DataTypes.ActTag scn = null;
            try
            {
                // A non-ActTag makes this cast throw. The error is traced and null returned, so a
                // caller sees the same result as for a tag whose Value is null.
                scn = (ObveLor.Core.Model.DataTypes.ActTag)o;
            }
            catch (Exception e)
            {
                m_tracer.TraceError($"Casting Error: {e}");
                return null;
            }


            // Only Value is returned, and TagKey, Key and the times are dropped. Passing this
            // result to FromSimpleValue rebuilds a tag holding Value alone.
            return scn.Value;
        }

    }
}
