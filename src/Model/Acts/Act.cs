using System;
using System.Collections.Generic;
using ObveLor.Core.Model.DataTypes;
using ObveLor.Core.Model.Security;

namespace ObveLor.Core.Model.Acts
{
    /// <summary>
    /// Something that was done, is being done or is to be done
    /// </summary>
    public class Act : VersionedEntityData<Act>
    {
        /// <summary>
        /// Gets or sets the act time in its XML form
        /// </summary>
        public string ActTimeXml { get; set; }

        /// <summary>
        /// Gets or sets the start time in its XML form
        /// </summary>
        public string StartTimeXml { get; set; }

        /// <summary>
        /// Gets or sets the stop time in its XML form
        /// </summary>
        public string StopTimeXml { get; set; }

        /// <summary>
        /// Gets or sets whether it is negated
        /// </summary>
        public bool IsNegated { get; set; }

        /// <summary>
        /// Gets or sets the class concept
        /// </summary>
        public Concept ClassConcept { get; set; }

        /// <summary>
        /// Gets or sets the key of the class concept
        /// </summary>
        public Guid? ClassConceptKey { get; set; }

        /// <summary>
        /// Gets or sets the mood concept
        /// </summary>
        public Concept MoodConcept { get; set; }

        /// <summary>
        /// Gets or sets the key of the mood concept
        /// </summary>
        public Guid? MoodConceptKey { get; set; }

        /// <summary>
        /// Gets or sets the reason concept
        /// </summary>
        public Concept ReasonConcept { get; set; }

        /// <summary>
        /// Gets or sets the key of the reason concept
        /// </summary>
        public Guid? ReasonConceptKey { get; set; }

        /// <summary>
        /// Gets or sets the status concept
        /// </summary>
        public Concept StatusConcept { get; set; }

        /// <summary>
        /// Gets or sets the key of the status concept
        /// </summary>
        public Guid? StatusConceptKey { get; set; }

        /// <summary>
        /// Gets or sets the type concept
        /// </summary>
        public Concept TypeConcept { get; set; }

        /// <summary>
        /// Gets or sets the key of the type concept
        /// </summary>
        public Guid? TypeConceptKey { get; set; }

        /// <summary>
        /// Gets or sets the template
        /// </summary>
        public TemplateDefinition Template { get; set; }

        /// <summary>
        /// Gets or sets the key of the template
        /// </summary>
        public Guid? TemplateKey { get; set; }

        /// <summary>
        /// Gets or sets the extensions
        /// </summary>
        public List<ActExtension> Extensions { get; set; }

        /// <summary>
        /// Gets or sets the identifiers
        /// </summary>
        public List<ActIdentifier> Identifiers { get; set; }

        /// <summary>
        /// Gets or sets the notes
        /// </summary>
        public List<ActNote> Notes { get; set; }

        /// <summary>
        /// Gets or sets the participations
        /// </summary>
        public List<ActParticipation> Participations { get; set; }

        /// <summary>
        /// Gets or sets the policies
        /// </summary>
        public List<SecurityPolicyInstance> Policies { get; set; }

        /// <summary>
        /// Gets or sets the protocols
        /// </summary>
        public List<ActProtocol> Protocols { get; set; }

        /// <summary>
        /// Gets or sets the relationships
        /// </summary>
        public List<ActRelationship> Relationships { get; set; }

        /// <summary>
        /// Gets or sets the tags
        /// </summary>
        public List<ActTag> Tags { get; set; }
    }
}
