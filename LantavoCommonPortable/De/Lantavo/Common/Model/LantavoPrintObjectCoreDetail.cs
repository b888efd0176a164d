/*
 * Carries a print object's database id and file names as a data contract; IsReference serializes a
 * shared instance once and refers to it afterwards.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using De.Lantavo.Common;
namespace De.Lantavo.Common.Model
{
    [DataContract(IsReference = true)]
    public class LantavoPrintObjectCoreDetail
    {

        /// <summary>
        /// This has no DataMember attribute, so data contract serialization leaves these entries
        /// out.
        /// </summary>
        public Dictionary<string, string> AuxiliaryFiles { get; } =
            new Dictionary<string, string>();

        [DataMember]
        public virtual long Id { get; set; }

        /// <summary>The PGF file name. May be <code>""</code>.</summary>
        [DataMember]
        public virtual string PgfFileName { get; set; }

        [DataMember]
        public virtual string LocalFileName { get; set; }

        [DataMember]
        public virtual string PrinterReturnInfoFile { get; set; }

    }
}
