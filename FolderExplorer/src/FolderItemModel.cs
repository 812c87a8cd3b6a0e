/*
 * A bindable row model for the folder table. Attributes on each property map it to a stored column
 * (Column, Index) and to a grid column (DataGridExtension). UpdateStatusName and AttributesName
 * are computed from fields and have no column, so the setters of UpdateStatus and Attributes also
 * raise their change. FolderDatabase copies the Column-marked properties through SqlHelper's
 * schema, which is why FolderNode can be saved and read back as this type.
 */
using FolderExplorer.Model;
using Shared.Data;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Controls.Extension;

namespace FolderExplorer
{
    /// <summary>
    /// One row of the FolderList table: a scanned folder with its own size, the totals of the
    /// files and folders under it, and its change status against the previous scan. ParentID 0
    /// marks a root. No member has a WPF type, so the status is shown as text.
    /// </summary>
    [Table(Name = "FolderList")]
    public class FolderItemModel : Shared.BindableObject
    {
        /// <summary>
        /// FolderNode.NumberingIDs sets this before a save. FolderDatabase.Open keys its node list
        /// by it, and ReadRows takes its largest value plus one as the next free folder ID.
        /// </summary>
        [DataGridExtension(Header = "{HeaderID}", Width = 50)]
        [DisplayName("ID")]
        [Column(Name = "ID", DataType = typeof(int), IsPrimaryKey = true)]
        public long ID { get; set; }

        private long _ParentID;
        /// <summary>
        /// Open looks up ParentID among the IDs it has read. Numbering starts at 1, so ParentID 0
        /// never matches and the node becomes a root. So does a ParentID that names no row in the
        /// file.
        /// </summary>
        [Column(Name = "ParentID", DataType = typeof(int))]
        [Index("ParentID")]
        public long ParentID
        {
            get { return _ParentID; }
            set
            {
                // The equality check means assigning the same value raises no change.
                if (_ParentID != value)
                {
                    _ParentID = value;
                    RaisePropertyChanged("ParentID");
                }
            }
        }

        private UpdateStatus _updatestatus;
        [DisplayName("ステータス")]
        [Description("ステータス")]
        [Column(Name = "UpdateStatus", DataType = typeof(int))]
        [Index("UpdateStatus")]
        public UpdateStatus UpdateStatus
        {
            get { return _updatestatus; }
            set
            {
                // UpdateStatusName has no storage, so its change is raised here for a bound grid
                // to refetch the text.
                if (_updatestatus != value)
                {
                    _updatestatus = value;
                    RaisePropertyChanged("UpdateStatus");
                    RaisePropertyChanged("UpdateStatusName");
                }
            }
        }

        /// <summary>
        /// The status as text, in the order and with the labels of FileItemModel.StatusTooltip:
        /// Deleted, Updated, Added joined by ":", StatusNA when unchanged.
        /// </summary>
        [DataGridExtension(Header = "{HeaderStar}", Width = 60)]
        public string UpdateStatusName
        {
            get
            {
                // For example, Deleted and Added set gives StatusDeleted + ":" + StatusAdded.
                // Updated alone gives just StatusUpdated.
                string name = "";
                if (_updatestatus.HasFlag(UpdateStatus.Deleted))
                {
                    name += Properties.Resources.StatusDeleted;
                }
                if (_updatestatus.HasFlag(UpdateStatus.Updated))
                {
                    // A colon goes in only after an earlier label, so the text never starts with a
                    // separator.
                    if (name.Length > 0)
                    {
                        name += ":";
                    }
                    name += Properties.Resources.StatusUpdated;
                }
                if (_updatestatus.HasFlag(UpdateStatus.Added))
                {
                    if (name.Length > 0)
                    {
                        name += ":";
                    }
                    name += Properties.Resources.StatusAdded;
                }
                if (name.Length == 0)
                {
                    name = Properties.Resources.StatusNA;
                }
                return name;
            }
        }

        /// <summary>
        /// Kept as a nullable DateTime but stored in a 32-character text column. The grid shows it
        /// to the second.
        /// </summary>
        private DateTime? _Date = null;
        [DataGridExtension(Header = "{HeaderGetDate}",
                            Width = 120, Format = "yyyy/MM/dd HH:mm:ss")]
        [DisplayName("取得日付")]
        [Description("取得した日時")]
        [Column(Name = "Date", DataType = typeof(string), Length = 32)]
        [Index("Date")]
        public DateTime? Date
        {
            get { return _Date; }
            set
            {
                if (_Date != value)
                {
                    _Date = value;
                    RaisePropertyChanged("Date");
                }
            }
        }

        /// <summary>
        /// FolderName is the indexed, shorter name column. The full path below is what
        /// FolderNode.UpdateFiles lists files from.
        /// </summary>
        private string _FolderName;
        [DataGridExtension(Header = "{HeaderFolder}", Width = 300)]
        [DisplayName("フォルダー名")]
        [Column(Name = "FolderName", DataType = typeof(string), Length = 512)]
        [Index("FolderName")]
        public string FolderName
        {
            get { return _FolderName; }
            set
            {
                if (_FolderName != value)
                {
                    _FolderName = value;
                    RaisePropertyChanged("FolderName");
                }
            }
        }

        private string _FolderFullName;
        [DisplayName("フォルダーパス")]
        [Column(Name = "FolderFullName", DataType = typeof(string), Length = 1024)]
        public string FolderFullName
        {
            get { return _FolderFullName; }
            set
            {
                if (_FolderFullName != value)
                {
                    _FolderFullName = value;
                    RaisePropertyChanged("FolderFullName");
                }
            }
        }

        /// <summary>
        /// Total size of the folder's own files.
        /// </summary>
        protected long _SizeInFolder;
        /// <summary>
        /// Unlike the setters above, this and the total setters below raise their change on every
        /// set, equal value or not. FolderNode.UpdateFiles changes SizeInFolder through this setter
        /// (SizeInFolder += sizeDelta).
        /// </summary>
        [DataGridExtension(Header = "{HeaderSize}", Width = 100, Format = "N0")]
        [DisplayName("サイズ")]
        [Column(Name = "SizeInFolder", DataType = typeof(int))]
        public long SizeInFolder
        {
            get { return _SizeInFolder; }
            set
            {
                _SizeInFolder = value;
                RaisePropertyChanged("SizeInFolder");
            }
        }

        /// <summary>
        /// Total size of the files in the folder and under it. The totals are protected fields so
        /// that FolderNode can add to them with Interlocked from several scan threads.
        /// </summary>
        protected long _FolderSize;
        /// <summary>
        /// FolderNode.AddFileTotals adds to _FolderSize with Interlocked on the field, which raises
        /// no change. It is the base of SizeRatio: a child of 100 under a parent of 400 shows 25.
        /// </summary>
        [DataGridExtension(Header = "{HeaderFolderSize}", Width = 100, Format = "N0")]
        [DisplayName("フォルダーサイズ")]
        [Column(Name = "FolderSize", DataType = typeof(int))]
        public long FolderSize
        {
            get { return _FolderSize; }
            set
            {
                _FolderSize = value;
                RaisePropertyChanged("FolderSize");
            }
        }

        /// <summary>
        /// Files marked Deleted stay in Files but are subtracted here by UpdateFiles. So this can
        /// be smaller than the number of rows in Files. FileCountRatio divides a node's count by
        /// its parent's.
        /// </summary>
        protected long _FolderFileCount;
        [DataGridExtension(Header = "{HeaderTotalFileCountUnderFolder}", Width = 80, Format = "N0")]
        [DisplayName("フォルダー内ファイル総数")]
        [Column(Name = "FolderFileCount", DataType = typeof(int))]
        public long FolderFileCount
        {
            get { return _FolderFileCount; }
            set
            {
                _FolderFileCount = value;
                RaisePropertyChanged("FolderFileCount");
            }
        }

        /// <summary>
        /// Changed only through FolderNode.AddFolderFolderCount, which adds the same count to this
        /// folder and to each ancestor.
        /// </summary>
        protected long _FolderFolderCount;
        [DataGridExtension(Header = "{HeaderTotalFolderCountUnderFolder}", Width = 80, Format = "N0")]
        [DisplayName("フォルダー内フォルダ総数")]
        [Column(Name = "FolderFolderCount", DataType = typeof(int))]
        public long FolderFolderCount
        {
            get { return _FolderFolderCount; }
            set
            {
                _FolderFolderCount = value;
                RaisePropertyChanged("FolderFolderCount");
            }
        }

        /// <summary>
        /// Error files in the folder and under it.
        /// </summary>
        protected long _ErrorFileCount;
        /// <summary>
        /// UpdateFiles rebuilds ErrorFiles and then adds the change in its count here and to each
        /// ancestor. For example, 3 error files before and 1 after adds -2 all the way up.
        /// </summary>
        [DataGridExtension(Header = "{HeaderErrorFileCount}", Width = 80, Format = "N0")]
        [DisplayName("エラーファイル数")]
        [Column(Name = "ErrorFileCount", DataType = typeof(int))]
        public long ErrorFileCount
        {
            get { return _ErrorFileCount; }
            set
            {
                _ErrorFileCount = value;
                RaisePropertyChanged("ErrorFileCount");
            }
        }

        /// <summary>
        /// The three file times are stored as text like Date. FolderNode groups files by the date
        /// part of each of them.
        /// </summary>
        private DateTime? _CreationTime = null;
        [DataGridExtension(Header = "{HeaderCreationDateTime}",
                            Width = 120, Format = "yyyy/MM/dd HH:mm:ss")]
        [DisplayName("作成日時")]
        [Description("作成日時")]
        [Column(Name = "CreationTime", DataType = typeof(string), Length = 32)]
        public DateTime? CreationTime
        {
            get { return _CreationTime; }
            set
            {
                if (_CreationTime != value)
                {
                    _CreationTime = value;
                    RaisePropertyChanged("CreationTime");
                }
            }
        }

        private DateTime? _LastWriteTime = null;
        [DataGridExtension(Header = "{HeaderLastUpdate}",
                            Width = 120, Format = "yyyy/MM/dd HH:mm:ss")]
        [DisplayName("更新日時")]
        [Description("更新日時")]
        [Column(Name = "LastWriteTime", DataType = typeof(string), Length = 32)]
        public DateTime? LastWriteTime
        {
            get { return _LastWriteTime; }
            set
            {
                if (_LastWriteTime != value)
                {
                    _LastWriteTime = value;
                    RaisePropertyChanged("LastWriteTime");
                }
            }
        }

        private DateTime? _LastAccessTime = null;
        [DataGridExtension(Header = "{HeaderLastAccess}",
                            Width = 120, Format = "yyyy/MM/dd HH:mm:ss")]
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

        /// <summary>
        /// new FileAttributes() has no flag set, so AttributesName is "" until a value is assigned.
        /// </summary>
        protected FileAttributes _Attributes = new FileAttributes();
        [Column(Name = "Attributes", DataType = typeof(int))]
        public FileAttributes Attributes
        {
            get { return _Attributes; }
            set
            {
                if (_Attributes != value)
                {
                    _Attributes = value;
                    RaisePropertyChanged("Attributes");
                    RaisePropertyChanged("AttributesName");
                }
            }
        }

        /// <summary>
        /// One letter for each flag, in the order of FileItemModel.AttributesName. Directory has
        /// no letter, so a plain folder shows "".
        /// </summary>
        [DataGridExtension(Header = "{HeaderAttributes}", Width = 60)]
        [DisplayName("フォルダー属性")]
        [Description("フォルダー属性")]
        public string AttributesName
        {
            get
            {
                // The letter order is fixed by these checks, not by the flag values. For example,
                // Hidden|ReadOnly|Archive gives "ARH".
                string _attrnames = "";
                if (_Attributes.HasFlag(FileAttributes.Archive))
                    _attrnames += "A";
                if (_Attributes.HasFlag(FileAttributes.ReadOnly))
                    _attrnames += "R";
                if (_Attributes.HasFlag(FileAttributes.System))
                    _attrnames += "S";
                if (_Attributes.HasFlag(FileAttributes.Hidden))
                    _attrnames += "H";
                if (_Attributes.HasFlag(FileAttributes.Temporary))
                    _attrnames += "T";
                if (_Attributes.HasFlag(FileAttributes.Compressed))
                    _attrnames += "C";
                if (_Attributes.HasFlag(FileAttributes.Offline))
                    _attrnames += "O";
                // SparseFile takes "P" because "S" is already used for System.
                if (_Attributes.HasFlag(FileAttributes.SparseFile))
                    _attrnames += "P";
                return _attrnames;
            }
        }

        public FolderItemModel()
        {
            IsDirty = false;
        }
    }
}
