/*
 * Defines a table record and data grid row holding per-folder, per-extension file statistics. The
 * identity and label setters notify only on a real change, while the two totals notify on every
 * assignment; either way the base class marks the row dirty. Atomic add and remove methods write
 * the count and size fields directly, so several threads can add to one row without losing
 * updates, but those calls notify no binding and leave IsDirty unchanged.
 */
using Shared.Data;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Controls.Extension;

namespace FolderExplorer.Model
{
    /// <summary>
    /// One row per folder and file extension, holding the count and total size of the folder's
    /// files of that type.
    /// </summary>
    [Table(Name = "FileListByTypeModel")]
    public class FileListByTypeModel : Shared.BindableObject
    {
        [Column(Name = "ID", DataType = typeof(int), IsPrimaryKey = true)]
        public long ID { get; set; }

        private long _FolderID;
        [Column(Name = "FolderID", DataType = typeof(int))]
        [Index("FolderID")]
        public long FolderID
        {
            get { return _FolderID; }
            // The equality check stops an assignment of the current value from raising
            // PropertyChanged and from marking the row dirty.
            set
            {
                if (_FolderID != value)
                {
                    _FolderID = value;
                    RaisePropertyChanged("FolderID");
                }
            }
        }

        private string _Extension;
        /// <summary>
        /// The extension with its dot, in lower case (".txt"); "" for files without one.
        /// </summary>
        [DataGridExtension(Header = "{HeaderExtension}", Width = 80)]
        [DisplayName("拡張子")]
        [Column(Name = "Extension", DataType = typeof(string), Length = 256)]
        [Index("Extension")]
        public string Extension
        {
            get { return _Extension; }
            set
            {
                if (_Extension != value)
                {
                    _Extension = value;
                    RaisePropertyChanged("Extension");
                }
            }
        }

        private string _ApplicationName;
        /// <summary>
        /// The file type's name from FileExtensions.GetApplicationName.
        /// </summary>
        [DataGridExtension(Header = "{HeaderApplication}", Width = 250)]
        [DisplayName("アプリケーション")]
        [Column(Name = "ApplicationName", DataType = typeof(string), Length = 512, CanBeNull = true)]
        public string ApplicationName
        {
            get { return _ApplicationName; }
            set
            {
                if (_ApplicationName != value)
                {
                    _ApplicationName = value;
                    RaisePropertyChanged("ApplicationName");
                }
            }
        }

        private long _TotalFileSize;
        [DataGridExtension(Header = "{HeaderTotalFileSize}",
                            Width = 100, Format = "N0")]
        [DisplayName("合計ファイルサイズ")]
        [Column(Name = "TotalFileSize", DataType = typeof(int))]
        public long TotalFileSize
        {
            get { return _TotalFileSize; }
            // There is no equality check here, so assigning the same total still raises
            // PropertyChanged and sets IsDirty.
            set
            {
                _TotalFileSize = value;
                RaisePropertyChanged("TotalFileSize");
            }
        }

        private long _FileCount;
        [DataGridExtension(Header = "{HeaderFileCount}",
                            Width = 100, Format = "N0")]
        [DisplayName("ファイル数")]
        [Column(Name = "FileCount", DataType = typeof(int))]
        public long FileCount
        {
            get { return _FileCount; }
            set
            {
                _FileCount = value;
                RaisePropertyChanged("FileCount");
            }
        }

        public FileListByTypeModel() : base()
        {
            // The base constructor sets nothing, so IsDirty is already false and this assignment
            // raises no event.
            IsDirty = false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void AddFileTypeCountAndSize(long _count, long _size)
        {
            // Each Interlocked.Add is atomic, but the two fields are updated one after the other,
            // so a reader may see the new size with the old count.
            Interlocked.Add(ref _TotalFileSize, _size);
            Interlocked.Add(ref _FileCount, _count);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void RemoveFileTypeCountAndSize(long _count, long _size)
        {
            // The arguments are negated and then added, so removing 3 files of 1200 bytes adds
            // -1200 to the size and -3 to the count.
            Interlocked.Add(ref _TotalFileSize, _size * -1);
            Interlocked.Add(ref _FileCount, _count * -1);
        }
    }
}
