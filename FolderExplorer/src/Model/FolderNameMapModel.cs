/*
 * Maps an indexed number to an original folder name in the table named FolderNameMapModel. The
 * properties are auto-properties with no change notification.
 */
using Shared.Data;
using System.ComponentModel;
using System.Windows.Controls.Extension;

namespace FolderExplorer.Model
{
    [Table(Name = "FolderNameMapModel")]
    public class FolderNameMapModel : Shared.BindableObject
    {
        [DataGridExtension(Header = "ID", Width = 50)]
        [DisplayName("ID")]
        [Column(Name = "ID", DataType = typeof(int), IsPrimaryKey = true)]
        public long ID { get; set; }

        /// <summary>
        /// This is indexed so rows can be found by number.
        /// </summary>
        [DisplayName("Index")]
        [Column(Name = "Index", DataType = typeof(int))]
        [Index("Index")]
        public long Index { get; set; }

        /// <summary>
        /// This is a string column limited to 512 characters.
        /// </summary>
        [DisplayName("OriginalName")]
        [Column(Name = "OriginalName", DataType = typeof(string), Length = 512)]
        public string OriginalName { get; set; }
    }
}
