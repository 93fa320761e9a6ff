namespace Authentication.BusinessObjects.Interface
{
    /// <summary>
    /// User
    /// </summary>
    public interface IUser
    {
        /// <summary>
        /// Gets or sets the login.
        /// </summary>
        /// <value>
        /// The login.
        /// </value>
        string Login { get; set; }
        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>
        /// The password.
        /// </value>
        string Password { get; set; }
        /// <summary>
        /// Gets or sets the new password.
        /// </summary>
        /// <value>
        /// The new password.
        /// </value>
        string NewPassword { get; set; }
        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        Status Status { get; set; }
        /// <summary>
        /// Gets or sets the contact identifier.
        /// </summary>
        /// <value>
        /// The contact identifier.
        /// </value>
        int ContactId { get; set; }
        /// <summary>
        /// Gets or sets the company reference.
        /// </summary>
        /// <value>
        /// The company reference.
        /// </value>
        string CompanyReference { get; set; }
        /// <summary>
        /// Gets or sets the token.
        /// </summary>
        /// <value>
        /// The token.
        /// </value>
        string Token { get; set; }
        /// <summary>
        /// Gets or sets the ipaddress.
        /// </summary>
        /// <value>
        /// The ipaddress.
        /// </value>
        string IPAddress { get; set; }
        /// <summary>
        /// Gets or sets the contact reference.
        /// </summary>
        /// <value>
        /// The contact reference.
        /// </value>
        string ContactReference { get; set; }
        /// <summary>
        /// Gets or sets the reset key.
        /// </summary>
        /// <value>
        /// The reset key.
        /// </value>
        string ResetKey { get; set; }
    }
}
