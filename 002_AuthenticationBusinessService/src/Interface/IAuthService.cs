/*
 * Contract for issuing a token from claims, checking it, and reading its claims back.
 */
using System.Collections.Generic;
using System.Security.Claims;

namespace Authentication.BusinessService.Interface
{
    public interface IAuthService
    {
        bool IsTokenValid(string token);

        string GenerateToken(Claim[] claims);

        IEnumerable<Claim> GetTokenClaims(string token);
    }
}
