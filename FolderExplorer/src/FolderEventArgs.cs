/*
 * Event data that carries an optional folder node and an optional message. Each constructor sets
 * only the values it takes, and any value it does not set stays null.
 */
using FolderExplorer.Model;
using System;

namespace FolderExplorer
{
    public class FolderEventArgs : EventArgs
    {
        public FolderEventArgs()
        {
            this.Node = null;
            this.Message = null;
        }

        public FolderEventArgs(string message)
        {
            this.Message = message;
        }

        public FolderEventArgs(FolderNode node)
        {
            this.Node = node;
        }

        public FolderEventArgs(FolderNode node, string message)
        {
            this.Node = node;
            this.Message = message;
        }

        public string Message { get; set; }

        public FolderNode Node { get; set; }
    }
}
