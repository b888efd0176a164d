using System;
using System.Collections.Generic;
using System.Linq;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Reads rights from the claims the server granted a user.
    /// </summary>
    public static class LantavoClaimExtensions
    {
        /// <summary>
        /// Whether a claim grants the right: a claim of that type, or one whose resource is it.
        /// </summary>
        public static bool IsAllowed(this IEnumerable<LantavoClaim> claims, string right)
        {
            if (claims == null)
            {
                throw new ArgumentNullException(nameof(claims));
            }
            return claims.Any(claim => claim != null
                                       && (string.Equals(claim.ClaimType, right, StringComparison.OrdinalIgnoreCase)
                                           || string.Equals(claim.Resource?.ToString(), right, StringComparison.OrdinalIgnoreCase)));
        }
    }
}
