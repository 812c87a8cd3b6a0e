/*
 * Bit flags for changed folder properties; Name | LastWriteTime is 17.
 */
using System;

namespace FolderExplorer.Model
{
    [Flags]
    public enum FolderUpdateElement
    {
        None = 0,
        Name = 1,
        Attributes = 2,
        CreationTime = 4,
        LastAccessTime = 8,
        LastWriteTime = 16,
    }
}
