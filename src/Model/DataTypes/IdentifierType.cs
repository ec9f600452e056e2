using System;

namespace ObveLor.Core.Model.DataTypes
{
    /// <summary>
    /// A kind of identifier
    /// </summary>
    public class IdentifierType : BaseEntityData
    {
        /// <summary>
        /// Gets or sets the scope concept
        /// </summary>
        public Concept ScopeConcept { get; set; }

        /// <summary>
        /// Gets or sets the key of the scope concept
        /// </summary>
        public Guid? ScopeConceptKey { get; set; }

        /// <summary>
        /// Gets or sets the type concept
        /// </summary>
        public Concept TypeConcept { get; set; }

        /// <summary>
        /// Gets or sets the key of the type concept
        /// </summary>
        public Guid? TypeConceptKey { get; set; }
    }
}
