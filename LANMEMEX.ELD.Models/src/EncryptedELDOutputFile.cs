/*
 * Carries an output file's name and encrypted contents together with the key and IV bytes, all
 * serialized through the data contract.
 */
using System.Runtime.Serialization;

namespace LANMEMEX.ELD.Models
{
    [DataContract(Namespace = "http://www.lanmemex.example/schemas/LANMEMEX.ELD.Models")]
    public class EncryptedELDOutputFile
    {
        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public byte[] Contents { get; set; }

        [DataMember]
        public byte[] Key { get; set; }

        [DataMember]
        public byte[] IV { get; set; }
    }
}
