namespace Authentication.BusinessObjects
{
    /// <summary>
    /// Status
    /// </summary>
    public enum Status
    {
        /// <summary>
        /// The not set
        /// </summary>
        NotSet = 0,
        /// <summary>
        /// The active
        /// </summary>
        Active = 1,
        /// <summary>
        /// The disabled
        /// </summary>
        Disabled = 2,
        /// <summary>
        /// The revoked
        /// </summary>
        Revoked = 3,
        /// <summary>
        /// The lockout
        /// </summary>
        Lockout = 4,
        /// <summary>
        /// The change password
        /// </summary>
        ChangePassword = 5
    }
}
