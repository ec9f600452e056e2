using System;

namespace ObveLor.Core.Model.DataTypes
{
    /// <summary>
    /// A reference term that a concept maps to
    /// </summary>
    public class ConceptReferenceTerm : VersionedAssociation<Concept>
    {
        /// <summary>
        /// Gets or sets the reference term
        /// </summary>
        public ReferenceTerm ReferenceTerm { get; set; }

        /// <summary>
        /// Gets or sets the key of the reference term
        /// </summary>
        public Guid? ReferenceTermKey { get; set; }

        /// <summary>
        /// Gets or sets the relationship type
        /// </summary>
        public ConceptRelationshipType RelationshipType { get; set; }

        /// <summary>
        /// Gets or sets the key of the relationship type
        /// </summary>
        public Guid? RelationshipTypeKey { get; set; }
    }
}
