/*
 * Holds the user settings as bindable properties. Field initializers set the defaults by assigning
 * the backing fields directly, so they raise no change. Each setter assigns and notifies only when
 * the new value differs, and through the base class that marks the options dirty. Setting a value
 * the options already hold leaves them clean. The enum settings are either flag sets or single
 * choices, taken from the model enums and from FileAttributes.
 */
using System;
using System.ComponentModel;
using System.IO;
using FolderExplorer.Model;

namespace FolderExplorer
{
    /// <summary>
    /// The program options, edited in PropertyDialog and kept in options.cfg by GlobalOptions.
    /// </summary>
    [Serializable]
    public class OptionModel : Shared.BindableObject
    {
        /// <summary>
        /// Defaults to 4. The setter accepts any int, zero and negative values included, without a
        /// check.
        /// </summary>
        private int _ThreadCount = 4;
        [DisplayName("{OptionSearchThread}")]
        [Description("{OptionSearchThreadDescription}")]
        public int ThreadCount
        {
            get { return _ThreadCount; }
            set
            {
                if (_ThreadCount != value)
                {
                    _ThreadCount = value;
                    RaisePropertyChanged(nameof(ThreadCount));
                }
            }
        }

        private bool _AnonymizeFolderName = false;
        [DisplayName("{OptionAnonymize}")]
        [Description("{OptionAnonymizeFolderDescription}")]
        public bool AnonymizeFolderName
        {
            get { return _AnonymizeFolderName; }
            set
            {
                if (_AnonymizeFolderName != value)
                {
                    _AnonymizeFolderName = value;
                    RaisePropertyChanged(nameof(AnonymizeFolderName));
                }
            }
        }

        /// <summary>
        /// LastAccessTime is left out by default, since every read of a folder changes it.
        /// </summary>
        private FolderUpdateElement _CompareElements = FolderUpdateElement.Name | FolderUpdateElement.Attributes
            | FolderUpdateElement.CreationTime | FolderUpdateElement.LastWriteTime;
        /// <summary>
        /// The default is Name | Attributes | CreationTime | LastWriteTime, which is 1 + 2 + 4 + 16
        /// = 23.
        /// </summary>
        [DisplayName("{OptionComparison}")]
        public FolderUpdateElement CompareElements
        {
            get { return _CompareElements; }
            set
            {
                if (_CompareElements != value)
                {
                    _CompareElements = value;
                    RaisePropertyChanged(nameof(CompareElements));
                }
            }
        }

        /// <summary>
        /// Folders carrying any of these attributes are scanned besides plain folders.
        /// </summary>
        private FileAttributes _SearchFolderType = FileAttributes.ReadOnly | FileAttributes.Archive
            | FileAttributes.Compressed | FileAttributes.Encrypted | FileAttributes.NotContentIndexed;
        /// <summary>
        /// Hidden and System are not in the default set.
        /// </summary>
        [DisplayName("{OptionSearchFolderType}")]
        [Description("{OptionSearchFolderTypeDescription}")]
        public FileAttributes SearchFolderType
        {
            get { return _SearchFolderType; }
            set
            {
                if (_SearchFolderType != value)
                {
                    _SearchFolderType = value;
                    RaisePropertyChanged(nameof(SearchFolderType));
                }
            }
        }

        /// <summary>
        /// Defaults to None, the first member of HashMethod.
        /// </summary>
        private HashMethod _HashMethod = HashMethod.None;
        [DisplayName("{OptionHashArgo}")]
        [Description("{OptionHashArgoDescription}")]
        public HashMethod HashMethod
        {
            get { return _HashMethod; }
            set
            {
                if (_HashMethod != value)
                {
                    _HashMethod = value;
                    RaisePropertyChanged(nameof(HashMethod));
                }
            }
        }

        /// <summary>
        /// Off by default, like AnonymizeFolderName.
        /// </summary>
        private bool _ReadSigner = false;
        [DisplayName("{OptionDigitalSignature}")]
        [Description("{OptionDigitalSignatureDescription}")]
        public bool ReadSigner
        {
            get { return _ReadSigner; }
            set
            {
                if (_ReadSigner != value)
                {
                    _ReadSigner = value;
                    RaisePropertyChanged(nameof(ReadSigner));
                }
            }
        }

        /// <summary>
        /// The initializers raised nothing, so IsDirty is already false here and this assignment
        /// fires no event.
        /// </summary>
        public OptionModel()
        {
            IsDirty = false;
        }
    }
}
