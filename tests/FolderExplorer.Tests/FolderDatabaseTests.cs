/*
 * Scans a small temporary tree (a root holding a, a\a1 and b) the way the app does, saves it to a
 * .fed file with FolderDatabase and opens it again, comparing every saved field node by node. Each
 * test starts from default options and puts the previous ones back in Dispose; the GlobalOptions
 * collection keeps xUnit from running these tests alongside the other class that swaps that
 * static. The same FolderDatabase is used again after each using block, so the tests also rely on
 * Dispose leaving it able to Save or Open once more.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using FolderExplorer.Model;
using Shared.Data;
using Xunit;

namespace FolderExplorer.Tests
{
    /// <summary>
    /// Save and Open of folder trees scanned as MainWindow scans them. Only trees without files:
    /// under Mono, Dapper cannot write FileItemModel rows.
    /// </summary>
    [Collection("GlobalOptions")]
    public class FolderDatabaseTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly string file;
        private readonly OptionModel options = GlobalOptions.Options;

        public FolderDatabaseTests()
        {
            // The database sits beside the scanned folder rather than in it, so the scan never
            // counts it.
            file = dir + ".fed";
            Shared.Core.Directories.PrepareDirectories();
            GlobalOptions.Options = new OptionModel();
            Directory.CreateDirectory(Path.Combine(dir, "a", "a1"));
            Directory.CreateDirectory(Path.Combine(dir, "b"));
        }

        public void Dispose()
        {
            GlobalOptions.Options = options;
            // Pooled SQLite connections can keep the file open; clearing them lets File.Delete
            // remove it.
            SQLiteConnection.ClearAllPools();
            File.Delete(file);
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Parse, wait for CompletedEvent, then number the IDs as ParseFolder_CompletedEvent does.
        /// </summary>
        private static ThreadSafeObservableCollection<FolderNode> Scan(params string[] paths)
        {
            var roots = new ThreadSafeObservableCollection<FolderNode>();
            foreach (string path in paths)
            {
                var parse = new ParseFolder();
                using (var done = new ManualResetEventSlim())
                {
                    parse.CompletedEvent += (s, e) => done.Set();
                    roots.Add(parse.Parse(path).Result);
                    // Wait returns false after 30 seconds, which fails the test instead of letting
                    // it hang.
                    Assert.True(done.Wait(30000));
                }
            }
            long folder = 1, file = 1, error = 1, creation = 1, access = 1, write = 1, type = 1;
            roots[0].ID = 0;
            foreach (FolderNode root in roots)
            {
                FolderNode.NumberingIDs(root, ref folder, ref file, ref error, ref creation, ref access, ref write, ref type);
            }
            return roots;
        }

        private static void Save(FolderDatabase db, string file, ThreadSafeObservableCollection<FolderNode> roots)
        {
            // Disposing db after each save releases its connection, which lets the file be
            // replaced or deleted afterwards.
            using (db)
            {
                db.TotalCount = roots[0].FolderFolderCount + roots[0].FolderFileCount;
                // Grows the count by 7/20 with integer division, for example 20 becomes 20 + 140 /
                // 20 = 27.
                db.TotalCount = db.TotalCount + (db.TotalCount * 7) / 20;
                Assert.True(db.Save(file, roots));
            }
        }

        private static IEnumerable<FolderNode> Flatten(IEnumerable<FolderNode> nodes)
        {
            // Pre-order: each node, then its whole subtree, so the two trees compare equal only if
            // child order is kept as well.
            return nodes.SelectMany(n => new[] { n }.Concat(Flatten(n.Children)));
        }

        private static string Describe(FolderNode n)
        {
            // One string per node, so a failing sequence compare shows the first node that
            // differs; Parent?.ID checks that parent links are rebuilt, and the ticks and Kind
            // check that times round-trip exactly.
            return string.Join("|", n.ID, n.ParentID, n.Parent?.ID, n.FolderName, n.FolderFullName, n.FolderFolderCount, n.FolderFileCount,
                n.FolderSize, n.SizeInFolder, n.ErrorFileCount, n.Attributes, n.UpdateStatus, n.Date?.Ticks, n.CreationTime?.Ticks,
                n.LastWriteTime?.Ticks, n.LastAccessTime?.Ticks, n.LastWriteTime?.Kind, n.Children.Count);
        }

        [Fact]
        public void SavedTreeOpensWithTheSameFoldersAndNextFreeIDs()
        {
            var roots = Scan(dir);
            var db = new FolderDatabase();
            var progress = new List<double>();
            // Only values raised while saving are recorded, so progress reported during Open is
            // not checked.
            db.PropertyChanged += (s, e) => { if (e.PropertyName == "Progress" && db.IsSaving) progress.Add(db.Progress); };
            Save(db, file, roots);

            var loaded = new ThreadSafeObservableCollection<FolderNode>();
            bool opened;
            using (db)
            {
                opened = db.Open(file, loaded);
            }

            Assert.True(opened);
            Assert.All(progress, p => Assert.InRange(p, 1, 100));
            Assert.Equal(100, progress.Last());
            Assert.Equal(Flatten(roots).Select(Describe), Flatten(loaded).Select(Describe));
            // Skip(1) drops the root, and sorting makes the check independent of scan order.
            Assert.Equal(new[] { "a", "a1", "b" }, Flatten(loaded).Skip(1).Select(n => n.FolderName).OrderBy(n => n));
            FolderNode a = loaded[0].Children.Single(n => n.FolderName == "a");
            Assert.Same(loaded[0], a.Parent);
            // Four folders were saved, so the folder index is expected to be 5; with no files or
            // errors numbered, the other indexes stay at 1.
            Assert.Equal(new long[] { 5, 1, 1, 1, 1, 1, 1 }, new[] { db.FolderIndex, db.FileIndex, db.ErrorFileIndex,
                db.CreationDateIndex, db.LastAccessDateIndex, db.LastWriteDateIndex, db.FileTypeIndex });
            // The loaded times are the scanned ones to the tick, so a rescan sees no change.
            Assert.Equal(FolderUpdateElement.None, a.CompareFolderElements(new DirectoryInfo(Path.Combine(dir, "a")))
                & ~FolderUpdateElement.LastAccessTime);
        }

        [Fact]
        public void SaveAfterDisposeReplacesTheFileWithOnlyTheNewData()
        {
            var db = new FolderDatabase();
            Save(db, file, Scan(dir));
            // The using in Save has removed the file's entry from the shared connection list.
            Assert.DoesNotContain(ConnectionItem.ConnectionList, n => n.FileName == file);

            var second = Scan(Path.Combine(dir, "b"), Path.Combine(dir, "a"));
            Save(db, file, second);

            var loaded = new ThreadSafeObservableCollection<FolderNode>();
            using (db)
            {
                Assert.True(db.Open(file, loaded));
            }
            // Only the second tree comes back, so Save replaced the file instead of adding to it.
            Assert.Equal(Flatten(second).Select(Describe), Flatten(loaded).Select(Describe));
            // Both roots have ParentID 0, and a1, under root a (ID 2, after b took 1), has
            // ParentID 2.
            Assert.Equal(new long[] { 0, 0, 2 }, loaded.Select(n => n.ParentID).Concat(loaded[1].Children.Select(n => n.ParentID)));
            // Three folders were saved, so the folder index is expected to be 4.
            Assert.Equal(4, db.FolderIndex);
        }

        [Fact]
        public void SaveThatCannotWriteTheFileReturnsFalse()
        {
            var db = new FolderDatabase();
            using (db)
            {
                // The folder named missing does not exist, so the file cannot be created.
                Assert.False(db.Save(Path.Combine(dir, "missing", "data.fed"), Scan(dir)));
            }
            // A failed save must still clear IsSaving.
            Assert.False(db.IsSaving);
        }

        [Fact]
        public void OpenOfAFileThatIsNotDataReturnsFalseAndAddsNoRoot()
        {
            var db = new FolderDatabase();
            var roots = new ThreadSafeObservableCollection<FolderNode>();

            File.WriteAllText(file, "not a database, just some text that is long enough to be read as a header");
            using (db)
            {
                Assert.False(db.Open(file, roots));
            }
            Assert.Empty(roots);
            // A failed Open leaves no connection list entry behind for the file.
            Assert.DoesNotContain(ConnectionItem.ConnectionList, n => n.FileName == file);
            Assert.False(db.IsLoading);

            // SQLite, but without the folder table.
            File.Delete(file);
            using (var c = new Shared.Data.SQLite.SQLiteCollection<FileListByTypeModel>(file, true))
            {
                c.CreateTable();
            }
            using (db)
            {
                Assert.False(db.Open(file, roots));
            }
            Assert.Empty(roots);
            // An Open that finds no folder table leaves the folder index at 1.
            Assert.Equal(1, db.FolderIndex);
        }
    }
}
