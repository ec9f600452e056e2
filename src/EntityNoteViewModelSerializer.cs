/*
 * Converts EntityNote and ActNote objects to and from the view-model JSON form, with one formatter
 * class of the same shape for each note type. Serialize writes each requested, non-empty property
 * through the JsonContext helpers. It can load a missing author on demand and then pushes the note
 * into the data caching service. Deserialize walks property tokens until the object's closing
 * brace; when a $type names a subtype, it hands the rest of the object to that type's formatter
 * and returns that result. FromSimpleValue and GetSimpleValue map a note to and from a bare text
 * value.
 */
using ObveLor.Core.Applets.ViewModel.Json;
using ObveLor.Core.Diagnostics;
using ObveLor.Core.Model.DataTypes;
using ObveLor.Core.Model.Entities;
using ObveLor.Core.Model.Json.Formatter;
using ObveLor.Core.Model.Serialization;
using ObveLor.Core.Services;
using System;
using System.Linq;
using Newtonsoft.Json;

namespace ObveLor.Core.Model.Json.Formatter
{
	/// <summary>
	/// View model serializer for the <see cref="EntityNote"/> class.
	/// </summary>
	public class EntityNoteViewModelSerializer : IJsonViewModelTypeFormatter
	{

        // Model binder
        private ModelSerializationBinder m_binder = new ModelSerializationBinder();

        /// <summary>
        /// Tracer.
        /// </summary>
        private Tracer m_tracer = Tracer.GetTracer(typeof(EntityNoteViewModelSerializer));
        
		/// <summary>
		/// Get the handles type
		/// </summary>
		public Type HandlesType
		{
			get
			{
				// Serialize accepts EntityNote instances and subtypes of it, matching the type
				// reported here.
				return typeof(DataTypes.EntityNote);
			}
		}

		/// <summary>
		/// Serialize the object
		/// </summary>
		public void Serialize(JsonWriter w, IdentifiedData o, JsonSerializationContext context)
		{
			// A null note cannot be written at all, so it is rejected before the cast rather than
			// failing with a null reference later.
			if (o == null)
				throw new ArgumentNullException(nameof(o));

            EntityNote myre = null;
            try
            {
                // A wrong type raises an InvalidCastException here. It is traced and rethrown as
                // an ArgumentException that names both the given type and the expected type.
                myre = (EntityNote)o;
            }
            catch (Exception ex)
            {
                m_tracer.TraceError("Casting Error: {0}", ex);
                throw new ArgumentException(String.Format("Invalid type {0} provided, expected {1}", o.GetType(), typeof(EntityNote)));
            }

            // Set only when the author is loaded during this call. It decides at the end whether
            // the enriched note is pushed into the cache.
            bool updateCache = false;

			// Each property is written only when the context asks for it and, for nullable values,
			// only when a value is present, so an absent value produces no key rather than a null.
			if(context.ShouldSerialize("text"))
			{
				if(myre.Text != null)
					context.JsonContext.WritePropertyUtil(w, "text", myre.Text, context, false);
			}

			if(context.ShouldSerialize("author"))
			{
				if (myre.AuthorKey.HasValue)
					context.JsonContext.WritePropertyUtil(w, "author", myre.AuthorKey, context, false);
			}

			if(context.ShouldSerialize("authorModel"))
			{
				if(myre.Author == null)
				{
					// With no author object in memory, one is fetched by AuthorKey only when the
					// note has a key and the context asks to force-load authorModel for it;
					// otherwise the property is left out. Example: Author is null, Key is set,
					// force-load is on and the lookup returns an entity, so the entity is attached
					// to the note, written, and updateCache becomes true.
					if(myre.Key != null && context.ShouldForceLoad("authorModel", myre.Key.Value))
					{
						var noun = context.JsonContext.LoadRelated<ObveLor.Core.Model.Entities.Entity>(myre.AuthorKey);
						// A failed lookup writes nothing and instead registers a miss for
						// authorModel against this note's key.
						if (noun != null)
						{
							updateCache = true;
							myre.Author = noun;
							
							context.JsonContext.WritePropertyUtil(w, "authorModel", myre.Author, context, false);
						}
						else
							context.RegisterMissTarget("authorModel", myre.Key.Value);
					}
				}
				else
					context.JsonContext.WritePropertyUtil(w, "authorModel", myre.Author, context, false);
			}

			if(context.ShouldSerialize("effectiveVersionSequence"))
			{
				if (myre.EffectiveVersionSequenceId.HasValue)
					context.JsonContext.WritePropertyUtil(w, "effectiveVersionSequence", myre.EffectiveVersionSequenceId, context, false);
			}

			if(context.ShouldSerialize("obsoleteVersionSequence"))
			{
				if (myre.ObsoleteVersionSequenceId.HasValue)
					context.JsonContext.WritePropertyUtil(w, "obsoleteVersionSequence", myre.ObsoleteVersionSequenceId, context, false);
			}

			if(context.ShouldSerialize("modifiedOn"))
			{
				// Unlike the other properties, modifiedOn has no presence check and is written
				// whenever it is requested.
				context.JsonContext.WritePropertyUtil(w, "modifiedOn", myre.ModifiedOn, context, false);
			}

			if(context.ShouldSerialize("source"))
			{
				if (myre.SourceEntityKey.HasValue)
					context.JsonContext.WritePropertyUtil(w, "source", myre.SourceEntityKey, context, false);
			}

			if(context.ShouldSerialize("id"))
			{
				if (myre.Key.HasValue)
					context.JsonContext.WritePropertyUtil(w, "id", myre.Key, context, false);
			}


            // The cache is refreshed only after a related model was loaded here, the note's
            // LoadState is not None, and the note has a key. A missing caching service is
            // tolerated by the null-conditional call.
            if (updateCache && myre.LoadState != LoadState.None && myre.Key.HasValue)
            {
                var idc = ApplicationServiceContext.Current.GetService(typeof(IDataCachingService)) as IDataCachingService;
                idc?.Add(myre);
            }
		}

        /// <summary>
        /// Deserialize the specified object
        /// </summary>
        public object Deserialize(JsonReader r, Type asType, JsonSerializationContext context)
        {
            EntityNote retVal = new EntityNote();
            // startDepth must equal the depth of this object's closing brace. When entered on the
            // StartObject token at depth 0, the EndObject is also at depth 0. When entered
            // mid-object, as when another formatter delegates after reading $type, the reader sits
            // at depth 1 inside the object, so one is subtracted to reach 0.
            int startDepth = r.Depth;
            if (r.TokenType != JsonToken.StartObject)
                startDepth--;
            

            // Only property tokens and this object's own EndObject are expected at this level.
            // Nested values are consumed by ReadElementUtil or Skip, so any other token means the
            // reader has lost its place and an exception is thrown.
            while(r.Read())
            {
                if (r.TokenType == JsonToken.PropertyName)
                {
                if("id" == (string)r.Value)
				{
					// Advance from the property name onto its value before ReadElementUtil reads
					// it; a null result leaves the new note's default in place.
					r.Read();
					// Each nested read gets a child context that names the property and the note
					// being filled, chained to the current context.
					var val = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new JsonSerializationContext("id", context.JsonContext, retVal, context));
					if (val != null)
						retVal.Key = (Guid?)val;
				}
				else if("sourceModel" == (string)r.Value)
				{
					r.Read();
					// sourceModel is accepted on input even though Serialize never writes it, and
					// it fills the full source entity rather than only its key.
					var val = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Entities.Entity), new JsonSerializationContext("sourceModel", context.JsonContext, retVal, context));
					if (val != null)
						retVal.SourceEntity = (ObveLor.Core.Model.Entities.Entity)val;
				}
				else if("source" == (string)r.Value)
				{
					r.Read();
					var val = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new JsonSerializationContext("source", context.JsonContext, retVal, context));
					if (val != null)
						retVal.SourceEntityKey = (Guid?)val;
				}
				else if("obsoleteVersionSequence" == (string)r.Value)
				{
					r.Read();
					var val = context.JsonContext.ReadElementUtil(r, typeof(System.Decimal?), new JsonSerializationContext("obsoleteVersionSequence", context.JsonContext, retVal, context));
					if (val != null)
						retVal.ObsoleteVersionSequenceId = (Decimal?)val;
				}
				else if("effectiveVersionSequence" == (string)r.Value)
				{
					r.Read();
					var val = context.JsonContext.ReadElementUtil(r, typeof(System.Decimal?), new JsonSerializationContext("effectiveVersionSequence", context.JsonContext, retVal, context));
					if (val != null)
						retVal.EffectiveVersionSequenceId = (Decimal?)val;
				}
				else if("authorModel" == (string)r.Value)
				{
					r.Read();
					var val = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Entities.Entity), new JsonSerializationContext("authorModel", context.JsonContext, retVal, context));
					if (val != null)
						retVal.Author = (ObveLor.Core.Model.Entities.Entity)val;
				}
				else if("author" == (string)r.Value)
				{
					r.Read();
					var val = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new JsonSerializationContext("author", context.JsonContext, retVal, context));
					if (val != null)
						retVal.AuthorKey = (Guid?)val;
				}
				else if("text" == (string)r.Value)
				{
					r.Read();
					var val = context.JsonContext.ReadElementUtil(r, typeof(System.String), new JsonSerializationContext("text", context.JsonContext, retVal, context));
					if (val != null)
						retVal.Text = (String)val;
				}
                else if("$type" == (string)r.Value)
                {
                    // More specific type?
                    var binderTypeName = r.ReadAsString();
                    // The $type string is resolved against the model assembly name. If it names
                    // EntityNote itself, reading simply continues into retVal.
                    Type moreSpecific = m_binder.BindToType("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", binderTypeName);
                    if (moreSpecific != typeof(EntityNote))
                    {
                        var deserializer = context.JsonContext.GetFormatter(moreSpecific);
                        // The subtype's formatter reads the rest of this same object up to its
                        // closing brace, so this method returns at once. The result must be an
                        // EntityNote or the cast throws.
                        var retVal2 = (DataTypes.EntityNote)deserializer.Deserialize(r, moreSpecific, context);
						// Values read before the $type property exist only in retVal, so they are
						// combined into the returned object here.
						ExtensionMethods.CopyObjectData<DataTypes.EntityNote>(retVal2, retVal, true);
                        return retVal2;
                    }
                }
                else
                    r.Skip();
                }
                else if (r.TokenType == JsonToken.EndObject && r.Depth == startDepth)
                    return retVal;
                else
                    throw new JsonSerializationException("JSON in invalid state");
            }
            // Reached only if the input ends before this object's closing brace, in which case the
            // partly filled note is returned.
            return retVal;
        }
        
		/// <summary>
		/// Create the object from a simple value
		/// </summary>
		public object FromSimpleValue(object o)
		{
			String val = null;
            if (o == null)
                return null;
			try
			{
				// Any non-null value becomes a new note whose Text is its string form, so the
				// number 42 gives Text "42". A failing ToString is traced and yields null.
				val = o.ToString();
			}
			catch(Exception ex)
			{
                m_tracer.TraceError("Casting Error: {0}", ex);
				return null;
			}

			var retVal = new EntityNote();
			retVal.Text = val;
			return retVal;
		}

		/// <summary>
		/// Serialize to a simple value
		/// </summary>
		public object GetSimpleValue(object o)
		{
            if (o == null)
                return null;
			EntityNote val = null;
			try
			{
				// This is the inverse of FromSimpleValue and reduces a note to its Text. A
				// non-note input is traced and gives null, as does a note with no text.
				val = (EntityNote) o;
			}
			catch(Exception ex)
			{
                m_tracer.TraceError("Casting Error: {0}", ex);
				return null;
			}

            return val.Text;
		}
	}

    /// <summary>
    /// View model serializer for the <see cref="ActNote"/> class.
    /// </summary>
	public class ActNoteViewModelSerializer : IJsonViewModelTypeFormatter
	{

        // Model binder
        private ModelSerializationBinder m_binder = new ModelSerializationBinder();

        /// <summary>
        /// Tracer.
        /// </summary>
        private Tracer m_tracer = Tracer.GetTracer(typeof(ActNoteViewModelSerializer));
        
		/// <summary>
		/// Get the handles type
		/// </summary>
		public Type HandlesType
		{
			get
			{
				return typeof(DataTypes.ActNote);
			}
		}

		/// <summary>
		/// Serialize the object
		/// </summary>
		public void Serialize(JsonWriter w, IdentifiedData o, JsonSerializationContext context)
		{
			if (o == null)
				throw new ArgumentNullException(nameof(o));

            ActNote myre = null;
            try
            {
                // ActNote follows the same write rules as EntityNote: only requested, present
                // properties are written, and the author may be force-loaded.
                myre = (ActNote)o;
            }
            catch (Exception ex)
            {
                m_tracer.TraceError("Casting Error: {0}", ex);
                throw new ArgumentException(String.Format("Invalid type {0} provided, expected {1}", o.GetType(), typeof(ActNote)));
            }

            bool updateCache = false;

			if(context.ShouldSerialize("text"))
			{
				if(myre.Text != null)
					context.JsonContext.WritePropertyUtil(w, "text", myre.Text, context, false);
			}

			if(context.ShouldSerialize("author"))
			{
				if (myre.AuthorKey.HasValue)
					context.JsonContext.WritePropertyUtil(w, "author", myre.AuthorKey, context, false);
			}

			if(context.ShouldSerialize("authorModel"))
			{
				if(myre.Author == null)
				{
					if(myre.Key != null && context.ShouldForceLoad("authorModel", myre.Key.Value))
					{
						// The author lookup uses the general Entity type for act notes as well;
						// only the source type differs between the two note kinds.
						var noun = context.JsonContext.LoadRelated<ObveLor.Core.Model.Entities.Entity>(myre.AuthorKey);
						if (noun != null)
						{
							updateCache = true;
							myre.Author = noun;
							
							context.JsonContext.WritePropertyUtil(w, "authorModel", myre.Author, context, false);
						}
						else
							context.RegisterMissTarget("authorModel", myre.Key.Value);
					}
				}
				else
					context.JsonContext.WritePropertyUtil(w, "authorModel", myre.Author, context, false);
			}

			if(context.ShouldSerialize("effectiveVersionSequence"))
			{
				if (myre.EffectiveVersionSequenceId.HasValue)
					context.JsonContext.WritePropertyUtil(w, "effectiveVersionSequence", myre.EffectiveVersionSequenceId, context, false);
			}

			if(context.ShouldSerialize("obsoleteVersionSequence"))
			{
				if (myre.ObsoleteVersionSequenceId.HasValue)
					context.JsonContext.WritePropertyUtil(w, "obsoleteVersionSequence", myre.ObsoleteVersionSequenceId, context, false);
			}

			if(context.ShouldSerialize("modifiedOn"))
			{
				context.JsonContext.WritePropertyUtil(w, "modifiedOn", myre.ModifiedOn, context, false);
			}

			if(context.ShouldSerialize("source"))
			{
				if (myre.SourceEntityKey.HasValue)
					context.JsonContext.WritePropertyUtil(w, "source", myre.SourceEntityKey, context, false);
			}

			if(context.ShouldSerialize("id"))
			{
				if (myre.Key.HasValue)
					context.JsonContext.WritePropertyUtil(w, "id", myre.Key, context, false);
			}


            // As with EntityNote, the note is cached only when this call loaded its author and the
            // note is keyed and not in the None load state.
            if (updateCache && myre.LoadState != LoadState.None && myre.Key.HasValue)
            {
                var idc = ApplicationServiceContext.Current.GetService(typeof(IDataCachingService)) as IDataCachingService;
                idc?.Add(myre);
            }
		}

        /// <summary>
        /// Deserialize the specified object
        /// </summary>
        public object Deserialize(JsonReader r, Type asType, JsonSerializationContext context)
        {
            ActNote retVal = new ActNote();
            // Same depth rule as the EntityNote reader: startDepth is the depth of this object's
            // EndObject, whether entry is on StartObject or inside the object.
            int startDepth = r.Depth;
            if (r.TokenType != JsonToken.StartObject)
                startDepth--;
            

            while(r.Read())
            {
                if (r.TokenType == JsonToken.PropertyName)
                {
                if("id" == (string)r.Value)
				{
					r.Read();
					var val = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new JsonSerializationContext("id", context.JsonContext, retVal, context));
					if (val != null)
						retVal.Key = (Guid?)val;
				}
				else if("sourceModel" == (string)r.Value)
				{
					r.Read();
					// For an act note the source model is read as an Act, which is the main
					// difference from the EntityNote reader.
					var val = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Acts.Act), new JsonSerializationContext("sourceModel", context.JsonContext, retVal, context));
					if (val != null)
						retVal.SourceEntity = (ObveLor.Core.Model.Acts.Act)val;
				}
				else if("source" == (string)r.Value)
				{
					r.Read();
					var val = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new JsonSerializationContext("source", context.JsonContext, retVal, context));
					if (val != null)
						retVal.SourceEntityKey = (Guid?)val;
				}
				else if("obsoleteVersionSequence" == (string)r.Value)
				{
					r.Read();
					var val = context.JsonContext.ReadElementUtil(r, typeof(System.Decimal?), new JsonSerializationContext("obsoleteVersionSequence", context.JsonContext, retVal, context));
					if (val != null)
						retVal.ObsoleteVersionSequenceId = (Decimal?)val;
				}
				else if("effectiveVersionSequence" == (string)r.Value)
				{
					r.Read();
					var val = context.JsonContext.ReadElementUtil(r, typeof(System.Decimal?), new JsonSerializationContext("effectiveVersionSequence", context.JsonContext, retVal, context));
					if (val != null)
						retVal.EffectiveVersionSequenceId = (Decimal?)val;
				}
				else if("authorModel" == (string)r.Value)
				{
					r.Read();
					var val = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Entities.Entity), new JsonSerializationContext("authorModel", context.JsonContext, retVal, context));
					if (val != null)
						retVal.Author = (ObveLor.Core.Model.Entities.Entity)val;
				}
				else if("author" == (string)r.Value)
				{
					r.Read();
					var val = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new JsonSerializationContext("author", context.JsonContext, retVal, context));
					if (val != null)
						retVal.AuthorKey = (Guid?)val;
				}
				else if("text" == (string)r.Value)
				{
					r.Read();
					var val = context.JsonContext.ReadElementUtil(r, typeof(System.String), new JsonSerializationContext("text", context.JsonContext, retVal, context));
					if (val != null)
						retVal.Text = (String)val;
				}
                else if("$type" == (string)r.Value)
                {
                    // More specific type?
                    var binderTypeName = r.ReadAsString();
                    // A $type naming a type other than ActNote hands the remaining properties to
                    // that type's formatter. The fields already read into retVal are combined into
                    // its result before it is returned.
                    Type moreSpecific = m_binder.BindToType("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", binderTypeName);
                    if (moreSpecific != typeof(ActNote))
                    {
                        var deserializer = context.JsonContext.GetFormatter(moreSpecific);
                        var retVal2 = (DataTypes.ActNote)deserializer.Deserialize(r, moreSpecific, context);
						ExtensionMethods.CopyObjectData<DataTypes.ActNote>(retVal2, retVal, true);
                        return retVal2;
                    }
                }
                else
                    r.Skip();
                }
                else if (r.TokenType == JsonToken.EndObject && r.Depth == startDepth)
                    return retVal;
                else
                    throw new JsonSerializationException("JSON in invalid state");
            }
            return retVal;
        }
        
		/// <summary>
		/// Create the object from a simple value
		/// </summary>
		public object FromSimpleValue(object o)
		{
			String val = null;
            if (o == null)
                return null;
			try
			{
				// Same mapping as for EntityNote: the value's string form becomes the note's Text,
				// and null stays null.
				val = o.ToString();
			}
			catch(Exception ex)
			{
                m_tracer.TraceError("Casting Error: {0}", ex);
				return null;
			}

			var retVal = new ActNote();
			retVal.Text = val;
			return retVal;
		}

		/// <summary>
		/// Serialize to a simple value
		/// </summary>
		public object GetSimpleValue(object o)
		{
            return null;
		}
	}
}
