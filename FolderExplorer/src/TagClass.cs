/*
 * Small holder classes: menu tags pair a control with its control type and, for menu entries, a
 * command; LogItem stamps a message with the current time and copies details from a folder node,
 * file or folder model; SearchResult keeps a result list together with the tab and list box or
 * data grid that shows it.
 */
using System;
using System.Extension;


namespace FolderExplorer
{
    class MenuTag
    {
        public System.Windows.Controls.Control Control { get; set; }
        public ControlType ControlType { get; set; }
        public ContextMenuCommand MenuID { get; set; }
    }

    class ContextMenuTag
    {
        public System.Windows.Controls.Control Control { get; set; }
        public ControlType ControlType { get; set; }
    }

    class LogItem :  Model.FileFolderItemModel
    {
        public LogItem(string message , FolderNode node = null)
        {
            // Prefixes the message with the local time, written with spaces around the separators,
            // then three spaces.
            Message = String.Format("{0:yyyy / MM / dd HH: mm: ss}   {1}", DateTime.Now, message);
            if( node != null)
                node.CopyTo(this);
            // With no node, FolderName and Folder stay null.
            FolderName = node?.FolderFullName;
            Folder = node;
        }

        
        public LogItem(string message, Model.FileItemModel file, FolderNode node = null)
        {
            Message = String.Format("{0:yyyy / MM / dd HH: mm: ss}   {1}", DateTime.Now, message);
            file.CopyTo(this);
            FolderName = file.Folder.FolderFullName;
            // A folder "C:\Data" and file "a.txt" give "C:\Data\a.txt".
            FileFullName = file.Folder.FolderFullName + "\\" + file.FileName;
        }

        public LogItem(string message, FolderItemModel folder, FolderNode node = null)
        {
            Message = String.Format("{0:yyyy / MM / dd HH: mm: ss}   {1}", DateTime.Now, message);
            folder.CopyTo(this);
            FolderName = folder.FolderName;
        }

        public string FileFullName { get; set; }
        public FolderNode Folder { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// Lists that show the item display the timestamped message.
        /// </summary>
        public override string ToString() => Message;
    }

    class SearchResult
    {
        public System.Collections.ObjectModel.ObservableCollection<LogItem> ResultList { get; set; }
        public System.Windows.Controls.ListBox ListBox { get; set; }
        public System.Windows.Controls.DataGrid DataGrid { get; set; }
        public System.Windows.Controls.TabItem Tab { get; set; }
        public System.Windows.Controls.Control Control { 
            // Returns the ListBox when set, otherwise the DataGrid, which may be null.
            get
            {
                if (ListBox != null)
                    return ListBox;
                return DataGrid;
            }
        }
    }
}
