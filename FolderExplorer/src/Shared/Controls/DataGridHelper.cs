using ClosedXML.Excel;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace System.Windows.Controls.Extension
{
    /// <summary>
    /// DataGrid helpers: columns from DataGridExtension attributes, saved column widths and
    /// settings, a column chooser, export to Excel and copy to the clipboard.
    /// A column is known by its SortMemberPath, the name of its property.
    /// </summary>
    public static class DataGridHelper
    {
        /// <summary>
        /// One read-only column per property carrying DataGridExtension, in declaration order
        /// with base class properties first.
        /// </summary>
        public static void SetColumns(this DataGrid grid, Type type)
        {
            grid.AutoGenerateColumns = false;
            grid.IsReadOnly = true;
            grid.Columns.Clear();
            foreach (var property in GetProperties(type))
            {
                var attributes = property.GetCustomAttributes(typeof(DataGridExtensionAttribute), true);
                if (attributes.Length == 0)
                {
                    continue;
                }
                var attribute = (DataGridExtensionAttribute)attributes[0];
                DataGridColumn column;
                if (attribute.Type == typeof(Color))
                {
                    // The cell is filled with the brush the property gives.
                    var border = new FrameworkElementFactory(typeof(Border));
                    border.SetBinding(Border.BackgroundProperty, new Binding(property.Name) { Mode = BindingMode.OneWay });
                    column = new DataGridTemplateColumn
                    {
                        CellTemplate = new DataTemplate { VisualTree = border },
                        SortMemberPath = property.Name,
                        CanUserSort = false,
                    };
                }
                else
                {
                    var binding = new Binding(property.Name) { Mode = BindingMode.OneWay };
                    if (!string.IsNullOrEmpty(attribute.Format))
                    {
                        binding.StringFormat = attribute.Format;
                    }
                    column = new DataGridTextColumn
                    {
                        Binding = binding,
                        SortMemberPath = property.Name,
                    };
                }
                column.Header = global::Shared.Resources.Properties.GetString(attribute.Header);
                column.IsReadOnly = true;
                if (attribute.Width > 0)
                {
                    column.Width = new DataGridLength(attribute.Width);
                }
                if (!string.IsNullOrEmpty(attribute.Tooltip))
                {
                    var style = new Style(typeof(DataGridCell));
                    style.Setters.Add(new Setter(FrameworkElement.ToolTipProperty, new Binding(attribute.Tooltip) { Mode = BindingMode.OneWay }));
                    column.CellStyle = style;
                }
                grid.Columns.Add(column);
            }
        }

        /// <summary>
        /// Public instance properties, base class first, each class in declaration order. A
        /// property redeclared in a derived class keeps the place of the base one.
        /// </summary>
        private static List<PropertyInfo> GetProperties(Type type)
        {
            var types = new List<Type>();
            for (var t = type; t != null; t = t.BaseType)
            {
                types.Insert(0, t);
            }
            var properties = new List<PropertyInfo>();
            foreach (var t in types)
            {
                var declared = t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                    .OrderBy(p => p.MetadataToken);
                foreach (var property in declared)
                {
                    int index = properties.FindIndex(p => p.Name == property.Name);
                    if (index >= 0)
                    {
                        properties[index] = property;
                    }
                    else
                    {
                        properties.Add(property);
                    }
                }
            }
            return properties;
        }

        private static DataGridColumn FindColumn(DataGrid grid, string name)
        {
            return grid.Columns.FirstOrDefault(c => c.SortMemberPath == name);
        }

        /// <summary>
        /// Reads "name TAB width" lines written by ExportColumnsWidth.
        /// </summary>
        public static void ImportColumnsWidth(this DataGrid grid, string file)
        {
            if (!File.Exists(file))
            {
                return;
            }
            foreach (var line in File.ReadAllLines(file))
            {
                var fields = line.Split('\t');
                double width;
                if (fields.Length < 2 || !double.TryParse(fields[1], NumberStyles.Float, CultureInfo.InvariantCulture, out width))
                {
                    continue;
                }
                var column = FindColumn(grid, fields[0]);
                if (column != null && width > 0)
                {
                    column.Width = new DataGridLength(width);
                }
            }
        }

        public static void ExportColumnsWidth(this DataGrid grid, string file)
        {
            var lines = grid.Columns.Select(c => c.SortMemberPath + "\t" + c.ActualWidth.ToString(CultureInfo.InvariantCulture));
            File.WriteAllLines(file, lines);
        }

        /// <summary>
        /// Reads "name TAB visibility TAB display index" lines written by ExportColumnsConfig.
        /// </summary>
        public static void ImportColumnsConfig(this DataGrid grid, string file)
        {
            if (!File.Exists(file))
            {
                return;
            }
            var order = new List<KeyValuePair<int, DataGridColumn>>();
            foreach (var line in File.ReadAllLines(file))
            {
                var fields = line.Split('\t');
                Visibility visibility;
                int index;
                if (fields.Length < 3 || !Enum.TryParse(fields[1], out visibility) || !int.TryParse(fields[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out index))
                {
                    continue;
                }
                var column = FindColumn(grid, fields[0]);
                if (column == null)
                {
                    continue;
                }
                column.Visibility = visibility;
                order.Add(new KeyValuePair<int, DataGridColumn>(index, column));
            }
            // Placed from the lowest index up, each column lands where it was.
            foreach (var pair in order.OrderBy(p => p.Key))
            {
                if (pair.Key >= 0 && pair.Key < grid.Columns.Count)
                {
                    pair.Value.DisplayIndex = pair.Key;
                }
            }
        }

        /// <summary>
        /// A grid never shown has DisplayIndex -1 on every column: its position in Columns is
        /// written instead.
        /// </summary>
        public static void ExportColumnsConfig(this DataGrid grid, string file)
        {
            var lines = grid.Columns.Select(c => c.SortMemberPath + "\t" + c.Visibility + "\t" + (c.DisplayIndex < 0 ? grid.Columns.IndexOf(c) : c.DisplayIndex).ToString(CultureInfo.InvariantCulture));
            File.WriteAllLines(file, lines);
        }

        /// <summary>
        /// A context menu on the column headers with one checkable item per column to show or
        /// hide it. The last visible column cannot be hidden.
        /// </summary>
        public static void SetColumnChooser(this DataGrid grid, Window window)
        {
            var menu = new ContextMenu();
            menu.Opened += (sender, e) =>
            {
                menu.Items.Clear();
                int visible = grid.Columns.Count(c => c.Visibility == Visibility.Visible);
                foreach (var column in grid.Columns.OrderBy(c => c.DisplayIndex))
                {
                    var item = new MenuItem
                    {
                        Header = column.Header,
                        IsCheckable = true,
                        IsChecked = column.Visibility == Visibility.Visible,
                    };
                    item.IsEnabled = !(item.IsChecked && visible == 1);
                    item.Click += (s, a) =>
                    {
                        column.Visibility = item.IsChecked ? Visibility.Visible : Visibility.Collapsed;
                    };
                    menu.Items.Add(item);
                }
            };
            // The header style keeps the one the grid or the window already gives.
            var style = new Style(typeof(DataGridColumnHeader), grid.ColumnHeaderStyle ?? window.TryFindResource(typeof(DataGridColumnHeader)) as Style);
            style.Setters.Add(new Setter(FrameworkElement.ContextMenuProperty, menu));
            grid.ColumnHeaderStyle = style;
        }

        /// <summary>
        /// The visible columns in display order.
        /// </summary>
        private static List<DataGridColumn> VisibleColumns(DataGrid grid)
        {
            return grid.Columns.Where(c => c.Visibility == Visibility.Visible).OrderBy(c => c.DisplayIndex).ToList();
        }

        /// <summary>
        /// The text a cell shows: the bound value through its StringFormat; a colour cell gives
        /// its tooltip text.
        /// </summary>
        private static string CellText(DataGrid grid, DataGridColumn column, object item)
        {
            Binding binding = null;
            if (column is DataGridBoundColumn)
            {
                binding = ((DataGridBoundColumn)column).Binding as Binding;
            }
            else if (column.CellStyle != null)
            {
                binding = column.CellStyle.Setters.OfType<Setter>().Where(s => s.Property == FrameworkElement.ToolTipProperty).Select(s => s.Value).OfType<Binding>().FirstOrDefault();
            }
            if (binding == null)
            {
                return "";
            }
            object value = item;
            foreach (var name in binding.Path.Path.Split('.'))
            {
                if (value == null)
                {
                    break;
                }
                value = value.GetType().GetProperty(name)?.GetValue(value);
            }
            if (value == null)
            {
                return "";
            }
            var culture = grid.Language.GetSpecificCulture();
            if (string.IsNullOrEmpty(binding.StringFormat))
            {
                return Convert.ToString(value, culture);
            }
            string format = binding.StringFormat.Contains("{") ? binding.StringFormat : "{0:" + binding.StringFormat + "}";
            return string.Format(culture, format, value);
        }

        /// <summary>
        /// Writes the visible columns of every row, as shown, to a new workbook; the header row
        /// comes first when header is true.
        /// </summary>
        public static void ExportToExcelFile(this DataGrid grid, string file, string sheet, bool header)
        {
            var columns = VisibleColumns(grid);
            using (var workbook = new XLWorkbook())
            {
                var worksheet = workbook.Worksheets.Add(sheet);
                int row = 1;
                if (header)
                {
                    for (int i = 0; i < columns.Count; i++)
                    {
                        worksheet.Cell(row, i + 1).Value = columns[i].Header?.ToString() ?? "";
                        worksheet.Cell(row, i + 1).Style.Font.SetBold();
                    }
                    row++;
                }
                foreach (var item in grid.Items)
                {
                    for (int i = 0; i < columns.Count; i++)
                    {
                        worksheet.Cell(row, i + 1).Value = CellText(grid, columns[i], item);
                    }
                    row++;
                }
                workbook.SaveAs(file);
            }
        }

        /// <summary>
        /// Puts the visible columns of every row, as shown, on the clipboard as tab-separated
        /// lines; the header line comes first when header is true.
        /// </summary>
        public static void CopyToClipboard(this DataGrid grid, bool header)
        {
            var columns = VisibleColumns(grid);
            var text = new StringBuilder();
            if (header)
            {
                text.AppendLine(string.Join("\t", columns.Select(c => c.Header?.ToString())));
            }
            foreach (var item in grid.Items)
            {
                text.AppendLine(string.Join("\t", columns.Select(c => CellText(grid, c, item))));
            }
            Clipboard.SetText(text.ToString());
        }
    }
}
