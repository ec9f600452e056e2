using System;

namespace ObveLor.Core.Model.Security
{
    /// <summary>
    /// A user who signs in
    /// </summary>
    public class SecurityUser : NonVersionedEntityData
    {
        /// <summary>
        /// Gets or sets the email
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// Gets or sets whether email confirmed
        /// </summary>
        public bool EmailConfirmed { get; set; }

        /// <summary>
        /// Gets or sets the invalid login attempts
        /// </summary>
        public int InvalidLoginAttempts { get; set; }

        /// <summary>
        /// Gets or sets the last login time in its XML form
        /// </summary>
        public string LastLoginTimeXml { get; set; }

        /// <summary>
        /// Gets or sets the lockout in its XML form
        /// </summary>
        public string LockoutXml { get; set; }

        /// <summary>
        /// Gets or sets the password hash
        /// </summary>
        public string PasswordHash { get; set; }

        /// <summary>
        /// Gets or sets the phone number
        /// </summary>
        public string PhoneNumber { get; set; }

        /// <summary>
        /// Gets or sets whether phone number confirmed
        /// </summary>
        public bool PhoneNumberConfirmed { get; set; }

        /// <summary>
        /// Gets or sets the security hash
        /// </summary>
        public string SecurityHash { get; set; }

        /// <summary>
        /// Gets or sets whether two factor enabled
        /// </summary>
        public bool TwoFactorEnabled { get; set; }

        /// <summary>
        /// Gets or sets the user class
        /// </summary>
        public Guid UserClass { get; set; }

        /// <summary>
        /// Gets or sets the user name
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the user photo
        /// </summary>
        public byte[] UserPhoto { get; set; }
    }
}
