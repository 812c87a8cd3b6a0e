using System;
using System.IO;
using System.Reflection;

namespace Shared.Core
{
    /// <summary>
    /// Name, version and per-user folders of the program.
    /// </summary>
    public static class Directories
    {
        private static Assembly ProgramAssembly => Assembly.GetEntryAssembly() ?? typeof(Directories).Assembly;

        public static string ApplicationName => ProgramAssembly.GetName().Name;

        public static string ApplicationVersion => ProgramAssembly.GetName().Version.ToString();

        /// <summary>
        /// The program's folder in the user's local application data.
        /// </summary>
        public static string LocalConfigDirectory =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ApplicationName);

        public static void PrepareDirectories()
        {
            Directory.CreateDirectory(LocalConfigDirectory);
        }
    }
}
