using System;
using System.Collections.Generic;

namespace ObveLor.Core.Model.DataTypes
{
    /// <summary>
    /// A set of concepts
    /// </summary>
    public class ConceptSet : NonVersionedEntityData
    {
        /// <summary>
        /// Gets or sets the concepts xml
        /// </summary>
        public List<Guid> ConceptsXml { get; set; }

        /// <summary>
        /// Gets or sets the mnemonic
        /// </summary>
        public string Mnemonic { get; set; }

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
    }
}
