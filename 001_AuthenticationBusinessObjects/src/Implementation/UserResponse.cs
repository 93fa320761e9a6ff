using Authentication.BusinessObjects.Interface;
using System.Diagnostics.CodeAnalysis;

namespace Authentication.BusinessObjects.Implementation
{
    /// <summary>
    /// User response
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class UserResponse : IUserResponse
    {
        /// <summary>
        /// Gets or sets the user.
        /// </summary>
        /// <value>
        /// The user.
        /// </value>
        public User User { get; set; }
    }
}
