/*
 * A property window for a folder that uses the object passed to its constructor as its data
 * context, so its bindings display that object's values. It closes when OK is clicked or when the
 * Escape key is released.
 */
using System;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FolderExplorer.Model;
using Shared;

namespace FolderExplorer
{
    /// <summary>
    /// FolderPropertyDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class FolderPropertyDialog : Window
    {
        public FolderPropertyDialog(Object folder)
        {
            InitializeComponent();
            this.DataContext = folder;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }
    }
}
