using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Sollavik.Models;
using Sollavik.Services;
using Gdi = System.Drawing;
using GdiImaging = System.Drawing.Imaging;

namespace Sollavik.Controls
{
    /// <summary>
    /// The label as CardRenderer draws it, with the designer on top: a click selects a field
    /// (Ctrl+click adds or removes it), dragging moves the selected fields, a double-click asks to
    /// edit a field, a right-click on empty space offers to add a field there. With the flow layout
    /// the expander below the label edits the flow's spacing.
    /// </summary>
    public partial class LabelPreviewControl : UserControl
    {
        // One millimetre of the label is this many units of the surface (the Viewbox scales the
        // surface to the space available) and this many pixels of the drawn bitmap.
        private const double UnitsPerMm = 4;
        private const float PixelsPerMm = 8;

        private static readonly Brush OutlineBrush = Frozen(Color.FromArgb(110, 120, 144, 156));
        private static readonly Brush SelectedBrush = Frozen(Color.FromRgb(30, 136, 229));
        private static readonly Brush SelectedFill = Frozen(Color.FromArgb(28, 30, 136, 229));

        private readonly List<FieldSettings> _selection = new List<FieldSettings>();
        // Where each field was drawn at the last Render, in millimetres; a field that drew nothing
        // is missing.
        private readonly Dictionary<FieldSettings, Gdi.RectangleF> _boxes = new Dictionary<FieldSettings, Gdi.RectangleF>();
        private LabelRow _row;
        private TemplateSettings _template;
        private string _lockReason;
        private bool _loadingFlow;

        // Drag state: the selected fields' positions when the drag began (null = no drag), the
        // point it began at and the distance moved, in millimetres.
        private Dictionary<FieldSettings, Point> _dragOrigins;
        private Point _dragStart;
        private Vector _dragBy;
        private bool _dragMoved;

        private Point _addAt;

        public event EventHandler<FieldSettings> FieldChanged;
        public event EventHandler FlowChanged;
        public event EventHandler<AddFieldRequest> AddFieldRequested;
        public event EventHandler<FieldSettings> EditFieldRequested;
        public event EventHandler SelectionChanged;

        public LabelPreviewControl()
        {
            InitializeComponent();
        }

        public IReadOnlyList<FieldSettings> Selection => _selection.AsReadOnly();

        /// <summary>The field clicked last in the selection; null when nothing is selected.</summary>
        public FieldSettings Active { get; private set; }

        public void SetData(LabelRow row, TemplateSettings template)
        {
            _row = row;
            _template = template;
            // The flow boxes are filled only here, not on every Render, so a redraw never
            // overwrites what the user is typing in them.
            _loadingFlow = true;
            FlowTopBox.Text = Mm(template?.FlowTopMm ?? 0);
            FlowGapBox.Text = Mm(template?.FlowGapMm ?? 0);
            FlowGapMaxBox.Text = Mm(template?.FlowGapMaxMm ?? 0);
            _loadingFlow = false;
            Render();
        }

        public void Render()
        {
            _boxes.Clear();
            ErrorText.Visibility = Visibility.Collapsed;
            if (_template == null)
            {
                LabelImage.Source = null;
                Overlay.Children.Clear();
                FlowExpander.Visibility = Visibility.Collapsed;
                return;
            }

            // Fields the template no longer holds leave the selection.
            if (_selection.RemoveAll(f => !_template.Fields.Contains(f)) > 0 || (Active != null && !_selection.Contains(Active)))
            {
                Active = _selection.LastOrDefault();
                SelectionChanged?.Invoke(this, EventArgs.Empty);
            }

            FlowExpander.Visibility = _template.FlowLayout ? Visibility.Visible : Visibility.Collapsed;
            Surface.Width = _template.WidthMm * UnitsPerMm;
            Surface.Height = _template.HeightMm * UnitsPerMm;
            int width = Math.Max(1, (int)Math.Ceiling(_template.WidthMm * PixelsPerMm));
            int height = Math.Max(1, (int)Math.Ceiling(_template.HeightMm * PixelsPerMm));
            // Without a row the template is drawn with an empty one: static text, pictures, lines
            // and the border show, and the outlines show where the data fields stand.
            LabelRow row = _row ?? new LabelRow();
            try
            {
                using (var bitmap = new Gdi.Bitmap(width, height, GdiImaging.PixelFormat.Format32bppArgb))
                {
                    // At this resolution a millimetre of the page is PixelsPerMm pixels.
                    bitmap.SetResolution(PixelsPerMm * 25.4f, PixelsPerMm * 25.4f);
                    using (Gdi.Graphics g = Gdi.Graphics.FromImage(bitmap))
                    {
                        g.Clear(Gdi.Color.White);
                        foreach (var (field, box) in CardRenderer.DrawWithBoxes(g, row, _template, false))
                        {
                            _boxes[field] = box;
                        }
                    }
                    LabelImage.Source = ToBitmapSource(bitmap);
                }
            }
            catch (Exception ex)
            {
                LabelImage.Source = null;
                ErrorText.Text = ex.Message;
                ErrorText.Visibility = Visibility.Visible;
            }
            DrawOutlines();
        }

        /// <summary>Null unlocks editing; any text stops it and is shown above the label.</summary>
        public void SetEditLocked(string reason)
        {
            _lockReason = reason;
            if (_dragOrigins != null)
            {
                // A drag under way is undone, so a lock never keeps half a move.
                foreach (var origin in _dragOrigins)
                {
                    origin.Key.XMm = origin.Value.X;
                    origin.Key.YMm = origin.Value.Y;
                }
                _dragOrigins = null;
                Overlay.ReleaseMouseCapture();
                Render();
            }
            LockText.Text = reason;
            LockBanner.Visibility = reason == null ? Visibility.Collapsed : Visibility.Visible;
            FlowExpander.IsEnabled = reason == null;
            if (reason != null)
            {
                SelectOnly(null);
            }
            else
            {
                DrawOutlines();
            }
        }

        public void SelectOnly(FieldSettings field)
        {
            SetSelection(field == null ? new List<FieldSettings>() : new List<FieldSettings> { field }, field);
        }

        private void SetSelection(List<FieldSettings> fields, FieldSettings active)
        {
            // SelectionChanged is raised only for a real change, so a window that answers it by
            // selecting the same field again does not loop.
            bool same = active == Active && fields.SequenceEqual(_selection);
            _selection.Clear();
            _selection.AddRange(fields);
            Active = active;
            DrawOutlines();
            if (!same)
            {
                SelectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void DrawOutlines()
        {
            Overlay.Children.Clear();
            if (_template == null || _lockReason != null)
            {
                return;
            }
            foreach (FieldSettings field in _template.Fields)
            {
                Gdi.RectangleF? found = BoxOf(field);
                if (found == null)
                {
                    continue;
                }
                Gdi.RectangleF box = found.Value;
                bool selected = _selection.Contains(field);
                // While a flow field is dragged its drawn place stays put until the drop, so only
                // its outline follows the mouse.
                if (selected && _dragOrigins != null && _template.FlowLayout)
                {
                    box.Offset(0, (float)_dragBy.Y);
                }
                var outline = new Rectangle
                {
                    Width = Math.Max(1, box.Width * UnitsPerMm),
                    Height = Math.Max(1, box.Height * UnitsPerMm),
                    Stroke = selected ? SelectedBrush : OutlineBrush,
                    Fill = selected ? SelectedFill : null,
                    StrokeThickness = field == Active ? 1.6 : selected ? 1 : 0.6,
                    StrokeDashArray = selected ? null : new DoubleCollection { 3, 2 },
                    IsHitTestVisible = false
                };
                Canvas.SetLeft(outline, box.X * UnitsPerMm);
                Canvas.SetTop(outline, box.Y * UnitsPerMm);
                Overlay.Children.Add(outline);
            }
        }

        /// <summary>Where the field stands on the label, or null when it has no place there.</summary>
        private Gdi.RectangleF? BoxOf(FieldSettings field)
        {
            if (!field.Visible)
            {
                return null;
            }
            if (_boxes.TryGetValue(field, out Gdi.RectangleF box))
            {
                return box;
            }
            // A field that drew nothing (no data in this row, no picture) keeps its own box, so it
            // can still be picked; in the flow it takes no room and has no place.
            return _template.FlowLayout ? (Gdi.RectangleF?)null
                : new Gdi.RectangleF((float)field.XMm, (float)field.YMm, (float)field.WidthMm, (float)field.HeightMm);
        }

        private FieldSettings FieldAt(Point mm)
        {
            // The last field is drawn on top, so it is found first.
            for (int i = _template.Fields.Count - 1; i >= 0; i--)
            {
                FieldSettings field = _template.Fields[i];
                Gdi.RectangleF? box = BoxOf(field);
                if (box == null)
                {
                    continue;
                }
                // Thin fields such as lines are picked within 0.75 mm of their middle.
                Gdi.RectangleF hit = box.Value;
                hit.Inflate(Math.Max(0, (1.5f - hit.Width) / 2), Math.Max(0, (1.5f - hit.Height) / 2));
                if (hit.Contains((float)mm.X, (float)mm.Y))
                {
                    return field;
                }
            }
            return null;
        }

        private Point ToMm(MouseEventArgs e)
        {
            Point at = e.GetPosition(Overlay);
            return new Point(at.X / UnitsPerMm, at.Y / UnitsPerMm);
        }

        private void Overlay_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_template == null || _lockReason != null)
            {
                return;
            }
            e.Handled = true;
            Point at = ToMm(e);
            FieldSettings hit = FieldAt(at);
            if (e.ClickCount == 2)
            {
                if (hit != null)
                {
                    EditFieldRequested?.Invoke(this, hit);
                }
                return;
            }
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                if (hit == null)
                {
                    return;
                }
                var fields = _selection.ToList();
                if (fields.Remove(hit))
                {
                    SetSelection(fields, hit == Active ? fields.LastOrDefault() : Active);
                }
                else
                {
                    fields.Add(hit);
                    SetSelection(fields, hit);
                }
                return;
            }
            if (hit == null)
            {
                SetSelection(new List<FieldSettings>(), null);
                return;
            }
            // Clicking a field of a multi-selection keeps the selection, so the whole group can be
            // dragged.
            SetSelection(_selection.Contains(hit) ? _selection.ToList() : new List<FieldSettings> { hit }, hit);
            _dragOrigins = _selection.ToDictionary(f => f, f => new Point(f.XMm, f.YMm));
            _dragStart = at;
            _dragBy = new Vector();
            _dragMoved = false;
            Overlay.CaptureMouse();
        }

        private void Overlay_MouseMove(object sender, MouseEventArgs e)
        {
            if (_dragOrigins == null)
            {
                return;
            }
            Vector by = ToMm(e) - _dragStart;
            // Positions move in steps of 0.1 mm; a click that wobbles less than half a millimetre
            // is not a drag.
            by = new Vector(Math.Round(by.X, 1), Math.Round(by.Y, 1));
            if (!_dragMoved && Math.Abs(by.X) < 0.5 && Math.Abs(by.Y) < 0.5)
            {
                return;
            }
            _dragMoved = true;
            _dragBy = by;
            foreach (var origin in _dragOrigins)
            {
                origin.Key.XMm = Math.Round(origin.Value.X + by.X, 1);
                // In the flow YMm only orders the fields; the drop decides the new order.
                if (!_template.FlowLayout)
                {
                    origin.Key.YMm = Math.Round(origin.Value.Y + by.Y, 1);
                }
            }
            Render();
        }

        private void Overlay_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing the capture raises LostMouseCapture, which ends the drag.
            if (_dragOrigins != null)
            {
                Overlay.ReleaseMouseCapture();
            }
        }

        private void Overlay_LostMouseCapture(object sender, MouseEventArgs e)
        {
            if (_dragOrigins == null)
            {
                return;
            }
            List<FieldSettings> moved = _dragOrigins.Keys.ToList();
            _dragOrigins = null;
            if (!_dragMoved)
            {
                return;
            }
            if (_template.FlowLayout && Active != null && !Active.AnchorBottom && _boxes.TryGetValue(Active, out Gdi.RectangleF box))
            {
                // The dragged field goes between the fields its middle was dropped between.
                double? order = FlowOrder(box.Y + box.Height / 2 + _dragBy.Y, Active);
                if (order != null)
                {
                    Active.YMm = order.Value;
                }
            }
            _dragBy = new Vector();
            Render();
            foreach (FieldSettings field in moved)
            {
                FieldChanged?.Invoke(this, field);
            }
        }

        /// <summary>
        /// The YMm that puts a field into the flow where y (mm) falls between the fields drawn
        /// there; null when the field already stands there or the flow holds no other field.
        /// </summary>
        private double? FlowOrder(double y, FieldSettings moving)
        {
            // The flow draws its fields in YMm order, so the drawn boxes are in that order too.
            List<FieldSettings> stack = _template.Fields
                .Where(f => f != moving && !f.AnchorBottom && _boxes.ContainsKey(f))
                .OrderBy(f => f.YMm).ToList();
            int index = stack.Count(f => _boxes[f].Y + _boxes[f].Height / 2 < y);
            if (stack.Count == 0 || (moving != null && stack.Count(f => f.YMm < moving.YMm) == index))
            {
                return null;
            }
            if (index == 0)
            {
                return stack[0].YMm - 1;
            }
            if (index == stack.Count)
            {
                return stack[index - 1].YMm + 1;
            }
            return (stack[index - 1].YMm + stack[index].YMm) / 2;
        }

        private void Overlay_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_template == null || _lockReason != null)
            {
                // Handled, so a field menu the window put on this control doesn't open either.
                e.Handled = true;
                return;
            }
            Point at = ToMm(e);
            FieldSettings hit = FieldAt(at);
            if (hit != null)
            {
                // A right-click selects the field and leaves the event unhandled, so the control's
                // own context menu, if the window gave it one, opens for that field.
                SetSelection(_selection.Contains(hit) ? _selection.ToList() : new List<FieldSettings> { hit }, hit);
                return;
            }
            e.Handled = true;
            _addAt = at;
            var menu = (ContextMenu)Resources["AddMenu"];
            menu.PlacementTarget = Overlay;
            menu.IsOpen = true;
        }

        private void AddMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // In the flow YMm only orders the fields, so the new field gets the order of the place
            // clicked.
            double y = Math.Round(_addAt.Y, 1);
            if (_template.FlowLayout)
            {
                y = FlowOrder(_addAt.Y, null) ?? y;
            }
            AddFieldRequested?.Invoke(this, new AddFieldRequest
            {
                Kind = (FieldType)((MenuItem)sender).Tag,
                XMm = Math.Round(_addAt.X, 1),
                YMm = y
            });
        }

        private void FlowBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_loadingFlow || _template == null)
            {
                return;
            }
            // A value that doesn't parse (yet) is left alone, as the other number boxes do.
            if (!TryMm(((TextBox)sender).Text, out double value))
            {
                return;
            }
            if (sender == FlowTopBox)
            {
                _template.FlowTopMm = value;
            }
            else if (sender == FlowGapBox)
            {
                _template.FlowGapMm = value;
            }
            else
            {
                _template.FlowGapMaxMm = value;
            }
            Render();
            FlowChanged?.Invoke(this, EventArgs.Empty);
        }

        private static string Mm(double value) => value.ToString("0.##", CultureInfo.InvariantCulture);

        // Both a decimal comma and a decimal point are read.
        private static bool TryMm(string text, out double value) =>
            double.TryParse(text.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value);

        private static BitmapSource ToBitmapSource(Gdi.Bitmap bitmap)
        {
            var rect = new Gdi.Rectangle(0, 0, bitmap.Width, bitmap.Height);
            GdiImaging.BitmapData data = bitmap.LockBits(rect, GdiImaging.ImageLockMode.ReadOnly, GdiImaging.PixelFormat.Format32bppArgb);
            try
            {
                BitmapSource source = BitmapSource.Create(bitmap.Width, bitmap.Height, 96, 96, PixelFormats.Bgra32, null,
                    data.Scan0, data.Stride * bitmap.Height, data.Stride);
                source.Freeze();
                return source;
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
        }

        private static Brush Frozen(Color color)
        {
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }
    }
}
