using System;
using ObveLor.Core.Model.Security;

namespace ObveLor.Core.Model
{
    /// <summary>
    /// A model object that records who created and obsoleted it, and when
    /// </summary>
    public class BaseEntityData : IdentifiedData
    {
        /// <summary>
        /// Gets or sets the user who created the object
        /// </summary>
        public SecurityUser CreatedBy { get; set; }

        /// <summary>
        /// Gets or sets the key of the user who created the object
        /// </summary>
        public Guid? CreatedByKey { get; set; }

        /// <summary>
        /// Gets or sets when the object was created
        /// </summary>
        public DateTimeOffset CreationTime { get; set; }

        /// <summary>
        /// Gets or sets the creation time in its XML form
        /// </summary>
        public string CreationTimeXml { get; set; }

        /// <summary>
        /// Gets or sets the user who obsoleted the object
        /// </summary>
        public SecurityUser ObsoletedBy { get; set; }

        /// <summary>
        /// Gets or sets the key of the user who obsoleted the object
        /// </summary>
        public Guid? ObsoletedByKey { get; set; }

        /// <summary>
        /// Gets or sets when the object was obsoleted
        /// </summary>
        public DateTimeOffset? ObsoletionTime { get; set; }

        /// <summary>
        /// Gets or sets the obsoletion time in its XML form
        /// </summary>
        public string ObsoletionTimeXml { get; set; }
    }
}
