/*
 * Describes an ELD account holder: order number, user name, account type, first and last name,
 * primary-driver flag and validation messages. ToString prefers the full "First Last (user)" form,
 * then the user name alone, then the bare name.
 */
using LANMEMEX.ELD.Models.Lookups;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace LANMEMEX.ELD.Models
{
    using System.Runtime.Serialization;
    using System;

    [DataContract(Namespace = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Models")]
    public class User
    {
        [DataMember]
        public int OrderNumber { get; set; }
        [DataMember]
        public string ELDUserName { get; set; }

        [DataMember]
        public GenericLookupValue AccountType { get; set; }

        [DataMember]
        public string FirstName { get; set; }

        [DataMember]
        public string LastName { get; set; }

        [IgnoreDataMember]
        public string FullName { get => $"{FirstName} {LastName}"; }

        [DataMember]
        public IList<ValidationError> ValidationMessages { get;set;}

        [DataMember]
        public bool? IsPrimaryDriverAccount { get; set; }

        public override string ToString()
        {
            // All three parts must hold visible text for the combined form; for example "F L (u)".
            if (!String.IsNullOrWhiteSpace(ELDUserName) && !String.IsNullOrWhiteSpace(LastName) && !String.IsNullOrWhiteSpace(FirstName))
            {
                return $"{FirstName} {LastName} ({ELDUserName})";
            }
            else if (!String.IsNullOrWhiteSpace(ELDUserName))
            {
                return ELDUserName;
            }
            else
            {
                // With no user name this can return just a space when both names are empty.
                return $"{FirstName} {LastName}";
            }
        }

        [IgnoreDataMember]
        [JsonProperty]
        public string _toString { get => ToString(); }
    }
}
