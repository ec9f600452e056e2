using System;
using ObveLor.Core.Model.DataTypes;
using ObveLor.Core.Model.Entities;

namespace ObveLor.Core.Model.Acts
{
    /// <summary>
    /// The part an entity plays in an act
    /// </summary>
    public class ActParticipation : VersionedAssociation<Act>
    {
        /// <summary>
        /// Gets or sets the act
        /// </summary>
        public Act Act { get; set; }

        /// <summary>
        /// Gets or sets the key of the act
        /// </summary>
        public Guid? ActKey { get; set; }

        /// <summary>
        /// Gets or sets the participation role
        /// </summary>
        public Concept ParticipationRole { get; set; }

        /// <summary>
        /// Gets or sets the key of the participation role
        /// </summary>
        public Guid? ParticipationRoleKey { get; set; }

        /// <summary>
        /// Gets or sets the player entity
        /// </summary>
        public Entity PlayerEntity { get; set; }

        /// <summary>
        /// Gets or sets the key of the player entity
        /// </summary>
        public Guid? PlayerEntityKey { get; set; }

        /// <summary>
        /// Gets or sets the quantity
        /// </summary>
        public int? Quantity { get; set; }
    }
}
