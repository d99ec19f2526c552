using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Sollavik.Services;

namespace Sollavik.Dialogs
{
    /// <summary>
    /// Which column of the data file fills each column of the label rows (ExcelService.Targets).
    /// Saving edits the mapping it was given in place: a missing key leaves the column to the
    /// header recognition, an empty value keeps it unused, any other value names the file's column.
    /// </summary>
    public partial class ColumnMapDialog : Window
    {
        // The first two items of each list; the file's headers follow them.
        private const int AutoIndex = 0;
        private const int UnusedIndex = 1;

        private readonly Dictionary<string, string> _mapping;
        private readonly List<KeyValuePair<ColumnTarget, ComboBox>> _rows = new List<KeyValuePair<ColumnTarget, ComboBox>>();

        /// <summary>Set when Save changed the mapping.</summary>
        public bool Changed { get; private set; }

        public ColumnMapDialog(List<string> headers, Dictionary<string, string> mapping, string fileName)
        {
            InitializeComponent();
            _mapping = mapping;
            FileRun.Text = fileName;

            foreach (ColumnTarget target in ExcelService.Targets)
            {
                var combo = new ComboBox { Margin = new Thickness(0, 2, 0, 2) };
                combo.Items.Add(Strings.ColumnAuto());
                combo.Items.Add(Strings.ColumnUnused());
                foreach (string header in headers)
                {
                    combo.Items.Add(header);
                }

                if (!mapping.TryGetValue(target.Key, out string current))
                {
                    combo.SelectedIndex = AutoIndex;
                }
                else if (string.IsNullOrEmpty(current))
                {
                    combo.SelectedIndex = UnusedIndex;
                }
                else
                {
                    // Selected by position, so a header that reads like one of the first two items
                    // is still that header. A mapped column the file no longer has stays listed,
                    // so saving doesn't drop it.
                    int index = headers.IndexOf(current);
                    if (index < 0)
                    {
                        combo.Items.Add(current);
                        index = headers.Count;
                    }
                    combo.SelectedIndex = UnusedIndex + 1 + index;
                }

                int row = MapGrid.RowDefinitions.Count;
                MapGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                var title = new TextBlock { Text = target.Title, Margin = new Thickness(0, 0, 10, 0), VerticalAlignment = VerticalAlignment.Center };
                Grid.SetRow(title, row);
                Grid.SetRow(combo, row);
                Grid.SetColumn(combo, 1);
                MapGrid.Children.Add(title);
                MapGrid.Children.Add(combo);
                _rows.Add(new KeyValuePair<ColumnTarget, ComboBox>(target, combo));
            }
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            foreach (KeyValuePair<ColumnTarget, ComboBox> row in _rows)
            {
                string key = row.Key.Key;
                int index = row.Value.SelectedIndex;
                bool had = _mapping.TryGetValue(key, out string before);
                if (index <= AutoIndex)
                {
                    if (had)
                    {
                        _mapping.Remove(key);
                        Changed = true;
                    }
                    continue;
                }
                string value = index == UnusedIndex ? "" : (string)row.Value.SelectedItem;
                if (!had || before != value)
                {
                    _mapping[key] = value;
                    Changed = true;
                }
            }
            DialogResult = true;
        }
    }
}
