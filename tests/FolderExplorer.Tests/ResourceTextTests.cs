using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows.Controls.Extension;
using ClosedXML.Excel;
using FolderExplorer.Model;
using Xunit;

namespace FolderExplorer.Tests
{
    /// <summary>
    /// The program's resource texts, read from the embedded resources (under Mono a
    /// ResourceManager over the WPF assembly cannot be built).
    /// </summary>
    public class ResourceTextTests
    {
        private static Dictionary<string, string> Texts()
        {
            var texts = new Dictionary<string, string>();
            var assembly = typeof(FolderNode).Assembly;
            using (var reader = new ResourceReader(assembly.GetManifestResourceStream("FolderExplorer.Properties.Resources.resources")))
            {
                foreach (DictionaryEntry entry in reader)
                {
                    texts.Add((string)entry.Key, entry.Value as string);
                }
            }
            return texts;
        }

        /// <summary>
        /// Every name of Properties.Resources has a text.
        /// </summary>
        [Fact]
        public void EveryResourceNameHasAText()
        {
            var texts = Texts();
            var names = typeof(FolderExplorer.Properties.Resources).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Where(p => p.PropertyType == typeof(string)).Select(p => p.Name).ToList();

            Assert.Equal(293, names.Count);
            Assert.DoesNotContain(names, n => !texts.ContainsKey(n) || string.IsNullOrWhiteSpace(texts[n]));
        }

        /// <summary>
        /// The "{Key}" captions of the grids MainWindow shows and of the options name resources
        /// (GetString would show the bare key otherwise).
        /// </summary>
        [Fact]
        public void GridHeadersAndOptionCaptionsNameResources()
        {
            var texts = Texts();
            var keys = new List<string>();
            foreach (var type in new[] { typeof(FileItemModel), typeof(FolderNode), typeof(FileErrorItemModel), typeof(FileListByTypeModel),
                typeof(FileListByCreationDateModel), typeof(FileListByLastAccessDateModel), typeof(FileListByLastWriteDateModel), typeof(FileFolderItemModel) })
            {
                foreach (var property in type.GetProperties())
                {
                    try
                    {
                        keys.AddRange(property.GetCustomAttributes(typeof(DataGridExtensionAttribute), true).Cast<DataGridExtensionAttribute>().Select(a => a.Header));
                    }
                    catch (TypeLoadException)
                    {
                        // Under Mono the colour columns (Type = typeof(Color)) cannot be decoded.
                    }
                }
            }
            foreach (var property in typeof(OptionModel).GetProperties())
            {
                keys.AddRange(property.GetCustomAttributes(typeof(DisplayNameAttribute), true).Cast<DisplayNameAttribute>().Select(a => a.DisplayName));
                keys.AddRange(property.GetCustomAttributes(typeof(DescriptionAttribute), true).Cast<DescriptionAttribute>().Select(a => a.Description));
            }

            Assert.Contains("{HeaderCreationDate}", keys);
            Assert.DoesNotContain(keys, k => k.StartsWith("{") && !texts.ContainsKey(k.Trim('{', '}')));
        }

        /// <summary>
        /// The sheet names the list and tree exports pass to ClosedXML are valid worksheet names.
        /// </summary>
        [Fact]
        public void SheetNamesAreValidWorksheetNames()
        {
            var texts = Texts();
            using (var workbook = new XLWorkbook())
            {
                foreach (var name in new[] { "SheetLog", "SheetFolderExplorer", "TreeListSheetName" })
                {
                    workbook.Worksheets.Add(texts[name]);
                }
            }
        }
    }
}
