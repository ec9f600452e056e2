/*
 * Converts ApplicationEntity objects to and from JSON through Newtonsoft's streaming reader and
 * writer, and hands all per-property writing and reading to the shared JSON context carried by a
 * JsonSerializationContext. Serialize walks a fixed sequence of property names and asks the
 * context whether each should be emitted. For related objects or collections that are missing from
 * the entity, it may load them on demand, store them on the entity and then write them. Any such
 * load sets a flag, and at the end that flag pushes the enriched entity into the caching service.
 * Deserialize reads property tokens in any order until the object's own closing brace, and hands
 * off to another formatter when a "$type" property names a different type. Simple-value conversion
 * yields null in both directions.
 */
using Newtonsoft.Json;
using ObveLor.Core.Applets.ViewModel;
using ObveLor.Core.Applets.ViewModel.Json;
using ObveLor.Core.Diagnostics;
using ObveLor.Core.Model.Entities;
using ObveLor.Core.Model.Serialization;
using ObveLor.Core.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;

namespace ObveLor.Core.Model.Json.Formatter
{
    /// <summary>
    /// Formatter bound to a single handled type. Its fields hold no per-call state: the binder and
    /// the tracer are created once per instance, and everything a call needs lives in locals and in
    /// the JsonSerializationContext passed in.
    /// </summary>
    public class ApplicationEntityViewModelSerializer : IJsonViewModelTypeFormatter
    {

        /// <summary>
        /// Model binder
        /// </summary>
        private ModelSerializationBinder m_binder = new ModelSerializationBinder();

        /// <summary>
        /// Gets the tracer
        /// </summary>
        private Tracer m_tracer = Tracer.GetTracer(typeof(ApplicationEntityViewModelSerializer));

        #region IJsonViewModelTypeFormatter Members

        /// <summary>
        /// Gets the type that this formatter handles
        /// </summary>
        public Type HandlesType
        {
            get
            {
                // Returns exactly ApplicationEntity. When Deserialize meets a "$type" that binds
                // to some other type, it asks the JSON context for that type's formatter instead
                // of handling the object here.
                return typeof(ApplicationEntity);
            }
        }

        /// <summary>
        /// Serialize the object to the specified fomatter
        /// </summary>
        public void Serialize(JsonWriter w, IdentifiedData o, JsonSerializationContext context)
        {
            // Checked before the cast, so a null argument surfaces as ArgumentNullException and
            // never reaches the catch block below.
            if (o == null)
                throw new ArgumentNullException(nameof(o));

            // Cast
            ApplicationEntity data = null;
            // Becomes true as soon as any related object or collection has to be loaded during
            // this call. The cache step after the last property depends on it, so an entity that
            // already carried everything it needed is never re-cached here.
            bool forceTraverse = false;

            // An explicit cast accepts ApplicationEntity and its subclasses. Any other
            // IdentifiedData raises InvalidCastException, which the catch below handles.
            try
            {
                data = (ApplicationEntity)o;
            }
            catch (Exception ex)
            {
                // The original exception is only traced, not attached as the inner exception of
                // the one thrown next, so this trace line is the only record of the cast failure.
                this.m_tracer.TraceError("Casting Error: {0}", ex);
                // Callers see an ArgumentException that names both the actual runtime type and the
                // expected type. This happens before anything has been written to the writer.
                throw new ArgumentException(String.Format("Invalid type {0} provided, expected {1}", o.GetType(), typeof(ApplicationEntity)));
            }

            // Start property serialization
            if (context.ShouldSerialize("securityApplicationModel"))
            {
                // Pattern for every "...Model" reference property. An object already on the entity
                // is written as is. When it is null, ShouldForceLoad is asked with the property
                // name and the entity's own key. An entity without a Key, such as one not yet
                // stored, therefore never triggers a load, and the property is simply left out of
                // the output.
                if (data.SecurityApplication == null)
                {
                    // The force-load decision is keyed by this entity's Key, but the fetch on the
                    // next line uses the foreign key SecurityApplicationKey, which is a different
                    // value.
                    if (data.Key.HasValue && context.ShouldForceLoad("securityApplicationModel", data.Key.Value))
                    {
                        // LoadRelated is typed to the property's class, so the result can be
                        // assigned directly without a cast.
                        var context_item = context.JsonContext.LoadRelated<ObveLor.Core.Model.Security.SecurityApplication>(data.SecurityApplicationKey);
                        // When nothing comes back, RegisterMissTarget records the property name
                        // and entity key with the context, and no "securityApplicationModel"
                        // property is written at all.
                        if(context_item != null)
                        {
                            // The loaded object is stored back onto the entity before it is
                            // written. The entity stays populated after this call, and it is this
                            // enriched instance that the cache step at the end adds.
                            data.SecurityApplication = context_item;
                            forceTraverse = true;
                            context.JsonContext.WritePropertyUtil(w, "securityApplicationModel", data.SecurityApplication, context, false);
                        }
                        else
                            context.RegisterMissTarget("securityApplicationModel", data.Key.Value);
                    }
                }
                else
                    context.JsonContext.WritePropertyUtil(w, "securityApplicationModel", data.SecurityApplication, context, false);
            }
            // Key form of the same relation. It is written only when SecurityApplicationKey has a
            // value, so an absent key produces no property rather than a JSON null. The object
            // form and the key form are independent: either, both or neither may appear, depending
            // on ShouldSerialize.
            if (context.ShouldSerialize("securityApplication"))
            {

                if (!data.SecurityApplicationKey.HasValue)
                {
                }

                else
                    context.JsonContext.WritePropertyUtil(w, "securityApplication", data.SecurityApplicationKey, context, false);

            }
            // String properties are tested only against null. An empty string is still written,
            // and a null one is left out.
            if (context.ShouldSerialize("softwareName"))
            {

                if (data.SoftwareName == null)
                {
                }

                else
                    context.JsonContext.WritePropertyUtil(w, "softwareName", data.SoftwareName, context, false);

            }
            // Same null-only rule as softwareName. The property appears only when ShouldSerialize
            // allows it and the value is non-null.
            if (context.ShouldSerialize("vendorName"))
            {

                if (data.VendorName == null)
                {
                }

                else
                    context.JsonContext.WritePropertyUtil(w, "vendorName", data.VendorName, context, false);

            }
            // Same null-only rule for the version name string.
            if (context.ShouldSerialize("versionName"))
            {

                if (data.VersionName == null)
                {
                }

                else
                    context.JsonContext.WritePropertyUtil(w, "versionName", data.VersionName, context, false);

            }
            // Collection properties follow their own variant of the load-on-demand pattern,
            // starting here with addresses.
            if (context.ShouldSerialize("address"))
            {
                // A null list and an empty list are treated alike. An entity whose Addresses were
                // deliberately emptied can still be refilled from the store if ShouldForceLoad
                // says so. Unlike reference properties, collections are loaded by the entity's own
                // Key.
                if (data.Addresses == null || data.Addresses.Count == 0)
                {
                    if (data.Key.HasValue && context.ShouldForceLoad("address", data.Key.Value))
                    {
                        // The loaded sequence is copied into a new List so its Count can be
                        // checked and it can be assigned to Addresses. A load that returns 0 items
                        // registers a miss and writes nothing, so an empty "address": [] never
                        // appears through this path.
                        var context_item = new List<EntityAddress>(context.JsonContext.LoadCollection<EntityAddress>(data.Key.Value));
                        if(context_item.Count > 0)
                        {
                            // Replaces the entity's list reference with the freshly loaded one,
                            // which later code and the cache then see.
                            data.Addresses = context_item;
                            forceTraverse = true;
                            context.JsonContext.WritePropertyUtil(w, "address", data.Addresses, context, false);
                        }
                        else
                            context.RegisterMissTarget("address", data.Key.Value);
                    }
                }
                else
                    context.JsonContext.WritePropertyUtil(w, "address", data.Addresses, context, false);
            }
            // Reference pattern as above. The Concept is fetched by ClassConceptKey once
            // ShouldForceLoad agrees for the entity key.
            if (context.ShouldSerialize("classConceptModel"))
            {
                if (data.ClassConcept == null)
                {
                    if (data.Key.HasValue && context.ShouldForceLoad("classConceptModel", data.Key.Value))
                    {
                        // If ClassConceptKey has no value, what LoadRelated returns depends on the
                        // context. A null result falls to RegisterMissTarget, the same as a failed
                        // lookup.
                        var context_item = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept>(data.ClassConceptKey);
                        if(context_item != null)
                        {
                            data.ClassConcept = context_item;
                            forceTraverse = true;
                            context.JsonContext.WritePropertyUtil(w, "classConceptModel", data.ClassConcept, context, false);
                        }
                        else
                            context.RegisterMissTarget("classConceptModel", data.Key.Value);
                    }
                }
                else
                    context.JsonContext.WritePropertyUtil(w, "classConceptModel", data.ClassConcept, context, false);
            }
            // Key-only output for the class concept, omitted when ClassConceptKey is empty.
            if (context.ShouldSerialize("classConcept"))
            {

                if (!data.ClassConceptKey.HasValue)
                {
                }

                else
                    context.JsonContext.WritePropertyUtil(w, "classConcept", data.ClassConceptKey, context, false);

            }
            // The creation act is loaded as an Act by CreationActKey. The rest follows the
            // reference pattern described at securityApplicationModel.
            if (context.ShouldSerialize("creationActModel"))
            {
                if (data.CreationAct == null)
                {
                    if (data.Key.HasValue && context.ShouldForceLoad("creationActModel", data.Key.Value))
                    {
                        // LoadRelated is typed to Act here, so CreationAct receives the loaded
                        // instance without a cast.
                        var context_item = context.JsonContext.LoadRelated<ObveLor.Core.Model.Acts.Act>(data.CreationActKey);
                        if(context_item != null)
                        {
                            data.CreationAct = context_item;
                            forceTraverse = true;
                            context.JsonContext.WritePropertyUtil(w, "creationActModel", data.CreationAct, context, false);
                        }
                        else
                            context.RegisterMissTarget("creationActModel", data.Key.Value);
                    }
                }
                else
                    context.JsonContext.WritePropertyUtil(w, "creationActModel", data.CreationAct, context, false);
            }
            // Written only when CreationActKey has a value.
            if (context.ShouldSerialize("creationAct"))
            {

                if (!data.CreationActKey.HasValue)
                {
                }

                else
                    context.JsonContext.WritePropertyUtil(w, "creationAct", data.CreationActKey, context, false);

            }
            // The determiner concept is a Concept fetched by DeterminerConceptKey, with the same
            // store-then-write order so the entity keeps the loaded object.
            if (context.ShouldSerialize("determinerConceptModel"))
            {
                if (data.DeterminerConcept == null)
                {
                    if (data.Key.HasValue && context.ShouldForceLoad("determinerConceptModel", data.Key.Value))
                    {
                        var context_item = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept>(data.DeterminerConceptKey);
                        if(context_item != null)
                        {
                            data.DeterminerConcept = context_item;
                            forceTraverse = true;
                            context.JsonContext.WritePropertyUtil(w, "determinerConceptModel", data.DeterminerConcept, context, false);
                        }
                        else
                            context.RegisterMissTarget("determinerConceptModel", data.Key.Value);
                    }
                }
                else
                    context.JsonContext.WritePropertyUtil(w, "determinerConceptModel", data.DeterminerConcept, context, false);
            }
            // Key form of the determiner concept, omitted when empty.
            if (context.ShouldSerialize("determinerConcept"))
            {

                if (!data.DeterminerConceptKey.HasValue)
                {
                }

                else
                    context.JsonContext.WritePropertyUtil(w, "determinerConcept", data.DeterminerConceptKey, context, false);

            }
            // Collection pattern for extensions: null or empty triggers the force-load check for
            // the entity key.
            if (context.ShouldSerialize("extension"))
            {
                if (data.Extensions == null || data.Extensions.Count == 0)
                {
                    if (data.Key.HasValue && context.ShouldForceLoad("extension", data.Key.Value))
                    {
                        // Loaded by the entity's Key, not by any foreign key. The list copy lets
                        // the Count test decide between writing the list and registering a miss.
                        var context_item = new List<ObveLor.Core.Model.DataTypes.EntityExtension>(context.JsonContext.LoadCollection<ObveLor.Core.Model.DataTypes.EntityExtension>(data.Key.Value));
                        if(context_item.Count > 0)
                        {
                            data.Extensions = context_item;
                            forceTraverse = true;
                            context.JsonContext.WritePropertyUtil(w, "extension", data.Extensions, context, false);
                        }
                        else
                            context.RegisterMissTarget("extension", data.Key.Value);
                    }
                }
                else
                    context.JsonContext.WritePropertyUtil(w, "extension", data.Extensions, context, false);
            }
            // Collection pattern for identifiers. A non-empty existing list is written without any
            // store access.
            if (context.ShouldSerialize("identifier"))
            {
                if (data.Identifiers == null || data.Identifiers.Count == 0)
                {
                    if (data.Key.HasValue && context.ShouldForceLoad("identifier", data.Key.Value))
                    {
                        // Extra identifiers are fetched only when the entity had none. An entity
                        // holding even one identifier is never topped up here.
                        var context_item = new List<ObveLor.Core.Model.DataTypes.EntityIdentifier>(context.JsonContext.LoadCollection<ObveLor.Core.Model.DataTypes.EntityIdentifier>(data.Key.Value));
                        if(context_item.Count > 0)
                        {
                            data.Identifiers = context_item;
                            forceTraverse = true;
                            context.JsonContext.WritePropertyUtil(w, "identifier", data.Identifiers, context, false);
                        }
                        else
                            context.RegisterMissTarget("identifier", data.Key.Value);
                    }
                }
                else
                    context.JsonContext.WritePropertyUtil(w, "identifier", data.Identifiers, context, false);
            }
            // Collection pattern for names, loaded as EntityName by entity key when the list is
            // null or empty.
            if (context.ShouldSerialize("name"))
            {
                if (data.Names == null || data.Names.Count == 0)
                {
                    if (data.Key.HasValue && context.ShouldForceLoad("name", data.Key.Value))
                    {
                        var context_item = new List<EntityName>(context.JsonContext.LoadCollection<EntityName>(data.Key.Value));
                        if(context_item.Count > 0)
                        {
                            data.Names = context_item;
                            forceTraverse = true;
                            context.JsonContext.WritePropertyUtil(w, "name", data.Names, context, false);
                        }
                        else
                            context.RegisterMissTarget("name", data.Key.Value);
                    }
                }
                else
                    context.JsonContext.WritePropertyUtil(w, "name", data.Names, context, false);
            }
            // Collection pattern for notes, same ordering: load, assign, flag, then write.
            if (context.ShouldSerialize("note"))
            {
                if (data.Notes == null || data.Notes.Count == 0)
                {
                    if (data.Key.HasValue && context.ShouldForceLoad("note", data.Key.Value))
                    {
                        var context_item = new List<ObveLor.Core.Model.DataTypes.EntityNote>(context.JsonContext.LoadCollection<ObveLor.Core.Model.DataTypes.EntityNote>(data.Key.Value));
                        if(context_item.Count > 0)
                        {
                            data.Notes = context_item;
                            forceTraverse = true;
                            context.JsonContext.WritePropertyUtil(w, "note", data.Notes, context, false);
                        }
                        else
                            context.RegisterMissTarget("note", data.Key.Value);
                    }
                }
                else
                    context.JsonContext.WritePropertyUtil(w, "note", data.Notes, context, false);
            }
            // Participations are loaded as ActParticipation items keyed by this entity's Key, and
            // the result is assigned to Participations when non-empty.
            if (context.ShouldSerialize("participation"))
            {
                if (data.Participations == null || data.Participations.Count == 0)
                {
                    if (data.Key.HasValue && context.ShouldForceLoad("participation", data.Key.Value))
                    {
                        var context_item = new List<ObveLor.Core.Model.Acts.ActParticipation>(context.JsonContext.LoadCollection<ObveLor.Core.Model.Acts.ActParticipation>(data.Key.Value));
                        if(context_item.Count > 0)
                        {
                            data.Participations = context_item;
                            forceTraverse = true;
                            context.JsonContext.WritePropertyUtil(w, "participation", data.Participations, context, false);
                        }
                        else
                            context.RegisterMissTarget("participation", data.Key.Value);
                    }
                }
                else
                    context.JsonContext.WritePropertyUtil(w, "participation", data.Participations, context, false);
            }
            // Collection pattern for relationships. A miss is registered only when a load was
            // attempted and returned no items.
            if (context.ShouldSerialize("relationship"))
            {
                if (data.Relationships == null || data.Relationships.Count == 0)
                {
                    if (data.Key.HasValue && context.ShouldForceLoad("relationship", data.Key.Value))
                    {
                        var context_item = new List<EntityRelationship>(context.JsonContext.LoadCollection<EntityRelationship>(data.Key.Value));
                        if(context_item.Count > 0)
                        {
                            data.Relationships = context_item;
                            forceTraverse = true;
                            context.JsonContext.WritePropertyUtil(w, "relationship", data.Relationships, context, false);
                        }
                        else
                            context.RegisterMissTarget("relationship", data.Key.Value);
                    }
                }
                else
                    context.JsonContext.WritePropertyUtil(w, "relationship", data.Relationships, context, false);
            }
            // Status concept reference, fetched by StatusConceptKey when the entity has a key and
            // ShouldForceLoad agrees.
            if (context.ShouldSerialize("statusConceptModel"))
            {
                if (data.StatusConcept == null)
                {
                    if (data.Key.HasValue && context.ShouldForceLoad("statusConceptModel", data.Key.Value))
                    {
                        var context_item = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept>(data.StatusConceptKey);
                        if(context_item != null)
                        {
                            data.StatusConcept = context_item;
                            forceTraverse = true;
                            context.JsonContext.WritePropertyUtil(w, "statusConceptModel", data.StatusConcept, context, false);
                        }
                        else
                            context.RegisterMissTarget("statusConceptModel", data.Key.Value);
                    }
                }
                else
                    context.JsonContext.WritePropertyUtil(w, "statusConceptModel", data.StatusConcept, context, false);
            }
            // Key form of the status concept, written only when set.
            if (context.ShouldSerialize("statusConcept"))
            {

                if (!data.StatusConceptKey.HasValue)
                {
                }

                else
                    context.JsonContext.WritePropertyUtil(w, "statusConcept", data.StatusConceptKey, context, false);

            }
            // Collection pattern for tags, loaded as EntityTag by entity key.
            if (context.ShouldSerialize("tag"))
            {
                if (data.Tags == null || data.Tags.Count == 0)
                {
                    if (data.Key.HasValue && context.ShouldForceLoad("tag", data.Key.Value))
                    {
                        var context_item = new List<ObveLor.Core.Model.DataTypes.EntityTag>(context.JsonContext.LoadCollection<ObveLor.Core.Model.DataTypes.EntityTag>(data.Key.Value));
                        if(context_item.Count > 0)
                        {
                            data.Tags = context_item;
                            forceTraverse = true;
                            context.JsonContext.WritePropertyUtil(w, "tag", data.Tags, context, false);
                        }
                        else
                            context.RegisterMissTarget("tag", data.Key.Value);
                    }
                }
                else
                    context.JsonContext.WritePropertyUtil(w, "tag", data.Tags, context, false);
            }
            // Collection pattern for telecom addresses, loaded as EntityTelecomAddress by entity
            // key.
            if (context.ShouldSerialize("telecom"))
            {
                if (data.Telecoms == null || data.Telecoms.Count == 0)
                {
                    if (data.Key.HasValue && context.ShouldForceLoad("telecom", data.Key.Value))
                    {
                        var context_item = new List<EntityTelecomAddress>(context.JsonContext.LoadCollection<EntityTelecomAddress>(data.Key.Value));
                        if(context_item.Count > 0)
                        {
                            data.Telecoms = context_item;
                            forceTraverse = true;
                            context.JsonContext.WritePropertyUtil(w, "telecom", data.Telecoms, context, false);
                        }
                        else
                            context.RegisterMissTarget("telecom", data.Key.Value);
                    }
                }
                else
                    context.JsonContext.WritePropertyUtil(w, "telecom", data.Telecoms, context, false);
            }
            // Unlike the other pairs, the key form "template" is emitted before "templateModel".
            // The output order simply follows the order of these statements.
            if (context.ShouldSerialize("template"))
            {

                if (!data.TemplateKey.HasValue)
                {
                }

                else
                    context.JsonContext.WritePropertyUtil(w, "template", data.TemplateKey, context, false);

            }
            // Template reference pattern. If TemplateKey is empty, the outcome depends on what
            // LoadRelated returns, and a null result registers a miss.
            if (context.ShouldSerialize("templateModel"))
            {
                if (data.Template == null)
                {
                    if (data.Key.HasValue && context.ShouldForceLoad("templateModel", data.Key.Value))
                    {
                        // Fetched as a TemplateDefinition using the foreign key TemplateKey.
                        var context_item = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.TemplateDefinition>(data.TemplateKey);
                        if(context_item != null)
                        {
                            data.Template = context_item;
                            forceTraverse = true;
                            context.JsonContext.WritePropertyUtil(w, "templateModel", data.Template, context, false);
                        }
                        else
                            context.RegisterMissTarget("templateModel", data.Key.Value);
                    }
                }
                else
                    context.JsonContext.WritePropertyUtil(w, "templateModel", data.Template, context, false);
            }
            // Type concept reference, fetched by TypeConceptKey under the same force-load rule.
            if (context.ShouldSerialize("typeConceptModel"))
            {
                if (data.TypeConcept == null)
                {
                    if (data.Key.HasValue && context.ShouldForceLoad("typeConceptModel", data.Key.Value))
                    {
                        var context_item = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept>(data.TypeConceptKey);
                        if(context_item != null)
                        {
                            data.TypeConcept = context_item;
                            forceTraverse = true;
                            context.JsonContext.WritePropertyUtil(w, "typeConceptModel", data.TypeConcept, context, false);
                        }
                        else
                            context.RegisterMissTarget("typeConceptModel", data.Key.Value);
                    }
                }
                else
                    context.JsonContext.WritePropertyUtil(w, "typeConceptModel", data.TypeConcept, context, false);
            }
            // Key form of the type concept, omitted when empty.
            if (context.ShouldSerialize("typeConcept"))
            {

                if (!data.TypeConceptKey.HasValue)
                {
                }

                else
                    context.JsonContext.WritePropertyUtil(w, "typeConcept", data.TypeConceptKey, context, false);

            }
            // Written only when PreviousVersionKey has a value. This formatter never loads the
            // previous version object.
            if (context.ShouldSerialize("previousVersion"))
            {

                if (!data.PreviousVersionKey.HasValue)
                {
                }

                else
                    context.JsonContext.WritePropertyUtil(w, "previousVersion", data.PreviousVersionKey, context, false);

            }
            // The version key is written only when present. The cache step at the end also
            // requires it.
            if (context.ShouldSerialize("version"))
            {

                if (!data.VersionKey.HasValue)
                {
                }

                else
                    context.JsonContext.WritePropertyUtil(w, "version", data.VersionKey, context, false);

            }
            // VersionSequence is a nullable value, and it is omitted when it has none.
            if (context.ShouldSerialize("sequence"))
            {

                if (!data.VersionSequence.HasValue)
                {
                }

                else
                    context.JsonContext.WritePropertyUtil(w, "sequence", data.VersionSequence, context, false);

            }
            // The only property here with no value check. CreationTime is written whenever
            // ShouldSerialize allows it, even for a freshly constructed entity.
            if (context.ShouldSerialize("creationTimeModel"))
            {
                context.JsonContext.WritePropertyUtil(w, "creationTimeModel", data.CreationTime, context, false);
            }
            // String form of the creation time. It is tested against null only, separately from
            // the object form above.
            if (context.ShouldSerialize("creationTime"))
            {

                if (data.CreationTimeXml == null)
                {
                }

                else
                    context.JsonContext.WritePropertyUtil(w, "creationTime", data.CreationTimeXml, context, false);

            }
            // The object form of the obsoletion time is written only when ObsoletionTime has a
            // value. A live entity without one emits nothing for this name.
            if (context.ShouldSerialize("obsoletionTimeModel"))
            {

                if (!data.ObsoletionTime.HasValue)
                {
                }

                else
                    context.JsonContext.WritePropertyUtil(w, "obsoletionTimeModel", data.ObsoletionTime, context, false);

            }
            // String form of the obsoletion time, independent of the object form above. Both,
            // either or neither may appear.
            if (context.ShouldSerialize("obsoletionTime"))
            {

                if (data.ObsoletionTimeXml == null)
                {
                }

                else
                    context.JsonContext.WritePropertyUtil(w, "obsoletionTime", data.ObsoletionTimeXml, context, false);

            }
            // Creator key, omitted when empty. No object form for the creator is written by this
            // method.
            if (context.ShouldSerialize("createdBy"))
            {

                if (!data.CreatedByKey.HasValue)
                {
                }

                else
                    context.JsonContext.WritePropertyUtil(w, "createdBy", data.CreatedByKey, context, false);

            }
            // Obsoleting user key, omitted when empty.
            if (context.ShouldSerialize("obsoletedBy"))
            {

                if (!data.ObsoletedByKey.HasValue)
                {
                }

                else
                    context.JsonContext.WritePropertyUtil(w, "obsoletedBy", data.ObsoletedByKey, context, false);

            }
            // id is the last property written. After it, the entity is added to the
            // IDataCachingService only when forceTraverse is set, LoadState is not New, and both
            // Key and VersionKey have values. For example, an entity with a Key but no VersionKey
            // whose names were force-loaded is written but not cached. If no caching service is
            // registered, the null-conditional call skips the add.
            if (context.ShouldSerialize("id"))
            {

                // Uses the same Key that gated every force-load above. When it is empty, no load
                // could have happened and no id is emitted.
                if (!data.Key.HasValue)
                {
                }

                else
                    context.JsonContext.WritePropertyUtil(w, "id", data.Key, context, false);

            }

            // Trigger cache update
            if(forceTraverse && data.LoadState != LoadState.New && data.Key.HasValue && data.VersionKey.HasValue)
                (ApplicationServiceContext.Current.GetService(typeof(IDataCachingService)) as IDataCachingService)?.Add(data);
        }

        /// <summary>
        /// Deserialize the object
        /// </summary>
        public object Deserialize(JsonReader r, Type asType, JsonSerializationContext context)
        {

            // Filled in as properties arrive. It is returned unless a "$type" redirects the read
            // to another formatter.
            ApplicationEntity retVal = new ApplicationEntity();

            // Records the nesting level of the matching closing brace, so that end-of-object
            // tokens from nested values are not mistaken for this object's end.
            var depth = r.Depth;
            // When the reader already sits inside the object rather than on its opening brace, the
            // level is lowered by one. For example, positioned on StartObject at depth 0, the end
            // is at depth 0. Positioned on the first property at depth 1, 1 minus 1 gives 0, the
            // depth of this object's EndObject in Newtonsoft's depth numbering.
            if (r.TokenType != JsonToken.StartObject) depth--;

            // Each pass reads one token at this object's level. The loop depends on every handled
            // or skipped value being fully consumed before the next Read.
            while (r.Read())
            {

                // Only property names and this object's own closing brace are acceptable here. Any
                // other token at this point, such as an EndObject at another depth, throws
                // JsonSerializationException.
                if (r.TokenType == JsonToken.PropertyName)
                {

                    // Each recognized name follows the same steps. Read advances to the value,
                    // ReadElementUtil converts it to the declared type using a child context that
                    // names the property and has retVal as the parent, and a null result leaves
                    // the property at its default. The continue skips the "$type" check and the
                    // skip at the bottom.
                    if ("id".Equals(r.Value))
                    {
                        r.Read();
                        // A JSON null or unconvertible id yields null, so Key stays unset and the
                        // entity reads as having no identity.
                        var dval = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("id", context.JsonContext, retVal, context));
                        if (dval != null)
                            retVal.Key = (Guid?)dval;

                        continue;
                    }
                    if ("obsoletedBy".Equals(r.Value))
                    {
                        r.Read();
                        // Only the key is set here. The related user object comes only from
                        // "obsoletedByModel".
                        var dval = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("obsoletedBy", context.JsonContext, retVal, context));
                        if (dval != null)
                            retVal.ObsoletedByKey = (Guid?)dval;

                        continue;
                    }
                    if ("createdBy".Equals(r.Value))
                    {
                        r.Read();
                        // Creator key, set independently of any "createdByModel" value.
                        var dval = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("createdBy", context.JsonContext, retVal, context));
                        if (dval != null)
                            retVal.CreatedByKey = (Guid?)dval;

                        continue;
                    }
                    // Serialize above has no branch that writes this name. It is accepted when
                    // reading and converted to a SecurityUser object.
                    if ("obsoletedByModel".Equals(r.Value))
                    {
                        r.Read();
                        var dval = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Security.SecurityUser), new JsonSerializationContext("obsoletedByModel", context.JsonContext, retVal, context));
                        if (dval != null)
                            retVal.ObsoletedBy = (ObveLor.Core.Model.Security.SecurityUser)dval;

                        continue;
                    }
                    // As with obsoletedByModel, this is read into CreatedBy as a SecurityUser
                    // although Serialize never emits the name.
                    if ("createdByModel".Equals(r.Value))
                    {
                        r.Read();
                        var dval = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Security.SecurityUser), new JsonSerializationContext("createdByModel", context.JsonContext, retVal, context));
                        if (dval != null)
                            retVal.CreatedBy = (ObveLor.Core.Model.Security.SecurityUser)dval;

                        continue;
                    }
                    // The string form goes into ObsoletionTimeXml. The object form under
                    // "obsoletionTimeModel" sets a different property, so one never overwrites the
                    // other here.
                    if ("obsoletionTime".Equals(r.Value))
                    {
                        r.Read();
                        var dval = context.JsonContext.ReadElementUtil(r, typeof(String), new JsonSerializationContext("obsoletionTime", context.JsonContext, retVal, context));
                        if (dval != null)
                            retVal.ObsoletionTimeXml = (String)dval;

                        continue;
                    }
                    // Read as a nullable DateTimeOffset, matching how Serialize writes this name
                    // only when a value exists.
                    if ("obsoletionTimeModel".Equals(r.Value))
                    {
                        r.Read();
                        var dval = context.JsonContext.ReadElementUtil(r, typeof(DateTimeOffset?), new JsonSerializationContext("obsoletionTimeModel", context.JsonContext, retVal, context));
                        if (dval != null)
                            retVal.ObsoletionTime = (DateTimeOffset?)dval;

                        continue;
                    }
                    // The string form of the creation time goes into CreationTimeXml, separately
                    // from CreationTime.
                    if ("creationTime".Equals(r.Value))
                    {
                        r.Read();
                        var dval = context.JsonContext.ReadElementUtil(r, typeof(String), new JsonSerializationContext("creationTime", context.JsonContext, retVal, context));
                        if (dval != null)
                            retVal.CreationTimeXml = (String)dval;

                        continue;
                    }
                    // Converted as a non-nullable DateTimeOffset and unboxed directly. A null
                    // result skips the assignment and leaves CreationTime at whatever the new
                    // entity holds.
                    if ("creationTimeModel".Equals(r.Value))
                    {
                        r.Read();
                        var dval = context.JsonContext.ReadElementUtil(r, typeof(DateTimeOffset), new JsonSerializationContext("creationTimeModel", context.JsonContext, retVal, context));
                        if (dval != null)
                            retVal.CreationTime = (DateTimeOffset)dval;

                        continue;
                    }
                    // VersionSequence is read as a nullable decimal.
                    if ("sequence".Equals(r.Value))
                    {
                        r.Read();
                        var dval = context.JsonContext.ReadElementUtil(r, typeof(Decimal?), new JsonSerializationContext("sequence", context.JsonContext, retVal, context));
                        if (dval != null)
                            retVal.VersionSequence = (Decimal?)dval;

                        continue;
                    }
                    // Sets VersionKey, which Serialize later checks before caching.
                    if ("version".Equals(r.Value))
                    {
                        r.Read();
                        var dval = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("version", context.JsonContext, retVal, context));
                        if (dval != null)
                            retVal.VersionKey = (Guid?)dval;

                        continue;
                    }
                    // Only the key is read. No previous-version object is taken from the JSON.
                    if ("previousVersion".Equals(r.Value))
                    {
                        r.Read();
                        var dval = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("previousVersion", context.JsonContext, retVal, context));
                        if (dval != null)
                            retVal.PreviousVersionKey = (Guid?)dval;

                        continue;
                    }
                    // Key form of the type concept. It is read independently of
                    // "typeConceptModel", so a document may carry one, the other or both.
                    if ("typeConcept".Equals(r.Value))
                    {
                        r.Read();
                        var dval = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("typeConcept", context.JsonContext, retVal, context));
                        if (dval != null)
                            retVal.TypeConceptKey = (Guid?)dval;

                        continue;
                    }
                    // Object form of the type concept, converted to a Concept.
                    if ("typeConceptModel".Equals(r.Value))
                    {
                        r.Read();
                        var dval = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new JsonSerializationContext("typeConceptModel", context.JsonContext, retVal, context));
                        if (dval != null)
                            retVal.TypeConcept = (ObveLor.Core.Model.DataTypes.Concept)dval;

                        continue;
                    }
                    // Read as a TemplateDefinition into Template, whichever position it holds
                    // relative to "template".
                    if ("templateModel".Equals(r.Value))
                    {
                        r.Read();
                        var dval = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.TemplateDefinition), new JsonSerializationContext("templateModel", context.JsonContext, retVal, context));
                        if (dval != null)
                            retVal.Template = (ObveLor.Core.Model.DataTypes.TemplateDefinition)dval;

                        continue;
                    }
                    // Key form of the template.
                    if ("template".Equals(r.Value))
                    {
                        r.Read();
                        var dval = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("template", context.JsonContext, retVal, context));
                        if (dval != null)
                            retVal.TemplateKey = (Guid?)dval;

                        continue;
                    }
                    // Collections replace the whole list with the converted one rather than
                    // merging into any existing list. A repeated name keeps the last value read.
                    if ("telecom".Equals(r.Value))
                    {
                        r.Read();
                        var dval = context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.Entities.EntityTelecomAddress>), new JsonSerializationContext("telecom", context.JsonContext, retVal, context));
                        if (dval != null)
                            retVal.Telecoms = (List<ObveLor.Core.Model.Entities.EntityTelecomAddress>)dval;

                        continue;
                    }
                    // Tags list, replaced wholesale like the other collections.
                    if ("tag".Equals(r.Value))
                    {
                        r.Read();
                        var dval = context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.DataTypes.EntityTag>), new JsonSerializationContext("tag", context.JsonContext, retVal, context));
                        if (dval != null)
                            retVal.Tags = (List<ObveLor.Core.Model.DataTypes.EntityTag>)dval;

                        continue;
                    }
                    // Status concept key.
                    if ("statusConcept".Equals(r.Value))
                    {
                        r.Read();
                        var dval = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("statusConcept", context.JsonContext, retVal, context));
                        if (dval != null)
                            retVal.StatusConceptKey = (Guid?)dval;

                        continue;
                    }
                    // Status concept object, converted to a Concept.
                    if ("statusConceptModel".Equals(r.Value))
                    {
                        r.Read();
                        var dval = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new JsonSerializationContext("statusConceptModel", context.JsonContext, retVal, context));
                        if (dval != null)
                            retVal.StatusConcept = (ObveLor.Core.Model.DataTypes.Concept)dval;

                        continue;
                    }
                    // Relationships list, replaced wholesale.
                    if ("relationship".Equals(r.Value))
                    {
                        r.Read();
                        var dval = context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.Entities.EntityRelationship>), new JsonSerializationContext("relationship", context.JsonContext, retVal, context));
                        if (dval != null)
                            retVal.Relationships = (List<ObveLor.Core.Model.Entities.EntityRelationship>)dval;

                        continue;
                    }
                    // Read as ActParticipation items, the same element type Serialize loads for
                    // this name.
                    if ("participation".Equals(r.Value))
                    {
                        r.Read();
                        var dval = context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.Acts.ActParticipation>), new JsonSerializationContext("participation", context.JsonContext, retVal, context));
                        if (dval != null)
                            retVal.Participations = (List<ObveLor.Core.Model.Acts.ActParticipation>)dval;

                        continue;
                    }
                    // Notes list, replaced wholesale.
                    if ("note".Equals(r.Value))
                    {
                        r.Read();
                        var dval = context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.DataTypes.EntityNote>), new JsonSerializationContext("note", context.JsonContext, retVal, context));
                        if (dval != null)
                            retVal.Notes = (List<ObveLor.Core.Model.DataTypes.EntityNote>)dval;

                        continue;
                    }
                    // Names list, replaced wholesale.
                    if ("name".Equals(r.Value))
                    {
                        r.Read();
                        var dval = context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.Entities.EntityName>), new JsonSerializationContext("name", context.JsonContext, retVal, context));
                        if (dval != null)
                            retVal.Names = (List<ObveLor.Core.Model.Entities.EntityName>)dval;

                        continue;
                    }
                    // Identifiers list, replaced wholesale.
                    if ("identifier".Equals(r.Value))
                    {
                        r.Read();
                        var dval = context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.DataTypes.EntityIdentifier>), new JsonSerializationContext("identifier", context.JsonContext, retVal, context));
                        if (dval != null)
                            retVal.Identifiers = (List<ObveLor.Core.Model.DataTypes.EntityIdentifier>)dval;

                        continue;
                    }
                    // Extensions list, replaced wholesale.
                    if ("extension".Equals(r.Value))
                    {
                        r.Read();
                        var dval = context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.DataTypes.EntityExtension>), new JsonSerializationContext("extension", context.JsonContext, retVal, context));
                        if (dval != null)
                            retVal.Extensions = (List<ObveLor.Core.Model.DataTypes.EntityExtension>)dval;

                        continue;
                    }
                    // Determiner concept key.
                    if ("determinerConcept".Equals(r.Value))
                    {
                        r.Read();
                        var dval = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("determinerConcept", context.JsonContext, retVal, context));
                        if (dval != null)
                            retVal.DeterminerConceptKey = (Guid?)dval;

                        continue;
                    }
                    // Determiner concept object, converted to a Concept.
                    if ("determinerConceptModel".Equals(r.Value))
                    {
                        r.Read();
                        var dval = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new JsonSerializationContext("determinerConceptModel", context.JsonContext, retVal, context));
                        if (dval != null)
                            retVal.DeterminerConcept = (ObveLor.Core.Model.DataTypes.Concept)dval;

                        continue;
                    }
                    // Creation act key.
                    if ("creationAct".Equals(r.Value))
                    {
                        r.Read();
                        var dval = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("creationAct", context.JsonContext, retVal, context));
                        if (dval != null)
                            retVal.CreationActKey = (Guid?)dval;

                        continue;
                    }
                    // Converted as an Act into CreationAct.
                    if ("creationActModel".Equals(r.Value))
                    {
                        r.Read();
                        var dval = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Acts.Act), new JsonSerializationContext("creationActModel", context.JsonContext, retVal, context));
                        if (dval != null)
                            retVal.CreationAct = (ObveLor.Core.Model.Acts.Act)dval;

                        continue;
                    }
                    // Class concept key.
                    if ("classConcept".Equals(r.Value))
                    {
                        r.Read();
                        var dval = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("classConcept", context.JsonContext, retVal, context));
                        if (dval != null)
                            retVal.ClassConceptKey = (Guid?)dval;

                        continue;
                    }
                    // Class concept object, converted to a Concept.
                    if ("classConceptModel".Equals(r.Value))
                    {
                        r.Read();
                        var dval = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new JsonSerializationContext("classConceptModel", context.JsonContext, retVal, context));
                        if (dval != null)
                            retVal.ClassConcept = (ObveLor.Core.Model.DataTypes.Concept)dval;

                        continue;
                    }
                    // Addresses list, replaced wholesale.
                    if ("address".Equals(r.Value))
                    {
                        r.Read();
                        var dval = context.JsonContext.ReadElementUtil(r, typeof(List<ObveLor.Core.Model.Entities.EntityAddress>), new JsonSerializationContext("address", context.JsonContext, retVal, context));
                        if (dval != null)
                            retVal.Addresses = (List<ObveLor.Core.Model.Entities.EntityAddress>)dval;

                        continue;
                    }
                    // String properties keep their default when the JSON value converts to null.
                    if ("versionName".Equals(r.Value))
                    {
                        r.Read();
                        var dval = context.JsonContext.ReadElementUtil(r, typeof(String), new JsonSerializationContext("versionName", context.JsonContext, retVal, context));
                        if (dval != null)
                            retVal.VersionName = (String)dval;

                        continue;
                    }
                    // Vendor name string.
                    if ("vendorName".Equals(r.Value))
                    {
                        r.Read();
                        var dval = context.JsonContext.ReadElementUtil(r, typeof(String), new JsonSerializationContext("vendorName", context.JsonContext, retVal, context));
                        if (dval != null)
                            retVal.VendorName = (String)dval;

                        continue;
                    }
                    // Software name string.
                    if ("softwareName".Equals(r.Value))
                    {
                        r.Read();
                        var dval = context.JsonContext.ReadElementUtil(r, typeof(String), new JsonSerializationContext("softwareName", context.JsonContext, retVal, context));
                        if (dval != null)
                            retVal.SoftwareName = (String)dval;

                        continue;
                    }
                    // Security application key.
                    if ("securityApplication".Equals(r.Value))
                    {
                        r.Read();
                        var dval = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("securityApplication", context.JsonContext, retVal, context));
                        if (dval != null)
                            retVal.SecurityApplicationKey = (Guid?)dval;

                        continue;
                    }
                    // Converted to a SecurityApplication object and stored in SecurityApplication.
                    if ("securityApplicationModel".Equals(r.Value))
                    {
                        r.Read();
                        var dval = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Security.SecurityApplication), new JsonSerializationContext("securityApplicationModel", context.JsonContext, retVal, context));
                        if (dval != null)
                            retVal.SecurityApplication = (ObveLor.Core.Model.Security.SecurityApplication)dval;

                        continue;
                    }
                    // Any name matched by none of the checks above reaches the else below, and
                    // Skip discards it together with its whole value, so unrecognized fields are
                    // ignored. "$type" is the one name that falls through without a continue.
                    if ("$type".Equals(r.Value))
                    {
                        // ReadAsString moves the reader onto the value and returns it as a string.
                        // The binder then resolves it to a Type. If the result is
                        // ApplicationEntity itself, nothing more happens and the loop moves on to
                        // the next property.
                        var type = m_binder.BindToType("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString());
                        if (type != typeof(ApplicationEntity))
                        {
                            // The formatter for the other type takes over reading from the current
                            // position. Properties that came before "$type" have already gone into
                            // retVal, and those after it are read by that formatter.
                            var tser = context.JsonContext.GetFormatter(type);
                            // The returned object is cast back to ApplicationEntity. Anything else
                            // raises InvalidCastException here.
                            ApplicationEntity _rVal = (ApplicationEntity)tser.Deserialize(r, type, context);
                            // Called with the subtype's result and the partly filled retVal, so
                            // values read before "$type" are taken into account.
                            ExtensionMethods.CopyObjectData(_rVal, retVal, true);
                            // Returning here ends this call. The other formatter has already
                            // consumed the rest of the object, so this loop must not read further.
                            return _rVal;
                        }
                    }
                    else
                        r.Skip();

                }
                else if (r.TokenType == JsonToken.EndObject && r.Depth == depth)
                    return retVal;
                else
                    throw new JsonSerializationException("JSON in invalid state");
            }
            // Reached only when the input ends before this object's closing brace. The partly
            // filled instance is returned without raising an error.
            return retVal;
        }

        /// <summary>
        /// From simple value
        /// </summary>
        public object FromSimpleValue(object o)
        {
            // Returns null for every input. This type has no simple-value form to convert from.
            return null;
        }

        /// <summary>
        /// Get simple value
        /// </summary>
        public object GetSimpleValue(object o)
        {
            // Returns null for every input, so an ApplicationEntity is never reduced to a single
            // value.
            return null;
        }
        #endregion
    }

}
