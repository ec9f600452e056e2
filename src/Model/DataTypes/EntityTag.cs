using System;
using ObveLor.Core.Model.Entities;
using ObveLor.Core.Model.Interfaces;

namespace ObveLor.Core.Model.DataTypes
{
    /// <summary>
    /// A tag on an entity
    /// </summary>
    public class EntityTag : BaseEntityData, ISimpleAssociation
    {
        /// <summary>
        /// Gets or sets the key of the source entity
        /// </summary>
        public Guid? SourceEntityKey { get; set; }

        /// <summary>
        /// Gets or sets the source entity
        /// </summary>
        public Entity SourceEntity { get; set; }

        /// <summary>
        /// Gets or sets the tag key
        /// </summary>
        public string TagKey { get; set; }

        /// <summary>
        /// Gets or sets the value
        /// </summary>
        public string Value { get; set; }
    }
}
