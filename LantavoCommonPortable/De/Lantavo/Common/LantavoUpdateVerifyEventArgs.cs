/*
 * Carries an update id and its package status for update verification events.
 */
using System;
using System.Runtime.Serialization;

namespace De.Lantavo.Common {
    [DataContract]
    public class LantavoUpdateVerifyEventArgs : EventArgs {
        [DataMember]
        public Guid UpdateId { get; private set; }
        /// <summary>
        /// Has no [DataMember], so it is left out when this DataContract is serialized.
        /// </summary>
        public LantavoUpdatePackageStatus Status { get; }

        public LantavoUpdateVerifyEventArgs(Guid id, LantavoUpdatePackageStatus status) {
            this.UpdateId = id;
            this.Status = status;
        }

    }
}
