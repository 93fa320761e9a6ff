/*
 * Issues and checks JSON Web Tokens signed with a symmetric key, taking expiry, algorithm, issuer,
 * audience and secret from the injected auth container. Generation wraps the given claims in a
 * token descriptor and serializes it. Validity checks and claim reading both run ValidateToken
 * with parameters built from the same container values, so a token passes only when its issuer,
 * audience and signature match what this service would produce.
 */
using System;
using System.Security.Claims;
using System.Collections.Generic;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;

using Authentication.BusinessService.Interface;
using Authentication.BusinessObjects.Interface;
using System.Diagnostics.CodeAnalysis;

namespace Authentication.BusinessService.Implementation
{
    [ExcludeFromCodeCoverage]
    public class JWTService : IAuthService
    {
        readonly IAuthContainer _authContainer;

        public JWTService(IAuthContainer authContainer)
        {
            _authContainer = authContainer;
        }
        /// <summary>
        /// This method is check is JWT Token valid or not
        /// </summary>
        /// <param name="token">JWT Token</param>
        /// <returns>True/False</returns>
        public bool IsTokenValid(string token)
        {
            // Null or empty input is a caller error and throws, unlike a malformed or rejected
            // token, which yields false.
            if (string.IsNullOrEmpty(token))
            {
                throw new ArgumentException("Given token is null or empty.");
            }

            TokenValidationParameters tokenValidationParameters = GetTokenValidationParameters();
            JwtSecurityTokenHandler tokenHandler = new JwtSecurityTokenHandler();

            try
            {
                tokenHandler.ValidateToken(token, tokenValidationParameters, out _);
                return true;
            }
            catch (Exception)
            {
                // Any exception from validation, such as a bad signature, an issuer or audience
                // mismatch, or unparsable text, is reported as an invalid token.
                return false;
            }
        }
        /// <summary>
        /// This method is used to generate JWT Token
        /// </summary>
        /// <param name="claims">Claims[]</param>
        /// <returns>JWT Token</returns>
        public string GenerateToken(Claim[] claims)
        {
            if (claims == null || claims.Length == 0)
            {
                throw new ArgumentException("Arguments to create token are not valid.");
            }

            // Expiry is counted from the current UTC time; for example, ExpireMinutes 30 makes the
            // token expire 30 minutes after this call.
            var tokenDescripter = new SecurityTokenDescriptor
            {
                Subject = new ClaimsIdentity(claims),
                Expires = DateTime.UtcNow.AddMinutes(_authContainer.ExpireMinutes),
                SigningCredentials = new SigningCredentials(GetSymmetricSecurityKey(), _authContainer.SecurityAlgorithm),
                Issuer = _authContainer.ValidIssuer,
                Audience = _authContainer.ValidAudience
            };

            JwtSecurityTokenHandler tokenHandler = new JwtSecurityTokenHandler();
            SecurityToken token = tokenHandler.CreateToken(tokenDescripter);

            return tokenHandler.WriteToken(token);
        }
        /// <summary>
        /// This module is usedt to get claims from token
        /// </summary>
        /// <param name="token">Jwt Token</param>
        /// <returns>Claims</returns>
        public IEnumerable<Claim> GetTokenClaims(string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                throw new ArgumentException("Given token is null or empty.");
            }

            TokenValidationParameters tokenValidationParameters = GetTokenValidationParameters();
            JwtSecurityTokenHandler tokenHandler = new JwtSecurityTokenHandler();

            try
            {
                // Validation runs before claims are read, so a token that fails the checks throws
                // instead of yielding claims.
                var claims = tokenHandler.ValidateToken(token, tokenValidationParameters, out _);
                return claims.Claims;
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        private SecurityKey GetSymmetricSecurityKey()
        {
            // The key bytes are the ASCII encoding of SecretKey, and signing and validation both
            // build their key here, so they share one secret.
            return new SymmetricSecurityKey(System.Text.Encoding.ASCII.GetBytes(_authContainer.SecretKey));
        }

        private TokenValidationParameters GetTokenValidationParameters()
        {
            // Only issuer, audience and signing key are set here, and every other check keeps the
            // library defaults.
            return new TokenValidationParameters
            {
                ValidateIssuer = true,
                ValidateAudience = true,
                ValidIssuer = _authContainer.ValidIssuer,
                ValidAudience = _authContainer.ValidAudience,
                IssuerSigningKey = GetSymmetricSecurityKey()
            };
        }
    }

}
