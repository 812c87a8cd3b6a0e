/*
 * Keeps the application's options in one static OptionModel and saves or loads it as options.cfg
 * in the local config directory. Load replaces Options with the stored model, or with a new
 * default model when the file does not exist.
 */
using Shared.Core;
using System.Extension;
using FolderExplorer.Model;

namespace FolderExplorer
{
    public static class GlobalOptions
    {
        private static readonly string OptionFileName = Directories.LocalConfigDirectory + @"\options.cfg";
        public static OptionModel Options { get; set; } = new OptionModel();

        public static void Save()
        {
            Options.SaveEx(OptionFileName);
        }

        public static void Load()
        {
            if (System.IO.File.Exists(OptionFileName))
            {
                Options = (OptionModel)OptionFileName.Load();
            }
            else
            {
                Options = new OptionModel();
            }
        }
    }
}
