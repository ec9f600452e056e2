using System;
using ObveLor.Core.Model.Security;

namespace ObveLor.Core.Model.Entities
{
    /// <summary>
    /// The person of a security user
    /// </summary>
    public class UserEntity : Person
    {
        /// <summary>
        /// Gets or sets the security user
        /// </summary>
        public SecurityUser SecurityUser { get; set; }

        /// <summary>
        /// Gets or sets the key of the security user
        /// </summary>
        public Guid? SecurityUserKey { get; set; }
    }
}
