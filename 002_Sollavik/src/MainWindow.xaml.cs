/*
 * Drives the batch side of the main label window: rows picked from the filtered table go into a
 * batch, which can be saved and reopened as named sets, trimmed in a popup, printed or exported to
 * PDF. After each change to the batch, UpdateSummary recomputes totals, the sheet count and which
 * buttons are enabled, and RefreshSetsUi rebuilds the set list from storage. Templates can be
 * exported to or imported from package files. A cloud preset check runs on a pool thread and
 * reports back through the window's dispatcher. Each field's expression editor writes into the
 * field and refreshes the preview as the user types.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using Sollavik.Dialogs;
using Sollavik.Models;
using Sollavik.Services;

namespace Sollavik
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The open batch popup, or null when none is shown; ClosePopup and OpenBatchPopup use it
        /// to keep at most one popup alive.
        /// </summary>
        private Popup batchPopup;
        /// <summary>
        /// True from the moment a preset check starts until its result is handled on the UI thread;
        /// it stops a second check from starting and greys out the menu entry for it.
        /// </summary>
        private bool updateChecking;
        private List<WarehouseSource.OperationTypeInfo> warehouseOptions;
        private Popup secondaryPopup;
        private TextBlock hintText;
        private const int ShortListLimit = 30;
        private const int LongListLimit = 200;
        private string lastTemplateName;
        private bool suppressChanges;
        private bool templateDirty;
        private bool loadingTemplate;
        private const string UnsavedTemplateName = "(незаписан етикет)";
        private UpdateCheck updateCheck;
        private bool updateAvailable;
        private bool updateNotified;
        private Sollavik.Models.LicenseInfo licenseInfo;
        private Sollavik.Licensing.LicenseStatus licenseState;
        /// <summary>
        /// While set, UpdateSummary keeps the add button disabled even when the batch has rows.
        /// </summary>
        private bool _isPrinting;
        /// <summary>
        /// When set, printing the batch ends with a question whether to empty it.
        /// </summary>
        private bool clearAfterPrint;
        private bool closing;

        private void LoadBatch()
        {
            // The batch is loaded before both refreshes, because the summary and the set list read
            // from it.
            _batch.Load();
            RefreshSetsUi();
            UpdateSummary();
        }

        private void UpdateSummary()
        {
            // Returns early while the named controls do not exist yet, so calls made before the
            // window is built do nothing.
            if (txtSummary == null)
                return;
            // Count is the number of distinct rows and Total the number of labels across all
            // copies; the summary and the buttons use both.
            int distinct = _batch.Count;
            int total = _batch.Total;
            string sheetPart = Strings.ParseCopiesNone;
            var sheet = _template?.Sheet;
            // A sheet count appears only when the template prints on sheets and there is at least
            // one label; otherwise the summary's sheet part keeps its default text.
            if (total > 0 && sheet != null && sheet.Enabled)
            {
                int sheetCount = SheetLayout.SheetCount(sheet, _template.WidthMm, _template.HeightMm, total);
                if (sheetCount > 0)
                    sheetPart = Strings.ParseCopiesPrefix + sheetCount + (sheetCount == 1 ? Strings.ParseCopiesOneSuffix : Strings.ParseCopiesManySuffix);
            }
            txtSummary.Text = total == 0 ? Strings.BatchEmptyCount : string.Format(Strings.BatchSummaryFormat, total, distinct, sheetPart);
            txtSummary.FontWeight = total == 0 ? FontWeights.Normal : FontWeights.Bold;
            // Add needs labels to print and no print in progress, while remove and edit only need
            // at least one row.
            btnAdd.IsEnabled = total > 0 && !_isPrinting;
            btnRemove.IsEnabled = distinct > 0;
            btnEdit.IsEnabled = distinct > 0;
            UpdateTemplateButtons();
        }

        private void RefreshSetsUi()
        {
            if (cmbSets == null)
                return;
            // The current choice is remembered by name so that it survives the list being rebuilt;
            // if that set is gone, the first set is picked instead.
            string keep = cmbSets.SelectedItem as string;
            cmbSets.Items.Clear();
            foreach (string n in _sets.Names())
                cmbSets.Items.Add(n);
            if (keep != null && cmbSets.Items.Contains(keep))
                cmbSets.SelectedItem = keep;
            else if (cmbSets.Items.Count > 0)
                cmbSets.SelectedIndex = 0;
            bool any = cmbSets.Items.Count > 0;
            btnSetOpen.IsEnabled = any;
            btnSetDelete.IsEnabled = any;
            cmbSets.IsEnabled = any;
            // With no sets, a placeholder entry is shown in a disabled combo box. SaveSet, OpenSet
            // and DeleteSet check IsEnabled so the placeholder is never treated as a set name.
            if (!any)
                cmbSets.Items.Add(Strings.SetEmpty);
            if (!any)
                cmbSets.SelectedIndex = 0;
        }

        private void SaveSet(object sender, RoutedEventArgs e)
        {
            if (_batch.Count == 0)
            {
                SetStatus(Strings.SetBatchEmpty);
                return;
            }
            // The selected set is offered as the name only while the combo box holds real sets, so
            // saving again overwrites that set unless the user types another name.
            string suggested = (cmbSets.IsEnabled ? cmbSets.SelectedItem as string : null) ?? Strings.ParseCopiesNone;
            string name = PromptDialog.Ask(this, Strings.SetSaveTitle,
                string.Format(Strings.SetSavePrompt, _batch.Total, _batch.Count),
                suggested);
            if (string.IsNullOrWhiteSpace(name))
                return;
            // Sanitize can strip every character, for example from a name made only of characters
            // it removes, so an empty result is rejected here rather than saved.
            name = PrintSets.Sanitize(name);
            if (name.Length == 0)
            {
                SetStatus(Strings.SetBadName);
                return;
            }
            // Overwriting an existing set needs an explicit Yes; any other answer leaves both the
            // stored set and the batch untouched.
            if (_sets.Exists(name))
            {
                if (MessageBox.Show(Strings.SetQuotePrefix + name + Strings.SetReplaceB, Strings.SetSaveTitle,
                        MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    return;
            }
            try
            {
                _sets.Save(name, _batch.Items);
                // The list is rebuilt before the new name is selected, because the name is not in
                // the combo box until then.
                RefreshSetsUi();
                cmbSets.SelectedItem = name;
                SetStatus(string.Format(Strings.SetSaved, name, _batch.Total, _batch.Count));
            }
            catch (Exception ex)
            {
                MessageBox.Show(Strings.SetSaveError + ex.Message, Strings.SetSaveTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void OpenSet(object sender, RoutedEventArgs e)
        {
            if (!cmbSets.IsEnabled || !(cmbSets.SelectedItem is string name))
                return;
            // A missing set and an empty set are reported the same way, and the batch stays
            // unchanged.
            var rows = _sets.Load(name);
            if (rows == null || rows.Count == 0)
            {
                SetStatus(Strings.SetQuotePrefix + name + Strings.SetNotExist);
                return;
            }
            // Refresh returns how many stored rows it matched to current table rows; for example 5
            // stored rows with 3 matches give an unmatched count of 2, which the status line then
            // reports.
            int refreshed = PrintSets.Refresh(rows, _rows);
            bool replace = true;
            // An empty batch is replaced without asking. Otherwise Yes replaces the batch, No
            // appends the set to it and Cancel aborts.
            if (_batch.Count > 0)
            {
                MessageBoxResult ans = MessageBox.Show(
                    string.Format(Strings.OpenSetConfirm, _batch.Total) + Environment.NewLine + Environment.NewLine
                    + Strings.OpenSetLoad + name + Strings.OpenSetQ + Environment.NewLine + Strings.OpenSetYesNoHint,
                    Strings.SetSaveTitle, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                if (ans == MessageBoxResult.Cancel)
                    return;
                replace = ans == MessageBoxResult.Yes;
            }
            if (replace)
                _batch.Replace(rows);
            else
                _batch.Add(rows);
            // The popup is closed because its rows would no longer match the batch.
            ClosePopup();
            UpdateSummary();
            int unmatched = rows.Count - refreshed;
            SetStatus(string.Format(Strings.OpenSetLoaded, name, _batch.Total, _batch.Count)
                + (unmatched > 0 ? string.Format(Strings.OpenSetNoTemplateNote, unmatched) : Strings.ParseCopiesNone)
                + Strings.OpenSetHint);
        }

        private void DeleteSet(object sender, RoutedEventArgs e)
        {
            if (!cmbSets.IsEnabled || !(cmbSets.SelectedItem is string name))
                return;
            // Deletion needs an explicit Yes; afterwards the list is rebuilt, so the selection
            // falls back to the first remaining set or to the placeholder.
            if (MessageBox.Show(Strings.SetDeleteConfirm + name + Strings.SetQuestionMark,
                    Strings.SetSaveTitle, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;
            _sets.Delete(name);
            RefreshSetsUi();
            SetStatus(Strings.SetQuotePrefix + name + Strings.SetDeletedSuffix);
        }

        private void AddAll(object sender, RoutedEventArgs e)
        {
            // Adds every row that passes the current filter, not only the visible selection.
            AddToBatch(_filtered, Strings.AllLabels);
        }

        private void AddSelected(object sender, RoutedEventArgs e)
        {
            AddSelectionToBatch();
        }

        private void AddSelectionToBatch()
        {
            List<LabelRow> picked = SelectedRows();
            if (picked.Count == 0)
            {
                SetStatus(Strings.PickLabelRowFirst);
                return;
            }
            // Rows with a per-row tab expression get Copies set to 1 just for this add, so each is
            // added once.
            List<LabelRow> perRowExprRows = picked.Where(r => r.HasPerRowTabExpr).ToList();
            foreach (LabelRow r in perRowExprRows)
                r.Copies = 1;
            try
            {
                // One picked row is named by its display name in the status line; several are
                // reported by their count.
                AddToBatch(picked, picked.Count == 1 ? picked[0].DisplayName : picked.Count + Strings.LabelsCount);
            }
            finally
            {
                foreach (LabelRow r in perRowExprRows)
                    r.Copies = 0;
            }
        }

        private List<LabelRow> SelectedRows()
        {
            // A hash set makes each membership test cheap. Filtering _filtered instead of
            // returning SelectedItems keeps table order and drops any selected row that is no
            // longer in the filtered list.
            HashSet<LabelRow> chosen = new HashSet<LabelRow>(tableList.SelectedItems.OfType<LabelRow>());
            return _filtered.Where(chosen.Contains).ToList();
        }

        private void AddToBatch(IEnumerable<LabelRow> rows, string what)
        {
            // The count returned by the batch decides the outcome: zero shows only a status
            // message and leaves the summary as it was.
            int added = _batch.Add(rows);
            if (added == 0)
            {
                SetStatus(Strings.NothingNewAdded);
                return;
            }
            UpdateSummary();
            SetStatus(string.Format(Strings.AddedToListFmt, added, what, _batch.Total, _batch.Count));
        }

        private void ClearBatch(object sender, RoutedEventArgs e)
        {
            if (_batch.Count == 0)
                return;
            // Clearing needs OK in the confirmation; the popup is closed as well, because it lists
            // the removed rows.
            if (MessageBox.Show(string.Format(Strings.ClearBatchConfirm, _batch.Total), Strings.ClearBatchTitle,
                    MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
                return;
            _batch.Clear();
            ClosePopup();
            UpdateSummary();
            SetStatus(Strings.BatchCleared);
        }

        private void PrintBatchItems(object sender, RoutedEventArgs e)
        {
            // Expand turns the batch into one entry per printed label, so items.Count counts
            // copies while _batch.Count counts distinct rows. Both appear in the confirmation.
            var items = PrintQueue.Expand(_batch.Items, -1);
            if (items.Count == 0)
            {
                SetStatus(Strings.BatchEmpty);
                return;
            }
            string sheetNote;
            SheetSettings sheet = _template.Sheet;
            // The sheet note is added only when the template prints on sheets; the count is taken
            // from the expanded labels.
            if (sheet != null && sheet.Enabled)
            {
                int sheets = SheetLayout.SheetCount(sheet, _template.WidthMm, _template.HeightMm, items.Count);
                sheetNote = string.Format(Strings.ToSheetsPrefix, sheets) + (sheets == 1 ? Strings.ToSheetsOneSuffix : Strings.ToSheetsManySuffix);
            }
            else
            {
                sheetNote = Strings.ParseCopiesNone;
            }
            if (MessageBox.Show(string.Format(Strings.GenerateConfirmFormat, items.Count, _batch.Count, sheetNote),
                    Strings.GenerateConfirmTitle, MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
                return;
            ClosePopup();
            Print(items, string.Format(Strings.GeneratedLabelsFormat, items.Count, _batch.Count));
            // The question comes after Print returns. The summary is refreshed whether or not the
            // user empties the batch.
            if (clearAfterPrint)
            {
                var ask = MessageBox.Show(Strings.ClearBatchAfterPrintAsk,
                        Strings.ClearBatchTitle, MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (ask == MessageBoxResult.Yes)
                    _batch.Clear();
                UpdateSummary();
            }
        }

        private void GeneratePdfToFile()
        {
            if (_batch.Count == 0)
            {
                SetStatus(Strings.BatchEmpty);
                return;
            }
            // ValidateBatch lists rows with an empty barcode; the export stops and shows that list
            // instead of writing a file.
            string invalid = ValidateBatch();
            if (invalid != null)
            {
                MessageBox.Show(invalid, Strings.InvalidCodesTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            var dialog = new SaveFileDialog { Filter = Strings.GenerateFilter, DefaultExt = Strings.GenerateDefaultExt, FileName = Strings.GenerateDefaultFile };
            if (dialog.ShowDialog() != true)
                return;
            try
            {
                // The export and the print count increment run inside one try, so if the export
                // throws, the count is not raised.
                bool convert = ExportCarriesWatermark();
                Logger.Log(Strings.LogExportingPdf, _batch.Count, dialog.FileName);
                _pdfService.ExportToPdf(_batch.Items, _template, dialog.FileName, convert);
                // The print count rises by the number of batch rows, not by the number of printed
                // copies.
                _licenseService.IncrementPrintCount((uint)_batch.Items.Count);
                UpdateLicenseBanner();
                SetStatus(Strings.SavedLabelsPdf + Path.GetFileName(dialog.FileName));
            }
            catch (Exception ex)
            {
                SetStatus(Strings.ErrorPrefix + ex.Message);
                MessageBox.Show(ex.Message, Strings.SavePdfDialogTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Setting the field to null makes repeated calls do nothing and lets OpenBatchPopup
        /// start fresh.
        /// </summary>
        private void ClosePopup()
        {
            if (batchPopup != null)
            {
                batchPopup.IsOpen = false;
                batchPopup = null;
            }
        }

        private void ShowBatchPopup(object sender, MouseButtonEventArgs e)
        {
            // An empty batch gives a status message instead of an empty popup.
            if (_batch.Count == 0)
            {
                SetStatus(Strings.BatchPopupEmpty);
                return;
            }
            OpenBatchPopup();
        }

        private void OpenBatchPopup()
        {
            // The old popup is closed first, so a rebuild after a removal replaces it instead of
            // stacking a second one.
            ClosePopup();
            StackPanel content = new StackPanel { Width = 300 };
            content.Children.Add(new TextBlock
            {
                Text = string.Format(Strings.BatchPopupHeaderFormat, _batch.Total, _batch.Count),
                FontWeight = FontWeights.SemiBold, FontSize = 12, Margin = new Thickness(0, 0, 0, 6),
            });
            StackPanel rows = new StackPanel();
            // The loop walks a snapshot (ToList), because the remove handlers change _batch.
            foreach (LabelRow r in _batch.Items.ToList())
            {
                DockPanel dp = new DockPanel { Margin = new Thickness(0, 1, 0, 1) };
                Button remove = new Button
                {
                    Content = Strings.BatchPopupRemoveContent, FontSize = 11, FontWeight = FontWeights.Bold,
                    Foreground = Brushes.Firebrick, Padding = new Thickness(5, 0, 5, 0),
                    BorderThickness = new Thickness(0), Background = Brushes.Transparent,
                    Cursor = Cursors.Hand, ToolTip = Strings.BatchPopupRemoveTooltip,
                };
                // Each remove button captures its own row r. Removing the last row closes the
                // popup; otherwise the whole popup is rebuilt so the header counts and the list
                // stay current.
                remove.Click += delegate
                {
                    _batch.Remove(r);
                    if (_batch.Count == 0)
                    {
                        ClosePopup();
                        UpdateSummary();
                        SetStatus(Strings.BatchCleared);
                        return;
                    }
                    UpdateSummary();
                    OpenBatchPopup();
                };
                DockPanel.SetDock(remove, Dock.Right);
                dp.Children.Add(remove);
                TextBlock countLabel = new TextBlock
                {
                    Text = Strings.CountPrefix + r.Copies, FontSize = 11, FontWeight = FontWeights.Bold,
                    Margin = new Thickness(6, 0, 4, 0), VerticalAlignment = VerticalAlignment.Center,
                };
                DockPanel.SetDock(countLabel, Dock.Right);
                dp.Children.Add(countLabel);
                dp.Children.Add(new TextBlock
                {
                    Text = r.DisplayName, FontSize = 11, TextTrimming = TextTrimming.CharacterEllipsis,
                    VerticalAlignment = VerticalAlignment.Center,
                });
                rows.Children.Add(dp);
            }
            content.Children.Add(new ScrollViewer { Content = rows, MaxHeight = 280, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
            StackPanel actions = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 8, 0, 0) };
            Button editSetBtn = new Button { Content = Strings.EditSetAsTemplate, Height = 26, FontSize = 11, Padding = new Thickness(8, 0, 8, 0) };
            editSetBtn.Click += ShowBatchMenu;
            Button clearBtn = new Button { Content = Strings.ClearBatchButton, Height = 26, FontSize = 11, Padding = new Thickness(8, 0, 8, 0), Margin = new Thickness(6, 0, 0, 0) };
            clearBtn.Click += ClearBatch;
            actions.Children.Add(editSetBtn);
            actions.Children.Add(clearBtn);
            content.Children.Add(actions);
            Border card = new Border
            {
                Background = (Brush)FindResource("SurfaceBrush"),
                BorderBrush = (Brush)FindResource("BorderBr"),
                BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(6), Padding = new Thickness(10, 8, 10, 8), Child = content,
                Effect = new System.Windows.Media.Effects.DropShadowEffect { BlurRadius = 10, ShadowDepth = 2, Opacity = 0.25 },
            };
            // StaysOpen false lets a click elsewhere close the popup; the Closed handler is
            // attached so that closing it this way is handled too.
            batchPopup = new Popup
            {
                PlacementTarget = txtSummary, Placement = PlacementMode.Top, StaysOpen = false, AllowsTransparency = true,
                Child = card, VerticalOffset = -2,
            };
            batchPopup.Closed += PopupClosed;
            batchPopup.IsOpen = true;
        }

        private void ShowBatchMenu(object sender, RoutedEventArgs e)
        {
            ContextMenu menu = new ContextMenu { Items =
            {
                CreateMenuItem(Strings.SaveAsTemplate, SaveBatchAsTemplate),
                CreateMenuItem(Strings.LoadFromFile, LoadTemplateFromFile),
                new Separator(),
            } };
            // The update check entry is enabled only when the online licence governs and no check
            // is already running.
            menu.Items.Add(CreateMenuItem(Strings.CheckPresetUpdates, delegate { CheckPresetUpdates(false); }, _onlineLicense.Governs && !updateChecking));
            menu.PlacementTarget = (UIElement)sender;
            menu.Placement = PlacementMode.Bottom;
            menu.IsOpen = true;
        }

        private void SaveBatchAsTemplate()
        {
            // A cloud template's name is offered without the cloud prefix, and an unnamed template
            // gets the default name, so the exported package does not carry the cloud prefix.
            string suggest = CloudTemplates.IsCloud(_template.Name) ? _template.Name.Substring(Strings.CloudPrefix.Length)
                : (string.IsNullOrWhiteSpace(_template.Name) ? Strings.DefaultSettings : _template.Name);
            string name = PromptDialog.Ask(this, Strings.SaveTemplateTitle, Strings.SaveTemplatePrompt, suggest);
            if (string.IsNullOrWhiteSpace(name))
                return;
            SaveFileDialog dialog = new SaveFileDialog { Filter = Strings.TemplateFileFilter, DefaultExt = Strings.TemplateFileDefaultExt, FileName = PrintSets.Sanitize(name) + Strings.TemplateFileDefaultExt };
            if (dialog.ShowDialog() != true)
                return;
            try
            {
                // The revision written is at least 1: a PresetRevision of 0 is exported as 1, and
                // 3 stays 3.
                TemplatePackage.Export(_template, name.Trim(), Math.Max(1, _template.PresetRevision), dialog.FileName);
                SetStatus(Strings.TemplateSaved + Path.GetFileName(dialog.FileName));
            }
            catch (Exception ex)
            {
                MessageBox.Show(Strings.TemplateSaveError + ex.Message, Strings.LoadTemplateTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void LoadTemplateFromFile()
        {
            // Pending template changes must be confirmed as discarded before a file can replace
            // the current template.
            if (!ConfirmDiscardChanges(Strings.LoadTemplateReplace))
                return;
            OpenFileDialog dialog = new OpenFileDialog { Filter = Strings.LoadTemplateFilter };
            if (dialog.ShowDialog() != true)
                return;
            try
            {
                TemplatePackage.Meta meta;
                TemplateSettings loaded = TemplatePackage.Import(dialog.FileName, TemplateService.ImagesDir, Strings.ImportDefaultName, out meta);
                // A package without a name takes the file name without its extension.
                string name = string.IsNullOrWhiteSpace(meta.Name) ? Path.GetFileNameWithoutExtension(dialog.FileName) : meta.Name;
                // Names of built-in or cloud presets get a suffix, so the imported copy is saved
                // under a different name from those presets.
                if (TemplatePresets.IsBuiltIn(name) || CloudTemplates.IsCloud(name))
                    name += Strings.TplNameImportedSuffix;
                // The template is saved under its final name before it is applied, so it is stored
                // even if applying it changes the window's state.
                _templates.Save(loaded, name);
                ApplyTemplate(loaded, name);
                SetStatus(string.Format(Strings.TemplateLoadedFmt, name, meta.Version));
            }
            catch (Exception ex)
            {
                MessageBox.Show(Strings.TemplateLoadError + ex.Message, Strings.LoadTemplateTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void CheckPresetUpdates(bool automatic)
        {
            var ctx = new PresetUpdateContext { owner = this, automatic = automatic };
            // Only one check runs at a time; a request made while one is running is ignored
            // without a message.
            if (updateChecking)
                return;
            if (!_onlineLicense.Governs)
            {
                // Without the online licence, only an automatic check reports that it was skipped;
                // a manual request returns without a message.
                if (ctx.automatic)
                    SetStatus(Strings.PresetUpdatesSkippedOffline);
                return;
            }
            // The flag is set on the UI thread before the worker starts and is cleared only in
            // Done, so it covers the whole round trip.
            updateChecking = true;
            if (ctx.automatic)
                SetStatus(Strings.CheckingTemplateUpdates);
            Task.Run(new Action(ctx.Execute));
        }

        private string SavedCloudTemplateHint()
        {
            // The hint is given only when the current template is a cloud preset whose stored
            // revision is newer than the one loaded, for example 4 against 3; equal or lower
            // revisions give the empty default.
            if (!CloudTemplates.IsCloud(_template.Name) || _cloudTemplates.Revision(_template.Name) <= _template.PresetRevision)
                return Strings.ParseCopiesNone;
            return Strings.SavedCloudUpdateHintA + _template.Name + Strings.SavedCloudUpdateHintB;
        }

        private UIElement ExpressionRow(FieldSettings field)
        {
            // The row object holds the field, the box, the hint and the picker together, so its
            // handlers can reach them without closures.
            PersonalizationRow row = new PersonalizationRow { field = field, owner = this };
            StackPanel panel = new StackPanel { Margin = new Thickness(0, 4, 0, 0) };
            DockPanel head = new DockPanel();
            Button clear = new Button { Content = Strings.ExprClear, Width = 18, Height = 18, Padding = new Thickness(0), FontSize = 10, ToolTip = Strings.ExprClearEmptyTip };
            DockPanel.SetDock(clear, Dock.Right);
            head.Children.Add(clear);
            head.Children.Add(new TextBlock { Text = Strings.ExprLabel, FontSize = 10, FontWeight = FontWeights.SemiBold, Foreground = (Brush)FindResource("AccentGreen"), VerticalAlignment = VerticalAlignment.Center });
            panel.Children.Add(head);
            row.box = new TextBox { Text = row.field.Expression ?? Strings.ParseCopiesNone, FontSize = 10, MinHeight = 22, MaxHeight = 60, TextWrapping = TextWrapping.Wrap, AcceptsReturn = false, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Margin = new Thickness(0, 2, 0, 0), ToolTip = Strings.ExprTip };
            panel.Children.Add(row.box);
            row.hint = new TextBlock { FontSize = 9, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 2, 0, 0) };
            panel.Children.Add(row.hint);
            row.box.TextChanged += row.Changed;
            row.UpdateHint();
            // The token list starts hidden; the clear button shows or hides it when the box is
            // empty.
            UIElement picker = BuildTokenHelp(row.box);
            picker.Visibility = Visibility.Collapsed;
            row.picker = picker;
            clear.Click += row.Clear;
            panel.Children.Add(picker);
            return panel;
        }

        /// <summary>
        /// The checks after start-up that may speak to the user: the cloud preset check, which
        /// reports even a skipped check when it runs on its own (manual false).
        /// </summary>
        private void CheckStartupPrompts(bool manual)
        {
            CheckPresetUpdates(!manual);
        }

        /// <summary>
        /// Lists the batch rows whose barcode fields come out empty; null when every row has its
        /// codes.
        /// </summary>
        private string ValidateBatch()
        {
            // Only visible barcode fields are checked. With none, no row can fail, and the method
            // returns null.
            List<FieldSettings> codes = _template.Fields.Where(f => f.Visible && f.FieldType == FieldType.Barcode).ToList();
            List<string> invalid = _batch.Items
                .Where(r => codes.Any(f => string.IsNullOrWhiteSpace(new FieldExpressions(r, _template).TextOf(f))))
                .Select(r => r.DisplayName).ToList();
            return invalid.Count == 0 ? null : string.Join(Environment.NewLine, invalid);
        }

        /// <summary>
        /// One cloud preset check (CheckPresetUpdates). Execute runs on a pool thread: it asks the
        /// cloud service for newer presets and hands the result to the window's thread.
        /// </summary>
        private sealed class PresetUpdateContext
        {
            public MainWindow owner;
            public bool automatic;

            public void Execute()
            {
                CloudRefresh result;
                try
                {
                    // Any exception from the refresh is turned into a result with Error set, so
                    // Done always runs and clears updateChecking.
                    result = owner._cloudTemplates.Refresh(owner.Settings.CloudTemplatesUrl, owner._onlineLicense.TelemetryForCloud());
                }
                catch (Exception ex)
                {
                    result = new CloudRefresh { Error = ex.Message };
                }
                // BeginInvoke hands the result back to the window's thread, because Done touches
                // window state and controls.
                owner.Dispatcher.BeginInvoke(new Action(() => Done(result)));
            }

            private void Done(CloudRefresh result)
            {
                // Cleared on the UI thread, where CheckPresetUpdates reads it.
                owner.updateChecking = false;
                if (result.Error != null)
                {
                    Logger.Log(Strings.PresetUpdateFailed + result.Error);
                    owner.SetStatus(Strings.PresetUpdateFailed + result.Error);
                    return;
                }
                // No updated presets means only a status message; the template list is rebuilt
                // only when something changed.
                if (result.Updated.Count == 0)
                {
                    owner.SetStatus(Strings.PresetsUpToDate);
                    return;
                }
                owner.RefreshTemplateList();
                owner.SetStatus(string.Format(Strings.PresetsUpdatedFormat, result.Updated.Count) + owner.SavedCloudTemplateHint());
            }
        }

        /// <summary>
        /// The expression editor of one field (ExpressionRow): the box writes the field's
        /// expression, the hint line tells what is wrong with it, and the clear button empties the
        /// box or, when it is already empty, shows or hides the token list.
        /// </summary>
        private sealed class PersonalizationRow
        {
            public FieldSettings field;
            public MainWindow owner;
            public TextBox box;
            public TextBlock hint;
            public UIElement picker;

            public void Changed(object sender, TextChangedEventArgs e)
            {
                // An empty box removes the expression, so the field shows its bound value again.
                field.Expression = box.Text.Trim().Length == 0 ? null : box.Text;
                UpdateHint();
                // The preview is refreshed on every keystroke, so it always shows the current
                // expression.
                owner.PushToPreview();
            }

            public void UpdateHint()
            {
                // Validate gives a message for a bad expression or null for a good one, in which
                // case the hint falls back to the default text. The colour is always dark red.
                hint.Text = ExpressionEngine.Validate(field.Expression) ?? Strings.ParseCopiesNone;
                hint.Foreground = Brushes.DarkRed;
            }

            public void Clear(object sender, RoutedEventArgs e)
            {
                if (box.Text.Length == 0)
                {
                    picker.Visibility = picker.Visibility == Visibility.Visible
                        ? Visibility.Collapsed : Visibility.Visible;
                    return;
                }
                // Emptying the box raises TextChanged, so Changed then clears the field's
                // expression and refreshes the preview.
                box.Text = Strings.ParseCopiesNone;
            }
        }
    }
}
