using System;
using ObveLor.Core.Model.Entities;

namespace ObveLor.Core.Model.DataTypes
{
    /// <summary>
    /// A note on an entity
    /// </summary>
    public class EntityNote : VersionedAssociation<Entity>
    {
        /// <summary>
        /// Gets or sets the author
        /// </summary>
        public Entity Author { get; set; }

        /// <summary>
        /// Gets or sets the key of the author
        /// </summary>
        public Guid? AuthorKey { get; set; }

        /// <summary>
        /// Gets or sets the text
        /// </summary>
        public string Text { get; set; }
    }
}
