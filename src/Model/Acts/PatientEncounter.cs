using System;
using ObveLor.Core.Model.DataTypes;

namespace ObveLor.Core.Model.Acts
{
    /// <summary>
    /// An encounter with a patient
    /// </summary>
    public class PatientEncounter : Act
    {
        /// <summary>
        /// Gets or sets the discharge disposition
        /// </summary>
        public Concept DischargeDisposition { get; set; }

        /// <summary>
        /// Gets or sets the key of the discharge disposition
        /// </summary>
        public Guid? DischargeDispositionKey { get; set; }
    }
}
