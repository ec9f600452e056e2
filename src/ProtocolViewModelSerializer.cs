/*
 * Converts Protocol objects to and from the JSON view-model form. Serialize casts the given
 * IdentifiedData to Protocol and writes each property the context asks for through the context's
 * WritePropertyUtil, leaving out null values. Deserialize walks the reader through one JSON object
 * and reads each known property with ReadElementUtil into a new Protocol. It skips unknown
 * properties. A "$type" naming another type hands the rest of the object to that type's formatter.
 * FromSimpleValue and GetSimpleValue return null for every input.
 */
using Newtonsoft.Json;
using ObveLor.Core.Applets.ViewModel.Json;
using ObveLor.Core.Diagnostics;
using ObveLor.Core.Model.Acts;
using ObveLor.Core.Model.Serialization;
using ObveLor.Core.Services;
using System;
namespace ObveLor.Core.Model.Json.Formatter {
    /// <summary>
    /// HandlesType reports Protocol as the type this formatter reads and writes; other types named
    /// by "$type" are passed to their own formatter in Deserialize.
    /// </summary>
    public class ProtocolViewModelSerializer : IJsonViewModelTypeFormatter {
        /// <summary>
        /// Used only in Deserialize, to turn a "$type" string into a Type.
        /// </summary>
        private ModelSerializationBinder m_binder = new ModelSerializationBinder();
        /// <summary>
        /// Records the full text of a failed cast in Serialize before the ArgumentException is
        /// thrown.
        /// </summary>
        private Tracer m_tracer = Tracer.GetTracer(typeof(ProtocolViewModelSerializer));
        public Type HandlesType {
            get {
                return typeof(ObveLor.Core.Model.Acts.Protocol);
            }
        }
        /// <summary>
        /// Throws ArgumentNullException for a null object and ArgumentException for any object that
        /// is not a Protocol. Each property is written only when the context selects it and the
        /// value is not null, so omitted fields are absent from the output rather than written as
        /// null.
        /// </summary>
        public void Serialize(JsonWriter w, IdentifiedData o, JsonSerializationContext context) {
            if (o == null)
                throw new System.ArgumentNullException(nameof(o));
            ObveLor.Core.Model.Acts.Protocol obj = null;
            bool cacheTime = false;
            try {
                // An InvalidCastException is caught, logged with its full text, and replaced by an
                // ArgumentException that names the actual and expected types.
                obj = (ObveLor.Core.Model.Acts.Protocol)o;
            }
            catch (Exception e) {
                this.m_tracer.TraceError("Casting Error: {0}", e.ToString());
                throw new ArgumentException(String.Format("Invalid type {0} provided, expected {1}", o.GetType(), typeof(ObveLor.Core.Model.Acts.Protocol)));
            }
            if (context.ShouldSerialize("name") && obj.Name != null) {
                context.JsonContext.WritePropertyUtil(w, "name", obj.Name, context);
            }
            if (context.ShouldSerialize("handlerClass") && obj.HandlerClassName != null) {
                context.JsonContext.WritePropertyUtil(w, "handlerClass", obj.HandlerClassName, context);
            }
            if (context.ShouldSerialize("oid") && obj.Oid != null) {
                context.JsonContext.WritePropertyUtil(w, "oid", obj.Oid, context);
            }
            // There is no null test here, because Deserialize reads CreationTime back as a
            // non-nullable DateTimeOffset; whenever the context selects it, it is written.
            if (context.ShouldSerialize("creationTimeModel")) {
                context.JsonContext.WritePropertyUtil(w, "creationTimeModel", obj.CreationTime, context);
            }
            // Each timestamp has two names: the "...Model" name carries the typed value and the
            // plain name carries the string form. Both are written when both are selected.
            if (context.ShouldSerialize("creationTime") && obj.CreationTimeXml != null) {
                context.JsonContext.WritePropertyUtil(w, "creationTime", obj.CreationTimeXml, context);
            }
            if (context.ShouldSerialize("obsoletionTimeModel") && obj.ObsoletionTime != null) {
                context.JsonContext.WritePropertyUtil(w, "obsoletionTimeModel", obj.ObsoletionTime, context);
            }
            if (context.ShouldSerialize("obsoletionTime") && obj.ObsoletionTimeXml != null) {
                context.JsonContext.WritePropertyUtil(w, "obsoletionTime", obj.ObsoletionTimeXml, context);
            }
            if (context.ShouldSerialize("createdBy") && obj.CreatedByKey != null) {
                context.JsonContext.WritePropertyUtil(w, "createdBy", obj.CreatedByKey, context);
            }
            if (context.ShouldSerialize("obsoletedBy") && obj.ObsoletedByKey != null) {
                context.JsonContext.WritePropertyUtil(w, "obsoletedBy", obj.ObsoletedByKey, context);
            }
            if (context.ShouldSerialize("id") && obj.Key != null) {
                context.JsonContext.WritePropertyUtil(w, "id", obj.Key, context);
            }
            if (cacheTime && obj.LoadState != LoadState.New && obj.Key.HasValue) {
                ((IDataCachingService)ApplicationServiceContext.Current.GetService(typeof(IDataCachingService)))?.Add(obj);
            }
        }
        /// <summary>
        /// Returns a Protocol, or a different object from another formatter when "$type" names a
        /// type other than Protocol. The reader may start on the object's StartObject or already
        /// inside the object.
        /// </summary>
        public object Deserialize(JsonReader r, Type asType, JsonSerializationContext context) {
            ObveLor.Core.Model.Acts.Protocol retVal = new ObveLor.Core.Model.Acts.Protocol();
            // d is the depth of the closing brace that ends this object. Starting on StartObject
            // at depth 0, d stays 0. Starting on a property name at depth 1, the decrement below
            // also gives 0.
            int d = r.Depth;
            if (r.TokenType != JsonToken.StartObject) {
                d--;
            }
            // Each token at this level must be a property name or this object's closing brace. The
            // branches rely on leaving the reader at the end of each value, so the next Read lands
            // on the next property.
            while (r.Read()) {
                if (r.TokenType == JsonToken.PropertyName) {
                    if ("id".Equals(r.Value)) {
                        // Moves the reader from the property name onto its value before
                        // ReadElementUtil reads it. The new context carries the property name, the
                        // Protocol being built and the outer context.
                        r.Read();
                        object tok = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>), new JsonSerializationContext("id", context.JsonContext, retVal, context));
                        // A null result leaves the property at its default, so an explicit JSON
                        // null and a missing property give the same object.
                        if (tok != null) {
                            (retVal as IdentifiedData).Key = ((System.Nullable<System.Guid>)tok);
                        }
                    }
                    else if ("obsoletedBy".Equals(r.Value)) {
                        r.Read();
                        object tok = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>), new JsonSerializationContext("obsoletedBy", context.JsonContext, retVal, context));
                        if (tok != null) {
                            (retVal as BaseEntityData).ObsoletedByKey = ((System.Nullable<System.Guid>)tok);
                        }
                    }
                    else if ("createdBy".Equals(r.Value)) {
                        r.Read();
                        object tok = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>), new JsonSerializationContext("createdBy", context.JsonContext, retVal, context));
                        if (tok != null) {
                            (retVal as BaseEntityData).CreatedByKey = ((System.Nullable<System.Guid>)tok);
                        }
                    }
                    else if ("obsoletedByModel".Equals(r.Value)) {
                        r.Read();
                        // The "...ByModel" names carry a whole SecurityUser object. Serialize
                        // never writes them, so they are only read when present in the input.
                        object tok = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Security.SecurityUser), new JsonSerializationContext("obsoletedByModel", context.JsonContext, retVal, context));
                        if (tok != null) {
                            (retVal as BaseEntityData).ObsoletedBy = ((ObveLor.Core.Model.Security.SecurityUser)tok);
                        }
                    }
                    else if ("createdByModel".Equals(r.Value)) {
                        r.Read();
                        object tok = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Security.SecurityUser), new JsonSerializationContext("createdByModel", context.JsonContext, retVal, context));
                        if (tok != null) {
                            (retVal as BaseEntityData).CreatedBy = ((ObveLor.Core.Model.Security.SecurityUser)tok);
                        }
                    }
                    else if ("obsoletionTime".Equals(r.Value)) {
                        r.Read();
                        object tok = context.JsonContext.ReadElementUtil(r, typeof(System.String), new JsonSerializationContext("obsoletionTime", context.JsonContext, retVal, context));
                        if (tok != null) {
                            (retVal as BaseEntityData).ObsoletionTimeXml = ((System.String)tok);
                        }
                    }
                    else if ("obsoletionTimeModel".Equals(r.Value)) {
                        r.Read();
                        object tok = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.DateTimeOffset>), new JsonSerializationContext("obsoletionTimeModel", context.JsonContext, retVal, context));
                        if (tok != null) {
                            (retVal as BaseEntityData).ObsoletionTime = ((System.Nullable<System.DateTimeOffset>)tok);
                        }
                    }
                    else if ("creationTime".Equals(r.Value)) {
                        r.Read();
                        object tok = context.JsonContext.ReadElementUtil(r, typeof(System.String), new JsonSerializationContext("creationTime", context.JsonContext, retVal, context));
                        if (tok != null) {
                            (retVal as BaseEntityData).CreationTimeXml = ((System.String)tok);
                        }
                    }
                    else if ("creationTimeModel".Equals(r.Value)) {
                        r.Read();
                        // Read as a non-nullable DateTimeOffset, matching Serialize, which writes
                        // this value without a null test.
                        object tok = context.JsonContext.ReadElementUtil(r, typeof(System.DateTimeOffset), new JsonSerializationContext("creationTimeModel", context.JsonContext, retVal, context));
                        if (tok != null) {
                            (retVal as BaseEntityData).CreationTime = ((System.DateTimeOffset)tok);
                        }
                    }
                    else if ("oid".Equals(r.Value)) {
                        r.Read();
                        object tok = context.JsonContext.ReadElementUtil(r, typeof(System.String), new JsonSerializationContext("oid", context.JsonContext, retVal, context));
                        if (tok != null) {
                            (retVal as ObveLor.Core.Model.Acts.Protocol).Oid = ((System.String)tok);
                        }
                    }
                    else if ("handlerClass".Equals(r.Value)) {
                        r.Read();
                        object tok = context.JsonContext.ReadElementUtil(r, typeof(System.String), new JsonSerializationContext("handlerClass", context.JsonContext, retVal, context));
                        if (tok != null) {
                            (retVal as ObveLor.Core.Model.Acts.Protocol).HandlerClassName = ((System.String)tok);
                        }
                    }
                    else if ("name".Equals(r.Value)) {
                        r.Read();
                        object tok = context.JsonContext.ReadElementUtil(r, typeof(System.String), new JsonSerializationContext("name", context.JsonContext, retVal, context));
                        if (tok != null) {
                            (retVal as ObveLor.Core.Model.Acts.Protocol).Name = ((System.String)tok);
                        }
                    }
                    else if ("$type".Equals(r.Value)) {
                        // ReadAsString advances the reader onto the type name. The binder resolves
                        // that name against a fixed assembly name. When it resolves to Protocol,
                        // reading simply continues in this loop.
                        Type ot = m_binder.BindToType("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString());
                        if (ot != typeof(ObveLor.Core.Model.Acts.Protocol)) {
                            // The subtype's formatter continues from the middle of the same
                            // object, which is the case the depth adjustment at the start of
                            // Deserialize covers. retVal, holding the properties read before
                            // "$type", is then passed to CopyObjectData on the returned object.
                            ObveLor.Core.Model.Acts.Protocol rretVal = (ObveLor.Core.Model.Acts.Protocol)context.JsonContext.GetFormatter(ot).Deserialize(r, ot, context);
                            rretVal.CopyObjectData(retVal, true);
                            return rretVal;
                        }
                    }
                    else {
                        // Skip consumes the whole value of an unknown property, including any
                        // nested objects or arrays, so the loop stays aligned on property names.
                        r.Skip();
                    }
                }
                else if (r.TokenType == JsonToken.EndObject && r.Depth == d) {
                    // Only the brace at depth d ends this object. Any other token that is not a
                    // property name falls through to the exception below.
                    return retVal;
                }
                else {
                    // Reached when a branch did not consume its value fully, or when the input is
                    // not an object of name/value pairs.
                    throw new JsonSerializationException("JSON in invalid state");
                }
            }
            // Reached when the input ends before the closing brace; the partly filled object is
            // returned without an error.
            return retVal;
        }
        /// <summary>
        /// Returns null for every input.
        /// </summary>
        public object FromSimpleValue(object o) {
            return null;
        }
        /// <summary>
        /// Returns null for every input.
        /// </summary>
        public object GetSimpleValue(object o) {
            return null;
        }
    }
}
