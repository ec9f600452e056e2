using System;
using ObveLor.Core.Model.DataTypes;

namespace ObveLor.Core.Model.Entities
{
    /// <summary>
    /// A telecom address of an entity
    /// </summary>
    public class EntityTelecomAddress : VersionedAssociation<Entity>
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
        /// Gets or sets the value
        /// </summary>
        public string Value { get; set; }
    }
}
