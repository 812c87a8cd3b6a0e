/*
 * Checks two parts of FolderExplorer: Shared.Resources.Properties, which turns braced keys into
 * texts from a chosen resource set, and the internal LogItem type, whose constructor copies a
 * file's fields. The resource test must call SetResource before GetString. The LogItem test
 * reaches the type by reflection.
 */
using System;
using System.IO;
using FolderExplorer.Model;
using Xunit;

namespace FolderExplorer.Tests
{
    public class SharedTests
    {
        /// <summary>
        /// SetResource takes the resources of the assembly that calls it (MainWindow passes the
        /// program's own); here the caller is this assembly, with TestResources.resx.
        /// </summary>
        [Fact]
        public void GetStringTurnsBracedKeysIntoResourceTexts()
        {
            // The argument is the base name of the embedded TestResources.resx; GetString only
            // resolves keys after this call.
            Shared.Resources.Properties.SetResource("FolderExplorer.Tests.TestResources");

            Assert.Equal("Size in test", Shared.Resources.Properties.GetString("{HeaderSize}"));
            // A braced key with no resource entry comes back with its braces stripped.
            Assert.Equal("HeaderNothing", Shared.Resources.Properties.GetString("{HeaderNothing}"));
            Assert.Equal("ID", Shared.Resources.Properties.GetString("ID"));
        }

        /// <summary>
        /// LogItem (internal) copies a file's fields through CopyTo; FileItemModel has a WPF-typed
        /// Status that must be passed over quietly.
        /// </summary>
        [Fact]
        public void LogItemFromFileCopiesTheFileFields()
        {
            var folder = new FolderNode(null) { FolderName = "dir", FolderFullName = "/tmp/dir" };
            var time = new DateTime(2020, 1, 2, 3, 4, 5);
            var file = new FileItemModel
            {
                ID = 7, FolderID = 3, FileName = "a.txt", FileSize = 42, CreationTime = time,
                LastWriteTime = time.AddDays(1), LastAccessTime = time.AddDays(2),
                Attributes = FileAttributes.ReadOnly, UpdateStatus = UpdateStatus.Updated,
                UpdatedElements = FileUpdatedElement.Size, HashArgorithm = HashMethod.MD5,
                HashValue = "abc", Signer = "signer", Folder = folder,
            };
            // GetType returns null if this name no longer matches, and the next line then fails
            // with a NullReferenceException.
            var logItemType = typeof(FileExtensions).Assembly.GetType("FolderExplorer.LogItem");
            var ctor = logItemType.GetConstructor(new[] { typeof(string), typeof(FileItemModel), typeof(FolderNode) });

            // The cast to FileFolderItemModel requires LogItem to derive from it.
            var item = (FileFolderItemModel)ctor.Invoke(new object[] { "message", file, null });

            // The long literals make the expected tuple's element types match the properties'
            // types, which tuple equality requires.
            Assert.Equal((7L, 3L, "a.txt", 42L), (item.ID, item.FolderID, item.FileName, item.FileSize));
            Assert.Equal((time, time.AddDays(1), time.AddDays(2)), (item.CreationTime.Value, item.LastWriteTime.Value, item.LastAccessTime.Value));
            Assert.Equal((FileAttributes.ReadOnly, UpdateStatus.Updated, FileUpdatedElement.Size), (item.Attributes, item.UpdateStatus, item.UpdatedElements));
            Assert.Equal((HashMethod.MD5, "abc", "signer"), (item.HashArgorithm, item.HashValue, item.Signer));
            // FolderName takes the folder's full name, "/tmp/dir", not its short name "dir".
            Assert.Equal("/tmp/dir", item.FolderName);
            // Assert.Same checks that the same FolderNode instance is kept, not a copy.
            Assert.Same(folder, logItemType.GetProperty("Folder").GetValue(item));
        }
    }
}
