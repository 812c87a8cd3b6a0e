/*
 * Scans a directory tree into FolderNode objects and keeps running totals of folders, bytes, files
 * and error files. Parse reads the root's files, then ExplorerFolderMainAsync counts the root and
 * runs ExplorerFolderAsync. That method lists one level of subfolders, builds or matches child
 * nodes, adds their counts, and queues each child's own scan on the thread pool. Update repeats
 * this in diff mode on an existing tree, marking nodes Added, Updated or Deleted and moving the
 * totals by the difference. The totals, the name mapper, CallStackCount and the cancellation
 * source are shared by every scan task, so the scans change the counters through Interlocked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Threading;
using System.Threading.Tasks;
using FolderExplorer.Model;

namespace FolderExplorer
{
    /// <summary>
    /// The totals carry over between scans: Parse does not reset them, so a second Parse without
    /// Clear adds on top of the first one's numbers.
    /// </summary>
    public class ParseFolder : Shared.BindableObject
    {
        /// <summary>
        /// Built with the configured thread count. Parse and Update copy the current option into
        /// MaxThreadCount, so a changed option takes effect at the next scan.
        /// </summary>
        private ThreadPool threadPool;
        /// <summary>
        /// Stays null until the first ExplorerFolderMainAsync, and is replaced by a fresh source at
        /// each scan.
        /// </summary>
        private CancellationTokenSource cancellationToken;
        /// <summary>
        /// One mapper serves the whole tree, so a name maps to the same index wherever it occurs
        /// until Clear resets it.
        /// </summary>
        public NameMapper FileFolderNameMapper { get; set; }
        /// <summary>
        /// Assigned when ExplorerFolderMainAsync finishes, so it holds the last completed root, not
        /// one still being filled.
        /// </summary>
        public FolderNode Node { get; set; } = null;
        public long TotalFolderCount { get => _TotalFolderCount; set => _TotalFolderCount = value; }
        public long TotalFolderSize { get => _TotalFolderSize; set => _TotalFolderSize = value; }
        public long TotalFileCount { get => _TotalFileCount; set => _TotalFileCount = value; }
        public long TotalErrorFileCount { get => _TotalErrorFileCount; set => _TotalErrorFileCount = value; }
        public string StatusMessage => statusmessage;

        private string statusmessage = "";
        /// <summary>
        /// These totals are plain fields rather than auto-properties so that Interlocked can take
        /// them by ref from many scan tasks at once.
        /// </summary>
        private long _TotalFolderCount = 0;
        private long _TotalFolderSize = 0;
        private long _TotalFileCount = 0;
        private long _TotalErrorFileCount = 0;

        /// <summary>
        /// Counts scans in flight plus child scans queued but not yet started.
        /// ExplorerFolderMainAsync polls it until it reaches zero.
        /// </summary>
        private long CallStackCount = 0;


        /// <summary>
        /// StatusEvent gets the start message, StartedEvent fires before the root is counted, and
        /// CompletedEvent carries the root once the whole tree is done.
        /// </summary>
        public event EventHandler<FolderEventArgs> StatusEvent;
        public event EventHandler<FolderEventArgs> StartedEvent;
        public event EventHandler<FolderEventArgs> CompletedEvent;
        /// <summary>
        /// Orders keys by UTF-16 code unit, not by culture, so "B" (66) sorts before "a" (97). The
        /// result is the same on every machine.
        /// </summary>
        internal class StrCompare : IComparer<string>
        {
            public int Compare(string x, string y)
            {
                return  (string.Compare(x, y, StringComparison.Ordinal));
            }
        }
        public ParseFolder()
        {
            FileFolderNameMapper = new NameMapper();
            threadPool = new ThreadPool(GlobalOptions.Options.ThreadCount);
            cancellationToken = null;
        }

        /// <summary>
        /// The task from ExplorerFolderMainAsync is not awaited here, so Parse returns the root as
        /// soon as its own files are read. The tree fills in afterwards, and CompletedEvent and
        /// Node mark the end.
        /// </summary>
        public async Task<FolderNode> Parse(string path)
        {
            var folder = new FolderNode(null);
            threadPool.MaxThreadCount = GlobalOptions.Options.ThreadCount;

           //匿名
            if (GlobalOptions.Options.AnonymizeFolderName)
            {
                // With anonymizing on, the root shares the parser's mapper, which Update later
                // checks to refuse a diff update of this tree.
                folder.FileFolderNameMapper = FileFolderNameMapper;
            }
            else
                folder.FileFolderNameMapper = null;

            var di = new DirectoryInfo(path);
            folder.Date = DateTime.Now;
            folder.Parent = null;
            folder.FolderFullName = di.FullName;
            // The root alone keeps its full path as FolderName; children get their bare name.
            folder.FolderName = di.FullName;
            folder.Attributes = di.Attributes;
            folder.CreationTime = di.CreationTime;
            folder.LastAccessTime = di.LastAccessTime;
            folder.LastWriteTime = di.LastWriteTime;
            // Starts at 1 for the root itself; each fresh folder scan adds its listing's entry
            // count through AddFolderFolderCount.
            folder.FolderFolderCount = 1;







            // The root's files are awaited either way, so its size and file count are ready before
            // ExplorerFolderMainAsync adds them to the totals.
            if (Directory.GetDirectories(path).Length != 0)       //子フォルダがあるのでファイルを先に取得しておく
            {
                await folder.UpdateFiles(false);
            }
            else
                await folder.UpdateFiles(false);
            // Reset so the wait loop in ExplorerFolderMainAsync starts from a clean count for this
            // scan.
            CallStackCount = 0;
            ExplorerFolderMainAsync(folder, false);
            return folder;
        }

        /// <summary>
        /// updateがおkかどうかはfolder.FileFolderMapperで判定できる
        /// </summary>
        /// <param name="folder"></param>
        /// <returns></returns>
        public async Task<FolderNode> Update(FolderNode folder)
        {
            //匿名化されているときは差分更新できない
            if (GlobalOptions.Options.AnonymizeFolderName || folder.FileFolderNameMapper != null)
            {
                // A null result tells the caller the diff update was refused, either because
                // anonymizing is on now or because the tree was built anonymized.
                return null;
            }

            //updateはanonymizeしない
            threadPool.MaxThreadCount = GlobalOptions.Options.ThreadCount;
            DirectoryInfo di = new DirectoryInfo(folder.FolderFullName);
            // CompareFolderElements returns flags for what differs; masked by CompareElements, any
            // nonzero bit means a watched element changed.
            if ((folder.CompareFolderElements(di) & GlobalOptions.Options.CompareElements) != 0)//foldername nameencord createionTime lastwritetime lastaccess and folder attributes
            {
                folder.UpdateStatus = Model.UpdateStatus.Updated;
                folder.Date = DateTime.Now;
                folder.FolderFullName = di.FullName;
                // Keeps the same naming rule as Parse: full path for the root, bare name below it.
                folder.FolderName = folder.Parent == null ? di.FullName : di.Name;
                folder.Attributes = di.Attributes;
                folder.CreationTime = di.CreationTime;
                folder.LastAccessTime = di.LastAccessTime;
                folder.LastWriteTime = di.LastWriteTime;
            }
            else
                folder.UpdateStatus = Model.UpdateStatus.Same;

            // ExplorerFolderMainAsync counts the folder again, so its old share comes off first.
            Interlocked.Decrement(ref _TotalFolderCount);
            Interlocked.Add(ref _TotalFolderSize, folder.SizeInFolder * -1);
            Interlocked.Add(ref _TotalFileCount, folder.Files.Count * -1);
            Interlocked.Add(ref _TotalErrorFileCount, folder.ErrorFileCount * -1);
            // Diff mode lets the root's files be compared with the stored ones before
            // ExplorerFolderMainAsync adds the new counts back.
            await folder.UpdateFiles(true);
            CallStackCount = 0;
            //start folder search
            await ExplorerFolderMainAsync(folder, true);






            return folder;
        }
        /// <summary>
        /// clear
        /// </summary>
        public void Clear()
        {
            // These setters are not interlocked, so Clear is meant for when no scan is running.
            TotalFileCount = 0;
            TotalFolderCount = 0;
            TotalFolderSize = 0;
            TotalErrorFileCount = 0;
            FileFolderNameMapper.Reset();
            if (Node != null)
                Node = null;
        }

        /// <summary>
        /// check running job
        /// </summary>
        /// <returns>true while threads are running</returns>
        public bool IsRunning()
        {
            // Looks only at the pool's running threads, not at CallStackCount, so it can turn
            // false while the wait loop is still polling.
            if (threadPool.ThreadCount > 0)
                return true;
            return false;
        }
        /// <summary>
        /// cancel
        /// </summary>
        public void Cancel()
        {
            // Does nothing before the first scan creates a source. A cancel stops only the current
            // scan, since the next scan makes a new source.
            cancellationToken?.Cancel();
        }

        private async Task<FolderNode> ExplorerFolderMainAsync(FolderNode folder, bool fDiffCheck)
        {


            // Handlers are copied to locals first, so one unsubscribed between the null check and
            // the call cannot cause a null reference.
            var statusevent = StatusEvent;
            var started = StartedEvent;
            var completed = CompletedEvent;

            statusevent?.Invoke(this, new FolderEventArgs(Properties.Resources.LogStartParse));
            started?.Invoke(this, new FolderEventArgs());

            // The root is counted here rather than in ExplorerFolderAsync, which only counts the
            // children it finds.
            Interlocked.Increment(ref _TotalFolderCount);
            Interlocked.Add(ref _TotalFolderSize, folder.SizeInFolder);
            Interlocked.Add(ref _TotalFileCount, folder.Files.Count);
            Interlocked.Add(ref _TotalErrorFileCount, folder.ErrorFileCount);

            cancellationToken = new CancellationTokenSource();
            // The lambda drops the Task that ExplorerFolderAsync returns, so mtask may finish as
            // soon as the root scan first yields rather than when it ends.
            var mtask = threadPool.RunTask(() => { ExplorerFolderAsync(folder.FolderFullName, folder, fDiffCheck).ConfigureAwait(false); });
            mtask.Start();
            await mtask;
            await threadPool.WaitAll();

            // Busy-waits until every ExplorerFolderAsync call has decremented CallStackCount.
            // Child scans are started on pool tasks without being awaited, so WaitAll alone is not
            // relied on to mean the whole tree is done.
            while(CallStackCount > 0)
            {
                // Polls every 10 ms and blocks the thread running this method until the count
                // drains.
                Thread.Sleep(10);
            }

            // Node is set only after CompletedEvent handlers return, so a handler should take the
            // root from the event args.
            completed?.Invoke(this, new FolderEventArgs(folder));
            Node = folder;
            return folder;
        }
       //Nodeをフォルダ名からさがす
        private FolderNode FindNode(ThreadSafeObservableCollection<FolderNode> dirs, string foldername)
        {
            // Returns null for a null or empty collection and when no child matches.
            if (dirs == null || dirs.Count == 0)
                return null;
            // Linear search with case-sensitive ordinal string equality, returning the first child
            // whose stored name matches the disk name.
            foreach (var lhs in dirs)
            {
                //updatecheckはhidden属性にかかわらずチェックする．
                if (lhs.FolderName == foldername)
                {
                    return lhs;
                }
            }
            return null;
        }

        //更新では不要のフォルダを発見する．
        private bool FindNode(IEnumerable<Shared.Windows.FileData>dirs, string foldername)
        {
            // Same matching as the overload above but over the fresh disk listing, answering only
            // whether the name is still present.
            if (dirs == null || dirs.Count() == 0)
                return false;
            foreach (var rhs in dirs)
            {
                //updatecheckはhidden属性にかかわらずチェックする．
                if (rhs.Name == foldername)
                {
                    return true;

                }
            }
            return false;
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private async Task  ExplorerFolderAsync(string path, FolderNode node, bool fDiffCheck)
        {
            // A cancelled scan returns before touching CallStackCount, so the caller's pre-start
            // increment is balanced by the task lambda's decrement alone.
            if (cancellationToken.IsCancellationRequested)
                return;

            // Children are gathered here and scheduled only after the whole listing is handled.
            // Every child is thus in node.Children before any child scan starts, and scans are
            // queued in ordinal path order.
            var listFolders = new SortedList<string, FolderNode>(new StrCompare());

            // Worked count for a root with two children: root scan makes it 1; child A's pre-start
            // increment makes 2; A's scan makes 3, and its lambda drops it back to 2. It reaches 0
            // only after every scan has ended.
            Interlocked.Increment(ref CallStackCount);

            // Lists one level only; deeper levels come from the child scans queued at the end.
            var dirs = Shared.Windows.DirectoryUtil.EnumerateDirectoriesData(path, "*", SearchOption.TopDirectoryOnly);

            if (fDiffCheck)
            {
                foreach (var folder in dirs)
                {

                    FolderNode childNode = null;
                    if (cancellationToken.IsCancellationRequested)
                        break;

                    // A folder passes only if its attributes are exactly Directory or share a flag
                    // with SearchFolderType. For example, Directory|Hidden is kept only when
                    // SearchFolderType includes Hidden or Directory.
                    if ((folder.Attributes & FileAttributes.Directory) != 0)
                    {

                        if (folder.Attributes == FileAttributes.Directory
                        || (folder.Attributes & GlobalOptions.Options.SearchFolderType) != 0)
                        {


                            // A disk folder with no stored node of that name is new; otherwise the
                            // stored node is refreshed in place.
                            FolderNode currentNode = FindNode(node.Children, folder.Name);
                            if (currentNode == null)  //new
                            {
                                childNode = new FolderNode(GlobalOptions.Options.AnonymizeFolderName ? FileFolderNameMapper : null);
                                childNode.Parent = node;
                                childNode.Date = DateTime.Now;
                                childNode.FolderFullName = folder.FullName;
                                childNode.FolderName = folder.Name;
                                childNode.Attributes = folder.Attributes;
                                childNode.LastAccessTime = folder.LastAccessTime;
                                childNode.LastWriteTime = folder.LastWriteTime;
                                childNode.CreationTime = folder.CreationTime;
                                childNode.UpdateStatus = Model.UpdateStatus.Added;


                                // Files are read before the counts are added, since SizeInFolder,
                                // Files and ErrorFileCount come from this call.
                                await childNode.UpdateFiles(fDiffCheck);


                                Interlocked.Increment(ref _TotalFolderCount);
                                Interlocked.Add(ref _TotalFolderSize, childNode.SizeInFolder);
                                Interlocked.Add(ref _TotalFileCount, childNode.Files.Count);
                                Interlocked.Add(ref _TotalErrorFileCount, childNode.ErrorFileCount);


                                //anonymize
                                if (GlobalOptions.Options.AnonymizeFolderName)
                                {
                                    var fidx = FileFolderNameMapper.GetFolderNameIndex(folder.Name);
                                    // Anonymizing runs after UpdateFiles so files are read through
                                    // the real path. The real name is cut from the end and
                                    // replaced by D plus the mapper index minus one in eight
                                    // digits, so C:\data\Secret with index 5 becomes
                                    // C:\data\D00000004.
                                    childNode.FolderFullName = childNode.FolderFullName.Substring(0, childNode.FolderFullName.Length - childNode.FolderName.Length);
                                    childNode.FolderName = string.Format("D{0:D8}", fidx - 1);
                                    childNode.FolderFullName += childNode.FolderName;
                                }


                                node.Children.Add(childNode);
                                // The key is the real disk path, not the possibly anonymized
                                // FolderFullName, so the child scan enumerates the real folder.
                                listFolders.Add(folder.FullName, childNode);
                            }
                            else //update
                            {
                                if ((currentNode.CompareFolderElements(folder) & GlobalOptions.Options.CompareElements) != 0)//foldername nameencord createionTime lastwritetime lastaccess and folder attributes
                                {
                                    currentNode.Date = DateTime.Now;
                                    currentNode.FolderFullName = folder.FullName;
                                    currentNode.FolderName = folder.Name;
                                    currentNode.Attributes = folder.Attributes;
                                    currentNode.LastAccessTime = (folder.LastAccessTime);
                                    currentNode.LastWriteTime = folder.LastWriteTime;
                                    currentNode.CreationTime = (folder.CreationTime);
                                }
                                //フォルダ情報を一旦減らして再読み込みしよう

                                Interlocked.Add(ref _TotalFolderSize, currentNode.SizeInFolder * -1);
                                Interlocked.Add(ref _TotalFileCount, currentNode.Files.Count * -1);
                                Interlocked.Add(ref _TotalErrorFileCount, currentNode.ErrorFileCount * -1);


                                // Status flags reported by the file comparison are OR-ed into the
                                // node's own status rather than replacing it.
                                var refStatus = await currentNode.UpdateFiles(fDiffCheck);
                                currentNode.UpdateStatus |= refStatus;
                                // A folder gone at an earlier rescan and back now is Added and
                                // counts again, as a returning file does.
                                if (currentNode.UpdateStatus.HasFlag(Model.UpdateStatus.Deleted))
                                {
                                    currentNode.UpdateStatus = Model.UpdateStatus.Added;
                                    Interlocked.Increment(ref _TotalFolderCount);
                                    Interlocked.Add(ref _TotalFileCount, currentNode.Files.Count);
                                }


                                Interlocked.Add(ref _TotalFolderSize, currentNode.SizeInFolder);
                                Interlocked.Add(ref _TotalFileCount, currentNode.Files.Count);
                                Interlocked.Add(ref _TotalErrorFileCount, currentNode.ErrorFileCount);



                                listFolders.Add(folder.FullName, currentNode);
                            }
                            childNode = null;
                        }
                    }
                }


                // Any stored child whose name is not in the current disk listing is marked Deleted
                // and its counts are taken off the totals, once: a child already Deleted was taken
                // off at an earlier rescan. Its whole subtree and its files are then marked Deleted
                // as well.
                foreach (var folder in node.Children)
                {
                    // Runs after the disk listing is handled, comparing every stored child's name
                    // against that listing.
                    if (!FindNode(dirs, folder.FolderName) && !folder.UpdateStatus.HasFlag(Model.UpdateStatus.Deleted))
                    {
                        //消えたフォルダ---------------------------
                        folder.UpdateStatus = Model.UpdateStatus.Deleted;
                        Interlocked.Decrement(ref _TotalFolderCount);
                        Interlocked.Add(ref _TotalFolderSize, folder.SizeInFolder * -1L);
                        Interlocked.Add(ref _TotalFileCount, folder.Files.Count * -1);
                        Interlocked.Add(ref _TotalErrorFileCount, folder.ErrorFileCount * -1L);



                        // Marks the rest of the subtree so nodes below a vanished folder are not
                        // left looking current.
                        UpdateChildNodeUpdateStatus(folder, Model.UpdateStatus.Deleted);



                    }
                }
            }
            else//new 
            {
                foreach (var folder in dirs)
                {

                    if (cancellationToken.IsCancellationRequested)
                        break;

                    if ((folder.Attributes & FileAttributes.Directory) != 0)
                    {

                        if (folder.Attributes == FileAttributes.Directory
                        || (folder.Attributes & GlobalOptions.Options.SearchFolderType) != 0)
                        {


                            FolderNode childNode = new FolderNode(GlobalOptions.Options.AnonymizeFolderName ? FileFolderNameMapper : null);
                            // Any exception while filling or reading one child is logged and that
                            // child skipped; the remaining folders in the listing are still
                            // handled.
                            try
                            {
                                childNode.Parent = node;
                                childNode.Date = DateTime.Now;
                                childNode.FolderFullName = folder.FullName;
                                childNode.FolderName = folder.Name;
                                childNode.Attributes = folder.Attributes;
                                childNode.LastAccessTime = folder.LastAccessTime;
                                childNode.LastWriteTime = folder.LastWriteTime;
                                childNode.CreationTime = folder.CreationTime;


                                await childNode.UpdateFiles(fDiffCheck);




                                Interlocked.Increment(ref _TotalFolderCount);
                                Interlocked.Add(ref _TotalFolderSize, childNode.SizeInFolder);
                                Interlocked.Add(ref _TotalFileCount, childNode.Files.Count);
                                Interlocked.Add(ref _TotalErrorFileCount, childNode.ErrorFileCount);
                                //anonymize

                                if (GlobalOptions.Options.AnonymizeFolderName)
                                {
                                    // Same renaming as in the diff branch: real name replaced by D
                                    // plus the index minus one in eight digits, after the files
                                    // were read.
                                    var fidx = FileFolderNameMapper.GetFolderNameIndex(folder.Name);
                                    childNode.FolderFullName = childNode.FolderFullName.Substring(0, childNode.FolderFullName.Length - childNode.FolderName.Length);
                                    childNode.FolderName = string.Format("D{0:D8}", fidx - 1);
                                    childNode.FolderFullName += childNode.FolderName;
                                }



                                node.Children.Add(childNode);
                                listFolders.Add(folder.FullName, childNode);
                            }
                            catch (Exception ex)
                            {
                                Shared.Logging.WriteException(ex);
                            }
                        }
                    }
                }

            }
            // Set before the child scans run, so it means this level's listing is done, not the
            // whole subtree.
            node.IsParsed = true;
            foreach (var item in listFolders)
            {
                // This task is not awaited. Completion is tracked through CallStackCount instead:
                // the child is counted before its task starts, and the task drops that count once
                // the child's scan holds its own, so the wait loop never sees zero while a child
                // task is still queued.
                var task = threadPool.RunTask(() => {  ExplorerFolderAsync(item.Key, item.Value, fDiffCheck); Interlocked.Decrement(ref CallStackCount); });
                // When the pool hands back no task, the child is scanned inline and awaited, which
                // still balances CallStackCount through that scan's own increment and decrement.
                if (task != null)
                {
                    Interlocked.Increment(ref CallStackCount);
                    task.Start();
                }
                else
                    await ExplorerFolderAsync(item.Key, item.Value, fDiffCheck);
            }

            // Drops this scan's own count taken at its start; the queued children keep theirs
            // until their scans end.
            Interlocked.Decrement(ref CallStackCount);
            // Only a fresh scan adds to the folder count, using every entry the listing returned,
            // including those the attribute filter skipped.
            if(!fDiffCheck)
                node.AddFolderFolderCount(dirs.Count());
        }
    
        /// <summary>
        /// use recurcive function
        /// </summary>
        /// <param name="node"></param>
        private void UpdateChildNodeUpdateStatus(FolderNode node, Model.UpdateStatus status)
        {
            // The folder is gone, so its file listing is empty: its files are marked Deleted and
            // taken off its and its ancestors' totals, as a deleted file's are.
            node.UpdateFiles(true);
            // Recurses through every level below the deleted folder, and the status is set on each
            // child whether or not it was already Deleted.
            foreach (var childnode in node.Children)
            {
                // Each subfolder comes off the totals too, unless it was gone already. Its error
                // files are in the ErrorFileCount the deleted folder took off.
                if (!childnode.UpdateStatus.HasFlag(Model.UpdateStatus.Deleted))
                {
                    Interlocked.Decrement(ref _TotalFolderCount);
                    Interlocked.Add(ref _TotalFolderSize, childnode.SizeInFolder * -1L);
                    Interlocked.Add(ref _TotalFileCount, childnode.Files.Count * -1);
                }
                childnode.UpdateStatus = status;
                if (childnode.Children != null)
                {
                    UpdateChildNodeUpdateStatus(childnode, status);
                }
            }
            // Only this node's own files get the status here; each child's files are handled when
            // the recursion reaches that child.
            foreach (var file in node.Files)
            {
                file.UpdateStatus = status;
            }
        }

    }
}
