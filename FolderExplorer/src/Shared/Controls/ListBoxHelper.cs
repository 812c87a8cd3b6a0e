using ClosedXML.Excel;
using System.Linq;

namespace System.Windows.Controls.Extension
{
    /// <summary>
    /// ListBox helpers: export to Excel and copy to the clipboard, one item a row as its
    /// ToString() text.
    /// </summary>
    public static class ListBoxHelper
    {
        public static void ExportToExcelFile(this ListBox list, string file, string sheet)
        {
            using (var workbook = new XLWorkbook())
            {
                var worksheet = workbook.Worksheets.Add(sheet);
                int row = 1;
                foreach (var item in list.Items)
                {
                    worksheet.Cell(row++, 1).Value = item?.ToString() ?? "";
                }
                workbook.SaveAs(file);
            }
        }

        public static void CopyToClipboard(this ListBox list)
        {
            Clipboard.SetText(string.Join(Environment.NewLine, list.Items.Cast<object>().Select(item => item?.ToString())));
        }
    }
}
