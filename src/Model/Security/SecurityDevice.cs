namespace ObveLor.Core.Model.Security
{
    /// <summary>
    /// A device that signs in
    /// </summary>
    public class SecurityDevice : NonVersionedEntityData
    {
        /// <summary>
        /// Gets or sets the device secret
        /// </summary>
        public string DeviceSecret { get; set; }

        /// <summary>
        /// Gets or sets the name
        /// </summary>
        public string Name { get; set; }
    }
}
