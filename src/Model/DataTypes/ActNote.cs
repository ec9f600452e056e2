using System;
using ObveLor.Core.Model.Acts;
using ObveLor.Core.Model.Entities;

namespace ObveLor.Core.Model.DataTypes
{
    /// <summary>
    /// A note on an act
    /// </summary>
    public class ActNote : VersionedAssociation<Act>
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
