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
        /// Gets when the object was last changed; an identified object holds no times, so null
        /// </summary>
        public DateTimeOffset? ModifiedOn { get { return null; } }
    }
}
