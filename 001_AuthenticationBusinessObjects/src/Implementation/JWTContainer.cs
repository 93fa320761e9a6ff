using Authentication.BusinessObjects.Interface;
using System.Diagnostics.CodeAnalysis;
using System.Security.Claims;

namespace Authentication.BusinessObjects.Implementation
{
    /// <summary>
    /// JWT container
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class JWTContainer : IAuthContainer
    {
        /// <summary>
        /// Gets or sets the expire minutes.
        /// </summary>
        /// <value>
        /// The expire minutes.
        /// </value>
        public int ExpireMinutes { get; set; }
        /// <summary>
        /// Gets or sets the secret key.
        /// </summary>
        /// <value>
        /// The secret key.
        /// </value>
        public string SecretKey { get; set; }
        /// <summary>
        /// Gets or sets the security algorithm.
        /// </summary>
        /// <value>
        /// The security algorithm.
        /// </value>
        public string SecurityAlgorithm { get; set; }
        /// <summary>
        /// Gets or sets the claims.
        /// </summary>
        /// <value>
        /// The claims.
        /// </value>
        public Claim[] Claims { get; set; }
        /// <summary>
        /// Gets or sets the valid issuer.
        /// </summary>
        /// <value>
        /// The valid issuer.
        /// </value>
        public string ValidIssuer { get; set; }
        /// <summary>
        /// Gets or sets the valid audience.
        /// </summary>
        /// <value>
        /// The valid audience.
        /// </value>
        public string ValidAudience { get; set; }
    }
}
