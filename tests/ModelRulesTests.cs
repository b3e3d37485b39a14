/*
 * Checks model rules that need no database: the VIN check digit, Location equality rounded to two
 * decimals, and GenericLookupValue equality between an int and a DutyStatus.
 */
using LANMEMEX.ELD.Models;
using LANMEMEX.ELD.Models.Lookups;
using System.Collections.Generic;
using Xunit;

namespace eRODS.Tests
{
    public class ModelRulesTests
    {
        [Theory]
        [InlineData("1M8GDM9AXKP042788", true)]
        [InlineData("1M8GDM9A1KP042788", false)]  // wrong check digit
        [InlineData("1m8gdm9axkp042788", false)]  // lowercase is not a VIN character
        [InlineData("1M8GDM9AXKP04278", false)]   // 16 characters
        public void VinCheckDigit(string value, bool valid)
        {
            // A correct 17-character VIN passes; a changed check digit, lowercase letters or a
            // missing character fail.
            Assert.Equal(valid, new VIN(value).IsValid());
        }

        [Fact]
        public void LocationsEqualAtTwoDecimals()
        {
            // 41.231 and 41.2349 agree to two decimals as 41.23, while 41.24 does not.
            var a = new Location("41.231", "-89.10");
            Assert.Equal(a, new Location("41.2349", "-89.1"));
            Assert.Equal(a.GetHashCode(), new Location("41.2349", "-89.1").GetHashCode());
            Assert.NotEqual(a, new Location("41.24", "-89.10"));
        }

        [Fact]
        public void LookupValuesEqualByIdHashAlike()
        {
            // Both implicit conversions give the same ID, so the values are equal and a HashSet
            // holding one finds the other.
            GenericLookupValue byId = 3, byEnum = DutyStatus.Driving;
            Assert.Equal(byId, byEnum);
            Assert.Contains(byId, new HashSet<GenericLookupValue> { byEnum });
        }
    }
}
