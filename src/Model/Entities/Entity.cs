using System;
using System.Collections.Generic;
using ObveLor.Core.Model.Acts;
using ObveLor.Core.Model.DataTypes;

namespace ObveLor.Core.Model.Entities
{
    /// <summary>
    /// A person, place or thing
    /// </summary>
    public class Entity : VersionedEntityData<Entity>
    {
        /// <summary>
        /// Gets or sets the class concept
        /// </summary>
        public Concept ClassConcept { get; set; }

        /// <summary>
        /// Gets or sets the key of the class concept
        /// </summary>
        public Guid? ClassConceptKey { get; set; }

        /// <summary>
        /// Gets or sets the determiner concept
        /// </summary>
        public Concept DeterminerConcept { get; set; }

        /// <summary>
        /// Gets or sets the key of the determiner concept
        /// </summary>
        public Guid? DeterminerConceptKey { get; set; }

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
        /// Gets or sets the creation act
        /// </summary>
        public Act CreationAct { get; set; }

        /// <summary>
        /// Gets or sets the key of the creation act
        /// </summary>
        public Guid? CreationActKey { get; set; }

        /// <summary>
        /// Gets or sets the addresses
        /// </summary>
        public List<EntityAddress> Addresses { get; set; }

        /// <summary>
        /// Gets or sets the extensions
        /// </summary>
        public List<EntityExtension> Extensions { get; set; }

        /// <summary>
        /// Gets or sets the identifiers
        /// </summary>
        public List<EntityIdentifier> Identifiers { get; set; }

        /// <summary>
        /// Gets or sets the names
        /// </summary>
        public List<EntityName> Names { get; set; }

        /// <summary>
        /// Gets or sets the notes
        /// </summary>
        public List<EntityNote> Notes { get; set; }

        /// <summary>
        /// Gets or sets the participations
        /// </summary>
        public List<ActParticipation> Participations { get; set; }

        /// <summary>
        /// Gets or sets the relationships
        /// </summary>
        public List<EntityRelationship> Relationships { get; set; }

        /// <summary>
        /// Gets or sets the tags
        /// </summary>
        public List<EntityTag> Tags { get; set; }

        /// <summary>
        /// Gets or sets the telecoms
        /// </summary>
        public List<EntityTelecomAddress> Telecoms { get; set; }
    }
}
