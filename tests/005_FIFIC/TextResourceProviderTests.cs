/*
 * Tests text lookup from language XML files kept under Languages plus a culture folder in the
 * application base directory. Each test writes a file with a new GUID name, so no earlier lookup
 * of the same name can affect it, and deletes the file afterward.
 */
using System;
using System.IO;
using FI.FIC;
using Xunit;

namespace Tests.FIFIC
{
    public class TextResourceProviderTests
    {
        private static string Write(string folder, string name)
        {
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Languages", folder);
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, "<RES><GREETING>Hello {0}</GREETING><TITLE>Report</TITLE></RES>");
            return path;
        }

        [Theory]
        [InlineData(ResourceLanguages.Chinese, "zh-chs")]
        [InlineData(ResourceLanguages.French, "fr-fr")]
        [InlineData(ResourceLanguages.English, "en-us")]
        public void GetResource_ReadsTheLanguageFile(ResourceLanguages language, string folder)
        {
            string name = "t" + Guid.NewGuid().ToString("N") + ".xml";
            string path = Write(folder, name);
            try
            {
                // The padded file name and lowercase id are expected to still find GREETING, whose
                // {0} is filled with Li. An unknown id comes back as itself.
                Assert.Equal("Hello Li", TextResourceProvider.GetResource(language, " " + name + " ", "greeting", "Li"));
                Assert.Equal("Report", TextResourceProvider.GetResource(language, name, "Title"));
                Assert.Equal("NoSuchText", TextResourceProvider.GetResource(language, name, "NoSuchText"));
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void GetResource_MissingFile_GivesTheIdAndIsNotLookedForAgain()
        {
            string name = "t" + Guid.NewGuid().ToString("N") + ".xml";
            Assert.Equal("Title", TextResourceProvider.GetResource(ResourceLanguages.English, name, "Title"));
            string path = Write("en-us", name);
            try
            {
                // The first lookup ran before the file existed and returned the id. This one,
                // after the file is written, still returns the id, which shows that a missing file
                // is remembered rather than looked for again.
                Assert.Equal("Title", TextResourceProvider.GetResource(ResourceLanguages.English, name, "Title"));
            }
            finally { File.Delete(path); }
        }
    }
}
