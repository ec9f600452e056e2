namespace ObveLor.Core.Model.Security
{
    /// <summary>
    /// An application that signs in
    /// </summary>
    public class SecurityApplication : NonVersionedEntityData
    {
        /// <summary>
        /// Gets or sets the application secret
        /// </summary>
        public string ApplicationSecret { get; set; }

        /// <summary>
        /// Gets or sets the name
        /// </summary>
        public string Name { get; set; }
    }
}
