using System;
using ObveLor.Core.Model.Acts;

namespace ObveLor.Core.Model.DataTypes
{
    /// <summary>
    /// An identifier of an act
    /// </summary>
    public class ActIdentifier : VersionedAssociation<Act>
    {
        /// <summary>
        /// Gets or sets the authority xml
        /// </summary>
        public AssigningAuthority AuthorityXml { get; set; }

        /// <summary>
        /// Gets or sets the identifier type
        /// </summary>
        public IdentifierType IdentifierType { get; set; }

        /// <summary>
        /// Gets or sets the key of the identifier type
        /// </summary>
        public Guid? IdentifierTypeKey { get; set; }

        /// <summary>
        /// Gets or sets the value
        /// </summary>
        public string Value { get; set; }
    }
}
