using System;
using System.Collections.Generic;

namespace ObveLor.Core.Model.Collection
{
    /// <summary>
    /// A page of model objects
    /// </summary>
    public class Bundle : IdentifiedData
    {
        /// <summary>
        /// Gets or sets the count
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// Gets or sets the key of the entry
        /// </summary>
        public Guid? EntryKey { get; set; }

        /// <summary>
        /// Gets or sets the expansion keys
        /// </summary>
        public List<Guid> ExpansionKeys { get; set; }

        /// <summary>
        /// Gets or sets the item
        /// </summary>
        public List<IdentifiedData> Item { get; set; }

        /// <summary>
        /// Gets or sets the offset
        /// </summary>
        public int Offset { get; set; }

        /// <summary>
        /// Gets or sets the total results
        /// </summary>
        public int TotalResults { get; set; }
    }
}
