/*
 * Maps a database table row onto a bindable object, pairing a numeric primary key with an indexed
 * folder name of up to 1024 characters.
 */
using System;
using Shared;
using Shared.Data;

namespace AnonymousFolderMapModel
{
    [Table (Name = "AnonymousFolderMapModel")]
    public class AnonymousFolderMapModel : BindableObject
    {
        [Column(Name = "ID", DataType = typeof(int), IsPrimaryKey = true)]
        public long ID { get; set; }

        [Column(Name = "FolderName", DataType = typeof(string), Length = 1024)]
        [Index("FolderName")]
        public string FolderName { get; set; }
    }
}
