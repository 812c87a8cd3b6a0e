using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace FolderExplorer.Tests
{
    public class FileExtensionsTests
    {
        [Theory]
        [InlineData(".txt", "Text Document")]
        [InlineData(".JPG", "JPEG Image")]
        [InlineData(".Qzx", "Qzx file")]
        public void ApplicationNameFromListElseExtensionFile(string extension, string expected)
        {
            Assert.Equal(expected, FileExtensions.GetApplicationName(extension));
        }

        /// <summary>
        /// LoadList reads "ext,name" lines keyed by the text as written: an upper-case or dotted
        /// extension would never match, and a line without a comma breaks the whole list.
        /// </summary>
        [Fact]
        public void EmbeddedListLinesAreLowerCaseExtensionCommaName()
        {
            using (var stream = typeof(FileExtensions).Assembly.GetManifestResourceStream("FolderExplorer.Resources.ExtensionList.csv"))
            using (var reader = new StreamReader(stream))
            {
                var lines = reader.ReadToEnd().Split('\r', '\n').Where(l => l.Length > 0).ToList();
                Assert.True(lines.Count > 50);
                Assert.All(lines, l => Assert.Matches(new Regex("^[a-z0-9]+,[^,]+$"), l));
                Assert.Equal(lines.Count, lines.Select(l => l.Split(',')[0]).Distinct().Count());
            }
        }
    }
}
