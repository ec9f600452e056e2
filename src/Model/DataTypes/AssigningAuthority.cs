using System;
using System.Collections.Generic;

namespace ObveLor.Core.Model.DataTypes
{
    /// <summary>
    /// An authority that assigns identifiers
    /// </summary>
    public class AssigningAuthority : BaseEntityData
    {
        /// <summary>
        /// Gets or sets the key of the assigning device
        /// </summary>
        public Guid? AssigningDeviceKey { get; set; }

        /// <summary>
        /// Gets or sets the authority scope
        /// </summary>
        public List<Concept> AuthorityScope { get; set; }

        /// <summary>
        /// Gets or sets the authority scope xml
        /// </summary>
        public List<Guid> AuthorityScopeXml { get; set; }

        /// <summary>
        /// Gets or sets the description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the domain name
        /// </summary>
        public string DomainName { get; set; }

        /// <summary>
        /// Gets or sets whether it is unique
        /// </summary>
        public bool IsUnique { get; set; }

        /// <summary>
        /// Gets or sets the name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the oid
        /// </summary>
        public string Oid { get; set; }

        /// <summary>
        /// Gets or sets the url
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// Gets or sets the validation regex
        /// </summary>
        public string ValidationRegex { get; set; }
    }
}
