using System;

namespace ObveLor.Core.Model.DataTypes
{
    /// <summary>
    /// A relationship from a concept to another concept
    /// </summary>
    public class ConceptRelationship : VersionedAssociation<Concept>
    {
        /// <summary>
        /// Gets or sets the relationship type
        /// </summary>
        public ConceptRelationshipType RelationshipType { get; set; }

        /// <summary>
        /// Gets or sets the key of the relationship type
        /// </summary>
        public Guid? RelationshipTypeKey { get; set; }

        /// <summary>
        /// Gets or sets the target concept
        /// </summary>
        public Concept TargetConcept { get; set; }

        /// <summary>
        /// Gets or sets the key of the target concept
        /// </summary>
        public Guid? TargetConceptKey { get; set; }
    }
}
