/*
 * Holds a vehicle identification number and whether it was entered by hand, marked in input by a
 * leading '-'. IsValid maps each character to a number, takes a weighted sum modulo 11 and
 * compares the result with the ninth character. ToString tags manual values as such and otherwise
 * marks values that fail the check. Equality and hashing use only Value, and the == operator
 * handles null on either side.
 */
namespace LANMEMEX.ELD.Models
{
    using System;
    using System.Linq;
    using System.Runtime.Serialization;
    using LANMEMEX.ELD.Infrastructure;
    using Newtonsoft.Json;

    [DataContract(Namespace = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Models")]
    public class VIN
    {
        /// <summary>
        /// One weight per position of a 17-character VIN; index 8 has weight 0, so the check
        /// character does not count toward its own sum.
        /// </summary>
        private static int[] VIN_POSITION_WEIGHTS = new int [] { 8, 7, 6, 5, 4, 3, 2, 10, 0, 9, 8, 7, 6, 5, 4, 3, 2 };

        /// <summary>
        /// Leaves Value null, which IsValid treats as invalid.
        /// </summary>
        public VIN()
        {
            
        }
        public VIN(string value)
        {
            // TrimStart removes every leading dash, so "-1AB" stores "1AB" with ManuallyEntered
            // true; null input becomes an empty string.
            Value = (value ?? string.Empty).TrimStart('-');
            ManuallyEntered = (value ?? string.Empty).StartsWith("-");
        }

        [DataMember]
        public string Value { get; set; }

        [DataMember]
        public bool ManuallyEntered { get; set; }

        /// <summary>
        /// Letters I, O and Q and all lowercase characters fall to the default and map to 0.
        /// </summary>
        private static int VINTranslateDigit(char c)
        {
            //VIN Transcription
            switch (c)
            {
                case 'A':
                    return 1;
                case 'B':
                    return 2;
                case 'C':
                    return 3;
                case 'D':
                    return 4;
                case 'E':
                    return 5;
                case 'F':
                    return 6;
                case 'G':
                    return 7;
                case 'H':
                    return 8;
                case 'J':
                    return 1;
                case 'K':
                    return 2;
                case 'L':
                    return 3;
                case 'M':
                    return 4;
                case 'N':
                    return 5;
                case 'P':
                    return 7;
                case 'R':
                    return 9;
                case 'S':
                    return 2;
                case 'T':
                    return 3;
                case 'U':
                    return 4;
                case 'V':
                    return 5;
                case 'W':
                    return 6;
                case 'X':
                    return 7;
                case 'Y':
                    return 8;
                case 'Z':
                    return 9;
                case '1':
                    return 1;
                case '2':
                    return 2;
                case '3':
                    return 3;
                case '4':
                    return 4;
                case '5':
                    return 5;
                case '6':
                    return 6;
                case '7':
                    return 7;
                case '8':
                    return 8;
                case '9':
                    return 9;
                default:
                    return 0;// "0" or non numeric are treated as a 0;
            }
        }
        public bool IsValid()
        {
            // Rejects values that are not exactly 17 characters or that contain any character
            // mapping to 0 other than '0' itself.
            if (String.IsNullOrWhiteSpace(Value) || Value.Length != 17 || Value.ToArray().Where(x => VINTranslateDigit(x) == 0 && x != '0').Count() > 0)
                return false;

            var sum = 0;
            var vin = Value.ToArray();
            for (int i = 0; i < vin.Length; i++) {
                sum += VIN_POSITION_WEIGHTS[i] * VINTranslateDigit(vin[i]);
            }
            // A sum of 123 leaves 2, so index 8 must be '2'; a sum of 131 leaves 10, which
            // requires 'X'.
            int rem = sum % 11;

            return (vin[8] == (rem < 10 ? Convert.ToChar(rem.ToString()) : 'X'));
        }

        public override string ToString()
        {
            // Manual values are never checked, so they show "(Manual)" even when the check would
            // fail.
            return ManuallyEntered ? Value + " (Manual)" :
                IsValid() ? Value : Value + " (Invalid)";
        }

        [IgnoreDataMember]
        [JsonProperty]
        public string _toString { get => ToString(); }

        public override bool Equals(object obj)
        {
            // Compares the strings exactly and ignores ManuallyEntered, so a manual and a
            // device-read VIN with the same text are equal.
            return obj is VIN && Value.Equals((obj as VIN).Value);
        }
        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public static bool operator ==(VIN a, VIN b)
        {
            // Two nulls are equal; a null and a non-null are not, and Equals is used otherwise.
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(VIN a, VIN b)
        {
            return !(a == b);
        }
    }
}
