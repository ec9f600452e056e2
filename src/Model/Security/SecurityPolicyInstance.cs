using System;

namespace ObveLor.Core.Model.Security
{
    /// <summary>
    /// A policy as it applies to one object
    /// </summary>
    public class SecurityPolicyInstance : Association<SecurityEntity>
    {
        /// <summary>
        /// Gets or sets the grant type
        /// </summary>
        public PolicyGrantType GrantType { get; set; }

        /// <summary>
        /// Gets or sets the policy
        /// </summary>
        public SecurityPolicy Policy { get; set; }

        /// <summary>
        /// Gets or sets the key of the policy
        /// </summary>
        public Guid? PolicyKey { get; set; }
    }
}
