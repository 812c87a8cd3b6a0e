/*
 * Keeps a per-folder, per-last-access-date aggregate of file count and total size for the table
 * named FileListByLastAccessDateModel. The totals are changed either through their setters, which
 * always notify, or through the Add and Remove methods. Those methods apply atomic Interlocked
 * additions directly to the backing fields without raising PropertyChanged, which allows
 * concurrent accumulation into one row. Views bound to the totals therefore refresh only when a
 * setter is called or another notification is raised.
 */
using Shared.Data;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Controls.Extension;

namespace FolderExplorer.Model
{
    [Table(Name = "FileListByLastAccessDateModel")]
    public class FileListByLastAccessDateModel : Shared.BindableObject
    {
        [Column(Name = "ID", DataType = typeof(int), IsPrimaryKey = true)]
        public long ID { get; set; }

        private long _FolderID;
        [Column(Name = "FolderID", DataType = typeof(int))]
        [Index("FolderID")]
        public long FolderID
        {
            get { return _FolderID; }
            set
            {
                if (_FolderID != value)
                {
                    _FolderID = value;
                    RaisePropertyChanged("FolderID");
                }
            }
        }

        private DateTime? _LastAccessTime = null;

        /// <summary>
        /// The grid shows only the date, as the row aggregates files by last-access day.
        /// </summary>
        [DataGridExtension(Header = "{HeaderLastAccess}",
                            Width = 110, Format = "yyyy/MM/dd")]
        [DisplayName("最終アクセス日時")]
        [Description("最終アクセス日時")]
        [Column(Name = "LastAccessTime", DataType = typeof(string), Length = 32)]
        public DateTime? LastAccessTime
        {
            get { return _LastAccessTime; }
            set
            {
                if (_LastAccessTime != value)
                {
                    _LastAccessTime = value;
                    RaisePropertyChanged("LastAccessTime");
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
            // There is no equality guard here, so every assignment raises TotalFileSize, even with
            // an unchanged value.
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
            // Every assignment raises FileCount, whether or not the value changed.
            set
            {
                _FileCount = value;
                RaisePropertyChanged("FileCount");
            }
        }

        public FileListByLastAccessDateModel() : base()
        {
            // The inherited IsDirty flag is reset, so a new aggregate row starts clean.
            IsDirty = false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void AddFileTypeCountAndSize(long _count, long _size)
        {
            // Each field is updated atomically on its own, not as a pair. A concurrent reader may
            // briefly see the size already added while the count is not yet.
            Interlocked.Add(ref _TotalFileSize, _size);
            Interlocked.Add(ref _FileCount, _count);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void RemoveFileTypeCountAndSize(long _count, long _size)
        {
            // Removal adds the negated amounts. For example, totals 4 and 10000 minus count 2 and
            // size 3000 become 2 and 7000. There is no check against going negative.
            Interlocked.Add(ref _TotalFileSize, _size * -1);
            Interlocked.Add(ref _FileCount, _count * -1);
        }

    }
}
