/*
 * Event handlers and small helpers for the main window. They reload the data source, apply filters
 * and sorting, highlight field cards, renew the license, and build small buttons and color-swatch
 * combo items. Field cards are kept in _fieldCards and repainted through ApplyCardActive and
 * ApplyCardNormal, which only change Border elements. The popup fields batchPopup and
 * secondaryPopup are cleared when their own popup reports that it has closed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Sollavik.Models;

namespace Sollavik
{
    public partial class MainWindow : Window
    {
        // Card background colors used at runtime (the active one is light blue).
        private static readonly Brush CardActive = new SolidColorBrush(Color.FromRgb(0xDC, 0xEA, 0xFB));
        /// <summary>
        /// Backgrounds and borders go in pairs: CardActive with CardBorderActive, and CardNormal
        /// with CardBorder, set together by the two Apply helpers.
        /// </summary>
        private static readonly Brush CardNormal = new SolidColorBrush(Color.FromRgb(0xF1, 0xF6, 0xFD));
        private static readonly Brush CardBorder = new SolidColorBrush(Color.FromRgb(0xE1, 0xE4, 0xEA));
        private static readonly Brush CardBorderActive = new SolidColorBrush(Color.FromRgb(0x2B, 0x79, 0xD6));

        private void ReloadClick(object sender, RoutedEventArgs e)
        {
            // The source is reloaded first so that UpdateSummary sees the fresh data.
            ReloadSource();
            UpdateSummary();
        }

        private void ApplyAltClick(object sender, RoutedEventArgs e) => ApplyFilter();

        private void PopupClosed(object sender, EventArgs e)
        {
            // The field is cleared only if the closing popup is still the one stored, so a late
            // Closed event from an older popup cannot null a newer one.
            if (batchPopup == sender) batchPopup = null;
        }

        private void ClearCardSelection() => SetCardActive(false);

        private void SelectCardOnly(object sender, int hit)
        {
            templatePreview.Render();
        }

        /// <summary>
        /// Looks up the option with a matching Code. If there is none, it falls back to
        /// Lang.Operation followed by the number, so code 7 gives Lang.Operation plus "7".
        /// </summary>
        private string TypeLabel(int code) => warehouseOptions.FirstOrDefault(t => t.Code == code)?.Name ?? $"{Lang.Operation}{code}";

        private void ActivateCard(FrameworkElement card) => ApplyCardActive(card);

        private void WarehouseApiOff()
        {
            // The flag is cleared before SaveCurrentTemplate and ReloadSource run, so both work
            // with the warehouse disabled.
            RowSelection.Warehouse.Enabled = false;
            SaveCurrentTemplate(); ReloadSource();
        }

        private void RestoreCard(FrameworkElement card) => ApplyCardNormal(card);

        private static void ApplyCardActive(FrameworkElement card)
        {
            // Elements that are not a Border are left unchanged.
            if (card is Border border)
            {
                border.Background = CardActive;
                border.BorderBrush = CardBorderActive;
            }
        }

        private static void ApplyCardNormal(FrameworkElement card)
        {
            if (card is Border border)
            {
                border.Background = CardNormal;
                border.BorderBrush = CardBorder;
            }
        }

        /// <summary>Paints every field card active or normal.</summary>
        private void SetCardActive(bool active)
        {
            // With false, this puts every card back to normal, which is how ClearCardSelection
            // clears the highlight.
            foreach (FrameworkElement card in _fieldCards.Values)
            {
                if (active) ApplyCardActive(card);
                else ApplyCardNormal(card);
            }
        }

        private void ClearSort()
        {
            RowSelection.SortBy = null;
            OnRowSelectionChanged(true);
        }

        private void MenuClosed(object sender, EventArgs e)
        {
            if (secondaryPopup == sender) secondaryPopup = null;
        }

        private void OnDataSourceMessage(object sender, string msg)
        {
            SetStatus(msg);
            UpdateTemplateSource();
            // The selection handler is re-run with null event args so the source mode is applied
            // again after the message.
            SourceModeCombo_SelectionChanged(sender, null);
            SaveCurrentTemplate();
        }

        private void RenewLicenseIfDue()
        {
            try
            {
                // Returns quietly when there is no license file or when RenewIfDue reports that
                // nothing was renewed.
                if (!_onlineLicense.HasLicenseFile) return;
                if (!_onlineLicense.RenewIfDue()) return;
                // BeginInvoke queues the banner update on the window's dispatcher instead of
                // running it inline.
                Dispatcher.BeginInvoke(new Action(UpdateLicenseBanner));
            }
            catch (Exception ex)
            {
                // Any failure is logged with its message and not rethrown.
                Logger.Log(Lang.LicenseRenewFailed, new object[] { ex.Message });
            }
        }

        private void ClampNegativeCopies()
        {
            foreach (LabelRow row in _rows)
            {
                // A count of -3 becomes 0. Positive counts are kept, and the total is then
                // recomputed once.
                if (row.Copies < 0) row.Copies = 0;
            }
            UpdateTotal();
        }

        internal static Button SmallButton(string text, string tooltip, Brush fg = null)
        {
            Button button = new Button
            {
                Content = text,
                Width = 20,
                Height = 20,
                Padding = new Thickness(0),
                FontSize = 11,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(2, 0, 0, 0),
                ToolTip = tooltip
            };
            // Without fg, the button keeps its default foreground.
            if (fg != null) button.Foreground = fg;
            return button;
        }

        internal static ComboBoxItem ColorItem(string hex, string text)
        {
            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };
            // The swatch is added only when hex is non-null and parses. An unparsable hex still
            // gives a text-only item tagged with that hex.
            if (hex != null && TextColors.TryParse(hex, out byte r, out byte g, out byte b))
            {
                panel.Children.Add(new Border
                {
                    Width = 10,
                    Height = 10,
                    Margin = new Thickness(0, 0, 4, 0),
                    Background = new SolidColorBrush(Color.FromRgb(r, g, b)),
                    CornerRadius = new CornerRadius(2)
                });
            }
            panel.Children.Add(new TextBlock { Text = text, FontSize = 9, VerticalAlignment = VerticalAlignment.Center });
            // The Tag is the hex, or Lang.DefaultText when hex is null.
            return new ComboBoxItem { Content = panel, Tag = hex ?? Lang.DefaultText };
        }

        private static string FieldKey(int source)
        {
            // 2 maps to Lang.FieldKiMark and 1 to Lang.FieldProduct. Any other value, such as 3,
            // gives Lang.Operation followed by the number.
            return source == 2 ? Lang.FieldKiMark : source == 1 ? Lang.FieldProduct : $"{Lang.Operation}{source}";
        }

        private sealed class BindingItem
        {
            public string Name { get; set; } = Lang.DefaultText;
            public string Display { get; set; } = Lang.DefaultText;

            /// <summary>
            /// ToString supplies the text shown when the item is displayed without a template.
            /// </summary>
            public override string ToString() => Display;
        }

        private sealed class ProductionDateOption
        {
            public ProductionDateMode? Mode { get; set; }
            public string Text { get; set; } = Lang.DefaultText;
            /// <summary>A dividing line in the option list, not an option (SeparatorRule).</summary>
            public bool IsSeparator { get; set; }

            /// <summary>
            /// Items marked IsSeparator still display their Text through this override.
            /// </summary>
            public override string ToString() => Text;
        }
    }
}
