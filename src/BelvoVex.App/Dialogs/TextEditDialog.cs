using System.Windows;
using System.Windows.Controls;

namespace BelvoVex.App;

/// <summary>
/// Modal re-edit dialog for a TEXT object: text + height (+ bold / italic /
/// colour).
/// </summary>
public sealed class TextEditDialog : Window
{
    private readonly TextBox _value, _height;
    private readonly CheckBox _bold, _italic;
    private uint? _color;

    public string ResultText { get { return _value.Text; } }
    public double ResultHeight { get { return double.TryParse(_height.Text, out double h) && h > 0 ? h : 2.0; } }
    public bool ResultBold { get { return _bold.IsChecked == true; } }
    public bool ResultItalic { get { return _italic.IsChecked == true; } }
    public uint? ResultColor { get { return _color; } }

    public TextEditDialog(string value, double height,
        bool bold = false, bool italic = false, uint? color = null)
    {
        _color = color;
        Title = "Edit text";
        Width = 400; SizeToContent = SizeToContent.Height;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        ResizeMode = ResizeMode.NoResize;

        var root = new StackPanel { Margin = new Thickness(12) };
        root.Children.Add(new TextBlock { Text = "Text (Enter for a new line):" });
        _value = new TextBox { Text = value, Margin = new Thickness(0, 2, 0, 8) };
        _value.AcceptsReturn = true;
        _value.TextWrapping = TextWrapping.NoWrap;
        _value.MinHeight = 54;
        _value.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        root.Children.Add(_value);

        root.Children.Add(new TextBlock { Text = "Height (m):" });
        _height = new TextBox { Text = height.ToString("0.###"), Margin = new Thickness(0, 2, 0, 8) };
        root.Children.Add(_height);

        // Style row: Bold / Italic / colour.
        var style = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 8) };
        _bold = new CheckBox { Content = "Bold", IsChecked = bold, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 12, 0), FontWeight = FontWeights.Bold };
        _italic = new CheckBox { Content = "Italic", IsChecked = italic, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 12, 0), FontStyle = FontStyles.Italic };
        var swatch = new Border
        {
            Width = 22, Height = 22, BorderBrush = System.Windows.Media.Brushes.Gray,
            BorderThickness = new Thickness(1), Margin = new Thickness(0, 0, 6, 0),
            Background = _color is uint c0
                ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb((byte)(c0 >> 16), (byte)(c0 >> 8), (byte)c0))
                : System.Windows.Media.Brushes.Black,
            VerticalAlignment = VerticalAlignment.Center,
        };
        var colBtn = new Button { Content = "Colour…", Padding = new Thickness(8, 2, 8, 2) };
        colBtn.Click += (_, _) =>
        {
            uint? pick = ColorPickDialog.Ask(this, _color ?? 0xFF000000);
            if (pick is uint p)
            {
                _color = p;
                swatch.Background = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromRgb((byte)(p >> 16), (byte)(p >> 8), (byte)p));
            }
        };
        style.Children.Add(_bold); style.Children.Add(_italic); style.Children.Add(swatch); style.Children.Add(colBtn);
        root.Children.Add(style);

        var bar = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
        var ok = new Button { Content = "OK", Width = 72, IsDefault = true, Margin = new Thickness(0, 0, 6, 0) };
        var cancel = new Button { Content = "Cancel", Width = 72, IsCancel = true };
        ok.Click += (_, _) => { DialogResult = true; };
        bar.Children.Add(ok); bar.Children.Add(cancel);
        root.Children.Add(bar);

        Content = root;
        Loaded += (_, _) => { _value.Focus(); _value.SelectAll(); };
    }
}

/// <summary>
/// Which texts a text-height change applies to: the selected text (only when
/// present), all text, or only texts added later. Modal three-way choice.
/// </summary>
public static class ScopeDialog
{
    public static TextScope? Ask(Window owner, double h, bool hasSelectedText)
    {
        TextScope? result = null;
        var win = new Window
        {
            Title = "Text height", SizeToContent = SizeToContent.WidthAndHeight,
            WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = owner,
            ResizeMode = ResizeMode.NoResize,
        };
        var root = new StackPanel { Margin = new Thickness(14) };
        root.Children.Add(new TextBlock
        {
            Text = $"Apply text height {h:0.###} m to:",
            Margin = new Thickness(0, 0, 0, 12),
        });
        var bar = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };

        Button Mk(string label, TextScope sc, bool enabled)
        {
            var b = new Button { Content = label, Margin = new Thickness(0, 0, 6, 0), IsEnabled = enabled };
            b.Click += (_, _) => { result = sc; win.DialogResult = true; };
            return b;
        }
        bar.Children.Add(Mk("Selected text", TextScope.Selected, hasSelectedText));
        bar.Children.Add(Mk("All text", TextScope.All, true));
        bar.Children.Add(Mk("New text only", TextScope.NewOnly, true));
        bar.Children.Add(new Button { Content = "Cancel", IsCancel = true });
        root.Children.Add(bar);
        win.Content = root;
        return win.ShowDialog() == true ? result : null;
    }
}
