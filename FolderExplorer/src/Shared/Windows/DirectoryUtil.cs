using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Shared.Windows
{
    public static class DirectoryUtil
    {
        /// <summary>
        /// The subfolders of path, read once. A folder that cannot be listed gives an empty list.
        /// </summary>
        public static List<FileData> EnumerateDirectoriesData(string path, string searchPattern, SearchOption searchOption)
        {
            try
            {
                return new DirectoryInfo(path).EnumerateDirectories(searchPattern, searchOption).Select(n => new FileData(n)).ToList();
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException || ex is IOException)
            {
                return new List<FileData>();
            }
        }

        /// <summary>
        /// The files of path, read once. A folder that cannot be listed gives an empty list; a
        /// file whose details cannot be read is listed with the reason in FileData.Error.
        /// </summary>
        public static List<FileData> EnumerateFilesData(string path, string searchPattern, SearchOption searchOption)
        {
            try
            {
                var list = new List<FileData>();
                foreach (var info in new DirectoryInfo(path).EnumerateFiles(searchPattern, searchOption))
                {
                    try
                    {
                        list.Add(new FileData(info));
                    }
                    catch (Exception ex) when (ex is UnauthorizedAccessException || ex is IOException)
                    {
                        list.Add(new FileData(info, ex.Message));
                    }
                }
                return list;
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException || ex is IOException)
            {
                return new List<FileData>();
            }
        }
    }
}
