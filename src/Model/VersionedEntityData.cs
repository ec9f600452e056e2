using System;

namespace ObveLor.Core.Model
{
    /// <summary>
    /// A model object kept in versions
    /// </summary>
    public class VersionedEntityData<T> : BaseEntityData where T : BaseEntityData
    {
        /// <summary>
        /// Gets or sets the key of this version
        /// </summary>
        public Guid? VersionKey { get; set; }

        /// <summary>
        /// Gets or sets the key of the version before this one
        /// </summary>
        public Guid? PreviousVersionKey { get; set; }

        /// <summary>
        /// Gets or sets the sequence number of this version
        /// </summary>
        public decimal? VersionSequence { get; set; }
    }
}
