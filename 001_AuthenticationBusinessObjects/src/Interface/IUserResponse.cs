using Authentication.BusinessObjects.Implementation;

namespace Authentication.BusinessObjects.Interface
{
    /// <summary>
    /// User response 
    /// </summary>
    public interface IUserResponse
    {
        /// <summary>
        /// Gets or sets the user.
        /// </summary>
        /// <value>
        /// The user.
        /// </value>
        User User { get; set; }
    }
}
