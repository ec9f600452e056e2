using System;

namespace ObveLor.Core.Model
{
    /// <summary>
    /// A model object that is updated in place, with no versions
    /// </summary>
    public class NonVersionedEntityData : BaseEntityData
    {
        /// <summary>
        /// Gets or sets the key of the user who last updated the object
        /// </summary>
        public Guid? UpdatedByKey { get; set; }

        /// <summary>
        /// Gets or sets the last update time in its XML form
        /// </summary>
        public string UpdatedTimeXml { get; set; }
    }
}
