using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Sollavik.Models;

namespace Sollavik
{
    /// <summary>
    /// The part of a barcode field's editor below its weight-barcode picker: what a plain barcode
    /// encodes, or the layout of the chosen weight barcode with its prefix and item-code column.
    /// </summary>
    public static class FieldBuilder
    {
        public static void BuildGeneric(Panel panel, FieldSettings field, TextBox staticText, TemplateSettings template,
            TextChangedEventHandler changed)
        {
            panel.Children.Add(Hint(Strings.Barcode_Value_Hint));
        }

        /// <summary>
        /// The boxes edit the weight barcode itself (field.WeightBarcode); each edit is also
        /// reported to <paramref name="changed"/>.
        /// </summary>
        public static void BuildWeightBarcode(Panel panel, FieldSettings field, TextBox staticText, TemplateSettings template,
            WeightBarcodeTemplate barcode, TextChangedEventHandler changed)
        {
            TextBlock layout = Hint(Layout(barcode));
            panel.Children.Add(layout);

            // Prefix keeps only a value of the prefix section's length, so the layout line shows
            // what was really taken.
            TextBox prefix = Box(panel, Strings.Weight_Prefix, barcode.Prefix);
            prefix.TextChanged += (_, _) =>
            {
                barcode.Prefix = prefix.Text.Trim();
                layout.Text = Layout(barcode);
            };
            prefix.TextChanged += changed;

            TextBox itemCode = Box(panel, Strings.Weight_ItemCodeKey, barcode.ItemCodeKey);
            itemCode.TextChanged += (_, _) => barcode.ItemCodeKey = itemCode.Text.Trim();
            itemCode.TextChanged += changed;
        }

        /// <summary>
        /// The sections in the mask notation of WeightBarcodeTemplate.FromMask: digits for the
        /// fixed part, X item code, W weight, P price, L a column of the data file, C the check
        /// digit Build always adds; Q stands for a quantity, which masks don't have.
        /// </summary>
        private static string Layout(WeightBarcodeTemplate barcode)
        {
            var mask = new StringBuilder();
            foreach (BarcodeSection section in barcode.Sections)
            {
                switch (section.Type)
                {
                    case BarcodeSectionType.Fixed:
                        mask.Append((section.Value ?? "").PadLeft(section.Length, '0'));
                        break;
                    case BarcodeSectionType.Weight:
                    case BarcodeSectionType.Price:
                        char letter = section.Type == BarcodeSectionType.Weight ? 'W' : 'P';
                        int decimals = Math.Min(section.Decimals, section.Length);
                        mask.Append(letter, section.Length - decimals);
                        if (decimals > 0)
                        {
                            mask.Append('.').Append(letter, decimals);
                        }
                        break;
                    default:
                        mask.Append(section.Type == BarcodeSectionType.ItemCode ? 'X'
                            : section.Type == BarcodeSectionType.Quantity ? 'Q' : 'L', section.Length);
                        break;
                }
            }
            return Strings.Weight_Layout + mask + "C · " + barcode.Symbology;
        }

        private static TextBlock Hint(string text) => new TextBlock
        {
            Text = text,
            FontSize = 9,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 3, 0, 0)
        };

        private static TextBox Box(Panel panel, string caption, string text)
        {
            var row = new DockPanel { Margin = new Thickness(0, 3, 0, 0) };
            row.Children.Add(new TextBlock
            {
                Text = caption,
                FontSize = 10,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 2, 0)
            });
            var box = new TextBox
            {
                Text = text ?? "",
                FontSize = 10,
                Height = 22,
                VerticalContentAlignment = VerticalAlignment.Center
            };
            row.Children.Add(box);
            panel.Children.Add(row);
            return box;
        }
    }
}
