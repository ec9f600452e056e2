using System;
using ObveLor.Core.Model.Security;

namespace ObveLor.Core.Model.Entities
{
    /// <summary>
    /// A device
    /// </summary>
    public class DeviceEntity : Entity
    {
        /// <summary>
        /// Gets or sets the manufacturer model name
        /// </summary>
        public string ManufacturerModelName { get; set; }

        /// <summary>
        /// Gets or sets the operating system name
        /// </summary>
        public string OperatingSystemName { get; set; }

        /// <summary>
        /// Gets or sets the security device
        /// </summary>
        public SecurityDevice SecurityDevice { get; set; }

        /// <summary>
        /// Gets or sets the key of the security device
        /// </summary>
        public Guid? SecurityDeviceKey { get; set; }
    }
}
