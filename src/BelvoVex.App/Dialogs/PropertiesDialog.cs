/*
 * Shows an entity's properties and records which of them the user changed. Layer and colour are
 * always shown. Text height, elevation, easting/northing, start/end levels and point number/code
 * appear only when the matching arguments are supplied. On OK, each visible field is compared with
 * the text it had at opening and is flagged through its Apply property only if it changed and
 * parses, so the caller can apply just those values. Colour is tracked by swatch clicks rather
 * than text. The More… button opens ColorPickDialog. A second class, PasteTypeDialog, asks whether
 * to paste drawing objects or an image file.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BelvoVex.App;

/// <summary>
/// Properties dialog (AutoCAD-style Quick Properties): change an entity's
/// layer, colour and — for text — height. Each change is flagged so the caller
/// applies only what the user actually changed.
/// </summary>
public sealed class PropertiesDialog : Window
{
    /// <summary>
    /// Each Apply flag starts false and is set only in the OK handler; its paired value property is
    /// meaningful only when the flag is true.
    /// </summary>
    public bool ApplyColor { get; private set; }
    public uint? ChosenColor { get; private set; }
    public bool ApplyHeight { get; private set; }
    public double ChosenHeight { get; private set; }
    public bool ApplyLayer { get; private set; }
    public string ChosenLayer { get; private set; } = "";
    public bool ApplyElevation { get; private set; }
    public double ChosenElevation { get; private set; }

    public bool ApplyPosition { get; private set; }
    public double PosE { get; private set; }
    public double PosN { get; private set; }

    public bool ApplyPointFields { get; private set; }
    public string PointNumber { get; private set; } = "";
    public string PointCode { get; private set; } = "";

    public bool ApplyLineworkLevels { get; private set; }
    public double StartLevel { get; private set; }
    public double EndLevel { get; private set; }

    /// <summary>
    /// _colorPicked separates "no colour clicked" from choosing By layer: when it is true, a null
    /// _pickedColor means By layer.
    /// </summary>
    private bool _colorPicked;
    private uint? _pickedColor;

    public PropertiesDialog(string typeName, string currentLayer,
        IEnumerable<string> layers, bool hasText, double? currentHeight,
        bool showElevation, double? currentElevation,
        double? pointE, double? pointN,
        string? pointNumber, string? pointCode,
        double? startLevel = null, double? endLevel = null)
    {
        // Kept so the OK handler can tell whether a different layer was selected.
        _currentLayer = currentLayer;
        Title = "Properties";
        Width = 420;
        SizeToContent = SizeToContent.Height;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        ResizeMode = ResizeMode.NoResize;

        var panel = new StackPanel { Margin = new Thickness(14) };
        panel.Children.Add(new TextBlock
        {
            Text = "Type:  " + typeName,
            FontWeight = FontWeights.SemiBold,
            Margin = new Thickness(0, 0, 0, 8),
        });

        // Layer — dropdown of every layer in the file, matched by name.
        panel.Children.Add(new TextBlock
        {
            Text = "Layer:",
            FontWeight = FontWeights.SemiBold,
        });
        var layerBox = new ComboBox
        {
            Margin = new Thickness(0, 2, 0, 8),
        };
        foreach (var name in layers) layerBox.Items.Add(name);
        // If the current layer is not in the list, nothing is selected, and the layer is flagged
        // only if the user then picks one.
        if (layerBox.Items.Contains(currentLayer))
            layerBox.SelectedItem = currentLayer;
        _layer = layerBox;
        panel.Children.Add(_layer);

        // Colour — click a named swatch, or More… for the full index palette.
        panel.Children.Add(new TextBlock
        {
            Text = "Colour:",
            FontWeight = FontWeights.SemiBold,
        });
        var wrap = new WrapPanel { Margin = new Thickness(0, 4, 0, 4) };
        // A null argb is the By layer swatch, which keeps the default button look.
        void AddSwatch(string name, uint? argb)
        {
            var btn = new Button
            {
                Content = name,
                Margin = new Thickness(0, 0, 4, 4),
                Width = 66,
            };
            if (argb.HasValue)
            {
                uint v = argb.Value;
                // Only the low 24 bits are used, so the swatch is always opaque; e.g. 0xFF3FBF6F
                // gives R=0x3F, G=0xBF, B=0x6F.
                btn.Background = new SolidColorBrush(Color.FromRgb((byte)(v >> 16), (byte)(v >> 8), (byte)v));
                btn.Foreground = Brushes.Black;
            }
            btn.Click += (_, _) =>
            {
                // A click only records the choice, and the last click wins; nothing is applied
                // until OK.
                _colorPicked = true;
                _pickedColor = argb;
                // _pickInfo is assigned further down, but this handler only runs on a click after
                // the constructor has finished, so it is set by then.
                _pickInfo.Text = "Colour: " + name;
            };
            wrap.Children.Add(btn);
        }
        AddSwatch("By layer", null);
        AddSwatch("Red", 0xFFFF0000u);
        AddSwatch("Green", 0xFF3FBF6Fu);
        AddSwatch("Blue", 0xFF3A86FFu);
        AddSwatch("Yellow", 0xFFFFD54Au);
        AddSwatch("White", 0xFFEEEEEEu);
        AddSwatch("Cyan", 0xFF4FC3F7u);
        AddSwatch("Magenta", 0xFFE08AD0u);
        AddSwatch("Orange", 0xFFFF8A65u);
        var customBtn = new Button
        {
            Content = "More…",
            Width = 66,
            Margin = new Thickness(0, 0, 4, 4),
        };
        customBtn.Click += (_, _) =>
        {
            // Cancelling the palette returns null and leaves any earlier pick in place; the stored
            // value is the full ARGB from the palette.
            var c = ColorPickDialog.Ask(this, 0);
            if (c != null) { _colorPicked = true; _pickedColor = c.Value; _pickInfo.Text = "Colour: custom (ACI)"; }
        };
        wrap.Children.Add(customBtn);
        panel.Children.Add(wrap);
        _pickInfo = new TextBlock
        {
            Text = "Colour: (unchanged)",
            Foreground = Brushes.Gray,
            Margin = new Thickness(0, 0, 0, 8),
        };
        panel.Children.Add(_pickInfo);

        // Text height — only for text entities.
        if (hasText)
        {
            panel.Children.Add(new TextBlock
            {
                Text = "Text height (m):",
                FontWeight = FontWeights.SemiBold,
            });
            // Shown empty when there is no current height; the OK handler builds its comparison
            // string the same way, so an untouched box is not applied.
            _ht = new TextBox
            {
                Text = currentHeight?.ToString("0.###") ?? "",
                Width = 110,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(0, 4, 0, 8),
            };
            panel.Children.Add(_ht);
        }

        // Point / polyline elevation (Z) — only for entities that carry one.
        if (showElevation)
        {
            panel.Children.Add(new TextBlock { Text = "Elevation Z / height (m):",
                FontWeight = FontWeights.SemiBold });
            // Formatted with the same "0.###" pattern the OK handler compares against, so leaving
            // it untouched never writes an elevation.
            _elev = new TextBox
            {
                Text = currentElevation?.ToString("0.###") ?? "",
                Width = 110,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(0, 4, 0, 8),
            };
            panel.Children.Add(_elev);
        }

        // Point easting/northing — only for point entities.
        if (pointE.HasValue && pointN.HasValue)
        {
            panel.Children.Add(new TextBlock { Text = "Easting / Northing (m):",
                FontWeight = FontWeights.SemiBold });
            var row = new StackPanel { Orientation = Orientation.Horizontal,
                Margin = new Thickness(0, 4, 0, 8) };
            // The rounded text is compared on OK against the same formatting, so an untouched
            // position is not rewritten with its three-decimal rounding.
            _pe = new TextBox { Text = pointE.Value.ToString("0.###"), Width = 130,
                Margin = new Thickness(0, 0, 6, 0) };
            _pn = new TextBox { Text = pointN.Value.ToString("0.###"), Width = 130 };
            row.Children.Add(_pe);
            row.Children.Add(_pn);
            panel.Children.Add(row);
        }

        // Linework start / end levels — only for linework entities.
        if (startLevel.HasValue && endLevel.HasValue)
        {
            panel.Children.Add(new TextBlock { Text = "Linework levels — start / end (m):",
                FontWeight = FontWeights.SemiBold });
            var row = new StackPanel { Orientation = Orientation.Horizontal,
                Margin = new Thickness(0, 4, 0, 8) };
            // The start and end boxes are created together, so the OK handler can rely on both
            // being present.
            _startLevelBox = new TextBox { Text = startLevel.Value.ToString("0.###"), Width = 130,
                Margin = new Thickness(0, 0, 6, 0),
                ToolTip = "Level at the start end" };
            _endLevelBox = new TextBox { Text = endLevel.Value.ToString("0.###"), Width = 130,
                ToolTip = "Level at the other end (intermediate vertices interpolate)" };
            row.Children.Add(_startLevelBox);
            row.Children.Add(_endLevelBox);
            panel.Children.Add(row);
        }

        // Point number + code — only when the entity carries a point number.
        if (pointNumber != null)
        {
            panel.Children.Add(new TextBlock { Text = "Point number / code:",
                FontWeight = FontWeights.SemiBold });
            var row = new StackPanel { Orientation = Orientation.Horizontal,
                Margin = new Thickness(0, 4, 0, 8) };
            // A null code is shown as empty, so an untouched code box returns "" rather than null.
            _pnum = new TextBox { Text = pointNumber, Width = 90,
                Margin = new Thickness(0, 0, 6, 0), ToolTip = "Point number" };
            _pcode = new TextBox { Text = pointCode ?? "", Width = 170,
                ToolTip = "Code / description" };
            row.Children.Add(_pnum);
            row.Children.Add(_pcode);
            panel.Children.Add(row);
        }

        var buttons = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
        };
        var ok = new Button
        {
            Content = "OK",
            Width = 72,
            IsDefault = true,
            Margin = new Thickness(0, 0, 6, 0),
        };
        var cancel = new Button { Content = "Cancel", Width = 72, IsCancel = true };
        ok.Click += (_, _) =>
        {
            // Compared ordinally: re-selecting the current layer, differing only in case counts as
            // a change, while no selection leaves ApplyLayer false.
            if (_layer.SelectedItem is string pickedLayer
                && !string.Equals(pickedLayer, _currentLayer, StringComparison.Ordinal))
            {
                ApplyLayer = true;
                ChosenLayer = pickedLayer;
            }
            if (_colorPicked) { ApplyColor = true; ChosenColor = _pickedColor; }
            // Applied only if the text changed, parses, and is above 0; e.g. "0", "-1" or "abc"
            // are silently ignored and the height is left alone.
            if (_ht != null && _ht.Text != (currentHeight?.ToString("0.###") ?? "")
                && double.TryParse(_ht.Text, out double hv) && hv > 0)
            {
                ApplyHeight = true;
                ChosenHeight = hv;
            }
            // Elevation, position and levels apply only when their text differs from the one shown
            // at opening: an untouched field must not flatten 3D linework or round a position.
            if (_elev != null && _elev.Text != (currentElevation?.ToString("0.###") ?? "")
                && double.TryParse(_elev.Text, out double ev))
            {
                ApplyElevation = true;
                ChosenElevation = ev;
            }
            // The ! operators hold because _pe and _pn exist only when pointE and pointN had
            // values; a change in either box applies both, but if either fails to parse, neither
            // is applied.
            if (_pe != null && _pn != null
                && (_pe.Text != pointE!.Value.ToString("0.###") || _pn.Text != pointN!.Value.ToString("0.###"))
                && double.TryParse(_pe.Text, out double pe)
                && double.TryParse(_pn.Text, out double pn))
            {
                ApplyPosition = true;
                PosE = pe;
                PosN = pn;
            }
            // Unlike the other fields, point number and code are flagged whenever the section is
            // shown, even if unchanged.
            if (_pnum != null)
            {
                ApplyPointFields = true;
                PointNumber = _pnum.Text;
                PointCode = _pcode?.Text ?? "";
            }
            // This follows the same rule as position: either level changed and both parse, or no
            // level change is flagged.
            if (_startLevelBox != null && _endLevelBox != null
                && (_startLevelBox.Text != startLevel!.Value.ToString("0.###") || _endLevelBox.Text != endLevel!.Value.ToString("0.###"))
                && double.TryParse(_startLevelBox.Text, out double sz)
                && double.TryParse(_endLevelBox.Text, out double ez))
            {
                ApplyLineworkLevels = true;
                StartLevel = sz;
                EndLevel = ez;
            }
            // Closing through DialogResult makes ShowDialog return true; Cancel closes without
            // setting any flag.
            DialogResult = true;
        };
        buttons.Children.Add(ok);
        buttons.Children.Add(cancel);
        panel.Children.Add(buttons);

        Content = panel;
    }

    /// <summary>
    /// Nullable because each box exists only when its section was built; the OK handler treats null
    /// as "section not shown".
    /// </summary>
    private readonly TextBox? _ht;
    private readonly TextBox? _elev;
    private readonly TextBox? _pe;
    private readonly TextBox? _pn;
    private readonly TextBox? _pnum;
    private readonly TextBox? _pcode;
    private readonly TextBox? _startLevelBox;
    private readonly TextBox? _endLevelBox;
    private readonly ComboBox _layer;
    private readonly TextBlock _pickInfo;
    private readonly string _currentLayer;
}

/// <summary>
/// Asks what to paste: drawing objects or an image file (JPG/PNG).
/// </summary>
public static class PasteTypeDialog
{
    /// <summary>Shows the dialog; returns the chosen kind, or null if cancelled.</summary>
    public static PasteKind? Ask(Window owner)
    {
        // A fresh window is built on each call and centred on the owner.
        var win = new Window
        {
            Title = "Paste",
            SizeToContent = SizeToContent.WidthAndHeight,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            Owner = owner,
            ResizeMode = ResizeMode.NoResize,
        };
        var panel = new StackPanel { Margin = new Thickness(14) };
        panel.Children.Add(new TextBlock
        {
            Text = "What do you want to paste?",
            Margin = new Thickness(0, 0, 0, 12),
        });
        var buttons = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
        };
        // Captured by both choice buttons; it stays null if the user cancels or closes the window.
        PasteKind? result = null;
        var drawingBtn = new Button
        {
            Content = "Drawing objects (clipboard)",
            Margin = new Thickness(0, 0, 6, 0),
        };
        var imageBtn = new Button
        {
            Content = "Image file (JPG/PNG)…",
            Margin = new Thickness(0, 0, 6, 0),
        };
        // The result is stored before DialogResult closes the window, so it is already set when
        // ShowDialog returns true.
        drawingBtn.Click += (_, _) => { result = PasteKind.Drawing; win.DialogResult = true; };
        imageBtn.Click += (_, _) => { result = PasteKind.Image; win.DialogResult = true; };
        buttons.Children.Add(drawingBtn);
        buttons.Children.Add(imageBtn);
        var cancel = new Button { Content = "Cancel", IsCancel = true };
        buttons.Children.Add(cancel);
        panel.Children.Add(buttons);
        win.Content = panel;
        // Cancel (IsCancel) or closing makes ShowDialog return false, giving null.
        return win.ShowDialog() == true ? result : null;
    }
}
