using FolderExplorer.Model;
using Shared.Windows;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls.Extension;

namespace FolderExplorer
{
    /// <summary>
    /// A folder of the scanned tree: its subfolders, its own files and error files, and its own
    /// files grouped by creation, last access and last write day and by extension. FolderSize,
    /// FolderFileCount and ErrorFileCount count everything in and under the folder; scan threads
    /// add to them and to the ancestors' with Interlocked.
    /// </summary>
    public class FolderNode : FolderItemModel
    {
        /// <summary>
        /// Set when names are anonymised: UpdateFiles then replaces each file name by a code.
        /// </summary>
        public NameMapper FileFolderNameMapper { get; set; }

        public FolderNode Parent { get; set; }

        public ThreadSafeObservableCollection<FolderNode> Children { get; set; } = new ThreadSafeObservableCollection<FolderNode>();

        /// <summary>
        /// The folder's own files. After a rescan, files gone from disk stay here marked Deleted.
        /// </summary>
        public ThreadSafeObservableCollection<FileItemModel> Files { get; set; } = new ThreadSafeObservableCollection<FileItemModel>();

        /// <summary>
        /// The folder's own files whose details could not be read, with the reason.
        /// </summary>
        public ThreadSafeObservableCollection<FileErrorItemModel> ErrorFiles { get; set; } = new ThreadSafeObservableCollection<FileErrorItemModel>();

        /// <summary>
        /// One row per day (the key, a date without time) of the own files' creation time.
        /// </summary>
        public SortedList<DateTime, FileListByCreationDateModel> FilesByCreation { get; set; } = new SortedList<DateTime, FileListByCreationDateModel>();

        public SortedList<DateTime, FileListByLastAccessDateModel> FilesByLastAccess { get; set; } = new SortedList<DateTime, FileListByLastAccessDateModel>();

        public SortedList<DateTime, FileListByLastWriteDateModel> FilesByLastWrite { get; set; } = new SortedList<DateTime, FileListByLastWriteDateModel>();

        /// <summary>
        /// One row per extension of the own files, keyed by the extension in lower case with its
        /// dot ("" for none), the same text as the row's Extension.
        /// </summary>
        public SortedList<string, FileListByTypeModel> FileTypeList { get; set; } = new SortedList<string, FileListByTypeModel>(StringComparer.Ordinal);

        private bool _IsExpanded;
        public bool IsExpanded
        {
            get { return _IsExpanded; }
            set
            {
                if (_IsExpanded != value)
                {
                    _IsExpanded = value;
                    RaisePropertyChanged("IsExpanded");
                }
            }
        }

        private bool _IsSelected;
        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                if (_IsSelected != value)
                {
                    _IsSelected = value;
                    RaisePropertyChanged("IsSelected");
                }
            }
        }

        private bool _IsParsed;
        /// <summary>
        /// True once the scan has listed the folder's subfolders.
        /// </summary>
        public bool IsParsed
        {
            get { return _IsParsed; }
            set
            {
                if (_IsParsed != value)
                {
                    _IsParsed = value;
                    RaisePropertyChanged("IsParsed");
                }
            }
        }

        /// <summary>
        /// The folder's FolderFileCount in percent of its parent's; 0 when the parent has no
        /// files, 100 for a root.
        /// </summary>
        [DataGridExtension(Header = "{HeaderFileCountShare}", Width = 80, Format = "0.00")]
        public double FileCountRatio
        {
            get
            {
                if (Parent == null)
                {
                    return 100;
                }
                var total = Parent.FolderFileCount;
                return total == 0 ? 0 : FolderFileCount * 100.0 / total;
            }
        }

        /// <summary>
        /// The folder's FolderSize in percent of its parent's; 0 when the parent's size is 0,
        /// 100 for a root.
        /// </summary>
        [DataGridExtension(Header = "{HeaderSizeShare}", Width = 80, Format = "0.00")]
        public double SizeRatio
        {
            get
            {
                if (Parent == null)
                {
                    return 100;
                }
                var total = Parent.FolderSize;
                return total == 0 ? 0 : FolderSize * 100.0 / total;
            }
        }

        public FolderNode(NameMapper mapper)
        {
            FileFolderNameMapper = mapper;
            IsDirty = false;
        }

        /// <summary>
        /// Adds count to FolderFolderCount of this folder and of each ancestor.
        /// </summary>
        public void AddFolderFolderCount(int count)
        {
            for (var node = this; node != null; node = node.Parent)
            {
                Interlocked.Add(ref node._FolderFolderCount, count);
            }
        }

        /// <summary>
        /// Adds to FolderFileCount, FolderSize and ErrorFileCount of this folder and of each
        /// ancestor.
        /// </summary>
        private void AddFileTotals(long count, long size, long errorCount)
        {
            for (var node = this; node != null; node = node.Parent)
            {
                Interlocked.Add(ref node._FolderFileCount, count);
                Interlocked.Add(ref node._FolderSize, size);
                Interlocked.Add(ref node._ErrorFileCount, errorCount);
            }
        }

        /// <summary>
        /// Reads the folder's files. Without diff every file is added as it is. With diff each
        /// file is compared with the one of the same name in Files: a new one is Added, a
        /// changed one Updated (UpdatedElements says what changed), an unchanged one Same, and
        /// one gone from disk stays in Files marked Deleted. The elements compared are those of
        /// GlobalOptions.Options.CompareElements, as for folders, plus the size always and the
        /// hash when hashing with the algorithm the file was hashed with before. Error files are
        /// read anew. SizeInFolder, the groups and the totals of this folder and its ancestors
        /// are corrected. With a FileFolderNameMapper each new file is named "F" and its mapper
        /// index minus one in 8 digits, followed by its real extension ("F00000000.txt"), like
        /// ParseFolder's "D00000000" folder codes; the extension is kept so that the file type
        /// list still tells the types.
        /// Runs synchronously and returns a completed task: Parse awaits it on the UI thread while
        /// MainWindow blocks on the result. Returns Updated when anything changed, else Same.
        /// </summary>
        public Task<UpdateStatus> UpdateFiles(bool diff)
        {
            var status = UpdateStatus.Same;
            var now = DateTime.Now;
            var hashMethod = GlobalOptions.Options.HashMethod;
            var readSigner = GlobalOptions.Options.ReadSigner;
            var compareElements = (FileUpdatedElement)(int)GlobalOptions.Options.CompareElements | FileUpdatedElement.Size;
            if (hashMethod != HashMethod.None)
            {
                compareElements |= FileUpdatedElement.Hash;
            }

            var previous = new Dictionary<string, FileItemModel>(StringComparer.Ordinal);
            if (diff)
            {
                foreach (var file in Files)
                {
                    previous[file.FileName] = file;
                }
            }
            var seen = new HashSet<string>(StringComparer.Ordinal);
            long countDelta = 0;
            long sizeDelta = 0;
            long oldErrorCount = ErrorFiles.Count;
            ErrorFiles.Clear();

            foreach (var filedata in DirectoryUtil.EnumerateFilesData(FolderFullName, "*", SearchOption.TopDirectoryOnly))
            {
                seen.Add(filedata.Name);
                string hash = "";
                string signer = null;
                string error = filedata.Error;
                if (error == null && hashMethod != HashMethod.None)
                {
                    try
                    {
                        hash = ComputeHash(filedata.FullName, hashMethod);
                    }
                    catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                    {
                        error = ex.Message;
                    }
                }
                // A file that cannot be read goes to ErrorFiles; a row it already has in Files is
                // left as it was.
                if (error != null)
                {
                    var errorFile = new FileErrorItemModel();
                    SetFileData(errorFile, filedata, now);
                    errorFile.ErrorDescription = error;
                    ErrorFiles.Add(errorFile);
                    continue;
                }
                if (readSigner)
                {
                    signer = ReadSigner(filedata.FullName);
                }

                FileItemModel item;
                if (!previous.TryGetValue(filedata.Name, out item))
                {
                    item = new FileItemModel();
                    SetFileData(item, filedata, now);
                    item.HashArgorithm = hashMethod;
                    item.HashValue = hash;
                    item.Signer = signer;
                    if (diff)
                    {
                        item.UpdateStatus = UpdateStatus.Added;
                        status = UpdateStatus.Updated;
                    }
                    Files.Add(item);
                    AddToGroups(item);
                    countDelta++;
                    sizeDelta += item.FileSize;
                }
                else if (item.UpdateStatus.HasFlag(UpdateStatus.Deleted))
                {
                    // Gone at an earlier rescan and back now.
                    SetFileData(item, filedata, now);
                    item.HashArgorithm = hashMethod;
                    item.HashValue = hash;
                    item.Signer = signer;
                    item.UpdatedElements = FileUpdatedElement.None;
                    item.UpdateStatus = UpdateStatus.Added;
                    status = UpdateStatus.Updated;
                    AddToGroups(item);
                    countDelta++;
                    sizeDelta += item.FileSize;
                }
                else
                {
                    var elements = FileItemModel.CompareFileElements(filedata, item) & compareElements;
                    if (hashMethod != HashMethod.None && item.HashArgorithm == hashMethod
                        && !string.Equals(item.HashValue, hash, StringComparison.Ordinal))
                    {
                        elements |= FileUpdatedElement.Hash;
                    }
                    if (elements != FileUpdatedElement.None)
                    {
                        RemoveFromGroups(item);
                        sizeDelta -= item.FileSize;
                        SetFileData(item, filedata, now);
                        sizeDelta += item.FileSize;
                        AddToGroups(item);
                        item.UpdatedElements = elements;
                        item.UpdateStatus = UpdateStatus.Updated;
                        status = UpdateStatus.Updated;
                    }
                    else
                    {
                        item.UpdatedElements = FileUpdatedElement.None;
                        item.UpdateStatus = UpdateStatus.Same;
                    }
                    if (hashMethod != HashMethod.None)
                    {
                        item.HashArgorithm = hashMethod;
                        item.HashValue = hash;
                    }
                    if (readSigner)
                    {
                        item.Signer = signer;
                    }
                }
            }

            foreach (var item in previous.Values)
            {
                if (!seen.Contains(item.FileName) && !item.UpdateStatus.HasFlag(UpdateStatus.Deleted))
                {
                    item.UpdatedElements = FileUpdatedElement.None;
                    item.UpdateStatus = UpdateStatus.Deleted;
                    status = UpdateStatus.Updated;
                    RemoveFromGroups(item);
                    countDelta--;
                    sizeDelta -= item.FileSize;
                }
            }

            SizeInFolder += sizeDelta;
            AddFileTotals(countDelta, sizeDelta, ErrorFiles.Count - oldErrorCount);
            return Task.FromResult(status);
        }

        /// <summary>
        /// Copies what the listing tells of a file; a new file's name is anonymised here.
        /// </summary>
        private void SetFileData(FileItemModel item, FileData filedata, DateTime now)
        {
            if (item.FileName == null)
            {
                if (FileFolderNameMapper != null)
                {
                    var fidx = FileFolderNameMapper.GetFileNameIndex(filedata.Name);
                    item.FileName = string.Format("F{0:D8}", fidx - 1) + Path.GetExtension(filedata.Name);
                }
                else
                {
                    item.FileName = filedata.Name;
                }
            }
            item.Folder = this;
            item.Date = now;
            item.FileSize = filedata.Length;
            item.Attributes = filedata.Attributes;
            item.CreationTime = filedata.CreationTime;
            item.LastAccessTime = filedata.LastAccessTime;
            item.LastWriteTime = filedata.LastWriteTime;
        }

        private void AddToGroups(FileItemModel item)
        {
            var creation = item.CreationTime.Value.Date;
            if (!FilesByCreation.TryGetValue(creation, out var creationRow))
            {
                creationRow = new FileListByCreationDateModel() { CreationTime = creation };
                FilesByCreation.Add(creation, creationRow);
            }
            creationRow.AddFileTypeCountAndSize(1, item.FileSize);

            var lastAccess = item.LastAccessTime.Value.Date;
            if (!FilesByLastAccess.TryGetValue(lastAccess, out var lastAccessRow))
            {
                lastAccessRow = new FileListByLastAccessDateModel() { LastAccessTime = lastAccess };
                FilesByLastAccess.Add(lastAccess, lastAccessRow);
            }
            lastAccessRow.AddFileTypeCountAndSize(1, item.FileSize);

            var lastWrite = item.LastWriteTime.Value.Date;
            if (!FilesByLastWrite.TryGetValue(lastWrite, out var lastWriteRow))
            {
                lastWriteRow = new FileListByLastWriteDateModel() { LastWriteTime = lastWrite };
                FilesByLastWrite.Add(lastWrite, lastWriteRow);
            }
            lastWriteRow.AddFileTypeCountAndSize(1, item.FileSize);

            var extension = Path.GetExtension(item.FileName).ToLowerInvariant();
            if (!FileTypeList.TryGetValue(extension, out var typeRow))
            {
                typeRow = new FileListByTypeModel() { Extension = extension, ApplicationName = FileExtensions.GetApplicationName(extension) };
                FileTypeList.Add(extension, typeRow);
            }
            typeRow.AddFileTypeCountAndSize(1, item.FileSize);
        }

        /// <summary>
        /// Takes a file off its group rows; a row left with no file is dropped.
        /// </summary>
        private void RemoveFromGroups(FileItemModel item)
        {
            var creation = item.CreationTime.Value.Date;
            if (FilesByCreation.TryGetValue(creation, out var creationRow))
            {
                creationRow.RemoveFileTypeCountAndSize(1, item.FileSize);
                if (creationRow.FileCount == 0)
                {
                    FilesByCreation.Remove(creation);
                }
            }

            var lastAccess = item.LastAccessTime.Value.Date;
            if (FilesByLastAccess.TryGetValue(lastAccess, out var lastAccessRow))
            {
                lastAccessRow.RemoveFileTypeCountAndSize(1, item.FileSize);
                if (lastAccessRow.FileCount == 0)
                {
                    FilesByLastAccess.Remove(lastAccess);
                }
            }

            var lastWrite = item.LastWriteTime.Value.Date;
            if (FilesByLastWrite.TryGetValue(lastWrite, out var lastWriteRow))
            {
                lastWriteRow.RemoveFileTypeCountAndSize(1, item.FileSize);
                if (lastWriteRow.FileCount == 0)
                {
                    FilesByLastWrite.Remove(lastWrite);
                }
            }

            var extension = Path.GetExtension(item.FileName).ToLowerInvariant();
            if (FileTypeList.TryGetValue(extension, out var typeRow))
            {
                typeRow.RemoveFileTypeCountAndSize(1, item.FileSize);
                if (typeRow.FileCount == 0)
                {
                    FileTypeList.Remove(extension);
                }
            }
        }

        /// <summary>
        /// The file's hash as upper-case hex.
        /// </summary>
        private static string ComputeHash(string path, HashMethod method)
        {
            HashAlgorithm algorithm;
            switch (method)
            {
                case HashMethod.MD5:
                    algorithm = MD5.Create();
                    break;
                case HashMethod.SHA1:
                    algorithm = SHA1.Create();
                    break;
                default:
                    algorithm = SHA256.Create();
                    break;
            }
            using (algorithm)
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            {
                return BitConverter.ToString(algorithm.ComputeHash(stream)).Replace("-", "");
            }
        }

        /// <summary>
        /// The subject of the Authenticode certificate the file is signed with; null when it is
        /// not signed or the signature cannot be read.
        /// </summary>
        private static string ReadSigner(string path)
        {
            try
            {
                return X509Certificate.CreateFromSignedFile(path).Subject;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Numbers the tree under node, node first, then its files, error files and group rows,
        /// then each subfolder. Each kind of row takes the next value of its counter; ParentID
        /// and FolderID point at the folder, and a root gets ParentID 0. The counters carry on
        /// from one call to the next, so several roots get distinct IDs.
        /// </summary>
        public static void NumberingIDs(FolderNode node, ref long folder, ref long file, ref long errorFile, ref long creation, ref long lastAccess, ref long lastWrite, ref long fileType)
        {
            node.ID = folder++;
            node.ParentID = node.Parent == null ? 0 : node.Parent.ID;
            foreach (var item in node.Files)
            {
                item.ID = file++;
                item.FolderID = node.ID;
            }
            foreach (var item in node.ErrorFiles)
            {
                item.ID = errorFile++;
                item.FolderID = node.ID;
            }
            foreach (var item in node.FilesByCreation.Values)
            {
                item.ID = creation++;
                item.FolderID = node.ID;
            }
            foreach (var item in node.FilesByLastAccess.Values)
            {
                item.ID = lastAccess++;
                item.FolderID = node.ID;
            }
            foreach (var item in node.FilesByLastWrite.Values)
            {
                item.ID = lastWrite++;
                item.FolderID = node.ID;
            }
            foreach (var item in node.FileTypeList.Values)
            {
                item.ID = fileType++;
                item.FolderID = node.ID;
            }
            foreach (var child in node.Children)
            {
                NumberingIDs(child, ref folder, ref file, ref errorFile, ref creation, ref lastAccess, ref lastWrite, ref fileType);
            }
        }
    }
}
