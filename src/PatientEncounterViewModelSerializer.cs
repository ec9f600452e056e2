/*
 * Converts PatientEncounter objects to and from the JSON view-model form, writing and reading each
 * property under its JSON name through the shared JsonContext helpers. Serialize goes through a
 * fixed list of properties and asks the serialization context which ones to emit. Related
 * concepts, the template and child collections that are not yet populated may be loaded through
 * the context, stored back on the encounter and, if any load succeeds, passed to a data caching
 * service. Deserialize reads property names in any order into a new PatientEncounter, skips
 * unknown names, and hands off to another formatter when $type binds to a different type. Both
 * simple-value conversions return null.
 */
using ObveLor.Core.Applets.ViewModel;
using ObveLor.Core.Model.Serialization;
using ObveLor.Core.Applets.ViewModel.Json;
using ObveLor.Core.Diagnostics;
using Newtonsoft.Json;
using System;
using ObveLor.Core.Model;
using ObveLor.Core.Model.Acts;
using ObveLor.Core.Model.Attributes;
using System.Linq;
using ObveLor.Core.Model.Constants;
using ObveLor.Core.Model.Collection;
using ObveLor.Core.Exceptions;
using ObveLor.Core.Services;
using System.Collections.Generic;
using ObveLor.Core.Model.DataTypes;
using ObveLor.Core.Model.Query;
using ObveLor.Core.Model.Security;

namespace ObveLor.Core.Model.Json.Formatter
{
	/// <summary>A PatientEncounterViewModelSerializer attempts to serialize/dseserialize patient encounter's to/from simple view population dictionaries.</summary>
	public class PatientEncounterViewModelSerializer : IJsonViewModelTypeFormatter
	{
		/// <summary>Represents a ModelSerializationBinder which can bind to modeled types.</summary>
		private ModelSerializationBinder m_binder = new ModelSerializationBinder ();

		/// <summary>Represents a Tracer for which debug and informational information can be written.</summary>
		private Tracer m_tracer = Tracer.GetTracer (typeof(PatientEncounterViewModelSerializer));

		/// <summary>Gets the type that this serializer handles.</summary>
		public Type HandlesType {
			// Reports the one type this formatter handles; Serialize casts its input to this type,
			// and Deserialize starts from a new instance of it.
			get {
				return typeof(PatientEncounter);
			}
		}

		/// <summary>Serialize the patient encounter's view model.</summary>
		/// <param name="w">The JsonWriter which can be used to generate the Json object.</param>
		/// <param name="o">The object to be serialized.</param>
		/// <param name="context">The context under which the object is being serialized.</param>
		public void Serialize (JsonWriter w, IdentifiedData o, JsonSerializationContext context)
		{
			// A null object is rejected before the cast, so the caller gets ArgumentNullException
			// instead of the ArgumentException that the failed cast below would produce.
			if (o == null)
				throw new ArgumentNullException ("o");
			// data is the same reference as o once the cast succeeds. Related objects loaded below
			// are assigned to it, so the caller's encounter comes back more populated than it went
			// in.
			var data = default(PatientEncounter);
			var actualContext = default(JsonSerializationContext);
			// hasLoaded becomes true as soon as any property is filled by a load from the context.
			// It alone decides at the end whether the encounter is offered to the caching service.
			bool hasLoaded = false;
			try {
				// A plain cast throws InvalidCastException for any other IdentifiedData type. That
				// exception is logged through the tracer and rethrown as ArgumentException naming
				// the actual and expected types.
				data = (PatientEncounter)o;
			} catch (Exception ex) {
				this.m_tracer.TraceError ("Casting Error: {0}", ex);
				throw new ArgumentException (String.Format ("Invalid type {0} provided, expected {1}", o.GetType (), typeof(PatientEncounter)));
			}
			// Each block first asks the context whether this JSON name is wanted. A key is written
			// only when it has a value, so a missing key leaves the property out of the output
			// instead of writing null.
			if (context.ShouldSerialize ("dischargeDisposition")) {
				if (data.DischargeDispositionKey.HasValue)
					context.JsonContext.WritePropertyUtil (w, "dischargeDisposition", data.DischargeDispositionKey, context, false);
			}
			// Model properties follow one pattern. An object already set on the encounter is
			// written as is. If it is null, it is loaded only when the encounter has a key and the
			// context asks to force-load this name for that key. A found object is stored, written
			// and counted in hasLoaded; a null result is recorded with RegisterMissTarget and
			// nothing is written.
			if (context.ShouldSerialize ("dischargeDispositionModel")) {
				if ((data.DischargeDisposition == null)) {
					// Without an encounter key there is nothing to tie the force-load decision or
					// a miss record to, so the model property is silently left out.
					if (data.Key.HasValue && context.ShouldForceLoad("dischargeDispositionModel", data.Key.Value))
					{
						var item_dischargeDispositionModel = default(Concept);
						// The lookup uses the disposition key, not the encounter key, so the
						// concept is fetched by its own identifier.
						item_dischargeDispositionModel = context.JsonContext.LoadRelated<Concept>(data.DischargeDispositionKey);

						// We want to cache?
						if (item_dischargeDispositionModel != null) {
							// Once stored, a later serialization of the same object finds the
							// concept set and takes the plain write branch without loading it
							// again.
							data.DischargeDisposition = item_dischargeDispositionModel;
							hasLoaded = true;
							context.JsonContext.WritePropertyUtil (w, "dischargeDispositionModel", data.DischargeDisposition, context, false);
						}
						else {
							// The miss is keyed by property name and encounter key, so each
							// property of one encounter is recorded separately.
							context.RegisterMissTarget("dischargeDispositionModel", data.Key.Value);
						}
					}
				} 
				else
					context.JsonContext.WritePropertyUtil (w, "dischargeDispositionModel", data.DischargeDisposition, context, false);
			}
			// isNegated is written whenever it is requested, with no value check; an encounter
			// that never set it writes false.
			if (context.ShouldSerialize ("isNegated")) {
				context.JsonContext.WritePropertyUtil (w, "isNegated", data.IsNegated, context, false);
			}
			// The template is a key-and-model pair like the discharge disposition, and each of the
			// two names can be requested on its own.
			if (context.ShouldSerialize ("template")) {
				if (data.TemplateKey.HasValue)
					context.JsonContext.WritePropertyUtil (w, "template", data.TemplateKey, context, false);
			}
			// The template is loaded through LoadRelated as a TemplateDefinition using
			// TemplateKey. Otherwise it uses the same force-load, store and miss handling as the
			// disposition model.
			if (context.ShouldSerialize ("templateModel")) {
				if ((data.Template == null)) {
					if (data.Key.HasValue && context.ShouldForceLoad("templateModel", data.Key.Value))
					{
						var item_templateModel = default(TemplateDefinition);
						item_templateModel = context.JsonContext.LoadRelated<TemplateDefinition>(data.TemplateKey);

						// We want to cache?
						if (item_templateModel != null) {
							data.Template = item_templateModel;
							// Any single successful load is enough to make the encounter a caching
							// candidate at the end of the method.
							hasLoaded = true;
							context.JsonContext.WritePropertyUtil (w, "templateModel", data.Template, context, false);
						}
						else {
							context.RegisterMissTarget("templateModel", data.Key.Value);
						}
					}
				} 
				else
					context.JsonContext.WritePropertyUtil (w, "templateModel", data.Template, context, false);
			}
			// For actTime, startTime and stopTime only the XML string forms are written, and each
			// only when its string is not null.
			if (context.ShouldSerialize ("actTime")) {
				if (data.ActTimeXml != null)
					context.JsonContext.WritePropertyUtil (w, "actTime", data.ActTimeXml, context, false);
			}
			if (context.ShouldSerialize ("startTime")) {
				if (data.StartTimeXml != null)
					context.JsonContext.WritePropertyUtil (w, "startTime", data.StartTimeXml, context, false);
			}
			if (context.ShouldSerialize ("stopTime")) {
				if (data.StopTimeXml != null)
					context.JsonContext.WritePropertyUtil (w, "stopTime", data.StopTimeXml, context, false);
			}
			// The five concept keys are written as bare identifiers. The matching Model properties
			// further down carry the full concepts, so a request may ask for either or both.
			if (context.ShouldSerialize ("classConcept")) {
				if (data.ClassConceptKey.HasValue)
					context.JsonContext.WritePropertyUtil (w, "classConcept", data.ClassConceptKey, context, false);
			}
			if (context.ShouldSerialize ("moodConcept")) {
				if (data.MoodConceptKey.HasValue)
					context.JsonContext.WritePropertyUtil (w, "moodConcept", data.MoodConceptKey, context, false);
			}
			if (context.ShouldSerialize ("reasonConcept")) {
				if (data.ReasonConceptKey.HasValue)
					context.JsonContext.WritePropertyUtil (w, "reasonConcept", data.ReasonConceptKey, context, false);
			}
			if (context.ShouldSerialize ("statusConcept")) {
				if (data.StatusConceptKey.HasValue)
					context.JsonContext.WritePropertyUtil (w, "statusConcept", data.StatusConceptKey, context, false);
			}
			if (context.ShouldSerialize ("typeConcept")) {
				if (data.TypeConceptKey.HasValue)
					context.JsonContext.WritePropertyUtil (w, "typeConcept", data.TypeConceptKey, context, false);
			}
			// Each of the five act concepts uses the load pattern with its own key for LoadRelated
			// and its own name for the force-load check and miss record. One concept failing to
			// load therefore does not stop the others from being written.
			if (context.ShouldSerialize ("classConceptModel")) {
				if ((data.ClassConcept == null)) {
					if (data.Key.HasValue && context.ShouldForceLoad("classConceptModel", data.Key.Value))
					{
						var item_classConceptModel = default(Concept);
						item_classConceptModel = context.JsonContext.LoadRelated<Concept>(data.ClassConceptKey);

						// We want to cache?
						if (item_classConceptModel != null) {
							// Only the class concept object is assigned here; ClassConceptKey is
							// left as it was.
							data.ClassConcept = item_classConceptModel;
							hasLoaded = true;
							context.JsonContext.WritePropertyUtil (w, "classConceptModel", data.ClassConcept, context, false);
						}
						else {
							context.RegisterMissTarget("classConceptModel", data.Key.Value);
						}
					}
				} 
				else
					context.JsonContext.WritePropertyUtil (w, "classConceptModel", data.ClassConcept, context, false);
			}
			if (context.ShouldSerialize ("moodConceptModel")) {
				if ((data.MoodConcept == null)) {
					if (data.Key.HasValue && context.ShouldForceLoad("moodConceptModel", data.Key.Value))
					{
						var item_moodConceptModel = default(Concept);
						item_moodConceptModel = context.JsonContext.LoadRelated<Concept>(data.MoodConceptKey);

						// We want to cache?
						if (item_moodConceptModel != null) {
							data.MoodConcept = item_moodConceptModel;
							hasLoaded = true;
							context.JsonContext.WritePropertyUtil (w, "moodConceptModel", data.MoodConcept, context, false);
						}
						else {
							context.RegisterMissTarget("moodConceptModel", data.Key.Value);
						}
					}
				} 
				else
					context.JsonContext.WritePropertyUtil (w, "moodConceptModel", data.MoodConcept, context, false);
			}
			if (context.ShouldSerialize ("reasonConceptModel")) {
				if ((data.ReasonConcept == null)) {
					if (data.Key.HasValue && context.ShouldForceLoad("reasonConceptModel", data.Key.Value))
					{
						var item_reasonConceptModel = default(Concept);
						item_reasonConceptModel = context.JsonContext.LoadRelated<Concept>(data.ReasonConceptKey);

						// We want to cache?
						if (item_reasonConceptModel != null) {
							data.ReasonConcept = item_reasonConceptModel;
							hasLoaded = true;
							context.JsonContext.WritePropertyUtil (w, "reasonConceptModel", data.ReasonConcept, context, false);
						}
						else {
							context.RegisterMissTarget("reasonConceptModel", data.Key.Value);
						}
					}
				} 
				else
					context.JsonContext.WritePropertyUtil (w, "reasonConceptModel", data.ReasonConcept, context, false);
			}
			if (context.ShouldSerialize ("statusConceptModel")) {
				if ((data.StatusConcept == null)) {
					if (data.Key.HasValue && context.ShouldForceLoad("statusConceptModel", data.Key.Value))
					{
						var item_statusConceptModel = default(Concept);
						item_statusConceptModel = context.JsonContext.LoadRelated<Concept>(data.StatusConceptKey);

						// We want to cache?
						if (item_statusConceptModel != null) {
							data.StatusConcept = item_statusConceptModel;
							hasLoaded = true;
							context.JsonContext.WritePropertyUtil (w, "statusConceptModel", data.StatusConcept, context, false);
						}
						else {
							context.RegisterMissTarget("statusConceptModel", data.Key.Value);
						}
					}
				} 
				else
					context.JsonContext.WritePropertyUtil (w, "statusConceptModel", data.StatusConcept, context, false);
			}
			if (context.ShouldSerialize ("typeConceptModel")) {
				if ((data.TypeConcept == null)) {
					if (data.Key.HasValue && context.ShouldForceLoad("typeConceptModel", data.Key.Value))
					{
						var item_typeConceptModel = default(Concept);
						item_typeConceptModel = context.JsonContext.LoadRelated<Concept>(data.TypeConceptKey);

						// We want to cache?
						if (item_typeConceptModel != null) {
							data.TypeConcept = item_typeConceptModel;
							hasLoaded = true;
							context.JsonContext.WritePropertyUtil (w, "typeConceptModel", data.TypeConcept, context, false);
						}
						else {
							context.RegisterMissTarget("typeConceptModel", data.Key.Value);
						}
					}
				} 
				else
					context.JsonContext.WritePropertyUtil (w, "typeConceptModel", data.TypeConcept, context, false);
			}
			// Collections use a different emptiness test: a null or zero-count list counts as not
			// loaded. Related items are fetched by the encounter's own key through LoadCollection
			// and copied into a new list. An empty result is recorded as a miss, so an encounter
			// with no identifiers writes no identifier property at all.
			if (context.ShouldSerialize ("identifier")) {
				if ((data.Identifiers == null || data.Identifiers.Count == 0)) {
					if (data.Key.HasValue && context.ShouldForceLoad("identifier", data.Key.Value))
					{
						var item_identifier = default(List<ActIdentifier>);
						// The List constructor enumerates the loaded sequence once, so Count below
						// reflects everything LoadCollection returned.
						item_identifier = new List<ActIdentifier>(context.JsonContext.LoadCollection<ActIdentifier>(data.Key.Value));

						// We want to cache?
						if (item_identifier.Count > 0) {
							// Replaces the null or empty list on the encounter with the loaded
							// one, so later serializations skip the load.
							data.Identifiers = item_identifier;
							hasLoaded = true;
							context.JsonContext.WritePropertyUtil (w, "identifier", data.Identifiers, context, false);
						}
						else {
							// With zero loaded items nothing is written and the empty list is not
							// stored, so data.Identifiers stays null or empty.
							context.RegisterMissTarget("identifier", data.Key.Value);
						}
					}
				} 
				else
					context.JsonContext.WritePropertyUtil (w, "identifier", data.Identifiers, context, false);
			}
			// Relationships, policies, extensions, notes, tags, protocols and participations
			// repeat the identifier pattern, each with its own element type and JSON name.
			if (context.ShouldSerialize ("relationship")) {
				if ((data.Relationships == null || data.Relationships.Count == 0)) {
					if (data.Key.HasValue && context.ShouldForceLoad("relationship", data.Key.Value))
					{
						var item_relationship = default(List<ActRelationship>);
						// Relationships are found by the encounter key passed to LoadCollection,
						// the same key used for every child list here.
						item_relationship = new List<ActRelationship>(context.JsonContext.LoadCollection<ActRelationship>(data.Key.Value));

						// We want to cache?
						if (item_relationship.Count > 0) {
							data.Relationships = item_relationship;
							hasLoaded = true;
							context.JsonContext.WritePropertyUtil (w, "relationship", data.Relationships, context, false);
						}
						else {
							context.RegisterMissTarget("relationship", data.Key.Value);
						}
					}
				} 
				else
					context.JsonContext.WritePropertyUtil (w, "relationship", data.Relationships, context, false);
			}
			// Policies load SecurityPolicyInstance records by the encounter key, the same way as
			// the encounter's other child lists.
			if (context.ShouldSerialize ("policy")) {
				if ((data.Policies == null || data.Policies.Count == 0)) {
					if (data.Key.HasValue && context.ShouldForceLoad("policy", data.Key.Value))
					{
						var item_policy = default(List<SecurityPolicyInstance>);
						item_policy = new List<SecurityPolicyInstance>(context.JsonContext.LoadCollection<SecurityPolicyInstance>(data.Key.Value));

						// We want to cache?
						if (item_policy.Count > 0) {
							data.Policies = item_policy;
							hasLoaded = true;
							context.JsonContext.WritePropertyUtil (w, "policy", data.Policies, context, false);
						}
						else {
							context.RegisterMissTarget("policy", data.Key.Value);
						}
					}
				} 
				else
					context.JsonContext.WritePropertyUtil (w, "policy", data.Policies, context, false);
			}
			if (context.ShouldSerialize ("extension")) {
				if ((data.Extensions == null || data.Extensions.Count == 0)) {
					if (data.Key.HasValue && context.ShouldForceLoad("extension", data.Key.Value))
					{
						var item_extension = default(List<ActExtension>);
						item_extension = new List<ActExtension>(context.JsonContext.LoadCollection<ActExtension>(data.Key.Value));

						// We want to cache?
						if (item_extension.Count > 0) {
							data.Extensions = item_extension;
							hasLoaded = true;
							context.JsonContext.WritePropertyUtil (w, "extension", data.Extensions, context, false);
						}
						else {
							context.RegisterMissTarget("extension", data.Key.Value);
						}
					}
				} 
				else
					context.JsonContext.WritePropertyUtil (w, "extension", data.Extensions, context, false);
			}
			// Notes follow the same rule: an existing non-empty list is written directly and never
			// reloaded.
			if (context.ShouldSerialize ("note")) {
				if ((data.Notes == null || data.Notes.Count == 0)) {
					if (data.Key.HasValue && context.ShouldForceLoad("note", data.Key.Value))
					{
						var item_note = default(List<ActNote>);
						item_note = new List<ActNote>(context.JsonContext.LoadCollection<ActNote>(data.Key.Value));

						// We want to cache?
						if (item_note.Count > 0) {
							data.Notes = item_note;
							hasLoaded = true;
							context.JsonContext.WritePropertyUtil (w, "note", data.Notes, context, false);
						}
						else {
							context.RegisterMissTarget("note", data.Key.Value);
						}
					}
				} 
				else
					context.JsonContext.WritePropertyUtil (w, "note", data.Notes, context, false);
			}
			if (context.ShouldSerialize ("tag")) {
				if ((data.Tags == null || data.Tags.Count == 0)) {
					if (data.Key.HasValue && context.ShouldForceLoad("tag", data.Key.Value))
					{
						var item_tag = default(List<ActTag>);
						item_tag = new List<ActTag>(context.JsonContext.LoadCollection<ActTag>(data.Key.Value));

						// We want to cache?
						if (item_tag.Count > 0) {
							data.Tags = item_tag;
							hasLoaded = true;
							context.JsonContext.WritePropertyUtil (w, "tag", data.Tags, context, false);
						}
						else {
							context.RegisterMissTarget("tag", data.Key.Value);
						}
					}
				} 
				else
					context.JsonContext.WritePropertyUtil (w, "tag", data.Tags, context, false);
			}
			if (context.ShouldSerialize ("protocol")) {
				if ((data.Protocols == null || data.Protocols.Count == 0)) {
					if (data.Key.HasValue && context.ShouldForceLoad("protocol", data.Key.Value))
					{
						var item_protocol = default(List<ActProtocol>);
						item_protocol = new List<ActProtocol>(context.JsonContext.LoadCollection<ActProtocol>(data.Key.Value));

						// We want to cache?
						if (item_protocol.Count > 0) {
							data.Protocols = item_protocol;
							hasLoaded = true;
							context.JsonContext.WritePropertyUtil (w, "protocol", data.Protocols, context, false);
						}
						else {
							context.RegisterMissTarget("protocol", data.Key.Value);
						}
					}
				} 
				else
					context.JsonContext.WritePropertyUtil (w, "protocol", data.Protocols, context, false);
			}
			// Participations are the last child list. Like the others, a non-empty list already on
			// the encounter is written without consulting ShouldForceLoad.
			if (context.ShouldSerialize ("participation")) {
				if ((data.Participations == null || data.Participations.Count == 0)) {
					if (data.Key.HasValue && context.ShouldForceLoad("participation", data.Key.Value))
					{
						var item_participation = default(List<ActParticipation>);
						item_participation = new List<ActParticipation>(context.JsonContext.LoadCollection<ActParticipation>(data.Key.Value));

						// We want to cache?
						if (item_participation.Count > 0) {
							data.Participations = item_participation;
							hasLoaded = true;
							context.JsonContext.WritePropertyUtil (w, "participation", data.Participations, context, false);
						}
						else {
							context.RegisterMissTarget("participation", data.Key.Value);
						}
					}
				} 
				else
					context.JsonContext.WritePropertyUtil (w, "participation", data.Participations, context, false);
			}
			// previousVersion and version are written as keys and sequence as the version number.
			// Each is left out when it has no value.
			if (context.ShouldSerialize ("previousVersion")) {
				if (data.PreviousVersionKey.HasValue)
					context.JsonContext.WritePropertyUtil (w, "previousVersion", data.PreviousVersionKey, context, false);
			}
			if (context.ShouldSerialize ("version")) {
				if (data.VersionKey.HasValue)
					context.JsonContext.WritePropertyUtil (w, "version", data.VersionKey, context, false);
			}
			if (context.ShouldSerialize ("sequence")) {
				if (data.VersionSequence.HasValue)
					context.JsonContext.WritePropertyUtil (w, "sequence", data.VersionSequence, context, false);
			}
			// creationTimeModel is written without a value check, unlike obsoletionTimeModel,
			// because CreationTime is a plain DateTimeOffset while ObsoletionTime is nullable.
			if (context.ShouldSerialize ("creationTimeModel")) {
				context.JsonContext.WritePropertyUtil (w, "creationTimeModel", data.CreationTime, context, false);
			}
			// The typed time and its XML string form are emitted under separate names, and
			// ShouldSerialize filters each on its own.
			if (context.ShouldSerialize ("creationTime")) {
				if (data.CreationTimeXml != null)
					context.JsonContext.WritePropertyUtil (w, "creationTime", data.CreationTimeXml, context, false);
			}
			if (context.ShouldSerialize ("obsoletionTimeModel")) {
				if (data.ObsoletionTime.HasValue)
					context.JsonContext.WritePropertyUtil (w, "obsoletionTimeModel", data.ObsoletionTime, context, false);
			}
			if (context.ShouldSerialize ("obsoletionTime")) {
				if (data.ObsoletionTimeXml != null)
					context.JsonContext.WritePropertyUtil (w, "obsoletionTime", data.ObsoletionTimeXml, context, false);
			}
			// Only the user keys are written here. The createdByModel and obsoletedByModel objects
			// that Deserialize accepts are not written by this method.
			if (context.ShouldSerialize ("createdBy")) {
				if (data.CreatedByKey.HasValue)
					context.JsonContext.WritePropertyUtil (w, "createdBy", data.CreatedByKey, context, false);
			}
			if (context.ShouldSerialize ("obsoletedBy")) {
				if (data.ObsoletedByKey.HasValue)
					context.JsonContext.WritePropertyUtil (w, "obsoletedBy", data.ObsoletedByKey, context, false);
			}
			// The encounter's own key is the last property written, under the name id.
			if (context.ShouldSerialize ("id")) {
				if (data.Key.HasValue)
					context.JsonContext.WritePropertyUtil (w, "id", data.Key, context, false);
			}
			// The encounter is offered to the cache only if at least one related item was loaded
			// into it, it is not in the New load state, and it has both a key and a version key.
			// For example, a saved encounter whose classConceptModel was just loaded is added,
			// while the same encounter with everything already populated is not, because hasLoaded
			// stays false. The null-conditional call skips caching when GetService yields null.
			if (hasLoaded && data.LoadState != LoadState.New && data.Key.HasValue && data.VersionKey.HasValue)
				((IDataCachingService)ApplicationServiceContext.Current.GetService (typeof(IDataCachingService)))?.Add (data);
		}

		/// <summary>Deserialize the specified reader.</summary>
		/// <param name="r">The JsonReader which can be used to read the Json object.</param>
		/// <param name="asType">The target type being deserialized.</param>
		/// <param name="context">The context under which the object is being reserialized.</param>
		public object Deserialize (JsonReader r, Type asType, JsonSerializationContext context)
		{
			// Each recognised property overwrites one field of this encounter. Properties missing
			// from the JSON keep the encounter's defaults.
			var retVal = new PatientEncounter ();
			// readerDepth is the depth at which this object's closing EndObject must appear, so
			// EndObject tokens of nested objects read by ReadElementUtil do not end the loop.
			var readerDepth = r.Depth;
			// Re-align the readers depth (start != prop/member so we have to back up one in order to remain BSON compatible)
			if (r.TokenType != JsonToken.StartObject)
				readerDepth--;
			// A StartObject at depth d closes with an EndObject at d, and its members sit at d+1.
			// If the reader starts on a member at d+1, the decrement above yields d as well. Any
			// token other than a property name or that closing EndObject throws
			// JsonSerializationException.
			while (r.Read ()) {
				// Names are matched by exact, case-sensitive comparison with r.Value, so property
				// order does not matter. A repeated name keeps its later non-null value, and an
				// unknown name is skipped together with its value.
				if (r.TokenType == JsonToken.PropertyName) {
					if ("id".Equals (r.Value)) {
						// Read moves from the property name onto its value so ReadElementUtil
						// starts on the value token. A child context carrying the name and the new
						// encounter is passed along for nested reads.
						r.Read ();
						var tvalue_0 = (Guid?)context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("id", context.JsonContext, retVal, context)) ;
						// A null result leaves the field untouched instead of clearing it; every
						// property below follows the same rule.
						if (tvalue_0 != null) {
							retVal.Key = (Guid?)tvalue_0;
						}
					}
					else if ("obsoletedBy".Equals (r.Value)) {
						r.Read ();
						// The casts to base classes only select where a property is declared.
						// retVal is still this PatientEncounter, so the same object receives every
						// value.
						var tvalue_1 = (Guid?)context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("obsoletedBy", context.JsonContext, retVal, context)) ;
						if (tvalue_1 != null) {
							((BaseEntityData)retVal).ObsoletedByKey = (Guid?)tvalue_1;
						}
					}
					else if ("createdBy".Equals (r.Value)) {
						r.Read ();
						var tvalue_2 = (Guid?)context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("createdBy", context.JsonContext, retVal, context)) ;
						if (tvalue_2 != null) {
							((BaseEntityData)retVal).CreatedByKey = (Guid?)tvalue_2;
						}
					}
					else if ("obsoletedByModel".Equals (r.Value)) {
						r.Read ();
						// User objects are accepted for obsoletedByModel and createdByModel even
						// though Serialize writes only the keys.
						var tvalue_3 = (ObveLor.Core.Model.Security.SecurityUser)context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Security.SecurityUser), new JsonSerializationContext("obsoletedByModel", context.JsonContext, retVal, context)) ;
						if (tvalue_3 != null) {
							((BaseEntityData)retVal).ObsoletedBy = (SecurityUser)tvalue_3;
						}
					}
					else if ("createdByModel".Equals (r.Value)) {
						r.Read ();
						var tvalue_4 = (ObveLor.Core.Model.Security.SecurityUser)context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Security.SecurityUser), new JsonSerializationContext("createdByModel", context.JsonContext, retVal, context)) ;
						if (tvalue_4 != null) {
							((BaseEntityData)retVal).CreatedBy = (SecurityUser)tvalue_4;
						}
					}
					else if ("obsoletionTime".Equals (r.Value)) {
						r.Read ();
						// Times come in two forms. The XML string sets ObsoletionTimeXml and the
						// typed value sets ObsoletionTime. If both appear, the setters run in the
						// order the properties arrive.
						var tvalue_5 = (String)context.JsonContext.ReadElementUtil(r, typeof(String), new JsonSerializationContext("obsoletionTime", context.JsonContext, retVal, context)) ;
						if (tvalue_5 != null) {
							((BaseEntityData)retVal).ObsoletionTimeXml = (string)tvalue_5;
						}
					}
					else if ("obsoletionTimeModel".Equals (r.Value)) {
						r.Read ();
						var tvalue_6 = (DateTimeOffset?)context.JsonContext.ReadElementUtil(r, typeof(DateTimeOffset?), new JsonSerializationContext("obsoletionTimeModel", context.JsonContext, retVal, context)) ;
						if (tvalue_6 != null) {
							((BaseEntityData)retVal).ObsoletionTime = (DateTimeOffset?)tvalue_6;
						}
					}
					else if ("creationTime".Equals (r.Value)) {
						r.Read ();
						var tvalue_7 = (String)context.JsonContext.ReadElementUtil(r, typeof(String), new JsonSerializationContext("creationTime", context.JsonContext, retVal, context)) ;
						if (tvalue_7 != null) {
							((BaseEntityData)retVal).CreationTimeXml = (string)tvalue_7;
						}
					}
					else if ("creationTimeModel".Equals (r.Value)) {
						r.Read ();
						// This is read as a non-nullable DateTimeOffset and unboxed directly. The
						// null check before the assignment keeps a null result from throwing
						// NullReferenceException on the unbox.
						var tvalue_8 = context.JsonContext.ReadElementUtil(r, typeof(DateTimeOffset), new JsonSerializationContext("creationTimeModel", context.JsonContext, retVal, context)) ;
						if (tvalue_8 != null) {
							((BaseEntityData)retVal).CreationTime = (DateTimeOffset)tvalue_8;
						}
					}
					else if ("sequence".Equals (r.Value)) {
						r.Read ();
						// sequence, version and previousVersion belong to the versioned base and
						// are reached through VersionedEntityData<Act>.
						var tvalue_9 = (Decimal?)context.JsonContext.ReadElementUtil(r, typeof(Decimal?), new JsonSerializationContext("sequence", context.JsonContext, retVal, context)) ;
						if (tvalue_9 != null) {
							((VersionedEntityData<Act>)retVal).VersionSequence = (Decimal?)tvalue_9;
						}
					}
					else if ("version".Equals (r.Value)) {
						r.Read ();
						var tvalue_10 = (Guid?)context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("version", context.JsonContext, retVal, context)) ;
						if (tvalue_10 != null) {
							((VersionedEntityData<Act>)retVal).VersionKey = (Guid?)tvalue_10;
						}
					}
					else if ("previousVersion".Equals (r.Value)) {
						r.Read ();
						var tvalue_11 = (Guid?)context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("previousVersion", context.JsonContext, retVal, context)) ;
						if (tvalue_11 != null) {
							((VersionedEntityData<Act>)retVal).PreviousVersionKey = (Guid?)tvalue_11;
						}
					}
					else if ("participation".Equals (r.Value)) {
						r.Read ();
						// Child collections are read whole as typed lists and assigned to the
						// encounter, replacing the property rather than adding to an existing
						// list.
						var tvalue_12 = (System.Collections.Generic.List<ObveLor.Core.Model.Acts.ActParticipation>)context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.Acts.ActParticipation>), new JsonSerializationContext("participation", context.JsonContext, retVal, context)) ;
						if (tvalue_12 != null) {
							((Act)retVal).Participations = (List<ActParticipation>)tvalue_12;
						}
					}
					else if ("protocol".Equals (r.Value)) {
						r.Read ();
						var tvalue_13 = (System.Collections.Generic.List<ObveLor.Core.Model.Acts.ActProtocol>)context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.Acts.ActProtocol>), new JsonSerializationContext("protocol", context.JsonContext, retVal, context)) ;
						if (tvalue_13 != null) {
							((Act)retVal).Protocols = (List<ActProtocol>)tvalue_13;
						}
					}
					else if ("tag".Equals (r.Value)) {
						r.Read ();
						var tvalue_14 = (System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.ActTag>)context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.ActTag>), new JsonSerializationContext("tag", context.JsonContext, retVal, context)) ;
						if (tvalue_14 != null) {
							((Act)retVal).Tags = (List<ActTag>)tvalue_14;
						}
					}
					else if ("note".Equals (r.Value)) {
						r.Read ();
						var tvalue_15 = (System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.ActNote>)context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.ActNote>), new JsonSerializationContext("note", context.JsonContext, retVal, context)) ;
						if (tvalue_15 != null) {
							((Act)retVal).Notes = (List<ActNote>)tvalue_15;
						}
					}
					else if ("extension".Equals (r.Value)) {
						r.Read ();
						var tvalue_16 = (System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.ActExtension>)context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.ActExtension>), new JsonSerializationContext("extension", context.JsonContext, retVal, context)) ;
						if (tvalue_16 != null) {
							((Act)retVal).Extensions = (List<ActExtension>)tvalue_16;
						}
					}
					else if ("policy".Equals (r.Value)) {
						r.Read ();
						// Policies are read like the other lists. Their elements are
						// SecurityPolicyInstance objects from the security namespace, not act data
						// types.
						var tvalue_17 = (System.Collections.Generic.List<ObveLor.Core.Model.Security.SecurityPolicyInstance>)context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.Security.SecurityPolicyInstance>), new JsonSerializationContext("policy", context.JsonContext, retVal, context)) ;
						if (tvalue_17 != null) {
							((Act)retVal).Policies = (List<SecurityPolicyInstance>)tvalue_17;
						}
					}
					else if ("relationship".Equals (r.Value)) {
						r.Read ();
						var tvalue_18 = (System.Collections.Generic.List<ObveLor.Core.Model.Acts.ActRelationship>)context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.Acts.ActRelationship>), new JsonSerializationContext("relationship", context.JsonContext, retVal, context)) ;
						if (tvalue_18 != null) {
							((Act)retVal).Relationships = (List<ActRelationship>)tvalue_18;
						}
					}
					else if ("identifier".Equals (r.Value)) {
						r.Read ();
						var tvalue_19 = (System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.ActIdentifier>)context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.DataTypes.ActIdentifier>), new JsonSerializationContext("identifier", context.JsonContext, retVal, context)) ;
						if (tvalue_19 != null) {
							((Act)retVal).Identifiers = (List<ActIdentifier>)tvalue_19;
						}
					}
					else if ("typeConceptModel".Equals (r.Value)) {
						r.Read ();
						// Concept models and their keys use separate JSON names, and each is
						// assigned through its own property, so either can arrive without the
						// other.
						var tvalue_20 = (ObveLor.Core.Model.DataTypes.Concept)context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new JsonSerializationContext("typeConceptModel", context.JsonContext, retVal, context)) ;
						if (tvalue_20 != null) {
							((Act)retVal).TypeConcept = (Concept)tvalue_20;
						}
					}
					else if ("statusConceptModel".Equals (r.Value)) {
						r.Read ();
						var tvalue_21 = (ObveLor.Core.Model.DataTypes.Concept)context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new JsonSerializationContext("statusConceptModel", context.JsonContext, retVal, context)) ;
						if (tvalue_21 != null) {
							((Act)retVal).StatusConcept = (Concept)tvalue_21;
						}
					}
					else if ("reasonConceptModel".Equals (r.Value)) {
						r.Read ();
						var tvalue_22 = (ObveLor.Core.Model.DataTypes.Concept)context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new JsonSerializationContext("reasonConceptModel", context.JsonContext, retVal, context)) ;
						if (tvalue_22 != null) {
							((Act)retVal).ReasonConcept = (Concept)tvalue_22;
						}
					}
					else if ("moodConceptModel".Equals (r.Value)) {
						r.Read ();
						var tvalue_23 = (ObveLor.Core.Model.DataTypes.Concept)context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new JsonSerializationContext("moodConceptModel", context.JsonContext, retVal, context)) ;
						if (tvalue_23 != null) {
							((Act)retVal).MoodConcept = (Concept)tvalue_23;
						}
					}
					else if ("classConceptModel".Equals (r.Value)) {
						r.Read ();
						var tvalue_24 = (ObveLor.Core.Model.DataTypes.Concept)context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new JsonSerializationContext("classConceptModel", context.JsonContext, retVal, context)) ;
						if (tvalue_24 != null) {
							((Act)retVal).ClassConcept = (Concept)tvalue_24;
						}
					}
					else if ("typeConcept".Equals (r.Value)) {
						r.Read ();
						// Concept keys are read as nullable Guids. A key missing from the JSON
						// leaves the property at its default.
						var tvalue_25 = (Guid?)context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("typeConcept", context.JsonContext, retVal, context)) ;
						if (tvalue_25 != null) {
							((Act)retVal).TypeConceptKey = (Guid?)tvalue_25;
						}
					}
					else if ("statusConcept".Equals (r.Value)) {
						r.Read ();
						var tvalue_26 = (Guid?)context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("statusConcept", context.JsonContext, retVal, context)) ;
						if (tvalue_26 != null) {
							((Act)retVal).StatusConceptKey = (Guid?)tvalue_26;
						}
					}
					else if ("reasonConcept".Equals (r.Value)) {
						r.Read ();
						var tvalue_27 = (Guid?)context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("reasonConcept", context.JsonContext, retVal, context)) ;
						if (tvalue_27 != null) {
							((Act)retVal).ReasonConceptKey = (Guid?)tvalue_27;
						}
					}
					else if ("moodConcept".Equals (r.Value)) {
						r.Read ();
						var tvalue_28 = (Guid?)context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("moodConcept", context.JsonContext, retVal, context)) ;
						if (tvalue_28 != null) {
							((Act)retVal).MoodConceptKey = (Guid?)tvalue_28;
						}
					}
					else if ("classConcept".Equals (r.Value)) {
						r.Read ();
						var tvalue_29 = (Guid?)context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("classConcept", context.JsonContext, retVal, context)) ;
						if (tvalue_29 != null) {
							((Act)retVal).ClassConceptKey = (Guid?)tvalue_29;
						}
					}
					else if ("stopTime".Equals (r.Value)) {
						r.Read ();
						// The three act time strings set only their XML properties; typed act
						// times are not read under any name.
						var tvalue_30 = (String)context.JsonContext.ReadElementUtil(r, typeof(String), new JsonSerializationContext("stopTime", context.JsonContext, retVal, context)) ;
						if (tvalue_30 != null) {
							((Act)retVal).StopTimeXml = (string)tvalue_30;
						}
					}
					else if ("startTime".Equals (r.Value)) {
						r.Read ();
						var tvalue_31 = (String)context.JsonContext.ReadElementUtil(r, typeof(String), new JsonSerializationContext("startTime", context.JsonContext, retVal, context)) ;
						if (tvalue_31 != null) {
							((Act)retVal).StartTimeXml = (string)tvalue_31;
						}
					}
					else if ("actTime".Equals (r.Value)) {
						r.Read ();
						var tvalue_32 = (String)context.JsonContext.ReadElementUtil(r, typeof(String), new JsonSerializationContext("actTime", context.JsonContext, retVal, context)) ;
						if (tvalue_32 != null) {
							((Act)retVal).ActTimeXml = (string)tvalue_32;
						}
					}
					else if ("templateModel".Equals (r.Value)) {
						r.Read ();
						// The template object and templateKey are read independently, like the
						// concept pairs.
						var tvalue_33 = (ObveLor.Core.Model.DataTypes.TemplateDefinition)context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.TemplateDefinition), new JsonSerializationContext("templateModel", context.JsonContext, retVal, context)) ;
						if (tvalue_33 != null) {
							((Act)retVal).Template = (TemplateDefinition)tvalue_33;
						}
					}
					else if ("template".Equals (r.Value)) {
						r.Read ();
						var tvalue_34 = (Guid?)context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("template", context.JsonContext, retVal, context)) ;
						if (tvalue_34 != null) {
							((Act)retVal).TemplateKey = (Guid?)tvalue_34;
						}
					}
					else if ("isNegated".Equals (r.Value)) {
						r.Read ();
						// isNegated is read as Boolean and unboxed into IsNegated, and the null
						// check again guards the unbox.
						var tvalue_35 = context.JsonContext.ReadElementUtil(r, typeof(Boolean), new JsonSerializationContext("isNegated", context.JsonContext, retVal, context)) ;
						if (tvalue_35 != null) {
							((Act)retVal).IsNegated = (bool)tvalue_35;
						}
					}
					else if ("dischargeDispositionModel".Equals (r.Value)) {
						r.Read ();
						// The two properties declared by PatientEncounter itself are read through
						// casts to that type.
						var tvalue_36 = (ObveLor.Core.Model.DataTypes.Concept)context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new JsonSerializationContext("dischargeDispositionModel", context.JsonContext, retVal, context)) ;
						if (tvalue_36 != null) {
							((PatientEncounter)retVal).DischargeDisposition = (Concept)tvalue_36;
						}
					}
					else if ("dischargeDisposition".Equals (r.Value)) {
						r.Read ();
						var tvalue_37 = (Guid?)context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("dischargeDisposition", context.JsonContext, retVal, context)) ;
						if (tvalue_37 != null) {
							((PatientEncounter)retVal).DischargeDispositionKey = (Guid?)tvalue_37;
						}
					}
					else if ("$type".Equals (r.Value)) {
						// ReadAsString advances the reader onto the $type value and returns it as
						// a string.
						var typeName = r.ReadAsString ();
						// The binder resolves the type name against a fixed model assembly name.
						var type = m_binder.BindToType ("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", typeName);
						// If the bound type is PatientEncounter itself, reading continues here.
						// Otherwise the rest of the object goes to that type's formatter with the
						// same reader and context.
						if (type != typeof(PatientEncounter)) {
							// The delegated result is cast to PatientEncounter, so the bound type
							// must deserialize to a PatientEncounter or a subtype; otherwise the
							// cast throws InvalidCastException.
							var resultObject = (PatientEncounter)context.JsonContext.GetFormatter (type).Deserialize (r, type, context);
							// CopyObjectData runs over the delegated result and the partly filled
							// encounter before the delegated result is returned. The other
							// formatter has consumed the rest of the object, so this loop ends
							// here.
							ExtensionMethods.CopyObjectData<PatientEncounter> (resultObject, retVal, true);
							return resultObject;
						}
					}
					else
						r.Skip ();
				}
				else if (r.TokenType == JsonToken.EndObject && r.Depth == readerDepth)
					return retVal;
				else throw new JsonSerializationException("JSON in invalid state");
			}
			// Reached only when the reader runs out of tokens before the closing EndObject. The
			// partly read encounter is then returned without error.
			return retVal;
		}

		/// <summary>Convert from simple value.</summary>
		/// <param name="o">o.</param>
		public object FromSimpleValue (object o)
		{
			// Returns null whatever is passed, so this formatter offers no conversion from a
			// simple value into an encounter.
			return null;
		}

		/// <summary>Gets the simple value.</summary>
		/// <returns>The simple value.</returns>
		/// <param name="o">o.</param>
		public object GetSimpleValue (object o)
		{
			// Returns null for any input, so an encounter has no simple-value form through this
			// formatter.
			return null;
		}
	}
}
