/*
 * Bit flags for changed file properties that combine, so Name | Size is 33.
 */
using System;

namespace FolderExplorer.Model
{
    [Flags]
    public enum FileUpdatedElement
    {
        None = 0,
        Name = 1,
        Attributes = 2,
        CreationTime = 4,
        LastAccessTime = 8,
        LastWriteTime = 16,
        Size = 32,
        Hash = 64,
    }
}
