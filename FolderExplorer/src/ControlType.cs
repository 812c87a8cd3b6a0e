namespace FolderExplorer
{
    /// <summary>
    /// The control a context menu belongs to; picks the menu items and how a command is handled.
    /// </summary>
    public enum ControlType
    {
        Log,
        FileList,
        FolderList,
        FolderTree,
        ErrorList,
        CreateDateList,
        LastAccessDateList,
        LastWriteDateList,
        FileTypeList,
        SearchResult,
    }
}
