using System;
using ObveLor.Core.Model.DataTypes;

namespace ObveLor.Core.Model.Entities
{
    /// <summary>
    /// An organization
    /// </summary>
    public class Organization : Entity
    {
        /// <summary>
        /// Gets or sets the industry concept
        /// </summary>
        public Concept IndustryConcept { get; set; }

        /// <summary>
        /// Gets or sets the key of the industry concept
        /// </summary>
        public Guid? IndustryConceptKey { get; set; }
    }
}
