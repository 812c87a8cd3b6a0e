/*
 * Saves options to the real options.cfg and loads them back, and checks that Load without the file
 * resets the options to their defaults. The constructor copies the file's bytes, and Dispose
 * writes them back, or deletes the file when there was none, and restores the previous in-memory
 * options, so the user's settings are left as they were. The GlobalOptions collection keeps these
 * tests from running in parallel with others that change the same static.
 */
using System;
using System.IO;
using FolderExplorer.Model;
using Shared.Core;
using Xunit;

namespace FolderExplorer.Tests
{
    /// <summary>
    /// GlobalOptions through the real options.cfg; whatever was there before is put back.
    /// </summary>
    [Collection("GlobalOptions")]
    public class OptionsTests : IDisposable
    {
        // The same path GlobalOptions builds (on Linux a file name holding a backslash).
        private readonly string file = Directories.LocalConfigDirectory + @"\options.cfg";
        private readonly byte[] saved;
        private readonly OptionModel options = GlobalOptions.Options;

        public OptionsTests()
        {
            Directories.PrepareDirectories();
            saved = File.Exists(file) ? File.ReadAllBytes(file) : null;
        }

        public void Dispose()
        {
            if (saved != null)
                File.WriteAllBytes(file, saved);
            else
                File.Delete(file);
            GlobalOptions.Options = options;
        }

        [Fact]
        public void SavedOptionsLoadBackWithEveryValue()
        {
            GlobalOptions.Options = new OptionModel
            {
                ThreadCount = 9,
                AnonymizeFolderName = true,
                CompareElements = FolderUpdateElement.Name | FolderUpdateElement.LastAccessTime,
                SearchFolderType = FileAttributes.Hidden | FileAttributes.System,
                HashMethod = HashMethod.SHA256,
                ReadSigner = true,
            };
            GlobalOptions.Save();
            // Options are reset first, so every asserted value has to come from the file.
            GlobalOptions.Options = new OptionModel();

            GlobalOptions.Load();

            var o = GlobalOptions.Options;
            Assert.Equal(9, o.ThreadCount);
            Assert.True(o.AnonymizeFolderName);
            Assert.Equal(FolderUpdateElement.Name | FolderUpdateElement.LastAccessTime, o.CompareElements);
            Assert.Equal(FileAttributes.Hidden | FileAttributes.System, o.SearchFolderType);
            Assert.Equal(HashMethod.SHA256, o.HashMethod);
            Assert.True(o.ReadSigner);
        }

        [Fact]
        public void LoadWithoutFileGivesDefaults()
        {
            File.Delete(file);
            // Non-default values set beforehand show that Load replaces them when the file is
            // missing rather than keeping them.
            GlobalOptions.Options = new OptionModel { ThreadCount = 9, ReadSigner = true };

            GlobalOptions.Load();

            var o = GlobalOptions.Options;
            var d = new OptionModel();
            Assert.Equal(d.ThreadCount, o.ThreadCount);
            Assert.False(o.ReadSigner);
            Assert.Equal(d.CompareElements, o.CompareElements);
            // The default comparison leaves LastAccessTime out.
            Assert.False(o.CompareElements.HasFlag(FolderUpdateElement.LastAccessTime));
        }
    }
}
