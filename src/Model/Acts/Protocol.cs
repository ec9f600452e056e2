namespace ObveLor.Core.Model.Acts
{
    /// <summary>
    /// A protocol that plans acts
    /// </summary>
    public class Protocol : BaseEntityData
    {
        /// <summary>
        /// Gets or sets the handler class name
        /// </summary>
        public string HandlerClassName { get; set; }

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
