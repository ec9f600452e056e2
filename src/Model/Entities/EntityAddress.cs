using System;
using System.Collections.Generic;
using ObveLor.Core.Model.DataTypes;

namespace ObveLor.Core.Model.Entities
{
    /// <summary>
    /// An address of an entity
    /// </summary>
    public class EntityAddress : VersionedAssociation<Entity>
    {
        /// <summary>
        /// Gets or sets the address use
        /// </summary>
        public Concept AddressUse { get; set; }

        /// <summary>
        /// Gets or sets the key of the address use
        /// </summary>
        public Guid? AddressUseKey { get; set; }

        /// <summary>
        /// Gets or sets the component
        /// </summary>
        public List<EntityAddressComponent> Component { get; set; }
    }
}
