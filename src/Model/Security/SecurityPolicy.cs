namespace ObveLor.Core.Model.Security
{
    /// <summary>
    /// A security policy
    /// </summary>
    public class SecurityPolicy : BaseEntityData
    {
        /// <summary>
        /// Gets or sets whether can override
        /// </summary>
        public bool CanOverride { get; set; }

        /// <summary>
        /// Gets or sets the handler
        /// </summary>
        public string Handler { get; set; }

        /// <summary>
        /// Gets or sets whether it is public
        /// </summary>
        public bool IsPublic { get; set; }

        /// <summary>
        /// Gets or sets the name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the oid
        /// </summary>
        public string Oid { get; set; }
    }
}
