/*
 * Checks a JWTService round trip with HS256. A token it issues validates and gives back its
 * claims. A token with an altered signature, or one checked under a different secret key, is
 * refused. Empty input throws ArgumentException.
 */
using System;
using System.Linq;
using System.Security.Claims;
using Authentication.BusinessObjects.Implementation;
using Authentication.BusinessService.Implementation;
using Xunit;

namespace Authentication.Tests
{
    public class JWTServiceTests
    {
        /// <summary>
        /// Fixes the algorithm, issuer, audience and a five-minute lifetime, so instances differ
        /// only in their secret key.
        /// </summary>
        static JWTService Service(string secretKey) => new JWTService(new JWTContainer
        {
            SecretKey = secretKey,
            SecurityAlgorithm = "HS256",
            ExpireMinutes = 5,
            ValidIssuer = "authentication-service",
            ValidAudience = "authentication-clients"
        });

        [Fact]
        public void IssuedTokenIsAcceptedAndTamperedOrForeignTokensAreRefused()
        {
            var service = Service("0123456789abcdef0123456789abcdef");
            string token = service.GenerateToken(new[] { new Claim(ClaimTypes.UserData, "encrypted") });

            Assert.True(service.IsTokenValid(token));
            Assert.Equal("encrypted", service.GetTokenClaims(token).Single(c => c.Type == ClaimTypes.UserData).Value);

            var parts = token.Split('.');
            // Swaps the first signature character for A or B, whichever differs from it, so the
            // signature is always changed.
            parts[2] = (parts[2][0] == 'A' ? "B" : "A") + parts[2].Substring(1);
            Assert.False(service.IsTokenValid(string.Join(".", parts)));
            Assert.False(Service("fedcba9876543210fedcba9876543210").IsTokenValid(token));
            Assert.ThrowsAny<Exception>(() => Service("fedcba9876543210fedcba9876543210").GetTokenClaims(token));
            Assert.Throws<ArgumentException>(() => service.IsTokenValid(""));
            Assert.Throws<ArgumentException>(() => service.GenerateToken(new Claim[0]));
        }
    }
}
