/*
 * Holds one search-hit row for data-bound grids and for storage under the SearchResultList table
 * name. It repeats the file fields of FileFolderItemModel, namely status marker, timestamps, size,
 * attribute and change flags, hash and signer, but has no folder name, folder ID or folder totals.
 * Every stored property except ID raises PropertyChanged only when its value changes. Setters
 * behind computed properties also announce those properties: UpdateStatus for Status, Attributes
 * for AttributesName, UpdatedElements for UpdatedElementsName. The constructor clears the
 * inherited IsDirty flag.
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
    [Table(Name = "SearchResultList")]
    public class SearchResultItemModel : Shared.BindableObject
    {
        /// <summary>
        /// Auto-property marked as primary key; setting it raises no PropertyChanged event.
        /// </summary>
        [DataGridExtension(Header = "ID", Width = 50)]
        [DisplayName("ID")]
        [Column(Name = "ID", DataType = typeof(int), IsPrimaryKey = true)]
        public long ID { get; set; }
        /// <summary>
        /// Single source for both UpdateStatus and the computed Status brush.
        /// </summary>
        private UpdateStatus _updatestatus;
        /// <summary>
        /// Read-only marker brush, recomputed from the status on each read and not stored.
        /// </summary>
        [DataGridExtension(Header = "{HeaderStar}", Type = typeof(Color), Width = 10)]
        public SolidColorBrush Status
        {
            get
            {
                // The equality checks come first, so plain single statuses get their own colours
                // before the flag-containment checks see them.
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
                    // Without this notification a bound marker would keep showing the colour for
                    // the previous status.
                    RaisePropertyChanged(nameof(Status));
                }
            }
        }
        /// <summary>
        /// Nullable date; a change between null and a value counts as a change for the != test.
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
        /// Indexed like Date and UpdateStatus; equal strings do not re-raise the event.
        /// </summary>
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

        /// <summary>
        /// Declared long while its Column attribute names int as the data type.
        /// </summary>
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
        /// Creation, last-write and last-access times follow the same nullable, compare-then-notify
        /// pattern and are declared as 32-character string columns.
        /// </summary>
        private DateTime? _CreationTime;
        [DataGridExtension(Header = "{HeaderCreationDateTime}", Width = 120, Format="yyyy/MM/dd HH:mm:ss")]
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
        /// Protected field: a derived class writing it directly bypasses both the Attributes and
        /// AttributesName notifications.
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
                    // Keeps the derived letter code in step with the raw flags.
                    RaisePropertyChanged(nameof(AttributesName));
                }
            }
        }

        /// <summary>
        /// Produces one letter per set flag in the order A, R, S, H, T, C, O, P, so ReadOnly with
        /// System yields "RS". Flags outside these eight add nothing, and no matching flags yields
        /// "".
        /// </summary>
        [DataGridExtension(Header = "{HeaderAttributes}", Width = 60)]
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
                // P is used for SparseFile since S already marks System.
                if (_Attributes.HasFlag(FileAttributes.SparseFile))
                {
                    ret += "P";
                }
                return ret;
            }
        }


        /// <summary>
        /// Flags for which file properties changed; shown to users through UpdatedElementsName.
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
                    // UpdatedElementsName reads this field, so it is announced alongside it.
                    RaisePropertyChanged(nameof(UpdatedElementsName));
                }
            }
        }

        /// <summary>
        /// Emits letters in the order A, C, L, W, S, H. Attributes with Hash yields "AH", and an
        /// empty flag set yields "". Here S stands for Size, not System.
        /// </summary>
        [DataGridExtension(Header = "{HeaderUpdatedAttributes}", Width = 60)]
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
        /// The Column attribute declares this enum as an int column.
        /// </summary>
        private HashMethod _HashArgorithm;
        [DataGridExtension(Header = "{HeaderHash}", Width = 60)]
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
        /// Initialized to "" rather than null while the column permits null; the initializer raises
        /// no event.
        /// </summary>
        private string _HashValue = "";
        [DataGridExtension(Header = "{HashValue}", Width = 300)]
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
        /// Left null until set; the column permits null.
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

        public SearchResultItemModel() : base()
        {
            // The constructor body runs after base() and the field initializers, so a new row
            // always begins with IsDirty false.
            IsDirty = false;
        }
    }
}
