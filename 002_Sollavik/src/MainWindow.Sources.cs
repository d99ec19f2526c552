/*
 * Handles the main window's data sources, copy counts, product defaults and field editor.
 * OpenDataFile reads a spreadsheet into _rows through the template's column mapping. The source
 * buttons hand off to LoadWarehouse or LoadSmetaloto, after CheckSourceAccess where the SQL panel
 * is used. Product defaults and the production-date choice are written into _template, run through
 * Settings.ApplyTo and saved by PersistSettings; the suppressChanges flag keeps programmatic form
 * fills from writing back. BuildFieldList rebuilds one card per template field, and each card's
 * editors change that FieldSettings in place and refresh the preview.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Sollavik.Dialogs;
using Sollavik.Models;
using Sollavik.Services;

namespace Sollavik
{
    public partial class MainWindow : Window
    {
        private void OpenDataFile(string path)
        {
            // Any exception in the load chain is logged and shown in a box, so a bad file never
            // leaves this method by throwing.
            try
            {
                Logger.Log("Зареждам файл", path);
                // _rows is only replaced after LoadFile returns, so a file that fails to parse
                // leaves the previous rows and _sourceFilePath in place.
                _rows = _excel.LoadFile(path, _template.ColumnMapping);
                _sourceFilePath = path;
                _sourceKind = OwnerResources.bz();
                SourceLabel.Text = Path.GetFileName(path);
                // Blank manufacturers are filled before ReloadView, so the grid and preview
                // already show the defaulted values.
                ApplyProductDefaults();
                ReloadView();
                Logger.Log("Заредени записи", _rows.Count);
                SetStatus($"Заредени {_rows.Count} записа.");
            }
            catch (Exception ex)
            {
                Logger.Log("Грешка при зареждане", ex);
                MessageBox.Show("Грешка при четене на файла:\n" + ex.Message,
                    "Етикатор", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Loads with a null connection, unlike WhLoad_Click, which passes the SQL panel's fields;
        /// BtnWarehouseRefresh_Click picks between the two.
        /// </summary>
        private void ConnectButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LoadWarehouse(null);
            }
            catch (MicroinvestConfigException cex)
            {
                // A configuration problem is shown as a warning and not logged; every other
                // exception goes to the log and an error box. The specific catch must stay before
                // the general one.
                MessageBox.Show(cex.Message, "Етикатор", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (Exception ex)
            {
                Logger.Log("Грешка при свързване", ex);
                MessageBox.Show("Грешка при достъп до Микроинвест:\n" + ex.Message,
                    "Етикатор", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // ================= Модул Склад =====================================

        private bool IsSmetalotoMode()
        {
            // Both null-conditionals make this return false while the combo or its selection is
            // missing, so that case counts as the warehouse mode.
            string tag = (SourceModeCombo?.SelectedItem as ComboBoxItem)?.Tag as string;
            return tag == SmetalotoMode;
        }

        private void SourceModeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The event can fire while the XAML is still being built, before the panels exist; the
            // null check skips those early calls.
            if (MicroinvestPanel == null || SmetalotoPanel == null) return;
            bool smet = IsSmetalotoMode();
            MicroinvestPanel.Visibility = smet ? Visibility.Collapsed : Visibility.Visible;
            // In Smetaloto mode the text shows the default stock-file path with a marker telling
            // whether that file was found.
            SmetalotoPathText.Text = smet
                ? "Файл: " + SmetalotoSource.DefaultDbPath() +
                  (SmetalotoSource.IsInstalled ? " ✓" : " (не е намерен)")
                : "Няма нужда от конфигурация на сървъра.";
            SourceConnectButton.Content = smet ? "Заредете от Складова наличност" : "Заредете от Склад";
        }

        private void SourceConnectButton_Click(object sender, RoutedEventArgs e)
        {
            // Outside Smetaloto mode the click becomes a plain warehouse connect, which has its
            // own error handling.
            if (!IsSmetalotoMode()) { ConnectButton_Click(sender, e); return; }
            try
            {
                // Loads from _smetalotoPath, not from the DefaultDbPath shown in the panel text.
                LoadSmetaloto(_smetalotoPath);

            }
            catch (Exception ex)
            {
                Logger.Log("Грешка Складова наличност", ex);
                MessageBox.Show("Грешка при достъп до Складовата наличност:\n" + ex.Message,
                    "Етикатор", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Each panel is visible only for its own provider tag, so exactly one of the three shows
        /// when the tag matches one of them and none otherwise.
        /// </summary>
        private void ProviderCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SqlPanel == null) return;
            string tag = (ProviderCombo.SelectedItem as ComboBoxItem)?.Tag as string;
            // Only SqlPanel is null-checked, as the guard for the early call during window
            // construction.
            SqlPanel.Visibility = tag == ProviderSql ? Visibility.Visible : Visibility.Collapsed;
            MicroinvestPanel.Visibility = tag == ProviderMicroinvest ? Visibility.Visible : Visibility.Collapsed;
            WarehousePanel.Visibility = tag == ProviderWarehouse ? Visibility.Visible : Visibility.Collapsed;
        }

        private MicroinvestConnection WarehouseConnection()
        {
            // Server, database and user are trimmed; the password is taken exactly as typed.
            return new MicroinvestConnection
            {
                Server = WhServer.Text.Trim(),
                Database = WhDatabase.Text.Trim(),
                Username = WhUser.Text.Trim(),
                Password = WhPassword.Password
            };
        }

        /// <summary>
        /// Lists the warehouse's operation types after the plain goods list; the saved query's type
        /// is chosen while its load is on. The warehouse has been read, so it can be refreshed.
        /// </summary>
        private void FillWarehouseOptions(MicroinvestConnection connection)
        {
            warehouseOptions = WarehouseSource.LoadOperationTypes(connection, null);
            WarehouseQuery query = RowSelection.Warehouse;
            // Setting ItemsSource and SelectedIndex fires WarehouseOperationBox_SelectionChanged.
            // suppressChanges makes that handler ignore this fill, so loading the list neither
            // changes the query nor marks the template dirty.
            suppressChanges = true;
            // Entry 0 is the fixed no-operation item, so entry i+1 stands for warehouseOptions[i].
            warehouseOperationBox.ItemsSource = new[] { "(nincs operáció: árucikklista)" }.Concat(warehouseOptions.Select(t => TypeLabel(t.Code))).ToList();
            // FindIndex gives -1 when no listed type is among the query's types, and the +1 turns
            // that into entry 0. A match at warehouseOptions[2] selects entry 3, and a disabled or
            // missing query selects entry 0.
            warehouseOperationBox.SelectedIndex = query != null && query.Enabled ? warehouseOptions.FindIndex(t => query.OperTypes.Contains(t.Code)) + 1 : 0;
            suppressChanges = false;
            btnWarehouseRefresh.IsEnabled = true;
        }

        private void WarehouseOperationBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 while the list is being replaced, and that state must not be
            // read as a choice.
            if (suppressChanges || warehouseOperationBox.SelectedIndex < 0) return;
            if (warehouseOperationBox.SelectedIndex == 0)
            {
                // Choosing entry 0 turns the query off only if it is on now, so reselecting the
                // plain list does nothing a second time.
                if (RowSelection.Warehouse?.Enabled == true) WarehouseApiOff();
                return;
            }
            // The query object is created on first use and stored back into RowSelection.
            WarehouseQuery query = RowSelection.Warehouse ?? (RowSelection.Warehouse = new WarehouseQuery());
            // Index 2 maps to warehouseOptions[1] because of the leading placeholder; the list is
            // replaced by this single code, dropping any others it held.
            query.OperTypes = new List<int> { warehouseOptions[warehouseOperationBox.SelectedIndex - 1].Code };
            query.Enabled = true;
            MarkTemplateDirty();
        }

        private void BtnWarehouseRefresh_Click(object sender, RoutedEventArgs e)
        {
            // The same load as the source panel's: the SQL panel's connection when it is chosen,
            // otherwise the accounting program's own configuration.
            if ((ProviderCombo.SelectedItem as ComboBoxItem)?.Tag as string == ProviderSql) WhLoad_Click(sender, e);
            else ConnectButton_Click(sender, e);
        }

        private void WarehouseBarcodeBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Scanners usually end a code with Enter, so only that key triggers the lookup.
            if (e.Key != System.Windows.Input.Key.Enter) return;
            string code = warehouseBarcodeBox.Text.Trim();
            // The box is cleared before the lookup, so the next scan starts empty even when this
            // code is unknown.
            warehouseBarcodeBox.Clear();
            if (code.Length == 0) return;
            // Only an exact, case-sensitive match on the barcode column counts, and the first
            // matching row wins when codes repeat.
            LabelRow row = _rows.FirstOrDefault(r => RowFilter.Value(r, WarehouseSource.BarcodeColumn) == code);
            if (row == null)
            {
                SetStatus("Ismeretlen vonalkód: " + code);
                return;
            }
            tableList.SelectedItem = row;
            tableList.ScrollIntoView(row);
            // The row is selected and scrolled to in any case; the copy change happens only when
            // the scan setting is on.
            if (Settings.ScanAddsCopy) AdjustCopies(row, 1);
        }

        private bool CheckSourceAccess()
        {
            string tag = (UsageCombo.SelectedItem as ComboBoxItem)?.Tag as string;
            // Only the production usage tag passes; any other usage, or no selection, shows the
            // notice and returns false.
            if (tag == UsageProduction) return true;
            MessageBox.Show("Източникът е отключен само за производствени етикети.\n" +
                            "Сменете Подготовка да заредите ProDBB.",
                "Етикатор", MessageBoxButton.OK, MessageBoxImage.Information);
            return false;
        }

        private void WhTest_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckSourceAccess()) return;
            try
            {
                // A fresh source is built for the test with the configured price column; nothing
                // is loaded into the grid.
                var source = new WarehouseSource { PriceColumn = Settings.WarehousePriceColumn };
                string info = source.TestConnection(WarehouseConnection(), null);
                MessageBox.Show("Връзката е успешна.\n\n" + info, "Етикатор",
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                // Test failures are shown but not logged, unlike failures of the real load.
                MessageBox.Show("Неуспешна връзка:\n" + ex.Message, "Етикатор",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void WhLoad_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckSourceAccess()) return;
            try
            {
                LoadWarehouse(WarehouseConnection());

            }
            catch (Exception ex)
            {
                Logger.Log("Грешка склад", ex);
                MessageBox.Show("Грешка при зареждане от склада:\n" + ex.Message,
                    "Етикатор", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ChangeMapping_Click(object sender, RoutedEventArgs e)
        {
            // The headers are read from the file on disk again, so a path whose file has since
            // been moved or deleted is refused here.
            if (string.IsNullOrEmpty(_sourceFilePath) || !File.Exists(_sourceFilePath))
            {
                MessageBox.Show("Първо заредете файл с данни.", "Етикатор",
                    MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            List<string> headers;
            try { headers = _excel.GetHeaders(_sourceFilePath); }
            catch (Exception ex)
            {
                MessageBox.Show("Файлът не може да бъде прочетен:\n" + ex.Message,
                    "Етикатор", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            var dlg = new ColumnMapDialog(headers, _template.ColumnMapping, Path.GetFileName(_sourceFilePath))
            {
                Owner = this
            };
            // Cancel, or OK with no change, leaves everything as it was.
            if (dlg.ShowDialog() == true && dlg.Changed)
            {
                // Saving comes before the reload, so the stored template already holds the mapping
                // that the reload in OpenDataFile reads the file with.
                PersistSettings();
                OpenDataFile(_sourceFilePath);
                SetStatus("Колоните са съпоставени наново.");
            }
        }

        /// <summary>
        /// Runs on every keystroke; ApplyCopies ignores text that does not parse yet.
        /// </summary>
        private void Copies_TextChanged(object sender, TextChangedEventArgs e) => ApplyCopies();

        private void DataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // CellEditEnding fires before the edited value is committed to the row, so the
            // highlight is queued at background priority to run after the new Copies value is in
            // place.
            Dispatcher.BeginInvoke(new Action(HighlightOverCopyRows), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void UpdateTotal()
        {
            if (TotalCopiesText == null) return;
            // The total counts only _filtered, the rows passing the current filter, not all loaded
            // rows.
            TotalCopiesText.Text = $"Общо печат: {PrintQueue.Total(_filtered)} бр.";
            UpdateActionButtons();
        }

        private void SetAllCopies(int value)
        {
            // Only rows passing the filter are changed; hidden rows keep their counts.
            foreach (var row in _filtered) row.Copies = value;
            // Clearing and resetting ItemsSource makes the grid build its rows again, so the new
            // counts show without per-row notifications.
            tableList.ItemsSource = null;
            tableList.ItemsSource = _filtered;
            UpdateTotal();
        }

        private void ClearCopies_Click(object sender, RoutedEventArgs e) => SetAllCopies(0);
        private void OneCopy_Click(object sender, RoutedEventArgs e) => SetAllCopies(1);


        // ================= превю и продукти =====================================

        private void RowsGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LabelRow row = tableList.SelectedItem as LabelRow;
            // A cleared selection passes null to the preview, and UpdateIssues then clears the
            // status line.
            templatePreview.SetData(row, _template);
            UpdateIssues(row);
        }

        private void UpdateIssues(LabelRow row)
        {
            // With no row there is nothing to check, so the status is blanked instead of showing
            // stale issues.
            if (row == null) { SetStatus(""); return; }
            var issues = row.Validate(_template);
            // An empty issue list reports the label as complete; otherwise all issues are joined
            // with semicolons.
            SetStatus(issues.Count == 0 ? "Етикетът е пълен." : "Проверете: " + string.Join("; ", issues));
        }

        private void LoadSettingsIntoForm()
        {
            // Each assignment below raises a change event that ends in ProductDefaults_Changed.
            // The flag makes those calls return early, so a half-filled form is never written back
            // and saved.
            suppressChanges = true;
            AutoShelfLifeBox.IsChecked = _template.AutoShelfLife;
            ShelfLifeDaysBox.Text = _template.ShelfLifeDays.ToString(CultureInfo.InvariantCulture);
            AutoBatchBox.IsChecked = _template.AutoBatch;
            PrintLengthwiseBox.IsChecked = _template.PrintLengthwise;
            FlowLayoutBox.IsChecked = _template.FlowLayout;
            ShowBorderBox.IsChecked = _template.ShowBorder;
            BorderWidthBox.Text = FormatMm(_template.BorderWidthMm);
            BorderInsetBox.Text = FormatMm(_template.BorderInsetMm);
            BatchFormatBox.Text = _template.BatchFormat;
            ManufacturerBox.Text = _template.DefaultManufacturer;
            TechDocBox.Text = _template.DefaultTechDoc;
            AddressBox.Text = _template.CompanyAddress;
            ConsumptionBox.Text = _template.DefaultConsumption;
            BoldMarkBox.Text = _template.BoldMark;
            ItalicMarkBox.Text = _template.ItalicMark;
            UnderlineMarkBox.Text = _template.UnderlineMark;
            StrikeMarkBox.Text = _template.StrikeMark;
            AllergenMarkBox.Text = _template.AllergenMark;
            suppressChanges = false;
            // Called after the flag is cleared, so the preview reflects the freshly loaded batch
            // settings.
            UpdateDatePreview();
        }

        private void ProductDefaults_Changed(object sender, RoutedEventArgs e)
        {
            // suppressChanges is set while LoadSettingsIntoForm fills the controls, so the change
            // events fired by that fill do not write half-loaded values back and save them.
            if (suppressChanges || ConsumptionBox == null) return;
            // ConsumptionBox is checked because these events can fire while the XAML is loading,
            // before all boxes exist.
            _template.AutoShelfLife = AutoShelfLifeBox.IsChecked == true;
            // A negative or non-numeric value leaves the stored shelf life unchanged instead of
            // resetting it.
            if (int.TryParse(ShelfLifeDaysBox.Text.Trim(), out int days) && days >= 0)
                _template.ShelfLifeDays = days;
            _template.AutoBatch = AutoBatchBox.IsChecked == true;
            _template.PrintLengthwise = PrintLengthwiseBox.IsChecked == true;
            _template.FlowLayout = FlowLayoutBox.IsChecked == true;
            _template.ShowBorder = ShowBorderBox.IsChecked == true;
            // Out-of-range input is clamped: "5" gives 3.0 mm, "0" gives 0.05 mm, and text that
            // does not parse keeps the current width through Num's fallback.
            _template.BorderWidthMm = Math.Max(0.05, Math.Min(3.0, Num(BorderWidthBox, _template.BorderWidthMm)));
            // The inset is kept between 0 and 10 mm in the same way.
            _template.BorderInsetMm = Math.Max(0.0, Math.Min(10.0, Num(BorderInsetBox, _template.BorderInsetMm)));
            // The batch format is not trimmed, because spaces in a format string are part of its
            // output.
            _template.BatchFormat = BatchFormatBox.Text;
            _template.DefaultManufacturer = ManufacturerBox.Text.Trim();
            _template.DefaultTechDoc = TechDocBox.Text.Trim();
            _template.CompanyAddress = AddressBox.Text.Trim();
            _template.DefaultConsumption = ConsumptionBox.Text.Trim();
            _template.BoldMark = BoldMarkBox.Text.Trim();
            _template.ItalicMark = ItalicMarkBox.Text.Trim();
            _template.UnderlineMark = UnderlineMarkBox.Text.Trim();
            _template.StrikeMark = StrikeMarkBox.Text.Trim();
            _template.AllergenMark = AllergenMarkBox.Text.Trim();
            // ApplyTo runs before saving and drawing, so both see the settings merged into the
            // template.
            Settings.ApplyTo(_template);
            PersistSettings();
            UpdateDatePreview();
            templatePreview.Render();
            // The issue check runs again because defaults such as manufacturer or consumption can
            // change whether the selected label is complete.
            UpdateIssues(tableList.SelectedItem as LabelRow);
        }

        private void PersistSettings()
        {
            // The template is saved first and then flagged dirty; every editor in this file saves
            // through this pair.
            SaveCurrentTemplate();
            MarkTemplateDirty();
        }

        private void UpdateDatePreview()
        {
            if (DatePreviewText == null) return;
            // With automatic batches off, the batch comes from the data, so no sample is computed.
            if (!_template.AutoBatch)
            {
                DatePreviewText.Text = "Партидата е вписана в данните (РП № / частта след -).";
                return;
            }
            try
            {
                // A session production date set through Settings.ApplyTo takes priority over
                // today.
                DateTime today = _template.SessionProductionDate ?? DateTime.Today;
                // The sample shows the date and the batch made from it with the user's format,
                // such as "{0:ddMMyy}" giving six digits.
                DatePreviewText.Text = today.ToString(SollavikText.CanonicalDate) + " → " +
                    string.Format(CultureInfo.InvariantCulture, _template.BatchFormat, today);
            }
            catch (FormatException)
            {
                // A malformed format string, such as one with an unclosed brace, makes
                // string.Format throw; the message replaces the sample.
                DatePreviewText.Text = "Невалиден формат на партида.";
            }
        }

        // ================= Полета ====================================

        private void BuildFieldList()
        {
            // Both the panel children and the field-to-card map are cleared, so cards of removed
            // fields leave no entries behind.
            FieldList.Children.Clear();
            _fieldCards.Clear();
            foreach (FieldSettings field in _template.Fields)
            {
                UIElement panel = BuildFieldPanel(field);
                // The map lets UpdateSectionHighlight find the card that belongs to a field.
                _fieldCards[field] = (FrameworkElement)panel;
                FieldList.Children.Add(panel);
            }
            UpdateSectionHighlight();
        }

        private UIElement BuildFieldPanel(FieldSettings field)
        {
            var card = new Border
            {
                BorderBrush = new SolidColorBrush(Color.FromRgb(0xE1, 0xE4, 0xEA)),
                BorderThickness = new Thickness(0, 0, 0, 1),
                Margin = new Thickness(0, 1, 0, 1),
                Padding = new Thickness(2, 3, 2, 4)
            };
            // Focus inside the card or a right click selects its field in the preview.
            card.GotFocus += (s, e) => SelectField(field);
            card.MouseRightButtonUp += (s, e) => SelectField(field);

            var stack = new StackPanel();

            // ред 1: етикет + връзки + видимост + изтриване
            var header = new DockPanel();
            // The header is a DockPanel whose last child fills the remaining space. The buttons
            // are docked right in the order delete, down, up, so delete ends at the far right, and
            // the visibility checkbox, added last, takes the rest.
            var delBtn = SmallButton("Изтриване", "Маха това поле от групата.", Brushes.DarkRed);
            delBtn.Click += (s, e) => RemoveField(field);
            DockPanel.SetDock(delBtn, Dock.Right);
            header.Children.Add(delBtn);

            var downBtn = SmallButton("На долу", "Мести полето по-долу в групата.");
            downBtn.Click += (s, e) => MoveField(field, +1);
            DockPanel.SetDock(downBtn, Dock.Right);
            header.Children.Add(downBtn);

            var upBtn = SmallButton("На горе", "Мести полето по-горе в групата.");
            upBtn.Click += (s, e) => MoveField(field, -1);
            DockPanel.SetDock(upBtn, Dock.Right);
            header.Children.Add(upBtn);

            // Hidden fields that other fields still refer to get a hint in the tooltip and a line
            // listing those fields.
            var deps = FieldsReferencing(field);
            var visibleBox = new CheckBox
            {
                Content = field.Label,
                IsChecked = field.Visible,
                FontSize = 11,
                FontWeight = FontWeights.SemiBold,
                VerticalAlignment = VerticalAlignment.Center,
                ToolTip = field.Visible
                    ? "Показва се на етикета."
                    : "Скрито е (всички полета освен задължителните са скриваеми)." +
                      (deps.Count > 0 ? " Свържи го с другите полета." : "")
            };
            // The checkbox writes Visible straight into the field and refreshes the preview; the
            // card is not rebuilt, so the tooltip and link line keep their old state until the
            // next rebuild.
            visibleBox.Checked += (s, e) => { field.Visible = true; PushToPreview(); };
            visibleBox.Unchecked += (s, e) => { field.Visible = false; PushToPreview(); };
            header.Children.Add(visibleBox);

            stack.Children.Add(header);

            if (!field.Visible && deps.Count > 0)
                stack.Children.Add(new TextBlock
                {
                    Text = "Свърза с: " + string.Join(", ", deps),
                    FontSize = 9,
                    Foreground = (Brush)FindResource("Muted"),
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(0, 1, 0, 0)
                });

            // Only these four field types get editors here; any other type shows just the header
            // and FieldBox.
            switch (field.FieldType)
            {
                case FieldType.StaticText:
                    {
                        var box = new TextBox
                        {
                            Text = field.StaticText ?? "",
                            FontSize = 10,
                            Height = 22,
                            Margin = new Thickness(0, 3, 0, 0),
                            VerticalContentAlignment = VerticalAlignment.Center,
                            ToolTip = "Текстът се печата като подаден."
                        };
                        // Every keystroke writes the text into the field and redraws the preview.
                        box.TextChanged += (s, e) => { field.StaticText = box.Text; PushToPreview(); };
                        stack.Children.Add(box);
                        stack.Children.Add(TextOptions(field));
                        // Static text uses the kind-only binding row, so choosing a binding there
                        // clears the typed text.
                        stack.Children.Add(BindingRow(field, true));
                        stack.Children.Add(BuildConditionalStyles(field));
                        break;
                    }
                case FieldType.Text:
                    stack.Children.Add(BindingRow(field, false));
                    // The production-date picker is added only to the consumption-style lines that
                    // IsConsumptionLine recognises.
                    if (IsConsumptionLine(field))
                        stack.Children.Add(ProductionDateRow(field));
                    stack.Children.Add(TextOptions(field));
                    stack.Children.Add(ExpressionRow(field));
                    stack.Children.Add(BuildConditionalStyles(field));
                    break;
                case FieldType.Barcode:
                    stack.Children.Add(BarcodeEditor(field));
                    // Barcodes use the full binding row, so an empty choice falls back to the
                    // field's own Id.
                    stack.Children.Add(BindingRow(field));
                    break;
                case FieldType.Image:
                    stack.Children.Add(BindingRow(field, true));
                    // The folder row appears only when the image is bound to a column; binding
                    // changes rebuild the list, so this row follows the binding.
                    bool useImgColumn = !string.IsNullOrEmpty(field.Binding);
                    if (useImgColumn)
                    {
                        var imgDirRow = new DockPanel { Margin = new Thickness(0, 3, 0, 0) };
                        imgDirRow.Children.Add(Caption("Папка:"));
                        var pickBtn = new Button
                        {
                            Content = "...",
                            Width = 24,
                            Height = 22,
                            FontSize = 10,
                            Padding = new Thickness(0),
                            ToolTip = "Избиране на папка."
                        };
                        DockPanel.SetDock(pickBtn, Dock.Right);
                        imgDirRow.Children.Add(pickBtn);
                        var imgDir = new TextBox
                        {
                            Text = field.ImageFolder ?? "",
                            FontSize = 9,
                            Height = 22,
                            VerticalContentAlignment = VerticalAlignment.Center,
                            ToolTip = "По подразбиране: " + TemplateService.GoodsImagesDir
                        };
                        // A folder change redraws the preview directly without calling
                        // PushToPreview.
                        imgDir.TextChanged += (s, e) => { field.ImageFolder = imgDir.Text; templatePreview.Render(); };
                        pickBtn.Click += (s, e) =>
                        {
                            // The file dialog is used to pick a folder: CheckFileExists is off and
                            // the filter matches no files, so confirming the suggested name
                            // returns a path whose directory is kept.
                            var dlg = new Microsoft.Win32.OpenFileDialog
                            {
                                Title = "Папка с файловете за стоката",
                                FileName = "Файлове за етикети",
                                Filter = "Папки|*.none",
                                CheckFileExists = false
                            };
                            if (dlg.ShowDialog() == true)
                            {
                                // GetDirectoryName can return null, which is stored as an empty
                                // folder.
                                string folder = Path.GetDirectoryName(dlg.FileName);
                                imgDir.Text = folder ?? "";
                            }
                        };
                        imgDirRow.Children.Add(imgDir);
                        stack.Children.Add(imgDirRow);
                        stack.Children.Add(new TextBlock
                        {
                            Text = "Всяка стока си има файл с кода є, напр. KG-KNP1.jpg. " +
                            "Намери файла и го покажи на този етикет.",
                            FontSize = 9,
                            TextWrapping = TextWrapping.Wrap,
                            Margin = new Thickness(0, 2, 0, 0),
                            Foreground = (Brush)FindResource("Accent")
                        });
                    }
                    // The caption only reports whether an image path is set, not which one.
                    var imgBtn = new Button
                    {
                        Content = (useImgColumn ? "Файл / колона за картинка: " : "Избери файл за картинка: ") +
                              (string.IsNullOrEmpty(field.ImagePath) ? "няма" : "зададен"),
                        Height = 22,
                        FontSize = 10,
                        Padding = new Thickness(8, 0, 8, 0),
                        HorizontalAlignment = HorizontalAlignment.Left,
                        Margin = new Thickness(0, 3, 0, 0)
                    };
                    imgBtn.Click += (s, e) => PickImage(field, imgBtn);
                    stack.Children.Add(imgBtn);
                    break;
            }

            // FieldBox is appended to every card, whatever the field type.
            stack.Children.Add(FieldBox(field));
            card.Child = stack;
            return card;
        }

        private List<string> FieldsReferencing(FieldSettings field)
        {
            var list = new List<string>();
            foreach (FieldSettings other in _template.Fields)
            {
                // A field never counts as referring to itself.
                if (other == field) continue;
                foreach (string name in FieldExpressions.ReferencedFields(other.Expression))
                {
                    // Expressions may name a field by label, compared ignoring case in the current
                    // culture, or by Id, compared ordinally ignoring case. The first hit adds the
                    // referring field and stops its expression scan.
                    if (string.Equals(name, field.Label, StringComparison.CurrentCultureIgnoreCase) ||
                        string.Equals(name, field.Id, StringComparison.OrdinalIgnoreCase))
                    {
                        list.Add(other.Label);
                        break;
                    }
                }
                if (other.Conditions != null)
                    foreach (ConditionalStyle c in other.Conditions)
                        foreach (string name in FieldExpressions.ReferencedFields(c.When))
                        {
                            // Conditions match by label only, not by Id.
                            if (string.Equals(name, field.Label, StringComparison.CurrentCultureIgnoreCase))
                            {
                                // The Contains check keeps a field listed once when both its
                                // expression and a condition refer to the target.
                                if (!list.Contains(other.Label)) list.Add(other.Label);
                                break;
                            }
                        }
            }
            return list;
        }

        private static bool IsConsumptionLine(FieldSettings field)
        {
            // The binding is used when set, otherwise the Id, lowercased with the invariant
            // culture: an empty binding with Id "Extra1" becomes "extra1" and matches.
            string key = (string.IsNullOrEmpty(field.Binding) ? field.Id : field.Binding).ToLowerInvariant();
            return key == "extra1" || key == "дози" || key == "right2" ||
                   key == "extra2" || key == "хладилник";
        }

        private static List<ProductionDateOption> ProductionDateOptions()
        {
            // A new list is built on each call, so each combo gets its own option objects. The
            // IsSeparator entries carry no text and split the list into relative days, weekdays
            // and a fixed date.
            return new List<ProductionDateOption>
            {
                new ProductionDateOption { Mode = ProductionDateMode.Today,            Text = "Днес" },
                new ProductionDateOption { Mode = ProductionDateMode.Tomorrow,         Text = "Утре" },
                new ProductionDateOption { Mode = ProductionDateMode.DayAfterTomorrow, Text = "Вдругиден" },
                new ProductionDateOption { IsSeparator = true },
                new ProductionDateOption { Mode = ProductionDateMode.NextMonday,       Text = "Следващия понеделник" },
                new ProductionDateOption { Mode = ProductionDateMode.NextTuesday,      Text = "Следващия вторник" },
                new ProductionDateOption { Mode = ProductionDateMode.NextWednesday,    Text = "Следващата сряда" },
                new ProductionDateOption { Mode = ProductionDateMode.NextThursday,     Text = "Следващия четвъртък" },
                new ProductionDateOption { Mode = ProductionDateMode.NextFriday,       Text = "Следващия петък" },
                new ProductionDateOption { Mode = ProductionDateMode.NextSaturday,     Text = "Следващата събота" },
                new ProductionDateOption { Mode = ProductionDateMode.NextSunday,       Text = "Следващия неделя" },
                new ProductionDateOption { IsSeparator = true },
                new ProductionDateOption { Mode = ProductionDateMode.Fixed,            Text = "Фиксирана дата" }
            };
        }

        private UIElement ProductionDateRow(FieldSettings field)
        {
            var stack = new StackPanel { Margin = new Thickness(0, 3, 0, 0) };

            var head = new DockPanel();
            head.Children.Add(Caption("Дата:"));

            var options = ProductionDateOptions();
            var combo = new ComboBox { Height = 22, FontSize = 10, ItemsSource = options };
            // SeparatorRule supplies the item style for the separator entries.
            combo.ItemContainerStyle = SeparatorRule();
            // GetValueOrDefault turns a missing override into the enum's default value before the
            // lookup.
            ProductionDateMode mode = _template.ProductionDateOverride.GetValueOrDefault();
            combo.SelectedItem = options.FirstOrDefault(o => o != null && o.Mode == mode);

            var fixedPicker = new DatePicker
            {
                Height = 22,
                FontSize = 10,
                Margin = new Thickness(0, 3, 0, 0),
                Visibility = mode == ProductionDateMode.Fixed ? Visibility.Visible : Visibility.Collapsed
            };
            // The picker is pre-filled only when the stored fixed date parses; otherwise it starts
            // empty.
            if (DateTime.TryParse(_template.FixedProductionDate, out DateTime pinned))
                fixedPicker.SelectedDate = pinned;

            var info = new TextBlock
            {
                FontSize = 9,
                Foreground = (Brush)FindResource("Muted"),
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 2, 0, 0)
            };

            // Runs once at build time so the info line is filled before any selection change.
            UpdateProductionDateInfo(combo, info);

            combo.SelectionChanged += (s, e) =>
            {
                ProductionDateOption option = combo.SelectedItem as ProductionDateOption;
                // A cleared selection counts as UsePattern only for showing or hiding the picker;
                // the stored override becomes null.
                ProductionDateMode chosen = option?.Mode ?? ProductionDateMode.UsePattern;

                fixedPicker.Visibility = chosen == ProductionDateMode.Fixed ? Visibility.Visible : Visibility.Collapsed;

                if (chosen == ProductionDateMode.Fixed)
                {
                    // Switching to a fixed date always starts from today, stored in the canonical
                    // form the info line and preview read.
                    fixedPicker.SelectedDate = DateTime.Today;
                    _template.FixedProductionDate = DateTime.Today.ToString(SollavikText.CanonicalDate);
                }

                // The override is stored before saving and before UpdateProductionDateInfo,
                // because that call applies the settings to compute the date it shows.
                _template.ProductionDateOverride = option is null ? null : option.Mode;
                PersistSettings();
                UpdateProductionDateInfo(combo, info);
                UpdateIssues(tableList.SelectedItem as LabelRow);
                templatePreview.Render();
            };

            fixedPicker.SelectedDateChanged += (s, e) =>
            {
                // A cleared picker has no date, so nothing is stored or saved.
                if (fixedPicker.SelectedDate is DateTime date)
                {
                    _template.FixedProductionDate = date.ToString(SollavikText.CanonicalDate);
                    PersistSettings();
                    UpdateProductionDateInfo(combo, info);
                    templatePreview.Render();
                }
            };

            head.Children.Add(combo);
            stack.Children.Add(head);
            stack.Children.Add(fixedPicker);
            stack.Children.Add(info);
            return stack;
        }

        private UIElement BindingRow(FieldSettings field, bool kindOnly = false)
        {
            var panel = new DockPanel { Margin = new Thickness(0, 3, 0, 0) };
            panel.Children.Add(Caption("Свързва с:"));

            var applicable = new List<BindingItem>();
            if (kindOnly)
                applicable.Add(new BindingItem { Name = "", Display = "Нищо (само текст / неви­димо)" });
            foreach (var kv in LabelRow.BindableFields)
                applicable.Add(new BindingItem { Name = kv.Item1, Display = kv.Item2 });

            // Extra columns are gathered from every loaded row, without duplicates, and sorted in
            // the current culture after the built-in fields.
            foreach (string name in _rows.SelectMany(r => r.Extras.Keys).Distinct()
                         .OrderBy(n => n, StringComparer.CurrentCulture))
                applicable.Add(new BindingItem { Name = name, Display = name });

            var combo = new ComboBox
            {
                Height = 22,
                FontSize = 10,
                IsEditable = true,
                ItemsSource = applicable,
                DisplayMemberPath = "Display",
                SelectedValuePath = "Name"
            };

            // Kind-only rows show the raw binding, so empty means "nothing"; full rows show the Id
            // when no binding is set.
            string desired = kindOnly
                ? (field.Binding ?? "")
                : (string.IsNullOrEmpty(field.Binding) ? field.Id : field.Binding);
            BindingItem current = applicable.FirstOrDefault(b => b.Name == desired);
            // A binding not in the list, such as a column absent from the current file, is still
            // shown as typed text.
            if (current != null) combo.SelectedItem = current;
            else combo.Text = desired;

            combo.SelectionChanged += (s, e) =>
            {
                if (kindOnly)
                {
                    // Choosing a binding in a kind-only row clears the static text and image path,
                    // so the field takes its content from the binding alone.
                    field.Binding = combo.SelectedItem is BindingItem item ? item.Name : combo.Text;
                    field.StaticText = null;
                    field.ImagePath = null;
                }
                else
                {
                    string name = combo.SelectedItem is BindingItem item ? item.Name : combo.Text;
                    // A blank or whitespace choice falls back to the field's Id instead of leaving
                    // it unbound.
                    field.Binding = string.IsNullOrWhiteSpace(name) ? field.Id : name;
                }
                PushToPreview();
                // The whole list is rebuilt because a binding change alters which editors a card
                // shows, such as the image folder row.
                BuildFieldList();
            };

            panel.Children.Add(combo);
            return panel;
        }

        // Tags of the source choices in the XAML (SourceModeCombo, ProviderCombo, UsageCombo).
        private const string SmetalotoMode = "smetaloto";
        private const string ProviderSql = "sql";
        private const string ProviderMicroinvest = "microinvest";
        private const string ProviderWarehouse = "warehouse";
        /// <summary>
        /// CheckSourceAccess lets only this usage tag through.
        /// </summary>
        private const string UsageProduction = "production";

        private void ApplyCopies()
        {
            // The number in the box applies to the selected rows; text that is not a whole number
            // is ignored.
            if (CopiesBox == null || !int.TryParse(CopiesBox.Text.Trim(), out int copies)) return;
            // Negative numbers are clamped: "-3" sets the selected rows to 0.
            foreach (LabelRow row in SelectedRows())
                row.Copies = Math.Max(0, copies);
            // Items.Refresh redraws the rows in place, unlike SetAllCopies, which resets
            // ItemsSource.
            tableList.Items.Refresh();
            UpdateTotal();
        }

        private void HighlightOverCopyRows()
        {
            // Rows asking for more than ShortListLimit copies are tinted, so a number typed by
            // mistake stands out.
            foreach (LabelRow row in _filtered)
            {
                // Rows without a generated container, such as those scrolled out of a virtualised
                // grid, are skipped and keep whatever background they had.
                if (!(tableList.ItemContainerGenerator.ContainerFromItem(row) is DataGridRow container)) continue;
                // Rows at or below the limit have the local background cleared, so a row that was
                // fixed loses its tint.
                if (row.Copies > ShortListLimit) container.Background = Brushes.MistyRose;
                else container.ClearValue(BackgroundProperty);
            }
            UpdateTotal();
        }

        private void UpdateActionButtons()
        {
            // Printing is possible when there are rows and no other print is running.
            PrintAllButton.IsEnabled = !_isPrinting && _filtered.Count > 0;
            // Both print buttons use the same rule, so "selected" is enabled even when no row is
            // selected.
            PrintSelectedButton.IsEnabled = !_isPrinting && _filtered.Count > 0;
            // Adding needs a non-empty batch and no print in progress.
            btnAdd.IsEnabled = _batch.Total > 0 && !_isPrinting;
        }

        private void ApplyProductDefaults()
        {
            // The technical document, address and consumption fall back to the template when the
            // label is drawn; only the manufacturer column has no such fallback.
            foreach (LabelRow row in _rows)
                if (string.IsNullOrWhiteSpace(row.Manufacturer)) row.Manufacturer = _template.DefaultManufacturer;
        }

        private void SelectField(FieldSettings field)
        {
            // The preview holds the selection; the card highlight is then refreshed from it.
            templatePreview.SelectOnly(field);
            UpdateSectionHighlight();
        }

        private static double Num(TextBox box, double fallback)
        {
            // Comma and point both count as the decimal separator.
            return double.TryParse(box.Text.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double value)
                ? value : fallback;
        }

        private void UpdateProductionDateInfo(ComboBox combo, TextBlock info)
        {
            // Shows the date the labels get with the chosen option.
            Settings.ApplyTo(_template);
            // With no session date the info line is emptied; the option's text is appended only
            // when an option is selected.
            info.Text = _template.SessionProductionDate is DateTime date
                ? "Дата на производство: " + date.ToString(SollavikText.CanonicalDate) + (combo.SelectedItem is ProductionDateOption option ? " (" + option.Text + ")" : "")
                : "";
        }
    }
}
