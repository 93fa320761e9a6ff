using Authentication.BusinessObjects.Interface;
using System.Diagnostics.CodeAnalysis;

namespace Authentication.BusinessObjects.Implementation
{
    /// <summary>
    /// Login response
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class LoginResponse : ILoginResponse
    {
        /// <summary>
        /// Gets or sets the code.
        /// </summary>
        /// <value>
        /// The code.
        /// </value>
        public int Code { get; set; }
        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        public string Message { get; set; }
        /// <summary>
        /// Gets or sets the response.
        /// </summary>
        /// <value>
        /// The response.
        /// </value>
        public UserResponse Response { get; set; }
    }
}
