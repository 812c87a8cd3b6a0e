/*
 * Holds a running size total and an item count, both starting at zero.
 */
using System.Windows;

namespace FolderExplorer
{
    public class FileSizeCount
    {
        public long Size;
        public long Count = 0;

        public FileSizeCount()
        {
        }
    }
}
