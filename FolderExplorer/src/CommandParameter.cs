/*
 * Holds the search, save and open paths and the keep-active flag that are parsed from the command
 * line at startup.
 */
namespace FolderExplorer
{
    public class CommandParameter
    {
        public string SearchPath { get; set; }
        public string SaveDataPath { get; set; }
        public string OpenDataPath { get; set; }
        public bool IsKeepActive { get; set; }
    }
}
