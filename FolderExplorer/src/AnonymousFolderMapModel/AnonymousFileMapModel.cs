/*
 * Maps a database table row onto a bindable object, pairing a numeric primary key with a file name
 * of up to 1024 characters that is indexed for lookup.
 */
using System;
using System.ComponentModel;
using Shared;
using Shared.Data;

namespace AnonymousFolderMapModel
{
    [Table (Name = "AnonymousFileMapModel")]
    public class AnonymousFileMapModel : BindableObject
    {
        [DisplayName("ID")]
        [Column(Name = "ID", DataType = typeof(int), IsPrimaryKey = true)]
        public long ID { get; set; }

        [Column(Name = "FileName", DataType = typeof(string), Length = 1024)]
        [Index("FileName")]
        public string FileName { get; set; }
    }
}
