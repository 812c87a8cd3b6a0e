/*
 * Tests ParseFolder against real folder trees built in a fresh temp folder, and finishes with one
 * test of ThreadSafeObservableCollection. The ParseFolder tests cover the node tree, per-folder
 * sizes and counts, date and file-type groups, rescan marks, hashing, error files, anonymised
 * names and folder-attribute filtering. Each test builds files with Make, then drives the parser
 * through Run, which blocks until both the returned task and CompletedEvent have finished. Where
 * IDs matter, the result is numbered with Number. GlobalOptions.Options is a shared static that
 * changes what the parser does, so every test starts and ends with a fresh OptionModel, and the
 * class sits in the GlobalOptions collection so xUnit runs those classes one at a time.
 */
using FolderExplorer.Model;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace FolderExplorer.Tests
{
    /// <summary>
    /// The scan, rescan and anonymised scan through ParseFolder as MainWindow runs them: Parse or
    /// Update, wait for CompletedEvent, then FolderNode.NumberingIDs as ParseFolder_CompletedEvent
    /// does. Each test builds its folder tree in a temp folder.
    /// </summary>
    [Collection("GlobalOptions")]
    public class ParseFolderTests : IDisposable
    {
        /// <summary>
        /// A new folder for each test, since xUnit builds a new instance for each test; Dispose
        /// removes it with everything under it.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "fe-scan-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// A whole-hour write time in the past; its Date is the key the tests expect in
        /// FilesByLastWrite for files backdated to it.
        /// </summary>
        private static readonly DateTime Old = new DateTime(2020, 1, 2, 10, 0, 0);

        /// <summary>
        /// Tests change hash method, compared elements, anonymising and searched folder attributes,
        /// so each starts from a fresh OptionModel and Dispose leaves one for whatever runs next.
        /// </summary>
        public ParseFolderTests()
        {
            GlobalOptions.Options = new OptionModel();
        }

        public void Dispose()
        {
            GlobalOptions.Options = new OptionModel();
            // Checked because a test may fail before anything is created under dir.
            if (Directory.Exists(dir))
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// With no content it creates the folder and any parents and returns it. Otherwise it
        /// creates the parent folders, writes the text and, if given, sets the last-write time.
        /// File.WriteAllText writes UTF-8 without a byte-order mark, so each ASCII character is one
        /// byte and the sizes expected are the string lengths: "hello" is 5.
        /// </summary>
        private string Make(string relative, string content = null, DateTime? lastWrite = null)
        {
            var path = Path.Combine(dir, relative);
            if (content == null)
            {
                Directory.CreateDirectory(path);
                return path;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            // Set after the write, since the write itself moves the time to now.
            if (lastWrite != null)
            {
                File.SetLastWriteTime(path, lastWrite.Value);
            }
            return path;
        }

        /// <summary>
        /// Starts the job off any synchronization context and waits for CompletedEvent.
        /// </summary>
        private static FolderNode Run(ParseFolder parser, Func<Task<FolderNode>> job)
        {
            // The handler is attached before the job starts, so an event raised before Result is
            // read is not missed. The event is still awaited after Result, because the returned
            // node alone does not mean every folder is scanned. The 30 second limit turns a hang
            // into a failed assertion.
            using (var done = new ManualResetEventSlim())
            {
                EventHandler<FolderEventArgs> handler = (s, e) => done.Set();
                parser.CompletedEvent += handler;
                var node = Task.Run(job).Result;
                Assert.True(done.Wait(30000), "CompletedEvent did not come");
                // Detached so a later Run on the same parser does not trigger this handler again.
                parser.CompletedEvent -= handler;
                return node;
            }
        }

        /// <summary>
        /// Every counter starts at 1 and is passed by reference, so the second root's folders,
        /// files, error files, date groups and type rows continue from where the first root's
        /// stopped.
        /// </summary>
        private static void Number(params FolderNode[] roots)
        {
            long folder = 1, file = 1, errorFile = 1, creation = 1, lastAccess = 1, lastWrite = 1, fileType = 1;
            foreach (var root in roots)
            {
                FolderNode.NumberingIDs(root, ref folder, ref file, ref errorFile, ref creation, ref lastAccess, ref lastWrite, ref fileType);
            }
        }

        /// <summary>
        /// Single also fails if the name appears twice, so each lookup checks the name is unique.
        /// </summary>
        private static FolderNode Child(FolderNode node, string name) => node.Children.Single(n => n.FolderName == name);

        private static FileItemModel File_(FolderNode node, string name) => node.Files.Single(f => f.FileName == name);

        /// <summary>
        /// Depth first: the node, then each child's subtree in Children order.
        /// </summary>
        private static IEnumerable<FolderNode> All(FolderNode node) => new[] { node }.Concat(node.Children.SelectMany(All));

        /// <summary>
        /// Tree: root/r.txt (3 bytes), sub1 with x.txt (5), y.TXT (2) and w.log (1),
        /// sub1/deep/z.txt (7), and an empty sub2.
        /// </summary>
        [Fact]
        public void Scan_GivesTreeFilesTotalsGroupsAndFileTypes()
        {
            Make("root/r.txt", "abc");
            Make("root/sub1/x.txt", "hello", Old);
            Make("root/sub1/y.TXT", "12", Old.AddHours(13));
            Make("root/sub1/w.log", "1", new DateTime(2021, 5, 5));
            Make("root/sub1/deep/z.txt", "1234567");
            Make("root/sub2");
            var parser = new ParseFolder();

            var root = Run(parser, () => parser.Parse(Path.Combine(dir, "root")));

            Assert.Equal(new[] { "sub1", "sub2" }, root.Children.Select(n => n.FolderName).OrderBy(n => n));
            var sub1 = Child(root, "sub1");
            var deep = Child(sub1, "deep");
            // The Parent link is checked two levels down, not only on the root's children.
            Assert.Same(sub1, deep.Parent);
            Assert.True(All(root).All(n => n.IsParsed));
            // Ordinal order puts "y.TXT" after "x.txt", and the upper-case extension stays in the
            // file name.
            Assert.Equal(new[] { "w.log", "x.txt", "y.TXT" }, sub1.Files.Select(f => f.FileName).OrderBy(n => n, StringComparer.Ordinal));
            Assert.All(sub1.Files, f => Assert.Same(sub1, f.Folder));
            Assert.Equal(5, File_(sub1, "x.txt").FileSize);

            // SizeInFolder is sub1's own files only, 5 + 2 + 1 = 8; FolderSize adds deep's 7 for
            // 15, and FolderFileCount is 3 own files plus z.txt.
            Assert.Equal(8, sub1.SizeInFolder);
            Assert.Equal(15, sub1.FolderSize);
            Assert.Equal(4, sub1.FolderFileCount);
            // Root: r.txt's 3 bytes plus sub1's 15 is 18, over 5 files.
            Assert.Equal(18, root.FolderSize);
            Assert.Equal(5, root.FolderFileCount);
            Assert.Equal(4, root.FolderFolderCount);
            Assert.Equal(1, sub1.FolderFolderCount);
            // Ratios are percentages of the root's totals: 4 of 5 files is 80, and 15 of 18 bytes
            // is about 83.33. The empty sub2 gives 0.
            Assert.Equal(80.0, sub1.FileCountRatio, 6);
            Assert.Equal(15 * 100.0 / 18, sub1.SizeRatio, 6);
            Assert.Equal(0.0, Child(root, "sub2").SizeRatio);
            Assert.Equal(4, parser.TotalFolderCount);
            Assert.Equal(5, parser.TotalFileCount);
            Assert.Equal(18, parser.TotalFolderSize);

            // x and y were last written on the same day, at 10:00 and 23:00.
            var day = sub1.FilesByLastWrite[Old.Date];
            // x (5) and y (2) share one day group, 2 files and 7 bytes; w.log, written on another
            // day, is the second group.
            Assert.Equal(2, day.FileCount);
            Assert.Equal(7, day.TotalFileSize);
            Assert.Equal(2, sub1.FilesByLastWrite.Count);
            // Extensions are grouped regardless of case: y.TXT joins x.txt under ".txt", giving 2
            // files and 7 bytes.
            Assert.Equal(new[] { ".log", ".txt" }, sub1.FileTypeList.Keys);
            Assert.Equal(2, sub1.FileTypeList[".txt"].FileCount);
            Assert.Equal(7, sub1.FileTypeList[".txt"].TotalFileSize);
            // Only a non-empty application name is required, not a particular one.
            Assert.False(string.IsNullOrEmpty(sub1.FileTypeList[".txt"].ApplicationName));
            // Each creation group's key equals the CreationTime in its row, and the creation and
            // last-access groups each hold all 3 of sub1's own files.
            Assert.All(sub1.FilesByCreation, p => Assert.Equal(p.Key, p.Value.CreationTime));
            Assert.Equal(3, sub1.FilesByCreation.Values.Sum(g => g.FileCount));
            Assert.Equal(3, sub1.FilesByLastAccess.Values.Sum(g => g.FileCount));
        }

        /// <summary>
        /// Repeated ten times because a wrong result would depend on timing.
        /// </summary>
        [Fact]
        public void Scan_CompletesOnlyOnceEveryFolderOfADeepTreeIsScanned()
        {
            // A chain of 20 folders: each child scan is a pool task that may still be queued when
            // its parent's scan ends.
            Make("root/" + string.Join("/", Enumerable.Range(0, 20).Select(i => "d" + i)));
            for (int i = 0; i < 10; i++)
            {
                var parser = new ParseFolder();
                long counted = 0;
                // The count is read inside the handler when CompletedEvent fires, so an event
                // raised before the last queued child scan finished would record fewer than 21.
                parser.CompletedEvent += (s, e) => counted = parser.TotalFolderCount;
                Run(parser, () => parser.Parse(Path.Combine(dir, "root")));
                // 21 folders: the root plus d0 to d19.
                Assert.Equal(21, counted);
            }
        }

        /// <summary>
        /// a holds a1.txt and s/a2.txt, b holds b1.log: 3 folders, 3 files and 3 type rows (.txt in
        /// a, .txt in s, .log in b).
        /// </summary>
        [Fact]
        public void TwoRoots_AreNumberedOneAfterTheOtherWithLinksToTheirFolders()
        {
            Make("a/a1.txt", "1");
            Make("a/s/a2.txt", "22");
            Make("b/b1.log", "333");
            var parser = new ParseFolder();
            var a = Run(parser, () => parser.Parse(Path.Combine(dir, "a")));
            var b = Run(parser, () => parser.Parse(Path.Combine(dir, "b")));

            Number(a, b);

            var folders = All(a).Concat(All(b)).ToList();
            // Because the counters are shared, IDs run 1 to 3 over both trees with no repeat.
            Assert.Equal(new long[] { 1, 2, 3 }, folders.Select(n => n.ID).OrderBy(i => i));
            // Roots get ParentID 0, which matches no folder since numbering starts at 1.
            Assert.Equal(0, a.ParentID);
            Assert.Equal(0, b.ParentID);
            Assert.Equal(a.ID, Child(a, "s").ParentID);
            var files = folders.SelectMany(n => n.Files).ToList();
            Assert.Equal(new long[] { 1, 2, 3 }, files.Select(f => f.ID).OrderBy(i => i));
            // Each file's FolderID matches its Folder's ID; type rows and creation groups below
            // must match their folder's ID too.
            Assert.All(files, f => Assert.Equal(f.Folder.ID, f.FolderID));
            var types = folders.SelectMany(n => n.FileTypeList.Values.Select(t => (Folder: n, Row: t))).ToList();
            Assert.Equal(new long[] { 1, 2, 3 }, types.Select(t => t.Row.ID).OrderBy(i => i));
            Assert.All(types, t => Assert.Equal(t.Folder.ID, t.Row.FolderID));
            Assert.All(folders.SelectMany(n => n.FilesByCreation.Values.Select(g => (Folder: n, Row: g))), t => Assert.Equal(t.Folder.ID, t.Row.FolderID));
        }

        /// <summary>
        /// Same tree as the first test. On disk, x.txt grows to 11 bytes, y.txt is deleted,
        /// sub1/new.txt (4) and sub3/n.dat (8) are added, and the empty sub2 is removed, all before
        /// one Update of the same root.
        /// </summary>
        [Fact]
        public void Rescan_MarksAddedDeletedUpdatedAndCorrectsSizesAndGroups()
        {
            Make("root/r.txt", "abc");
            var x = Make("root/sub1/x.txt", "hello", Old);
            var y = Make("root/sub1/y.txt", "12", Old);
            Make("root/sub1/w.log", "1", new DateTime(2021, 5, 5));
            Make("root/sub1/deep/z.txt", "1234567");
            Make("root/sub2");
            var parser = new ParseFolder();
            var root = Run(parser, () => parser.Parse(Path.Combine(dir, "root")));
            Number(root);

            // Rewritten without setting the time, so its last-write time moves to now.
            File.WriteAllText(x, "hello world");
            File.Delete(y);
            Make("root/sub1/new.txt", "1234");
            Make("root/sub3/n.dat", "12345678");
            Directory.Delete(Path.Combine(dir, "root/sub2"));
            // Update changes the existing tree in place and returns the same root object.
            Assert.Same(root, Run(parser, () => parser.Update(root)));

            var sub1 = Child(root, "sub1");
            // Each file records its status and which elements changed, here including Size.
            Assert.Equal(UpdateStatus.Updated, File_(sub1, "x.txt").UpdateStatus);
            Assert.True(File_(sub1, "x.txt").UpdatedElements.HasFlag(FileUpdatedElement.Size));
            Assert.Equal(11, File_(sub1, "x.txt").FileSize);
            Assert.Equal(UpdateStatus.Deleted, File_(sub1, "y.txt").UpdateStatus);
            Assert.Equal(UpdateStatus.Added, File_(sub1, "new.txt").UpdateStatus);
            Assert.Equal(UpdateStatus.Same, File_(sub1, "w.log").UpdateStatus);
            // A folder whose files changed carries the Updated flag; deep, unchanged, stays Same.
            Assert.True(sub1.UpdateStatus.HasFlag(UpdateStatus.Updated));
            Assert.Equal(UpdateStatus.Same, Child(sub1, "deep").UpdateStatus);
            // A folder that is gone stays in Children marked Deleted, while a new folder and its
            // files come in as Added.
            Assert.Equal(UpdateStatus.Deleted, Child(root, "sub2").UpdateStatus);
            var sub3 = Child(root, "sub3");
            Assert.Equal(UpdateStatus.Added, sub3.UpdateStatus);
            Assert.Equal(UpdateStatus.Added, File_(sub3, "n.dat").UpdateStatus);

            // Sizes leave the deleted file out: x 11 + w 1 + new 4.
            Assert.Equal(16, sub1.SizeInFolder);
            // sub1 is its own 16 plus deep's 7; its file count stays 4 because y left and new.txt
            // arrived.
            Assert.Equal(23, sub1.FolderSize);
            Assert.Equal(4, sub1.FolderFileCount);
            // 3 + 23 + 8 = 34 over r, x, w, new, z and n.dat. The parser's totals are corrected to
            // match, and its folder count of 4 is root, sub1, deep and sub3.
            Assert.Equal(34, root.FolderSize);
            Assert.Equal(6, root.FolderFileCount);
            Assert.Equal(34, parser.TotalFolderSize);
            Assert.Equal(4, parser.TotalFolderCount);
            // The day x and y shared is gone: x is now written today and y is deleted.
            Assert.False(sub1.FilesByLastWrite.ContainsKey(Old.Date));
            // .txt now holds x (11) and new (4): still 2 files, but 15 bytes.
            Assert.Equal(2, sub1.FileTypeList[".txt"].FileCount);
            Assert.Equal(15, sub1.FileTypeList[".txt"].TotalFileSize);
            Assert.Equal(3, sub1.FilesByCreation.Values.Sum(g => g.FileCount));

            // A second rescan finds nothing new: the deleted file stays deleted, nothing is
            // counted twice.
            Run(parser, () => parser.Update(root));
            Assert.Equal(UpdateStatus.Deleted, File_(sub1, "y.txt").UpdateStatus);
            // Updated and Added marks go back to Same when the next rescan finds no change.
            Assert.Equal(UpdateStatus.Same, File_(sub1, "x.txt").UpdateStatus);
            Assert.Equal(UpdateStatus.Same, File_(sub1, "new.txt").UpdateStatus);
            Assert.Equal(34, root.FolderSize);
            Assert.Equal(6, root.FolderFileCount);
            Assert.Equal(34, parser.TotalFolderSize);
            Assert.Equal(4, parser.TotalFolderCount);
        }

        /// <summary>
        /// docs holds a.md (1) and deep/z.cs (2), and pics holds p.png (3). After the first scan,
        /// b.txt (4) is added and only docs is updated.
        /// </summary>
        [Fact]
        public void UpdateOnASubfolder_KeepsItInItsTreeAndCountsItsNewFileInTheRoot()
        {
            Make("data/docs/a.md", "1");
            Make("data/docs/deep/z.cs", "22");
            Make("data/pics/p.png", "333");
            Directory.SetLastWriteTime(Path.Combine(dir, "data/docs"), Old);
            var parser = new ParseFolder();
            var root = Run(parser, () => parser.Parse(Path.Combine(dir, "data")));
            var docs = Child(root, "docs");

            Make("data/docs/b.txt", "4444");
            // Update is given a subfolder node, not the root.
            Run(parser, () => parser.Update(docs));
            Number(root);

            Assert.True(docs.UpdateStatus.HasFlag(UpdateStatus.Updated));
            // The updated node keeps its place: same Parent and name, and after numbering its
            // ParentID is the root's ID.
            Assert.Same(root, docs.Parent);
            Assert.Equal("docs", docs.FolderName);
            Assert.Equal(root.ID, docs.ParentID);
            Assert.Equal(UpdateStatus.Added, File_(docs, "b.txt").UpdateStatus);
            // The new file reaches the root's totals: 4 files, 1 + 2 + 3 + 4 = 10 bytes.
            Assert.Equal(4, root.FolderFileCount);
            Assert.Equal(10, root.FolderSize);
        }

        /// <summary>
        /// data holds r.txt (1), docs/a.md (2), pics/p.png (3) and pics/old/o.gif (4): 4 files, 10
        /// bytes.
        /// </summary>
        [Fact]
        public void RescanAfterAFolderIsRemoved_TakesItsFilesOffTheTotalsUntilItIsBack()
        {
            Make("data/r.txt", "1");
            Make("data/docs/a.md", "22");
            Make("data/pics/p.png", "333");
            Make("data/pics/old/o.gif", "4444");
            var parser = new ParseFolder();
            var root = Run(parser, () => parser.Parse(Path.Combine(dir, "data")));
            Assert.Equal(4, root.FolderFileCount);

            var pics = Path.Combine(dir, "data/pics");
            var moved = Path.Combine(dir, "pics-away");
            // pics is moved out rather than deleted, so it can be moved back later.
            Directory.Move(pics, moved);
            Run(parser, () => parser.Update(root));

            // The missing folder is marked Deleted down to the files of its subfolders, and its
            // type groups are emptied. The root keeps r.txt and a.md, 1 + 2 = 3 bytes.
            Assert.Equal(UpdateStatus.Deleted, Child(root, "pics").UpdateStatus);
            Assert.Equal(UpdateStatus.Deleted, File_(Child(Child(root, "pics"), "old"), "o.gif").UpdateStatus);
            Assert.Equal(2, root.FolderFileCount);
            Assert.Equal(3, root.FolderSize);
            Assert.Empty(Child(root, "pics").FileTypeList);
            // The subfolder "old" comes off the scan totals with "pics".
            Assert.Equal(new long[] { 2, 2, 3 }, new[] { parser.TotalFolderCount, parser.TotalFileCount, parser.TotalFolderSize });

            // Nothing more comes off at the next rescan, and it all counts again once it is back.
            Run(parser, () => parser.Update(root));
            Assert.Equal(2, root.FolderFileCount);
            Assert.Equal(new long[] { 2, 2, 3 }, new[] { parser.TotalFolderCount, parser.TotalFileCount, parser.TotalFolderSize });
            Directory.Move(moved, pics);
            // With pics back, it and everything under it come in as Added, and the root and parser
            // totals return to 4 folders, 4 files and 10 bytes.
            Run(parser, () => parser.Update(root));
            Assert.Equal(4, root.FolderFileCount);
            Assert.Equal(10, root.FolderSize);
            Assert.Equal(UpdateStatus.Added, File_(Child(Child(root, "pics"), "old"), "o.gif").UpdateStatus);
            Assert.Equal(UpdateStatus.Added, Child(root, "pics").UpdateStatus);
            Assert.Equal(new long[] { 4, 4, 10 }, new[] { parser.TotalFolderCount, parser.TotalFileCount, parser.TotalFolderSize });
        }

        /// <summary>
        /// With only Name among the compared elements, a changed write time alone leaves a file
        /// Same, while size and, once a hash method is set, the hash are compared anyway.
        /// </summary>
        [Fact]
        public void Rescan_ComparesTheChosenElementsAlwaysSizeAndHashWhenHashing()
        {
            GlobalOptions.Options.HashMethod = HashMethod.MD5;
            GlobalOptions.Options.CompareElements = FolderUpdateElement.Name;
            // All files start with the same old write time; the later edits restore it so only
            // size or content differs.
            var touched = Make("root/touched.txt", "aaa", Old);
            var grown = Make("root/grown.txt", "aaa", Old);
            var edited = Make("root/edited.txt", "abc", Old);
            Make("root/unchanged.txt", "aaa", Old);
            var parser = new ParseFolder();
            var root = Run(parser, () => parser.Parse(Path.Combine(dir, "root")));
            // The first scan already stores each file's hash and the algorithm that produced it.
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", File_(root, "edited.txt").HashValue);
            Assert.Equal(HashMethod.MD5, File_(root, "edited.txt").HashArgorithm);

            File.SetLastWriteTime(touched, Old.AddYears(1));
            // "aaaa" changes both the size and the content, giving Size | Hash.
            File.WriteAllText(grown, "aaaa");
            File.SetLastWriteTime(grown, Old);
            // "abd" keeps the 3-byte size of "abc", so only Hash is flagged.
            File.WriteAllText(edited, "abd");
            File.SetLastWriteTime(edited, Old);
            Run(parser, () => parser.Update(root));

            // touched differs only in write time, which is not among the compared elements.
            Assert.Equal(UpdateStatus.Same, File_(root, "touched.txt").UpdateStatus);
            Assert.Equal(UpdateStatus.Same, File_(root, "unchanged.txt").UpdateStatus);
            Assert.Equal(UpdateStatus.Updated, File_(root, "grown.txt").UpdateStatus);
            Assert.Equal(FileUpdatedElement.Size | FileUpdatedElement.Hash, File_(root, "grown.txt").UpdatedElements);
            Assert.Equal(UpdateStatus.Updated, File_(root, "edited.txt").UpdateStatus);
            Assert.Equal(FileUpdatedElement.Hash, File_(root, "edited.txt").UpdatedElements);
        }

        /// <summary>
        /// Two dangling symbolic links, one in sub and one in root, point at a path that does not
        /// exist, so they cannot be read. Making them runs ln, which needs a Unix-like system.
        /// </summary>
        [Fact]
        public void FileThatCannotBeRead_GoesToErrorFilesWithTheReason()
        {
            GlobalOptions.Options.HashMethod = HashMethod.SHA256;
            Make("root/sub/ok.txt", "abc");
            Process.Start("ln", $"-s \"{Path.Combine(dir, "nothing")}\" \"{Path.Combine(dir, "root/sub/dangling")}\"").WaitForExit();
            Process.Start("ln", $"-s \"{Path.Combine(dir, "nothing")}\" \"{Path.Combine(dir, "root/dangling")}\"").WaitForExit();
            var parser = new ParseFolder();
            var root = Run(parser, () => parser.Parse(Path.Combine(dir, "root")));

            var sub = Child(root, "sub");
            // ok.txt is still hashed with SHA256 next to the failing entry.
            Assert.Equal("BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD", File_(sub, "ok.txt").HashValue);
            // The unreadable entry goes to ErrorFiles with its name and a description, and is kept
            // out of Files.
            var error = Assert.Single(sub.ErrorFiles);
            Assert.Equal("dangling", error.FileName);
            Assert.False(string.IsNullOrEmpty(error.ErrorDescription));
            Assert.DoesNotContain(sub.Files, f => f.FileName == "dangling");
            Assert.Equal(1, sub.ErrorFileCount);
            // ErrorFileCount includes subfolders: the root's own link plus sub's makes 2.
            // FolderFileCount counts only ok.txt.
            Assert.Equal(2, root.ErrorFileCount);
            Assert.Equal(1, root.FolderFileCount);
            // The root's own error file counts in the scan total too.
            Assert.Equal(2, parser.TotalErrorFileCount);
        }

        /// <summary>
        /// With AnonymizeFolderName set, folder and file names are replaced by codes and the
        /// originals are kept in the parser's FileFolderNameMapper.
        /// </summary>
        [Fact]
        public void AnonymisedScan_GivesCodesAndCannotBeUpdated()
        {
            GlobalOptions.Options.AnonymizeFolderName = true;
            Make("root/secret/plan.txt", "abc");
            Make("root/top.doc", "1");
            var parser = new ParseFolder();
            var root = Run(parser, () => parser.Parse(Path.Combine(dir, "root")));

            var child = Assert.Single(root.Children);
            // A folder code is "D" with eight digits, and its full name is the parent's full path
            // plus the code.
            Assert.Equal("D00000000", child.FolderName);
            Assert.Equal(Path.Combine(dir, "root", "D00000000"), child.FolderFullName);
            var names = new[] { root.Files.Single().FileName, child.Files.Single().FileName };
            // File codes are "F" with eight digits plus the original extension, numbered from 0
            // across both folders; which file gets which code is not checked.
            Assert.Equal(new[] { "F00000000.doc", "F00000001.txt" }, names.OrderBy(n => n).ToArray());
            Assert.Equal(new[] { "plan.txt", "top.doc" }, parser.FileFolderNameMapper.FileMapList.Values.OrderBy(n => n));
            // The kept extension lets type grouping work on the coded names.
            Assert.Equal(1, child.FileTypeList[".txt"].FileCount);

            // Update's task gives null for an anonymised tree, and still does after the option is
            // turned off.
            Assert.Null(parser.Update(root).Result);
            GlobalOptions.Options.AnonymizeFolderName = false;
            Assert.Null(parser.Update(root).Result);
        }

        /// <summary>
        /// locked loses write permission through chmod 555; plain has no special attribute.
        /// </summary>
        [Fact]
        public void SearchFolderType_DecidesWhichMarkedFoldersAreScanned()
        {
            // Mono reports a ".name" folder as Hidden and a folder without write permission as
            // ReadOnly.
            Make("root/.hidden/h.txt", "1");
            var readOnly = Make("root/locked");
            Make("root/plain");
            Process.Start("chmod", $"555 \"{readOnly}\"").WaitForExit();
            var parser = new ParseFolder();

            var root = Run(parser, () => parser.Parse(Path.Combine(dir, "root")));
            // With the default SearchFolderType, the hidden folder is skipped and the read-only
            // one is scanned.
            Assert.Equal(new[] { "locked", "plain" }, root.Children.Select(n => n.FolderName).OrderBy(n => n));

            // With Hidden as the searched type, .hidden is scanned and locked is skipped; plain is
            // scanned either way.
            GlobalOptions.Options.SearchFolderType = FileAttributes.Hidden;
            parser.Clear();
            root = Run(parser, () => parser.Parse(Path.Combine(dir, "root")));
            Assert.Equal(new[] { ".hidden", "plain" }, root.Children.Select(n => n.FolderName).OrderBy(n => n, StringComparer.Ordinal));
            // The one file is h.txt inside .hidden.
            Assert.Equal(1, root.FolderFileCount);
        }

        [Fact]
        public void Collection_EnumeratesASnapshotAndReportsChangesToPlainSubscribers()
        {
            var list = new ThreadSafeObservableCollection<int> { 1, 2 };
            var events = new List<NotifyCollectionChangedAction>();
            list.CollectionChanged += (s, e) => events.Add(e.Action);

            // Adding during enumeration does not throw, because the loop runs over a snapshot: it
            // sees only 1 and 2 and adds 10 and 20.
            foreach (var item in list)
            {
                list.Add(item * 10);
            }
            list.Remove(1);
            list.Clear();

            // One Add per added item, Remove for 1, and Reset for Clear, all delivered to a plain
            // handler.
            Assert.Equal(new[] { NotifyCollectionChangedAction.Add, NotifyCollectionChangedAction.Add, NotifyCollectionChangedAction.Remove, NotifyCollectionChangedAction.Reset }, events.ToArray());
            Assert.Empty(list);
        }
    }
}
