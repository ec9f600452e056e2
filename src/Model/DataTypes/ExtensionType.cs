namespace ObveLor.Core.Model.DataTypes
{
    /// <summary>
    /// A kind of extension and its handler
    /// </summary>
    public class ExtensionType : NonVersionedEntityData
    {
        /// <summary>
        /// Gets or sets the extension handler in its XML form
        /// </summary>
        public string ExtensionHandlerXml { get; set; }

        /// <summary>
        /// Gets or sets the name
        /// </summary>
        public string Name { get; set; }
    }
}
