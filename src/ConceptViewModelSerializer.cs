/*
 * Converts Concept objects to and from JSON for the view model layer. Serialize goes through a
 * fixed list of JSON property names and asks the SerializationContext whether each one should be
 * written. It skips null or empty values, and for absent related objects or collections it may
 * load them, write them, and then put the changed instance into the data caching service.
 * Deserialize reads the tokens of one JSON object and maps each known property name onto a Concept
 * member. It skips unknown names and hands the rest of the object to another formatter when $type
 * names a different type.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using ObveLor.Core.Applets.ViewModel.Json;
using ObveLor.Core.Diagnostics;
using ObveLor.Core.Model.Json;
using ObveLor.Core.Model.Serialization;
using ObveLor.Core.Services;
using ObveLor.Core.Applets.ViewModel;
using ObveLor.Core.Model;
using ObveLor.Core.Model.Security;
using ObveLor.Core.Model.DataTypes;

namespace ObveLor.Core.Model.Json.Formatter
{
	/// <summary>
	/// Represents a ViewModelSerializer for the concept class
	/// </summary>
	public class ConceptViewModelSerializer : IJsonViewModelTypeFormatter
	{
		/// <summary>
		/// Gets the type that is handled by this serializer
		/// </summary>
		public Type HandlesType
		{
			// The returned type is fixed and does not vary per call or per context.
			get
			{
				return typeof(ObveLor.Core.Model.DataTypes.Concept);
			}
		}

		/// <summary>
		/// Serialize the specified object to the JSON stream
		/// </summary>
		public void Serialize(JsonWriter w, IdentifiedData o, JsonSerializationContext context)
		{
			// Objectify
			if(o == null)
				throw new ArgumentNullException(nameof(o));
			// instance is declared outside the try so it stays in scope for every property block
			// below.
			ObveLor.Core.Model.DataTypes.Concept instance = null;
			// bf becomes true when any force load below fills a member of the instance, and it
			// decides at the end whether the instance goes to the cache.
			Boolean bf = false;
			// An explicit cast throws for any IdentifiedData that is neither a Concept nor a
			// subclass of it; null was already rejected above, so the catch only sees type
			// mismatches.
			try
			{ instance = (ObveLor.Core.Model.DataTypes.Concept)o; }
			catch(Exception e) 
			{
				// The caught exception is traced and then replaced by an ArgumentException naming
				// the actual and expected types, so callers get an argument error rather than an
				// InvalidCastException.
				m_tracer.TraceError($"Casting Error: {e}");
				throw new ArgumentException($"Invalid type {o.GetType()} provided, expected {typeof(ObveLor.Core.Model.DataTypes.Concept)}");
			}
			
			

			// Start write the object
			if(((SerializationContext)context).ShouldSerialize("isReadonly")) {
			    // IsSystemConcept is a plain Boolean, so there is no empty case to skip: whenever
			    // the context allows isReadonly it is written, false included.
			    context.JsonContext.WritePropertyUtil(w, "isReadonly", instance.IsSystemConcept, context, false);
			}
			

			// Start write the object
			if(((SerializationContext)context).ShouldSerialize("mnemonic")) {

				#pragma warning disable CS1717 // Assignment made to same variable; did you mean to assign something else?
				// Each scalar block follows the same pattern: the property is written only when
				// the context allows it and the value differs from its default, so a null mnemonic
				// produces no mnemonic key at all rather than a JSON null.
				if((instance.Mnemonic == (default(System.String))))
					#pragma warning restore CS1717 // Assignment made to same variable; did you mean to assign something else?

					{
						

					}else {
					    // Every property goes through the JSON context's WritePropertyUtil with
					    // the same writer and serialization context, and the final argument is
					    // false in every call in this method.
					    context.JsonContext.WritePropertyUtil(w, "mnemonic", instance.Mnemonic, context, false);
					}

			}
			

			// Start write the object
			if(((SerializationContext)context).ShouldSerialize("statusConcept")) {

				#pragma warning disable CS1717 // Assignment made to same variable; did you mean to assign something else?
				// The key and the model of a relation are separate JSON properties; statusConcept
				// carries only the Guid and is omitted when StatusConceptKey is null.
				if((instance.StatusConceptKey == (default(System.Nullable<System.Guid>))))
					#pragma warning restore CS1717 // Assignment made to same variable; did you mean to assign something else?

					{
						

					}else {
					    context.JsonContext.WritePropertyUtil(w, "statusConcept", instance.StatusConceptKey, context, false);
					}

			}
			

			// Start write the object
			if(((SerializationContext)context).ShouldSerialize("statusConceptModel")) {

				#pragma warning disable CS1717 // Assignment made to same variable; did you mean to assign something else?
				// When StatusConcept is not populated, this block may try to fill it instead of
				// skipping it; when it is populated, it is written directly in the else branch.
				if((instance.StatusConcept == (default(ObveLor.Core.Model.DataTypes.Concept))))
					#pragma warning restore CS1717 // Assignment made to same variable; did you mean to assign something else?

					{
						// Force load
						if(instance.Key.HasValue && ((SerializationContext)context).ShouldForceLoad("statusConceptModel", instance.Key.Value)) 
						{ 
						     // A force load runs only when the concept has its own Key and the
						     // context's ShouldForceLoad agrees for this property and that Key;
						     // the related object is then looked up by StatusConceptKey, not by
						     // the concept's Key.
						     var loadedObj = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept>(instance.StatusConceptKey);
						     // A null result means nothing was loaded, so the miss is recorded on
						     // the context under the property name and the concept's Key, and no
						     // statusConceptModel property is written.
						     if(loadedObj != null)
						     {
						          // The loaded object is stored on the instance before it is
						          // written, so serializing changes the caller's Concept as a side
						          // effect.
						          instance.StatusConcept = loadedObj;
						          // Marks that the instance now holds loaded data, which makes it
						          // a candidate for the cache step at the end of Serialize.
						          bf = true;
						          context.JsonContext.WritePropertyUtil(w, "statusConceptModel", instance.StatusConcept, context, false);
						     }
						     else
						          ((SerializationContext)context).RegisterMissTarget("statusConceptModel", instance.Key.Value);
						}
						

					}else {
					    context.JsonContext.WritePropertyUtil(w, "statusConceptModel", instance.StatusConcept, context, false);
					}

			}
			

			// Start write the object
			if(((SerializationContext)context).ShouldSerialize("relationship")) {

				#pragma warning disable CS1717 // Assignment made to same variable; did you mean to assign something else?
				// A collection counts as absent when it is null or its Count is 0, so an empty
				// list is treated the same as a missing one and may trigger a force load.
				if((instance.Relationship == (default(System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.ConceptRelationship>))) || (instance.Relationship.Count == 0))
					#pragma warning restore CS1717 // Assignment made to same variable; did you mean to assign something else?

					{
						// Force load
						if(instance.Key.HasValue && ((SerializationContext)context).ShouldForceLoad("relationship", instance.Key.Value)) 
						{ 
						     // Unlike the single-object loads, collections are looked up by the
						     // concept's own Key rather than by a related key, and the result is
						     // copied into a new List so it can be assigned to the list-typed
						     // member.
						     var loadedCollection = new List<ObveLor.Core.Model.DataTypes.ConceptRelationship>(context.JsonContext.LoadCollection<ObveLor.Core.Model.DataTypes.ConceptRelationship>(instance.Key.Value));
						     // Only a non-empty result replaces the member and is written; an
						     // empty load records a miss and leaves the member as it was, so no
						     // relationship property appears.
						     if(loadedCollection.Count > 0)
						     {
						          instance.Relationship = loadedCollection;
						          bf = true;
						          context.JsonContext.WritePropertyUtil(w, "relationship", instance.Relationship, context, false);
						     }
						     else
						          ((SerializationContext)context).RegisterMissTarget("relationship", instance.Key.Value);
						}
						

					}else {
					    context.JsonContext.WritePropertyUtil(w, "relationship", instance.Relationship, context, false);
					}

			}
			

			// Start write the object
			if(((SerializationContext)context).ShouldSerialize("conceptClass")) {

				#pragma warning disable CS1717 // Assignment made to same variable; did you mean to assign something else?
				// ClassKey is written as conceptClass on its own, and the conceptClassModel block
				// below handles the full object separately.
				if((instance.ClassKey == (default(System.Nullable<System.Guid>))))
					#pragma warning restore CS1717 // Assignment made to same variable; did you mean to assign something else?

					{
						

					}else {
					    context.JsonContext.WritePropertyUtil(w, "conceptClass", instance.ClassKey, context, false);
					}

			}
			

			// Start write the object
			if(((SerializationContext)context).ShouldSerialize("conceptClassModel")) {

				#pragma warning disable CS1717 // Assignment made to same variable; did you mean to assign something else?
				if((instance.Class == (default(ObveLor.Core.Model.DataTypes.ConceptClass))))
					#pragma warning restore CS1717 // Assignment made to same variable; did you mean to assign something else?

					{
						// Force load
						if(instance.Key.HasValue && ((SerializationContext)context).ShouldForceLoad("conceptClassModel", instance.Key.Value)) 
						{ 
						     // Same force-load pattern as statusConceptModel, but looked up by
						     // ClassKey and typed as ConceptClass.
						     var loadedObj = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.ConceptClass>(instance.ClassKey);
						     if(loadedObj != null)
						     {
						          instance.Class = loadedObj;
						          bf = true;
						          context.JsonContext.WritePropertyUtil(w, "conceptClassModel", instance.Class, context, false);
						     }
						     else
						          ((SerializationContext)context).RegisterMissTarget("conceptClassModel", instance.Key.Value);
						}
						

					}else {
					    context.JsonContext.WritePropertyUtil(w, "conceptClassModel", instance.Class, context, false);
					}

			}
			

			// Start write the object
			if(((SerializationContext)context).ShouldSerialize("referenceTerm")) {

				#pragma warning disable CS1717 // Assignment made to same variable; did you mean to assign something else?
				// ReferenceTerms is written under the singular name referenceTerm, which is also
				// the name Deserialize matches.
				if((instance.ReferenceTerms == (default(System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.ConceptReferenceTerm>))) || (instance.ReferenceTerms.Count == 0))
					#pragma warning restore CS1717 // Assignment made to same variable; did you mean to assign something else?

					{
						// Force load
						if(instance.Key.HasValue && ((SerializationContext)context).ShouldForceLoad("referenceTerm", instance.Key.Value)) 
						{ 
						     var loadedCollection = new List<ObveLor.Core.Model.DataTypes.ConceptReferenceTerm>(context.JsonContext.LoadCollection<ObveLor.Core.Model.DataTypes.ConceptReferenceTerm>(instance.Key.Value));
						     if(loadedCollection.Count > 0)
						     {
						          instance.ReferenceTerms = loadedCollection;
						          bf = true;
						          context.JsonContext.WritePropertyUtil(w, "referenceTerm", instance.ReferenceTerms, context, false);
						     }
						     else
						          ((SerializationContext)context).RegisterMissTarget("referenceTerm", instance.Key.Value);
						}
						

					}else {
					    context.JsonContext.WritePropertyUtil(w, "referenceTerm", instance.ReferenceTerms, context, false);
					}

			}
			

			// Start write the object
			if(((SerializationContext)context).ShouldSerialize("name")) {

				#pragma warning disable CS1717 // Assignment made to same variable; did you mean to assign something else?
				// ConceptNames goes out under the name name; as with the other collections, both
				// null and empty fall into the force-load branch.
				if((instance.ConceptNames == (default(System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.ConceptName>))) || (instance.ConceptNames.Count == 0))
					#pragma warning restore CS1717 // Assignment made to same variable; did you mean to assign something else?

					{
						// Force load
						if(instance.Key.HasValue && ((SerializationContext)context).ShouldForceLoad("name", instance.Key.Value)) 
						{ 
						     var loadedCollection = new List<ObveLor.Core.Model.DataTypes.ConceptName>(context.JsonContext.LoadCollection<ObveLor.Core.Model.DataTypes.ConceptName>(instance.Key.Value));
						     if(loadedCollection.Count > 0)
						     {
						          instance.ConceptNames = loadedCollection;
						          bf = true;
						          context.JsonContext.WritePropertyUtil(w, "name", instance.ConceptNames, context, false);
						     }
						     else
						          ((SerializationContext)context).RegisterMissTarget("name", instance.Key.Value);
						}
						

					}else {
					    context.JsonContext.WritePropertyUtil(w, "name", instance.ConceptNames, context, false);
					}

			}
			
			

			// Start write the object
			if(((SerializationContext)context).ShouldSerialize("conceptSet")) {

				#pragma warning disable CS1717 // Assignment made to same variable; did you mean to assign something else?
				// ConceptSetsXml holds Guids only and is never force-loaded, so a null or empty
				// list simply produces no conceptSet property.
				if((instance.ConceptSetsXml == (default(System.Collections.Generic.List<System.Guid>))) || (instance.ConceptSetsXml.Count == 0))
					#pragma warning restore CS1717 // Assignment made to same variable; did you mean to assign something else?

					{
						

					}else {
					    context.JsonContext.WritePropertyUtil(w, "conceptSet", instance.ConceptSetsXml, context, false);
					}

			}
			

			// Start write the object
			if(((SerializationContext)context).ShouldSerialize("previousVersion")) {

				#pragma warning disable CS1717 // Assignment made to same variable; did you mean to assign something else?
				// Version metadata follows: previousVersion, version and sequence are each omitted
				// when null.
				if((instance.PreviousVersionKey == (default(System.Nullable<System.Guid>))))
					#pragma warning restore CS1717 // Assignment made to same variable; did you mean to assign something else?

					{
						

					}else {
					    context.JsonContext.WritePropertyUtil(w, "previousVersion", instance.PreviousVersionKey, context, false);
					}

			}
			

			// Start write the object
			if(((SerializationContext)context).ShouldSerialize("version")) {

				#pragma warning disable CS1717 // Assignment made to same variable; did you mean to assign something else?
				if((instance.VersionKey == (default(System.Nullable<System.Guid>))))
					#pragma warning restore CS1717 // Assignment made to same variable; did you mean to assign something else?

					{
						

					}else {
					    context.JsonContext.WritePropertyUtil(w, "version", instance.VersionKey, context, false);
					}

			}
			

			// Start write the object
			if(((SerializationContext)context).ShouldSerialize("sequence")) {

				#pragma warning disable CS1717 // Assignment made to same variable; did you mean to assign something else?
				// VersionSequence is a nullable decimal, so a value of 0 is still written and only
				// null is skipped.
				if((instance.VersionSequence == (default(System.Nullable<System.Decimal>))))
					#pragma warning restore CS1717 // Assignment made to same variable; did you mean to assign something else?

					{
						

					}else {
					    context.JsonContext.WritePropertyUtil(w, "sequence", instance.VersionSequence, context, false);
					}

			}
			

			// Start write the object
			if(((SerializationContext)context).ShouldSerialize("creationTimeModel")) {
			    // CreationTime is written without a default check, so creationTimeModel appears
			    // whenever the context allows it, even when the value is the default
			    // DateTimeOffset.
			    context.JsonContext.WritePropertyUtil(w, "creationTimeModel", instance.CreationTime, context, false);
			}
			

			// Start write the object
			if(((SerializationContext)context).ShouldSerialize("creationTime")) {

				#pragma warning disable CS1717 // Assignment made to same variable; did you mean to assign something else?
				// Each time is offered under two names, the model value as creationTimeModel and
				// the string held in CreationTimeXml as creationTime, and the context decides
				// which of them are emitted.
				if((instance.CreationTimeXml == (default(System.String))))
					#pragma warning restore CS1717 // Assignment made to same variable; did you mean to assign something else?

					{
						

					}else {
					    context.JsonContext.WritePropertyUtil(w, "creationTime", instance.CreationTimeXml, context, false);
					}

			}
			

			// Start write the object
			if(((SerializationContext)context).ShouldSerialize("obsoletionTimeModel")) {

				#pragma warning disable CS1717 // Assignment made to same variable; did you mean to assign something else?
				// Unlike CreationTime, ObsoletionTime is nullable, so obsoletionTimeModel is
				// skipped when it is null.
				if((instance.ObsoletionTime == (default(System.Nullable<System.DateTimeOffset>))))
					#pragma warning restore CS1717 // Assignment made to same variable; did you mean to assign something else?

					{
						

					}else {
					    context.JsonContext.WritePropertyUtil(w, "obsoletionTimeModel", instance.ObsoletionTime, context, false);
					}

			}
			

			// Start write the object
			if(((SerializationContext)context).ShouldSerialize("obsoletionTime")) {

				#pragma warning disable CS1717 // Assignment made to same variable; did you mean to assign something else?
				if((instance.ObsoletionTimeXml == (default(System.String))))
					#pragma warning restore CS1717 // Assignment made to same variable; did you mean to assign something else?

					{
						

					}else {
					    context.JsonContext.WritePropertyUtil(w, "obsoletionTime", instance.ObsoletionTimeXml, context, false);
					}

			}
			

			// Start write the object
			if(((SerializationContext)context).ShouldSerialize("createdBy")) {

				#pragma warning disable CS1717 // Assignment made to same variable; did you mean to assign something else?
				// Only the creator and obsoleter keys are written here; Deserialize also reads
				// createdByModel and obsoletedByModel, but Serialize does not emit them.
				if((instance.CreatedByKey == (default(System.Nullable<System.Guid>))))
					#pragma warning restore CS1717 // Assignment made to same variable; did you mean to assign something else?

					{
						

					}else {
					    context.JsonContext.WritePropertyUtil(w, "createdBy", instance.CreatedByKey, context, false);
					}

			}
			

			// Start write the object
			if(((SerializationContext)context).ShouldSerialize("obsoletedBy")) {

				#pragma warning disable CS1717 // Assignment made to same variable; did you mean to assign something else?
				if((instance.ObsoletedByKey == (default(System.Nullable<System.Guid>))))
					#pragma warning restore CS1717 // Assignment made to same variable; did you mean to assign something else?

					{
						

					}else {
					    context.JsonContext.WritePropertyUtil(w, "obsoletedBy", instance.ObsoletedByKey, context, false);
					}

			}
			

			// Start write the object
			if(((SerializationContext)context).ShouldSerialize("id")) {

				#pragma warning disable CS1717 // Assignment made to same variable; did you mean to assign something else?
				// id is the last property written, and it is skipped for a concept without a Key.
				if((instance.Key == (default(System.Nullable<System.Guid>))))
					#pragma warning restore CS1717 // Assignment made to same variable; did you mean to assign something else?

					{
						

					}else {
					    context.JsonContext.WritePropertyUtil(w, "id", instance.Key, context, false);
					}

			}
			

			// Caching happens only when a force load changed the instance, its LoadState is not
			// None, and both Key and VersionKey are set; for example, a concept with Key and
			// VersionKey whose names were just loaded is cached, while one without a VersionKey is
			// not, even after loading.
			if(bf && instance.LoadState != LoadState.None && instance.Key.HasValue && instance.VersionKey.HasValue)
			{
			     // The caching service is resolved from the current application context on each
			     // call; if none is registered, the as-cast yields null and the null-conditional
			     // call skips caching.
			     var dc = ApplicationServiceContext.Current.GetService(typeof(IDataCachingService)) as IDataCachingService; dc?.Add(instance);
			}
    	}

		/// <summary>
		/// Deserialize the specified object from the reader stream
		/// </summary>
		public object Deserialize(JsonReader r, Type asType, JsonSerializationContext context)
		{
			// A fresh Concept collects the values read, and members whose property is missing keep
			// their constructor defaults.
			ObveLor.Core.Model.DataTypes.Concept retVal = new ObveLor.Core.Model.DataTypes.Concept();
			// nd is the depth of the EndObject that closes this object: if the reader sits on the
			// StartObject at depth 2, nd is 2; if it has already moved inside, for example onto a
			// property at depth 3, nd drops to 2 so the same closing token still matches.
			int nd = r.Depth;
			if(r.TokenType != JsonToken.StartObject)
			    nd--;
			// Each iteration expects either a property name or the closing EndObject at depth nd;
			// any other token throws, so a value must be fully consumed inside the branch that
			// read its name.
			while(r.Read())
			{
			    // Property names without a matching branch are skipped together with their value,
			    // so extra JSON properties are ignored rather than rejected.
			    if(r.TokenType == JsonToken.PropertyName)
			    {
			        if("id" == r.Value as string)
			        {
			            // Each matched branch first moves from the name onto its value, then reads
			            // it with a child context that names the property and carries retVal as
			            // the owning object.
			            r.Read();
			            var pValue = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>), new JsonSerializationContext("id", context.JsonContext, retVal, context));
			            // A null read leaves the member untouched, so an explicit JSON null ends
			            // up the same as an absent property.
			            if(pValue != null)
			                 retVal.Key = (System.Nullable<System.Guid>)pValue;
			        }
			        else if("obsoletedBy" == r.Value as string)
			        {
			            r.Read();
			            var pValue = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>), new JsonSerializationContext("obsoletedBy", context.JsonContext, retVal, context));
			            if(pValue != null)
			                 retVal.ObsoletedByKey = (System.Nullable<System.Guid>)pValue;
			        }
			        else if("createdBy" == r.Value as string)
			        {
			            r.Read();
			            var pValue = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>), new JsonSerializationContext("createdBy", context.JsonContext, retVal, context));
			            if(pValue != null)
			                 retVal.CreatedByKey = (System.Nullable<System.Guid>)pValue;
			        }
			        else if("obsoletedByModel" == r.Value as string)
			        {
			            // obsoletedByModel, createdByModel and conceptSetModel are accepted on
			            // input even though Serialize never writes them.
			            r.Read();
			            var pValue = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Security.SecurityUser), new JsonSerializationContext("obsoletedByModel", context.JsonContext, retVal, context));
			            if(pValue != null)
			                 retVal.ObsoletedBy = (ObveLor.Core.Model.Security.SecurityUser)pValue;
			        }
			        else if("createdByModel" == r.Value as string)
			        {
			            r.Read();
			            var pValue = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Security.SecurityUser), new JsonSerializationContext("createdByModel", context.JsonContext, retVal, context));
			            if(pValue != null)
			                 retVal.CreatedBy = (ObveLor.Core.Model.Security.SecurityUser)pValue;
			        }
			        else if("obsoletionTime" == r.Value as string)
			        {
			            r.Read();
			            var pValue = context.JsonContext.ReadElementUtil(r, typeof(System.String), new JsonSerializationContext("obsoletionTime", context.JsonContext, retVal, context));
			            if(pValue != null)
			                 retVal.ObsoletionTimeXml = (System.String)pValue;
			        }
			        else if("obsoletionTimeModel" == r.Value as string)
			        {
			            r.Read();
			            var pValue = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.DateTimeOffset>), new JsonSerializationContext("obsoletionTimeModel", context.JsonContext, retVal, context));
			            if(pValue != null)
			                 retVal.ObsoletionTime = (System.Nullable<System.DateTimeOffset>)pValue;
			        }
			        else if("creationTime" == r.Value as string)
			        {
			            r.Read();
			            var pValue = context.JsonContext.ReadElementUtil(r, typeof(System.String), new JsonSerializationContext("creationTime", context.JsonContext, retVal, context));
			            if(pValue != null)
			                 retVal.CreationTimeXml = (System.String)pValue;
			        }
			        else if("creationTimeModel" == r.Value as string)
			        {
			            r.Read();
			            // creationTimeModel is read as a non-nullable DateTimeOffset to match the
			            // model member, and a null result is simply not assigned.
			            var pValue = context.JsonContext.ReadElementUtil(r, typeof(System.DateTimeOffset), new JsonSerializationContext("creationTimeModel", context.JsonContext, retVal, context));
			            if(pValue != null)
			                 retVal.CreationTime = (System.DateTimeOffset)pValue;
			        }
			        else if("sequence" == r.Value as string)
			        {
			            r.Read();
			            var pValue = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Decimal>), new JsonSerializationContext("sequence", context.JsonContext, retVal, context));
			            if(pValue != null)
			                 retVal.VersionSequence = (System.Nullable<System.Decimal>)pValue;
			        }
			        else if("version" == r.Value as string)
			        {
			            r.Read();
			            var pValue = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>), new JsonSerializationContext("version", context.JsonContext, retVal, context));
			            if(pValue != null)
			                 retVal.VersionKey = (System.Nullable<System.Guid>)pValue;
			        }
			        else if("previousVersion" == r.Value as string)
			        {
			            r.Read();
			            var pValue = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>), new JsonSerializationContext("previousVersion", context.JsonContext, retVal, context));
			            if(pValue != null)
			                 retVal.PreviousVersionKey = (System.Nullable<System.Guid>)pValue;
			        }
			        else if("conceptSetModel" == r.Value as string)
			        {
			            r.Read();
			            var pValue = context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.ConceptSet>), new JsonSerializationContext("conceptSetModel", context.JsonContext, retVal, context));
			            if(pValue != null)
			                 retVal.ConceptSets = (System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.ConceptSet>)pValue;
			        }
			        else if("conceptSet" == r.Value as string)
			        {
			            r.Read();
			            var pValue = context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<System.Guid>), new JsonSerializationContext("conceptSet", context.JsonContext, retVal, context));
			            if(pValue != null)
			                 retVal.ConceptSetsXml = (System.Collections.Generic.List<System.Guid>)pValue;
			        }
			        else if("name" == r.Value as string)
			        {
			            r.Read();
			            var pValue = context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.ConceptName>), new JsonSerializationContext("name", context.JsonContext, retVal, context));
			            if(pValue != null)
			                 retVal.ConceptNames = (System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.ConceptName>)pValue;
			        }
			        else if("referenceTerm" == r.Value as string)
			        {
			            r.Read();
			            var pValue = context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.ConceptReferenceTerm>), new JsonSerializationContext("referenceTerm", context.JsonContext, retVal, context));
			            if(pValue != null)
			                 retVal.ReferenceTerms = (System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.ConceptReferenceTerm>)pValue;
			        }
			        else if("conceptClassModel" == r.Value as string)
			        {
			            r.Read();
			            var pValue = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.ConceptClass), new JsonSerializationContext("conceptClassModel", context.JsonContext, retVal, context));
			            if(pValue != null)
			                 retVal.Class = (ObveLor.Core.Model.DataTypes.ConceptClass)pValue;
			        }
			        else if("conceptClass" == r.Value as string)
			        {
			            r.Read();
			            var pValue = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>), new JsonSerializationContext("conceptClass", context.JsonContext, retVal, context));
			            if(pValue != null)
			                 retVal.ClassKey = (System.Nullable<System.Guid>)pValue;
			        }
			        else if("relationship" == r.Value as string)
			        {
			            r.Read();
			            var pValue = context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.ConceptRelationship>), new JsonSerializationContext("relationship", context.JsonContext, retVal, context));
			            if(pValue != null)
			                 retVal.Relationship = (System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.ConceptRelationship>)pValue;
			        }
			        else if("statusConceptModel" == r.Value as string)
			        {
			            r.Read();
			            var pValue = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new JsonSerializationContext("statusConceptModel", context.JsonContext, retVal, context));
			            if(pValue != null)
			                 retVal.StatusConcept = (ObveLor.Core.Model.DataTypes.Concept)pValue;
			        }
			        else if("statusConcept" == r.Value as string)
			        {
			            r.Read();
			            var pValue = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>), new JsonSerializationContext("statusConcept", context.JsonContext, retVal, context));
			            if(pValue != null)
			                 retVal.StatusConceptKey = (System.Nullable<System.Guid>)pValue;
			        }
			        else if("mnemonic" == r.Value as string)
			        {
			            r.Read();
			            var pValue = context.JsonContext.ReadElementUtil(r, typeof(System.String), new JsonSerializationContext("mnemonic", context.JsonContext, retVal, context));
			            if(pValue != null)
			                 retVal.Mnemonic = (System.String)pValue;
			        }
			        else if("isReadonly" == r.Value as string)
			        {
			            r.Read();
			            // isReadonly maps back onto IsSystemConcept, the same pairing Serialize
			            // uses.
			            var pValue = context.JsonContext.ReadElementUtil(r, typeof(System.Boolean), new JsonSerializationContext("isReadonly", context.JsonContext, retVal, context));
			            if(pValue != null)
			                 retVal.IsSystemConcept = (System.Boolean)pValue;
			        }
			        else if("$type" == r.Value as string)
			        {
			            // The $type value is read as a string and resolved by the binder against a
			            // fixed assembly name; this is the only use of m_binder in this class.
			            var overrideType = m_binder.BindToType("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString());
			            // When the resolved type is Concept itself, nothing changes and reading
			            // continues; otherwise the rest of the object is handed to the formatter
			            // for that type, which reads on from the same reader position.
			            if(overrideType != typeof(ObveLor.Core.Model.DataTypes.Concept))
			            {
			                var dd = (ObveLor.Core.Model.DataTypes.Concept)context.JsonContext.GetFormatter(overrideType).Deserialize(r, overrideType, context);
			                // The delegated result and the retVal holding properties read before
			                // $type are passed to CopyObjectData with true, and the delegated
			                // instance, not retVal, is what the caller receives.
			                ExtensionMethods.CopyObjectData(dd, retVal, true);
			                // Returning here ends this loop without the depth check against nd, so
			                // where the reader stops is left to the delegated formatter.
			                return dd;
			            }
			        }
			        else
			            r.Skip();
			    }
			    else if(r.TokenType == JsonToken.EndObject && r.Depth == nd)
			        return retVal;
			    else
			        throw new JsonSerializationException("JSON in invalid state");
			}
			// Reached only if the reader runs out of tokens before the closing EndObject, in which
			// case the partly filled instance is returned without an error.
			return retVal;
		}

		/// <summary>
		/// Gets the simple value of <paramref name="o"/>
		/// </summary>
		public object GetSimpleValue(object o)
		{
			// Returns null for any input, since Concept has no simple scalar form in this
			// formatter.
			return null;
		}

		/// <summary>
		/// Creates an instance form the specified simple value
		/// </summary>
		public object FromSimpleValue(object o)
		{
			// Likewise returns null for any input, so no Concept is ever built from a simple value
			// here.
			return null;
		}

		/// <summary>
		/// Binder used to resolve overridden types
		/// </summary>
		private ModelSerializationBinder m_binder = new ModelSerializationBinder();

		/// <summary>
		/// Tracer for this class
		/// </summary>
		private Tracer m_tracer = Tracer.GetTracer(typeof(ConceptViewModelSerializer));
	}
}
