using System;

namespace FolderExplorer.Model
{
    /// <summary>
    /// Change of a folder or file against the previous scan. None, Normal and Same all mean unchanged.
    /// </summary>
    [Flags]
    public enum UpdateStatus
    {
        None = 0,
        Normal = 0,
        Same = 0,
        Updated = 1,
        Added = 2,
        Deleted = 4,
    }
}
