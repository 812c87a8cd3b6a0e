using FolderExplorer.Model;
using Shared.Data;
using Shared.Data.SQLite;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;

namespace FolderExplorer
{
    /// <summary>
    /// Saves the folder trees to a SQLite data file (*.fed) and reads them back: one table per
    /// model, rows keeping the IDs that FolderNode.NumberingIDs gave them, the tree joined by
    /// ParentID (folders) and FolderID (files, error files and group rows). Every collection is
    /// closed again at the end of Save and Open and by Dispose, so the object can be used again.
    /// </summary>
    public class FolderDatabase : Shared.BindableObject, IDisposable
    {
        /// <summary>
        /// Rows written or read between two progress reports.
        /// </summary>
        private const int PageSize = 10000;

        private SQLiteCollection<FolderItemModel> folders;
        private SQLiteCollection<FileItemModel> files;
        private SQLiteCollection<FileErrorItemModel> errorFiles;
        private SQLiteCollection<FileListByCreationDateModel> creationDates;
        private SQLiteCollection<FileListByLastAccessDateModel> lastAccessDates;
        private SQLiteCollection<FileListByLastWriteDateModel> lastWriteDates;
        private SQLiteCollection<FileListByTypeModel> fileTypes;

        /// <summary>
        /// Rows done so far, and the rows of the whole job when reading (TotalCount when saving).
        /// </summary>
        private long doneCount;
        private long jobCount;

        public event EventHandler<FolderEventArgs> StatusEvent;
        public event EventHandler<FolderEventArgs> StartedEvent;
        public event EventHandler<FolderEventArgs> CompletedEvent;

        /// <summary>
        /// The rows a save is expected to write; the base of Progress while saving.
        /// </summary>
        public long TotalCount { get; set; }

        private double _Progress;
        /// <summary>
        /// Percent done, 0 to 100.
        /// </summary>
        public double Progress
        {
            get { return _Progress; }
            set
            {
                if (_Progress != value)
                {
                    _Progress = value;
                    RaisePropertyChanged("Progress");
                }
            }
        }

        private bool _IsLoading;
        public bool IsLoading
        {
            get { return _IsLoading; }
            set
            {
                if (_IsLoading != value)
                {
                    _IsLoading = value;
                    RaisePropertyChanged("IsLoading");
                }
            }
        }

        private bool _IsSaving;
        public bool IsSaving
        {
            get { return _IsSaving; }
            set
            {
                if (_IsSaving != value)
                {
                    _IsSaving = value;
                    RaisePropertyChanged("IsSaving");
                }
            }
        }

        /// <summary>
        /// After Open, the next free ID of each table (its largest ID plus one, 1 when empty).
        /// </summary>
        public long FolderIndex { get; set; } = 1;
        public long FileIndex { get; set; } = 1;
        public long ErrorFileIndex { get; set; } = 1;
        public long CreationDateIndex { get; set; } = 1;
        public long LastAccessDateIndex { get; set; } = 1;
        public long LastWriteDateIndex { get; set; } = 1;
        public long FileTypeIndex { get; set; } = 1;

        /// <summary>
        /// Writes the trees to file, replacing a file that exists. The rows are copies, so the
        /// nodes shown stay unbound from the collections. Returns true once all is written.
        /// </summary>
        public bool Save(string file, ThreadSafeObservableCollection<FolderNode> roots)
        {
            bool result = false;
            IsSaving = true;
            Progress = 0;
            StartedEvent?.Invoke(this, new FolderEventArgs());
            StatusEvent?.Invoke(this, new FolderEventArgs(Properties.Resources.LogSaveToFile));
            try
            {
                // A pooled connection keeps the old file open, so it cannot be deleted.
                Dispose();
                SQLiteConnection.ClearAllPools();
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
                CreateCollections();
                OpenTable(folders, file, true);
                OpenTable(files, file, true);
                OpenTable(errorFiles, file, true);
                OpenTable(creationDates, file, true);
                OpenTable(lastAccessDates, file, true);
                OpenTable(lastWriteDates, file, true);
                OpenTable(fileTypes, file, true);
                folders.CreateTable();
                files.CreateTable();
                errorFiles.CreateTable();
                creationDates.CreateTable();
                lastAccessDates.CreateTable();
                lastWriteDates.CreateTable();
                fileTypes.CreateTable();

                doneCount = 0;
                jobCount = TotalCount;
                var rows = new SaveRows();
                foreach (FolderNode root in roots)
                {
                    SaveNode(root, rows);
                }
                WriteRows(folders, rows.Folders, true);
                WriteRows(files, rows.Files, true);
                WriteRows(errorFiles, rows.ErrorFiles, true);
                WriteRows(creationDates, rows.CreationDates, true);
                WriteRows(lastAccessDates, rows.LastAccessDates, true);
                WriteRows(lastWriteDates, rows.LastWriteDates, true);
                WriteRows(fileTypes, rows.FileTypes, true);
                Progress = 100;
                StatusEvent?.Invoke(this, new FolderEventArgs(Properties.Resources.LogCompleteToSave));
                result = true;
            }
            catch (Exception ex)
            {
                Shared.Logging.WriteException(ex);
                StatusEvent?.Invoke(this, new FolderEventArgs(ex.Message));
            }
            finally
            {
                Dispose();
                IsSaving = false;
            }
            CompletedEvent?.Invoke(this, new FolderEventArgs());
            return result;
        }

        /// <summary>
        /// Reads the trees of file and adds their roots to roots. Returns false, adding nothing,
        /// when the file is not such data (no folder table, or not SQLite at all).
        /// </summary>
        public bool Open(string file, ThreadSafeObservableCollection<FolderNode> roots)
        {
            bool result = false;
            IsLoading = true;
            Progress = 0;
            FolderIndex = FileIndex = ErrorFileIndex = CreationDateIndex = LastAccessDateIndex = LastWriteDateIndex = FileTypeIndex = 1;
            StartedEvent?.Invoke(this, new FolderEventArgs());
            StatusEvent?.Invoke(this, new FolderEventArgs(Properties.Resources.LogStartLoading));
            try
            {
                Dispose();
                CreateCollections();
                if (OpenTable(folders, file))
                {
                    // A table that is missing is read as empty.
                    OpenTable(files, file);
                    OpenTable(errorFiles, file);
                    OpenTable(creationDates, file);
                    OpenTable(lastAccessDates, file);
                    OpenTable(lastWriteDates, file);
                    OpenTable(fileTypes, file);
                    doneCount = 0;
                    jobCount = folders.Count + files.Count + errorFiles.Count + creationDates.Count
                        + lastAccessDates.Count + lastWriteDates.Count + fileTypes.Count;

                    var nodes = new SortedList<long, FolderNode>();
                    StatusEvent?.Invoke(this, new FolderEventArgs(Properties.Resources.LogLoadFolders));
                    long folderIndex = ReadRows(folders, row => row.ID, row =>
                    {
                        var node = new FolderNode(null);
                        CopyColumns(typeof(FolderItemModel), row, node);
                        nodes.Add(node.ID, node);
                    });
                    var loadedRoots = new List<FolderNode>();
                    foreach (FolderNode node in nodes.Values)
                    {
                        if (nodes.TryGetValue(node.ParentID, out FolderNode parent))
                        {
                            node.Parent = parent;
                            parent.Children.Add(node);
                        }
                        else
                        {
                            loadedRoots.Add(node);
                        }
                    }
                    StatusEvent?.Invoke(this, new FolderEventArgs(Properties.Resources.LogLoadFiles));
                    long fileIndex = ReadRows(files, row => row.ID, row =>
                    {
                        var node = nodes[row.FolderID];
                        row.Folder = node;
                        node.Files.Add(row);
                    });
                    StatusEvent?.Invoke(this, new FolderEventArgs(Properties.Resources.LogLoadErrorFileData));
                    long errorFileIndex = ReadRows(errorFiles, row => row.ID, row =>
                    {
                        var node = nodes[row.FolderID];
                        row.Folder = node;
                        node.ErrorFiles.Add(row);
                    });
                    StatusEvent?.Invoke(this, new FolderEventArgs(Properties.Resources.LogLoadCreationData));
                    long creationDateIndex = ReadRows(creationDates, row => row.ID,
                        row => nodes[row.FolderID].FilesByCreation.Add(row.CreationTime.Value, row));
                    StatusEvent?.Invoke(this, new FolderEventArgs(Properties.Resources.LogLoadLastAccessData));
                    long lastAccessDateIndex = ReadRows(lastAccessDates, row => row.ID,
                        row => nodes[row.FolderID].FilesByLastAccess.Add(row.LastAccessTime.Value, row));
                    StatusEvent?.Invoke(this, new FolderEventArgs(Properties.Resources.LogLoadLastWriteData));
                    long lastWriteDateIndex = ReadRows(lastWriteDates, row => row.ID,
                        row => nodes[row.FolderID].FilesByLastWrite.Add(row.LastWriteTime.Value, row));
                    StatusEvent?.Invoke(this, new FolderEventArgs(Properties.Resources.LogLoadFileTypeData));
                    long fileTypeIndex = ReadRows(fileTypes, row => row.ID,
                        row => nodes[row.FolderID].FileTypeList.Add(row.Extension, row));

                    // The roots are handed over only once the whole file has been read.
                    foreach (FolderNode root in loadedRoots)
                    {
                        roots.Add(root);
                    }
                    FolderIndex = folderIndex;
                    FileIndex = fileIndex;
                    ErrorFileIndex = errorFileIndex;
                    CreationDateIndex = creationDateIndex;
                    LastAccessDateIndex = lastAccessDateIndex;
                    LastWriteDateIndex = lastWriteDateIndex;
                    FileTypeIndex = fileTypeIndex;
                    Progress = 100;
                    StatusEvent?.Invoke(this, new FolderEventArgs(Properties.Resources.LogCompleteLoadingData));
                    result = true;
                }
            }
            catch (Exception ex)
            {
                Shared.Logging.WriteException(ex);
            }
            finally
            {
                Dispose();
                // The pool would otherwise keep a file that failed to open in use.
                if (!result)
                {
                    SQLiteConnection.ClearAllPools();
                }
                IsLoading = false;
            }
            CompletedEvent?.Invoke(this, new FolderEventArgs());
            return result;
        }

        /// <summary>
        /// Closes the collections; the last one closed on a file closes its connection.
        /// </summary>
        public void Dispose()
        {
            folders?.Dispose();
            files?.Dispose();
            errorFiles?.Dispose();
            creationDates?.Dispose();
            lastAccessDates?.Dispose();
            lastWriteDates?.Dispose();
            fileTypes?.Dispose();
            folders = null;
            files = null;
            errorFiles = null;
            creationDates = null;
            lastAccessDates = null;
            lastWriteDates = null;
            fileTypes = null;
        }

        private void CreateCollections()
        {
            folders = new SQLiteCollection<FolderItemModel>();
            files = new SQLiteCollection<FileItemModel>();
            errorFiles = new SQLiteCollection<FileErrorItemModel>();
            creationDates = new SQLiteCollection<FileListByCreationDateModel>();
            lastAccessDates = new SQLiteCollection<FileListByLastAccessDateModel>();
            lastWriteDates = new SQLiteCollection<FileListByLastWriteDateModel>();
            fileTypes = new SQLiteCollection<FileListByTypeModel>();
        }

        /// <summary>
        /// Opens the collection's table (only the connection, for a save); false when the file has
        /// no such table. When the file cannot be opened at all, the connection the collection
        /// made is closed here, as the collection's Dispose only closes connections that it had
        /// registered.
        /// </summary>
        private static bool OpenTable<T>(SQLiteCollection<T> collection, string file, bool connectionOnly = false)
        {
            try
            {
                return collection.OpenDatabase(file, connectionOnly);
            }
            catch (Exception)
            {
                if (collection.Connection != null && !ConnectionItem.ConnectionList.Exists(n => n.Connection == collection.Connection))
                {
                    collection.Connection.Dispose();
                    collection.Connection = null;
                }
                throw;
            }
        }

        /// <summary>
        /// Collects copies of the rows of node and of its subtree, writing a table's rows out
        /// whenever PageSize of them are waiting.
        /// </summary>
        private void SaveNode(FolderNode node, SaveRows rows)
        {
            rows.Folders.Add(CopyRow<FolderItemModel>(node));
            foreach (FileItemModel file in node.Files)
            {
                rows.Files.Add(CopyRow<FileItemModel>(file));
            }
            foreach (FileErrorItemModel file in node.ErrorFiles)
            {
                rows.ErrorFiles.Add(CopyRow<FileErrorItemModel>(file));
            }
            foreach (FileListByCreationDateModel row in node.FilesByCreation.Values)
            {
                rows.CreationDates.Add(CopyRow<FileListByCreationDateModel>(row));
            }
            foreach (FileListByLastAccessDateModel row in node.FilesByLastAccess.Values)
            {
                rows.LastAccessDates.Add(CopyRow<FileListByLastAccessDateModel>(row));
            }
            foreach (FileListByLastWriteDateModel row in node.FilesByLastWrite.Values)
            {
                rows.LastWriteDates.Add(CopyRow<FileListByLastWriteDateModel>(row));
            }
            foreach (FileListByTypeModel row in node.FileTypeList.Values)
            {
                rows.FileTypes.Add(CopyRow<FileListByTypeModel>(row));
            }
            WriteRows(folders, rows.Folders, false);
            WriteRows(files, rows.Files, false);
            WriteRows(errorFiles, rows.ErrorFiles, false);
            WriteRows(creationDates, rows.CreationDates, false);
            WriteRows(lastAccessDates, rows.LastAccessDates, false);
            WriteRows(lastWriteDates, rows.LastWriteDates, false);
            WriteRows(fileTypes, rows.FileTypes, false);
            foreach (FolderNode child in node.Children)
            {
                SaveNode(child, rows);
            }
        }

        /// <summary>
        /// Writes the waiting rows (all of them when last is set, else once PageSize wait).
        /// </summary>
        private void WriteRows<T>(SQLiteCollection<T> collection, List<T> rows, bool last)
        {
            if (rows.Count == 0 || (!last && rows.Count < PageSize))
            {
                return;
            }
            collection.AddRange(rows);
            AddProgress(rows.Count);
            rows.Clear();
        }

        /// <summary>
        /// Reads every row of the table in ID order, page by page, and returns the next free ID.
        /// An empty (or missing) table is not queried.
        /// </summary>
        private long ReadRows<T>(SQLiteCollection<T> collection, Func<T, long> getID, Action<T> add)
        {
            long next = 1;
            if (collection.Count == 0)
            {
                return next;
            }
            var rows = new List<T>();
            // CopyTo reads the rows whose ID is at least next.
            while (collection.CopyTo(rows, (int)next, PageSize) > 0)
            {
                foreach (T row in rows)
                {
                    add(row);
                    next = Math.Max(next, getID(row) + 1);
                }
                AddProgress(rows.Count);
                rows.Clear();
            }
            return next;
        }

        private void AddProgress(long count)
        {
            doneCount += count;
            Progress = Math.Min(100, doneCount * 100.0 / jobCount);
        }

        /// <summary>
        /// A new T with the stored columns of source (which may be of a derived type).
        /// </summary>
        private static T CopyRow<T>(T source) where T : new()
        {
            T row = new T();
            CopyColumns(typeof(T), source, row);
            return row;
        }

        private static void CopyColumns(Type type, object source, object target)
        {
            foreach (ColumnSchema column in SqlHelper.GetSchema(type).Columns)
            {
                column.Property.SetValue(target, column.Property.GetValue(source));
            }
        }

        /// <summary>
        /// Copies waiting to be written, one list per table.
        /// </summary>
        private class SaveRows
        {
            public List<FolderItemModel> Folders = new List<FolderItemModel>();
            public List<FileItemModel> Files = new List<FileItemModel>();
            public List<FileErrorItemModel> ErrorFiles = new List<FileErrorItemModel>();
            public List<FileListByCreationDateModel> CreationDates = new List<FileListByCreationDateModel>();
            public List<FileListByLastAccessDateModel> LastAccessDates = new List<FileListByLastAccessDateModel>();
            public List<FileListByLastWriteDateModel> LastWriteDates = new List<FileListByLastWriteDateModel>();
            public List<FileListByTypeModel> FileTypes = new List<FileListByTypeModel>();
        }
    }
}
