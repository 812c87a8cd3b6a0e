using System;
using System.IO;
using Shared.Core;

namespace Shared
{
    /// <summary>
    /// Appends exceptions to Exception.log in the local config directory.
    /// </summary>
    public static class Logging
    {
        private static readonly object lockObject = new object();

        private static string LogFileName => Path.Combine(Directories.LocalConfigDirectory, "Exception.log");

        public static void WriteException(Exception ex)
        {
            // Scan threads log at the same time, so writes are taken one at a time.
            lock (lockObject)
            {
                File.AppendAllText(LogFileName, $"{DateTime.Now:yyyy/MM/dd HH:mm:ss} {ex}{Environment.NewLine}");
            }
        }
    }
}
