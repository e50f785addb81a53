/*
 * Round-trip tests for the CSV writer and reader and for the settings file. The first test covers
 * quoted commas, embedded quotes and newlines, and checks that a reused row list is refilled. The
 * second shows how each empty-line behavior treats a blank line. The third saves typed settings,
 * loads them into a fresh instance, and checks that saving into a folder that cannot exist fails.
 */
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
                // The second and third values hold a comma and double quotes, so they must come
                // back as single fields.
                writer.WriteRow(new List<string> { "a", "b,c", "say \"hi\"" });
                // A newline inside a value must not split the row, and an empty last value must be
                // kept.
                writer.WriteRow(new List<string> { "two\nlines", "" });
            }
            // Starting from a list that already holds a value shows that ReadRow replaces the
            // list's contents, because the exact-match assertions below would fail on leftovers.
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

        [Fact]
        public void EmptyLineEndsTheFileOrIsSkipped()
        {
            string path = Path.GetTempFileName();
            // Gives a row, a blank line, then another row.
            File.WriteAllLines(path, new[] { "a,b", "", "c" });
            List<string> row = new List<string>();
            using (CSVFileReader reader = new CSVFileReader(path, EmptyLineBehavior.EndOfFile))
            {
                Assert.True(reader.ReadRow(row));
                // With EndOfFile, the blank line ends reading, so "c" is never returned.
                Assert.False(reader.ReadRow(row));
            }
            using (CSVFileReader reader = new CSVFileReader(path, EmptyLineBehavior.Concat))
            {
                Assert.True(reader.ReadRow(row));
                // With Concat the blank line is passed over, and the next row read is "c".
                Assert.True(reader.ReadRow(row));
                Assert.Equal(new[] { "c" }, row);
                Assert.False(reader.ReadRow(row));
            }
        }

        [Fact]
        public void SettingsAreSavedAndLoadedBack()
        {
            string path = Path.Combine(TestFolder.Create(), "settings.cfg");
            SettingsFile settings = new SettingsFile(path);
            // Loading a file that does not exist yet leaves the settings empty.
            settings.LoadFile();
            Assert.False(settings.HasSetting("Speed"));
            settings.SetInt("Speed", 42);
            settings.SetBool("Active", true);
            // A value holding '=', '?' and ':' must come back unchanged.
            settings.SetString("Url", "http://host/?a=b");
            Assert.True(settings.SaveFile());

            SettingsFile read = new SettingsFile(path);
            read.LoadFile();
            Assert.Equal(42, read.GetInt("Speed"));
            Assert.True(read.GetBool("Active"));
            Assert.Equal("http://host/?a=b", read["Url"]);
            // The parent path is a file, so the target folder cannot exist and SaveFile reports
            // false.
            Assert.False(new SettingsFile(Path.Combine(path, "no-folder", "x.cfg")).SaveFile());
        }
    }
}
