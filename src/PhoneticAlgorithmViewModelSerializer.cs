/*
 * Converts PhoneticAlgorithm objects to and from the view-model JSON form through the
 * IJsonViewModelTypeFormatter contract. Serialize writes each requested, non-null property through
 * the shared JsonContext helpers, and Deserialize reads properties back one at a time into a new
 * instance. Both methods depend on the JsonSerializationContext passed in. Its ShouldSerialize
 * decides which properties are written. Its JsonContext supplies the element read and write
 * utilities, and it also finds the formatter that takes over when a $type hint names another type.
 * The binder field resolves that $type hint to a CLR type.
 */
using ObveLor.Core.Applets.ViewModel;
using ObveLor.Core.Applets.ViewModel.Json;
using ObveLor.Core.Diagnostics;
using ObveLor.Core.Model.Collection;
using ObveLor.Core.Model.Constants;
using ObveLor.Core.Model.DataTypes;
using ObveLor.Core.Model.Interfaces;
using ObveLor.Core.Model.Serialization;
using ObveLor.Core.Services;
using Newtonsoft.Json;
using System;
using System.Xml.Serialization;
using ObveLor.Core.Applets.ViewModel.Json.Serializers;
using System.Linq;
using ObveLor.Core.Model.Roles;
using ObveLor.Core.Model.Security;
using ObveLor.Core.Model.Entities;

namespace ObveLor.Core.Model.Json.Formatter
{
    /// <summary>
    /// Phonetic algorithm viewer model serializer
    /// </summary>
    public class PhoneticAlgorithmViewModelSerializer : IJsonViewModelTypeFormatter
    {
        /// <summary>
        /// Gets the type this dispatcher handles
        /// </summary>
        public Type HandlesType
        {
            get
            {
                // Deserialize compares a bound $type against this same type to decide whether to
                // keep reading itself or to hand the reader to another formatter.
                return typeof(PhoneticAlgorithm);
            }
        }



        /// <summary>
        /// Model binder
        /// </summary>
        private Serialization.ModelSerializationBinder m_binder = new ModelSerializationBinder();

        /// <summary>
        /// Represents the tracer for this class
        /// </summary>
        private readonly Tracer m_tracer = Tracer.GetTracer(typeof(PhoneticAlgorithmViewModelSerializer));
        /// <summary>
        /// Serializes the specified object
        /// </summary>
        public void Serialize(JsonWriter w, IdentifiedData o, JsonSerializationContext context)
        {
            // Null input fails before the cast, so the ArgumentException below is thrown only when
            // the object has the wrong runtime type.
            if (o == null)
                throw new ArgumentNullException(nameof(o));
            PhoneticAlgorithm dataInstance = null;
            JsonSerializationContext dataContext = null;
            try
            {
                // This is a direct cast, not an as-cast, so an object of another type throws
                // InvalidCastException here. That exception is traced and replaced by an
                // ArgumentException naming the actual and expected types.
                dataInstance = (PhoneticAlgorithm)o;
            }
            catch (Exception ex)
            {
                this.m_tracer.TraceError("Casting Error: {0}", ex);
                throw new ArgumentException(string.Format("Invalid type {0} provided, expected {1}", o.GetType(), typeof(PhoneticAlgorithm)));
            }
            bool estimateSize = false;            // Serialize name
            // Each property below follows the same pattern. It is written only when
            // ShouldSerialize accepts its JSON name, and a null reference or an empty nullable
            // writes nothing, not a JSON null, so the property simply doesn't appear. Only
            // property entries go to w, and this method never writes a start or end object token.
            if (context.ShouldSerialize(@"name"))
            {
                if (dataInstance.Name == null)
                {
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, @"name", dataInstance.Name, context, false);
                }
            }
            // Serialize handler
            if (context.ShouldSerialize(@"handler"))
            {
                if (dataInstance.Handler == null)
                {
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, @"handler", dataInstance.Handler, context, false);
                }
            }
            // Serialize updatedTime
            if (context.ShouldSerialize(@"updatedTime"))
            {
                // updatedTime, creationTime and obsoletionTime are written from the string ...Xml
                // properties. The ...Model names carry the DateTimeOffset values instead.
                if (dataInstance.UpdatedTimeXml == null)
                {
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, @"updatedTime", dataInstance.UpdatedTimeXml, context, false);
                }
            }
            // Serialize updatedBy
            if (context.ShouldSerialize(@"updatedBy"))
            {
                // Users are written as keys only, under updatedBy, createdBy and obsoletedBy. The
                // full createdByModel and obsoletedByModel objects that Deserialize accepts are
                // never written by this method.
                if (!dataInstance.UpdatedByKey.HasValue)
                {
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, @"updatedBy", dataInstance.UpdatedByKey, context, false);
                }
            }
            // Serialize creationTimeModel
            if (context.ShouldSerialize(@"creationTimeModel"))
            {
                // creationTimeModel has no null check because Deserialize reads CreationTime back
                // as a non-nullable DateTimeOffset, so it is written whenever requested. The
                // string form then follows as creationTime, and a reader may receive both forms of
                // the same moment.
                context.JsonContext.WritePropertyUtil(w, @"creationTimeModel", dataInstance.CreationTime, context, false);
            }
            // Serialize creationTime
            if (context.ShouldSerialize(@"creationTime"))
            {
                if (dataInstance.CreationTimeXml == null)
                {
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, @"creationTime", dataInstance.CreationTimeXml, context, false);
                }
            }
            // Serialize obsoletionTimeModel
            if (context.ShouldSerialize(@"obsoletionTimeModel"))
            {
                if (!dataInstance.ObsoletionTime.HasValue)
                {
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, @"obsoletionTimeModel", dataInstance.ObsoletionTime, context, false);
                }
            }
            // Serialize obsoletionTime
            if (context.ShouldSerialize(@"obsoletionTime"))
            {
                if (dataInstance.ObsoletionTimeXml == null)
                {
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, @"obsoletionTime", dataInstance.ObsoletionTimeXml, context, false);
                }
            }
            // Serialize createdBy
            if (context.ShouldSerialize(@"createdBy"))
            {
                if (!dataInstance.CreatedByKey.HasValue)
                {
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, @"createdBy", dataInstance.CreatedByKey, context, false);
                }
            }
            // Serialize obsoletedBy
            if (context.ShouldSerialize(@"obsoletedBy"))
            {
                if (!dataInstance.ObsoletedByKey.HasValue)
                {
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, @"obsoletedBy", dataInstance.ObsoletedByKey, context, false);
                }
            }
            // Serialize id
            if (context.ShouldSerialize(@"id"))
            {
                // The key is written last under the name id, and Deserialize reads that same name
                // back into Key.
                if (!dataInstance.Key.HasValue)
                {
                }
                else
                {
                    context.JsonContext.WritePropertyUtil(w, @"id", dataInstance.Key, context, false);
                }
            }
            if (estimateSize && dataInstance.LoadState != Model.LoadState.New && dataInstance.Key.HasValue)
            {
                (ApplicationServiceContext.Current.GetService(typeof(IDataCachingService)) 
                        as IDataCachingService)?.Add(dataInstance);
            }
        }

        /// <summary>
        /// Deserialize the specified json object
        /// </summary>
        public object Deserialize(JsonReader r, Type asType, JsonSerializationContext context)
        {
            // Work starts from a blank instance. Any property absent from the JSON, or read as
            // null, keeps whatever value the PhoneticAlgorithm constructor gives it.
            var retVal = new PhoneticAlgorithm();
            // depth is the level at which this object's own EndObject token will appear. If the
            // method is called on the StartObject token at Depth 0, depth stays 0. If it is called
            // mid-object, for example on a $type value at Depth 1 handed over by another
            // formatter, depth drops to 0. Either way, the same closing token ends the loop.
            var depth = r.Depth;
            if (r.TokenType != JsonToken.StartObject)
                depth -= 1;

            // Each pass expects a PropertyName token. The value after it is consumed inside the
            // matching branch, by ReadElementUtil for known names or by Skip for unknown ones. The
            // next Read then lands on the following property or on the closing brace.
            while (r.Read())
            {
                // Any other token throws a JsonSerializationException, meaning the reader is out
                // of step. That includes an EndObject at a different depth from this object's own.
                if (r.TokenType == JsonToken.PropertyName)
                {
                    // Names are matched with string.Equals against r.Value, which is
                    // case-sensitive. A property spelled ID or Name falls through to Skip and is
                    // ignored.
                    if (((string)"id").Equals(r.Value))
                    {
                        // This Read moves from the property name onto its value, which
                        // ReadElementUtil reads as a nullable Guid. The child context records the
                        // property name and passes retVal as the owner. Every branch below uses
                        // the same two steps with its own target type.
                        r.Read();
                        var deserializedData = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("id", context.JsonContext, retVal, context));
                        // A null result leaves Key unset instead of overwriting it with null. The
                        // same guard protects every property below.
                        if (deserializedData != null)
                            (retVal as IdentifiedData).Key = (System.Guid?)deserializedData;
                    }
                    else if (((string)"obsoletedBy").Equals(r.Value))
                    {
                        r.Read();
                        var deserializedData = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("obsoletedBy", context.JsonContext, retVal, context));
                        if (deserializedData != null)
                            (retVal as BaseEntityData).ObsoletedByKey = (System.Guid?)deserializedData;
                    }
                    else if (((string)"createdBy").Equals(r.Value))
                    {
                        r.Read();
                        var deserializedData = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("createdBy", context.JsonContext, retVal, context));
                        if (deserializedData != null)
                            (retVal as BaseEntityData).CreatedByKey = (System.Guid?)deserializedData;
                    }
                    else if (((string)"obsoletedByModel").Equals(r.Value))
                    {
                        r.Read();
                        // The full SecurityUser object is read into ObsoletedBy. It is set
                        // separately from the ObsoletedByKey read by the obsoletedBy branch.
                        var deserializedData = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Security.SecurityUser), new JsonSerializationContext("obsoletedByModel", context.JsonContext, retVal, context));
                        if (deserializedData != null)
                            (retVal as BaseEntityData).ObsoletedBy = (ObveLor.Core.Model.Security.SecurityUser)deserializedData;
                    }
                    else if (((string)"createdByModel").Equals(r.Value))
                    {
                        r.Read();
                        var deserializedData = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Security.SecurityUser), new JsonSerializationContext("createdByModel", context.JsonContext, retVal, context));
                        if (deserializedData != null)
                            (retVal as BaseEntityData).CreatedBy = (ObveLor.Core.Model.Security.SecurityUser)deserializedData;
                    }
                    else if (((string)"obsoletionTime").Equals(r.Value))
                    {
                        r.Read();
                        var deserializedData = context.JsonContext.ReadElementUtil(r, typeof(String), new JsonSerializationContext("obsoletionTime", context.JsonContext, retVal, context));
                        if (deserializedData != null)
                            (retVal as BaseEntityData).ObsoletionTimeXml = (System.String)deserializedData;
                    }
                    else if (((string)"obsoletionTimeModel").Equals(r.Value))
                    {
                        r.Read();
                        // The DateTimeOffset form is read under obsoletionTimeModel, matching the
                        // name Serialize writes it under.
                        var deserializedData = context.JsonContext.ReadElementUtil(r, typeof(System.DateTimeOffset?), new JsonSerializationContext("obsoletionTimeModel", context.JsonContext, retVal, context));
                        if (deserializedData != null)
                            (retVal as BaseEntityData).ObsoletionTime = (System.DateTimeOffset?)deserializedData;
                    }
                    else if (((string)"creationTime").Equals(r.Value))
                    {
                        r.Read();
                        var deserializedData = context.JsonContext.ReadElementUtil(r, typeof(String), new JsonSerializationContext("creationTime", context.JsonContext, retVal, context));
                        if (deserializedData != null)
                            (retVal as BaseEntityData).CreationTimeXml = (System.String)deserializedData;
                    }
                    else if (((string)"creationTimeModel").Equals(r.Value))
                    {
                        r.Read();
                        // CreationTime is read as a non-nullable DateTimeOffset, matching the
                        // unconditional write in Serialize.
                        var deserializedData = context.JsonContext.ReadElementUtil(r, typeof(System.DateTimeOffset), new JsonSerializationContext("creationTimeModel", context.JsonContext, retVal, context));
                        if (deserializedData != null)
                            (retVal as BaseEntityData).CreationTime = (System.DateTimeOffset)deserializedData;
                    }
                    else if (((string)"updatedBy").Equals(r.Value))
                    {
                        r.Read();
                        var deserializedData = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("updatedBy", context.JsonContext, retVal, context));
                        if (deserializedData != null)
                            (retVal as NonVersionedEntityData).UpdatedByKey = (System.Guid?)deserializedData;
                    }
                    else if (((string)"updatedTime").Equals(r.Value))
                    {
                        r.Read();
                        var deserializedData = context.JsonContext.ReadElementUtil(r, typeof(String), new JsonSerializationContext("updatedTime", context.JsonContext, retVal, context));
                        if (deserializedData != null)
                            (retVal as NonVersionedEntityData).UpdatedTimeXml = (System.String)deserializedData;
                    }
                    else if (((string)"handler").Equals(r.Value))
                    {
                        r.Read();
                        var deserializedData = context.JsonContext.ReadElementUtil(r, typeof(System.String), new JsonSerializationContext("handler", context.JsonContext, retVal, context));
                        if (deserializedData != null)
                            (retVal as Model.DataTypes.PhoneticAlgorithm).Handler = (System.String)deserializedData;
                    }
                    else if (((string)"name").Equals(r.Value))
                    {
                        r.Read();
                        var deserializedData = context.JsonContext.ReadElementUtil(r, typeof(System.String), new JsonSerializationContext("name", context.JsonContext, retVal, context));
                        if (deserializedData != null)
                            (retVal as Model.DataTypes.PhoneticAlgorithm).Name = (System.String)deserializedData;
                    }

                    else if (((string)"$type").Equals(r.Value))
                    {
                        // ReadAsString advances onto the $type value, and the binder maps that
                        // name, within the model assembly named here, to a type.
                        Type explicitType = m_binder.BindToType("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString());
                        // When the hint names PhoneticAlgorithm itself, nothing happens and
                        // reading continues in this loop.
                        if (explicitType != typeof(Model.DataTypes.PhoneticAlgorithm))
                        {
                            // Otherwise the formatter for the named type takes over the same
                            // reader mid-object and reads the remaining properties up to the
                            // closing brace. Its result must be a PhoneticAlgorithm, or this cast
                            // throws.
                            var retVal2 = (Model.DataTypes.PhoneticAlgorithm)context.JsonContext.GetFormatter(explicitType).Deserialize(r, explicitType, context);
                            // Properties read before $type exist only in retVal, so the partly
                            // filled retVal is passed to CopyObjectData on the new instance. The
                            // new instance is returned and retVal is dropped.
                            retVal2.CopyObjectData(retVal, true);
                            return retVal2;
                        }
                    }
                    else r.Skip();
                }
                else if (r.TokenType == JsonToken.EndObject && r.Depth == depth)
                    return retVal;
                else
                    throw new JsonSerializationException("JSON in invalid state");
            }

            // This line is reached only if the reader runs out of tokens before this object's
            // EndObject. The partly filled instance is returned without error.
            return retVal;
        }

        /// <summary>
        /// Convert from a simple value to a complex value
        /// </summary>
        public object FromSimpleValue(Object o)
        {
            // Returns null for every input, so this formatter gives PhoneticAlgorithm no complex
            // value built from a simple one.
            return null; 
        }

        /// <summary>
        /// Get a simple value from the specified object
        /// </summary>
        public object GetSimpleValue(Object o)
        {
            // Returns null for every input, so this formatter gives PhoneticAlgorithm no
            // simple-value form.
            return null; 
        }

    }
}
