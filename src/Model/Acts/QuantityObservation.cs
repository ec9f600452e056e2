using System;
using ObveLor.Core.Model.DataTypes;

namespace ObveLor.Core.Model.Acts
{
    /// <summary>
    /// An observation of a quantity
    /// </summary>
    public class QuantityObservation : Observation
    {
        /// <summary>
        /// Gets or sets the unit of measure
        /// </summary>
        public Concept UnitOfMeasure { get; set; }

        /// <summary>
        /// Gets or sets the key of the unit of measure
        /// </summary>
        public Guid? UnitOfMeasureKey { get; set; }

        /// <summary>
        /// Gets or sets the value
        /// </summary>
        public decimal Value { get; set; }
    }
}
