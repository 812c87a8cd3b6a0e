/*
 * Extends FileItemModel with one error-description string, tagged for the FileErrorList table with
 * an indexed column and a grid column 300 wide.
 */
using Shared.Data;
using System.ComponentModel;
using System.Windows.Controls.Extension;

namespace FolderExplorer.Model
{
    [Table(Name = "FileErrorList")]
    public class FileErrorItemModel : FileItemModel
    {
        private string _ErrorDescription;
        [DataGridExtension(Header = "{HeaderErrorDescription}", Width = 300)]
        [DisplayName("エラーメッセージ")]
        [Column(Name = "ErrorDescription", DataType = typeof(string), Length = 512)]
        [Index("ErrorDescription")]
        public string ErrorDescription
        {
            get => _ErrorDescription;
            set
            {
                // Strings compare by value here, so assigning equal text again raises no
                // PropertyChanged event.
                if (_ErrorDescription != value)
                {
                    _ErrorDescription = value;
                    RaisePropertyChanged(nameof(ErrorDescription));
                }
            }
        }
    }
}
