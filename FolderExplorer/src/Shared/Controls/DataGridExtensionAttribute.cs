using System;

namespace System.Windows.Controls.Extension
{
    /// <summary>
    /// Describes the grid column of a property: header (a "{Key}" of the resources), width,
    /// string format, cell type (typeof(Color) shows a brush) and the property giving the tooltip.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DataGridExtensionAttribute : Attribute
    {
        public string Header { get; set; }
        public double Width { get; set; }
        public string Format { get; set; }
        public Type Type { get; set; }
        public string Tooltip { get; set; }
    }
}
