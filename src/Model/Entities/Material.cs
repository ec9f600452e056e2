using System;
using ObveLor.Core.Model.DataTypes;

namespace ObveLor.Core.Model.Entities
{
    /// <summary>
    /// A material
    /// </summary>
    public class Material : Entity
    {
        /// <summary>
        /// Gets or sets the expiry date
        /// </summary>
        public DateTime? ExpiryDate { get; set; }

        /// <summary>
        /// Gets or sets the form concept
        /// </summary>
        public Concept FormConcept { get; set; }

        /// <summary>
        /// Gets or sets the key of the form concept
        /// </summary>
        public Guid? FormConceptKey { get; set; }

        /// <summary>
        /// Gets or sets whether it is administrative
        /// </summary>
        public bool IsAdministrative { get; set; }

        /// <summary>
        /// Gets or sets the quantity
        /// </summary>
        public decimal? Quantity { get; set; }

        /// <summary>
        /// Gets or sets the quantity concept
        /// </summary>
        public Concept QuantityConcept { get; set; }

        /// <summary>
        /// Gets or sets the key of the quantity concept
        /// </summary>
        public Guid? QuantityConceptKey { get; set; }
    }
}
