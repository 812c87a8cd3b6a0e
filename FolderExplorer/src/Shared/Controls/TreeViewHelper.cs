namespace System.Windows.Controls.Extension
{
    public static class TreeViewHelper
    {
        /// <summary>
        /// The TreeViewItem showing item, searched through the generated containers of every
        /// level; null when it has none (a collapsed ancestor generates no containers).
        /// </summary>
        public static TreeViewItem GetTreeViewItem(this TreeView tree, object item)
        {
            return FindContainer(tree, item);
        }

        private static TreeViewItem FindContainer(ItemsControl parent, object item)
        {
            if (parent == null)
            {
                return null;
            }
            var container = parent.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
            if (container != null)
            {
                return container;
            }
            foreach (var child in parent.Items)
            {
                container = FindContainer(parent.ItemContainerGenerator.ContainerFromItem(child) as TreeViewItem, item);
                if (container != null)
                {
                    return container;
                }
            }
            return null;
        }
    }
}
