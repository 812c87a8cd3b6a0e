/*
 * Scans folder trees and lets the user browse, search, save and reload the results. A scan,
 * started by picking a folder or by a start-up path, adds a root FolderNode to RootFolderNode. The
 * tree view is bound to that collection, and selecting a node fills the grids for its files,
 * subfolders, error files, file types and date groups. FolderDatabase loads and saves the whole
 * tree as a .fed file on a worker task, reporting progress and start and end events that the
 * handlers here move onto the UI thread. Searches walk every root by substring or regex into a new
 * result tab next to the shared log tab. Every list gets a context menu whose items carry a
 * MenuTag: ContextMenuOpening enables them from the current selection, Menu_Click acts on them,
 * and CommandBinding_CanExecute blocks toolbar commands while a scan, load or save runs.
 */
using FolderExplorer.Model;

using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Dialogs;

using Shared;
using Shared.Core;
using Shared.Data;
using Shared.Dialog;
using Shared.Extension;
using Shared.Resources;
using Shared.Windows;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Extension;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Extension;
using System.Windows.Input;
using System.Windows.Media.Imaging;

using Window = System.Windows.Window;
using ClosedXML.Excel;
using System.Windows.Controls;
using System.Windows.Controls.Extension;
using System.Windows.Threading;

namespace FolderExplorer
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Single routed command shared by the toolbar and menus. Its string CommandParameter
        /// selects the action in both CommandBinding_CanExecute and CommandBinding_Executed.
        /// </summary>
        public static RoutedCommand Command = new RoutedCommand("Command", typeof(MainWindow));
        /// <summary>
        /// Clipboard HTML template for the Copy full path items. {0} becomes "file:" plus the path
        /// and is used as both the SourceURL header and the link target; {1} is the link text from
        /// ControlConditions.LinkName. Example: the path C:\Data with link name Data gives an
        /// anchor to file:C:\Data that reads Data.
        /// </summary>
        private const string PathUrl = "Version:0.9\r\nStartHTML:<<<<<<<1\r\nEndHTML:<<<<<<<2\r\nStartFragment:<<<<<<<3\r\nEndFragment:<<<<<<<4\r\nSourceURL: {0}\r\n<html>\r\n<body>\r\n<!--StartFragment-->\r\n<a href='{0}'>{1}</a>\r\n<!--EndFragment-->\r\n</body>\r\n</html>";
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for one property name; IsDirty is the only caller in this class.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if(PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        private object _lockObject = new object();
        /// <summary>
        /// Notifies only when the value actually changes, so setting true twice in a row raises a
        /// single notification. SelectFolder sets it to true when a scan starts.
        /// </summary>
        public bool IsDirty
        {
            get 
            {
                return isdirty;
            }
            set
            {
                if (value == isdirty)
                {
                    return;
                }
                isdirty = value;
                RaisePropertyChanged(nameof(IsDirty));
            }
        }
        /// <summary>
        /// Ticks every 200 ms while a scan runs so the status bar counts grow as folders are found.
        /// SelectFolder starts it and ParseFolder_CompletedEvent stops it.
        /// </summary>
        private DispatcherTimer statusTimer;
        /// <summary>
        /// Loads and saves the .fed data file. Its IsLoading and IsSaving flags disable every
        /// command in CommandBinding_CanExecute and make Window_Closing refuse to close.
        /// </summary>
        private FolderDatabase folderDatabase;
        /// <summary>
        /// Runs folder scans and rescans. Its IsRunning result gates most commands, the Enter key
        /// search and the tree selection handler.
        /// </summary>
        private ParseFolder parseFolder;
        /// <summary>
        /// Path of the .fed file last loaded or saved successfully. It is null after ClearAll or
        /// ClearForSearch. It appears in the title and lets Save write in place without a dialog.
        /// </summary>
        private string DataFileName;
        private string ApplicationName;
        /// <summary>
        /// Set when a scan finishes and cleared by a successful save or either clear method.
        /// Together with DataFileName it decides when the SaveDatabase command is enabled.
        /// </summary>
        private bool IsDataUpdated;
        /// <summary>
        /// Search now copies the three search check boxes into these fields on the UI thread,
        /// before its worker task starts. SearchFolder then reads the copies on the worker thread
        /// instead of touching the controls.
        /// </summary>
        private bool IsSearchFolder;
        private bool IsSearchFile;
        private bool IsSearchRegex;
        /// <summary>
        /// Pattern from the last regex search, built case-insensitive and compiled. A later
        /// plain-text search leaves it unchanged.
        /// </summary>
        private Regex? SearchRegex;
        /// <summary>
        /// Default collection view of dataGridFiles' current items source, taken once in
        /// Window_Loaded for sorting and filtering.
        /// </summary>
        private ICollectionView collectionViewFiles;
        /// <summary>
        /// Top-level scanned folders. SelectFolder adds one root per scan, OpenDatabase clears and
        /// refills the collection, and the tree view is bound to it once a scan or load finishes.
        /// </summary>
        private ThreadSafeObservableCollection<FolderNode> RootFolderNode;
        /// <summary>
        /// フォルダ固有番号
        /// </summary>
        private long FolderIndex;
        /// <summary>
        /// ファイル固有番号
        /// </summary>
        private long FileIndex;
        /// <summary>
        /// エラーファイル固有番号
        /// </summary>
        private long ErrorFileIndex;
        /// <summary>
        /// 作成日付毎のグループ番号
        /// </summary>
        private long CreationDateIndex;
        /// <summary>
        /// 最終アクセス日付毎のグループ番号
        /// </summary>
        private long LastAccessDateIndex;
        /// <summary>
        /// 最終変更日付毎のグループ番号
        /// </summary>
        private long LastWriteDateIndex;
        /// <summary>
        /// ファイル種類毎のグループ番号
        /// </summary>
        private long FileTypeIndex;
        /// <summary>
        /// Backing field for IsDirty.
        /// </summary>
        private bool isdirty;
        /// <summary>
        /// Tabs of the lower status area. ResetStatusTab rebuilds the list so that it holds the log
        /// tab followed by one tab per search.
        /// </summary>
        private ObservableCollection<TabItem> collectionStatusTab { get; set; }
        private TabItem tabLog { get; set; }
        private ListBox listBoxLog {  get; set; }
        /// <summary>
        /// Every search run since the last ClearAll, in the order run. Each entry keeps its own
        /// tab, grid and result list.
        /// </summary>
        private List<SearchResult> listSearchResult { get; set; }
        /// <summary>
        /// Log entries, newest first, shown in listBoxLog through its DisplayMemberPath of Message.
        /// </summary>
        private ObservableCollection<LogItem> Log { get; set; }
        /// <summary>
        /// Start-up options read in Window_Loaded: a folder to scan, data file paths and whether
        /// the window stays open afterwards. It is null when the program starts without them.
        /// </summary>
        public CommandParameter? Parameter {  get; set; }
        /// <summary>
        /// Maps each context MenuItem created by BuildMenu to its MenuTag.
        /// </summary>
        public Hashtable hashMenuCommand { get; set; }
        /// <summary>
        /// Files under the local config folder that store each grid's column widths. The same name
        /// with the config suffix added stores that grid's column settings.
        /// </summary>
        private string columnsFile = "";
        private string columnsFolder = "";
        private string columnsErrorFile = "";
        private string columnsFileTypes = "";
        private string columnsLastAccess = "";
        private string columnsLastWrite = "";
        private string columnsCreation = "";
        /// <summary>
        /// Suffix that turns a width file name into a column settings file name. For example,
        /// View.colFile becomes View.colFileConfig.
        /// </summary>
        private readonly string config = "Config";
        /// <summary>
        /// Stores the window position and size. Window_Loaded reads it and Window_Closing writes
        /// it.
        /// </summary>
        private string windowFile = "";
        /// <summary>
        /// The /D file the scan started by /F saves to when it completes; null once saved.
        /// </summary>
        private string? saveDataPath;
        /// <summary>
        /// Builds the log tab in code, attaches a context menu to every list, composes the config
        /// file paths, creates the scanner and the database and subscribes to their events, then
        /// clears all state. InitializeComponent must run first because every later step uses named
        /// controls from the XAML. ClearAll must run last because it uses Log, RootFolderNode and
        /// parseFolder, which are created in between.
        /// </summary>
        public MainWindow()
        {
            this.Log = null;
            this.Parameter = null;
            this.hashMenuCommand = new Hashtable();
            InitializeComponent();
            // Points the shared resource lookup at this application's resources.
            // ExportFolderTreeToExcel reads its sheet and header strings through that lookup.
            Shared.Resources.Properties.SetResource("FolderExplorer.Properties.Resources");
            this.listSearchResult = new List<SearchResult>();
            collectionStatusTab = new ObservableCollection<TabItem>();
            this.tabControlStatus.ItemsSource = collectionStatusTab;
            tabLog = new TabItem();
            tabLog.Header = Properties.Resources.Log;
            tabLog.Width = 75;
            Grid grid = new Grid();
            listBoxLog = new ListBox();
            // Multiple selection lets the log's Select all, Clear selection and Copy list menu
            // items work on several lines at once.
            listBoxLog.SelectionMode = SelectionMode.Multiple;
            grid.Children.Add(listBoxLog);
            tabLog.Content = grid;
            // Shows only the log tab here, because listSearchResult is still empty.
            this.ResetStatusTab();
            this.ApplicationName = Directories.ApplicationName + " " + Directories.ApplicationVersion;
            // Each call adds a context menu, an Escape key handler and a menu-opening handler to
            // one control. The ControlType passed decides which items the menu gets.
            this.InitializeListContextMenu(listBoxLog, ControlType.Log);
            this.InitializeListContextMenu(this.dataGridFiles, ControlType.FileList);
            this.InitializeListContextMenu(this.dataGridFolders, ControlType.FolderList);
            this.InitializeListContextMenu(this.treeView, ControlType.FolderTree);
            this.InitializeListContextMenu(this.dataGridErrorFiles, ControlType.ErrorList);
            this.InitializeListContextMenu(this.dataGridLastWrite, ControlType.LastWriteDateList);
            this.InitializeListContextMenu(this.dataGridCreation, ControlType.CreateDateList);
            this.InitializeListContextMenu(this.dataGridLastAccess, ControlType.LastAccessDateList);
            this.InitializeListContextMenu(this.dataGridFileTypes, ControlType.FileTypeList);
            // Log is created only at this point, so WriteLog must not be called earlier in the
            // constructor.
            Log = new ObservableCollection<LogItem>();
            listBoxLog.ItemsSource = Log;
            listBoxLog.DisplayMemberPath = "Message";
            // Creates the config folders before their paths are composed below and read in
            // Window_Loaded.
            Directories.PrepareDirectories();
            columnsFile = Directories.LocalConfigDirectory + "\\View.colFile";
            columnsFolder = Directories.LocalConfigDirectory + "\\View.colFolder";
            columnsErrorFile = Directories.LocalConfigDirectory + "\\View.colErrorFile";
            columnsFileTypes = Directories.LocalConfigDirectory + "\\View.colFileType";
            columnsCreation = Directories.LocalConfigDirectory + "\\View.colCreation";
            columnsLastAccess = Directories.LocalConfigDirectory + "\\View.colLastAccess";
            columnsLastWrite = Directories.LocalConfigDirectory + "\\View.colLastWrite";
            windowFile = Directories.LocalConfigDirectory + "\\View.wnd";
            this.RootFolderNode = new ThreadSafeObservableCollection<FolderNode>();
            // The tree stays unbound until a scan or load finishes; both of those then bind it to
            // RootFolderNode.
            this.treeView.ItemsSource = null;
            this.folderDatabase = new FolderDatabase();
            this.parseFolder = new ParseFolder();
            // Applies the saved options and restores the search check boxes before any scanner or
            // database events are wired.
            this.LoadOptions();
            this.parseFolder.StatusEvent += OnStatusChanged;
            this.parseFolder.StartedEvent += ParseFolder_StartedEvent;
            this.parseFolder.CompletedEvent += ParseFolder_CompletedEvent;
            this.folderDatabase.StatusEvent += OnStatusChanged;
            this.folderDatabase.StartedEvent += this.FolderDatabase_StartedEvent;
            this.folderDatabase.CompletedEvent += this.FolderDatabase_CompletedEvent;
            this.folderDatabase.PropertyChanged += this.FolderDatabase_PropertyChanged;
            statusTimer = new DispatcherTimer();
            // A 200 ms period gives about five status bar refreshes per second during a scan.
            statusTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
            statusTimer.Tick += StatusTimer_Tick;
            // Leaves everything empty: no roots, an empty log, only the log tab, search disabled
            // and all counters at 1.
            this.ClearAll();
        }
        /// <summary>
        /// 共通ログ書き込み
        /// </summary>
        private void WriteLog(string log)
        {
            // Invoke is synchronous, so the entry is in Log when WriteLog returns, even when a
            // scan or search thread calls it. Inserting at index 0 keeps the newest entry at the
            // top.
            this.listBoxLog.Dispatcher.Invoke(() =>
            {
                Log.Insert(0, new LogItem(log, (FolderNode?)null));
            });
        }
        /// <summary>
        /// メイン・ログ
        /// </summary>
        private void WriteLog(string log, FolderNode? folder, Model.FileItemModel? file = null)
        {
            // Same as the plain WriteLog, but the entry also records the folder and, when given,
            // the file it refers to.
            this.listBoxLog.Dispatcher.Invoke(() =>
            {
                Log.Insert(0, new LogItem(log, file, folder));
            });
        }
        private void WriteSearchLog(string log, SearchResult result)
        {
            // Adds a line to one search's own result list, marshalled through that result's
            // control. The newest hit goes to the top.
            result.Control.Dispatcher.Invoke(() =>
            {
                result.ResultList.Insert(0, new LogItem(log, (FolderNode?)null));
            });
        }
        /// <summary>
        /// A file hit gets a LogItem that holds both the file and its folder; a folder hit holds
        /// only the folder. dataGridSearchResult_SelectionChanged and ListAndGrid_MouseDoubleClick
        /// use these to find the tree node or the path on disk.
        /// </summary>
        private void WriteSearchLog(string log, SearchResult result, FolderNode? folder, Model.FileItemModel? file = null)
        {
            result.Control.Dispatcher.Invoke(() =>
            {
                if(file == null)
                {
                    result.ResultList.Insert(0, new LogItem(log, folder));
                }
                else
                {
                    result.ResultList.Insert(0, new LogItem(log, file, folder));
                }
            });
        }
        /// <summary>
        /// Row filter attached to the file view in Window_Loaded. It accepts every row.
        /// </summary>
        bool Filter(object obj)
        {
            return true;
        }
        /// <summary>
        /// ステータスタブの初期化
        /// </summary>
        private void ResetStatusTab()
        {
            // Rebuilds the tab list from scratch: the log tab, then each search tab in the order
            // the searches ran. It is called after every change to listSearchResult.
            this.collectionStatusTab.Clear(); 
            this.collectionStatusTab.Add(this.tabLog);
            foreach (var item in this.listSearchResult)
            {
                this.collectionStatusTab.Add(item.Tab);
            }
            // The log tab is always selected afterwards, so Search focuses its own tab again once
            // its walk ends.
            this.tabLog.IsSelected = true;
            this.tabLog.Focus();
        }
        /// <summary>
        /// The title is the application name and version, plus " - " and the data file path when
        /// one is set, for example "App 1.0 - C:\scan.fed".
        /// </summary>
        private void UpdateApplicationTitle()
        {
            if (string.IsNullOrWhiteSpace(this.DataFileName))
            {
                this.Title = ApplicationName;
            }
            else
            {
                this.Title = ApplicationName + " - " + DataFileName;
            }
        }
        /// <summary>
        /// フォルダ選択
        /// </summary>
        private void SelectFolder(string targetfolder)
        {
            // Starts a scan of targetfolder, asking for a folder first when the argument is null
            // or blank. If the dialog is cancelled the name stays blank and nothing happens.
            using (var dialog = new CommonOpenFileDialog())
            {
                dialog.IsFolderPicker = true;
                dialog.InitialDirectory = Properties.Settings.Default.ParseFolderPath;
                dialog.EnsurePathExists = true;
                dialog.RestoreDirectory = false;
                dialog.Title = Properties.Resources.PleaseSelectParseFolder;
                if (string.IsNullOrWhiteSpace(targetfolder))
                {
                    if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
                    {
                        targetfolder = dialog.FileName;
                        // Remembers the parent of the chosen folder as the next starting point:
                        // choosing C:\Work\Proj stores C:\Work.
                        Properties.Settings.Default.ParseFolderPath = System.IO.Path.GetDirectoryName(dialog.FileName);
                        Properties.Settings.Default.Save();
                    }
                }
                if (!string.IsNullOrWhiteSpace(targetfolder))
                {
                    // Options are reloaded before every scan, so changes saved in the options
                    // dialog take effect without a restart.
                    this.LoadOptions();
                    bool found = false;
                    // Case-insensitive duplicate check against the roots already present. C:\Data
                    // and c:\data count as the same folder, so a second scan of it is refused with
                    // an error box.
                    foreach (var node in this.RootFolderNode) 
                    {
                        if(node.FolderFullName.ToLower() == targetfolder.ToLower())
                        {
                            found = true;
                        }
                    }
                    if(found) 
                    {
                        System.Windows.MessageBox.Show(Properties.Resources.MessageAlreadyExplored, Properties.Resources.MessageErrorTitle, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                        return;
                    }
                    // A path that does not exist is dropped without a message. This also covers a
                    // start-up path that has disappeared.
                    if (System.IO.Directory.Exists(targetfolder))
                    {
                        // ClearForSearch keeps RootFolderNode, the log and the search tabs but
                        // blanks the path box, so the path is written after it.
                        this.ClearForSearch();
                        this.textBoxPath.Text = targetfolder;
                        this.IsDirty = true;
                        // Setting the source to null and back makes the tree rebind to the
                        // collection.
                        this.treeView.ItemsSource = null;
                        this.treeView.ItemsSource = RootFolderNode;
                        // Reading Result blocks until Parse returns the root node. That node is
                        // then added as a new top-level entry, and the status timer starts
                        // refreshing the counts.
                        Task<FolderNode> t = this.parseFolder.Parse(targetfolder);
                        this.RootFolderNode.Add(t.Result);
                        this.statusTimer.Start();
                    }
                }
            }
        }
        /// <summary>
        /// 指定したフォルダ下の更新
        /// </summary>
        private async Task UpdateFolder(FolderNode node)
        {
            // Rescans a folder that is already in the tree. A null node means the tree's current
            // selection.
            if (node == null)
            {
                node = (FolderNode)this.treeView.SelectedItem;
            }
            // When there is no node, or its folder no longer exists on disk, an error box is shown
            // and nothing is rescanned.
            if (node != null && System.IO.Directory.Exists(node.FolderFullName))
            {
                await this.parseFolder.Update(node);
            }
            else
            {
                System.Windows.MessageBox.Show(Properties.Resources.MessageNoTarget, Properties.Resources.MessageErrorTitle, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// フォルダ内検索
        /// </summary>
        private async void Search(string key)
        {
            // Runs one search over every root and shows the hits in a new tab. The tab is added
            // and listed before the walk starts, so it appears at once without a header; the
            // header with the hit count is set when the walk ends.
            Task? task = null;
            SearchResult result = new SearchResult();
            result.ResultList = new ObservableCollection<LogItem>();
            result.DataGrid = new DataGrid();
            // The result grid's columns come from FileFolderItemModel, so file hits and folder
            // hits share one layout.
            result.DataGrid.SetColumns(typeof(Model.FileFolderItemModel));
            result.DataGrid.SelectionMode = DataGridSelectionMode.Extended;
            result.DataGrid.MouseDoubleClick += ListAndGrid_MouseDoubleClick;
            // Selecting a hit reveals its folder in the tree, and double-clicking a hit opens it.
            result.DataGrid.SelectionChanged += dataGridSearchResult_SelectionChanged;
            result.DataGrid.ItemsSource = result.ResultList;
            this.InitializeListContextMenu(result.DataGrid, ControlType.SearchResult);
            Grid tabGrid = new Grid();
            // A result that carries a ListBox shows that list in the tab; otherwise the DataGrid
            // built above is shown.
            if (result.ListBox != null)
            {
                tabGrid.Children.Add(result.ListBox);
            }
            else
            {
                tabGrid.Children.Add(result.DataGrid);
            }
            result.Tab = new TabItem();
            result.Tab.Content = tabGrid;
            // The tab's Tag points back to its SearchResult.
            result.Tab.Tag = result;
            this.listSearchResult.Add(result);
            this.ResetStatusTab();
            // These values are copied on the UI thread because SearchFolder reads them on the
            // worker thread. Changing a check box during a running search does not affect it.
            this.IsSearchFolder = this.checkBoxSearchFolder.IsChecked.Value;
            this.IsSearchFile = this.checkBoxSearchFile.IsChecked.Value;
            this.IsSearchRegex = this.checkBoxSearchRegex.IsChecked.Value;
            
            // An invalid pattern makes the Regex constructor throw. The error box is shown and
            // task stays null, so the walk is skipped, but the start and end log lines and a hit
            // count of 0 are still written.
            if (this.IsSearchRegex)
            {
                try
                {
                    this.SearchRegex = new Regex(key, RegexOptions.IgnoreCase | RegexOptions.Compiled);
                    // The Task returned by the lambda is discarded, so the outer task ends when
                    // SearchFolderMain returns. SearchFolder awaits only its own recursive calls,
                    // none of which yield, so the whole walk has finished by that point.
                    task = new Task(() => SearchFolderMain(this.RootFolderNode, this.SearchRegex, result));
                }
                catch
                {
                    System.Windows.MessageBox.Show(Properties.Resources.MessageErrorInvalidRegularExpression, Properties.Resources.MessageErrorTitle, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            }
            else
            {
                task = new Task(() => SearchFolderMain(this.RootFolderNode, key, result));
            }
            WriteLog(Properties.Resources.LogStartSearch);
            if (task != null)
            {
                task.Start();
                await task;
            }
            // Example: 12 hits give the log line "LogSearchCompleted 12 LogItemsFound" (each word
            // being the resource text) and the tab header "TabSearchResult : 12".
            WriteLog(Properties.Resources.LogSearchCompleted + " " + result.ResultList.Count + " " + Properties.Resources.LogItemsFound);
            result.Tab.Header = $"{Properties.Resources.TabSearchResult} : {result.ResultList.Count}";
            result.Tab.Focus();
        }
        /// <summary>
        /// Walks each root in RootFolderNode in turn with the substring matcher.
        /// </summary>
        async Task SearchFolderMain(ThreadSafeObservableCollection<FolderNode> nodes, string key, SearchResult result)
        {
            foreach (FolderNode node in nodes)
            {
                await SearchFolder(node, key, result);
            }
        }
        /// <summary>
        /// Same walk as above, using the regex matcher.
        /// </summary>
        async Task SearchFolderMain(ThreadSafeObservableCollection<FolderNode> nodes, Regex regex, SearchResult result)
        {
            foreach (FolderNode node in nodes)
            {
                await SearchFolder(node, regex, result);
            }
        }
        /// <summary>
        /// Depth-first, with each folder handled before its children: the folder's own name is
        /// tested, then each of its file names, then each subfolder. Matching is a case-insensitive
        /// ordinal substring test, so the key "rep" matches Report.docx. Hits are inserted at the
        /// top of the list, so the last hit found is shown first.
        /// </summary>
        async Task SearchFolder(FolderNode node, string key, SearchResult result)
        {
            if (this.IsSearchFolder && node.FolderName.Contains(key, StringComparison.OrdinalIgnoreCase))
            {
                this.WriteSearchLog($"{node.FolderFullName}", result, node);
            }
            if (this.IsSearchFile)
            {
                foreach (var file in node.Files)
                {
                    if (file.FileName.Contains(key, StringComparison.OrdinalIgnoreCase))
                    {
                        // A file hit is logged as the folder path plus a backslash plus the file
                        // name, for example C:\Data\Report.docx.
                        this.WriteSearchLog($"{node.FolderFullName}\\{file.FileName}", result, node, file);
                    }
                }
            }
            foreach (FolderNode subfolder in node.Children)
            {
                await SearchFolder(subfolder, key, result);
            }
        }
        /// <summary>
        /// Regex version of SearchFolder. IsMatch finds the pattern anywhere in the name unless the
        /// pattern is anchored, and case is ignored because of the options the Regex was built
        /// with.
        /// </summary>
        async Task SearchFolder(FolderNode node, Regex regex, SearchResult result)
        {
            if (this.IsSearchFolder && regex.IsMatch(node.FolderName))
            {
                this.WriteSearchLog($"{node.FolderFullName}", result, node);
            }
            if (this.IsSearchFile)
            {
                foreach (var file in node.Files)
                {
                    if (regex.IsMatch(file.FileName))
                    {
                        this.WriteSearchLog($"{node.FolderFullName}\\{file.FileName}", result, node, file);
                    }
                }
            }
            foreach (FolderNode subfolder in node.Children)
            {
                await SearchFolder(subfolder, regex, result);
            }
        }
        private void OptionsDialog()
        {
            // Edits GlobalOptions.Options in a PropertyDialog centred on this window. For a window
            // 1200 wide at Left 100, the 740-wide dialog gets Left = 100 + (1200 - 740) / 2 = 330.
            LoadOptions();
            PropertyDialog dialog = new PropertyDialog();
            dialog.ItemSource = GlobalOptions.Options;
            dialog.Width = 740;
            dialog.Height = 880;
            dialog.Left = Left + (this.Width - dialog.Width) / 2;
            dialog.Top = Top + (this.Height - dialog.Height) / 2;
            // Clearing the dirty flag means it is set again only by edits made in this dialog.
            GlobalOptions.Options.IsDirty = false;
            // The editors write to the options at once, so Cancel puts back the values they had.
            OptionModel original = new OptionModel();
            GlobalOptions.Options.CopyTo(original);
            if (dialog.ShowDialog() == true)
            {
                // OK writes the options to storage; any other way of closing restores the copy
                // taken above.
                GlobalOptions.Save();
            }
            else
            {
                original.CopyTo(GlobalOptions.Options);
            }
        }
        private void FileAndFolderPropertyDialog(Control control)
        {
            // Opens a property dialog for the selected item of a DataGrid or TreeView. Files and
            // search hits (LogItem) get the file dialog, and folder items in a grid or a folder
            // node in the tree get the folder dialog. Any other control or selection does nothing.
            DataGrid? grid = null;
            TreeView? tree = null;
            if (control is DataGrid)
            {
                grid = (DataGrid)control;
            }
            else if (control is TreeView)
            {
                tree = (TreeView)control;
            }
            if (grid?.SelectedItem is Model.FileItemModel || grid?.SelectedItem is LogItem)
            {
                FilePropertyDialog dialog = new FilePropertyDialog(grid.SelectedItem);
                dialog.PositionToCenter(this);
                dialog.ShowDialog();
            }
            else if (grid?.SelectedItem is FolderItemModel || tree?.SelectedItem is FolderNode)
            {
                // grid is null only when the control was a TreeView, so in that case the tree's
                // selection is passed.
                FolderPropertyDialog dialog = new FolderPropertyDialog(grid != null ? grid.SelectedItem : tree.SelectedItem);
                dialog.PositionToCenter(this);
                dialog.ShowDialog();
            }
        }
        private void LoadOptions()
        {
            // Reloads the global options and keeps ThreadCount between 1 and
            // Define.MaxThreadCount. Zero or a negative value becomes 1, and a value above the
            // maximum becomes the maximum.
            GlobalOptions.Load();
            GlobalOptions.Options.ThreadCount = Math.Min(Define.MaxThreadCount, GlobalOptions.Options.ThreadCount);
            GlobalOptions.Options.ThreadCount = Math.Max(1, GlobalOptions.Options.ThreadCount);
            // Also restores the three search check boxes from user settings; Window_Closing writes
            // them back.
            checkBoxSearchFolder.IsChecked = Properties.Settings.Default.SearchFolder;
            checkBoxSearchFile.IsChecked = Properties.Settings.Default.SearchFile;
            checkBoxSearchRegex.IsChecked = Properties.Settings.Default.SearchRegex;
        }
        private void SaveOptions()
        {
            GlobalOptions.Save();
        }
        /// <summary>
        /// データを消去する
        /// </summary>
        public void ClearAll()
        {
            // Drops all scanned or loaded data, the log, every search tab and the data file name,
            // unbinds every grid and resets the numbering counters to 1. Search stays disabled
            // until a scan or load completes.
            Log.Clear();
            listSearchResult.Clear();
            // Emptying the roots also disables ClearData, Search, SaveDatabase and SaveDatabaseAs,
            // because each of them needs at least one root.
            this.RootFolderNode.Clear();
            this.parseFolder.Clear();
            this.dataGridFiles.ItemsSource = null;
            this.dataGridErrorFiles.ItemsSource = null;
            this.dataGridFolders.ItemsSource = null;
            this.dataGridFileTypes.ItemsSource = null;
            this.dataGridCreation.ItemsSource = null;
            this.dataGridLastAccess.ItemsSource = null;
            this.dataGridLastWrite.ItemsSource = null;
            this.statusLabelStatus.Text = "";
            this.textBoxPath.Text = "";
            this.DataFileName = null;
            this.IsDataUpdated = false;
            this.UpdateApplicationTitle();
            this.textBoxSearch.IsEnabled = false;
            // Runs after listSearchResult is cleared, so only the log tab remains.
            this.ResetStatusTab();
            this.ResetIndex();
        }
        /// <summary>
        /// Every counter restarts at 1. ParseFolder_CompletedEvent calls this before renumbering
        /// the whole tree.
        /// </summary>
        private void ResetIndex()
        {
            this.FolderIndex = 1;
            this.FileIndex = 1;
            this.ErrorFileIndex = 1;
            this.CreationDateIndex = 1;
            this.LastAccessDateIndex = 1;
            this.LastWriteDateIndex = 1;
            this.FileTypeIndex = 1;
        }
        public void ClearForSearch()
        {
            // Lighter reset used before adding another scan. It keeps RootFolderNode, the log, the
            // search tabs and the counters. It unbinds the grids, clears the scanner, forgets the
            // data file name and the unsaved flag, and disables search.
            this.parseFolder.Clear();
            this.dataGridFiles.ItemsSource = null;
            this.dataGridErrorFiles.ItemsSource = null;
            this.dataGridFolders.ItemsSource = null;
            this.dataGridFileTypes.ItemsSource = null;
            this.dataGridCreation.ItemsSource = null;
            this.dataGridLastAccess.ItemsSource = null;
            this.dataGridLastWrite.ItemsSource = null;
            this.statusLabelStatus.Text = "";
            this.textBoxPath.Text = "";
            this.DataFileName = null;
            this.IsDataUpdated = false;
            this.UpdateApplicationTitle();
            this.textBoxSearch.IsEnabled = false;
            this.ResetStatusTab();
        }
        public async void OpenDatabase(string filename)
        {
            // Set only when the file was chosen in the dialog, so a failed load of a path given at
            // start-up shows no message.
            bool IsUI = false;
            if (string.IsNullOrWhiteSpace(filename) || !System.IO.File.Exists(filename))
            {
                // ダイアログを出して選択させる
                OpenFileDialog openFileDialog = new OpenFileDialog();
                // Loads a .fed file into RootFolderNode on a worker task. A blank or missing
                // filename brings up the open dialog first; if that dialog is cancelled, the file
                // test below fails and nothing is loaded.
                if (!string.IsNullOrWhiteSpace(Properties.Settings.Default.OpenFilePath))
                {
                    openFileDialog.InitialDirectory = System.IO.Path.GetDirectoryName(Properties.Settings.Default.OpenFilePath);
                }
                openFileDialog.FileName = Properties.Settings.Default.OpenFilePath;
                openFileDialog.CheckFileExists = true;
                openFileDialog.CheckPathExists = true;
                openFileDialog.Title = Properties.Resources.LoadDatabase;
                openFileDialog.DefaultExt = "fed";
                // The filter offers .fed files first and all files second.
                openFileDialog.Filter = "FolderExplorer Database " + "*.fed" + "|*.fed|" + "All files" + "|*.*";
                openFileDialog.Multiselect = false;
                openFileDialog.RestoreDirectory = false;
                if (openFileDialog.ShowDialog() == true)
                {
                    filename = openFileDialog.FileName;
                    Properties.Settings.Default.OpenFilePath = openFileDialog.FileName;
                    Properties.Settings.Default.Save();
                    IsUI = true;
                }
            }
            if (!string.IsNullOrWhiteSpace(filename) && System.IO.File.Exists(filename))
            {
                // The using block calls Dispose on folderDatabase once the load and the UI restore
                // below are done.
                using (this.folderDatabase)
                {
                    // The old roots are removed and the tree unbound before loading, so the tree
                    // does not show partly loaded data.
                    this.RootFolderNode.Clear();
                    this.treeView.ItemsSource = null;
                    Task<bool> t = new Task<bool>(() =>
                    {
                        // Open runs off the UI thread. Progress reaches the bar through
                        // FolderDatabase_PropertyChanged.
                        return this.folderDatabase.Open(filename, RootFolderNode);
                    });
                    this.progressStatus.Value = 0;
                    this.textBlockProgressLabel.Visibility = Visibility.Visible;
                    this.progressStatus.Visibility = Visibility.Visible;
                    this.textBlockProgressNumber.Visibility = Visibility.Visible;
                    t.Start();
                    await t;
                    // Only a successful load sets DataFileName, so after a failed load the title
                    // shows no file name.
                    if(t.Result == false) 
                    {
                        if (IsUI)
                        {
                            System.Windows.MessageBox.Show(Properties.Resources.MessageFailedToLoad, Properties.Resources.MessageFailedToLoadTitle, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                        }
                    }
                    else
                    {
                        this.DataFileName = filename;
                    }
                    // The tree is rebound whether or not the load succeeded.
                    this.treeView.ItemsSource = RootFolderNode;
                    // The counters continue from the values stored in the database, so later
                    // numbering carries on from them instead of restarting.
                    this.FolderIndex = this.folderDatabase.FolderIndex;
                    this.FileIndex = this.folderDatabase.FileIndex;
                    this.ErrorFileIndex = this.folderDatabase.ErrorFileIndex;
                    this.CreationDateIndex = this.folderDatabase.CreationDateIndex;
                    this.LastAccessDateIndex = this.folderDatabase.LastAccessDateIndex;
                    this.LastWriteDateIndex = this.folderDatabase.LastWriteDateIndex;
                    this.FileTypeIndex = this.folderDatabase.FileTypeIndex;
                    this.textBlockProgressLabel.Visibility = Visibility.Hidden;
                    this.progressStatus.Visibility = Visibility.Hidden;
                    this.textBlockProgressNumber.Visibility = Visibility.Hidden;
                    // Search is enabled after any load attempt, including a failed one.
                    this.textBoxSearch.IsEnabled = true;
                    this.UpdateApplicationTitle();
                }
            }
        }
        public async void SaveDatabase(string filename)
        {
            // A null name, or a file that no longer exists, brings up the save dialog. "Save as"
            // always passes null to force it. The /D file is saved without it.
            if ((string.IsNullOrWhiteSpace(filename) || !System.IO.File.Exists(filename)) && (filename == null || filename != this.saveDataPath))
            {
                // ダイアログを出して選択させる
                SaveFileDialog dialog = new SaveFileDialog();
                if (!string.IsNullOrWhiteSpace(Properties.Settings.Default.OpenFilePath))
                {
                    dialog.InitialDirectory = System.IO.Path.GetDirectoryName(Properties.Settings.Default.OpenFilePath);
                }
                dialog.FileName = Properties.Settings.Default.OpenFilePath;
                dialog.CheckFileExists = false;
                dialog.RestoreDirectory = false;
                dialog.Title = Properties.Resources.SaveData;
                dialog.DefaultExt = "fed";
                // A save dialog is used with CheckFileExists off, so the user can type a new name.
                dialog.Filter = "FolderExplorer database (*.fed)" + "|*.fed|" + "All" + "|*.*";
                if (dialog.ShowDialog() == true)
                {
                    filename = dialog.FileName;
                    // The chosen path is remembered as the starting point for both the open and
                    // save dialogs.
                    Properties.Settings.Default.OpenFilePath = filename;
                    Properties.Settings.Default.Save();
                }
            }
            // A cancelled dialog leaves filename null, and nothing is saved.
            if (!string.IsNullOrWhiteSpace(filename))
            {
                using (this.folderDatabase)
                {
                    this.progressStatus.Value = 0;
                    this.textBlockProgressLabel.Visibility = Visibility.Visible;
                    this.progressStatus.Visibility = Visibility.Visible;
                    this.textBlockProgressNumber.Visibility = Visibility.Visible;
                    // The progress total is the folder count plus the file count of the first root
                    // only, then increased by 7/20 using integer arithmetic. Example: 800 folders
                    // and 200 files give 1000, then 1000 + 7000 / 20 = 1350.
                    this.folderDatabase.TotalCount = this.RootFolderNode[0].FolderFolderCount + this.RootFolderNode[0].FolderFileCount;
                    this.folderDatabase.TotalCount = this.folderDatabase.TotalCount + (this.folderDatabase.TotalCount * 7) / 20;
                    Task<bool> t = new Task<bool>(() =>
                    {
                        // Save runs off the UI thread and writes every root in RootFolderNode.
                        return this.folderDatabase.Save(filename, this.RootFolderNode);
                    });
                    t.Start();
                    await t;
                    // Once written, the file is the current one, as after a load.
                    if (t.Result)
                    {
                        // After a successful save the file becomes the current one, and
                        // SaveDatabaseAs becomes available.
                        this.DataFileName = filename;
                        this.IsDataUpdated = false;
                        this.UpdateApplicationTitle();
                    }
                    this.textBlockProgressLabel.Visibility = Visibility.Hidden;
                    this.progressStatus.Visibility = Visibility.Hidden;
                    this.textBlockProgressNumber.Visibility = Visibility.Hidden;
                }
            }
        }
        private string? SelectExcelFileToSave(string title)
        {
            // Asks for an .xlsx path, confirming before overwriting, and returns null when
            // cancelled. AddExtension appends .xlsx to a name typed without an extension.
            string? strFileName = null;
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = "Excel file" + "|*.xlsx|" + "All" + "|*.*";
            dialog.DefaultExt = "xlsx";
            dialog.Title = title;
            dialog.AddExtension = true;
            dialog.CheckFileExists = false;
            dialog.CheckPathExists = true;
            dialog.RestoreDirectory = true;
            dialog.FilterIndex = 0;
            dialog.OverwritePrompt = true;
            if (dialog.ShowDialog() == true)
            {
                strFileName = dialog.FileName;
            }
            return strFileName;
        }
        private MenuItem BuildMenu(string? iconurl, string header, Control control, ControlType controltype, ContextMenuCommand menuid, string? Gesture = null)
        {
            // Creates one context MenuItem wired to Menu_Click. The MenuTag records the control,
            // the control type and the command, so one click handler serves every menu. A blank
            // iconurl gives no icon, and a blank Gesture gives no shortcut text.
            Image ico = new Image();
            MenuItem item = new MenuItem();
            item.Click += this.Menu_Click;
            item.Header = header;
            item.IsCheckable = false;
            if (!string.IsNullOrWhiteSpace(iconurl))
            {
                // Icons load from pack URIs inside the application's own resources.
                ico.Source = new BitmapImage(new Uri(iconurl));
                item.Icon = ico;
            }
            if (!string.IsNullOrWhiteSpace(Gesture))
            {
                item.InputGestureText = Gesture;
            }
            MenuTag tag = new MenuTag
            {
                Control = control,
                ControlType = controltype,
                MenuID = menuid
            };
            item.Tag = tag;
            // Hashtable.Add throws when the key is already present. Each item here is newly
            // created, so keys never repeat.
            this.hashMenuCommand.Add(item, tag);
            return item;
        }
        private void InitializeListContextMenu(Control control, ControlType controltype)
        {
            // Builds the context menu for one list. Example: a FileList gets Select all, Clear
            // selection, a separator, Export, Copy list, Open in Explorer, Copy full path, Open,
            // Edit, a separator, Copy file, Cut, Delete, a separator and Properties. The folder
            // tree gets only Export, Update, a separator and Properties.
            ContextMenu popupMenu = new ContextMenu();
            ContextMenuTag tag = new ContextMenuTag();
            // The tree has no select-all or clear-selection items and no Copy list item.
            if (controltype != ControlType.FolderTree)
            {
                popupMenu.Items.Add(BuildMenu(null, Properties.Resources.MenuSelectAll, control, controltype, ContextMenuCommand.SelectAll));
                popupMenu.Items.Add(BuildMenu("pack://application:,,,/Resources/Icons/selection_delete.ico", Properties.Resources.MenuClearSelection, control, controltype, ContextMenuCommand.ClearSelection));
                popupMenu.Items.Add(new Separator());
            }
            popupMenu.Items.Add(BuildMenu("pack://application:,,,/Resources/Icons/save_as.ico", Properties.Resources.MenuExportListToFile, control, controltype, ContextMenuCommand.ExportList));
            if (controltype != ControlType.FolderTree)
            {
                popupMenu.Items.Add(BuildMenu("pack://application:,,,/Resources/Icons/copy.ico", Properties.Resources.MenuCopyList, control, controltype, ContextMenuCommand.CopyList));
            }
            // Only lists whose rows are files or folders on disk get the Explorer, copy-path, open
            // and edit items.
            if (controltype == ControlType.SearchResult || controltype == ControlType.FileList || controltype == ControlType.FolderList)
            {
                popupMenu.Items.Add(BuildMenu("pack://application:,,,/Resources/Icons/folder_open.ico", Properties.Resources.MenuOpenInExplorer, control, controltype, ContextMenuCommand.OpenInFileExplorer));
                popupMenu.Items.Add(BuildMenu("pack://application:,,,/Resources/Icons/element_copy.ico", Properties.Resources.MenuCopyFullPath, control, controltype, ContextMenuCommand.CopyFullPath));
                popupMenu.Items.Add(BuildMenu(null, Properties.Resources.MenuOpen, control, controltype, ContextMenuCommand.OpenFile));
                popupMenu.Items.Add(BuildMenu("pack://application:,,,/Resources/Icons/pencil.ico", Properties.Resources.MenuEdit, control, controltype, ContextMenuCommand.EditFile));
                popupMenu.Items.Add(new Separator());
                // Folder lists get no file clipboard or delete items.
                if (controltype != ControlType.FolderList)
                {
                    popupMenu.Items.Add(BuildMenu("pack://application:,,,/Resources/Icons/element_copy.ico", Properties.Resources.MenuCopyFile, control, controltype, ContextMenuCommand.CopyFileToClipboard));
                    popupMenu.Items.Add(BuildMenu("pack://application:,,,/Resources/Icons/cut.ico", Properties.Resources.MenuCut, control, controltype, ContextMenuCommand.CutFile));
                    popupMenu.Items.Add(BuildMenu("pack://application:,,,/Resources/Icons/delete.ico", Properties.Resources.MenuDelete, control, controltype, ContextMenuCommand.DeleteFile));
                    popupMenu.Items.Add(new Separator());
                }
                popupMenu.Items.Add(BuildMenu("pack://application:,,,/Resources/Icons/list_style_bullets.ico", Properties.Resources.MenuProperty, control, controltype, ContextMenuCommand.Property));
            }
            else if (controltype == ControlType.FolderTree)
            {
                popupMenu.Items.Add(BuildMenu("pack://application:,,,/Resources/Icons/refresh.ico", Properties.Resources.MenuUpdate, control, controltype, ContextMenuCommand.UpdateFolder));
                popupMenu.Items.Add(new Separator());
                popupMenu.Items.Add(BuildMenu("pack://application:,,,/Resources/Icons/list_style_bullets.ico", Properties.Resources.MenuProperty, control, controltype, ContextMenuCommand.Property));
            }
            // The ContextMenuTag on the menu records the owning control and type, in the same way
            // MenuTag does for each item.
            tag.Control = control;
            tag.ControlType = controltype;
            popupMenu.Tag = tag;
            // Escape clears the selection in any control that has one of these menus.
            control.KeyDown += Control_KeyDown;
            control.ContextMenu = popupMenu;
            // The items are enabled or disabled each time the menu opens, based on the selection
            // at that moment.
            control.ContextMenuOpening += this.ContextMenu_ContextMenuOpening;
        }
        private void UpdateStatusBarLabel()
        {
            // Sums the folder count, file count and size over all roots. The totals are shown with
            // thousands grouping, for example 1234567 as 1,234,567 in a culture that groups with
            // commas.
            long folders = 0;
            long files = 0;
            long size = 0;
            foreach (FolderNode item in this.RootFolderNode)
            {
                folders += item.FolderFolderCount;
                files += item.FolderFileCount;
                size += item.FolderSize;
            }
            this.statusLabelStatus.Text = $"{Properties.Resources.statusFolderCount} : {folders:#,0} / {Properties.Resources.TotalFileCount} : {files:#,0} / {Properties.Resources.statusTotalFileSize} : {size:#,0}";
        }
        private void StatusTimer_Tick(object? sender, EventArgs e)
        {
            // The timer calls this on the UI thread, so it reads the live counters of a running
            // scan directly.
            this.UpdateStatusBarLabel();
        }
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enables a command by its string parameter. CanExecute starts false, so every early
            // return leaves the command disabled. While the database is loading or saving nothing
            // is enabled, not even About, and an unknown or non-string parameter is never enabled.
            string? parameter;
            if (e.Parameter is string)
            {
                parameter = e.Parameter as string;
            }
            else
            {
                parameter = null;
            }
            if (this.folderDatabase != null)
            {
                if (this.folderDatabase.IsLoading || this.folderDatabase.IsSaving)
                {
                    return;
                }
            }
            switch (parameter)
            {
                case "Parse":
                    if (!this.parseFolder.IsRunning())
                    {
                        e.CanExecute = true;
                    }
                    return;
                case "Update":
                    // Update also needs a node selected in the tree, because UpdateFolder(null)
                    // rescans the selection.
                    if (!this.parseFolder.IsRunning() && treeView.SelectedItem != null)
                    {
                        e.CanExecute = true;
                    }
                    return;
                case "ClearData":
                    if (!this.parseFolder.IsRunning() && this.RootFolderNode.Count > 0)
                    {
                        e.CanExecute = true;
                    }
                    return;
                case "Cancel":
                    // Cancel is the only command that is enabled while a scan runs.
                    if (this.parseFolder.IsRunning())
                    {
                        e.CanExecute = true;
                    }
                    return;
                case "Search":
                    // Search needs data, no running scan, non-blank text, and at least one of the
                    // folder or file check boxes.
                    if (!this.parseFolder.IsRunning() && this.RootFolderNode.Count > 0 && !string.IsNullOrWhiteSpace(this.textBoxSearch.Text))
                    {
                        if (this.checkBoxSearchFolder.IsChecked.Value || this.checkBoxSearchFile.IsChecked.Value)
                        {
                            e.CanExecute = true;
                        }
                    }
                    return;
                case "OpenDatabase":
                    if (!this.parseFolder.IsRunning())
                    {
                        e.CanExecute = true;
                    }
                    return;
                case "SaveDatabase":
                    // Enabled when there is data, no scan is running, and either the data came
                    // from a scan not yet saved or a data file name exists. This means a loaded
                    // and unchanged file can still be saved again.
                    if (this.RootFolderNode.Count > 0 && !this.parseFolder.IsRunning() && !(!IsDataUpdated && string.IsNullOrWhiteSpace(DataFileName)))
                    {
                        e.CanExecute = true;
                    }
                    return;
                case "SaveDatabaseAs":
                    // Save as needs a current data file name, so before the first save only
                    // SaveDatabase is offered.
                    if (RootFolderNode.Count > 0 && !this.parseFolder.IsRunning() && !string.IsNullOrWhiteSpace(DataFileName))
                    {
                        e.CanExecute = true;
                    }
                    return;
                case "Options":
                    if (!this.parseFolder.IsRunning())
                    {
                        e.CanExecute = true;
                    }
                    return;
                case "About":
                    {
                        e.CanExecute = true;
                    }
                    break;
            }
        }
        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Runs the action named by the string parameter. The async helpers are started without
            // waiting, so this handler returns while a load, save or rescan is still running;
            // CanExecute's checks are what keep other commands blocked meanwhile.
            string? parameter;
            if (e.Parameter is string)
            {
                parameter = e.Parameter as string;
            }
            else
            {
                parameter = null;
            }
            switch (parameter)
            {
                case "Parse":
                    // null makes SelectFolder ask for a folder.
                    this.SelectFolder(null);
                    break;
                case "Update":
                    this.UpdateFolder(null);
                    break;
                case "Cancel":
                    this.parseFolder.Cancel();
                    break;
                case "ClearData":
                    this.ClearAll();
                    break;
                case "OpenDatabase":
                    this.OpenDatabase(null);
                    break;
                case "SaveDatabase":
                    // With a current file that still exists this saves in place; otherwise the
                    // save dialog appears.
                    this.SaveDatabase(DataFileName);
                    break;
                case "SaveDatabaseAs":
                    // null always brings up the save dialog.
                    this.SaveDatabase(null);
                    break;
                case "Options":
                    this.OptionsDialog();
                    break;
                case "Search":
                    this.Search(textBoxSearch.Text);
                    break;
                case "About":
                    DialogAbout dialog = new DialogAbout();
                    dialog.ShowDialog();
                    break;
            }
        }
        /// <summary>
        /// フォルダ解析の終了処理
        /// </summary>
        private void ParseFolder_CompletedEvent(object? sender, FolderEventArgs e)
        {
            // Runs when a scan ends. It stops the live counts, renumbers every folder, file, error
            // file and group across all roots, then on the UI thread rebinds the tree, enables
            // search, marks the data as unsaved and refreshes the status bar.
            this.statusTimer.Stop();
            this.WriteLog(Properties.Resources.LogCleanup);
            // Counters restart at 1 before the whole tree is renumbered, so numbers are recomputed
            // over all roots after every scan.
            this.ResetIndex();
            // The first root's own ID is set to 0 before numbering starts.
            this.RootFolderNode[0].ID = 0;
            foreach (FolderNode item in this.RootFolderNode)
            {
                // The counters are passed by ref, so whatever NumberingIDs advances for one root
                // carries on into the next root instead of restarting.
                FolderNode.NumberingIDs(item, ref this.FolderIndex, ref this.FileIndex, ref this.ErrorFileIndex, ref this.CreationDateIndex, ref this.LastAccessDateIndex, ref this.LastWriteDateIndex, ref this.FileTypeIndex);
            }
            this.WriteLog(Properties.Resources.LogParseCompleted);
            // The UI work is marshalled with Dispatcher.Invoke, so the handler works from
            // whichever thread raises the event.
            this.Dispatcher.Invoke(() =>
            {
                this.Focus();
                this.StatusTimer_Tick(null, null);
                this.toolbar.Focus();
                this.treeView.ItemsSource = this.RootFolderNode;
                this.textBoxSearch.IsEnabled = true;
                // Marks the scan result as unsaved, which is what enables SaveDatabase before any
                // file name exists.
                this.IsDataUpdated = true;
                this.UpdateStatusBarLabel();
                // The scan started by /F saves its data to the /D file once, with no dialog.
                if (!string.IsNullOrWhiteSpace(this.saveDataPath))
                {
                    this.SaveDatabase(this.saveDataPath);
                    this.saveDataPath = null;
                }
            });
        }
        /// <summary>
        /// フォルダ解析の開始処理
        /// </summary>
        private void ParseFolder_StartedEvent(object? sender, FolderEventArgs e)
        {
            // Moves focus on the UI thread when a scan starts. A focus change also makes WPF's
            // command manager requery CanExecute, so the toolbar buttons pick up the running
            // state.
            this.Dispatcher.Invoke(() =>
            {
                this.Focus();
                this.toolbar.Focus();
            });
        }
        /// <summary>
        /// フォルダ解析時のクイックログ用のイベント処理
        /// </summary>
        private void OnStatusChanged(object? sender, FolderEventArgs e)
        {
            // Puts each status message from the scanner or the database into the log. WriteLog
            // marshals again, and Invoke called from the UI thread runs the delegate directly.
            this.Dispatcher.Invoke(() =>
            {
                this.WriteLog(e.Message);
            });
        }
        /// <summary>
        /// 保存・読み込みの開始処理（データ更新のイベント）
        /// </summary>
        private void FolderDatabase_StartedEvent(object? sender, FolderEventArgs e)
        {
            // When a load or save starts, moving focus makes the command manager requery, so the
            // commands disable while IsLoading or IsSaving is set.
            this.Dispatcher.Invoke(() =>
            {
                this.Focus();
                this.toolbar.Focus();
            });
        }
        private void FolderDatabase_CompletedEvent(object? sender, FolderEventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                // When a load or save finishes, the status bar counts are refreshed from the
                // current tree, and moving focus requeries the command state.
                this.Focus();
                this.UpdateStatusBarLabel();
                this.toolbar.Focus();
            });
        }
        private void FolderDatabase_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Mirrors FolderDatabase.Progress in the progress bar and its label. A value below 0
            // or above 100 is shown as 0; a value of 42.37 is shown as 42.4%.
            double rate = 0;
            this.Dispatcher.Invoke(() =>
            {
                rate = ((FolderDatabase)sender).Progress;
                if (rate < 0 || rate > 100)
                {
                    rate = 0;
                }
                // F1 rounds to one decimal place, so 99.96 is shown as 100.0%.
                this.textBlockProgressNumber.Text = string.Format("{0:F1}%", rate);
                this.progressStatus.Value = rate;
            });
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Restores the window position, builds each grid's columns, applies saved layouts and
            // the splitter width, then acts on the start-up parameters.
            this.LoadPosition(this.windowFile);
            // SetColumns must create the columns from the model type before the saved widths and
            // column settings can be applied to them.
            this.dataGridFiles.SetColumns(typeof(Model.FileItemModel));
            this.dataGridFiles.ImportColumnsWidth(columnsFile);
            this.dataGridFiles.ImportColumnsConfig(columnsFile + config);
            this.dataGridFiles.SetColumnChooser(this);
            this.dataGridFolders.Focus();
            this.dataGridFolders.SetColumns(typeof(FolderNode));
            this.dataGridFolders.ImportColumnsWidth(columnsFolder);
            this.dataGridFolders.ImportColumnsConfig(columnsFolder + config);
            this.dataGridFolders.SetColumnChooser(this);
            this.dataGridErrorFiles.SetColumns(typeof(Model.FileErrorItemModel));
            this.dataGridErrorFiles.ImportColumnsWidth(this.columnsErrorFile);
            this.dataGridErrorFiles.ImportColumnsConfig(columnsErrorFile + config);
            this.dataGridErrorFiles.SetColumnChooser(this);
            this.dataGridFileTypes.SetColumns(typeof(Model.FileListByTypeModel));
            this.dataGridFileTypes.ImportColumnsWidth(this.columnsFileTypes);
            this.dataGridFileTypes.ImportColumnsConfig(columnsFileTypes + config);
            this.dataGridFileTypes.SetColumnChooser(this);
            this.dataGridCreation.SetColumns(typeof(Model.FileListByCreationDateModel));
            this.dataGridCreation.ImportColumnsWidth(this.columnsCreation);
            this.dataGridCreation.ImportColumnsConfig(columnsCreation + config);
            this.dataGridCreation.SetColumnChooser(this);
            this.dataGridLastAccess.SetColumns(typeof(Model.FileListByLastAccessDateModel));
            this.dataGridLastAccess.ImportColumnsWidth(this.columnsLastAccess);
            this.dataGridLastAccess.ImportColumnsConfig(columnsLastAccess + config);
            this.dataGridLastAccess.SetColumnChooser(this);
            this.dataGridLastWrite.SetColumns(typeof(Model.FileListByLastWriteDateModel));
            this.dataGridLastWrite.ImportColumnsWidth(this.columnsLastWrite);
            this.dataGridLastWrite.ImportColumnsConfig(columnsLastWrite + config);
            this.dataGridLastWrite.SetColumnChooser(this);
            // When a view exists for the current source, the file view is sorted newest first by
            // Date and Filter is attached.
            collectionViewFiles = CollectionViewSource.GetDefaultView(this.dataGridFiles.ItemsSource);
            if (collectionViewFiles != null)
            {
                if(collectionViewFiles.CanSort)
                {
                    collectionViewFiles.SortDescriptions.Clear();
                    collectionViewFiles.SortDescriptions.Add(new SortDescription("Date", ListSortDirection.Descending));
                }
                if(collectionViewFiles.CanFilter)
                {
                    collectionViewFiles.Filter += Filter;
                }
            }
            // Restores the width of the first column of the main grid from settings.
            this.gridView.ColumnDefinitions[0].Width = new GridLength(Properties.Settings.Default.SeperatorPos);
            DateTime dt = new DateTime(2024, 12, 1);
            // After a fixed last day, the program shows an expiry message and closes instead of
            // continuing.
            if (DateTime.Compare(DateTime.Today, dt) > 0)
            {
                System.Windows.MessageBox.Show(Properties.Resources.MessageExpired, Properties.Resources.MessageExpiredTitle, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                Close();
                return;
            }
            if(Parameter != null)
            {
                // A scan path takes priority over a data file to open; only an existing directory
                // or an existing file is acted on.
                if(!string.IsNullOrWhiteSpace(Parameter.SearchPath) && System.IO.Directory.Exists(Parameter.SearchPath) )
                {
                    // saveDataPath is set before the scan starts, so the completion handler can
                    // see it and save the result.
                    this.saveDataPath = Parameter.SaveDataPath;
                    this.SelectFolder(Parameter.SearchPath);
                }
                else if(!string.IsNullOrWhiteSpace(Parameter.OpenDataPath) && System.IO.File.Exists(Parameter.OpenDataPath))
                {
                    this.OpenDatabase(Parameter.OpenDataPath);
                }
                // Without the keep-active flag, the window is asked to close right after the work
                // starts. Window_Closing refuses that close while a scan, load or save is running.
                if (!Parameter.IsKeepActive)
                {
                    Close();
                }
            }
        }
        /// <summary>
        /// ウィンドウを閉じる前の処理
        /// </summary>
        private void Window_Closing(object? sender, CancelEventArgs e)
        {
            // Closing is refused while a parse runs or the database is loading or saving. Layout
            // and settings are written only when the close goes ahead.
            if(this.parseFolder.IsRunning() || this.folderDatabase.IsLoading || this.folderDatabase.IsSaving) 
            {
                System.Windows.MessageBox.Show(Properties.Resources.IsRunning, Properties.Resources.IsRunningTitle, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                // Cancelling the close leaves the window open with the running work untouched.
                e.Cancel = true;
                return;
            }
            // Writes the window position, the splitter width, each grid's column widths and column
            // settings, and the search check boxes. The user settings are saved once, at the end.
            this.SavePosition(this.windowFile);
            Properties.Settings.Default.SeperatorPos = gridView.ColumnDefinitions[0].Width.Value;
            this.dataGridFiles.ExportColumnsWidth(this.columnsFile);
            this.dataGridFolders.ExportColumnsWidth(this.columnsFolder);
            this.dataGridErrorFiles.ExportColumnsWidth(this.columnsErrorFile);
            this.dataGridFileTypes.ExportColumnsWidth(this.columnsFileTypes);
            this.dataGridCreation.ExportColumnsWidth(this.columnsCreation);
            this.dataGridLastAccess.ExportColumnsWidth(this.columnsLastAccess);
            this.dataGridLastWrite.ExportColumnsWidth(this.columnsLastWrite);
            this.dataGridFiles.ExportColumnsConfig(this.columnsFile + config);
            this.dataGridFolders.ExportColumnsConfig(this.columnsFolder + config);
            this.dataGridErrorFiles.ExportColumnsConfig(this.columnsErrorFile + config);
            this.dataGridFileTypes.ExportColumnsConfig(this.columnsFileTypes + config);
            this.dataGridCreation.ExportColumnsConfig(this.columnsCreation + config);
            this.dataGridLastAccess.ExportColumnsConfig(this.columnsLastAccess + config);
            this.dataGridLastWrite.ExportColumnsConfig(this.columnsLastWrite + config);
            Properties.Settings.Default.SearchFolder = this.checkBoxSearchFolder.IsChecked.Value;
            Properties.Settings.Default.SearchFile = this.checkBoxSearchFile.IsChecked.Value;
            Properties.Settings.Default.SearchRegex = this.checkBoxSearchRegex.IsChecked.Value;
            Properties.Settings.Default.Save();
        }
        private void dataGridFiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
        }
        private void dataGridFolders_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
        }
        private void dataGridErrorFiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
        }
        private void treeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Shows the selected folder's contents in every grid. While a scan is running, the
            // grids keep their previous content.
            FolderNode node = (FolderNode)this.treeView.SelectedItem;
            if (node != null && !this.parseFolder.IsRunning())
            {
                this.dataGridFiles.ItemsSource = node.Files;
                this.dataGridErrorFiles.ItemsSource = node.ErrorFiles;
                // Children is copied into a list, so the folder grid does not follow later changes
                // to the node's children until the selection changes again.
                this.dataGridFolders.ItemsSource = node.Children.ToList();
                // The date and type grids show the Values of the node's grouping dictionaries, one
                // row per group.
                this.dataGridCreation.ItemsSource = node.FilesByCreation.Values;
                this.dataGridLastAccess.ItemsSource = node.FilesByLastAccess.Values;
                this.dataGridLastWrite.ItemsSource = node.FilesByLastWrite.Values;
                this.dataGridFileTypes.ItemsSource = node.FileTypeList.Values;
                // Focuses the tree item container for the node when one has been generated.
                TreeViewItem? item = this.treeView.GetTreeViewItem(node);
                item?.Focus();
            }
        }
        private void dataGridFileTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
        }
        private void dataGridSearchResult_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selecting a search hit reveals its folder in the tree. Each ancestor is expanded,
            // the folder itself is marked selected, the layout is updated so its tree item exists,
            // and focus goes back to the result list.
            if(sender is ListBox || sender is DataGrid)
            {
                System.Windows.Controls.Primitives.Selector control = (System.Windows.Controls.Primitives.Selector)sender;
                if(control.SelectedItem != null && control.SelectedItem is LogItem)
                {
                    LogItem item = (LogItem)control.SelectedItem;
                    if (item.Folder != null)
                    {
                        FolderNode folder = item.Folder;
                        // Only the folders above the hit are expanded, not the hit's own folder.
                        while (folder.Parent != null)
                        {
                            folder = folder.Parent;
                            folder.IsExpanded = true;
                        }
                        item.Folder.IsSelected = true;
                        this.treeView.UpdateLayout();
                        control.Focus();
                    }
                }
            }
        }
        private void ListAndGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Opens the double-clicked file or folder with Process.Start. For a ListBox the path
            // is the log message; for a file row it is the folder plus the file name; for a folder
            // row it is the full path.
            string? target = null;
            if (sender is ListBox)
            {
                if(((ListBox)sender).SelectedItem != null && ((ListBox)sender).SelectedItem is LogItem)
                {
                    LogItem item = (LogItem)((ListBox)sender).SelectedItem;
                    target = item.Message;
                }
            }
            else if (sender is DataGrid)
            {
                if (((DataGrid)sender).SelectedItem != null && ((DataGrid)sender).SelectedItem is Model.FileItemModel)
                {
                    Model.FileItemModel item = (Model.FileItemModel)((DataGrid)sender).SelectedItem;
                    target = $"{item.Folder.FolderFullName}\\{item.FileName}";
                }
                else if (((DataGrid)sender).SelectedItem != null && ((DataGrid)sender).SelectedItem is FolderNode)
                {
                    FolderNode item = (FolderNode)((DataGrid)sender).SelectedItem;
                    target = $"{item.FolderFullName}";
                }
                else if (((DataGrid)sender).SelectedItem is LogItem)
                {
                    // A search hit: a file hit has FileFullName, a folder hit its full path in
                    // FolderName.
                    LogItem item = (LogItem)((DataGrid)sender).SelectedItem;
                    target = string.IsNullOrEmpty(item.FileFullName) ? item.FolderName : item.FileFullName;
                }
            }
            // File.Exists and Directory.Exists return false for a null path, so a row of any other
            // type falls through to the silent case below.
            if (System.IO.File.Exists(target) || System.IO.Directory.Exists(target))
            {
                try
                {
                    // Any exception from starting the process is shown in an error box instead of
                    // propagating.
                    Process.Start(target);
                }
                catch(Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message, Properties.Resources.MessageErrorTitle, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            }
            else if(!string.IsNullOrWhiteSpace(target))
            {
                // A path that no longer exists on disk gives an error box.
                System.Windows.MessageBox.Show(Properties.Resources.MessageFileOrFolderNotAccessible, Properties.Resources.MessageErrorTitle, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }
        private void textBoxSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Enter)
            {
                // Enter starts a search under the same run, data and non-blank text checks as the
                // Search command, but without its check box test.
                if (!this.parseFolder.IsRunning() && this.RootFolderNode.Count > 0 && !string.IsNullOrWhiteSpace(this.textBoxSearch.Text))
                {
                    this.Search(textBoxSearch.Text);
                }
            }
        }
        private void Control_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape clears the selection in both ListBox and DataGrid controls; other keys pass
            // through.
            if(e.Key == Key.Escape)
            {
                if(sender is ListBox)
                {
                    ((ListBox)sender)?.SelectedItems?.Clear();
                }
                else if(sender is DataGrid)
                {
                    ((DataGrid)sender)?.SelectedItems?.Clear();
                }
            }
        }
        private void ContextMenu_ContextMenuOpening(object? sender, ContextMenuEventArgs e)
        {
            // Sets IsEnabled on every item of the opening menu, based on a ControlConditions
            // snapshot of the control's current selection. Separators are skipped by the MenuItem
            // test.
            ControlConditions conditions = new ControlConditions(((FrameworkElement)e.Source).ContextMenu);
            foreach (object? o in conditions.ContextMenu.Items)
            {
                if (o is MenuItem)
                {
                    MenuItem item = (MenuItem)o;
                    bool canExecute = false;
                    StringBuilder sb = new StringBuilder(255);
                    // Open and Edit need one selected existing file for which FindExecutable
                    // returns more than 32, which is taken as an associated program having been
                    // found. The value depends only on the selection, so it is the same for every
                    // item.
                    if (conditions.IsSingleSelected && !string.IsNullOrEmpty(conditions.Path) && File.Exists(conditions.Path) && NativeMethods.FindExecutable(conditions.Path, null, sb) > 32)
                    {
                        canExecute = true;
                    }
                    switch (((MenuTag)item.Tag).MenuID)
                    {
                        case ContextMenuCommand.OpenInFileExplorer:
                            item.IsEnabled = conditions.IsSingleSelected;
                            break;
                        case ContextMenuCommand.CopyFullPath:
                            item.IsEnabled = conditions.IsSingleSelected;
                            break;
                        case ContextMenuCommand.OpenFile:
                            item.IsEnabled = (conditions.IsSingleSelected && conditions.IsFileOnly) && canExecute;
                            break;
                        case ContextMenuCommand.EditFile:
                            item.IsEnabled = (conditions.IsSingleSelected && conditions.IsFileOnly) && canExecute;
                            break;
                        case ContextMenuCommand.SelectAll:
                            // Select all is off for the tree, which has no multiple selection.
                            item.IsEnabled = conditions.IsItemAvailable && conditions.Tree == null;
                            break;
                        case ContextMenuCommand.ClearSelection:
                            // Clear selection needs at least one selected row.
                            item.IsEnabled = conditions.IsSingleSelected || conditions.IsMultipleSelected;
                            break;
                        case ContextMenuCommand.CopyFileToClipboard:
                            // The file clipboard and delete items need a selection made up only of
                            // files.
                            item.IsEnabled = conditions.IsFileOnly;
                            break;
                        case ContextMenuCommand.CutFile:
                            item.IsEnabled = conditions.IsFileOnly;
                            break;
                        case ContextMenuCommand.DeleteFile:
                            item.IsEnabled = conditions.IsFileOnly;
                            break;
                        case ContextMenuCommand.ExportList:
                            item.IsEnabled = conditions.IsItemAvailable;
                            break;
                        case ContextMenuCommand.CopyList:
                            item.IsEnabled = conditions.IsItemAvailable;
                            break;
                        case ContextMenuCommand.UpdateFolder:
                            // Update needs a selected tree node. For other controls Tree is null
                            // and the item is disabled, though only the tree menu has this item.
                            item.IsEnabled = conditions.Tree?.SelectedItem != null;
                            break;
                        case ContextMenuCommand.Property:
                            item.IsEnabled = conditions.IsSingleSelected;
                            break;
                    }
                }
            }
        }
        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            // Carries out a context menu click by the MenuTag's control type, then by command.
            // Each block returns once it has acted. A break falls through to the later type
            // checks, which never match a different control type, so the click ends with nothing
            // done.
            MenuItem? item = sender as MenuItem;
            // Menu items are added straight to their ContextMenu in InitializeListContextMenu, so
            // Parent is that menu.
            ControlConditions conditions = new ControlConditions((ContextMenu)item.Parent);
            // Each item is added directly to its ContextMenu, so conditions describes the control
            // that owns that menu.
            if (item.Tag is MenuTag)
            {
                MenuTag? tag = item.Tag as MenuTag;
                // Log Event
                if (tag.ControlType == ControlType.Log) 
                {
                    // The log supports select all, clear selection, export to Excel and copy; Copy
                    // file, Cut and Delete do nothing here.
                    switch (tag.MenuID)
                    {
                        case ContextMenuCommand.CopyFileToClipboard:
                        case ContextMenuCommand.CutFile:
                        case ContextMenuCommand.DeleteFile:
                            break;
                        case ContextMenuCommand.SelectAll:
                            ((ListBox)tag.Control)?.SelectAll();
                            return;
                        case ContextMenuCommand.ClearSelection:
                            ((ListBox)tag.Control)?.SelectedItems?.Clear();
                            return;
                        case ContextMenuCommand.ExportList:
                            string? filename = this.SelectExcelFileToSave(Properties.Resources.SaveData);
                            if (string.IsNullOrWhiteSpace(filename))
                            {
                                break;
                            }
                            ListBox? list = (ListBox)tag.Control;
                            if(list == null)
                            {
                                break;
                            }
                            // The log is exported as one sheet named from SheetLog.
                            list.ExportToExcelFile(filename, Properties.Resources.SheetLog);
                            return;
                        case ContextMenuCommand.CopyList:
                            ListBox? listbox = (ListBox)tag.Control;
                            if (listbox == null)
                            {
                                break;
                            }
                            listbox.CopyToClipboard();
                            return;
                    }
                }
                // DataGrid Event
                if (tag.ControlType == ControlType.ErrorList 
                    || tag.ControlType == ControlType.LastAccessDateList 
                    || tag.ControlType == ControlType.LastWriteDateList 
                    || tag.ControlType == ControlType.CreateDateList
                    || tag.ControlType == ControlType.FileTypeList)
                {
                    // The error, date-group and file-type grids share one set of actions: select
                    // all, clear selection, export and copy.
                    switch (tag.MenuID)
                    {
                        case ContextMenuCommand.CopyFileToClipboard:
                        case ContextMenuCommand.CutFile:
                        case ContextMenuCommand.DeleteFile:
                            break;
                        case ContextMenuCommand.SelectAll:
                            ((DataGrid)tag.Control)?.SelectAll();
                            return;
                        case ContextMenuCommand.ClearSelection:
                            ((DataGrid)tag.Control)?.SelectedItems?.Clear();
                            return;
                        case ContextMenuCommand.ExportList:
                            string? filename = this.SelectExcelFileToSave(Properties.Resources.SaveData);
                            if (string.IsNullOrWhiteSpace(filename))
                            {
                                break;
                            }
                            DataGrid? datagrid = (DataGrid)tag.Control;
                            if (datagrid == null)
                            {
                                break;
                            }
                            // These grids are exported under the same SheetLog sheet name as the
                            // log.
                            datagrid.ExportToExcelFile(filename, Properties.Resources.SheetLog, true);
                            return;
                        case ContextMenuCommand.CopyList:
                            DataGrid? grid = (DataGrid)tag.Control;
                            if (grid == null)
                            {
                                break;
                            }
                            grid.CopyToClipboard(true);
                            return;
                    }
                }
                // Folder Tree Event
                if (tag.ControlType == ControlType.FolderTree)
                {
                    // Every tree action ends in return, so nothing below this block runs for the
                    // tree.
                    switch (tag.MenuID)
                    {
                        case ContextMenuCommand.CutFile:
                        case ContextMenuCommand.DeleteFile:
                        case ContextMenuCommand.CopyList:
                            break;
                        case ContextMenuCommand.ExportList:
                            if (conditions.IsSingleSelected)
                            {
                                string? filename = this.SelectExcelFileToSave(Properties.Resources.SaveData);
                                if (!string.IsNullOrWhiteSpace(filename))
                                {
                                    // Writes the subtree of the selected folder. The sheet name
                                    // comes from the shared resources.
                                    ExportFolderTreeToExcel(filename, Shared.Resources.Properties.GetString("{TreeListSheetName}"));
                                    return;
                                }
                            }
                            break;
                        case ContextMenuCommand.UpdateFolder:
                            // Rescans the tree's selected folder through UpdateFolder, which reads
                            // the selection itself.
                            if (conditions.IsSingleSelected && Directory.Exists(conditions.Path))
                            {
                                this.UpdateFolder(null);
                                return;
                            }
                            break;
                        case ContextMenuCommand.OpenInFileExplorer:
                            if (conditions.IsSingleSelected && Directory.Exists(conditions.Path))
                            {
                                // Opens the folder itself, because the tree holds only folders.
                                Process.Start(conditions.Path);
                                return;
                            }
                            break;
                        case ContextMenuCommand.CopyFullPath:
                            if (conditions.IsSingleSelected)
                            {
                                DataObject dataobject = new DataObject();
                                dataobject.SetData(DataFormats.Text, conditions.Path);
                                // Puts the path on the clipboard both as plain text and as an HTML
                                // link built from PathUrl. Editors that read HTML paste a link,
                                // and plain editors paste the path.
                                dataobject.SetData(DataFormats.Html, string.Format(PathUrl, "file:" + conditions.Path, conditions.LinkName));
                                System.Windows.Clipboard.SetDataObject(dataobject);
                                return;
                            }
                            break;
                        case ContextMenuCommand.CopyFileToClipboard:
                            if (conditions.IsSingleSelected)
                            {
                                // Puts the selected folder on the clipboard as a file drop list,
                                // the format used when pasting files.
                                System.Windows.Clipboard.SetFileDropList(conditions.PathList);
                                return;
                            }
                            break;
                        case ContextMenuCommand.Property:
                            if (conditions.IsSingleSelected)
                            {
                                this.FileAndFolderPropertyDialog(conditions.Tree);
                                return;
                            }
                            break;
                    }
                    return;
                }
                // File List in Main Tab
                if (tag.ControlType == ControlType.FileList)
                {
                    // Actions for the file grid in the main tab.
                    switch (tag.MenuID)
                    {
                        case ContextMenuCommand.UpdateFolder:
                            break;
                        case ContextMenuCommand.OpenInFileExplorer:
                            if (conditions.IsSingleSelected)
                            {
                                if (Directory.Exists(conditions.Path))
                                {
                                    Process.Start(conditions.Path);
                                }
                                else
                                {
                                    FileInfo info = new FileInfo(conditions.Path);
                                    // For a file, Explorer opens on its containing folder:
                                    // C:\Data\a.txt opens C:\Data.
                                    Process.Start(info.DirectoryName);
                                }
                                return;
                            }
                            break;
                        case ContextMenuCommand.CopyFullPath:
                            if (conditions.IsSingleSelected)
                            {
                                DataObject dataobject = new DataObject();
                                dataobject.SetData(DataFormats.Text, conditions.Path);
                                dataobject.SetData(DataFormats.Html, string.Format(PathUrl, "file:" + conditions.Path, conditions.LinkName));
                                System.Windows.Clipboard.SetDataObject(dataobject);
                                return;
                            }
                            break;
                        case ContextMenuCommand.OpenFile:
                            if (conditions.IsSingleSelected)
                            {
                                StringBuilder sbd = new StringBuilder(255);
                                // Opens only an existing file that has an associated program.
                                if (File.Exists(conditions.Path) && NativeMethods.FindExecutable(conditions.Path, null, sbd) > 32)
                                {
                                    Process.Start(conditions.Path);
                                    return;
                                }
                            }
                            break;
                        case ContextMenuCommand.EditFile:
                            if(conditions.IsSingleSelected)
                            {
                                StringBuilder sbd = new StringBuilder(255);
                                if (File.Exists(conditions.Path) && NativeMethods.FindExecutable(conditions.Path, null, sbd) > 32)
                                {
                                    // Starts the file with the shell's edit verb instead of the
                                    // default open verb.
                                    ProcessStartInfo processStartInfo = new ProcessStartInfo(conditions.Path)
                                    {
                                        Verb = "edit"
                                    };
                                    // A file type with an open but no edit verb makes the start throw.
                                    try
                                    {
                                        Process.Start(processStartInfo);
                                    }
                                    catch (Exception ex)
                                    {
                                        System.Windows.MessageBox.Show(ex.Message, Properties.Resources.MessageErrorTitle, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                                    }
                                    return;
                                }
                            }
                            break;
                        case ContextMenuCommand.SelectAll:
                            // Only one of List and Grid is set, depending on the control type, so
                            // the null-conditional calls act on that one.
                            conditions.List?.SelectAll();
                            conditions.Grid?.SelectAll();
                            return;
                        case ContextMenuCommand.ClearSelection:
                            conditions.List?.SelectedItems.Clear();
                            conditions.Grid?.SelectedItems.Clear();
                            return;
                        case ContextMenuCommand.CopyFileToClipboard:
                            if (conditions.IsSingleSelected || conditions.IsMultipleSelected)
                            {
                                // All selected paths go onto the clipboard as a file drop list.
                                System.Windows.Clipboard.SetFileDropList(conditions.PathList);
                                return;
                            }
                            break;
                        case ContextMenuCommand.CutFile:
                            if (conditions.IsSingleSelected || conditions.IsMultipleSelected)
                            {
                                // Four bytes stored under the shell's Preferred DropEffect format;
                                // a paste reads this format to decide whether to move or copy the
                                // files. The clipboard is cleared first, and passing true keeps
                                // the data available after this program exits.
                                byte[] State = { 2, 0, 0, 0 };
                                MemoryStream memoryStream = new MemoryStream();
                                memoryStream.Write(State, 0, State.Length);
                                DataObject dataObject = new DataObject();
                                dataObject.SetFileDropList(conditions.PathList);
                                dataObject.SetData("Preferred DropEffect", memoryStream);
                                System.Windows.Clipboard.Clear();
                                System.Windows.Clipboard.SetDataObject(dataObject, true);
                                return;
                            }
                            break;
                        case ContextMenuCommand.DeleteFile:
                            if (conditions.IsSingleSelected || conditions.IsMultipleSelected)
                            {
                                // Deletes files first, then folders. Directory.Delete without the
                                // recursive flag succeeds only on an empty folder.
                                foreach (string file in conditions.PathList)
                                {
                                    if (System.IO.File.Exists(file))
                                    {
                                        System.IO.File.Delete(file);
                                    }
                                }
                                foreach (string folder in conditions.PathList)
                                {
                                    if (System.IO.Directory.Exists(folder))
                                    {
                                        System.IO.Directory.Delete(folder);
                                    }
                                }
                            }
                            break;
                        case ContextMenuCommand.ExportList:
                            string? filename = this.SelectExcelFileToSave(Properties.Resources.SaveData);
                            if (string.IsNullOrWhiteSpace(filename))
                            {
                                break;
                            }
                            // A ListBox is exported as a plain list and a DataGrid with the extra
                            // true flag; both use the SheetFolderExplorer sheet name.
                            if (conditions.List != null)
                            {
                                conditions.List.ExportToExcelFile(filename, Properties.Resources.SheetFolderExplorer);
                            }
                            else if (conditions.Grid != null)
                            {
                                DataGrid? grid = conditions.Grid;
                                if (grid == null)
                                {
                                    break;
                                }
                                grid.ExportToExcelFile(filename, Properties.Resources.SheetFolderExplorer, true);
                            }
                            return;
                        case ContextMenuCommand.CopyList:
                            if (conditions.List != null)
                            {
                                conditions.List.CopyToClipboard();
                            }
                            if (conditions.Grid != null)
                            {
                                conditions.Grid.CopyToClipboard(true);
                            }
                            return;
                        case ContextMenuCommand.Property:
                            if (conditions.IsSingleSelected)
                            {
                                // The grid's selected row decides whether the file or the folder
                                // dialog opens.
                                this.FileAndFolderPropertyDialog(conditions.Grid);
                            }
                            return;
                    }
                }
                if (tag.ControlType == ControlType.FolderList)
                {
                    // Folder grid: the same actions as the file grid, except that the open, edit,
                    // clipboard and delete items do nothing here.
                    switch (tag.MenuID)
                    {
                        case ContextMenuCommand.OpenFile:
                        case ContextMenuCommand.EditFile:
                        case ContextMenuCommand.CopyFileToClipboard:
                        case ContextMenuCommand.CutFile:
                        case ContextMenuCommand.DeleteFile:
                        case ContextMenuCommand.UpdateFolder:
                            break;
                        case ContextMenuCommand.OpenInFileExplorer:
                            if (conditions.IsSingleSelected)
                            {
                                // A folder row opens that folder; any other path opens its parent
                                // folder.
                                if (Directory.Exists(conditions.Path))
                                {
                                    Process.Start(conditions.Path);
                                }
                                else
                                {
                                    FileInfo info = new FileInfo(conditions.Path);
                                    Process.Start(info.DirectoryName);
                                }
                                return;
                            }
                            break;
                        case ContextMenuCommand.CopyFullPath:
                            if (conditions.IsSingleSelected)
                            {
                                DataObject dataobject = new DataObject();
                                dataobject.SetData(DataFormats.Text, conditions.Path);
                                // Same text-plus-HTML clipboard pair as in the tree and file grid.
                                dataobject.SetData(DataFormats.Html, string.Format(PathUrl, "file:" + conditions.Path, conditions.LinkName));
                                System.Windows.Clipboard.SetDataObject(dataobject);
                                return;
                            }
                            break;
                        case ContextMenuCommand.SelectAll:
                            conditions.List?.SelectAll();
                            conditions.Grid?.SelectAll();
                            return;
                        case ContextMenuCommand.ClearSelection:
                            conditions.List?.SelectedItems.Clear();
                            conditions.Grid?.SelectedItems.Clear();
                            return;
                        case ContextMenuCommand.ExportList:
                            string? filename = this.SelectExcelFileToSave(Properties.Resources.SaveData);
                            if (string.IsNullOrWhiteSpace(filename))
                            {
                                break;
                            }
                            if (conditions.List != null)
                            {
                                conditions.List.ExportToExcelFile(filename, Properties.Resources.SheetFolderExplorer);
                            }
                            else if (conditions.Grid != null)
                            {
                                DataGrid? grid = conditions.Grid;
                                if (grid == null)
                                {
                                    break;
                                }
                                grid.ExportToExcelFile(filename, Properties.Resources.SheetFolderExplorer, true);
                            }
                            return;
                        case ContextMenuCommand.CopyList:
                            if (conditions.List != null)
                            {
                                conditions.List.CopyToClipboard();
                            }
                            if (conditions.Grid != null)
                            {
                                conditions.Grid.CopyToClipboard(true);
                            }
                            return;
                        case ContextMenuCommand.Property:
                            if (conditions.IsSingleSelected)
                            {
                                this.FileAndFolderPropertyDialog(conditions.Grid);
                            }
                            return;
                    }
                }
                // Event for search result
                if (tag.ControlType == ControlType.SearchResult)
                {
                    // Search results allow the full set of file actions on hits that may be files
                    // or folders.
                    switch (tag.MenuID)
                    {
                        case ContextMenuCommand.UpdateFolder:
                            break;
                        case ContextMenuCommand.OpenInFileExplorer:
                            if (conditions.IsSingleSelected)
                            {
                                // A folder hit opens the folder itself; a file hit opens the
                                // folder containing it.
                                if (Directory.Exists(conditions.Path))
                                {
                                    Process.Start(conditions.Path);
                                }
                                else
                                {
                                    FileInfo info = new FileInfo(conditions.Path);
                                    Process.Start(info.DirectoryName);
                                }
                                return;
                            }
                            break;
                        case ContextMenuCommand.CopyFullPath:
                            if (conditions.IsSingleSelected)
                            {
                                DataObject dataobject = new DataObject();
                                dataobject.SetData(DataFormats.Text, conditions.Path);
                                dataobject.SetData(DataFormats.Html, string.Format(PathUrl, "file:" + conditions.Path, conditions.LinkName));
                                System.Windows.Clipboard.SetDataObject(dataobject);
                                return;
                            }
                            break;
                        case ContextMenuCommand.OpenFile:
                            if (conditions.IsSingleSelected)
                            {
                                StringBuilder sbd = new StringBuilder(255);
                                if (File.Exists(conditions.Path) && NativeMethods.FindExecutable(conditions.Path, null, sbd) > 32)
                                {
                                    // Open needs an existing file with an associated program, so
                                    // folder hits do nothing here.
                                    Process.Start(conditions.Path);
                                    return;
                                }
                            }
                            break;
                        case ContextMenuCommand.EditFile:
                            if (conditions.IsSingleSelected)
                            {
                                StringBuilder sbd = new StringBuilder(255);
                                if (File.Exists(conditions.Path) && NativeMethods.FindExecutable(conditions.Path, null, sbd) > 32)
                                {
                                    ProcessStartInfo processStartInfo = new ProcessStartInfo(conditions.Path)
                                    {
                                        Verb = "edit"
                                    };
                                    // A file type with an open but no edit verb makes the start throw.
                                    try
                                    {
                                        Process.Start(processStartInfo);
                                    }
                                    catch (Exception ex)
                                    {
                                        System.Windows.MessageBox.Show(ex.Message, Properties.Resources.MessageErrorTitle, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                                    }
                                    return;
                                }
                            }
                            break;
                        case ContextMenuCommand.SelectAll:
                            conditions.List?.SelectAll();
                            conditions.Grid?.SelectAll();
                            return;
                        case ContextMenuCommand.ClearSelection:
                            conditions.List?.SelectedItems.Clear();
                            conditions.Grid?.SelectedItems.Clear();
                            return;
                        case ContextMenuCommand.CopyFileToClipboard:
                            if (conditions.IsSingleSelected || conditions.IsMultipleSelected)
                            {
                                System.Windows.Clipboard.SetFileDropList(conditions.PathList);
                                return;
                            }
                            break;
                        case ContextMenuCommand.CutFile:
                            if (conditions.IsSingleSelected || conditions.IsMultipleSelected)
                            {
                                // Same cut encoding as in the file grid: a drop list together with
                                // the Preferred DropEffect value.
                                byte[] State = { 2, 0, 0, 0 };
                                MemoryStream memoryStream = new MemoryStream();
                                memoryStream.Write(State, 0, State.Length);
                                DataObject dataObject = new DataObject();
                                dataObject.SetFileDropList(conditions.PathList);
                                dataObject.SetData("Preferred DropEffect", memoryStream);
                                System.Windows.Clipboard.Clear();
                                System.Windows.Clipboard.SetDataObject(dataObject, true);
                                return;
                            }
                            break;
                        case ContextMenuCommand.DeleteFile:
                            if (conditions.IsSingleSelected || conditions.IsMultipleSelected)
                            {
                                // Files first, then folders, as in the file grid, so a result list
                                // that mixes both is handled in one pass each.
                                foreach (string file in conditions.PathList)
                                {
                                    if (System.IO.File.Exists(file))
                                    {
                                        System.IO.File.Delete(file);
                                    }
                                }
                                foreach (string folder in conditions.PathList)
                                {
                                    if (System.IO.Directory.Exists(folder))
                                    {
                                        System.IO.Directory.Delete(folder);
                                    }
                                }
                            }
                            break;
                        case ContextMenuCommand.ExportList:
                            string? filename = this.SelectExcelFileToSave(Properties.Resources.SaveData);
                            if (string.IsNullOrWhiteSpace(filename))
                            {
                                break;
                            }
                            if (conditions.List != null)
                            {
                                conditions.List.ExportToExcelFile(filename, Properties.Resources.SheetFolderExplorer);
                            }
                            else if (conditions.Grid != null)
                            {
                                DataGrid? grid = conditions.Grid;
                                if (grid == null)
                                {
                                    break;
                                }
                                grid.ExportToExcelFile(filename, Properties.Resources.SheetFolderExplorer, true);
                            }
                            return;
                        case ContextMenuCommand.CopyList:
                            if (conditions.List != null)
                            {
                                conditions.List.CopyToClipboard();
                            }
                            if (conditions.Grid != null)
                            {
                                conditions.Grid.CopyToClipboard(true);
                            }
                            return;
                        case ContextMenuCommand.Property:
                            if (conditions.IsSingleSelected)
                            {
                                // Same property dialog logic as the other grids; ending with break
                                // here has the same effect as return.
                                this.FileAndFolderPropertyDialog(conditions.Grid);
                            }
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Excelファイルにデータを書き出す
        /// </summary>
        private void ExportFolderTreeToExcel(string filename, string sheetname)
        {
            // Writes the subtree under the selected tree node to a single sheet and saves the
            // workbook to filename. Nothing is written when no node is selected, and a failed save
            // is reported in a message box.
            if(this.treeView.SelectedItem == null)
            {
                return;
            }
            using (XLWorkbook workbook = new XLWorkbook())
            {
                int depth;
                int row;
                depth = 1;
                row = 1;
                // Row 1 holds seven bold headers with a medium bottom border, then 20 narrow
                // numbered depth columns; data rows start at row 2.
                var worksheet = workbook.Worksheets.Add(sheetname);
                int column = 1;
                // Built-in number format 3 shows whole numbers with a thousands separator.
                worksheet.Column(column).Style.NumberFormat.NumberFormatId = 3;
                worksheet.Column(column).Style.Fill.SetBackgroundColor(XLColor.WhiteSmoke);
                worksheet.Cell(row, column).Style.Border.BottomBorder = XLBorderStyleValues.Medium;
                worksheet.Cell(row, column).Style.Font.SetBold();
                worksheet.Cell(row, column++).Value = Shared.Resources.Properties.GetString("{HeaderFileCount}");
                worksheet.Column(column).Style.NumberFormat.NumberFormatId = 3;
                worksheet.Column(column).Style.Fill.SetBackgroundColor(XLColor.WhiteSmoke);
                worksheet.Cell(row, column).Style.Border.BottomBorder = XLBorderStyleValues.Medium;
                worksheet.Cell(row, column).Style.Font.SetBold();
                worksheet.Cell(row, column++).Value = Shared.Resources.Properties.GetString("{HeaderTotalFileCountUnderFolder}");
                worksheet.Column(column).Style.NumberFormat.NumberFormatId = 3;
                worksheet.Column(column).Style.Fill.SetBackgroundColor(XLColor.WhiteSmoke);
                worksheet.Column(column).Width = 11;
                worksheet.Cell(row, column).Style.Border.BottomBorder = XLBorderStyleValues.Medium;
                worksheet.Cell(row, column).Style.Font.SetBold();
                worksheet.Cell(row, column++).Value = Shared.Resources.Properties.GetString("{HeaderSize}");
                worksheet.Column(column).Style.NumberFormat.NumberFormatId = 3;
                worksheet.Column(column).Style.Fill.SetBackgroundColor(XLColor.WhiteSmoke);
                worksheet.Cell(row, column).Style.Border.BottomBorder = XLBorderStyleValues.Medium;
                worksheet.Cell(row, column).Style.Font.SetBold();
                worksheet.Cell(row, column++).Value = Shared.Resources.Properties.GetString("{HeaderTotalFolderCountUnderFolder}");
                worksheet.Column(column).Style.NumberFormat.NumberFormatId = 3;
                worksheet.Column(column).Style.Fill.SetBackgroundColor(XLColor.WhiteSmoke);
                worksheet.Column(column).Width = 11;
                worksheet.Cell(row, column).Style.Border.BottomBorder = XLBorderStyleValues.Medium;
                worksheet.Cell(row, column).Style.Font.SetBold();
                worksheet.Cell(row, column++).Value = Shared.Resources.Properties.GetString("{HeaderTotalFileSize}");
                // The two share columns use a percent format with two decimals; the recursive
                // writer divides the ratios by 100 to match.
                worksheet.Column(column).Style.NumberFormat.Format = "0.00%";
                worksheet.Column(column).Style.Fill.SetBackgroundColor(XLColor.WhiteSmoke);
                worksheet.Cell(row, column).Style.Border.BottomBorder = XLBorderStyleValues.Medium;
                worksheet.Cell(row, column).Style.Font.SetBold();
                worksheet.Cell(row, column++).Value = Shared.Resources.Properties.GetString("{HeaderFileCountShare}");
                worksheet.Column(column).Style.NumberFormat.Format = "0.00%";
                worksheet.Column(column).Style.Fill.SetBackgroundColor(XLColor.WhiteSmoke);
                worksheet.Cell(row, column).Style.Border.BottomBorder = XLBorderStyleValues.Medium;
                worksheet.Cell(row, column).Style.Font.SetBold();
                worksheet.Cell(row, column++).Value = Shared.Resources.Properties.GetString("{HeaderSizeShare}");
                // Depth columns: each is 3 wide and the even-indexed ones are shaded. With depth
                // 1, the header for l goes to column 8 + l, the same cell that gets the border, so
                // the columns are labelled 1 to 20.
                for (int l = 0; l < 20; l++)
                {
                    worksheet.Column(column + l).Width = 3;
                    if ((l % 2) == 0)
                    {
                        worksheet.Column(column + l).Style.Fill.SetBackgroundColor(XLColor.GhostWhite);
                    }
                    worksheet.Cell(row, column + l).Style.Border.BottomBorder = XLBorderStyleValues.Medium;
                    worksheet.Cell(row, column + l).Style.Font.SetBold();
                    worksheet.Cell(row, column + depth - 1 + l).Value = $"{l + 1}";
                }
                row += 1;
                // Starts at depth 1 and row 2. The selected node itself is not written, only its
                // descendants.
                ExportFolderTreeToExcelRecursive(worksheet, (FolderNode)this.treeView.SelectedItem, depth, row);
                try
                {
                    // The workbook is saved inside the using block, before it is disposed.
                    workbook.SaveAs(filename);
                }
                catch(Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message, Shared.Resources.Properties.GetString("{TitleError}"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            }
        }
        /// <summary>
        /// Excelファイルに階層データを出力
        /// </summary>
        private int ExportFolderTreeToExcelRecursive(IXLWorksheet worksheet, FolderNode parent, int depth, int row)
        {
            // Writes one row per child of parent in depth-first order, each row followed at once
            // by that child's subtree. Returns the next free row so the caller continues below.
            // Example: a child A with children A1 and A2 fills rows 2, 3 and 4, and A's next
            // sibling starts at row 5.
            foreach (FolderNode node in parent.Children)
            {
                int cell = 1;
                // Count of the files directly in this folder, counted from Files.
                worksheet.Cell(row, cell++).Value = node?.Files?.Count();
                worksheet.Cell(row, cell++).Value = node.FolderFileCount;
                worksheet.Cell(row, cell++).Value = node.SizeInFolder;
                worksheet.Cell(row, cell++).Value = node.FolderFolderCount;
                worksheet.Cell(row, cell++).Value = node.FolderSize;
                // Ratios held as percentages become fractions for the percent format: 25 becomes
                // 0.25 and is shown as 25.00%.
                worksheet.Cell(row, cell++).Value = node.FileCountRatio == 0 ? 0 : (node.FileCountRatio / 100);
                worksheet.Cell(row, cell++).Value = node.SizeRatio == 0 ? 0 : (node.SizeRatio / 100);
                // cell is 8 after the seven data columns, so the name goes to column 8 at depth 1,
                // column 9 at depth 2 and so on, indenting the tree across the numbered columns.
                worksheet.Cell(row, cell + depth - 1).Value = node.FolderName;
                row += 1;
                // Only folders with children recurse, and the returned row replaces the local one.
                if (node?.Children?.Count() > 0)
                {
                    row = ExportFolderTreeToExcelRecursive(worksheet, node, depth + 1, row);
                }
            }
            // The row after the last one written, used by the caller as its next row.
            return row;
        }
    }
}
