using System;
using ObveLor.Core.Model.DataTypes;
using ObveLor.Core.Model.Entities;

namespace ObveLor.Core.Model.Roles
{
    /// <summary>
    /// A patient
    /// </summary>
    public class Patient : Person
    {
        /// <summary>
        /// Gets or sets the deceased date precision
        /// </summary>
        public DatePrecision? DeceasedDatePrecision { get; set; }

        /// <summary>
        /// Gets or sets the deceased date in its XML form
        /// </summary>
        public string DeceasedDateXml { get; set; }

        /// <summary>
        /// Gets or sets the gender concept
        /// </summary>
        public Concept GenderConcept { get; set; }

        /// <summary>
        /// Gets or sets the key of the gender concept
        /// </summary>
        public Guid? GenderConceptKey { get; set; }

        /// <summary>
        /// Gets or sets the multiple birth order
        /// </summary>
        public int? MultipleBirthOrder { get; set; }
    }
}
