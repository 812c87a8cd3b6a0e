namespace FolderExplorer
{
    /// <summary>
    /// The command of a context menu item.
    /// </summary>
    public enum ContextMenuCommand
    {
        SelectAll,
        ClearSelection,
        ExportList,
        CopyList,
        OpenInFileExplorer,
        CopyFullPath,
        OpenFile,
        EditFile,
        CopyFileToClipboard,
        CutFile,
        DeleteFile,
        UpdateFolder,
        Property,
    }
}
