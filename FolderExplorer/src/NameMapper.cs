/*
 * Hands out increasing numeric IDs for file names and folder names, with a separate sequence for
 * each. It records every ID with its name in a sorted list, so the names can later be looked up by
 * ID.
 */
using System.Collections.Generic;

namespace FolderExplorer
{
    public class NameMapper
    {
        public SortedList<long, string> FileMapList { get; set; }
        public SortedList<long, string> FolderMapList { get; set; }

        /// <summary>
        /// One lock covers writes to both lists.
        /// </summary>
        private object lockObject;

        /// <summary>
        /// Each field holds the last ID issued. The first call returns 1, so IDs start at 1.
        /// </summary>
        private long FileNameIndex;
        private long FolderNameIndex;

        public NameMapper()
        {
            FileNameIndex = 0;
            FolderNameIndex = 0;

            lockObject = new object();
            FileMapList = new SortedList<long, string>();
            FolderMapList = new SortedList<long, string>();
        }

        /// <summary>
        /// Restarts both sequences so that the next IDs issued are 1, and empties both lists.
        /// </summary>
        public void Reset()
        {
            FileNameIndex = 0;
            FolderNameIndex = 0;

            FileMapList.Clear();
            FolderMapList.Clear();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public long GetFileNameIndex(string filename)
        {
            // Interlocked gives each caller its own ID before the lock is taken. Nothing checks
            // for names already stored, so the same name passed twice gets two IDs.
            var value = System.Threading.Interlocked.Increment(ref FileNameIndex);
            lock (lockObject)
            {
                FileMapList.Add(value, filename);
            }

            return value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public long GetFolderNameIndex(string foldername)
        {
            var value = System.Threading.Interlocked.Increment(ref FolderNameIndex);
            lock (lockObject)
            {
                FolderMapList.Add(value, foldername);
            }

            return value;
        }
    }
}
