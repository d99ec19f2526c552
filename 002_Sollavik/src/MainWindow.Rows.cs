/*
 * Builds the main window's field editors and context menus, and loads, filters and shows the label
 * rows. The token help and the conditional-style editors write straight into the template's
 * fields, and each change ends in PushToPreview. The preview's selection events restyle the field
 * cards and rebuild the field menu. Loaders fill _rows, and ReloadView then rebuilds the extra
 * grid columns and the filter panel before ApplyFilter fills _filtered, the grid's source. The
 * filter clauses, the sort and the warehouse query are stored on the template through
 * RowSelection, so changing them marks the template dirty and filters again.
 */
using Sollavik.Models;
using Sollavik.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Sollavik
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Returns a bordered panel of buttons that insert text into target. It has fixed tokens,
        /// the first 10 bindable row fields, up to 6 extra columns found in the loaded rows, up to
        /// 8 text fields of the template, and every function in FunctionEvaluator.FunctionCatalog.
        /// Each AddTokenHeading is followed by StartTokenRow because AddToken puts its button into
        /// the last WrapPanel in the stack. Without a row, the tokens would land under the previous
        /// heading, or Last() would throw on the first section.
        /// </summary>
        private UIElement BuildTokenHelp(TextBox target)
        {
            Border section = new Border
            {
                Background = (Brush)FindResource(OwnerResources.aw()),
                BorderBrush = (Brush)FindResource(OwnerResources.ai()),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(6),
                Margin = new Thickness(0, 4, 0, 0)
            };

            var stack = new StackPanel();
            stack.Children.Add(new TextBlock
            {
                Text = OwnerResources.aX(),
                FontSize = 9,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 5)
            });

            AddTokenHeading(stack, OwnerResources.ax());
            StartTokenRow(stack);
            // Each fixed token takes its caption, inserted text and tooltip from three separate
            // resource strings, so the caption shown need not equal the text inserted.
            AddToken(stack, target, OwnerResources.aY(), OwnerResources.ay(), OwnerResources.aZ());
            AddToken(stack, target, OwnerResources.az(), OwnerResources.BA(), OwnerResources.Ba());
            AddToken(stack, target, OwnerResources.BB(), OwnerResources.Bb(), OwnerResources.BC());
            AddToken(stack, target, OwnerResources.Bc(), OwnerResources.BD(), OwnerResources.Bd());
            AddToken(stack, target, OwnerResources.BE(), OwnerResources.Be(), OwnerResources.BF());
            AddToken(stack, target, OwnerResources.Bf(), OwnerResources.BG(), OwnerResources.Bg());

            AddTokenHeading(stack, OwnerResources.BH());
            StartTokenRow(stack);
            // BindableFields is read in its own order, and only its first 10 entries become
            // tokens.
            foreach (var (name, description) in LabelRow.BindableFields.Take(10))
            {
                // For row fields the caption and the inserted text are the same: the field name
                // between the same two resource strings that the extra columns use.
                AddToken(stack, target, OwnerResources.Bh() + name + OwnerResources.BI(), OwnerResources.Bh() + name + OwnerResources.BI(), description);
            }
            // The extra column names are collected from every loaded row and deduplicated with the
            // default, case-sensitive comparison, and only the first 6 are kept.
            foreach (string column in _rows.SelectMany(row => row.Extras.Keys).Distinct().Take(6))
            {
                AddToken(stack, target, OwnerResources.Bh() + column + OwnerResources.BI(), OwnerResources.Bh() + column + OwnerResources.BI(), OwnerResources.Bi());
            }

            // Only text fields qualify (IsTokenField), and the first 8 are taken in template
            // order. The heading is added only when at least one exists, so a template without
            // text fields gets no empty section.
            List<FieldSettings> fields = _template.Fields.Where(field => IsTokenField(field)).Take(8).ToList();
            if (fields.Count > 0)
            {
                AddTokenHeading(stack, OwnerResources.BJ());
                StartTokenRow(stack);
                foreach (FieldSettings field in fields)
                {
                    // A template field is referenced by its Label, not its Id, using a different
                    // opening resource string than the row fields. Renaming a field therefore
                    // changes the token that refers to it.
                    AddToken(stack, target, OwnerResources.Bj() + field.Label + OwnerResources.BI(), OwnerResources.Bj() + field.Label + OwnerResources.BI(), OwnerResources.BK() + field.Label + OwnerResources.Bk());
                }
            }

            AddTokenHeading(stack, OwnerResources.BL());
            StartTokenRow(stack);
            // Each catalog entry gives a name, a usage and a description. The button shows the
            // name, inserts the name followed by a resource suffix, and its tooltip joins the
            // usage and the description.
            foreach (var (name, usage, description) in FunctionEvaluator.FunctionCatalog)
            {
                AddToken(stack, target, name, name + OwnerResources.Bl(), usage + OwnerResources.BM() + description);
            }

            stack.Children.Add(new TextBlock
            {
                Text = OwnerResources.Bm(),
                FontSize = 9,
                TextWrapping = TextWrapping.Wrap,
                Foreground = (Brush)FindResource(OwnerResources.av()),
                Margin = new Thickness(0, 6, 0, 0)
            });

            section.Child = stack;
            return section;
        }

        /// <summary>
        /// Returns a header with an add button above a list of editors, one per condition of the
        /// field. The inner list panel is captured by the add handler and by every remove callback,
        /// so each later rebuild replaces only its children. The header stays where it is.
        /// </summary>
        private UIElement BuildConditionalStyles(FieldSettings field)
        {
            StackPanel panel = new StackPanel { Margin = new Thickness(0, 4, 0, 0) };
            DockPanel header = new DockPanel();
            Button addButton = new Button
            {
                Content = OwnerResources.BN(),
                Width = 18,
                Height = 18,
                Padding = new Thickness(0),
                FontSize = 11,
                ToolTip = OwnerResources.Bn()
            };
            DockPanel.SetDock(addButton, Dock.Right);
            header.Children.Add(addButton);
            header.Children.Add(new TextBlock
            {
                Text = OwnerResources.BO(),
                FontSize = 10,
                FontWeight = FontWeights.SemiBold,
                Foreground = (Brush)FindResource(OwnerResources.av()),
                VerticalAlignment = VerticalAlignment.Center
            });
            panel.Children.Add(header);

            var list = new StackPanel();
            panel.Children.Add(list);
            // A click appends a fresh ConditionalStyle, rebuilds the list and refreshes the
            // preview (AddConditionalStyle).
            addButton.Click += (s, e) => AddConditionalStyle(field, list);
            RefreshConditionalStyles(field, list);
            return panel;
        }

        /// <summary>
        /// Returns the editor for one condition. Every control writes straight into the condition
        /// object and then calls PushToPreview, and nothing is applied in a separate step. The
        /// remove button only invokes the callback it is given. RefreshConditionalStyles passes a
        /// callback that drops the condition and rebuilds the whole list.
        /// </summary>
        private UIElement BuildConditionalStyleEditor(FieldSettings field, ConditionalStyle condition, Action remove)
        {
            Border board = new Border
            {
                BorderBrush = (Brush)FindResource(OwnerResources.ai()),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(3),
                Padding = new Thickness(4),
                Margin = new Thickness(0, 3, 0, 0)
            };

            var stack = new StackPanel();
            DockPanel header = new DockPanel();
            Button removeButton = new Button
            {
                Content = OwnerResources.af(),
                Width = 18,
                Height = 18,
                Padding = new Thickness(0),
                FontSize = 9,
                Foreground = Brushes.DarkRed,
                ToolTip = OwnerResources.Bo()
            };
            removeButton.Click += (s, e) => remove();
            DockPanel.SetDock(removeButton, Dock.Right);
            header.Children.Add(removeButton);
            header.Children.Add(new TextBlock { Text = OwnerResources.BP(), FontSize = 9, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 4, 0) });
            stack.Children.Add(header);

            // A condition with no When shows the default resource text in the box.
            TextBox whenTextBox = new TextBox
            {
                Text = condition.When ?? OwnerResources.f(),
                FontSize = 10,
                Height = 22,
                Margin = new Thickness(0, 2, 0, 0),
                ToolTip = OwnerResources.Bp()
            };
            TextBlock whenStatus = new TextBlock { FontSize = 9, Margin = new Thickness(0, 1, 0, 0) };
            // Each keystroke stores the text, validates it again and refreshes the preview, so the
            // status line under the box follows the typing.
            whenTextBox.TextChanged += (s, e) => UpdateConditionWhen(condition, whenTextBox, whenStatus);
            stack.Children.Add(whenTextBox);
            stack.Children.Add(whenStatus);

            stack.Children.Add(new TextBlock { Text = OwnerResources.BQ(), FontSize = 9, Margin = new Thickness(0, 4, 0, 1), Foreground = (Brush)FindResource(OwnerResources.av()) });
            WrapPanel toggles = new WrapPanel();
            // The numbers 0 to 4 must match the switches in GetConditionFlag and SetConditionFlag:
            // 0 bold, 1 italic, 2 underline, 3 hide and 4 uppercase. Any other number falls
            // through to uppercase.
            AddConditionToggle(toggles, OwnerResources.Bq(), () => GetConditionFlag(condition, 0), on => SetConditionFlag(field, condition, 0, on), OwnerResources.BR());
            AddConditionToggle(toggles, OwnerResources.Br(), () => GetConditionFlag(condition, 1), on => SetConditionFlag(field, condition, 1, on), OwnerResources.BS());
            AddConditionToggle(toggles, OwnerResources.Bs(), () => GetConditionFlag(condition, 2), on => SetConditionFlag(field, condition, 2, on), OwnerResources.BT());
            AddConditionToggle(toggles, OwnerResources.Bt(), () => GetConditionFlag(condition, 3), on => SetConditionFlag(field, condition, 3, on), OwnerResources.BU());
            AddConditionToggle(toggles, OwnerResources.Bu(), () => GetConditionFlag(condition, 4), on => SetConditionFlag(field, condition, 4, on), OwnerResources.BV());
            stack.Children.Add(toggles);

            DockPanel colorPanel = new DockPanel { Margin = new Thickness(0, 2, 0, 0) };
            colorPanel.Children.Add(new TextBlock { Text = OwnerResources.Bv(), FontSize = 9, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 4, 0) });
            // A chosen colour is stored on the condition and the preview is refreshed
            // (ApplyConditionColor).
            ComboBox colorCombo = ColorPicker(condition.Color, true, color => ApplyConditionColor(field, condition, color));
            colorCombo.HorizontalAlignment = HorizontalAlignment.Left;
            colorPanel.Children.Add(colorCombo);
            stack.Children.Add(colorPanel);

            DockPanel sizePanel = new DockPanel { Margin = new Thickness(0, 2, 0, 0) };
            sizePanel.Children.Add(new TextBlock { Text = OwnerResources.BW(), FontSize = 9, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 4, 0) });
            TextBox sizeBox = new TextBox
            {
                Text = condition.FontSize?.ToString(OwnerResources.Bw()) ?? OwnerResources.f(),
                Width = 40,
                Height = 20,
                FontSize = 9,
                VerticalContentAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left,
                ToolTip = OwnerResources.BX()
            };
            sizeBox.TextChanged += (s, e) => UpdateConditionFontSize(field, condition, sizeBox);
            sizePanel.Children.Add(sizeBox);
            stack.Children.Add(sizePanel);

            // This runs after every control exists, so the status line and each toggle's checked
            // state are filled from the condition once at build time.
            RefreshConditionEditor(condition, whenStatus, toggles);

            board.Child = stack;
            return board;
        }

        /// <summary>
        /// Connects the preview's add, edit and selection events and the grid's right-button press
        /// to this window. Every call subscribes again, so calling it a second time would make each
        /// handler run twice.
        /// </summary>
        private void HookPreviewEvents()
        {
            templatePreview.AddFieldRequested += OnAddFieldRequested;
            templatePreview.EditFieldRequested += OnEditFieldRequested;
            templatePreview.SelectionChanged += OnPreviewSelectionChanged;
            tableList.PreviewMouseRightButtonDown += OnRowsGridRightClick;
        }

        /// <summary>
        /// The preview asks for a field of some kind at a point in millimetres. The new field is
        /// created, moved to that point, added to the template and then made the only selection.
        /// </summary>
        private void OnAddFieldRequested(object sender, AddFieldRequest request)
        {
            // CreateField makes the same field the add-field menu would, and its position is
            // replaced by the requested one on the next two lines.
            FieldSettings field = CreateField(request.Kind);
            field.XMm = request.XMm;
            field.YMm = request.YMm;
            AddField(field);
            templatePreview.SelectOnly(field);
        }

        private void OnEditFieldRequested(object sender, FieldSettings field)
        {
            // Switches to the second tab. Focusing the card is queued at Loaded priority so that
            // it runs after the pending layout work of the tab that was just shown.
            mainTabControl.SelectedIndex = 1;
            Dispatcher.BeginInvoke(new Action(() => FocusFieldInspector(field)), DispatcherPriority.Loaded);
        }

        /// <summary>
        /// Restyles every field card that is a Border. The active field gets the CardActive
        /// background, a CardBorderActive brush and a 3-unit left edge. Other selected fields get
        /// CardNormal, and unselected ones are transparent. Every card keeps a 1-unit bottom line.
        /// </summary>
        private void UpdateSectionHighlight()
        {
            IReadOnlyList<FieldSettings> selection = templatePreview.Selection;
            FieldSettings active = templatePreview.Active;
            foreach (KeyValuePair<FieldSettings, FrameworkElement> entry in _fieldCards)
            {
                if (entry.Value is Border border)
                {
                    bool isActive = entry.Key == active;
                    bool isSelected = selection.Contains(entry.Key);
                    border.Background = isActive ? CardActive : isSelected ? CardNormal : Brushes.Transparent;
                    border.BorderBrush = isActive ? CardBorderActive : CardBorder;
                    border.BorderThickness = isActive ? new Thickness(3, 0, 0, 1) : new Thickness(0, 0, 0, 1);
                }
            }
        }

        /// <summary>
        /// The item is disabled whenever action is null, even when enabled is true. The gesture is
        /// only the text shown beside the header and binds no key.
        /// </summary>
        private static MenuItem CreateMenuItem(string header, Action action, bool enabled = true, string gesture = null)
        {
            var item = new MenuItem { Header = header, IsEnabled = enabled && action != null };
            if (gesture != null)
            {
                item.InputGestureText = gesture;
            }
            if (action != null)
            {
                item.Click += (s, e) => action();
            }
            return item;
        }

        /// <summary>
        /// The children are typed as object so that menu items and separators can be mixed, and
        /// they are added in the order given.
        /// </summary>
        private static MenuItem CreateSubmenu(string header, params object[] children)
        {
            var item = new MenuItem { Header = header };
            foreach (object child in children)
            {
                item.Items.Add(child);
            }
            return item;
        }

        /// <summary>
        /// The menu is rebuilt on every selection change (OnPreviewSelectionChanged), so its
        /// enabled states and its visibility header reflect the field as it was at that moment.
        /// </summary>
        private ContextMenu BuildFieldContextMenu(FieldSettings field)
        {
            ContextMenu menu = new ContextMenu();
            menu.Items.Add(new MenuItem
            {
                Header = OwnerResources.Bx() + field.Label,
                IsEnabled = false,
                FontWeight = FontWeights.SemiBold
            });
            menu.Items.Add(new Separator());

            // IndexOf returns -1 for a field not in the template, and then both move items are
            // disabled. With 3 fields, index 0 enables only moving down, index 2 only moving up,
            // and index 1 both.
            int index = _template.Fields.IndexOf(field);
            menu.Items.Add(CreateMenuItem(OwnerResources.BY(), () => MoveField(field, -1), index > 0, null));
            menu.Items.Add(CreateMenuItem(OwnerResources.By(), () => MoveField(field, 1), index >= 0 && index < _template.Fields.Count - 1, null));
            menu.Items.Add(new Separator());
            menu.Items.Add(CreateSubmenu(OwnerResources.BZ(),
                CreateAlignItem(field, OwnerResources.Bz(), AlignKind.Left),
                CreateAlignItem(field, OwnerResources.bA(), AlignKind.CenterH),
                CreateAlignItem(field, OwnerResources.ba(), AlignKind.Right),
                new Separator(),
                CreateAlignItem(field, OwnerResources.bB(), AlignKind.Top),
                CreateAlignItem(field, OwnerResources.bb(), AlignKind.CenterV),
                CreateAlignItem(field, OwnerResources.bC(), AlignKind.Bottom)));
            menu.Items.Add(new Separator());
            // The header for the visibility item is picked from the field's current Visible value.
            menu.Items.Add(CreateMenuItem(field.Visible ? OwnerResources.bD() : OwnerResources.bc(), () => ToggleFieldVisibility(field), true, null));
            menu.Items.Add(CreateMenuItem(OwnerResources.bd(), () => DuplicateField(field), true, null));
            menu.Items.Add(new Separator());
            menu.Items.Add(CreateMenuItem(OwnerResources.bE(), () => OnEditFieldRequested(this, field), true, null));
            menu.Items.Add(CreateMenuItem(OwnerResources.be(), () => RemoveField(field), true, null));
            return menu;
        }

        /// <summary>
        /// Adds the object returned by WithFontScale(1f) as a new field. It gets a new Id, made of
        /// a resource prefix and the first 6 characters of a new GUID in a resource format. It is
        /// shifted 2 mm right and 2 mm down so it does not sit exactly on the original, and its
        /// label gets a resource suffix.
        /// </summary>
        private void DuplicateField(FieldSettings field)
        {
            FieldSettings copy = field.WithFontScale(1f);
            copy.Id = OwnerResources.bF() + Guid.NewGuid().ToString(OwnerResources.bf()).Substring(0, 6);
            copy.XMm += 2;
            copy.YMm += 2;
            copy.Label = field.Label + OwnerResources.bG();
            AddField(copy);
        }

        /// <summary>
        /// On a right-button press over a row that is not selected, that row becomes the selected
        /// item first, so the menu acts on the row under the mouse. A press outside any row keeps
        /// the current selection. The menu is opened by hand at the mouse point, and the event is
        /// marked handled so the grid does nothing else with it.
        /// </summary>
        private void OnRowsGridRightClick(object sender, MouseButtonEventArgs e)
        {
            DataGridRow clickedRow = ItemsControl.ContainerFromElement(tableList, (DependencyObject)e.OriginalSource) as DataGridRow;
            if (clickedRow != null && !clickedRow.IsSelected)
            {
                tableList.SelectedItem = clickedRow.Item;
            }

            // SelectedItem can be null, for example when the grid is empty, and
            // BuildRowContextMenu then shows a placeholder header and disables the row actions.
            ContextMenu menu = BuildRowContextMenu(tableList.SelectedItem as LabelRow);
            menu.PlacementTarget = tableList;
            menu.Placement = PlacementMode.MousePoint;
            menu.IsOpen = true;

            e.Handled = true;
        }

        /// <summary>
        /// Builds the row menu from the state at the moment of the click. The print items mirror
        /// the enabled state of the matching buttons. The batch item is formatted with the current
        /// batch total and is disabled while printing or when the batch is empty. The copies
        /// submenu acts on row, and the second submenu acts on all rows.
        /// </summary>
        private ContextMenu BuildRowContextMenu(LabelRow row)
        {
            ContextMenu menu = new ContextMenu();
            bool hasRow = row != null;
            if (hasRow)
            {
                menu.Items.Add(new MenuItem { Header = row.DisplayName, IsEnabled = false, FontWeight = FontWeights.SemiBold });
            }
            else
            {
                menu.Items.Add(new MenuItem { Header = OwnerResources.bg(), IsEnabled = false });
            }
            menu.Items.Add(new Separator());
            // The button handlers are called with null sender and arguments, so these items follow
            // PrintSelectedButton and PrintAllButton to avoid doing what the buttons would refuse.
            menu.Items.Add(CreateMenuItem(OwnerResources.bH(), () => PrintSelected_Click(null, null), hasRow && PrintSelectedButton.IsEnabled, null));
            menu.Items.Add(CreateMenuItem(OwnerResources.bh(), () => Print_Click(null, null), PrintAllButton.IsEnabled, null));
            menu.Items.Add(CreateMenuItem(OwnerResources.bI(), () => ShowPrintPreview(), true, null));
            menu.Items.Add(new Separator());
            menu.Items.Add(CreateMenuItem(OwnerResources.bi(), ShowRowDetails, hasRow, null));
            // This adds the rows currently shown after filtering, not every loaded row.
            menu.Items.Add(CreateMenuItem(OwnerResources.bJ(), () => AddToBatch(_filtered, Strings.AllLabels), _filtered.Count > 0, null));
            menu.Items.Add(CreateMenuItem(string.Format(OwnerResources.bj(), _batch.Total), () => PrintBatchItems(null, null), _batch.Total > 0 && !_isPrinting, null));
            menu.Items.Add(new Separator());
            menu.Items.Add(CreateSubmenu(OwnerResources.bK(),
                CreateMenuItem(OwnerResources.bk(), () => AdjustCopies(row, 1), hasRow, null),
                CreateMenuItem(OwnerResources.bL(), () => AdjustCopies(row, -1), hasRow, null),
                new Separator(),
                CreateMenuItem(OwnerResources.bl(), () => SetCopies(row, 1), hasRow, null),
                CreateMenuItem(OwnerResources.bM(), () => SetCopies(row, 0), hasRow, null)));
            menu.Items.Add(CreateSubmenu(OwnerResources.bm(),
                CreateMenuItem(OwnerResources.bN(), () => SetAllCopies(1), true, null),
                CreateMenuItem(OwnerResources.bn(), () => SetAllCopies(0), true, null)));
            return menu;
        }

        /// <summary>
        /// Goes through SetCopies so the lower limit applies. A row with 0 copies and a delta of -1
        /// stays at 0.
        /// </summary>
        private void AdjustCopies(LabelRow row, int delta)
        {
            SetCopies(row, row.Copies + delta);
        }

        /// <summary>
        /// Counts below zero become 0. Items.Refresh makes the grid re-read every row so the new
        /// count shows, and UpdateTotal recomputes the total.
        /// </summary>
        private void SetCopies(LabelRow row, int copies)
        {
            row.Copies = Math.Max(0, copies);
            tableList.Items.Refresh();
            UpdateTotal();
        }

        /// <summary>
        /// When the template has no selection settings, an empty one is created and stored on it.
        /// Callers therefore never get null, and creating it does not mark the template dirty.
        /// </summary>
        private SelectionSettings RowSelection
        {
            get
            {
                return _template.Selection ?? (_template.Selection = new SelectionSettings());
            }
        }

        /// <summary>
        /// The order matters: the columns come first, then the filter panel, whose sort and filter
        /// choices are read from _rows. ApplyFilter comes last and sets the grid's ItemsSource.
        /// </summary>
        private void ReloadView()
        {
            RefreshColumns();
            RefreshFilterPanel();
            ApplyFilter();
        }

        /// <summary>
        /// Works out what the template should remember about the current source. Only the two kinds
        /// set by LoadWarehouse keep the warehouse price column. The database kind stores its
        /// database path, and every other kind stores the data file path. When nothing differs it
        /// returns early, so reloading the same source does not mark the template dirty.
        /// </summary>
        private void UpdateTemplateSource()
        {
            SourceRef current = _template.Source;
            string priceColumn = _sourceKind == OwnerResources.bO() || _sourceKind == OwnerResources.bo() ? Settings.WarehousePriceColumn : OwnerResources.f();
            string path = _sourceKind != OwnerResources.bP() ? _sourceFilePath : (_smetalotoPath ?? OwnerResources.f());
            if (current != null && current.Kind == _sourceKind && current.Path == path && current.PriceColumn == priceColumn)
            {
                return;
            }
            _template.Source = new SourceRef { Kind = _sourceKind, Path = path, PriceColumn = priceColumn };
            MarkTemplateDirty();
        }

        /// <summary>
        /// A null connection and a real one lead to two different kind tags. When the saved
        /// warehouse query is enabled, operations are loaded for it instead of the plain list. If a
        /// load throws, the cursor is still reset, but _rows, the kind and the label keep their
        /// previous values, because the assignments after the try are skipped.
        /// </summary>
        private void LoadWarehouse(MicroinvestConnection connection)
        {
            WarehouseSource source = new WarehouseSource { PriceColumn = Settings.WarehousePriceColumn };
            WarehouseQuery query = RowSelection.Warehouse;
            bool useOperations = query != null && query.Enabled;
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                Logger.Log(useOperations ? OwnerResources.bQ() : OwnerResources.bp());
                _rows = useOperations ? source.LoadOperations(query, connection, null) : source.Load(connection, null);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
            _sourceFilePath = OwnerResources.f();
            _sourceKind = connection == null ? OwnerResources.bO() : OwnerResources.bo();
            SourceLabel.Text = connection == null ? OwnerResources.bR() : OwnerResources.bq() + connection.Describe();
            UpdateTemplateSource();
            ReloadView();
            Logger.Log(OwnerResources.br(), _rows.Count, SourceLabel.Text);
            // There are three cases for the status line: an operations query with no rows, an
            // operations query with rows, and a plain load, which reports the count and the source
            // label.
            SetStatus(useOperations
                ? (_rows.Count == 0
                    ? OwnerResources.bT() + DescribeWarehouseQuery() + OwnerResources.bt()
                    : string.Format(OwnerResources.bs(), _rows.Count, DescribeWarehouseQuery()))
                : string.Format(OwnerResources.bS(), _rows.Count, SourceLabel.Text));
            // The warehouse choices are filled last, once the rows are already shown.
            FillWarehouseOptions(connection);
        }

        /// <summary>
        /// Loads rows from the database at dbPath. A blank path is stored as null, and reloads pass
        /// it on as null. The status adds the number of weight templates only when the source
        /// reports any.
        /// </summary>
        private void LoadSmetaloto(string dbPath)
        {
            SmetalotoSource source = new SmetalotoSource { DbPath = dbPath };
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                Logger.Log(OwnerResources.bU());
                _rows = source.Load();
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
            _sourceFilePath = OwnerResources.f();
            _smetalotoPath = string.IsNullOrWhiteSpace(dbPath) ? null : dbPath;
            _sourceKind = OwnerResources.bP();
            SourceLabel.Text = source.Describe();
            UpdateTemplateSource();
            ReloadView();
            Logger.Log(OwnerResources.br(), _rows.Count, SourceLabel.Text);
            SetStatus(string.Format(OwnerResources.bS(), _rows.Count, SourceLabel.Text)
                + (source.WeightTemplates.Count > 0 ? string.Format(OwnerResources.bu(), source.WeightTemplates.Count) : OwnerResources.f()));
        }

        /// <summary>
        /// Marks the rows named on the command line. A row whose value in the resource-named column
        /// is in the list, ignoring case, gets max(1, StartupArgs.Copies) copies, and every other
        /// row gets 0. With the items A, B and C, copies 0, and rows valued A and B, both rows get
        /// 1 copy, 2 are matched and 1 is reported missing.
        /// </summary>
        private void ApplyStartupItems()
        {
            if (StartupArgs.Items.Count == 0)
            {
                return;
            }
            var wanted = new HashSet<string>(StartupArgs.Items, StringComparer.OrdinalIgnoreCase);
            int matched = 0;
            LabelRow firstMatch = null;
            foreach (LabelRow row in _rows)
            {
                string value = RowFilter.Value(row, OwnerResources.bV());
                // A row with an empty value never matches, even if the list holds an empty item.
                bool isWanted = value.Length > 0 && wanted.Contains(value);
                row.Copies = isWanted ? Math.Max(1, StartupArgs.Copies) : 0;
                if (isWanted)
                {
                    matched++;
                    if (firstMatch == null)
                    {
                        firstMatch = row;
                    }
                }
            }
            // The search box is cleared so that matched rows are not hidden by a leftover search.
            // The filter clauses still apply in ApplyFilter.
            tableFilterBox.Clear();
            ApplyFilter();
            if (firstMatch != null)
            {
                tableList.SelectedItem = firstMatch;
                tableList.ScrollIntoView(firstMatch);
            }
            int missing = StartupArgs.Items.Count - matched;
            SetStatus(string.Format(OwnerResources.bv(), matched, Math.Max(1, StartupArgs.Copies))
                + (missing > 0 ? string.Format(OwnerResources.bw(), missing) : OwnerResources.bW()));
        }

        /// <summary>
        /// Loads again from the kind in _sourceKind. A data file is opened only if its path is set
        /// and still exists, and otherwise the current rows are just shown again. Any exception is
        /// logged and shown in a message box, and the rows loaded before stay in place.
        /// </summary>
        private void ReloadSource()
        {
            try
            {
                string kind = _sourceKind;
                if (kind == OwnerResources.bO())
                {
                    LoadWarehouse(null);
                }
                else if (kind == OwnerResources.bo())
                {
                    LoadWarehouse(WarehouseConnection());
                }
                else if (kind == OwnerResources.bP())
                {
                    LoadSmetaloto(_smetalotoPath);
                }
                else if (_sourceFilePath.Length > 0 && File.Exists(_sourceFilePath))
                {
                    OpenDataFile(_sourceFilePath);
                }
                else
                {
                    ReloadView();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(OwnerResources.bX(), ex);
                MessageBox.Show(OwnerResources.bx() + ex.Message, OwnerResources.bY(), MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Returns true only when rows were loaded. The first call after a start with --dbpath or
        /// --items loads that database and marks the items. The flag is cleared before the load, so
        /// a load that fails is not tried again. Otherwise the source saved in the template is
        /// restored.
        /// </summary>
        private bool TryRestoreSource()
        {
            if (_pendingStartupLoad)
            {
                _pendingStartupLoad = false;
                try
                {
                    LoadSmetaloto(StartupArgs.DbPath);
                    ApplyStartupItems();
                    return true;
                }
                catch (Exception ex)
                {
                    Logger.Log(OwnerResources.by(), ex.Message);
                    SetStatus(OwnerResources.bZ() + ex.Message);
                    return false;
                }
            }

            SourceRef source = _template.Source;
            if (source == null || string.IsNullOrEmpty(source.Kind))
            {
                return false;
            }
            if (source.Kind == OwnerResources.bO() || source.Kind == OwnerResources.bo())
            {
                // For the warehouse kinds, the template's price column replaces the one in the
                // settings. The settings are then saved and the price groups reloaded before
                // anything is loaded.
                if (source.PriceColumn.Length > 0 && source.PriceColumn != Settings.WarehousePriceColumn)
                {
                    Settings.WarehousePriceColumn = source.PriceColumn;
                    _settingsService.Save();
                    LoadPriceGroups();
                }
            }

            // The kind combo has no entry of its own for the database kind and shows it under the
            // tag used by LoadWarehouse(null). The type combo gets the database tag for the
            // database kind and that same tag for every other kind.
            string kindTag = source.Kind == OwnerResources.bP() ? OwnerResources.bO() : source.Kind;
            foreach (ComboBoxItem item in SourceKindCombo.Items.OfType<ComboBoxItem>())
            {
                if ((string)item.Tag == kindTag)
                {
                    SourceKindCombo.SelectedItem = item;
                    break;
                }
            }
            foreach (ComboBoxItem item in SourceTypeCombo.Items.OfType<ComboBoxItem>())
            {
                if ((string)item.Tag == (source.Kind == OwnerResources.bP() ? OwnerResources.bP() : OwnerResources.bO()))
                {
                    SourceTypeCombo.SelectedItem = item;
                    break;
                }
            }

            try
            {
                string kind = source.Kind;
                if (kind == OwnerResources.bP())
                {
                    // An empty saved path is passed as null, so the loader gets the same value
                    // that LoadSmetaloto stores for a blank path.
                    LoadSmetaloto(source.Path.Length > 0 ? source.Path : null);
                    return true;
                }
                if (kind == OwnerResources.bz())
                {
                    if (source.Path.Length > 0 && File.Exists(source.Path))
                    {
                        OpenDataFile(source.Path);
                        return true;
                    }
                    // The kind is kept even when the file is missing, so later calls to
                    // UpdateTemplateSource do not overwrite what the template remembers.
                    _sourceKind = OwnerResources.bz();
                    SetStatus(source.Path.Length == 0 ? OwnerResources.Ca() : OwnerResources.CA() + source.Path);
                    return false;
                }
                if (kind == OwnerResources.bO())
                {
                    LoadWarehouse(null);
                    return true;
                }
                if (kind == OwnerResources.bo())
                {
                    // A saved connected-warehouse source is not loaded here. Only its kind is
                    // restored, a status message is shown, and the method returns false.
                    _sourceKind = OwnerResources.bo();
                    SetStatus(OwnerResources.CB());
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(OwnerResources.Cb(), ex.Message);
                // After a failed load the saved kind is still set, so the template keeps pointing
                // at that source.
                _sourceKind = source.Kind;
                SetStatus(OwnerResources.CC() + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// The search text is split into words when SearchAllWords is on, and is otherwise one
        /// phrase. The rows that match go through the filter clauses and then the optional sort.
        /// With "red 1kg" and SearchAllWords, a row matches when "red" occurs in one column and
        /// "1kg" in the same or another column.
        /// </summary>
        private void ApplyFilter()
        {
            string query = tableFilterBox.Text.Trim();
            IEnumerable<LabelRow> rows = _rows;
            if (query.Length > 0)
            {
                string[] words = Settings.SearchAllWords
                    ? query.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)
                    : new[] { query };
                rows = rows.Where(row => RowMatchesWords(row, words));
            }
            _filtered = RowFilter.Apply(rows, RowSelection.Clauses, -1);
            if (!string.IsNullOrWhiteSpace(RowSelection.SortBy))
            {
                _filtered = RowFilter.Sort(_filtered, RowSelection.SortBy, RowSelection.SortDesc);
            }
            // Setting the source to null first makes the grid reset and read the list again in
            // full.
            tableList.ItemsSource = null;
            tableList.ItemsSource = _filtered;
            // The first row is selected after each filter. The status line is set only when rows
            // are loaded, and it shows either the plain count or "filtered of total".
            if (_filtered.Count > 0)
            {
                tableList.SelectedIndex = 0;
            }
            UpdateTotal();
            if (_rows.Count > 0)
            {
                SetStatus(_filtered.Count == _rows.Count
                    ? string.Format(OwnerResources.CD(), _rows.Count)
                    : string.Format(OwnerResources.Cc(), _filtered.Count, _rows.Count));
            }
        }

        /// <summary>
        /// The search ignores case. A null or empty column text never matches.
        /// </summary>
        private static bool ContainsIgnoreCase(string text, string value)
        {
            return text != null && text.Length > 0 && text.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Every change to the row selection marks the template dirty. A change that affects
        /// columns rebuilds them, while any other change rebuilds the filter panel instead.
        /// ApplyFilter runs in both cases.
        /// </summary>
        private void OnRowSelectionChanged(bool columnsChanged)
        {
            MarkTemplateDirty();
            if (columnsChanged)
            {
                RefreshColumns();
            }
            else
            {
                RefreshFilterPanel();
            }
            ApplyFilter();
        }

        private void OnReloadClick(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                ReloadSource();
                // This overwrites the status set by the loader with a plain count. When
                // ReloadSource caught an error, the count is that of the rows kept from before.
                SetStatus(string.Format(OwnerResources.Cd(), _rows.Count));
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        // The rows the grid shows: the loaded rows after the search words, the filter clauses and
        // the sort (ApplyFilter).
        private List<LabelRow> _filtered = new List<LabelRow>();
        // Where the loaded rows came from: the kind tag, the data file (empty for the other kinds)
        // and the Smetaloto database (null means its default path).
        private string _sourceKind = OwnerResources.f();
        private string _sourceFilePath = OwnerResources.f();
        private string _smetalotoPath;
        // --dbpath or --items on the command line: TryRestoreSource loads that database once and
        // marks the items.
        private bool _pendingStartupLoad = StartupArgs.DbPath != null || StartupArgs.Items.Count > 0;

        private static bool IsTokenField(FieldSettings field)
        {
            // Only fields that hold text can be referenced from another field's expression.
            return field.FieldType == FieldType.Text || field.FieldType == FieldType.StaticText;
        }

        private static void AddTokenHeading(Panel panel, string text)
        {
            panel.Children.Add(new TextBlock { Text = text, FontSize = 9, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 4, 0, 1) });
        }

        private static void StartTokenRow(Panel panel)
        {
            panel.Children.Add(new WrapPanel());
        }

        private static void AddToken(Panel panel, TextBox target, string text, string insert, string tip)
        {
            // Tokens go into the row started last; a click inserts the token at the caret.
            WrapPanel row = panel.Children.OfType<WrapPanel>().Last();
            Button token = new Button { Content = text, FontSize = 9, Padding = new Thickness(3, 0, 3, 0), Margin = new Thickness(0, 0, 2, 2), ToolTip = tip };
            token.Click += (s, e) =>
            {
                // The text is inserted at the caret, and the caret is moved past it. With the
                // caret at 3 and 7 characters inserted, it ends at 10. Focus returns to the box so
                // typing can continue.
                int caret = target.CaretIndex;
                target.Text = target.Text.Insert(caret, insert);
                target.CaretIndex = caret + insert.Length;
                target.Focus();
            };
            row.Children.Add(token);
        }

        /// <summary>
        /// Creates the Conditions list if the field has none, appends an empty condition, rebuilds
        /// the editors and refreshes the preview.
        /// </summary>
        private void AddConditionalStyle(FieldSettings field, StackPanel list)
        {
            (field.Conditions ??= new List<ConditionalStyle>()).Add(new ConditionalStyle());
            RefreshConditionalStyles(field, list);
            PushToPreview();
        }

        private void RefreshConditionalStyles(FieldSettings field, StackPanel list)
        {
            list.Children.Clear();
            // A template read from JSON can carry no list at all.
            foreach (ConditionalStyle condition in (field.Conditions ?? new List<ConditionalStyle>()).ToList())
            {
                // Each editor gets a callback that removes its own condition by reference and
                // rebuilds every editor, so the rest stay in list order.
                list.Children.Add(BuildConditionalStyleEditor(field, condition, () =>
                {
                    field.Conditions.Remove(condition);
                    RefreshConditionalStyles(field, list);
                    PushToPreview();
                }));
            }
        }

        /// <summary>
        /// Every toggle keeps its reader in Tag, so the toggles can be set again from the condition
        /// without any outside lookup.
        /// </summary>
        private static void RefreshConditionEditor(ConditionalStyle condition, TextBlock status, WrapPanel toggles)
        {
            ShowConditionStatus(condition, status);
            foreach (CheckBox toggle in toggles.Children.OfType<CheckBox>())
            {
                if (toggle.Tag is Func<bool?> read)
                {
                    toggle.IsChecked = read();
                }
            }
        }

        private void UpdateConditionWhen(ConditionalStyle condition, TextBox box, TextBlock status)
        {
            // Blank or whitespace text clears the condition to null. Other text is stored as
            // typed, without trimming.
            condition.When = box.Text.Trim().Length == 0 ? null : box.Text;
            ShowConditionStatus(condition, status);
            PushToPreview();
        }

        private static void ShowConditionStatus(ConditionalStyle condition, TextBlock status)
        {
            // The status line shows what the condition cannot parse, otherwise what the rule does.
            string error = ExpressionEngine.Validate(condition.When);
            // Validate returns null for a valid expression, and the status then shows the
            // description in grey. Otherwise it shows the error in dark red.
            status.Text = error ?? condition.Describe();
            status.Foreground = error != null ? Brushes.DarkRed : Brushes.Gray;
        }

        private void UpdateConditionFontSize(FieldSettings field, ConditionalStyle condition, TextBox box)
        {
            // An empty box clears the override; text that is not a positive number is ignored.
            if (box.Text.Trim().Length == 0)
            {
                condition.FontSize = null;
            }
            else if (float.TryParse(box.Text.Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float size) && size > 0)
            {
                condition.FontSize = size;
            }
            else
            {
                return;
            }
            PushToPreview();
        }

        private static void AddConditionToggle(Panel panel, string text, Func<bool?> read, Action<bool?> write, string tip)
        {
            // Three states: on, off, or not touched by the rule (null).
            CheckBox toggle = new CheckBox { Content = text, IsThreeState = true, IsChecked = read(), FontSize = 9, Margin = new Thickness(0, 0, 6, 0), ToolTip = tip, Tag = read };
            // Writing on Click rather than on Checked or Unchecked means that setting IsChecked in
            // code, as RefreshConditionEditor does, never writes back into the condition.
            toggle.Click += (s, e) => write(toggle.IsChecked);
            panel.Children.Add(toggle);
        }

        /// <summary>
        /// Index 4, like any index other than 0 to 3, reads Uppercase.
        /// </summary>
        private static bool? GetConditionFlag(ConditionalStyle condition, int flag)
        {
            switch (flag)
            {
                case 0: return condition.Bold;
                case 1: return condition.Italic;
                case 2: return condition.Underline;
                case 3: return condition.Hide;
                default: return condition.Uppercase;
            }
        }

        private void SetConditionFlag(FieldSettings field, ConditionalStyle condition, int flag, bool? on)
        {
            switch (flag)
            {
                case 0: condition.Bold = on; break;
                case 1: condition.Italic = on; break;
                case 2: condition.Underline = on; break;
                case 3: condition.Hide = on; break;
                default: condition.Uppercase = on; break;
            }
            PushToPreview();
        }

        private void ApplyConditionColor(FieldSettings field, ConditionalStyle condition, string color)
        {
            condition.Color = color;
            PushToPreview();
        }

        /// <summary>
        /// Moves the field flush with a label edge or centres it on a centre line. With a 50 mm
        /// wide label and a 20 mm wide field, centring gives X = 15 and right alignment gives X =
        /// 30. The field list is rebuilt so the inspector shows the new position.
        /// </summary>
        private MenuItem CreateAlignItem(FieldSettings field, string header, AlignKind kind)
        {
            // Aligns the field to the label's edges or centre lines, in millimetres.
            return CreateMenuItem(header, () =>
            {
                switch (kind)
                {
                    case AlignKind.Left: field.XMm = 0; break;
                    case AlignKind.CenterH: field.XMm = (_template.WidthMm - field.WidthMm) / 2; break;
                    case AlignKind.Right: field.XMm = _template.WidthMm - field.WidthMm; break;
                    case AlignKind.Top: field.YMm = 0; break;
                    case AlignKind.CenterV: field.YMm = (_template.HeightMm - field.HeightMm) / 2; break;
                    case AlignKind.Bottom: field.YMm = _template.HeightMm - field.HeightMm; break;
                }
                BuildFieldList();
                PushToPreview();
            });
        }

        private void ToggleFieldVisibility(FieldSettings field)
        {
            // The field list is rebuilt as well as the preview, so the field's card shows the new
            // state.
            field.Visible = !field.Visible;
            BuildFieldList();
            PushToPreview();
        }

        /// <summary>
        /// Text, and any kind not listed, gives the plain text field.
        /// </summary>
        private FieldSettings CreateField(FieldType kind)
        {
            // The same fields the add-field menu creates.
            switch (kind)
            {
                case FieldType.StaticText: return NewField(Strings.Menu_Add_Static);
                case FieldType.Line: return NewField(Strings.Menu_Add_Line);
                case FieldType.Image: return NewField(Strings.Menu_Add_Image);
                case FieldType.Barcode: return NewField(Strings.Menu_Add_Barcode);
                default: return NewField(Strings.Menu_Add_Text);
            }
        }

        /// <summary>
        /// A field without a card is skipped. Otherwise its card is scrolled into view and focus
        /// moves to its first focusable control.
        /// </summary>
        private void FocusFieldInspector(FieldSettings field)
        {
            if (_fieldCards.TryGetValue(field, out FrameworkElement card))
            {
                card.BringIntoView();
                card.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
            }
        }

        private void OnPreviewSelectionChanged(object sender, EventArgs e)
        {
            UpdateSectionHighlight();
            // The field menu is rebuilt for the active field, and with no active field the preview
            // has no context menu.
            templatePreview.ContextMenu = templatePreview.Active == null ? null : BuildFieldContextMenu(templatePreview.Active);
        }

        /// <summary>
        /// The fixed columns and every extra value are searched, and null values never match. With
        /// no words, All returns true and every row passes.
        /// </summary>
        private static bool RowMatchesWords(LabelRow row, string[] words)
        {
            // Every word must occur in some column of the row.
            string[] texts = new[] { row.Name, row.Weight, row.Price, row.Unit, row.Composition, row.Batch }.Concat(row.Extras.Values).ToArray();
            return words.All(word => texts.Any(text => ContainsIgnoreCase(text, word)));
        }

        /// <summary>
        /// Extra columns are recognised by a binding path starting with "Extras[". Names are
        /// deduplicated ignoring case, so "Color" and "color" give one column. Names containing
        /// '[', ']' or ',' are skipped because they would break the indexer path. A column named
        /// "Size, cm" therefore gets no grid column.
        /// </summary>
        private void RefreshColumns()
        {
            // The fixed columns come from the XAML; each extra column of the loaded rows gets a
            // read-only column, and the ones added for an earlier load are dropped first.
            foreach (DataGridBoundColumn old in tableList.Columns.OfType<DataGridBoundColumn>()
                .Where(c => (c.Binding as System.Windows.Data.Binding)?.Path.Path.StartsWith("Extras[") == true).ToList())
            {
                tableList.Columns.Remove(old);
            }
            foreach (string column in _rows.SelectMany(row => row.Extras.Keys).Distinct(StringComparer.OrdinalIgnoreCase)
                .Where(c => c.IndexOfAny(new[] { '[', ']', ',' }) < 0))
            {
                tableList.Columns.Add(new DataGridTextColumn { Header = column, IsReadOnly = true, Binding = new System.Windows.Data.Binding("Extras[" + column + "]") });
            }
        }

        // The conditions as the table tab's filter line names them.
        private static readonly Dictionary<FilterOp, string> FilterOpNames = new Dictionary<FilterOp, string>
        {
            { FilterOp.In, "Lista" }, { FilterOp.Contains, "Tartalmazza" }, { FilterOp.Between, "Között" },
            { FilterOp.Empty, "Üres" }, { FilterOp.NotEmpty, "Nem üres" },
        };

        private void RefreshFilterPanel()
        {
            // The summary line joins the descriptions of all clauses in their list order.
            filterSummaryText.Text = string.Join("; ", RowSelection.Clauses.Select(c => c.Describe()));
            // The choices are refilled with suppressChanges set, so their handlers don't take the
            // refill for a choice.
            suppressChanges = true;
            // The empty first choice stands for no sort, so a missing SortBy selects it.
            sortColumnBox.ItemsSource = new[] { "" }.Concat(RowFilter.SortColumns(_rows)).ToList();
            sortColumnBox.SelectedItem = RowSelection.SortBy ?? "";
            sortDescBox.IsChecked = RowSelection.SortDesc;
            filterColumnBox.ItemsSource = RowFilter.Columns(_rows);
            suppressChanges = false;
            // Each clause line is built with its index, so the list choices of a clause come only
            // from the rows left by the clauses before it.
            filterClausesPanel.Children.Clear();
            for (int i = 0; i < RowSelection.Clauses.Count; i++)
            {
                filterClausesPanel.Children.Add(FilterClauseLine(RowSelection.Clauses[i], i));
            }
        }

        /// <summary>
        /// Returns one line with the column name, the condition choice, an editor for that
        /// condition and a remove button. The Empty and NotEmpty conditions have no editor.
        /// </summary>
        private UIElement FilterClauseLine(FilterClause clause, int index)
        {
            var line = new WrapPanel { Margin = new Thickness(0, 2, 0, 0) };
            line.Children.Add(new TextBlock { Text = clause.Column + ":", FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 4, 0), VerticalAlignment = VerticalAlignment.Center });
            var op = new ComboBox { ItemsSource = FilterOpNames, DisplayMemberPath = "Value", SelectedValuePath = "Key", SelectedValue = clause.Op, Width = 100 };
            op.SelectionChanged += (s, e) =>
            {
                // Changing the condition rebuilds the whole panel, and this line is replaced by
                // one with the editor for the new condition.
                clause.Op = (FilterOp)op.SelectedValue;
                OnRowSelectionChanged(false);
            };
            line.Children.Add(op);
            switch (clause.Op)
            {
                case FilterOp.In:
                    // The choices are the values the conditions before this one leave.
                    foreach (string value in RowFilter.Values(_rows, RowSelection.Clauses, index).Take(LongListLimit))
                    {
                        var box = new CheckBox { Content = value, IsChecked = clause.Values.Contains(value, StringComparer.OrdinalIgnoreCase), Margin = new Thickness(6, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
                        box.Click += (s, e) =>
                        {
                            // Any stored value equal to this one, ignoring case and surrounding
                            // spaces, is removed first, so a ticked value is held once.
                            clause.Values.RemoveAll(v => string.Equals(v.Trim(), value, StringComparison.OrdinalIgnoreCase));
                            if (box.IsChecked == true) clause.Values.Add(value);
                            OnRowSelectionChanged(false);
                        };
                        line.Children.Add(box);
                    }
                    break;
                case FilterOp.Contains:
                    line.Children.Add(FilterTextBox(clause.Text, text => clause.Text = text));
                    break;
                case FilterOp.Between:
                    line.Children.Add(FilterTextBox(clause.From, text => clause.From = text));
                    line.Children.Add(new TextBlock { Text = "–", Margin = new Thickness(6, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center });
                    line.Children.Add(FilterTextBox(clause.To, text => clause.To = text));
                    break;
            }
            var remove = new Button { Content = "✕", ToolTip = "Feltétel törlése", Padding = new Thickness(5, 0, 5, 0), Margin = new Thickness(6, 0, 0, 0) };
            // Removing a clause rebuilds every line, so the indices and list choices of the
            // clauses after it are recomputed.
            remove.Click += (s, e) =>
            {
                RowSelection.Clauses.Remove(clause);
                OnRowSelectionChanged(false);
            };
            line.Children.Add(remove);
            return line;
        }

        /// <summary>
        /// Returns a box that calls set only when its text differs from the last value taken.
        /// Leaving the box without a change neither filters nor rebuilds.
        /// </summary>
        private TextBox FilterTextBox(string text, Action<string> set)
        {
            var box = new TextBox { Text = text, Width = 90, Margin = new Thickness(6, 0, 0, 0) };
            // The value is taken on Enter or when the box is left, so the line isn't rebuilt while
            // it is typed.
            void Take()
            {
                if (box.Text == text) return;
                // The local copy is updated before set runs, so a later Enter or focus loss with
                // the same text does nothing.
                text = box.Text;
                set(text);
                OnRowSelectionChanged(false);
            }
            box.LostFocus += (s, e) => Take();
            box.KeyDown += (s, e) => { if (e.Key == Key.Enter) Take(); };
            return box;
        }

        private void SortColumnBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // This handler ignores the selection change caused by RefreshFilterPanel refilling the
            // list.
            if (suppressChanges) return;
            // The empty choice takes the sort off.
            if (!(sortColumnBox.SelectedItem is string column) || column.Length == 0)
            {
                ClearSort();
                return;
            }
            // A sort change passes true, which rebuilds the columns but not the filter panel.
            RowSelection.SortBy = column;
            OnRowSelectionChanged(true);
        }

        private void SortDescBox_Click(object sender, RoutedEventArgs e)
        {
            RowSelection.SortDesc = sortDescBox.IsChecked == true;
            OnRowSelectionChanged(true);
        }

        private void FilterColumnBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Picking a column adds a new clause for it. A column with no more than ShortListLimit
            // distinct values gets a list of values, and any other column gets a text it must
            // contain.
            if (suppressChanges || !(filterColumnBox.SelectedItem is string column)) return;
            // A column with few values is filtered by a list of them, any other by a text it contains.
            RowSelection.Clauses.Add(new FilterClause
            {
                Column = column,
                Op = RowFilter.DistinctCount(_rows, column) <= ShortListLimit ? FilterOp.In : FilterOp.Contains
            });
            OnRowSelectionChanged(false);
        }

        private string DescribeWarehouseQuery()
        {
            WarehouseQuery query = RowSelection.Warehouse;
            // Without a warehouse query the default resource text is returned.
            return query == null ? OwnerResources.f() : query.DescribePeriod();
        }

        private void ShowPrintPreview()
        {
            // The sheet tab shows how the labels fall on the page.
            UpdateSheetInfo();
            mainTabControl.SelectedItem = tabSetup;
        }

        private void ShowRowDetails()
        {
            // Nothing happens when no row is selected.
            if (!(tableList.SelectedItem is LabelRow row))
            {
                return;
            }
            // Each bindable field is listed with its title and its text for the current template,
            // followed by every extra column as "name: value".
            var lines = LabelRow.BindableFields.Select(f => f.Title + ": " + row.GetFieldText(f.Id, _template))
                .Concat(row.Extras.Select(kv => kv.Key + ": " + kv.Value));
            MessageBox.Show(string.Join(Environment.NewLine, lines), row.DisplayName, MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
