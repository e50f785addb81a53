using System.Collections.Generic;
using System.IO;
using System.Text;
using Bravetec.Commons.Data.Text;
using Xunit;

namespace Bravetec.Tests
{
    public class DataTests
    {
        [Fact]
        public void CsvWriterRowsAreReadBack()
        {
            string path = Path.GetTempFileName();
            using (CSVFileWriter writer = new CSVFileWriter(path, Encoding.UTF8))
            {
                writer.WriteRow(new List<string> { "a", "b,c", "say \"hi\"" });
                writer.WriteRow(new List<string> { "two\nlines", "" });
            }
            List<string> row = new List<string> { "stale" };
            using (CSVFileReader reader = new CSVFileReader(path, Encoding.UTF8, EmptyLineBehavior.EndOfFile))
            {
                Assert.True(reader.ReadRow(row));
                Assert.Equal(new[] { "a", "b,c", "say \"hi\"" }, row);
                Assert.True(reader.ReadRow(row));
                Assert.Equal(new[] { "two\nlines", "" }, row);
                Assert.False(reader.ReadRow(row));
            }
        }
    }
}
