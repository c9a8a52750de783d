/*
 * Edits the default text size, arrow size and decimal places for dimensions, plus whether to also
 * change dimensions already in the drawing. The constructor fills the text boxes from its
 * arguments. The OK handler validates each entry, falls back to the constructor value when an
 * entry is unparsable or out of range, and then closes the dialog. The results are exposed through
 * read-only properties that the caller reads after ShowDialog returns true.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace BelvoVex.App;

/// <summary>
/// Dimension-style defaults (AutoCAD DimStyle): text size, arrow size, and
/// the linear-unit precision. "Also apply to existing dimensions" updates
/// dimension entities already in the drawing.
/// </summary>
public sealed class DimStyleDialog : Window
{
    /// <summary>
    /// These are set only by the OK handler; after Cancel they keep their defaults (0 and false),
    /// so read them only when ShowDialog returned true.
    /// </summary>
    public double TextSize { get; private set; }
    public double ArrowSize { get; private set; }
    public int Decimals { get; private set; }
    public bool ApplyExisting { get; private set; }

    public DimStyleDialog(double textSize, double arrowSize, int decimals)
    {
        Title = "Dimension style";
        Width = 340;
        SizeToContent = SizeToContent.Height;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        ResizeMode = ResizeMode.NoResize;

        var panel = new StackPanel { Margin = new Thickness(14) };
        panel.Children.Add(new TextBlock { Text = "Text size (m):" });
        // "0.###" shows at most three decimals, e.g. 2.5 becomes "2.5" and 0.12345 becomes
        // "0.123".
        _text = new TextBox { Text = textSize.ToString("0.###"), Margin = new Thickness(0, 2, 0, 8) };
        panel.Children.Add(_text);
        panel.Children.Add(new TextBlock { Text = "Arrow size (m, 0 = auto):" });
        _arrow = new TextBox { Text = arrowSize.ToString("0.###"), Margin = new Thickness(0, 2, 0, 8) };
        panel.Children.Add(_arrow);
        panel.Children.Add(new TextBlock { Text = "Decimal places:" });
        _dec = new TextBox { Text = decimals.ToString(), Margin = new Thickness(0, 2, 0, 8) };
        panel.Children.Add(_dec);
        _apply = new CheckBox
        {
            Content = "Also apply to existing dimensions",
            IsChecked = true,
            Margin = new Thickness(0, 0, 0, 8),
        };
        panel.Children.Add(_apply);

        var buttons = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
        };
        var ok = new Button { Content = "OK", Width = 72, IsDefault = true, Margin = new Thickness(0, 0, 6, 0) };
        var cancel = new Button { Content = "Cancel", Width = 72, IsCancel = true };
        ok.Click += (_, _) =>
        {
            // Text size must be above 0 and arrow size at least 0 (0 meaning auto, per the label),
            // else the opening value is kept; decimals are clamped to 0–6, so "9" gives 6, "-2"
            // gives 0 and "abc" keeps the original.
            TextSize = double.TryParse(_text.Text, out double t) && t > 0 ? t : textSize;
            ArrowSize = double.TryParse(_arrow.Text, out double a) && a >= 0 ? a : arrowSize;
            Decimals = int.TryParse(_dec.Text, out int d) ? Math.Clamp(d, 0, 6) : decimals;
            // IsChecked is a nullable bool, so only an explicit true counts; the box starts
            // checked.
            ApplyExisting = _apply.IsChecked == true;
            DialogResult = true;
        };
        buttons.Children.Add(ok);
        buttons.Children.Add(cancel);
        panel.Children.Add(buttons);
        Content = panel;
    }

    /// <summary>
    /// Declared after the constructor but assigned inside it; readonly, so they cannot be replaced
    /// later.
    /// </summary>
    private readonly TextBox _text;
    private readonly TextBox _arrow;
    private readonly TextBox _dec;
    private readonly CheckBox _apply;
}
