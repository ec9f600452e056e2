namespace ObveLor.Core.Model.DataTypes
{
    /// <summary>
    /// A code system that reference terms come from
    /// </summary>
    public class CodeSystem : NonVersionedEntityData
    {
        /// <summary>
        /// Gets or sets the authority
        /// </summary>
        public string Authority { get; set; }

        /// <summary>
        /// Gets or sets the description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the obsoletion reason
        /// </summary>
        public string ObsoletionReason { get; set; }

        /// <summary>
        /// Gets or sets the oid
        /// </summary>
        public string Oid { get; set; }

        /// <summary>
        /// Gets or sets the url
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// Gets or sets the version text
        /// </summary>
        public string VersionText { get; set; }
    }
}
