/*
 * Builds, in code, an editing window for one surface of a DxfView, chosen by index, and sends each
 * change straight to the view as it happens rather than on close. The name applies when its box
 * loses focus, the display mode when the selection changes, and the colour after the picker
 * returns a value. The breakline list is a local copy that Refresh reloads from the view after
 * each add or remove. The TIN line buttons start an interactive mode in the view and then close
 * the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BelvoVex.App.Controls;

namespace BelvoVex.App;

/// <summary>Per-surface editor: name, mesh display mode, colour, breaklines (list/add/remove).</summary>
public sealed class SurfaceEditorDialog : Window
{
    private readonly DxfView _view;
    private readonly int _index;
    private readonly TextBox _name;
    private readonly Button _swatch;
    private readonly ListBox _blList;
    /// <summary>
    /// Current surface colour as 0xAARRGGBB, seeded from the view and kept opaque after every pick.
    /// </summary>
    private uint _color;

    public SurfaceEditorDialog(Window owner, DxfView view, int index)
    {
        _view = view; _index = index; _color = view.GetSurfaceColor(index);
        Title = "Surface editor"; Width = 420; Height = 480; Owner = owner; WindowStartupLocation = WindowStartupLocation.CenterOwner;

        var root = new StackPanel { Margin = new Thickness(14) };
        void Label(string t) => root.Children.Add(new TextBlock { Text = t, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 8, 0, 3) });

        Label("Name");
        // Falls back to "Surface" when the index is outside SurfaceNames, e.g. a negative index.
        _name = new TextBox { Text = index >= 0 && index < view.SurfaceNames.Count ? view.SurfaceNames[index] : "Surface" };
        // Blank or whitespace-only text is ignored, so the view keeps its previous name. Any other
        // text is sent on every focus loss, even when unchanged.
        _name.LostFocus += (_, _) => { if (!string.IsNullOrWhiteSpace(_name.Text)) _view.RenameSurface(_index, _name.Text); };
        root.Children.Add(_name);

        Label("Mesh display");
        var modeRow = new StackPanel { Orientation = Orientation.Horizontal };
        var mode = new ComboBox { Width = 170 };
        mode.Items.Add("Wireframe"); mode.Items.Add("Solid"); mode.Items.Add("Transparent");
        // The index is cast both ways, so the item order here must match the numeric values of
        // SurfaceDisplay.
        mode.SelectedIndex = (int)view.GetSurfaceDisplay(index);
        mode.SelectionChanged += (_, _) => _view.SetSurfaceDisplay(_index, (SurfaceDisplay)mode.SelectedIndex);
        modeRow.Children.Add(mode);
        _swatch = new Button { Width = 60, Height = 24, Margin = new Thickness(12, 0, 0, 0), Content = "Colour", Background = ArgbBrush(_color), Foreground = Brushes.Black };
        _swatch.Click += (_, _) =>
        {
            var c = ColorPickDialog.Ask(this, _color);
            // A null result from the picker leaves everything unchanged. Otherwise the picked
            // alpha is replaced with opaque, e.g. 0x12345678 becomes 0xFF345678, and the swatch
            // and view are both updated with that value.
            if (c is { } pick) { _color = 0xFF000000u | (pick & 0x00FFFFFFu); _swatch.Background = ArgbBrush(_color); _view.SetSurfaceColor(_index, _color); }
        };
        modeRow.Children.Add(_swatch);
        root.Children.Add(modeRow);

        Label("Breaklines");
        _blList = new ListBox { Height = 150 };
        root.Children.Add(_blList);
        var blRow = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 6, 0, 0) };
        var add = new Button { Content = "Add from selection", Width = 150, Margin = new Thickness(0, 0, 6, 0) };
        add.Click += (_, _) =>
        {
            // n is how many breaklines the view added from the current drawing selection.
            int n = _view.AddBreaklinesToSurface(_index);
            // Refresh runs before the hint so the list is current even when nothing was added.
            Refresh();
            if (n == 0) MessageBox.Show("Select one or more lines/polylines in the drawing first, then Add.", "Breaklines", MessageBoxButton.OK, MessageBoxImage.Information);
        };
        var remove = new Button { Content = "Remove selected", Width = 130, Background = new SolidColorBrush(Color.FromRgb(0x5A, 0x5A, 0x5A)), Foreground = Brushes.White };
        // The list position is passed as the breakline index, which holds because Refresh fills
        // the ListBox in the order SurfaceBreaklineList returns.
        remove.Click += (_, _) => { int i = _blList.SelectedIndex; if (i >= 0) { _view.RemoveSurfaceBreakline(_index, i); Refresh(); } };
        blRow.Children.Add(add); blRow.Children.Add(remove);
        root.Children.Add(blRow);
        root.Children.Add(new TextBlock { Text = "Tip: select the breakline lines in the drawing, then Add from selection.",
            Foreground = Brushes.Gray, FontSize = 11, Margin = new Thickness(0, 4, 0, 0) });

        Label("TIN lines (triangulation edges)");
        var tlRow = new StackPanel { Orientation = Orientation.Horizontal };
        var addLine = new Button { Content = "Add line", Width = 110, Margin = new Thickness(0, 0, 6, 0),
            ToolTip = "Click two surface points to force a triangle edge" };
        // Closing hands the mouse back to the drawing, where the view waits for the user's clicks.
        addLine.Click += (_, _) => { _view.StartSurfaceAddLine(_index); Close(); };
        var delLine = new Button { Content = "Delete line", Width = 110,
            ToolTip = "Click a triangle edge to remove it (trims triangles / makes a hole)" };
        delLine.Click += (_, _) => { _view.StartSurfaceDeleteLine(_index); Close(); };
        tlRow.Children.Add(addLine); tlRow.Children.Add(delLine);
        root.Children.Add(tlRow);
        root.Children.Add(new TextBlock { Text = "Add line forces an edge between two points; Delete line removes triangles across it (e.g. to trim the boundary).",
            Foreground = Brushes.Gray, FontSize = 11, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 0) });

        var close = new Button { Content = "Close", Width = 80, IsCancel = true, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 14, 0, 0) };
        root.Children.Add(close);
        Content = new ScrollViewer { Content = root, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        // Initial fill of the breakline list.
        Refresh();
    }

    private void Refresh()
    {
        _blList.Items.Clear();
        foreach (var b in _view.SurfaceBreaklineList(_index)) _blList.Items.Add(b);
    }

    /// <summary>
    /// Ignores the alpha byte; each shift is truncated to its low byte, e.g. 0xFF345678 gives red
    /// 0x34, green 0x56, blue 0x78.
    /// </summary>
    private static Brush ArgbBrush(uint a) => new SolidColorBrush(Color.FromRgb((byte)(a >> 16), (byte)(a >> 8), (byte)a));
}
