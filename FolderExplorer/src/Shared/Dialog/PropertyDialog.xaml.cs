/*
 * Builds an editing form at run time by reflection over whatever object is assigned to ItemSource.
 * Each assignment clears gridProperties and adds one label-and-editor row per qualifying property.
 * The object becomes the DataContext, so each editor's binding by property name resolves against
 * it. BuildEditors picks the editor through BuildEditor by property type, and each bit of a
 * [Flags] enum gets its own FlagConverter that reads the live property value through reflection.
 * gridProperties and the buttons come from InitializeComponent in the constructor, which runs
 * before ItemSource can be set.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Shared.Dialog
{
    /// <summary>
    /// Edits the public writable properties of ItemSource, one row each: a CheckBox for bool, a
    /// ComboBox for an enum, a CheckBox per flag for a [Flags] enum, a TextBox for anything else
    /// (numbers, text). Captions are the DisplayName texts through Shared.Resources.Properties;
    /// properties marked [Browsable(false)] are left out. The editors write to the object at
    /// once; OK sets DialogResult true, Cancel false.
    /// </summary>
    public partial class PropertyDialog : Window
    {
        private object _ItemSource;
        /// <summary>
        /// Every assignment rebuilds the whole grid, even for the same object; null leaves the grid
        /// empty.
        /// </summary>
        public object ItemSource
        {
            get { return _ItemSource; }
            set
            {
                _ItemSource = value;
                BuildEditors();
            }
        }

        public PropertyDialog()
        {
            InitializeComponent();
            // Through GetString a missing resource shows the bare key, e.g. "OK" for "{OK}".
            Title = Shared.Resources.Properties.GetString("{OptionTitle}");
            buttonOK.Content = Shared.Resources.Properties.GetString("{OK}");
            buttonCancel.Content = Shared.Resources.Properties.GetString("{Cancel}");
        }

        private static T GetAttribute<T>(PropertyInfo property) where T : Attribute
        {
            // Inherited attributes count; with none, the cast of null gives null and callers fall
            // back with ?. and ??.
            return (T)property.GetCustomAttributes(typeof(T), true).FirstOrDefault();
        }

        private void BuildEditors()
        {
            gridProperties.Children.Clear();
            gridProperties.RowDefinitions.Clear();
            // Set before the null check so that a null ItemSource also drops the old binding
            // source.
            DataContext = _ItemSource;
            if (_ItemSource == null)
            {
                return;
            }
            foreach (var property in _ItemSource.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // GetSetMethod() returns only a public setter, so private setters are skipped too;
                // indexers cannot be bound by a plain name.
                if (!property.CanRead || !property.CanWrite || property.GetSetMethod() == null || property.GetIndexParameters().Length > 0)
                {
                    continue;
                }
                // Only an explicit Browsable(false) hides a property; no attribute means it is
                // shown.
                if (GetAttribute<BrowsableAttribute>(property)?.Browsable == false)
                {
                    continue;
                }
                // A DisplayName written as "{Key}" is looked up; a plain DisplayName or the
                // property name is shown as it is.
                string caption = Shared.Resources.Properties.GetString(GetAttribute<DisplayNameAttribute>(property)?.DisplayName ?? property.Name);
                string description = GetAttribute<DescriptionAttribute>(property)?.Description;
                FrameworkElement editor = BuildEditor(property);
                var label = new Label { Content = caption, VerticalAlignment = VerticalAlignment.Top };
                if (!string.IsNullOrEmpty(description))
                {
                    label.ToolTip = Shared.Resources.Properties.GetString(description);
                    editor.ToolTip = label.ToolTip;
                }
                editor.Margin = new Thickness(2);
                // The count before adding is the new row's index, so rows follow the order
                // GetProperties returns.
                int row = gridProperties.RowDefinitions.Count;
                gridProperties.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                Grid.SetRow(label, row);
                Grid.SetColumn(label, 0);
                Grid.SetRow(editor, row);
                Grid.SetColumn(editor, 1);
                gridProperties.Children.Add(label);
                gridProperties.Children.Add(editor);
            }
        }

        private FrameworkElement BuildEditor(PropertyInfo property)
        {
            Type type = property.PropertyType;
            // Only exact bool gets a CheckBox; bool? falls through to a TextBox.
            if (type == typeof(bool))
            {
                var check = new CheckBox { VerticalAlignment = VerticalAlignment.Center };
                check.SetBinding(CheckBox.IsCheckedProperty, new Binding(property.Name) { Mode = BindingMode.TwoWay });
                return check;
            }
            if (type.IsEnum && type.GetCustomAttributes(typeof(FlagsAttribute), false).Length > 0)
            {
                // One CheckBox per single-bit member; combined members and zero are left out.
                var panel = new WrapPanel();
                foreach (var flag in Enum.GetValues(type).Cast<object>().Distinct())
                {
                    // Example: 4 & 3 = 0 keeps 4, while 6 & 5 = 4 skips the combined value 6.
                    long bit = Convert.ToInt64(flag);
                    if (bit == 0 || (bit & (bit - 1)) != 0)
                    {
                        continue;
                    }
                    var check = new CheckBox { Content = flag.ToString(), Margin = new Thickness(0, 2, 12, 2) };
                    check.SetBinding(CheckBox.IsCheckedProperty, new Binding(property.Name)
                    {
                        Mode = BindingMode.TwoWay,
                        Converter = new FlagConverter(_ItemSource, property, bit),
                    });
                    panel.Children.Add(check);
                }
                return panel;
            }
            if (type.IsEnum)
            {
                // The items are boxed values of the property's own enum type, so SelectedItem
                // binds to the property without conversion.
                var combo = new ComboBox { ItemsSource = Enum.GetValues(type) };
                combo.SetBinding(ComboBox.SelectedItemProperty, new Binding(property.Name) { Mode = BindingMode.TwoWay });
                return combo;
            }
            var text = new TextBox();
            // Each keystroke is written back; text the binding cannot convert to the property type
            // leaves the property at its last value.
            text.SetBinding(TextBox.TextProperty, new Binding(property.Name)
            {
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
            });
            return text;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // The editors have already written to the object, so Cancel does not undo any change.
            DialogResult = true;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// Shows one flag of a [Flags] property as a check state, and sets or clears that flag in
        /// the property's current value when the box changes.
        /// </summary>
        private class FlagConverter : IValueConverter
        {
            private readonly object source;
            private readonly PropertyInfo property;
            private readonly long flag;

            public FlagConverter(object source, PropertyInfo property, long flag)
            {
                this.source = source;
                this.property = property;
                this.flag = flag;
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Example: value 5 with flag 4 gives 5 & 4 = 4, checked; with flag 2 gives 0,
                // unchecked.
                return (System.Convert.ToInt64(value) & flag) == flag;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // The current value comes from the object, not the binding, so the other bits
                // stay: 5 unchecking 4 gives 1, checking 2 gives 7.
                long current = System.Convert.ToInt64(property.GetValue(source));
                current = (value as bool? == true) ? (current | flag) : (current & ~flag);
                // Turns the number back into the property's enum type so the binding can assign
                // it.
                return Enum.ToObject(property.PropertyType, current);
            }
        }
    }
}
