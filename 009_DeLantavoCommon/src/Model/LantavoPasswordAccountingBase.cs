using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// Common part of accounts that log on with a password (e.g. accounting items): the name,
    /// the password and the secrets/salts used for server and client authentication.
    /// </summary>
    [DataContract]
    public abstract class LantavoPasswordAccountingBase
    {
        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public bool IsActive { get; set; }

        [DataMember]
        public byte[] ServerAuthenticationSecret { get; set; }

        [DataMember]
        public byte[] ServerAuthenticationSalt { get; set; }

        [DataMember]
        public byte[] ClientAuthenticationSecret { get; set; }

        [DataMember]
        public byte[] ClientAuthenticationSalt { get; set; }
    }
}
