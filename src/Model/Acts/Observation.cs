using System;
using ObveLor.Core.Model.DataTypes;

namespace ObveLor.Core.Model.Acts
{
    /// <summary>
    /// An act that observes a value
    /// </summary>
    public class Observation : Act
    {
        /// <summary>
        /// Gets or sets the interpretation concept
        /// </summary>
        public Concept InterpretationConcept { get; set; }

        /// <summary>
        /// Gets or sets the key of the interpretation concept
        /// </summary>
        public Guid? InterpretationConceptKey { get; set; }

        /// <summary>
        /// Gets or sets the value type
        /// </summary>
        public string ValueType { get; set; }
    }
}
