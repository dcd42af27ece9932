/*
 * Checks that TextFileReader turns a delimited text file into a DataTable named "TB". The first
 * non-blank line gives the column names, each later non-blank line becomes a row, and the encoding
 * is either detected or given. Each test writes its own temp file, which Dispose deletes
 * afterwards.
 */
using System;
using System.IO;
using System.Text;
using Xunit;
using Zenlanix.Data.TextFile;

namespace Tests.Zenlanix010
{
    public class TextFileReaderTests : IDisposable
    {
        /// <summary>
        /// xUnit builds one instance per test, so the GUID gives each test its own path.
        /// </summary>
        readonly string _File = Path.Combine(Path.GetTempPath(), "zlx-text-" + Guid.NewGuid().ToString("N") + ".txt");

        public void Dispose()
        {
            if (File.Exists(_File)) File.Delete(_File);
        }

        [Fact]
        public void ReadsHeaderAndDelimitedRows()
        {
            // The header trims " id " to "id" and names its two empty cells Column_1 and Column_2;
            // the whitespace-only second line is skipped, so three data rows remain.
            File.WriteAllText(_File, " id ;name;;\n   \n1;\"a;b\";x;extra\n2;NULL; null \n3\n", Encoding.UTF8);
            var t = TextFileReader.GetDataTable(_File, ';');

            Assert.Equal("TB", t.TableName);
            Assert.Equal(new[] { "id", "name", "Column_1", "Column_2" }, new[] { t.Columns[0].ColumnName, t.Columns[1].ColumnName, t.Columns[2].ColumnName, t.Columns[3].ColumnName });
            Assert.Equal(3, t.Rows.Count);
            // Quotes are not special: the delimiter inside them still splits, extras are dropped.
            Assert.Equal(new object[] { "1", "\"a", "b\"", "x" }, t.Rows[0].ItemArray);
            // Only upper-case NULL is a null; other text is kept untrimmed.
            Assert.Equal(new object[] { "2", DBNull.Value, " null ", DBNull.Value }, t.Rows[1].ItemArray);
            // Row "3" has only one field, so its three missing cells come back as DBNull.
            Assert.Equal(new object[] { "3", DBNull.Value, DBNull.Value, DBNull.Value }, t.Rows[2].ItemArray);
        }

        [Fact]
        public void EncodingIsDetectedOrGiven()
        {
            File.WriteAllText(_File, "名称,值\n甲,1\n", Encoding.Unicode);
            // A null encoding makes the reader work out the encoding itself, and the UTF-16 file
            // written above still yields the Chinese names.
            var t = TextFileReader.GetDataTable(_File, ',', null);
            Assert.Equal("名称", t.Columns[0].ColumnName);
            Assert.Equal("甲", t.Rows[0][0]);

            // For GB2312 the encoding is handed in, with a tab as the delimiter.
            File.WriteAllText(_File, "名称\t值\n乙\t2\n", Encoding.GetEncoding("GB2312"));
            t = TextFileReader.GetDataTable(_File, '\t', Encoding.GetEncoding("GB2312"));
            Assert.Equal("值", t.Columns[1].ColumnName);
            Assert.Equal("乙", t.Rows[0][0]);
        }

        [Fact]
        public void BlankFileGivesNullAndMissingFileThrows()
        {
            // A file of blank lines has no header, so the reader returns null rather than an empty
            // table.
            File.WriteAllText(_File, "\n  \n");
            Assert.Null(TextFileReader.GetDataTable(_File, ','));
            Assert.Throws<FileNotFoundException>(() => TextFileReader.GetDataTable(_File + ".none", ','));
        }
    }
}
