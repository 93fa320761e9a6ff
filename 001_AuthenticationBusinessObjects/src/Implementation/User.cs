using Authentication.BusinessObjects.Interface;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Authentication.BusinessObjects.Implementation
{
    /// <summary>
    /// User
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class User : IUser, IIdentity, IActivity
    {
        /// <summary>
        /// Gets or sets the login.
        /// </summary>
        /// <value>
        /// The login.
        /// </value>
        public string Login { get; set; }
        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        public Status Status { get; set; }
        /// <summary>
        /// Gets or sets the contact identifier.
        /// </summary>
        /// <value>
        /// The contact identifier.
        /// </value>
        public int ContactId { get; set; }
        /// <summary>
        /// Gets or sets the company reference.
        /// </summary>
        /// <value>
        /// The company reference.
        /// </value>
        public string CompanyReference { get; set; }
        /// <summary>
        /// Gets or sets the token.
        /// </summary>
        /// <value>
        /// The token.
        /// </value>
        public string Token { get; set; }        
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public int Id { get; set; }
        /// <summary>
        /// Gets or sets the activity by.
        /// </summary>
        /// <value>
        /// The activity by.
        /// </value>
        public string ActivityBy { get; set; }
        /// <summary>
        /// Gets or sets the activity on.
        /// </summary>
        /// <value>
        /// The activity on.
        /// </value>
        public DateTime ActivityOn { get; set; }
        /// <summary>
        /// Gets or sets the activity from.
        /// </summary>
        /// <value>
        /// The activity from.
        /// </value>
        public string ActivityFrom { get; set; }
        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>
        /// The password.
        /// </value>
        public string Password { get; set; }
        /// <summary>
        /// Gets or sets the new password.
        /// </summary>
        /// <value>
        /// The new password.
        /// </value>
        public string NewPassword { get; set; }
        /// <summary>
        /// Gets or sets the ipaddress.
        /// </summary>
        /// <value>
        /// The ipaddress.
        /// </value>
        public string IPAddress { get; set; }
        /// <summary>
        /// Gets or sets the contact reference.
        /// </summary>
        /// <value>
        /// The contact reference.
        /// </value>
        public string ContactReference { get; set; }
        /// <summary>
        /// Gets or sets the reset key.
        /// </summary>
        /// <value>
        /// The reset key.
        /// </value>
        public string ResetKey { get; set; }
    }
}
