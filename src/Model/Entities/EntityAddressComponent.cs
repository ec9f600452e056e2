using System;
using ObveLor.Core.Model.DataTypes;

namespace ObveLor.Core.Model.Entities
{
    /// <summary>
    /// A component of an address
    /// </summary>
    public class EntityAddressComponent : Association<EntityAddress>
    {
        /// <summary>
        /// Gets or sets the component type
        /// </summary>
        public Concept ComponentType { get; set; }

        /// <summary>
        /// Gets or sets the key of the component type
        /// </summary>
        public Guid? ComponentTypeKey { get; set; }

        /// <summary>
        /// Gets or sets the value
        /// </summary>
        public string Value { get; set; }
    }
}
