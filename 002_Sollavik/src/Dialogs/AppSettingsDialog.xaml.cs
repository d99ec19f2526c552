using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Sollavik.Models;
using Sollavik.Services;

namespace Sollavik.Dialogs
{
    /// <summary>
    /// The program's settings: default printer, how the search matches, the production date and
    /// the addresses of the update manifest and the cloud templates. Saving writes them to the
    /// settings file.
    /// </summary>
    public partial class AppSettingsDialog : Window
    {
        private readonly AppSettingsService _service;

        /// <summary>Set when Save changed and stored a setting.</summary>
        public bool Changed { get; private set; }

        public AppSettingsDialog(AppSettingsService service)
        {
            InitializeComponent();
            _service = service;
            AppSettings settings = service.Settings;

            foreach (string printer in PrintService.GetPrinters())
            {
                PrinterCombo.Items.Add(printer);
            }
            // A saved printer that isn't installed now stays listed, so saving doesn't drop it.
            if (!string.IsNullOrEmpty(settings.DefaultPrinter) && !PrinterCombo.Items.Contains(settings.DefaultPrinter))
            {
                PrinterCombo.Items.Add(settings.DefaultPrinter);
            }
            PrinterCombo.SelectedItem = settings.DefaultPrinter;

            SearchAllWordsBox.IsChecked = settings.SearchAllWords;

            // The date is stored as text and read back as AppSettings reads it; text that doesn't
            // parse leaves the picker empty.
            if (DateTime.TryParse(settings.FixedProductionDate, out DateTime fixedDate))
            {
                FixedDatePicker.SelectedDate = fixedDate;
            }
            DateModeCombo.SelectedItem = DateModeCombo.Items.OfType<ComboBoxItem>()
                .FirstOrDefault(i => (ProductionDateMode)i.Tag == settings.ProductionDateMode);
        }

        private void DateMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            bool isFixed = DateModeCombo.SelectedItem is ComboBoxItem { Tag: ProductionDateMode.Fixed };
            FixedDatePicker.Visibility = isFixed ? Visibility.Visible : Visibility.Collapsed;
            // Choosing the fixed date starts from today when no date was pinned before.
            if (isFixed && FixedDatePicker.SelectedDate == null)
            {
                FixedDatePicker.SelectedDate = DateTime.Today;
            }
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            AppSettings settings = _service.Settings;
            // Nothing chosen keeps the stored value (a mode this list doesn't offer stays as well).
            string printer = PrinterCombo.SelectedItem as string ?? settings.DefaultPrinter;
            ProductionDateMode mode = DateModeCombo.SelectedItem is ComboBoxItem { Tag: ProductionDateMode chosen }
                ? chosen : settings.ProductionDateMode;
            // The pinned date is written as the designer writes a template's; other modes keep it.
            string fixedDate = mode == ProductionDateMode.Fixed && FixedDatePicker.SelectedDate is DateTime date
                ? date.ToString(SollavikText.CanonicalDate) : settings.FixedProductionDate;
            bool searchAllWords = SearchAllWordsBox.IsChecked == true;

            Changed = printer != settings.DefaultPrinter
                || searchAllWords != settings.SearchAllWords
                || mode != settings.ProductionDateMode
                || fixedDate != settings.FixedProductionDate;
            if (Changed)
            {
                settings.DefaultPrinter = printer;
                settings.SearchAllWords = searchAllWords;
                settings.ProductionDateMode = mode;
                settings.FixedProductionDate = fixedDate;
                _service.Save();
            }
            DialogResult = true;
        }
    }
}
