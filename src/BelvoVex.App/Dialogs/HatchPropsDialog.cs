/*
 * Builds a fixed-size modal WPF window in code that edits one spacing, pattern and colour setting
 * shared by all hatches, or asks for every hatch to be deleted. The constructor first copies the
 * caller's values into the public properties, so they stay unchanged unless Apply succeeds. Only
 * Apply checks the spacing text and overwrites the properties. Action records which button closed
 * the window and stays Cancel when it closes any other way.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BelvoVex.App;

/// <summary>Hatch pattern properties dialog: apply or delete all hatches.</summary>
public sealed class HatchPropsDialog : Window
{
    public enum HatchAction { Cancel, Apply, DeleteAll }
    public HatchAction Action { get; private set; } = HatchAction.Cancel;
    public double Spacing { get; private set; }
    public int Style { get; private set; }
    public uint Colour { get; private set; }

    public HatchPropsDialog(Window owner, double spacing, int style, uint colour,
                            string[] styleNames, (string Name, uint Rgb)[] colours)
    {
        Title = "Hatch properties";
        Width = 340; SizeToContent = SizeToContent.Height;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        Owner = owner;
        ResizeMode = ResizeMode.NoResize;
        Spacing = spacing; Style = style; Colour = colour;

        var stack = new StackPanel { Margin = new Thickness(14) };
        stack.Children.Add(new TextBlock { Text = "Applies to all hatches in the drawing.",
            Foreground = Brushes.Gray, Margin = new Thickness(0, 0, 0, 10), TextWrapping = TextWrapping.Wrap });
        stack.Children.Add(new TextBlock { Text = "Line spacing (m):", Margin = new Thickness(0, 0, 0, 3) });
        var spBox = new TextBox { Text = spacing.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture) };
        stack.Children.Add(spBox);

        stack.Children.Add(new TextBlock { Text = "Pattern:", Margin = new Thickness(0, 10, 0, 3) });
        var styleCombo = new ComboBox();
        foreach (var n in styleNames) styleCombo.Items.Add(n);
        // styleNames must not be empty: the upper bound would be -1, below the lower bound 0, and
        // Math.Clamp throws. Clamping keeps an out-of-range style index selectable.
        styleCombo.SelectedIndex = Math.Clamp(style, 0, styleNames.Length - 1);
        stack.Children.Add(styleCombo);

        stack.Children.Add(new TextBlock { Text = "Colour:", Margin = new Thickness(0, 10, 0, 3) });
        var colCombo = new ComboBox();
        int ci = 0;
        // Selects the last entry whose Rgb equals colour. If no entry matches, index 0 stays
        // selected.
        for (int i = 0; i < colours.Length; i++) { colCombo.Items.Add(colours[i].Name); if (colours[i].Rgb == colour) ci = i; }
        colCombo.SelectedIndex = ci;
        stack.Children.Add(colCombo);

        var row = new StackPanel { Orientation = Orientation.Horizontal,
                                   HorizontalAlignment = HorizontalAlignment.Right,
                                   Margin = new Thickness(0, 16, 0, 0) };
        var apply = new Button { Content = "Apply", Width = 74, IsDefault = true, Margin = new Thickness(0, 0, 6, 0) };
        var del = new Button { Content = "Delete all", Width = 84, Margin = new Thickness(0, 0, 6, 0),
                               Background = new SolidColorBrush(Color.FromRgb(192, 58, 46)), Foreground = Brushes.White };
        // IsCancel lets Esc or this button close the window with DialogResult false, leaving
        // Action at Cancel.
        var cancel = new Button { Content = "Cancel", Width = 74, IsCancel = true };
        var msg = new TextBlock { Foreground = Brushes.Firebrick, Margin = new Thickness(0, 8, 0, 0), TextWrapping = TextWrapping.Wrap };
        apply.Click += (_, _) => {
            var t = (spBox.Text ?? "").Trim();
            // A millimetre suffix is accepted: "500mm" parses to 500 and is rewritten as "0.5", so
            // the parse below always works in metres.
            if (t.EndsWith("mm", StringComparison.OrdinalIgnoreCase) &&
                double.TryParse(t[..^2].Trim(), System.Globalization.NumberStyles.Float,
                                System.Globalization.CultureInfo.InvariantCulture, out var ms))
                t = (ms / 1000.0).ToString(System.Globalization.CultureInfo.InvariantCulture);
            // Commas become dots, so "0,5" parses as 0.5. Values at or below 0.0001 are rejected,
            // and the message appears while the window stays open.
            if (!double.TryParse(t.Replace(',', '.'),
                                 System.Globalization.NumberStyles.Float,
                                 System.Globalization.CultureInfo.InvariantCulture, out var sp) || sp <= 0.0001)
            { msg.Text = "Enter a spacing greater than 0 (e.g. 0.5)."; return; }
            Spacing = sp;
            Style = styleCombo.SelectedIndex < 0 ? 0 : styleCombo.SelectedIndex;
            // A missing selection (-1) falls back to entry 0, so colours must not be empty.
            Colour = colours[colCombo.SelectedIndex < 0 ? 0 : colCombo.SelectedIndex].Rgb;
            Action = HatchAction.Apply; DialogResult = true;
        };
        // Closes without reading the inputs, so Spacing, Style and Colour keep the values passed
        // to the constructor.
        del.Click += (_, _) => { Action = HatchAction.DeleteAll; DialogResult = true; };
        row.Children.Add(apply); row.Children.Add(del); row.Children.Add(cancel);
        stack.Children.Add(row); stack.Children.Add(msg);
        Content = stack;
        // Focus is set on Loaded because the text box cannot take keyboard focus before the window
        // is shown.
        Loaded += (_, _) => { spBox.Focus(); spBox.SelectAll(); };
    }
}
