using System;

namespace ObveLor.Core.Model
{
    /// <summary>
    /// A model object identified by a key
    /// </summary>
    public abstract class IdentifiedData
    {
        /// <summary>
        /// Gets or sets the key of the object
        /// </summary>
        public Guid? Key { get; set; }

        /// <summary>
        /// Gets or sets how far the object was loaded
        /// </summary>
        public LoadState LoadState { get; set; }

        /// <summary>
        /// Gets when the object was last changed, from the times it holds; null when it holds none
        /// </summary>
        public virtual DateTimeOffset? ModifiedOn { get { return null; } }
    }
}
