using System.Collections.Generic;

namespace ObveLor.Core.Model.Entities
{
    /// <summary>
    /// A place
    /// </summary>
    public class Place : Entity
    {
        /// <summary>
        /// Gets or sets whether it is mobile
        /// </summary>
        public bool IsMobile { get; set; }

        /// <summary>
        /// Gets or sets the lat
        /// </summary>
        public double? Lat { get; set; }

        /// <summary>
        /// Gets or sets the lng
        /// </summary>
        public double? Lng { get; set; }

        /// <summary>
        /// Gets or sets the services
        /// </summary>
        public List<PlaceService> Services { get; set; }
    }
}
