/*
 * Holds one note on an event: free comment text, an optional driver-written location and the user
 * who entered it, shown as the comment followed by that user's ELD user name.
 */
namespace LANMEMEX.ELD.Models
{
    using System.Runtime.Serialization;

    [DataContract(Namespace = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Models")]
    public class EventAnnotation
    {
        [DataMember]
        public string CommentOrAnnotation { get; set; }

        [DataMember]
        public string DriverLocationDescription { get; set; }
        [DataMember]
        public User EnteredBy { get; set; }

        public override string ToString()
        {
            // When EnteredBy is null the parentheses are printed empty.
            return $"{CommentOrAnnotation} ({EnteredBy?.ELDUserName})";
        }
    }
}
