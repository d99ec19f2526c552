/*
 * Runs the main window's template handling, label-sheet preview, startup sequence, printer and
 * price-group choices, licence banner and update notice. The constructor picks the startup
 * template and fills the form. The Loaded handler then asks for EULA acceptance, applies a
 * template named at startup or reloads data, and starts the update check. Templates are looked up
 * by name in presets first, then cloud templates, then saved files. ApplyTemplate is the shared
 * path that installs a template, refills the form and data, and saves it as current. Handlers
 * return early while the loadingTemplate and suppressChanges flags are set, and templateDirty is
 * cleared after each load or save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Sollavik.Controls;
using Sollavik.Dialogs;
using Sollavik.Licensing;
using Sollavik.Models;
using Sollavik.Services;
using Microsoft.Win32;

namespace Sollavik
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Its Total is the batched label count that UpdateSheetInfo turns into a second sheet
        /// count.
        /// </summary>
        private readonly PrintBatch _batch = new PrintBatch();
        private readonly PrintSets _sets = new PrintSets();
        /// <summary>
        /// Second place a template name is looked up, after the presets and before saved files.
        /// Names it reports as cloud are treated as read-only by save-as and delete.
        /// </summary>
        private readonly CloudTemplates _cloudTemplates = new CloudTemplates();

        private readonly Dictionary<FieldSettings, FrameworkElement> _fieldCards
            = new Dictionary<FieldSettings, FrameworkElement>();
        private string _filterText = "";

        private readonly List<TextBlock> _insetControls = new List<TextBlock>();

        private string _loadedPrintMode = "";
        private bool _startedFromShell = StartupArgs.Source == "shell";

        private readonly ExcelService _excel = new ExcelService();
        private readonly LicenseService _licenseService = new LicenseService();
        private readonly PrintService _printService = new PrintService();
        private readonly PdfService _pdfService = new PdfService();
        private readonly TemplateService _templates = new TemplateService();
        private readonly AppSettingsService _settingsService = new AppSettingsService();
        private readonly OnlineLicenseService _onlineLicense = new OnlineLicenseService();
        private List<LabelRow> _allRows = new List<LabelRow>();
        /// <summary>
        /// The rows whose Copies UpdateSheetInfo sums. ShowSampleData replaces this list with a
        /// single row that has zero copies.
        /// </summary>
        private List<LabelRow> _rows = new List<LabelRow>();
        /// <summary>
        /// Starts as TemplateC, then the constructor replaces it with LoadTemplateForStartup's
        /// result. Every template action reads or replaces this one instance.
        /// </summary>
        private TemplateSettings _template = TemplateSettings.TemplateC();
        private string _lastInfo = "";

        /// <summary>
        /// Reads the service's object on each access. Changes made through it are persisted only by
        /// _settingsService.Save, which the handlers here call right after each change.
        /// </summary>
        private AppSettings Settings => _settingsService.Settings;

        public MainWindow()
        {
            Logger.Log("Hesap teklifi");
            this.InitializeComponent();
            Logger.Log("arayüz kuruldu");

            // The startup template is chosen before any form control is filled, and the app
            // settings are applied to it first, so the form shows the combined result.
            _template = LoadTemplateForStartup(out string templateNote);
            Settings.ApplyTo(_template);

            // Printers are listed before the form is filled, selecting the saved default if it is
            // still installed, else the first one.
            LoadPrinters();
            Logger.Log("görüntü değişkenlerin sayısı", printerCombo.Items.Count);

            UpdateLicenseBanner();
            Logger.Log("Yazdırma satırı", licenseInfo?.State);

            LoadSettingsIntoForm();
            BuildFieldList();
            UpdateSheetInfo();
            LoadPriceGroups();
            RefreshTemplateList();
            LoadBatch();
            // The filling steps above run against a freshly loaded template, so the window opens
            // with no unsaved change flagged whatever they set.
            templateDirty = false;
            InitShortcuts();
            InitDragDrop();
            templatePreview.FieldChanged += OnEditorChanged;
            InitRecentFiles();
            templatePreview.FlowChanged += Preview_FlowChanged;
            HookPreviewEvents();
            Loaded += MainWindow_Loaded;
            // The note from LoadTemplateForStartup, about a missing default or a newer revision,
            // reaches the status bar only after Loaded, when the window is on screen.
            if (templateNote != null)
            {
                Loaded += (s, e) => SetStatus(templateNote);
            }
            Logger.Log("EXE BİR DEĞİŞMEST");
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The background work starts before the EULA check, so it also runs when the dialog is
            // declined and the application then shuts down.
            StartBackgroundLoad();
            // Acceptance is stored as a version string. Any stored value other than "1.0",
            // including none, shows the dialog. Declining shuts the application down and skips the
            // rest of startup.
            if (Settings.EulaAcceptedVersion != "1.0")
            {
                if (new EulaDialog(true) { Owner = this }.ShowDialog().GetValueOrDefault())
                {
                    Settings.EulaAcceptedVersion = "1.0";
                    _settingsService.Save();
                }
                else
                {
                    Application.Current.Shutdown();
                    return;
                }
            }

            // A template named at startup takes priority over reloading data. ApplyTemplate
            // reloads the data itself, so the remaining startup steps are skipped. A name found
            // nowhere is only logged, and startup goes on as if no name was given.
            if (!string.IsNullOrWhiteSpace(StartupArgs.Template))
            {
                string name = StartupArgs.Template;
                TemplateSettings template = TemplatePresets.Build(name) ?? _cloudTemplates.LoadByName(name) ?? _templates.LoadByName(name);
                if (template != null)
                {
                    ApplyTemplate(template, name);
                    StartUpdateCheck();
                    CheckStartupPrompts(false);
                    return;
                }
                Logger.Log("Başlangıç şablonu bulunamadı: {0}", name);
            }

            // Reloading the last Excel file or the sample data runs with loadingTemplate set.
            // MarkTemplateDirty returns early while loadingTemplate is set, so loading data does not
            // flag the template as changed.
            loadingTemplate = true;
            try
            {
                if (!TryReloadLastExcel())
                {
                    ShowSampleData();
                }
            }
            finally
            {
                // loadingTemplate is reset in finally, so a failed reload cannot leave it set.
                loadingTemplate = false;
            }
            // Cleared again after the data load, and the template buttons are redrawn so the
            // changed marker matches.
            templateDirty = false;
            UpdateTemplateButtons();
            StartUpdateCheck();
            CheckStartupPrompts(false);
        }

        private void StartBackgroundLoad()
        {
            // The renewal runs on a pool thread and is not awaited, so the window does not wait
            // for it.
            Task.Run(() => RenewLicenseIfDue());
        }

        private void UpdateSheetInfo()
        {
            // Calls made before the template or the preview canvas exists do nothing.
            if (_template == null || printPreview == null)
            {
                return;
            }

            // A template without sheet settings is laid out with default ones. The badge below
            // still stays hidden, because it checks the template's own Sheet.
            SheetSettings sheet = GetSheetSettings(_template);
            if (sheetBadge != null)
            {
                sheetBadge.Visibility = _template.Sheet != null && _template.Sheet.Enabled ? Visibility.Visible : Visibility.Collapsed;
            }

            // Item1 is the column count and Item2 the row count. For example, 3 columns and 8 rows
            // give 24 labels per sheet.
            var grid = SheetLayout.Grid(sheet, _template.WidthMm, _template.HeightMm);
            int columns = grid.Item1;
            int rows = grid.Item2;
            int perSheet = columns * rows;

            // Negative copy counts add nothing. Rows with 2, -1 and 5 copies give 7 labels.
            int labels = 0;
            foreach (LabelRow row in _rows)
            {
                labels += Math.Max(0, row.Copies);
            }

            // A grid with zero cells means the label does not fit on the sheet. The text then
            // shows the label size in a warning colour, with no counts.
            if (perSheet == 0)
            {
                sheetInfoText.Text = "Etiket " + FormatMm(_template.WidthMm) + " × " + FormatMm(_template.HeightMm) + " mm sayfaya sığmıyor.";
                sheetInfoText.Foreground = Brushes.DarkRed;
            }
            else
            {
                int sheets = SheetLayout.SheetCount(sheet, _template.WidthMm, _template.HeightMm, labels);
                int batched = _batch.Total;
                // The batch gets its own sheet count only when it holds labels. Its part of the
                // text is left out when it is empty.
                int batchSheets = batched > 0 ? SheetLayout.SheetCount(sheet, _template.WidthMm, _template.HeightMm, batched) : 0;
                // The label and batch parts are appended only when their counts are above zero.
                // The sheet numbers come from SheetLayout.SheetCount, not from dividing by
                // perSheet here.
                sheetInfoText.Text = string.Format("{0} × {1} = {2} etiket/sayfa", columns, rows, perSheet)
                    + " · " + FormatMm(_template.WidthMm) + " × " + FormatMm(_template.HeightMm) + " mm · "
                    + sheet.PaperName + (sheet.Landscape ? " yatay" : " dikey")
                    + (labels > 0 ? string.Format(" · {0} etiket → {1}", labels, sheets) + (sheets == 1 ? " sayfa" : " sayfa") : "")
                    + (batched > 0 ? string.Format(" · toplu: {0} etiket → {1}", batched, batchSheets) + (batchSheets == 1 ? " sayfa" : " sayfa") : "");
                sheetInfoText.Foreground = (Brush)FindResource("TextMutedBrush");
            }

            // Drawn in both branches. When the grid is empty, DrawSheetPreview draws only the
            // paper.
            DrawSheetPreview(sheet, columns, rows);
        }

        private void DrawSheetPreview(SheetSettings sheet, int columns, int rows)
        {
            // The canvas is rebuilt from scratch on every call, so old cells never linger after a
            // size change.
            printPreview.Children.Clear();
            double sheetWidth = sheet.SheetWidthMm;
            double sheetHeight = sheet.SheetHeightMm;
            if (sheetWidth <= 0 || sheetHeight <= 0)
            {
                return;
            }

            // The scale fits the whole sheet inside the canvas and keeps its aspect ratio. For a
            // 200 × 200 canvas and a 210 × 297 mm sheet, scale is min(0.952, 0.673) = 0.673. The
            // paper is then about 141 × 200 and is centred with left ≈ 29 and top = 0.
            double scale = Math.Min(printPreview.Width / sheetWidth, printPreview.Height / sheetHeight);
            double paperWidth = sheetWidth * scale;
            double paperHeight = sheetHeight * scale;
            double left = (printPreview.Width - paperWidth) / 2;
            double top = (printPreview.Height - paperHeight) / 2;
            printPreview.Children.Add(MakeRectangle(left, top, paperWidth, paperHeight, Brushes.White, new SolidColorBrush(Color.FromRgb(170, 170, 170)), 1));

            if (columns <= 0 || rows <= 0)
            {
                return;
            }

            // StartCell is 1-based, and the cells before it are shaded as already used. The count
            // is clamped to 0..cells-1, so at least one cell stays open. With 24 cells, StartCell
            // 5 skips 4, StartCell 0 skips 0, and StartCell 30 skips 23.
            int skipped = Math.Max(0, Math.Min(columns * rows - 1, sheet.StartCell - 1));
            Color accent = ((SolidColorBrush)FindResource("AccentBrush")).Color;
            // The cell fill and stroke reuse the accent colour with partial alpha, so the paper
            // and the skipped cells show through the grid.
            var cellFill = new SolidColorBrush(Color.FromArgb(70, accent.R, accent.G, accent.B));
            var skippedFill = new SolidColorBrush(Color.FromArgb(18, 0, 0, 0));
            var cellStroke = new SolidColorBrush(Color.FromArgb(120, accent.R, accent.G, accent.B));

            // Cell positions are in millimetres from the sheet's corner. The first skipped entries
            // of this list are shaded, so the list order decides which cells count as used.
            List<SheetCell> cells = SheetLayout.Cells(sheet, _template.WidthMm, _template.HeightMm);
            for (int i = 0; i < cells.Count; i++)
            {
                SheetCell cell = cells[i];
                printPreview.Children.Add(MakeRectangle(left + cell.XMm * scale, top + cell.YMm * scale,
                    _template.WidthMm * scale, _template.HeightMm * scale,
                    i < skipped ? skippedFill : cellFill, cellStroke, 0.5));
            }

            if (sheet.SeparatorLines && cells.Count > 0)
            {
                double labelWidth = _template.WidthMm;
                double labelHeight = _template.HeightMm;
                double originX = cells[0].XMm;
                double originY = cells[0].YMm;
                // The far edge of the grid is all labels plus the gaps between them. Three 70 mm
                // columns with a 2 mm gap end 214 mm after the first cell.
                double endX = originX + columns * labelWidth + (columns - 1) * sheet.GapXMm;
                double endY = originY + rows * labelHeight + (rows - 1) * sheet.GapYMm;
                var lineBrush = new SolidColorBrush(Color.FromRgb(96, 96, 96));

                for (int c = 1; c < columns; c++)
                {
                    // Each vertical line sits in the middle of the gap after column c. With 70 mm
                    // labels and a 2 mm gap, c = 1 gives originX + 71 and c = 2 gives originX +
                    // 143. With no gap, the lines fall on the label borders.
                    double x = originX + c * labelWidth + (c - 1) * sheet.GapXMm + sheet.GapXMm / 2;
                    printPreview.Children.Add(MakeLine(left + x * scale, top + originY * scale, left + x * scale, top + endY * scale, lineBrush, sheet.SeparatorDashed));
                }

                for (int r = 1; r < rows; r++)
                {
                    // The same midpoint rule for rows. The horizontal lines span from the first
                    // cell's left edge to the grid's right end.
                    double y = originY + r * labelHeight + (r - 1) * sheet.GapYMm + sheet.GapYMm / 2;
                    printPreview.Children.Add(MakeLine(left + originX * scale, top + y * scale, left + endX * scale, top + y * scale, lineBrush, sheet.SeparatorDashed));
                }
            }
        }

        private static Line MakeLine(double x1, double y1, double x2, double y2, Brush stroke, bool dashed)
        {
            var line = new Line { X1 = x1, Y1 = y1, X2 = x2, Y2 = y2, Stroke = stroke, StrokeThickness = 1 };
            if (dashed)
            {
                // The dash pattern is 3 on and 2 off, in multiples of the stroke thickness.
                line.StrokeDashArray = new DoubleCollection { 3, 2 };
            }
            return line;
        }

        private static Rectangle MakeRectangle(double left, double top, double width, double height, Brush fill, Brush stroke, double thickness)
        {
            // Width and height are at least 1, so labels scaled below a unit still show as a
            // visible mark.
            var rect = new Rectangle
            {
                Width = Math.Max(1, width),
                Height = Math.Max(1, height),
                Fill = fill,
                Stroke = stroke,
                StrokeThickness = thickness
            };
            Canvas.SetLeft(rect, left);
            Canvas.SetTop(rect, top);
            return rect;
        }

        private void RefreshTemplateList()
        {
            // Set while the items are rebuilt and reselected, so CmbTemplates_SelectionChanged
            // ignores these selection changes and loads nothing.
            loadingTemplate = true;
            try
            {
                templateCombo.Items.Clear();
                foreach (TemplatePresets.Preset preset in TemplatePresets.All)
                {
                    templateCombo.Items.Add(preset.Name);
                }
                foreach (string name in _cloudTemplates.Names())
                {
                    templateCombo.Items.Add(name);
                }
                // Saved files are listed last, and a file whose name belongs to a preset or a
                // cloud template is skipped, because lookups by that name would reach the preset
                // or cloud copy first.
                foreach (var entry in _templates.List())
                {
                    string name = entry.Item1;
                    if (!TemplatePresets.IsBuiltIn(name) && !CloudTemplates.IsCloud(name))
                    {
                        templateCombo.Items.Add(name);
                    }
                }

                string current = _template.Name;
                // An unnamed template, or one whose name is in none of the three sources, is shown
                // as the placeholder entry. The placeholder is added only once.
                if (string.IsNullOrWhiteSpace(current) || !templateCombo.Items.Contains(current))
                {
                    if (!templateCombo.Items.Contains("(kaydedilmemiş)"))
                    {
                        templateCombo.Items.Add("(kaydedilmemiş)");
                    }
                    templateCombo.SelectedItem = "(kaydedilmemiş)";
                }
                else
                {
                    templateCombo.SelectedItem = current;
                }
            }
            finally
            {
                loadingTemplate = false;
            }
            UpdateTemplateButtons();
        }

        private void UpdateTemplateButtons()
        {
            // Returns when the combo box does not exist yet.
            if (templateCombo == null)
            {
                return;
            }

            string name = _template.Name;
            // Compared ordinally, so a name that differs from the stored default only in case does
            // not count as the default.
            bool isDefault = !string.IsNullOrWhiteSpace(name) && string.Equals(Settings.DefaultTemplate, name, StringComparison.Ordinal);
            defaultTemplateButton.Content = isDefault ? "★ Varsayılan" : "☆ Varsayılan yap";
            defaultTemplateButton.ToolTip = isDefault ? "\"" + name + "\" açılışta yüklenir. Kaldırmak için tıklayın." : "Bu şablonu açılışta yükle";
            defaultTemplateButton.IsEnabled = !string.IsNullOrWhiteSpace(name);

            bool builtIn = TemplatePresets.IsBuiltIn(name);
            bool cloud = CloudTemplates.IsCloud(name) && _cloudTemplates.Find(name) != null;
            // Reset is offered only when the name can be reloaded from somewhere: a preset, a
            // cloud template with a stored entry, or a saved file.
            resetTemplateButton.IsEnabled = !string.IsNullOrWhiteSpace(name) && (builtIn || cloud || _templates.Exists(name));
            resetTemplateButton.ToolTip = builtIn
                ? "Sıfırla: \"" + name + "\" şablonunu yerleşik hâline döndür"
                : cloud
                    ? "Sıfırla: \"" + name + "\" şablonunu bulut sürümüne döndür"
                    : "Sıfırla: \"" + name + "\" şablonunu son kaydedilen hâline döndür";
            // Delete is allowed only for saved templates that are neither presets nor cloud
            // templates.
            deleteTemplateButton.IsEnabled = !string.IsNullOrWhiteSpace(name) && !TemplatePresets.IsBuiltIn(name) && !CloudTemplates.IsCloud(name) && _templates.Exists(name);

            templateDirtyText.Text = templateDirty ? "● değiştirildi" : "";
            templateSizeText.Text = _template == null
                ? ""
                : string.Format("{0} × {1} mm", _template.WidthMm, _template.HeightMm) + (_template.Sheet != null && _template.Sheet.Enabled ? " · sayfa" : "");
            templateCombo.ToolTip = TemplatePresets.HintFor(name) ?? "Etiket şablonu seçin";
        }

        private void MarkTemplateDirty()
        {
            // Template loads and list rebuilds change the form without flagging an edit.
            if (loadingTemplate)
            {
                return;
            }
            // The buttons are redrawn only on the first change, not on every later edit.
            if (!templateDirty)
            {
                templateDirty = true;
                UpdateTemplateButtons();
            }
        }

        private void CmbTemplates_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selections made while RefreshTemplateList rebuilds the list are ignored.
            if (loadingTemplate)
            {
                return;
            }

            string name = templateCombo.SelectedItem as string;
            // The placeholder stands for the current unsaved template, so choosing it loads
            // nothing.
            if (string.IsNullOrEmpty(name) || name == "(kaydedilmemiş)")
            {
                return;
            }
            // Reselecting the current template does nothing unless it has unsaved changes. In that
            // case it reloads the template, after confirmation, and drops the changes.
            if (string.Equals(name, _template.Name, StringComparison.Ordinal) && !templateDirty)
            {
                return;
            }
            // On cancel, the list is rebuilt, so the combo shows the current template's name
            // again.
            if (!ConfirmDiscardChanges("Şablon \"" + name + "\" yüklensin mi?"))
            {
                RefreshTemplateList();
                return;
            }

            // The lookup order is presets, cloud, saved. A name present in more than one source
            // always loads from the first one.
            TemplateSettings template = TemplatePresets.Build(name) ?? _cloudTemplates.LoadByName(name) ?? _templates.LoadByName(name);
            if (template == null)
            {
                MessageBox.Show("Şablon \"" + name + "\" yüklenemedi.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                RefreshTemplateList();
                return;
            }

            ApplyTemplate(template, name);
            SetStatus("Yüklendi: \"" + name + "\"");
        }

        private bool ConfirmDiscardChanges(string question)
        {
            // With nothing to lose, the user is not asked.
            if (!templateDirty)
            {
                return true;
            }
            return MessageBox.Show("Kaydedilmemiş değişiklikler kaybolacak.\n\n" + question, "Kaydedilmemiş değişiklikler",
                MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK;
        }

        private void ApplyTemplate(TemplateSettings template, string name)
        {
            // The chosen name is written into the template, so the list, the buttons and the
            // current-template save all refer to it.
            template.Name = name;
            _template = template;
            Settings.ApplyTo(_template);
            loadingTemplate = true;
            try
            {
                LoadSettingsIntoForm();
                BuildFieldList();
                UpdateSheetInfo();
                // The data is reloaded under the new template: the last source, or the sample row
                // when none can be opened.
                if (!TryReloadLastExcel())
                {
                    ShowSampleData();
                }
                templatePreview.SetData(tableList.SelectedItem as LabelRow, _template);
                // The editor reload and save happen with loadingTemplate set. templateDirty is
                // cleared only after loadingTemplate is reset, so a freshly applied template always
                // starts unchanged.
                SaveCurrentTemplate();
            }
            finally
            {
                loadingTemplate = false;
            }
            // Cleared after loadingTemplate is reset, as the existing comment inside the try
            // describes. RefreshTemplateList then selects the new name and redraws the buttons.
            templateDirty = false;
            RefreshTemplateList();
        }

        private void BtnResetTemplate_Click(object sender, RoutedEventArgs e)
        {
            string name = _template.Name;
            if (string.IsNullOrWhiteSpace(name))
            {
                return;
            }

            bool builtIn = TemplatePresets.IsBuiltIn(name);
            // An unchanged template is reloaded without asking.
            if (templateDirty)
            {
                if (MessageBox.Show("\"" + name + "\" şablonundaki değişiklikler atılıp " + (builtIn ? "yerleşik ayarlar" : "kayıtlı ayarlar") + " yeniden yüklensin mi?",
                        "Şablonu sıfırla", MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
                {
                    return;
                }
            }

            // Uses the same lookup order as loading, so a preset name always resets to the
            // built-in version, never to a saved file.
            TemplateSettings template = TemplatePresets.Build(name) ?? _cloudTemplates.LoadByName(name) ?? _templates.LoadByName(name);
            if (template == null)
            {
                MessageBox.Show("Şablon \"" + name + "\" yüklenemedi.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            ApplyTemplate(template, name);
            SetStatus("\"" + name + "\" sıfırlandı.");
        }

        private void BtnSaveTemplateAs_Click(object sender, RoutedEventArgs e)
        {
            string current = _template.Name;
            // Preset and cloud names cannot be overwritten, so for them a copy name is suggested
            // instead of the current one.
            bool readOnly = TemplatePresets.IsBuiltIn(current) || CloudTemplates.IsCloud(current);
            string suggestion = readOnly ? current + " (kopya)" : current ?? "Yeni şablon";
            string name = PromptDialog.Ask(this, "Şablonu kaydet",
                readOnly ? "\"" + current + "\" yerleşik bir şablon; kopyası için ad girin:" : "Şablon adı:",
                suggestion ?? "");
            if (string.IsNullOrWhiteSpace(name))
            {
                return;
            }

            name = name.Trim();
            // Any character listed by Path.GetInvalidFileNameChars rejects the whole name instead
            // of being replaced.
            foreach (char invalid in System.IO.Path.GetInvalidFileNameChars())
            {
                if (name.IndexOf(invalid) >= 0)
                {
                    MessageBox.Show("Ad, dosya adında kullanılamayan karakterler içeriyor.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }

            // Names reserved by presets or cloud templates are refused. Otherwise
            // RefreshTemplateList would hide the saved file behind them.
            if (TemplatePresets.IsBuiltIn(name) || CloudTemplates.IsCloud(name))
            {
                MessageBox.Show("\"" + name + "\" adı ayrılmış; başka bir ad seçin.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Overwriting an existing saved template needs confirmation. A new name is saved
            // without asking.
            if (_templates.Exists(name) &&
                MessageBox.Show("\"" + name + "\" zaten var. Üzerine yazılsın mı?", "Uyarı", MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
            {
                return;
            }

            // The working template is renamed in place, saved under the new name, and saved as
            // current, so it stays loaded as the new template.
            _template.Name = name;
            _templates.Save(_template, name);
            SaveCurrentTemplate();
            templateDirty = false;
            RefreshTemplateList();
            SetStatus("Kaydedildi: \"" + name + "\"");
        }

        private void BtnDefaultTemplate_Click(object sender, RoutedEventArgs e)
        {
            string name = _template.Name;
            if (string.IsNullOrWhiteSpace(name))
            {
                return;
            }

            // The button toggles: pressing it on the current default clears the default, otherwise
            // it sets the default to this template.
            if (string.Equals(Settings.DefaultTemplate, name, StringComparison.Ordinal))
            {
                Settings.DefaultTemplate = "";
                _settingsService.Save();
                SetStatus("Varsayılan şablon kaldırıldı.");
            }
            else
            {
                Settings.DefaultTemplate = name;
                _settingsService.Save();
                SetStatus("\"" + name + "\" varsayılan şablon yapıldı.");
            }
            UpdateTemplateButtons();
        }

        private void BtnDeleteTemplate_Click(object sender, RoutedEventArgs e)
        {
            string name = _template.Name;
            if (string.IsNullOrWhiteSpace(name) || TemplatePresets.IsBuiltIn(name))
            {
                return;
            }

            if (MessageBox.Show("\"" + name + "\" şablonu silinsin mi?", "Şablonu sil", MessageBoxButton.OKCancel, MessageBoxImage.Warning) != MessageBoxResult.OK)
            {
                return;
            }

            // A failed delete leaves the name, the default and the list as they were.
            if (!_templates.Delete(name))
            {
                MessageBox.Show("Şablon silinemedi.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // A default that pointed at the deleted template is cleared, so the next start does
            // not look for it.
            if (string.Equals(Settings.DefaultTemplate, name, StringComparison.Ordinal))
            {
                Settings.DefaultTemplate = "";
                _settingsService.Save();
            }

            // The template stays loaded but loses its name and is flagged changed. The list then
            // shows the placeholder, and the layout can be saved again under a new name.
            _template.Name = null;
            templateDirty = true;
            SaveCurrentTemplate();
            RefreshTemplateList();
            SetStatus("Şablon \"" + name + "\" silindi.");
        }

        private TemplateSettings LoadTemplateForStartup(out string note)
        {
            note = null;
            string defaultName = Settings.DefaultTemplate;
            if (!string.IsNullOrWhiteSpace(defaultName))
            {
                // The default is looked up among presets, cloud templates and saved files, as the
                // template list does. A missing default is cleared and saved, so the note appears
                // only once.
                TemplateSettings preferred = TemplatePresets.Build(defaultName) ?? _cloudTemplates.LoadByName(defaultName) ?? _templates.LoadByName(defaultName);
                if (preferred != null)
                {
                    preferred.Name = defaultName;
                    return preferred;
                }
                note = "Varsayılan şablon \"" + defaultName + "\" bulunamadı; son kullanılan şablon açıldı.";
                Settings.DefaultTemplate = "";
                _settingsService.Save();
            }

            // Without a usable default, the template saved as current is used, or TemplateC when
            // there is none.
            TemplateSettings template = _templates.LoadCurrent() ?? TemplateSettings.TemplateC();
            // A loaded preset or cloud template whose stored revision is behind its source only
            // gets a note. For example, saved revision 2 against source revision 3 still loads the
            // saved copy, and the user applies the new one with Reset.
            if (TemplatePresets.IsBuiltIn(template.Name) && template.PresetRevision < TemplatePresets.Revision(template.Name))
            {
                note = "Yerleşik şablon \"" + template.Name + "\" için güncelleme var. Sıfırla ile yeni sürümü yükleyebilirsiniz.";
            }
            else if (CloudTemplates.IsCloud(template.Name) && template.PresetRevision < _cloudTemplates.Revision(template.Name))
            {
                note = "Şablon \"" + template.Name + "\" bulutta güncellendi. Sıfırla ile yeni sürümü yükleyebilirsiniz.";
            }
            return template;
        }

        private void OnUpdateChecked(UpdateCheck check)
        {
            // The check result is kept even when it failed or found nothing.
            updateCheck = check;
            if (check.Error != null)
            {
                Logger.Log("Güncelleme denetimi başarısız: {0}", check.Error);
                return;
            }

            string published = check.Manifest?.Published;
            if (!string.IsNullOrEmpty(published))
            {
                // The stored value is replaced only when the new one sorts after it by ordinal
                // comparison. A missing stored value counts as empty, so the first non-empty
                // published value is always stored.
                if (string.CompareOrdinal(published, Settings.UpdateHighWater ?? "") > 0)
                {
                    Settings.UpdateHighWater = published;
                    _settingsService.Save();
                }
            }

            // With no update, only the current version is logged, and the banner stays as it was.
            if (!check.HasUpdate)
            {
                Logger.Log("Güncel sürüm: {0}", UpdateService.CurrentVersion);
                return;
            }

            Logger.Log("Güncelleme var: {0} (mevcut {1}){2}", check.Version, UpdateService.CurrentVersion, check.Mandatory ? " [zorunlu]" : "");
            updateBannerText.Text = (check.Mandatory ? "Zorunlu güncelleme: sürüm " : "Yeni sürüm mevcut: ") + check.Version
                + (string.IsNullOrWhiteSpace(check.Notes) ? "" : " — " + check.Notes.Trim());
            // A mandatory update hides updateDismissButton, so its banner cannot be closed.
            updateDismissButton.Visibility = check.Mandatory ? Visibility.Collapsed : Visibility.Visible;
            updateBanner.Visibility = Visibility.Visible;
        }

        private void BtnDismissUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Hides the banner only for this run. The next check that finds an update shows it
            // again.
            updateBanner.Visibility = Visibility.Collapsed;
        }

        private void LoadPriceGroups()
        {
            // Filling the list runs with suppressChanges set. The selection handler returns while
            // suppressChanges is set, so rebuilding does not save a setting.
            suppressChanges = true;
            try
            {
                priceGroupCombo.Items.Clear();
                // Item1 is the column name, kept in Tag, and Item2 is the label the user sees.
                foreach (var group in WarehouseSource.PriceGroups)
                {
                    string column = group.Item1;
                    string label = group.Item2;
                    priceGroupCombo.Items.Add(new ComboBoxItem { Content = label, Tag = column });
                }

                // The column defaults to "price" when none is stored. A stored column that is not
                // in the list selects the first item without saving it.
                string selected = string.IsNullOrWhiteSpace(Settings.WarehousePriceColumn) ? "price" : Settings.WarehousePriceColumn;
                priceGroupCombo.SelectedItem = priceGroupCombo.Items.OfType<ComboBoxItem>().FirstOrDefault(i => (i.Tag as string) == selected) ?? priceGroupCombo.Items[0];
            }
            finally
            {
                suppressChanges = false;
            }
        }

        private void CmbPriceGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (suppressChanges)
            {
                return;
            }

            var item = priceGroupCombo.SelectedItem as ComboBoxItem;
            string column = item?.Tag as string;
            if (column == null)
            {
                return;
            }
            // Selecting the column that is already stored saves nothing.
            if (column == Settings.WarehousePriceColumn)
            {
                return;
            }

            Settings.WarehousePriceColumn = column;
            _settingsService.Save();
            SetStatus(string.Format("Fiyat grubu: {0}", item.Content));
        }

        private void LoadPrinters()
        {
            printerCombo.Items.Clear();
            foreach (string printer in PrintService.GetPrinters())
            {
                printerCombo.Items.Add(printer);
            }

            // Selecting the saved default raises the selection handler, which finds it equal to
            // the stored printer and saves nothing.
            if (!string.IsNullOrEmpty(Settings.DefaultPrinter) && printerCombo.Items.Contains(Settings.DefaultPrinter))
            {
                printerCombo.SelectedItem = Settings.DefaultPrinter;
                return;
            }
            if (printerCombo.Items.Count > 0)
            {
                // The fallback to the first printer runs with suppressChanges set, so it is not
                // stored as the default printer.
                suppressChanges = true;
                printerCombo.SelectedIndex = 0;
                suppressChanges = false;
            }
        }

        private void CmbPrinters_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (suppressChanges) return;
            string printer = printerCombo.SelectedItem as string;
            // Only a real change of printer is written to the settings.
            if (printer != null && printer != Settings.DefaultPrinter)
            {
                Settings.DefaultPrinter = printer;
                _settingsService.Save();
            }
        }

        private void BtnSettings_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new AppSettingsDialog(_settingsService) { Owner = this };
            dialog.ShowDialog();
            // A dialog closed without changes leaves the window untouched.
            if (!dialog.Changed)
            {
                return;
            }

            // The printer list is reloaded, the settings are applied to the template again, and
            // both previews are redrawn, so changed settings show at once.
            LoadPrinters();
            Settings.ApplyTo(_template);
            templatePreview.Render();
            UpdateRowPreview(tableList.SelectedItem as LabelRow);
        }

        private void UpdateLicenseBanner()
        {
            // A status that cannot be read stays null, and every check treats null as
            // unlicensed: printing and PDF export refuse.
            try
            {
                licenseInfo = _licenseService.GetStatus();
            }
            catch (Exception ex)
            {
                licenseInfo = null;
                Logger.Log("Lisans durumu okunamadı: {0}", ex.Message);
            }
            try
            {
                licenseState = _onlineLicense.Refresh();
            }
            catch (Exception ex)
            {
                licenseState = null;
                Logger.Log("Çevrimiçi lisans durumu okunamadı: {0}", ex.Message);
            }
            // Runs after both reads, even when either one failed and left its value null.
            ApplyLicense();

            // The licence file decides when there is one, otherwise the local status.
            if (_onlineLicense.HasLicenseFile ? licenseState == null : licenseInfo == null)
            {
                licenseBannerText.Text = "Lisans durumu okunamadı; yazdırma ve PDF dışa aktarma kapalı.";
                licenseBanner.Background = new SolidColorBrush(Color.FromRgb(248, 215, 218));
                licenseBanner.Visibility = Visibility.Visible;
                return;
            }

            if (_onlineLicense.HasLicenseFile)
            {
                Logger.Log("Lisans: {0} — {1} (müşteri: {2}, no: {3})", licenseState.Level, licenseState.Message, licenseState.ClientName ?? "-", licenseState.LicenseNo ?? "-");
                licenseBannerText.Text = licenseState.Message + (string.IsNullOrEmpty(licenseState.Detail) ? "" : " · " + licenseState.Detail);
                licenseBanner.Background = new SolidColorBrush(BannerColor(licenseState.Level));
                licenseBanner.Visibility = licenseState.ShowBanner ? Visibility.Visible : Visibility.Collapsed;
                return;
            }

            string message = null;
            Color? color = null;
            // Only the Warning, Grace, Expired and Dead build phases produce a message here. For
            // any other phase, the licence status text below is shown instead.
            switch (licenseInfo.Build)
            {
                case BuildPhase.Warning:
                    message = "Bu deneme sürümü " + BuildLifetime.ExpiryText + " tarihinde sona eriyor.";
                    color = Color.FromRgb(255, 243, 205);
                    break;
                case BuildPhase.Grace:
                    message = "Deneme süresi doldu; ek süre: " + BuildLifetime.GraceText + ".";
                    color = Color.FromRgb(255, 224, 178);
                    break;
                case BuildPhase.Expired:
                    message = "Bu sürümün süresi doldu. Lütfen güncelleyin.";
                    color = Color.FromRgb(248, 215, 218);
                    break;
                case BuildPhase.Dead:
                    message = "Bu sürüm artık çalışmıyor. Lütfen yeni sürümü kurun.";
                    color = Color.FromRgb(245, 198, 203);
                    break;
            }

            // The clock warning is put in front of the phase message.
            if (licenseInfo.ClockRolledBack)
            {
                message = "Sistem saati geri alınmış görünüyor. " + message;
            }

            if (message != null)
            {
                licenseBannerText.Text = message;
                licenseBanner.Background = new SolidColorBrush(color.Value);
                licenseBanner.Visibility = Visibility.Visible;
                return;
            }

            licenseBannerText.Text = licenseInfo.StatusText;
            // An active licence hides the banner. A trial and any other state show it in different
            // colours.
            if (licenseInfo.State == LicenseState.Active)
            {
                licenseBanner.Visibility = Visibility.Collapsed;
                return;
            }

            licenseBanner.Visibility = Visibility.Visible;
            licenseBanner.Background = licenseInfo.State == LicenseState.Trial
                ? new SolidColorBrush(Color.FromRgb(255, 243, 205))
                : new SolidColorBrush(Color.FromRgb(248, 215, 218));
        }

        private static Color BannerColor(LicenseLevel level)
        {
            // Expired and DesignLocked share one colour. Any level not listed gets the default
            // colour.
            switch (level)
            {
                case LicenseLevel.Ok:
                    return Color.FromRgb(223, 240, 216);
                case LicenseLevel.ExpiringSoon:
                    return Color.FromRgb(255, 243, 205);
                case LicenseLevel.Expired:
                case LicenseLevel.DesignLocked:
                    return Color.FromRgb(255, 224, 178);
                case LicenseLevel.ExportLocked:
                    return Color.FromRgb(248, 215, 218);
                default:
                    return Color.FromRgb(245, 198, 203);
            }
        }

        private void BtnActivate_Click(object sender, RoutedEventArgs e)
        {
            // The banner is refreshed only when the dialog reports success.
            if (new ActivationDialog(_licenseService, _onlineLicense) { Owner = this }.ShowDialog().GetValueOrDefault())
            {
                UpdateLicenseBanner();
            }
        }

        private void BtnAbout_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new AboutDialog(_licenseService, _onlineLicense) { Owner = this };
            dialog.ShowDialog();
            // The banner is refreshed only when the dialog reports a licence change.
            if (dialog.LicenseChanged)
            {
                UpdateLicenseBanner();
            }
        }

        private void BtnOpenExcel_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog
            {
                Filter = "Excel dosyaları (*.xlsx;*.xlsm)|*.xlsx;*.xlsm|Tüm dosyalar (*.*)|*.*",
                Title = "Excel dosyası aç"
            };
            if (!dialog.ShowDialog().GetValueOrDefault())
            {
                return;
            }

            // The path is saved before the file is opened, so it is remembered even when the read
            // fails.
            Settings.LastExcelPath = dialog.FileName;
            _settingsService.Save();
            OpenDataFile(dialog.FileName);
        }

        private bool TryReloadLastExcel()
        {
            // The command-line database and the template's saved source come first, then the data
            // file opened last.
            if (TryRestoreSource())
            {
                return true;
            }
            string path = Settings.LastExcelPath;
            // A missing path returns false, and callers then show the sample data.
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return false;
            }
            OpenDataFile(path);
            // OpenDataFile reports a failed read itself and keeps the previous source.
            return _sourceFilePath == path;
        }

        private void ShowSampleData()
        {
            // One sample row, so the label has something to show before data is loaded. It has
            // no copies, so printing all rows prints nothing from it.
            _rows = new List<LabelRow>
            {
                new LabelRow { Name = "Örnek ürün", Weight = "500 g", Price = "12,50", Composition = "un, su, tuz", Copies = 0 }
            };
            ReloadView();
        }

        private void StartUpdateCheck()
        {
            // The manifest is read on a pool thread; the answer is shown on the window's thread.
            string url = Settings.UpdateManifestUrl;
            // The URL is read on the window's thread before the task starts. The continuation runs
            // on the window's synchronization context, so OnUpdateChecked can touch controls.
            Task.Run(() => UpdateService.Check(url))
                .ContinueWith(t => OnUpdateChecked(t.Result), TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void InitShortcuts()
        {
            // Ctrl+O opens a data file, Ctrl+P prints the rows with copies, F5 reloads the source.
            PreviewKeyDown += (s, e) =>
            {
                if (e.Key == Key.O && Keyboard.Modifiers == ModifierKeys.Control)
                {
                    BtnOpenExcel_Click(this, e);
                }
                else if (e.Key == Key.P && Keyboard.Modifiers == ModifierKeys.Control)
                {
                    Print_Click(this, e);
                }
                else if (e.Key == Key.F5)
                {
                    OnReloadClick(this, e);
                }
                else
                {
                    return;
                }
                e.Handled = true;
            };
        }

        private void InitDragDrop()
        {
            // A data file dropped on the window opens as if chosen with the open button.
            AllowDrop = true;
            Drop += (s, e) =>
            {
                // Only the first dropped file is used. Drops that carry no files are ignored.
                if (!(e.Data.GetData(DataFormats.FileDrop) is string[] files) || files.Length == 0)
                {
                    return;
                }
                Settings.LastExcelPath = files[0];
                _settingsService.Save();
                OpenDataFile(files[0]);
            };
        }

        private void InitRecentFiles()
        {
            // The open button's menu (right click) offers the data file opened last.
            openFileButton.ContextMenu = new ContextMenu();
            // The menu is rebuilt each time it opens. When the last file is missing, opening is
            // cancelled, so no empty menu appears.
            openFileButton.ContextMenuOpening += (s, e) =>
            {
                openFileButton.ContextMenu.Items.Clear();
                string last = Settings.LastExcelPath;
                if (string.IsNullOrEmpty(last) || !File.Exists(last))
                {
                    e.Handled = true;
                    return;
                }
                openFileButton.ContextMenu.Items.Add(CreateMenuItem(System.IO.Path.GetFileName(last), () => OpenDataFile(last)));
            };
        }

        private void SaveCurrentTemplate()
        {
            // Writes the working template through _templates.SaveCurrent. At startup without a
            // default template, LoadTemplateForStartup reads _templates.LoadCurrent.
            _templates.SaveCurrent(_template);
        }

        private static SheetSettings GetSheetSettings(TemplateSettings template)
        {
            // The default settings are not stored back into the template, so the template's Sheet
            // stays null.
            return template.Sheet ?? new SheetSettings();
        }

        private static string FormatMm(double value)
        {
            // At most two decimals with a dot separator, whatever the culture: 70 gives "70" and
            // 62.5 gives "62.5".
            return value.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
        }

        private void UpdateRowPreview(LabelRow row)
        {
            // The row preview beside the table.
            tablePreview.SetData(row, _template);
        }

        private void Preview_FlowChanged(object sender, EventArgs e)
        {
            // The flow layout moved the fields; the field cards show their new positions.
            BuildFieldList();
        }

        private void MainTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes of the combo boxes inside the tabs bubble up to here as well.
            if (e.OriginalSource != mainTabControl || tabCloud == null || tabSetup == null)
            {
                return;
            }
            if (tabCloud.IsSelected)
            {
                // The pictograms are refreshed each time the cloud tab is shown, and the sheet
                // info each time the setup tab is shown.
                RefreshPictograms();
            }
            else if (tabSetup.IsSelected)
            {
                UpdateSheetInfo();
            }
        }

        private void TableList_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The preview follows the row that was pressed, before the grid has changed its
            // selection.
            if (sender is DataGridRow row)
            {
                UpdateRowPreview(row.Item as LabelRow);
            }
        }

        private void TableRepeat_Click(object sender, RoutedEventArgs e)
        {
            // Repeat: one more copy of each selected row.
            foreach (LabelRow row in SelectedRows())
            {
                // Adds a single copy to each selected row, one at a time through AdjustCopies.
                AdjustCopies(row, 1);
            }
        }

        private void TableFilterBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The filter is applied again on every change of the text, not on confirmation.
            ApplyFilter();
        }
    }
}
