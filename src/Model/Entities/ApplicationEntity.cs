using System;
using ObveLor.Core.Model.Security;

namespace ObveLor.Core.Model.Entities
{
    /// <summary>
    /// A software application
    /// </summary>
    public class ApplicationEntity : Entity
    {
        /// <summary>
        /// Gets or sets the security application
        /// </summary>
        public SecurityApplication SecurityApplication { get; set; }

        /// <summary>
        /// Gets or sets the key of the security application
        /// </summary>
        public Guid? SecurityApplicationKey { get; set; }

        /// <summary>
        /// Gets or sets the software name
        /// </summary>
        public string SoftwareName { get; set; }

        /// <summary>
        /// Gets or sets the vendor name
        /// </summary>
        public string VendorName { get; set; }

        /// <summary>
        /// Gets or sets the version name
        /// </summary>
        public string VersionName { get; set; }
    }
}
