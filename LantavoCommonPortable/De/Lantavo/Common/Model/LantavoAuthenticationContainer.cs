/*
 * A serializable contract that bundles a user, their claims and a Guid token. The token is derived
 * from the first claim of the authentication claim type.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;



namespace De.Lantavo.Common.Model
{
    [DataContract]
    public class LantavoAuthenticationContainer
    {
        [DataMember]
        public LantavoUser User { get; private set; }


        [DataMember]
        public IEnumerable<LantavoClaim> Claims { get; private set; }
        [DataMember]
        public Guid AuthenticationToken { get; private set; }

        public LantavoAuthenticationContainer(LantavoUser user, IEnumerable<LantavoClaim> claims)
        {
            // Copying into a list stops a lazy sequence from being enumerated again, and null
            // claims stay null.
            Claims = claims != null ? claims.ToList() : null;
            User = user;
            CalcAuthenticationToken();

        }

        /// <summary>
        /// Leaves every property at its default, so the token is Guid.Empty.
        /// </summary>
        public LantavoAuthenticationContainer()
        {

        }

        void CalcAuthenticationToken()
        {
            var atc = Claims?.FirstOrDefault(x => x.ClaimType == LantavoClaim.AuthenticationClaimType);
            if (atc != null)
            {
                // A resource that is not a string, or text that does not parse, leaves the token
                // at Guid.Empty.
                if (Guid.TryParse(atc.Resource as string, out var guid))
                    AuthenticationToken = guid;
            }
        }

    }

}
