using System;
using ObveLor.Core.Model.DataTypes;

namespace ObveLor.Core.Model.Entities
{
    /// <summary>
    /// A relationship from an entity to another entity
    /// </summary>
    public class EntityRelationship : VersionedAssociation<Entity>
    {
        /// <summary>
        /// Gets or sets the holder
        /// </summary>
        public Entity Holder { get; set; }

        /// <summary>
        /// Gets or sets the key of the holder
        /// </summary>
        public Guid? HolderKey { get; set; }

        /// <summary>
        /// Gets or sets whether inversion indicator
        /// </summary>
        public bool InversionIndicator { get; set; }

        /// <summary>
        /// Gets or sets the quantity
        /// </summary>
        public int? Quantity { get; set; }

        /// <summary>
        /// Gets or sets the relationship type
        /// </summary>
        public Concept RelationshipType { get; set; }

        /// <summary>
        /// Gets or sets the key of the relationship type
        /// </summary>
        public Guid? RelationshipTypeKey { get; set; }

        /// <summary>
        /// Gets or sets the target entity
        /// </summary>
        public Entity TargetEntity { get; set; }

        /// <summary>
        /// Gets or sets the key of the target entity
        /// </summary>
        public Guid? TargetEntityKey { get; set; }
    }
}
