/*
 * An about dialog that fills its name and version text from Directories when it is built. The
 * version is shown with "Version " in front, and the button closes the dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Shared.Core;

namespace FolderExplorer
{
    /// <summary>
    /// DialogAbout.xaml の相互作用ロジック
    /// </summary>
    public partial class DialogAbout : Window
    {
        public DialogAbout()
        {
            InitializeComponent();
            ApplicationName.Text = Directories.ApplicationName;
            ApplicationVersion.Text = "Version " + Directories.ApplicationVersion;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
