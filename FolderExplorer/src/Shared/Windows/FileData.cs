using System;
using System.IO;

namespace Shared.Windows
{
    /// <summary>
    /// What one directory listing tells of a file or folder.
    /// </summary>
    public class FileData
    {
        public string Name { get; set; }
        public string FullName { get; set; }
        public FileAttributes Attributes { get; set; }
        public DateTime CreationTime { get; set; }
        public DateTime LastAccessTime { get; set; }
        public DateTime LastWriteTime { get; set; }
        public long Length { get; set; }
        /// <summary>
        /// Why the file's details could not be read; null when they were.
        /// </summary>
        public string Error { get; set; }

        public FileData(FileSystemInfo info)
        {
            Name = info.Name;
            FullName = info.FullName;
            Attributes = info.Attributes;
            CreationTime = info.CreationTime;
            LastAccessTime = info.LastAccessTime;
            LastWriteTime = info.LastWriteTime;
            Length = (info as FileInfo)?.Length ?? 0;
        }

        /// <summary>
        /// A listed entry whose details could not be read: only its names and the reason.
        /// </summary>
        public FileData(FileSystemInfo info, string error)
        {
            Name = info.Name;
            FullName = info.FullName;
            Error = error;
        }
    }
}
