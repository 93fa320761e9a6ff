using System.Security.Claims;

namespace Authentication.BusinessObjects.Interface
{
    /// <summary>
    /// Auth container
    /// </summary>
    public interface IAuthContainer
    {
        /// <summary>
        /// Gets or sets the secret key.
        /// </summary>
        /// <value>
        /// The secret key.
        /// </value>
        string SecretKey { get; set; }
        /// <summary>
        /// Gets or sets the security algorithm.
        /// </summary>
        /// <value>
        /// The security algorithm.
        /// </value>
        string SecurityAlgorithm { get; set; }
        /// <summary>
        /// Gets or sets the expire minutes.
        /// </summary>
        /// <value>
        /// The expire minutes.
        /// </value>
        int ExpireMinutes { get; set; }
        /// <summary>
        /// Gets or sets the claims.
        /// </summary>
        /// <value>
        /// The claims.
        /// </value>
        Claim[] Claims { get; set; }
        /// <summary>
        /// Gets or sets the valid issuer.
        /// </summary>
        /// <value>
        /// The valid issuer.
        /// </value>
        string ValidIssuer { get; set; }
        /// <summary>
        /// Gets or sets the valid audience.
        /// </summary>
        /// <value>
        /// The valid audience.
        /// </value>
        string ValidAudience { get; set; }
    }
}
