using System;
using ObveLor.Core.Model.DataTypes;

namespace ObveLor.Core.Model.Acts
{
    /// <summary>
    /// An observation of a concept
    /// </summary>
    public class CodedObservation : Observation
    {
        /// <summary>
        /// Gets or sets the value
        /// </summary>
        public Concept Value { get; set; }

        /// <summary>
        /// Gets or sets the key of the value
        /// </summary>
        public Guid ValueKey { get; set; }
    }
}
