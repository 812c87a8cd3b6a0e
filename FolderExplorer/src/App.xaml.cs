/*
 * Turns the startup arguments into a CommandParameter for the main window, then shows the window.
 * Options are a slash and one letter, and /F, /D and /O each take the next argument as their
 * value.
 */
using System.Windows;

namespace FolderExplorer
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            MainWindow window = new MainWindow();

            if (e.Args.Length >= 1)
            {
                CommandParameter par = new CommandParameter();
                for (int i = 0; i < e.Args.Length; i++)
                {
                    var arg = e.Args[i];
                    if (!string.IsNullOrWhiteSpace(arg))
                    {
                        if (arg[0] == '/')
                        {
                            // Any option other than /A needs a value after it. When such an option
                            // is the last argument, the whole loop stops, and the options read
                            // before it are kept.
                            if (i + 1 >= e.Args.Length && (arg.Length < 2 || arg[1] != 'A'))
                            {
                                break;
                            }
                            // Only the second character picks the option, and the match is
                            // case-sensitive, so "/Folder" acts like /F and "/f" does nothing. An
                            // unknown letter skips only the flag itself, so the argument after it
                            // is read on its own.
                            switch (arg.Length < 2 ? '\0' : arg[1])
                            {
                                case 'F':
                                    i++;
                                    par.SearchPath = e.Args[i];
                                    par.IsKeepActive = true;
                                    break;
                                case 'D':
                                    i++;
                                    par.SaveDataPath = e.Args[i];
                                    break;
                                case 'O':
                                    i++;
                                    par.OpenDataPath = e.Args[i];
                                    par.IsKeepActive = true;
                                    break;
                                case 'A':
                                    par.IsKeepActive = true;
                                    break;
                            }
                        }
                        else
                        {
                            // A bare argument is taken as a data file to open, the same as /O. A
                            // later one replaces an earlier one.
                            par.OpenDataPath = e.Args[i];
                            par.IsKeepActive = true;
                        }
                    }
                }
                // Parameter is set only when there is at least one argument; otherwise the window
                // keeps whatever value it had.
                window.Parameter = par;
            }
            window.Show();
        }
    }
}
