using System.IO;
using Daldevel.RemoteDesktopManager.Business;
using Xunit;

namespace RemoteDesktopManager.Tests
{
    public class CsvTests
    {
        [Fact]
        public void LoadFromString_SplitsQuotedSeparators()
        {
            var csv = Csv.LoadFromString("Name,Host\n\"web, prod\",10.0.0.1\n", true);

            Assert.Equal(new[] { "Name", "Host" }, csv.Header);
            Assert.Equal(new[] { "web, prod", "10.0.0.1" }, csv.Rows[0].Values);
        }
    }
}
