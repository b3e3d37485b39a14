using LANMEMEX.ELD.Infrastructure;
using LANMEMEX.ELD.Models;
using System;
using System.Device.Location;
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
            Assert.Equal(valid, new VIN(value).IsValid());
        }

        [Theory]
        [InlineData(1, 0, CompassDirection.N)]
        [InlineData(1, 1, CompassDirection.NE)]
        [InlineData(0, -1, CompassDirection.W)]
        [InlineData(-1, 0.5, CompassDirection.SSE)]
        public void BearingGivesCompassDirection(double dLat, double dLon, CompassDirection expected)
        {
            var from = new GeoCoordinate(40, -90);
            var to = new GeoCoordinate(40 + dLat, -90 + dLon);
            Assert.Equal(expected, from.GetDegreeBearing(to).ToCompassDirection());
        }

        [Fact]
        public void LocationsEqualAtTwoDecimals()
        {
            var a = new Location("41.231", "-89.10");
            Assert.Equal(a, new Location("41.2349", "-89.1"));
            Assert.Equal(a.GetHashCode(), new Location("41.2349", "-89.1").GetHashCode());
            Assert.NotEqual(a, new Location("41.24", "-89.10"));
        }

        [Fact]
        public void UtcOffsetNamesUSTimeZoneByDate()
        {
            Assert.Equal("Eastern Standard Time", TimeSpan.FromHours(-5).ToUSTimeZone(new DateTime(2024, 1, 15)));
            Assert.Equal("Central Daylight Time", TimeSpan.FromHours(-5).ToUSTimeZone(new DateTime(2024, 7, 15)));
        }
    }
}
