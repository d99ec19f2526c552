/*
 * Builds the property editors for label template fields and runs the print and PDF export paths of
 * the main window. Each editor is built from a FieldSettings, writes every change straight back
 * into that object, then calls PushToPreview, which marks the template dirty and redraws the
 * preview. Adding, moving and removing fields change _template.Fields and then rebuild the field
 * list, refresh the table and redraw the preview. Print and export first check the license state,
 * then hand rows and the template to the print or PDF service, and add the row count to the
 * license print count once that call returns without an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Sollavik.Models;
using Sollavik.Services;
using Microsoft.Win32;

namespace Sollavik;

public partial class MainWindow : Window
{
    /// <summary>
    /// Returns a ComboBoxItem style for bound items. When an item's IsSeparator is true, the item
    /// is drawn as a 1-unit-high rectangle filled with SeparatorBrush and is disabled so it cannot
    /// be picked. FindResource throws if SeparatorBrush cannot be found from this window.
    /// </summary>
    private Style SeparatorRule()
    {
        var line = new FrameworkElementFactory(typeof(System.Windows.Shapes.Rectangle));
        line.SetValue(FrameworkElement.HeightProperty, 1d);
        line.SetValue(System.Windows.Shapes.Shape.FillProperty, FindResource("SeparatorBrush"));
        line.SetValue(FrameworkElement.MarginProperty, new Thickness(4, 3, 4, 3));

        return new Style(typeof(ComboBoxItem))
        {
            Triggers =
            {
                new DataTrigger
                {
                    // The binding names no source, so it reads IsSeparator from each item's data
                    // context. Items without that property never match the trigger and keep the
                    // normal template.
                    Binding = new System.Windows.Data.Binding("IsSeparator"),
                    Value = true,
                    Setters =
                    {
                        new Setter(Control.TemplateProperty, new ControlTemplate(typeof(ComboBoxItem)) { VisualTree = line }),
                        new Setter(IsEnabledProperty, false),
                    },
                },
            },
        };
    }

    /// <summary>
    /// Builds the barcode editor: a symbology combo, a static text box, the binding row, a
    /// show-text check box and the weight-barcode picker. Each control writes its change into field
    /// and redraws the preview.
    /// </summary>
    private UIElement BarcodeEditor(FieldSettings field)
    {
        var panel = new StackPanel();

        var typeRow = new DockPanel { Margin = new Thickness(0, 3, 0, 0) };
        typeRow.Children.Add(Caption(Strings.Field_Type));
        var combo = new ComboBox { Height = 22, FontSize = 10 };
        // Each item shows the label and keeps the id in Tag. The id, not the label, is what gets
        // stored in BarcodeFormat.
        foreach (var (id, label) in BarcodeService.Symbologies)
        {
            combo.Items.Add(new ComboBoxItem { Content = label, Tag = id, FontSize = 10 });
        }

        // A field with no format is shown with the default one. If the id matches no item,
        // SelectedItem becomes null and the combo stays blank until the user picks.
        var initial = field.BarcodeFormat ?? BarcodeService.DefaultFormat;
        combo.SelectedItem = combo.Items.OfType<ComboBoxItem>().FirstOrDefault(i => (i.Tag as string) == initial);
        // The handler is attached only after the initial selection, so building the editor does
        // not count as an edit.
        combo.SelectionChanged += (_, _) =>
        {
            if (combo.SelectedItem is ComboBoxItem item && item.Tag is string id)
            {
                field.BarcodeFormat = id;
                PushToPreview();
            }
        };
        typeRow.Children.Add(combo);
        panel.Children.Add(typeRow);

        var staticText = new TextBox
        {
            Text = field.StaticText ?? string.Empty,
            FontSize = 10,
            Height = 22,
            Margin = new Thickness(0, 3, 0, 0),
            VerticalContentAlignment = VerticalAlignment.Center,
            ToolTip = Strings.Field_Static_Tooltip,
        };
        // As with the combo, Text is set before this subscription. After that, every keystroke is
        // stored and redraws the preview.
        staticText.TextChanged += (_, _) =>
        {
            field.StaticText = staticText.Text;
            PushToPreview();
        };
        panel.Children.Add(staticText);
        panel.Children.Add(BindingRow(field, false));

        var showText = new CheckBox
        {
            Content = Strings.Field_ShowText,
            IsChecked = field.BarcodeShowText,
            FontSize = 10,
            Margin = new Thickness(0, 3, 0, 0),
        };
        showText.Checked += (_, _) => { field.BarcodeShowText = true; PushToPreview(); };
        showText.Unchecked += (_, _) => { field.BarcodeShowText = false; PushToPreview(); };
        panel.Children.Add(showText);
        // The same static text box is handed on, so the FieldBuilder editors and the handler
        // re-subscription below work on this box.
        panel.Children.Add(WeightBarcodePicker(field, staticText));
        return panel;
    }

    /// <summary>
    /// Builds the weight-barcode template combo with a details panel below it. Items are "none"
    /// with Tag -1, then one item per template with Tag equal to its index in templates, plus
    /// possibly the saved custom item.
    /// </summary>
    private UIElement WeightBarcodePicker(FieldSettings field, TextBox? staticText)
    {
        var panel = new StackPanel();

        // Presets come first and source entries after them. The int Tags index into this combined
        // array, so its order must not change between building and selecting.
        var templates = WeightBarcodeTemplate.Presets().Concat(WeightBarcodeTemplate.FromSource).ToArray();
        var typeRow = new DockPanel { Margin = new Thickness(0, 3, 0, 0) };
        typeRow.Children.Add(Caption(Strings.Field_BarcodeTemplate));
        var weightCombo = new ComboBox { Height = 22, FontSize = 10 };
        weightCombo.Items.Add(new ComboBoxItem { Content = Strings.Field_BarcodeTemplate_None, FontSize = 10, Tag = -1 });
        for (var i = 0; i < templates.Length; i++)
        {
            weightCombo.Items.Add(new ComboBoxItem { Content = templates[i].Name, FontSize = 10, Tag = i });
        }

        // Matching is by name only, and the loop does not stop at the first hit, so with duplicate
        // names the last one wins. Example: templates A, B, A with a saved name A give matchIndex
        // 2 and combo index 3.
        var matchIndex = -1;
        if (field.WeightBarcode != null)
        {
            for (var i = 0; i < templates.Length; i++)
            {
                if (templates[i].Name == field.WeightBarcode.Name)
                {
                    matchIndex = i;
                }
            }
        }

        // Index 0 is the "none" item, so the template at position i sits at combo index i + 1.
        weightCombo.SelectedIndex = field.WeightBarcode == null ? 0 : matchIndex < 0 ? 0 : matchIndex + 1;

        // A saved template whose name matches no preset or source entry gets an extra item with
        // Tag -2. It is selected here so that the combo does not show "none" while the field still
        // holds a template, and choosing it again gives that template back.
        var saved = field.WeightBarcode;
        if (field.WeightBarcode != null && matchIndex < 0)
        {
            weightCombo.Items.Add(new ComboBoxItem { Content = field.WeightBarcode.Name + Strings.Field_BarcodeTemplate_Custom, FontSize = 10, Tag = -2, IsSelected = true });
        }

        typeRow.Children.Add(weightCombo);
        panel.Children.Add(typeRow);

        // RefreshDetails fills this panel and clears it on every rebuild.
        var details = new StackPanel();
        panel.Children.Add(details);

        // The handler is attached after the initial and custom selections, so setting them up does
        // not trigger a rebuild.
        weightCombo.SelectionChanged += (_, _) =>
        {
            if (weightCombo.SelectedItem is not ComboBoxItem item || item.Tag is not int index)
            {
                return;
            }

            // Picking "none" (Tag -1) sets WeightBarcode to null; the saved entry (Tag -2) restores it.
            field.WeightBarcode = index >= 0 ? templates[index] : index == -2 ? saved : null;
            RefreshDetails();
        };

        // Rebuilds the details panel. With no template it shows the generic field controls;
        // otherwise it shows the controls for that weight-barcode template. It then redraws.
        void RefreshDetails()
        {
            details.Children.Clear();
            var bc = field.WeightBarcode;

            if (bc == null)
            {
                FieldBuilder.BuildGeneric(details, field, staticText, _template, _onEditorChanged);
            }
            else
            {
                FieldBuilder.BuildWeightBarcode(details, field, staticText, _template, bc, _onEditorChanged);
            }

            // RefreshDetails runs again on every template change. Removing the handler before
            // adding it keeps exactly one subscription on the static text box.
            if (staticText != null)
            {
                staticText.TextChanged -= _onEditorChanged;
                staticText.TextChanged += _onEditorChanged;
            }

            // Because this also runs while the editor is being built, opening the editor calls
            // PushToPreview and marks the template dirty.
            PushToPreview();
        }

        // This builds the details for the current state once. After that it is rebuilt only on
        // selection changes.
        RefreshDetails();
        return panel;
    }

    /// <summary>
    /// Swaps field with the entry direction steps away in the list. It also swaps their YMm values
    /// so the vertical order on the label follows the list. Example: [A at Y 3, B at Y 10] with
    /// MoveField(B, -1) gives B at Y 3, A at Y 10 and the order [B, A].
    /// </summary>
    private void MoveField(FieldSettings field, int direction)
    {
        var index = _template.Fields.IndexOf(field);
        var neighbour = index + direction;
        // A field that is not in the list (index -1) or a move past either end does nothing.
        if (index < 0 || neighbour < 0 || neighbour >= _template.Fields.Count)
        {
            return;
        }

        var otherField = _template.Fields[neighbour];
        (field.YMm, otherField.YMm) = (otherField.YMm, field.YMm);

        // After the removal, inserting at neighbour leaves the field exactly at that index in
        // either direction. Example: [A, B, C] moving A by +1 removes A to give [B, C], then
        // inserts it at 1 to give [B, A, C].
        _template.Fields.RemoveAt(index);
        _template.Fields.Insert(neighbour, field);

        BuildFieldList();
        tableList.Items.Refresh();
        templatePreview.Render();
    }

    /// <summary>
    /// Removes by reference. If the field is not in the list, List.Remove leaves the list
    /// unchanged, but the views still refresh and the status still reports the removal.
    /// </summary>
    private void RemoveField(FieldSettings field)
    {
        _template.Fields.Remove(field);
        BuildFieldList();
        tableList.Items.Refresh();
        templatePreview.Render();
        SetStatus(string.Format(Strings.Info_FieldRemoved, field.Label));
    }

    /// <summary>
    /// Builds the font size, bold, word wrap and colour controls for a text field.
    /// </summary>
    private UIElement TextOptions(FieldSettings field)
    {
        var sizeRow = new DockPanel { Margin = new Thickness(0, 2, 0, 0) };
        sizeRow.Children.Add(Caption(Strings.Field_FontSize));

        var sizeBox = new TextBox
        {
            Text = field.FontSize.ToString(Strings.Number_Format),
            Width = 38,
            Height = 20,
            FontSize = 10,
            VerticalContentAlignment = VerticalAlignment.Center,
        };
        sizeBox.TextChanged += (_, _) =>
        {
            // Each keystroke that parses to a positive number under Strings.Culture is applied at
            // once. Empty, zero, negative or unparsable text leaves the last good size in the
            // field. Example: typing "12" applies 1, then 12.
            if (float.TryParse(sizeBox.Text, System.Globalization.NumberStyles.Float, Strings.Culture, out var size) && size > 0)
            {
                field.FontSize = size;
                PushToPreview();
            }
        };
        sizeRow.Children.Add(sizeBox);

        var bold = new CheckBox
        {
            Content = Strings.Field_Bold,
            IsChecked = field.Bold,
            FontSize = 10,
            Margin = new Thickness(6, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
        };
        bold.Checked += (_, _) => { field.Bold = true; PushToPreview(); };
        bold.Unchecked += (_, _) => { field.Bold = false; PushToPreview(); };
        sizeRow.Children.Add(bold);

        var wrap = new CheckBox
        {
            Content = Strings.Field_WordWrap,
            IsChecked = field.WordWrap,
            FontSize = 10,
            Margin = new Thickness(4, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
        };
        wrap.Checked += (_, _) => { field.WordWrap = true; PushToPreview(); };
        wrap.Unchecked += (_, _) => { field.WordWrap = false; PushToPreview(); };
        sizeRow.Children.Add(wrap);

        var colorRow = new DockPanel { Margin = new Thickness(0, 2, 0, 0) };
        colorRow.Children.Add(Caption(Strings.Field_Color));
        // withDefault is false, so no default entry is offered. The palette items appear as they
        // are, and an empty tag reaches the callback as null.
        var colorCombo = ColorPicker(field.Color, withDefault: false, onPick: color => { field.Color = color; PushToPreview(); });
        colorCombo.HorizontalAlignment = HorizontalAlignment.Left;
        colorCombo.ToolTip = Strings.Field_Color_Tooltip;
        colorRow.Children.Add(colorCombo);

        return new StackPanel
        {
            Children = { sizeRow, colorRow },
        };
    }

    /// <summary>
    /// Builds a colour combo from TextColors.Palette. With withDefault, a leading default item
    /// comes first, and a palette entry with a null value becomes the "none" item instead. The
    /// current value is matched against item Tags. A non-empty value that matches nothing is added
    /// as its own item, and a null or empty one falls back to the first item.
    /// </summary>
    private ComboBox ColorPicker(string? current, bool withDefault, Action<string?> onPick)
    {
        var combo = new ComboBox { Height = 20, FontSize = 9, MinWidth = 86, VerticalAlignment = VerticalAlignment.Center };

        if (withDefault)
        {
            combo.Items.Add(ColorItem(null, Strings.Picker_Color_Default));
        }

        foreach (var (value, label) in TextColors.Palette)
        {
            if (value == null & withDefault)
            {
                combo.Items.Add(ColorItem(Strings.Picker_Color_None, Strings.Picker_Color_None_Ok));
            }
            else
            {
                combo.Items.Add(ColorItem(value, label));
            }
        }

        var match = current ?? string.Empty;
        // Tags are compared as strings, so an item whose Tag is null never matches, even when
        // current is null.
        var choice = combo.Items.OfType<ComboBoxItem>().FirstOrDefault(i => (string?)i.Tag == match);

        if (choice is null && match.Length > 0)
        {
            // A stored colour string that is not in the palette gets an item labelled with that
            // value. Reopening the editor therefore keeps it selected instead of falling back to
            // the first item.
            choice = ColorItem(match, match);
            combo.Items.Add(choice);
        }

        combo.SelectedItem = choice ?? combo.Items[0];
        combo.SelectionChanged += (_, _) =>
        {
            // Only items with a string Tag call onPick, and an empty tag is passed as null.
            // Selecting an item whose Tag is null does not call it.
            if (combo.SelectedItem is ComboBoxItem { Tag: string value })
            {
                onPick(value.Length == 0 ? null : value);
            }
        };
        return combo;
    }

    /// <summary>
    /// Builds X, Y, width and height boxes in millimetres. Each box writes its own property and
    /// redraws.
    /// </summary>
    private UIElement FieldBox(FieldSettings field)
    {
        var panel = new WrapPanel { Margin = new Thickness(0, 3, 0, 0) };

        panel.Children.Add(NumberBox(Strings.Field_X, field.XMm, v => { field.XMm = v; PushToPreview(); }));
        panel.Children.Add(NumberBox(Strings.Field_Y, field.YMm, v => { field.YMm = v; PushToPreview(); }));
        panel.Children.Add(NumberBox(Strings.Field_Width, field.WidthMm, v => { field.WidthMm = v; PushToPreview(); }));
        panel.Children.Add(NumberBox(Strings.Field_Height, field.HeightMm, v => { field.HeightMm = v; PushToPreview(); }));
        return panel;
    }

    /// <summary>
    /// Applies the value only when the box loses focus. Unparsable text is dropped: the field keeps
    /// its old value while the box still shows the typed text. There is no range check here, so
    /// zero or negative values are passed on.
    /// </summary>
    private UIElement NumberBox(string caption, double initial, Action<double> onValue)
    {
        var box = new TextBox
        {
            Text = initial.ToString(Strings.Number_Format),
            Width = 36,
            Height = 20,
            FontSize = 10,
            VerticalContentAlignment = VerticalAlignment.Center,
        };

        box.LostFocus += (_, _) =>
        {
            if (!double.TryParse(box.Text, System.Globalization.NumberStyles.Float, Strings.Culture, out var value))
            {
                return;
            }

            onValue(value);
        };

        var panel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Margin = new Thickness(0, 0, 4, 0),
            Children = { Caption(caption + Strings.Field_Mm) },
        };
        panel.Children.Add(box);
        return panel;
    }

    private static TextBlock Caption(string text) => new()
    {
        Text = text,
        FontSize = 10,
        VerticalAlignment = VerticalAlignment.Center,
        Margin = new Thickness(0, 0, 2, 0),
    };

    /// <summary>
    /// Lets the user pick an image file. On success the path returned by ImportImage is stored, the
    /// button switches to the replace caption and the preview redraws. On an exception the field
    /// and button stay as they were and the message is shown.
    /// </summary>
    private void PickImage(FieldSettings field, Button button)
    {
        var dialog = new OpenFileDialog
        {
            Filter = Strings.Picker_Image_Filter,
            Title = Strings.Picker_Image_Title,
        };

        // ShowDialog returns a nullable bool, and cancelling gives false or null, so only true
        // continues.
        if (dialog.ShowDialog() != true)
        {
            return;
        }

        try
        {
            field.ImagePath = _templates.ImportImage(dialog.FileName);
            button.Content = Strings.Common_Replace_Image;
            templatePreview.Render();
        }
        catch (Exception ex)
        {
            MessageBox.Show(Strings.Preview_Error + ex.Message, Strings.Dialog_AppTitle, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void AddImage_Click(object sender, RoutedEventArgs e) => AddField(NewField(Strings.Menu_Add_Image));

    /// <summary>
    /// Creates a visible field at 3,3 mm, 60 by 6 mm, font size 8. The Id is the new-id prefix plus
    /// the first 6 hex digits of a fresh GUID; the "N" format has no hyphens.
    /// </summary>
    private FieldSettings NewField(FieldType type, string label) => new()
    {
        Id = Strings.Common_Id_New + Guid.NewGuid().ToString("N").Substring(0, 6),
        Label = label,
        FieldType = type,
        Visible = true,
        XMm = 3,
        YMm = 3,
        WidthMm = 60,
        HeightMm = 6,
        FontSize = 8,
    };

    /// <summary>
    /// Appends the field so it comes last in the list, rebuilds the list, table and preview, and
    /// reports the label.
    /// </summary>
    private void AddField(FieldSettings field)
    {
        _template.Fields.Add(field);
        BuildFieldList();
        tableList.Items.Refresh();
        templatePreview.Render();
        SetStatus(string.Format(Strings.Info_FieldAdded, field.Label));
    }

    /// <summary>
    /// Picks the field kind by comparing menu with the menu captions. Any other text, including the
    /// text menu caption, gives a bound text field with word wrap.
    /// </summary>
    internal FieldSettings NewField(string menu)
    {
        if (menu == Strings.Menu_Add_Static)
        {
            var note = NewField(FieldType.StaticText, Strings.Field_Name_Static);
            note.StaticText = Strings.Template_Note_DefaultText;
            note.WordWrap = true;
            return note;
        }

        if (menu == Strings.Menu_Add_Line)
        {
            var line = NewField(FieldType.Line, Strings.Field_Name_Line);
            // A line keeps the default 60 mm width but is only 0.3 mm high.
            line.HeightMm = 0.3;
            return line;
        }

        if (menu == Strings.Menu_Add_Image)
        {
            var field = NewField(FieldType.Image, Strings.Field_Name_Image);
            // Images replace the id with the image prefix, the same scheme AddPictogram uses.
            field.Id = Strings.Common_Id_Image + Guid.NewGuid().ToString("N").Substring(0, 6);
            field.WidthMm = 20;
            field.HeightMm = 20;
            return field;
        }

        if (menu == Strings.Menu_Add_Barcode)
        {
            var field = NewField(FieldType.Barcode, Strings.Field_Name_Barcode);
            field.BarcodeFormat = BarcodeService.DefaultFormat;
            field.Binding = Strings.Field_Name_Barcode;
            field.WidthMm = 40;
            field.HeightMm = 15;
            return field;
        }

        if (menu == Strings.Menu_Add_QR)
        {
            var field = NewField(FieldType.Barcode, Strings.Field_Name_Qr);
            // QR fields start with BarcodeShowText off and a sample static text rather than a
            // binding.
            field.BarcodeFormat = Strings.Barcode_Format_QrCode;
            field.BarcodeShowText = false;
            field.StaticText = Strings.Template_Barcode_Sample_Qr;
            field.WidthMm = 18;
            field.HeightMm = 18;
            return field;
        }

        var text = NewField(FieldType.Text, Strings.Field_Name_Text);
        text.Binding = Strings.Menu_Add_Text_Field;
        text.WordWrap = true;
        return text;
    }

    private void Menu_AddText_Click(object sender, RoutedEventArgs e) => AddField(NewField(Strings.Menu_Add_Text));
    private void Menu_AddStatic_Click(object sender, RoutedEventArgs e) => AddField(NewField(Strings.Menu_Add_Static));
    private void Menu_AddLine_Click(object sender, RoutedEventArgs e) => AddField(NewField(Strings.Menu_Add_Line));
    private void Menu_AddBarcode_Click(object sender, RoutedEventArgs e) => AddField(NewField(Strings.Menu_Add_Barcode));
    private void Menu_AddQr_Click(object sender, RoutedEventArgs e) => AddField(NewField(Strings.Menu_Add_QR));

    /// <summary>
    /// Rebuilds the pictogram tiles from PictogramService.List(). Each tile keeps its file path in
    /// Tag, which Pictogram_Click reads back. A file that fails to load still gets a tile, just
    /// without an image.
    /// </summary>
    private void RefreshPictograms()
    {
        pictogramPanel.Children.Clear();
        foreach (var path in PictogramService.List())
        {
            var image = new Image
            {
                Width = 40,
                Height = 40,
                Stretch = Stretch.Uniform,
                Source = LoadPictogram(path),
            };

            var tile = new Button
            {
                Content = image,
                Width = 54,
                Height = 54,
                Margin = new Thickness(3),
                Padding = new Thickness(4),
                Tag = path,
                ToolTip = Path.GetFileNameWithoutExtension(path),
            };
            tile.Click += Pictogram_Click;
            pictogramPanel.Children.Add(tile);
        }
    }

    /// <summary>
    /// Loads a thumbnail decoded at 44 pixels wide. OnLoad reads the whole file during EndInit, so
    /// the file is not kept open, and Freeze makes the bitmap read-only and usable from any thread.
    /// Any failure, such as a relative path that Uri rejects, yields null.
    /// </summary>
    private static BitmapImage? LoadPictogram(string path)
    {
        try
        {
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.DecodePixelWidth = 44;
            bitmap.UriSource = new Uri(path);
            bitmap.EndInit();
            bitmap.Freeze();
            return bitmap;
        }
        catch
        {
            return null;
        }
    }

    private void Pictogram_Click(object sender, RoutedEventArgs e)
    {
        // Only a button whose Tag is a string adds a pictogram.
        if ((sender as Button)?.Tag is string path)
        {
            AddPictogram(path);
        }
    }

    /// <summary>
    /// Adds a 12 by 12 mm image field at 3,3 mm labelled with the file name. ImportImage runs while
    /// the object is built, so if it throws, no field is added. Otherwise it refreshes the same
    /// views as AddField.
    /// </summary>
    private void AddPictogram(string path)
    {
        var field = new FieldSettings
        {
            Id = Strings.Common_Id_Image + Guid.NewGuid().ToString("N").Substring(0, 6),
            Label = Path.GetFileNameWithoutExtension(path),
            FieldType = FieldType.Image,
            Visible = true,
            XMm = 3,
            YMm = 3,
            WidthMm = 12,
            HeightMm = 12,
            ImagePath = _templates.ImportImage(path),
        };

        _template.Fields.Add(field);
        BuildFieldList();
        tableList.Items.Refresh();
        templatePreview.Render();
        SetStatus(string.Format(Strings.Info_PictogramAdded, field.Label));
    }

    private void RefreshPictograms_Click(object sender, RoutedEventArgs e) => RefreshPictograms();

    /// <summary>
    /// Opens the pictogram folder in the shell. A failure is only logged; the user sees no message.
    /// </summary>
    private void ShowPictogramsFolder_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            System.Diagnostics.Process.Start(Strings.Shell_Explorer, PictogramService.Folder);
        }
        catch (Exception ex)
        {
            Logger.Log(Strings.Open_Folder_Failed, ex.Message);
        }
    }

    /// <summary>
    /// Refreshes the field list and table when an editor reports a change; the preview is not
    /// redrawn here. Neither sender nor field is read.
    /// </summary>
    private void OnEditorChanged(object sender, FieldSettings field)
    {
        BuildFieldList();
        tableList.Items.Refresh();
    }

    /// <summary>
    /// Prints the selected rows, expanding each row on its own with its Copies value, or 1 when
    /// Copies is zero or less. An empty selection only sets the status.
    /// </summary>
    private void PrintSelected_Click(object sender, RoutedEventArgs e)
    {
        var entries = SelectedRows();

        if (entries.Count == 0)
        {
            SetStatus(Strings.Queue_Empty);
            return;
        }

        var expanded = new List<LabelRow>();
        foreach (var entry in entries)
        {
            expanded.AddRange(PrintQueue.Expand(new List<LabelRow> { entry }, entry.Copies > 0 ? entry.Copies : 1));
        }

        // With one row the status names it and gives the label count; otherwise it gives the label
        // count and the row count.
        var label = entries.Count == 1
            ? string.Format(Strings.Status_OneLabel, entries[0].DisplayName, expanded.Count)
            : string.Format(Strings.Status_CurrentRecord, expanded.Count, entries.Count);

        Print(expanded, label);
    }

    /// <summary>
    /// Prints every filtered row after a confirm dialog. Only OK continues; Cancel or closing the
    /// dialog stops.
    /// </summary>
    private void Print_Click(object sender, RoutedEventArgs e)
    {
        var queue = PrintQueue.Expand(_filtered, -1);
        if (queue.Count == 0)
        {
            SetStatus(Strings.Queue_Empty_Data);
            return;
        }

        // Counts filtered rows, not expanded labels, whose Copies is above zero. The number is
        // only shown in the dialog and the status.
        var withCopies = 0;
        foreach (var entry in _filtered)
        {
            if (entry.Copies > 0)
            {
                withCopies++;
            }
        }

        var confirm = MessageBox.Show(string.Format(Strings.Print_Confirm, queue.Count, withCopies), Strings.Print_Title, MessageBoxButton.OKCancel, MessageBoxImage.Question);
        if (confirm != MessageBoxResult.OK)
        {
            return;
        }

        Print(queue, string.Format(Strings.Status_Batch, queue.Count, withCopies));
    }

    /// <summary>
    /// Shared print path. Checks run in this order: a print already running, an expired build, the
    /// license, empty rows, no printer chosen, then a printer problem the user may override. A
    /// failing check stops with a message or status and leaves the buttons untouched.
    /// </summary>
    private void Print(List<LabelRow> rows, string label)
    {
        if (_isPrinting)
        {
            return;
        }

        if (licenseInfo is { Build: BuildPhase.Dead })
        {
            MessageBox.Show(Loc.LicenseExpiredMessage, Loc.AppTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        // With a license file, licenseState decides; without one, licenseInfo must exist and allow
        // printing. Example: no file and a null licenseInfo show NeedLicenseMessage.
        if (_onlineLicense.HasLicenseFile)
        {
            if (licenseState is null || !licenseState.CanPrint)
            {
                MessageBox.Show((licenseState?.Message ?? Strings.License_NotValid) + Environment.NewLine + Environment.NewLine + licenseState?.Detail, Loc.AppTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
        }
        else if (licenseInfo is null || !licenseInfo.CanPrint)
        {
            MessageBox.Show(Loc.NeedLicenseMessage, Loc.AppTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        if (rows.Count == 0)
        {
            SetStatus(Strings.Queue_Empty_Label);
            return;
        }

        var printer = printerCombo.SelectedItem as string ?? string.Empty;
        if (printer.Length == 0)
        {
            SetStatus(Strings.Queue_SelectPrinter);
            return;
        }

        var problem = PrintService.PrinterProblem(printer);
        // The default button is No, so only an explicit Yes continues with a printer that reports
        // a problem.
        if (problem != null
            && MessageBox.Show(string.Format(Strings.Print_PrinterProblem, printer, problem), Strings.Info_Print_Title, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) != MessageBoxResult.Yes)
        {
            SetStatus(string.Format(Strings.Print_PrinterProblem_Decline, problem));
            return;
        }

        // The flag and disabled buttons are set only after every check passes, and the finally
        // block restores them whatever the print call does.
        _isPrinting = true;
        // clearAfterPrint stays false during the run and becomes true only after a successful
        // print and count update. An exception leaves it false.
        clearAfterPrint = false;
        PrintAllButton.IsEnabled = false;
        PrintSelectedButton.IsEnabled = false;
        btnAdd.IsEnabled = false;

        try
        {
            // Printing adds a watermark only in the trial state, and never when _onlineLicense governs.
            var watermark = !_onlineLicense.Governs && licenseInfo?.State == LicenseState.Trial;
            // Both callers pass rows already expanded by PrintQueue.Expand, and a copy count of 1
            // is passed here.
            _printService.Print(rows, _template, printer, 1, watermark, ReportPrintWarning);

            // The count grows by the number of rows sent, and only when Print returned without an
            // exception.
            _licenseService.IncrementPrintCount((uint)rows.Count);
            UpdateLicenseBanner();

            clearAfterPrint = true;

            SetStatus(Strings.Info_Printed + label + Strings.Info_SentToPrinter + printer);
        }
        catch (Exception ex)
        {
            SetStatus(Strings.Print_Failed + ex.Message);
            MessageBox.Show(ex.Message, Strings.Print_Failed_Title, MessageBoxButton.OK, MessageBoxImage.Error);
        }
        finally
        {
            _isPrinting = false;
            PrintAllButton.IsEnabled = true;
            PrintSelectedButton.IsEnabled = true;
            // This control is re-enabled only when _batch.Total is above zero.
            btnAdd.IsEnabled = _batch.Total > 0;
        }
    }

    /// <summary>
    /// Locks design editing only when a license file exists and licenseState is missing or denies
    /// editing. Without a license file everything stays enabled. A null lock_ unlocks the preview,
    /// enables the tabs and clears their tooltips.
    /// </summary>
    private void ApplyLicense()
    {
        string? lock_ = null;

        if (_onlineLicense.HasLicenseFile)
        {
            if (licenseState is null || !licenseState.CanEditDesign)
            {
                lock_ = Strings.Edit_Locked + (licenseState?.Message ?? Strings.Edit_Locked_Default) + Strings.Edit_Locked_Detail;
            }
        }

        templatePreview.SetEditLocked(lock_);

        foreach (var tab in new[] { tabTemplate, tabSetup, tabCloud })
        {
            tab.IsEnabled = lock_ is null;
            tab.ToolTip = lock_;
        }

        saveTemplateAsButton.IsEnabled = lock_ is null;

        // If a tab that was just disabled is showing, the view moves to the first tab.
        if (lock_ is not null && (tabTemplate.IsSelected || tabSetup.IsSelected || tabCloud.IsSelected))
        {
            mainTabControl.SelectedIndex = 0;
        }
    }

    /// <summary>
    /// Returns the reason export is blocked, or null. Checks run in order: the expired build first,
    /// then licenseState.CanExport when a license file exists, otherwise licenseInfo.CanPrint.
    /// </summary>
    private string? PrintBlocker()
    {
        if (licenseInfo is { Build: BuildPhase.Dead })
        {
            return Strings.Export_Expired;
        }

        if (_onlineLicense.HasLicenseFile)
        {
            if (licenseState is null || !licenseState.CanExport)
            {
                return (licenseState?.Message ?? Strings.License_NotValid) + Environment.NewLine + Environment.NewLine + licenseState?.Detail + Environment.NewLine + Strings.License_PromptServer;
            }
            return null;
        }

        if (licenseInfo is null || !licenseInfo.CanPrint)
        {
            return Strings.Export_Prompt;
        }

        return null;
    }

    /// <summary>
    /// Export is watermarked in every state but Active, while printing is watermarked only in
    /// Trial. Example: with no online license governing and a null licenseInfo, null != Active
    /// gives true.
    /// </summary>
    private bool ExportCarriesWatermark() => !_onlineLicense.Governs && licenseInfo?.State != LicenseState.Active;

    /// <summary>
    /// Exports all filtered rows to a PDF after the empty check, the license check and the save
    /// dialog, in that order. The print count grows by the row count only after ExportToPdf
    /// returns. Failures are logged and shown.
    /// </summary>
    private void ExportPdf_Click(object sender, RoutedEventArgs e)
    {
        if (_filtered.Count == 0)
        {
            SetStatus(Strings.Export_NoEntries);
            return;
        }

        var blocker = PrintBlocker();
        if (blocker != null)
        {
            MessageBox.Show(blocker, Loc.AppTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        var dialog = new SaveFileDialog
        {
            Filter = Strings.Picker_Pdf_Filter,
            DefaultExt = Strings.Picker_Pdf_Extension,
            FileName = Strings.Template_Name_Labels,
        };
        if (dialog.ShowDialog() != true)
        {
            return;
        }

        try
        {
            var watermark = ExportCarriesWatermark();

            Logger.Log(Strings.Log_App_Export, _filtered.Count, dialog.FileName);
            _pdfService.ExportToPdf(_filtered, _template, dialog.FileName, watermark);
            Logger.Log(Strings.Log_App_ExportDone);

            _licenseService.IncrementPrintCount((uint)_filtered.Count);
            UpdateLicenseBanner();

            SetStatus(Strings.Status_PdfSaved + Path.GetFileName(dialog.FileName));
        }
        catch (Exception ex)
        {
            Logger.Log(Strings.Log_App_ExportFailed, ex);
            MessageBox.Show(Strings.Export_Failed + ex.Message, Strings.Dialog_AppTitle, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void SetStatus(string msg) => statusText.Text = msg;

    /// <summary>
    /// The editors built by FieldBuilder report their edits through this handler.
    /// </summary>
    private TextChangedEventHandler _onEditorChanged => (_, _) => PushToPreview();

    /// <summary>
    /// Every field edit marks the template changed and redraws the label.
    /// </summary>
    private void PushToPreview()
    {
        MarkTemplateDirty();
        templatePreview.Render();
    }

    /// <summary>
    /// PrintService reports printer warnings here; they go to the status line.
    /// </summary>
    private void ReportPrintWarning(string warning)
    {
        Logger.Log(warning);
        // Dispatcher.Invoke runs the status update on the window's thread and waits for it, so
        // this works whether PrintService calls from that thread or another.
        Dispatcher.Invoke(() => SetStatus(warning));
    }
}
