/*
 * Provides two CompareFolderElements overloads that compare a stored FolderItemModel against a
 * DirectoryInfo or a FileData snapshot. Both return a flag set of the differing elements, using
 * the same checks in the same order. Folder size is not compared by either overload.
 */
using Shared.Windows;
using System;

namespace FolderExplorer.Model
{
    public static class FolderItemModelExtension
    {
        public static FolderUpdateElement CompareFolderElements(this FolderItemModel folder, System.IO.DirectoryInfo dirinfo)
        {
            FolderUpdateElement updateelement = FolderUpdateElement.None;
            // The name is compared only when ParentID is nonzero, so the root's name never
            // produces a Name bit.
            if (folder.ParentID != 0)
            {
                //ルート要素ではない
                if (String.Compare(dirinfo.Name, folder.FolderName) != 0)
                {
                    updateelement |= FolderUpdateElement.Name;
                }
            }
            if (dirinfo.Attributes != folder.Attributes)
            {
                updateelement |= FolderUpdateElement.Attributes;
            }
            // This throws InvalidOperationException if the stored CreationTime is null, and the
            // same holds for the other two times. DateTime.Compare compares ticks, so any
            // difference down to a tick counts. For example, an attribute and write-time change
            // gives Attributes|LastWriteTime.
            if (DateTime.Compare(dirinfo.CreationTime, folder.CreationTime.Value) != 0)
            {
                updateelement |= FolderUpdateElement.CreationTime;
            }
            if (DateTime.Compare(dirinfo.LastAccessTime, folder.LastAccessTime.Value) != 0)
            {
                updateelement |= FolderUpdateElement.LastAccessTime;
            }
            if (DateTime.Compare(dirinfo.LastWriteTime, folder.LastWriteTime.Value) != 0)
            {
                updateelement |= FolderUpdateElement.LastWriteTime;
            }
            return updateelement;
        }

        /// <summary>
        /// This performs the same checks as the DirectoryInfo overload, with the same root rule and
        /// the same requirement that all three stored times are non-null.
        /// </summary>
        public static FolderUpdateElement CompareFolderElements(this FolderItemModel folder, FileData dirinfo)
        {
            FolderUpdateElement updateelement = FolderUpdateElement.None;
            if (folder.ParentID != 0)
            {
                //ルート要素ではない
                if (String.Compare(dirinfo.Name, folder.FolderName) != 0)
                {
                    updateelement |= FolderUpdateElement.Name;
                }
            }
            if (dirinfo.Attributes != folder.Attributes)
            {
                updateelement |= FolderUpdateElement.Attributes;
            }
            if (DateTime.Compare(dirinfo.CreationTime, folder.CreationTime.Value) != 0)
            {
                updateelement |= FolderUpdateElement.CreationTime;
            }
            if (DateTime.Compare(dirinfo.LastAccessTime, folder.LastAccessTime.Value) != 0)
            {
                updateelement |= FolderUpdateElement.LastAccessTime;
            }
            if (DateTime.Compare(dirinfo.LastWriteTime, folder.LastWriteTime.Value) != 0)
            {
                updateelement |= FolderUpdateElement.LastWriteTime;
            }
            return updateelement;
        }
    }
}
