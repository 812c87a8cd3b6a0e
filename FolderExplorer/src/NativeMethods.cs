using System.Runtime.InteropServices;
using System.Text;

namespace FolderExplorer
{
    internal static class NativeMethods
    {
        /// <summary>
        /// Finds the program associated with a file. A return value above 32 means success, and
        /// result then holds the program's path.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern int FindExecutable(string file, string directory, StringBuilder result);
    }
}
