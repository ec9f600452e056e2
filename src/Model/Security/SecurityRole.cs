namespace ObveLor.Core.Model.Security
{
    /// <summary>
    /// A role that groups users
    /// </summary>
    public class SecurityRole : NonVersionedEntityData
    {
        /// <summary>
        /// Gets or sets the description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the name
        /// </summary>
        public string Name { get; set; }
    }
}
