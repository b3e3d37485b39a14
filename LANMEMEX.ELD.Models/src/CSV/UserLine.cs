/*
 * Wraps a user list line. The properties read positions 0 to 4 as order number, account type
 * through the repository lookup, last name, first name and line check value. ToUser copies them
 * into a User, together with the validation errors reported for this line.
 */
using LANMEMEX.ELD.Models.Lookups;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LANMEMEX.ELD.Models.CSV
{
    /// <summary>
    /// 	<User Line>::=
    /// Sequence ID Number,
    /// Name of User,
    /// User ID,
    /// User Password,
    /// LineDataCheckValue
    /// </summary>
    public class UserLine : FileLine
    {        
        public UserLine(string text, int lineNumber, Interfaces.IValidationRepository repo) : base(text, lineNumber, repo)
        {
            LineType = LineType.UserLine;
        }

        public override IEnumerable<ValidationError> Validate()
        {
            var errors = StandardValidation(); // Validate count and line data check

            return errors;

        }

        /// <summary>
        /// Throws FormatException when the first field is not an integer.
        /// </summary>
        public int OrderNumber { get { return Convert.ToInt32(Values[0]); } }
        public GenericLookupValue AccountType{ get { return _repo.GetGenericLookupValue(LookupSet.AccountType, Values[1]); } }
        public string LastName { get { return Values[2]; } }
        public string FirstName { get { return Values[3]; } }

        public override string LineDataCheck { get { return base.Values[4]; } }

        /// <summary>
        /// Pass the full error list; only entries whose Line equals this line's number are kept.
        /// </summary>
        public User ToUser(IEnumerable<ValidationError> errors)
        {
            return new User
            {
                OrderNumber = this.OrderNumber,
                AccountType = this.AccountType,
                FirstName = this.FirstName,
                LastName = this.LastName,

                ValidationMessages = errors.Where(x => x.Line == this.LineNumber).ToList()
            };
        }
    }
}
