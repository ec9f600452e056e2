using System;
using ObveLor.Core.Model.DataTypes;

namespace ObveLor.Core.Model.Acts
{
    /// <summary>
    /// A procedure done on a patient
    /// </summary>
    public class Procedure : Act
    {
        /// <summary>
        /// Gets or sets the approach site
        /// </summary>
        public Concept ApproachSite { get; set; }

        /// <summary>
        /// Gets or sets the key of the approach site
        /// </summary>
        public Guid? ApproachSiteKey { get; set; }

        /// <summary>
        /// Gets or sets the method
        /// </summary>
        public Concept Method { get; set; }

        /// <summary>
        /// Gets or sets the key of the method
        /// </summary>
        public Guid? MethodKey { get; set; }

        /// <summary>
        /// Gets or sets the target site
        /// </summary>
        public Concept TargetSite { get; set; }

        /// <summary>
        /// Gets or sets the key of the target site
        /// </summary>
        public Guid? TargetSiteKey { get; set; }
    }
}
