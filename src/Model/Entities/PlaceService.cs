using System;
using ObveLor.Core.Model.DataTypes;

namespace ObveLor.Core.Model.Entities
{
    /// <summary>
    /// A service that a place offers
    /// </summary>
    public class PlaceService : VersionedAssociation<Entity>
    {
        /// <summary>
        /// Gets or sets the service concept
        /// </summary>
        public Concept ServiceConcept { get; set; }

        /// <summary>
        /// Gets or sets the key of the service concept
        /// </summary>
        public Guid? ServiceConceptKey { get; set; }

        /// <summary>
        /// Gets or sets the service schedule
        /// </summary>
        public string ServiceSchedule { get; set; }
    }
}
