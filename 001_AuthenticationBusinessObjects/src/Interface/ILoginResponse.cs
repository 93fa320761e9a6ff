using Authentication.BusinessObjects.Implementation;

namespace Authentication.BusinessObjects.Interface
{
    /// <summary>
    /// Login response 
    /// </summary>
    public interface ILoginResponse
    {
        /// <summary>
        /// Gets or sets the code.
        /// </summary>
        /// <value>
        /// The code.
        /// </value>
        int Code { get; set; }
        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        string Message { get; set; }
        /// <summary>
        /// Gets or sets the response.
        /// </summary>
        /// <value>
        /// The response.
        /// </value>
        UserResponse Response { get; set; }
    }
}
