/*
 * Holds one scanned file as a bindable row for a table named FileList, with change notification on
 * most stored properties. The getters of Status, StatusTooltip, AttributesName and
 * UpdatedElementsName compute display values from the backing fields. For that reason the setters
 * of UpdateStatus, Attributes and UpdatedElements also raise change events for the derived names.
 * The static CompareFileElements compares a FileData snapshot against a stored row and returns a
 * flag set of the elements that differ. A caller can store that result in UpdatedElements.
 */
using Shared.Data;
using Shared.Windows;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls.Extension;

namespace FolderExplorer.Model
{
    /// <summary>
    /// Only properties carrying a Column attribute are declared to the table. The derived display
    /// properties (Status, StatusTooltip, AttributesName, UpdatedElementsName) and Folder carry
    /// none.
    /// </summary>
    [Table(Name = "FileList")]
    public class FileItemModel : Shared.BindableObject
    {
        /// <summary>
        /// The primary key is a long property declared with an int column type. Unlike most stored
        /// properties here, it is an auto-property and raises no change notification.
        /// </summary>
        [DataGridExtension(Header = "{HeaderID}", Width = 50)]
        [DisplayName("ID")]
        [Column(Name = "ID", DataType = typeof(int), IsPrimaryKey = true)]
        public long ID { get; set; }

        /// <summary>
        /// Exact single values get their own brush, and any other value is treated as a
        /// combination. For example, Added alone gives LightSeaGreen, while Updated|Added matches
        /// no single case and falls through to YellowGreen.
        /// </summary>
        [DataGridExtension(Header = "{HeaderStar}", Type = typeof(System.Windows.Media.Color), Width = 10, Tooltip = "StatusTooltip")]
        public System.Windows.Media.SolidColorBrush Status
        {
            get
            {
                if (_updatestatus == UpdateStatus.Normal)
                {
                    return System.Windows.Media.Brushes.Transparent;
                }
                else if (_updatestatus == UpdateStatus.Updated)
                {
                    return System.Windows.Media.Brushes.PaleGoldenrod;
                }
                else if (_updatestatus == UpdateStatus.Added)
                {
                    return System.Windows.Media.Brushes.LightSeaGreen;
                }
                else if (_updatestatus == UpdateStatus.Deleted)
                {
                    return System.Windows.Media.Brushes.Crimson;
                }
                else
                {
                    // This branch is reached only when the value equals none of the four single
                    // statuses. Among combinations, Deleted takes precedence over Updated, and
                    // Updated over Added. For example, Deleted|Updated gives IndianRed.
                    if (_updatestatus.HasFlag(UpdateStatus.Deleted))
                    {
                        return System.Windows.Media.Brushes.IndianRed;
                    }
                    else
                    {
                        if (_updatestatus.HasFlag(UpdateStatus.Updated))
                        {
                            return System.Windows.Media.Brushes.YellowGreen;
                        }
                        else if (_updatestatus.HasFlag(UpdateStatus.Added))
                        {
                            return System.Windows.Media.Brushes.SkyBlue;
                        }
                    }
                }
                // This is the fallback when the value is not one of the four single statuses and
                // has none of the Deleted, Updated or Added flags.
                return System.Windows.Media.Brushes.LightSlateGray;
            }
        }

        public string StatusTooltip
        {
            get
            {
                // The tooltip is built in the fixed order Deleted, Updated, Added, with ":"
                // between the parts present. For example, Deleted|Added yields StatusDeleted + ":"
                // + StatusAdded, from the resource strings.
                string tooltip = "";
                if (_updatestatus.HasFlag(UpdateStatus.Deleted))
                {
                    if (tooltip.Length > 0)
                    {
                        tooltip += ":";
                    }
                    tooltip += Properties.Resources.StatusDeleted;
                }
                if (_updatestatus.HasFlag(UpdateStatus.Updated))
                {
                    if (tooltip.Length > 0)
                    {
                        tooltip += ":";
                    }
                    tooltip += Properties.Resources.StatusUpdated;
                }
                if (_updatestatus.HasFlag(UpdateStatus.Added))
                {
                    if (tooltip.Length > 0)
                    {
                        tooltip += ":";
                    }
                    tooltip += Properties.Resources.StatusAdded;
                }
                // If no flag contributed any text, the StatusNA resource string is used, so the
                // tooltip is never left empty.
                if (tooltip.Length == 0)
                {
                    tooltip = Properties.Resources.StatusNA;
                }
                return tooltip;
            }
        }

        /// <summary>
        /// Status and StatusTooltip read this field directly, so it must be changed through the
        /// UpdateStatus setter for bound views to refresh.
        /// </summary>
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
                // Assigning the current value again raises no notifications at all.
                if (_updatestatus != value)
                {
                    _updatestatus = value;
                    RaisePropertyChanged("UpdateStatus");
                    // Status and StatusTooltip are derived from this value, so both are raised.
                    RaisePropertyChanged("Status");
                    RaisePropertyChanged("StatusTooltip");
                }
            }
        }


        private DateTime? _Date = null;
        /// <summary>
        /// The column is declared as a string of length 32 although the property is a nullable
        /// DateTime. The grid shows it with seconds precision.
        /// </summary>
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

        private long _FolderID;
        /// <summary>
        /// This links the file row to its folder row and is indexed for lookups by folder.
        /// </summary>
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

        private string _FileName;
        /// <summary>
        /// This is declared as a string column of at most 512 characters and is indexed.
        /// </summary>
        [DataGridExtension(Header = "{HeaderFile}", Width = 300)]
        [DisplayName("ファイル")]
        [Column(Name = "FileName", DataType = typeof(string), Length = 512)]
        [Index("FileName")]
        public string FileName
        {
            get { return _FileName; }
            set
            {
                if (_FileName != value)
                {
                    _FileName = value;
                    RaisePropertyChanged("FileName");
                }
            }
        }

        private long _FileSize;
        /// <summary>
        /// The property holds a long value but is declared with an int column type.
        /// </summary>
        [DataGridExtension(Header = "{HeaderSize}", Width = 80)]
        [DisplayName("サイズ")]
        [Column(Name = "FileSize", DataType = typeof(int))]
        public long FileSize
        {
            get { return _FileSize; }
            set
            {
                if (_FileSize != value)
                {
                    _FileSize = value;
                    RaisePropertyChanged("FileSize");
                }
            }
        }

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
        /// The field starts at the zero value of FileAttributes, so AttributesName returns an empty
        /// string until a value is assigned.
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
                    // AttributesName is computed from _Attributes, so it is notified whenever the
                    // attributes change.
                    RaisePropertyChanged("AttributesName");
                }
            }
        }

        [DataGridExtension(Header = "{HeaderAttributes}", Width = 60)]
        [DisplayName("ファイル属性")]
        [Description("ファイル属性")]
        public string AttributesName
        {
            get
            {
                // Each set flag appends one letter in the fixed order A, R, S, H, T, C, O, P,
                // where P stands for SparseFile. For example, Archive|Hidden|ReadOnly gives "ARH",
                // and a value with none of these flags gives "".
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
                if (_Attributes.HasFlag(FileAttributes.SparseFile))
                    _attrnames += "P";
                return _attrnames;
            }
        }

        /// <summary>
        /// The field starts as None, so UpdatedElementsName is empty for a freshly created row.
        /// </summary>
        private FileUpdatedElement _UpdatedElements = FileUpdatedElement.None;
        [Column(Name = "UpdatedElements", DataType = typeof(int))]
        public FileUpdatedElement UpdatedElements
        {
            get { return _UpdatedElements; }
            set
            {
                if (_UpdatedElements != value)
                {
                    _UpdatedElements = value;
                    RaisePropertyChanged("UpdatedElements");
                    RaisePropertyChanged("UpdatedElementsName");
                }
            }
        }

        [DataGridExtension(Header = "{HeaderUpdatedAttributes}", Width = 60)]
        [DisplayName("更新された属性")]
        [Description("更新された属性")]
        public string UpdatedElementsName
        {
            get
            {
                // The letters are appended in the order A (attributes), C (creation), L (last
                // access), W (last write), S (size), H (hash). For example, Size|LastWriteTime
                // gives "WS". A Name bit, as set by CompareFileElements, contributes no letter
                // here.
                string _attrnames = "";
                if (_UpdatedElements.HasFlag(FileUpdatedElement.Attributes))
                    _attrnames += "A";
                if (_UpdatedElements.HasFlag(FileUpdatedElement.CreationTime))
                    _attrnames += "C";
                if (_UpdatedElements.HasFlag(FileUpdatedElement.LastAccessTime))
                    _attrnames += "L";
                if (_UpdatedElements.HasFlag(FileUpdatedElement.LastWriteTime))
                    _attrnames += "W";
                if (_UpdatedElements.HasFlag(FileUpdatedElement.Size))
                    _attrnames += "S";
                if (_UpdatedElements.HasFlag(FileUpdatedElement.Hash))
                    _attrnames += "H";
                return _attrnames;
            }
        }

        private HashMethod _HashArgorithm;
        [DataGridExtension(Header = "{HeaderHash}", Width = 60)]
        [DisplayName("ハッシュアルゴリズム")]
        [Column(Name = "HashArgorithm", DataType = typeof(int))]
        public HashMethod HashArgorithm
        {
            get { return _HashArgorithm; }
            set
            {
                if (_HashArgorithm != value)
                {
                    _HashArgorithm = value;
                    RaisePropertyChanged("HashArgorithm");
                }
            }
        }

        /// <summary>
        /// The field starts as an empty string, while the column is declared nullable, so a null
        /// can still be assigned through the setter.
        /// </summary>
        private string _HashValue = "";
        [DataGridExtension(Header = "{HeaderHashValue}", Width = 300)]
        [DisplayName("ハッシュ値")]
        [Column(Name = "HashValue", DataType = typeof(string), Length = 512, CanBeNull = true)]
        public string HashValue
        {
            get { return _HashValue; }
            set
            {
                if (_HashValue != value)
                {
                    _HashValue = value;
                    RaisePropertyChanged("HashValue");
                }
            }
        }

        /// <summary>
        /// This is nullable in the column declaration and starts as null, unlike HashValue.
        /// </summary>
        private string _Signer;
        [DataGridExtension(Header = "{HeaderSigner}", Width = 400)]
        [DisplayName("署名")]
        [Column(Name = "Signer", DataType = typeof(string), Length = 512, CanBeNull = true)]
        public string Signer
        {
            get { return _Signer; }
            set
            {
                if (_Signer != value)
                {
                    _Signer = value;
                    RaisePropertyChanged("Signer");
                }
            }
        }

        /// <summary>
        /// This is a plain auto-property with no Column attribute and no change notification. It is
        /// assigned from outside this class.
        /// </summary>
        public FolderNode Folder { get; set; }

        public FileItemModel()
        {
            // This clears the inherited IsDirty flag, so a newly constructed row starts out not
            // dirty.
            IsDirty = false;
        }

        public static FileUpdatedElement CompareFileElements(FileData filedata, FileItemModel file)
        {
            // The result starts at None, and one bit is ORed in for each differing element. For
            // example, a file renamed with no other change gives Name only, while a file that grew
            // from 100 to 120 bytes with a new write time gives Size|LastWriteTime.
            FileUpdatedElement updateelement = FileUpdatedElement.None;
            // String.Compare here is case-sensitive, so a change only in letter case counts as a
            // Name change. A null FileName compares as less than any non-null name.
            if (String.Compare(filedata.Name, file.FileName) != 0)
            {
                updateelement |= FileUpdatedElement.Name;
            }
            if (filedata.Attributes != file.Attributes)
            {
                updateelement |= FileUpdatedElement.Attributes;
            }
            // Calling .Value on a null nullable throws InvalidOperationException. The stored row
            // must therefore have CreationTime, LastAccessTime and LastWriteTime all set before
            // this is called.
            if (DateTime.Compare(filedata.CreationTime, file.CreationTime.Value) != 0)
            {
                updateelement |= FileUpdatedElement.CreationTime;
            }
            if (DateTime.Compare(filedata.LastAccessTime, file.LastAccessTime.Value) != 0)
            {
                updateelement |= FileUpdatedElement.LastAccessTime;
            }
            if (DateTime.Compare(filedata.LastWriteTime, file.LastWriteTime.Value) != 0)
            {
                updateelement |= FileUpdatedElement.LastWriteTime;
            }
            // The snapshot's Length is compared with the stored FileSize. Hash is never set by
            // this method, so any hash comparison has to be made separately.
            if (filedata.Length != file.FileSize)
            {
                updateelement |= FileUpdatedElement.Size;
            }
            return updateelement;
        }
    }
}
