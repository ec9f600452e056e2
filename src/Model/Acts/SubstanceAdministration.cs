using System;
using ObveLor.Core.Model.DataTypes;

namespace ObveLor.Core.Model.Acts
{
    /// <summary>
    /// The administration of a substance
    /// </summary>
    public class SubstanceAdministration : Act
    {
        /// <summary>
        /// Gets or sets the dose quantity
        /// </summary>
        public decimal DoseQuantity { get; set; }

        /// <summary>
        /// Gets or sets the dose unit
        /// </summary>
        public Concept DoseUnit { get; set; }

        /// <summary>
        /// Gets or sets the key of the dose unit
        /// </summary>
        public Guid? DoseUnitKey { get; set; }

        /// <summary>
        /// Gets or sets the route
        /// </summary>
        public Concept Route { get; set; }

        /// <summary>
        /// Gets or sets the key of the route
        /// </summary>
        public Guid? RouteKey { get; set; }

        /// <summary>
        /// Gets or sets the sequence id
        /// </summary>
        public int SequenceId { get; set; }

        /// <summary>
        /// Gets or sets the site
        /// </summary>
        public Concept Site { get; set; }

        /// <summary>
        /// Gets or sets the key of the site
        /// </summary>
        public Guid? SiteKey { get; set; }
    }
}
