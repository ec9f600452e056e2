using System;
using ObveLor.Core.Model.DataTypes;

namespace ObveLor.Core.Model.Entities
{
    /// <summary>
    /// A container
    /// </summary>
    public class Container : ManufacturedMaterial
    {
        /// <summary>
        /// Gets or sets the barrier delta quantity
        /// </summary>
        public decimal? BarrierDeltaQuantity { get; set; }

        /// <summary>
        /// Gets or sets the bottom delta quantity
        /// </summary>
        public decimal? BottomDeltaQuantity { get; set; }

        /// <summary>
        /// Gets or sets the capacity quantity
        /// </summary>
        public decimal? CapacityQuantity { get; set; }

        /// <summary>
        /// Gets or sets the diameter quantity
        /// </summary>
        public decimal? DiameterQuantity { get; set; }

        /// <summary>
        /// Gets or sets the height quantity
        /// </summary>
        public decimal? HeightQuantity { get; set; }

        /// <summary>
        /// Gets or sets the cap type concept
        /// </summary>
        public Concept CapTypeConcept { get; set; }

        /// <summary>
        /// Gets or sets the key of the cap type concept
        /// </summary>
        public Guid? CapTypeConceptKey { get; set; }

        /// <summary>
        /// Gets or sets the separator type concept
        /// </summary>
        public Concept SeparatorTypeConcept { get; set; }

        /// <summary>
        /// Gets or sets the key of the separator type concept
        /// </summary>
        public Guid? SeparatorTypeConceptKey { get; set; }
    }
}
