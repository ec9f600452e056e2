using System;
using ObveLor.Core.Model.DataTypes;
using ObveLor.Core.Model.Entities;

namespace ObveLor.Core.Model.Roles
{
    /// <summary>
    /// A provider of care
    /// </summary>
    public class Provider : Person
    {
        /// <summary>
        /// Gets or sets the provider specialty
        /// </summary>
        public Concept ProviderSpecialty { get; set; }

        /// <summary>
        /// Gets or sets the key of the provider specialty
        /// </summary>
        public Guid? ProviderSpecialtyKey { get; set; }
    }
}
