using System;
using System.Collections.Generic;

namespace ObveLor.Core.Model.DataTypes
{
    /// <summary>
    /// A concept of a code system or vocabulary
    /// </summary>
    public class Concept : VersionedEntityData<Concept>
    {
        /// <summary>
        /// Gets or sets the class
        /// </summary>
        public ConceptClass Class { get; set; }

        /// <summary>
        /// Gets or sets the key of the class
        /// </summary>
        public Guid? ClassKey { get; set; }

        /// <summary>
        /// Gets or sets the concept names
        /// </summary>
        public List<ConceptName> ConceptNames { get; set; }

        /// <summary>
        /// Gets or sets the concept sets
        /// </summary>
        public List<ConceptSet> ConceptSets { get; set; }

        /// <summary>
        /// Gets or sets the concept sets xml
        /// </summary>
        public List<Guid> ConceptSetsXml { get; set; }

        /// <summary>
        /// Gets or sets whether it is system concept
        /// </summary>
        public bool IsSystemConcept { get; set; }

        /// <summary>
        /// Gets or sets the mnemonic
        /// </summary>
        public string Mnemonic { get; set; }

        /// <summary>
        /// Gets or sets the reference terms
        /// </summary>
        public List<ConceptReferenceTerm> ReferenceTerms { get; set; }

        /// <summary>
        /// Gets or sets the relationship
        /// </summary>
        public List<ConceptRelationship> Relationship { get; set; }

        /// <summary>
        /// Gets or sets the status concept
        /// </summary>
        public Concept StatusConcept { get; set; }

        /// <summary>
        /// Gets or sets the key of the status concept
        /// </summary>
        public Guid? StatusConceptKey { get; set; }
    }
}
