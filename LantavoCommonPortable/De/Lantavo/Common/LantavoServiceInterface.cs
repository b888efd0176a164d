using System;
using System.Runtime.Serialization;

namespace De.Lantavo.Common {

    /// <summary>
    /// Substitutions for exceptions that cannot be sent from the service to the client as is.
    /// </summary>
    [DataContract]
    public class LantavoServiceFaultDetail {
        /// <summary>
        /// IsRequired makes deserialization fail if the element is missing, so both members must
        /// always be set.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string TypeFullName { get; private set; }
        [DataMember(IsRequired = true)]
        public string Message { get; private set; }

        /// <summary>
        /// Carries only the type name and message of the exception; the stack trace and inner
        /// exceptions are not sent.
        /// </summary>
        public LantavoServiceFaultDetail(Exception exception) {
            if (exception == null) {
                throw new ArgumentNullException(nameof(exception));
            }

            this.Message = exception.Message;
            // The full type name lets the client map the fault back to the matching exception
            // type.
            this.TypeFullName = exception.GetType().FullName;
        }
    }

    /// <summary>
    /// This is the "exceptional" data returned when a fault occurs due to concurrent log on.
    /// </summary>
    [DataContract]
    public class LantavoServiceConcurrentLogOnFaultDetail : LantavoServiceFaultDetail {

        /// <summary>
        /// The subclasses exist so that each exception kind can be declared as its own fault
        /// contract type.
        /// </summary>
        public LantavoServiceConcurrentLogOnFaultDetail(LantavoConcurrentLogOnException exception) : base(exception) {
        }
    }

    /// <summary>
    /// This is the "exceptional" data returned when a fault occurs due to a general operation failure.
    /// </summary>
    [DataContract]
    public class LantavoServiceOperationFailedFaultDetail : LantavoServiceFaultDetail {

        public LantavoServiceOperationFailedFaultDetail(LantavoOperationFailedException exception) : base(exception) {
        }
    }

    /// <summary>
    /// This is the "exceptional" data returned when a fault occurs due to the storage component.
    /// </summary>
    [DataContract]
    public class LantavoServiceStorageFaultDetail : LantavoServiceFaultDetail {

        public LantavoServiceStorageFaultDetail(LantavoStorageException exception) : base(exception) {
        }
    }

    /// <summary>
    /// This is the "exceptional" data returned when a fault occurs due to an argument.
    /// </summary>
    [DataContract]
    public class LantavoServiceArgumentFaultDetail : LantavoServiceFaultDetail {
        [DataMember(IsRequired = true)]
        public string ParamName { get; private set; }

        /// <summary>
        /// The base constructor already throws on null before this body runs, so this check is only
        /// reached with a non-null argument.
        /// </summary>
        public LantavoServiceArgumentFaultDetail(ArgumentException exception) : base(exception) {
            if (exception == null) {
                throw new ArgumentNullException(nameof(exception));
            }

            // ParamName is required on the wire, yet an ArgumentException may have a null
            // ParamName.
            this.ParamName = exception.ParamName;
        }
    }

    /// <summary>
    /// This is the "exceptional" data returned when a fault occurs due to an argument that is null.
    /// </summary>
    [DataContract]
    public class LantavoServiceArgumentNullFaultDetail : LantavoServiceArgumentFaultDetail {

        public LantavoServiceArgumentNullFaultDetail(ArgumentNullException exception) : base(exception) {
        }
    }
}
