/*
 * Holds one file or folder row for data-bound grids and for storage under the FileFolderList table
 * name. The attributes on each property give its grid header and width, display name and column
 * definition. Most setters store a new value only when it differs and then raise PropertyChanged.
 * Setters that feed a computed property also announce that property: UpdateStatus announces
 * Status, Attributes announces AttributesName, and UpdatedElements announces UpdatedElementsName.
 * The computed properties read the backing fields directly and turn flag enums into a brush or a
 * short letter code, and the constructor clears the inherited IsDirty flag.
 */
using Shared.Data;
using System.IO;
using System.ComponentModel;
using System;
using System.Windows;
using System.Windows.Controls.Extension;
using System.Windows.Media;

namespace FolderExplorer.Model
{
    [Table(Name = "FileFolderList")]
    public class FileFolderItemModel : Shared.BindableObject
    {
        /// <summary>
        /// An auto-property with no change notification, unlike the other stored values; it is the
        /// only one marked as primary key.
        /// </summary>
        [DataGridExtension(Header = "ID", Width = 50)]
        [DisplayName("ID")]
        [Column(Name = "ID", DataType = typeof(int), IsPrimaryKey = true)]
        public long ID { get; set; }

        /// <summary>
        /// Backing field shared by UpdateStatus and the computed Status brush; Status keeps no
        /// state of its own, so it can never drift from this value.
        /// </summary>
        private UpdateStatus _updatestatus;
        /// <summary>
        /// Row marker colour derived on each read from the update status; it has no setter and no
        /// Column attribute, and refreshes only because the UpdateStatus setter announces it.
        /// </summary>
        [DataGridExtension(Header = "{HeaderStar}", Type = typeof(Color), Width = 10)]
        public SolidColorBrush Status
        {
           get
            {
                // Exact single values are tested first with ==, so a plain Updated, Added or
                // Deleted gets its own colour before any HasFlag test runs.
                if (_updatestatus == UpdateStatus.None)
                {
                    return Brushes.Transparent;
                }
                else if (_updatestatus == UpdateStatus.Updated)
                {
                    return Brushes.PaleGoldenrod;
                }
                else if (_updatestatus == UpdateStatus.Added)
                {
                    return Brushes.LightSeaGreen;
                }
                else if (_updatestatus == UpdateStatus.Deleted)
                {
                    return Brushes.Crimson;
                }
                else if (_updatestatus.HasFlag(UpdateStatus.Deleted))
                {
                    return Brushes.IndianRed;
                }
                else if (_updatestatus.HasFlag(UpdateStatus.Updated))
                {
                    return Brushes.YellowGreen;
                }
                else if (_updatestatus.HasFlag(UpdateStatus.Added))
                {
                    return Brushes.SkyBlue;
                }
                else
                {
                    return Brushes.LightSlateGray;
                }
            }
        }

        [DisplayName("ステータス")]
        [Description("ステータス")]
        [Column(Name = "UpdateStatus", DataType = typeof(int))]
        [Index("UpdateStatus")]
        public UpdateStatus UpdateStatus
        {
            get => _updatestatus;
            set
            {
                if (_updatestatus != value)
                {
                    _updatestatus = value;
                    RaisePropertyChanged(nameof(UpdateStatus));
                    // Status is computed from the same field, so its bindings are told to refresh
                    // in the same step; without this call the marker colour would stay stale.
                    RaisePropertyChanged(nameof(Status));
                }
            }
        }

        /// <summary>
        /// Nullable; the lifted != comparison also treats a change between null and a date as a
        /// change, so that switch raises the event too.
        /// </summary>
        private DateTime? _Date;
        [DataGridExtension(Header = "{HeaderGetDate}", Width = 120, Format="yyyy/MM/dd HH:mm:ss")]
        [DisplayName("取得日付")]
        [Description("取得した日時")]
        [Column(Name = "Date", DataType = typeof(string), Length = 32)]
        [Index("Date")]
        public DateTime? Date
        {
            get => _Date;
            set
            {
                if (_Date != value)
                {
                    _Date = value;
                    RaisePropertyChanged(nameof(Date));
                }
            }
        }

        /// <summary>
        /// Stored and indexed, but it carries no DataGridExtension or DisplayName attribute, unlike
        /// the visible fields around it.
        /// </summary>
        private long _FolderID;
        [Column(Name = "FolderID", DataType = typeof(int))]
        [Index("FolderID")]
        public long FolderID
        {
            get => _FolderID;
            set
            {
                if (_FolderID != value)
                {
                    _FolderID = value;
                    RaisePropertyChanged(nameof(FolderID));
                }
            }
        }

        /// <summary>
        /// Unlike FileName below, this column carries no Index attribute.
        /// </summary>
        private string _FolderName;
        [DataGridExtension(Header = "{HeaderFolder}", Width = 300)]
        [Column(Name = "FolderName", DataType = typeof(string), Length = 512)]
        [DisplayName("フォルダー名")]
        public string FolderName
        {
            get => _FolderName;
            set
            {
                if (_FolderName != value)
                {
                    _FolderName = value;
                    RaisePropertyChanged(nameof(FolderName));
                }
            }
        }

        private string _FileName;
        [DataGridExtension(Header = "{HeaderFile}", Width = 300)]
        [DisplayName("ファイル")]
        [Column(Name = "FileName", DataType = typeof(string), Length = 512)]
        [Index("FileName")]
        public string FileName
        {
            get => _FileName;
            set
            {
                if (_FileName != value)
                {
                    _FileName = value;
                    RaisePropertyChanged(nameof(FileName));
                }
            }
        }

        private long _FileSize;
        [DataGridExtension(Header = "{HeaderSize}", Width = 80)]
        [DisplayName("サイズ")]
        [Column(Name = "FileSize", DataType = typeof(int))]
        public long FileSize
        {
            get => _FileSize;
            set
            {
                if (_FileSize != value)
                {
                    _FileSize = value;
                    RaisePropertyChanged(nameof(FileSize));
                }
            }
        }

        /// <summary>
        /// Protected, so a derived class can write the field directly and skip notification; the
        /// public setter has no equality check and notifies on every assignment, even with the same
        /// value.
        /// </summary>
        protected long _FolderSize;
        [DataGridExtension(Header = "{HeaderFolderSize}", Width = 100)]
        [Column(Name = "FolderSize", DataType = typeof(int))]
        [DisplayName("フォルダーサイズ")]
        public long FolderSize
        {
            get => _FolderSize;
            set
            {
                _FolderSize = value;
                RaisePropertyChanged(nameof(FolderSize));
            }
        }

        /// <summary>
        /// Same always-notify setter as FolderSize, counting files beneath the folder.
        /// </summary>
        protected long _FolderFileCount;
        [DataGridExtension(Header = "{HeaderTotalFileCountUnderFolder}", Width = 80)]
        [Column(Name = "FolderFileCount", DataType = typeof(int))]
        [DisplayName("フォルダー内ファイル総数")]
        public long FolderFileCount
        {
            get => _FolderFileCount;
            set
            {
                _FolderFileCount = value;
                RaisePropertyChanged(nameof(FolderFileCount));
            }
        }
        /// <summary>
        /// Same always-notify setter pattern, counting folders beneath the folder.
        /// </summary>
        protected long _FolderFolderCount;
        [DataGridExtension(Header = "{HeaderTotalFolderCountUnderFolder}", Width = 80)]
        [Column(Name = "FolderFolderCount", DataType = typeof(int))]
        [DisplayName("フォルダー内フォルダ総数")]
        public long FolderFolderCount
        {
            get => _FolderFolderCount;
            set
            {
                _FolderFolderCount = value;
                RaisePropertyChanged(nameof(FolderFolderCount));
            }
        }
        /// <summary>
        /// Has grid and display attributes but no Column attribute, unlike the neighbouring counts;
        /// its setter also notifies on every assignment.
        /// </summary>
        protected long _ErrorFileCount;
        [DataGridExtension(Header = "{HeaderErrorFileCount}", Width = 80)]
        [DisplayName("エラーファイル数")]
        public long ErrorFileCount
        {
            get => _ErrorFileCount;
            set
            {
                _ErrorFileCount = value;
                RaisePropertyChanged(nameof(ErrorFileCount));
            }
        }

        /// <summary>
        /// The three timestamps share one pattern: nullable, declared as 32-character string
        /// columns, shown in yyyy/MM/dd HH:mm:ss, and notifying only on a real change.
        /// </summary>
        private DateTime? _CreationTime;
        [DataGridExtension(Header = "{HeaderCreationDate}", Width = 120, Format="yyyy/MM/dd HH:mm:ss")]
        [DisplayName("作成日時")]
        [Description("作成日時")]
        [Column(Name = "CreationTime", DataType = typeof(string), Length = 32)]
        public DateTime? CreationTime
        {
            get => _CreationTime;
            set
            {
                if (_CreationTime != value)
                {
                    _CreationTime = value;
                    RaisePropertyChanged(nameof(CreationTime));
                }
            }
        }
        private DateTime? _LastWriteTime;
        [DataGridExtension(Header = "{HeaderLastUpdate}", Width = 120, Format="yyyy/MM/dd HH:mm:ss")]
        [DisplayName("更新日時")]
        [Description("更新日時")]
        [Column(Name = "LastWriteTime", DataType = typeof(string), Length = 32)]
        public DateTime? LastWriteTime
        {
            get => _LastWriteTime;
            set
            {
                if (_LastWriteTime != value)
                {
                    _LastWriteTime = value;
                    RaisePropertyChanged(nameof(LastWriteTime));
                }
            }
        }

        private DateTime? _LastAccessTime;
        [DataGridExtension(Header = "{HeaderLastAccess}", Width = 120, Format="yyyy/MM/dd HH:mm:ss")]
        [DisplayName("最終アクセス日時")]
        [Description("最終アクセス日時")]
        [Column(Name = "LastAccessTime", DataType = typeof(string), Length = 32)]
        public DateTime? LastAccessTime
        {
            get => _LastAccessTime;
            set
            {
                if (_LastAccessTime != value)
                {
                    _LastAccessTime = value;
                    RaisePropertyChanged(nameof(LastAccessTime));
                }
            }
        }

        /// <summary>
        /// Raw attribute flags with only a Column attribute; the grid attribute sits on the derived
        /// AttributesName instead.
        /// </summary>
        protected FileAttributes _Attributes;
        [Column(Name = "Attributes", DataType = typeof(int))]
        public FileAttributes Attributes
        {
            get => _Attributes;
            set
            {
                if (_Attributes != value)
                {
                    _Attributes = value;
                    RaisePropertyChanged(nameof(Attributes));
                    // AttributesName is built from this field, so its bindings are refreshed here
                    // as well.
                    RaisePropertyChanged(nameof(AttributesName));
                }
            }
        }
        /// <summary>
        /// Rebuilt on every read by appending one letter per set flag in the fixed order A, R, S,
        /// H, T, C, O, P. For example Archive, ReadOnly and Hidden give "ARH". A value with none of
        /// these eight flags, such as Directory alone, gives an empty string.
        /// </summary>
        [DataGridExtension(Header ="{HeaderAttributes}", Width = 60)]
        [DisplayName("ファイル属性")]
        [Description("ファイル属性")]
        public string AttributesName
        {
            get
            {
                string ret = "";
                if (_Attributes.HasFlag(FileAttributes.Archive))
                {
                    ret += "A";
                }
                if (_Attributes.HasFlag(FileAttributes.ReadOnly))
                {
                    ret += "R";
                }
                if (_Attributes.HasFlag(FileAttributes.System))
                {
                    ret += "S";
                }
                if (_Attributes.HasFlag(FileAttributes.Hidden))
                {
                    ret += "H";
                }
                if (_Attributes.HasFlag(FileAttributes.Temporary))
                {
                    ret += "T";
                }
                if (_Attributes.HasFlag(FileAttributes.Compressed))
                {
                    ret += "C";
                }
                if (_Attributes.HasFlag(FileAttributes.Offline))
                {
                    ret += "O";
                }
                if (_Attributes.HasFlag(FileAttributes.SparseFile))
                {
                    // SparseFile is written as P, because S in this code already stands for
                    // System.
                    ret += "P";
                }
                return ret;
            }
        }


        /// <summary>
        /// Flag set of file properties marked as changed, shown in the grid only through
        /// UpdatedElementsName.
        /// </summary>
        private FileUpdatedElement _UpdatedElements;
        [Column(Name = "UpdatedElements", DataType = typeof(int))]
        public FileUpdatedElement UpdatedElements
        {
            get => _UpdatedElements;
            set
            {
                if (_UpdatedElements != value)
                {
                    _UpdatedElements = value;
                    RaisePropertyChanged(nameof(UpdatedElements));
                    // UpdatedElementsName is derived from this field, so it must be announced
                    // together with it.
                    RaisePropertyChanged(nameof(UpdatedElementsName));
                }
            }
        }
        /// <summary>
        /// Letter code built in the order A, C, L, W, S, H; for example LastWriteTime with Size
        /// gives "WS". Here S means Size and A means Attributes, so these letters do not match
        /// those of AttributesName.
        /// </summary>
        [DataGridExtension(Header ="{HeaderUpdatedAttributes}", Width = 60)]
        [DisplayName("更新された属性")]
        [Description("更新された属性")]
        public string UpdatedElementsName
        {
            get
            {
                string ret = "";
                if (_UpdatedElements.HasFlag(FileUpdatedElement.Attributes))
                {
                    ret += "A";
                }
                if (_UpdatedElements.HasFlag(FileUpdatedElement.CreationTime))
                {
                    ret += "C";
                }
                if (_UpdatedElements.HasFlag(FileUpdatedElement.LastAccessTime))
                {
                    ret += "L";
                }
                if (_UpdatedElements.HasFlag(FileUpdatedElement.LastWriteTime))
                {
                    ret += "W";
                }
                if (_UpdatedElements.HasFlag(FileUpdatedElement.Size))
                {
                    ret += "S";
                }
                if (_UpdatedElements.HasFlag(FileUpdatedElement.Hash))
                {
                    ret += "H";
                }
                return ret;
            }
        }

        /// <summary>
        /// Names the hash method behind HashValue; its Column attribute declares an int type for
        /// this enum.
        /// </summary>
        private HashMethod _HashArgorithm;
        [DataGridExtension(Header ="{HeaderHash}", Width = 60)]
        [DisplayName("ハッシュアルゴリズム")]
        [Column(Name = "HashArgorithm", DataType = typeof(int))]
        public HashMethod HashArgorithm
        {
            get => _HashArgorithm;
            set
            {
                if (_HashArgorithm != value)
                {
                    _HashArgorithm = value;
                    RaisePropertyChanged(nameof(HashArgorithm));
                }
            }
        }

        /// <summary>
        /// Starts as an empty string rather than null, though its column allows null; the field
        /// initializer sets it without raising PropertyChanged.
        /// </summary>
        private string _HashValue = "";
        [DataGridExtension(Header = "{HeaderHashValue}", Width = 300)]
        [DisplayName("ハッシュ値")]
        [Column(Name = "HashValue", DataType = typeof(string), Length = 512, CanBeNull = true)]
        public string HashValue
        {
            get => _HashValue;
            set
            {
                if (_HashValue != value)
                {
                    _HashValue = value;
                    RaisePropertyChanged(nameof(HashValue));
                }
            }
        }

        /// <summary>
        /// Starts as null, which the column attribute allows.
        /// </summary>
        private string _Signer;
        [DataGridExtension(Header = "{HeaderSigner}", Width = 400)]
        [DisplayName("署名")]
        [Column(Name = "Signer", DataType = typeof(string), Length = 512, CanBeNull = true)]
        public string Signer
        {
            get => _Signer;
            set
            {
                if (_Signer != value)
                {
                    _Signer = value;
                    RaisePropertyChanged(nameof(Signer));
                }
            }
        }

        public FileFolderItemModel() : base()
        {
            // Runs after base() and after the field initializers, so a new item starts with
            // IsDirty false whatever the base constructor left.
            IsDirty = false;
        }
    }
}
