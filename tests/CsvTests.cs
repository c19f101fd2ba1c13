/*
 * Checks the CSV reader and writer: reading from a file or a string, mapping columns onto object
 * properties, quoting and escaping, and writing out text that reads back the same.
 */
using System.IO;
using System.Linq;
using System.Text;
using Daldevel.RemoteDesktopManager.Business;
using Xunit;

namespace RemoteDesktopManager.Tests
{
    public class CsvTests
    {
        /// <summary>
        /// Target type for CsvMapper. Its properties are matched by the names given in the
        /// mappings.
        /// </summary>
        public class Host
        {
            public string Name { get; set; }

            public int Port { get; set; }
        }

        [Fact]
        public void LoadFromFile_ReadsHeaderAndRows_AndMapsThemToObjects()
        {
            var file = Path.Combine(Path.GetTempPath(), "hosts.csv");
            // UTF8Encoding(true) writes a byte order mark, and the header assert shows it does not
            // end up in the first column name.
            File.WriteAllText(file, "Name,Port\r\nweb,8080\r\ndb,5432\r\n", new UTF8Encoding(true));

            var csv = Csv.LoadFromFile(file, true);
            // Each mapping ties a property to a column index. Port needs a converter because the
            // raw values are strings.
            var hosts = CsvMapper.Build<Host>(csv, new[] { new CsvMapping("Name", 0), new CsvMapping("Port", 1, (value, property) => int.Parse(value)) });

            Assert.Equal(new[] { "Name", "Port" }, csv.Header);
            Assert.Equal(2, hosts.Length);
            Assert.Equal("web", hosts[0].Name);
            Assert.Equal(5432, hosts[1].Port);
        }

        [Fact]
        public void LoadFromFile_MissingFileGivesNull_EmptyInputGivesOneEmptyRow()
        {
            Assert.Null(Csv.LoadFromFile(Path.Combine(Path.GetTempPath(), "no-such-file.csv"), true));

            var file = Path.Combine(Path.GetTempPath(), "empty.csv");
            File.WriteAllBytes(file, new byte[0]);
            // An empty file and an empty string each give one row holding one empty value, not
            // zero rows.
            Assert.Equal(new[] { "" }, Csv.LoadFromFile(file, false).Rows.Single().Values);
            Assert.Equal(new[] { "" }, Csv.LoadFromString("", false).Rows.Single().Values);
        }

        [Fact]
        public void LoadFromString_HandlesQuotedSeparatorsDoubledQuotesAndLineBreaks()
        {
            // Inside quotes, commas and line breaks are kept and a doubled quote stands for one
            // quote. The text after the last newline is also read as a row.
            var csv = Csv.LoadFromString("\"web, prod\",\"say \"\"hi\"\"\",\"line 1\nline 2\"\nlast,\"a \"\"b\"\"\",Café €\n", false);

            Assert.Equal(new[] { "web, prod", "say \"hi\"", "line 1\nline 2" }, csv.Rows[0].Values);
            Assert.Equal(new[] { "last", "a \"b\"", "Café €" }, csv.Rows[1].Values);
        }

        [Fact]
        public void LoadFromString_WithCustomEscapeCharacter_KeepsEscapedQuotes()
        {
            // With '\\' as the escape character, \" inside quotes gives a literal quote.
            var csv = Csv.LoadFromString("1,\"say \\\"hi\\\", ok\",2", false, ',', '\\');

            Assert.Equal(new[] { "1", "say \"hi\", ok", "2" }, csv.Rows[0].Values);
        }

        [Fact]
        public void WriteCsvItems_QuotesOnlyWhatNeedsIt()
        {
            // Only values holding a separator, a quote or a line break are quoted. A null value is
            // written as an empty field after its comma.
            Assert.Equal("plain,\"a,b\",\"say \"\"hi\"\"\",\"two\nlines\",", Csv.WriteCsvItems(new[] { "plain", "a,b", "say \"hi\"", "two\nlines", null }));
            // Passing true forces quotes even on a plain value.
            Assert.Equal("\"plain\"", Csv.WriteCsvItem("plain", true));
        }

        [Fact]
        public void ToString_WritesHeaderAndRowsThatReadBack()
        {
            var csv = new Csv();
            csv.SetHeader(new[] { "Name", "Note" });
            csv.AddRow(new[] { "web", "a, \"b\"" });

            // Reading the written text back with a header gives the original row values.
            var read = Csv.LoadFromString(csv.ToString(), true);

            Assert.Equal(new[] { "web", "a, \"b\"" }, read.Rows[0].Values);
        }
    }
}
