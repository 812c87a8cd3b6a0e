/*
 * Works out flags and paths that describe the current selection in the control a context menu was
 * opened on. The constructor reads the ContextMenuTag stored in the menu's Tag and keeps its
 * control as a list box, data grid or tree view. It then sets the selection flags, classifies the
 * control's list type, takes one Path and LinkName from the focused item, and fills PathList from
 * all selected items. Every value is computed once, when the object is built.
 */
using FolderExplorer.Model;
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;

namespace FolderExplorer
{
    class ControlConditions
    {
        public ContextMenuTag ContextMenuTag;
        public ListBox List;
        public DataGrid Grid;
        public TreeView Tree;
        public string Path;
        public System.Collections.Specialized.StringCollection PathList;
        public string LinkName;
        public bool IsSingleSelected = false;
        public bool IsMultipleSelected = false;
        public bool IsItemAvailable = false;
        public bool IsFileList = false;
        public bool IsFolderList = false;
        public bool IsFileOnly = false;
        public ContextMenu ContextMenu;

        /// <summary>
        /// The menu's Tag must hold a ContextMenuTag. At most one of List, Grid and Tree ends up
        /// set, and none of them is set for any other kind of control.
        /// </summary>
        public ControlConditions(ContextMenu menu)
        {
            ContextMenu = menu;
            ContextMenuTag = (ContextMenuTag)menu.Tag;
            PathList = new System.Collections.Specialized.StringCollection();
            if (ContextMenuTag.Control is ListBox)
            {
                List = (ListBox)ContextMenuTag.Control;
            }
            else if (ContextMenuTag.Control is DataGrid)
            {
                Grid = (DataGrid)ContextMenuTag.Control;
            }
            else if (ContextMenuTag.Control is TreeView)
            {
                Tree = (TreeView)ContextMenuTag.Control;
            }

            // When there is no list or nothing is selected, the counts are null, both comparisons
            // are false, and no flag is set.
            if (List?.SelectedItems?.Count > 1)
            {
                IsMultipleSelected = true;
                IsItemAvailable = true;
            }
            else if (List?.SelectedItems?.Count == 1)
            {
                IsSingleSelected = true;
                IsItemAvailable = true;
            }
            if (Grid?.SelectedItems?.Count > 1)
            {
                IsMultipleSelected = true;
                IsItemAvailable = true;
            }
            else if (Grid?.SelectedItems?.Count == 1)
            {
                IsSingleSelected = true;
                IsItemAvailable = true;
            }
            if (Tree?.SelectedItem != null)
            {
                IsSingleSelected = true;
                IsItemAvailable = true;
            }

            // A file list always sets IsFileOnly, while a folder list leaves it false.
            if (ContextMenuTag.ControlType == ControlType.FileList)
            {
                IsFileList = true;
                IsFileOnly = true;
            }
            else if (ContextMenuTag.ControlType == ControlType.FolderList)
            {
                IsFolderList = true;
            }
            else if (ContextMenuTag.ControlType == ControlType.SearchResult
                && IsItemAvailable == true)
            {
                // IsFileOnly starts as true and turns false at the first selected row whose
                // FileFullName is not an existing file. This code reads Grid and casts every
                // selected row to LogItem, so a search result control must be a data grid of
                // LogItem rows.
                IsFileOnly = true;
                foreach (LogItem item in Grid.SelectedItems)
                {
                    if (File.Exists(item.FileFullName) == false)
                    {
                        IsFileOnly = false;
                        break;
                    }
                }
            }

            // Path and LinkName come only from the focused item, with the cases tried in this
            // order. For a list entry, Path is its Message text and no link name is set.
            if ((List != null) && (List.SelectedItem is LogItem))
            {
                Path = ((LogItem)List.SelectedItem).Message;
                LinkName = null;
            }
            else if ((Grid != null) && (Grid.SelectedItem is LogItem))
            {
                Path = ((LogItem)Grid.SelectedItem).FileFullName;
                // A row with an empty FileFullName falls back to its FolderName.
                if (string.IsNullOrEmpty(Path))
                {
                    Path = ((LogItem)Grid.SelectedItem).FolderName;
                }
                LinkName = null;
            }
            else if ((Grid != null) && (Grid.SelectedItem is FileItemModel))
            {
                if (((FileItemModel)Grid.SelectedItem).Folder != null)
                {
                    // Example: FileName "a.txt" in a folder whose FolderFullName is "C:\data"
                    // gives Path "C:\data\a.txt" and LinkName "a.txt".
                    Path = ((FileItemModel)Grid.SelectedItem).Folder.FolderFullName + "\\" + ((FileItemModel)Grid.SelectedItem).FileName;
                    LinkName = ((FileItemModel)Grid.SelectedItem).FileName;
                }
                else
                {
                    // Without a folder, FileName is taken as a full path and is used only if that
                    // file exists; otherwise Path and LinkName stay null.
                    if (File.Exists(((FileItemModel)Grid.SelectedItem).FileName))
                    {
                        Path = ((FileItemModel)Grid.SelectedItem).FileName;
                        LinkName = System.IO.Path.GetFileName(Path);
                    }
                }
            }
            else if ((Grid != null) && (Grid.SelectedItem is FolderNode))
            {
                Path = ((FolderNode)Grid.SelectedItem).FolderFullName;
                LinkName = ((FolderNode)Grid.SelectedItem).FolderName;
            }
            else if ((Tree != null) && (Tree.SelectedItem is FolderNode))
            {
                Path = ((FolderNode)Tree.SelectedItem).FolderFullName;
                LinkName = ((FolderNode)Tree.SelectedItem).FolderName;
            }
            else
            {
                Path = null;
                LinkName = null;
            }

            // PathList covers every selected item. The type of the first selected item decides how
            // all of them are read, and each item is cast to that type.
            if (Grid != null)
            {
                if ((Grid.SelectedItems?.Count > 0) && (Grid.SelectedItems[0] is LogItem))
                {
                    // Each row adds its file if the file exists, otherwise its folder if the
                    // folder exists, otherwise nothing, so PathList can be shorter than the
                    // selection.
                    foreach (LogItem item in Grid.SelectedItems)
                    {
                        if (!string.IsNullOrEmpty(item.FileFullName)
                            && File.Exists(item.FileFullName))
                        {
                            PathList.Add(item.FileFullName);
                        }
                        else if (!string.IsNullOrEmpty(item.FolderName)
                            && Directory.Exists(item.FolderName))
                        {
                            PathList.Add(item.FolderName);
                        }
                    }
                }
                else if ((Grid.SelectedItems?.Count > 0) && (Grid.SelectedItems[0] is FileItemModel))
                {
                    // File rows are added without checking the disk. Each one is the folder path
                    // joined to the name with a backslash, or the bare FileName when the row has
                    // no folder.
                    foreach (FileItemModel item in Grid.SelectedItems)
                    {
                        if (item.Folder == null)
                        {
                            PathList.Add(item.FileName);
                        }
                        else
                        {
                            PathList.Add($"{item.Folder.FolderFullName}\\{item.FileName}");
                        }
                    }
                }
                else if (Grid.SelectedItem is FolderNode)
                {
                    // Unlike the two branches above, this branch is chosen by the focused item,
                    // not by the first selected item.
                    foreach(FolderNode item in Grid.SelectedItems)
                    {
                        PathList.Add(item.FolderFullName);
                    }
                }
            }
            else if ((Tree != null) && (Tree.SelectedItem is FolderItemModel))
            {
                PathList.Add(((FolderNode)Tree.SelectedItem).FolderFullName);
            }
        }
    }
}
