namespace ObveLor.Core.Model.Security
{
    /// <summary>
    /// What a security policy instance does with the policy
    /// </summary>
    public enum PolicyGrantType
    {
        /// <summary>
        /// The policy is denied
        /// </summary>
        Deny,
        /// <summary>
        /// The policy may be granted after elevation
        /// </summary>
        Elevate,
        /// <summary>
        /// The policy is granted
        /// </summary>
        Grant
    }
}
