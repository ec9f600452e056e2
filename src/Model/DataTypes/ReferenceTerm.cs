using System;
using System.Collections.Generic;

namespace ObveLor.Core.Model.DataTypes
{
    /// <summary>
    /// A term of a code system
    /// </summary>
    public class ReferenceTerm : NonVersionedEntityData
    {
        /// <summary>
        /// Gets or sets the code system
        /// </summary>
        public CodeSystem CodeSystem { get; set; }

        /// <summary>
        /// Gets or sets the key of the code system
        /// </summary>
        public Guid? CodeSystemKey { get; set; }

        /// <summary>
        /// Gets or sets the display names
        /// </summary>
        public List<ReferenceTermName> DisplayNames { get; set; }

        /// <summary>
        /// Gets or sets the mnemonic
        /// </summary>
        public string Mnemonic { get; set; }
    }
}
