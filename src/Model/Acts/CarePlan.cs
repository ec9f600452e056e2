using System.Collections.Generic;
using ObveLor.Core.Model.Roles;

namespace ObveLor.Core.Model.Acts
{
    /// <summary>
    /// A plan of acts for a patient
    /// </summary>
    public class CarePlan : BaseEntityData
    {
        /// <summary>
        /// Gets or sets the action
        /// </summary>
        public List<Act> Action { get; set; }

        /// <summary>
        /// Gets or sets the target
        /// </summary>
        public Patient Target { get; set; }
    }
}
