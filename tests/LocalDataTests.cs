using LANMEMEX.ELD.Data.Local;
using System.Data.SqlClient;
using System.Linq;
using Xunit;

namespace eRODS.Tests
{
    [Collection("database")]
    public class LocalDataTests
    {
        [Fact]
        public void StatesComeFromTheDatabase()
        {
            var states = new LocalValidationRepository().GetStates().ToList();

            var illinois = states.Single(x => x.Key == "IL");
            Assert.Equal("Illinois", illinois.Description);
            Assert.Equal("US", illinois.Country.Key);
            Assert.Equal("CA", states.Single(x => x.Key == "ON").Country.Key);
        }

        [Fact]
        public void UnknownProcedureRaisesSqlException()
        {
            var ex = Assert.Throws<SqlException>(() => ValidationDataAccess.getLookupSets("N"));
            Assert.Contains("VALIDATION_DATA_ACCESS_GET_LOOKUP_SETS", ex.Message);
        }
    }
}
