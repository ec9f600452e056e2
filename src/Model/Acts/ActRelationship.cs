using System;
using ObveLor.Core.Model.DataTypes;

namespace ObveLor.Core.Model.Acts
{
    /// <summary>
    /// A relationship from an act to another act
    /// </summary>
    public class ActRelationship : VersionedAssociation<Act>
    {
        /// <summary>
        /// Gets or sets the relationship type
        /// </summary>
        public Concept RelationshipType { get; set; }

        /// <summary>
        /// Gets or sets the key of the relationship type
        /// </summary>
        public Guid? RelationshipTypeKey { get; set; }

        /// <summary>
        /// Gets or sets the target act
        /// </summary>
        public Act TargetAct { get; set; }

        /// <summary>
        /// Gets or sets the key of the target act
        /// </summary>
        public Guid? TargetActKey { get; set; }
    }
}
