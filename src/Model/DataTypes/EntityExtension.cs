using System;
using ObveLor.Core.Model.Entities;

namespace ObveLor.Core.Model.DataTypes
{
    /// <summary>
    /// An extension value of an entity
    /// </summary>
    public class EntityExtension : VersionedAssociation<Entity>
    {
        /// <summary>
        /// Gets or sets the extension type
        /// </summary>
        public ExtensionType ExtensionType { get; set; }

        /// <summary>
        /// Gets or sets the key of the extension type
        /// </summary>
        public Guid? ExtensionTypeKey { get; set; }

        /// <summary>
        /// Gets or sets the extension value string
        /// </summary>
        public string ExtensionValueString { get; set; }

        /// <summary>
        /// Gets or sets the extension value xml
        /// </summary>
        public byte[] ExtensionValueXml { get; set; }
    }
}
