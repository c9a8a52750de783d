/*
 * Shows a modal palette of AutoCAD index colours and returns the ARGB value of the swatch the user
 * clicks, or null if the user cancels. Indices 1–9 appear as large buttons. Indices 10–255 appear
 * as small buttons in a scrolling wrap panel. Each button's colour comes from AciColors.ToArgb. A
 * click stores that value in a captured local and closes the window, and Ask reads the local back
 * once ShowDialog returns.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BelvoVex.Core.Io;

namespace BelvoVex.App;

/// <summary>
/// Colour picker: the 9 standard ACI colours plus the full palette,
/// shown as AutoCAD index colours.
/// </summary>
public static class ColorPickDialog
{
    /// <summary>Shows the dialog; returns the chosen ARGB colour (uint) or null if cancelled.</summary>
    public static uint? Ask(Window owner, uint current)
    {
        var win = new Window
        {
            Title = "Colour — index palette",
            SizeToContent = SizeToContent.WidthAndHeight,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            Owner = owner,
            ResizeMode = ResizeMode.NoResize,
        };
        var panel = new StackPanel { Margin = new Thickness(12), MaxWidth = 430 };
        // Captured by every swatch's click handler, so it stays null unless a swatch is clicked.
        uint? result = null;

        void Add(WrapPanel p, int aci, double w, double h)
        {
            uint argb = AciColors.ToArgb(aci);
            var btn = new Button
            {
                Width = w, Height = h,
                Margin = new Thickness(0, 0, 2, 2),
                ToolTip = $"ACI {aci}",
                Background = new SolidColorBrush(FromArgb(argb)),
            };
            // Setting DialogResult on a modal window closes it, so result is assigned first and is
            // already set when ShowDialog returns.
            btn.Click += (_, _) => { result = argb; win.DialogResult = true; };
            p.Children.Add(btn);
        }

        panel.Children.Add(new TextBlock { Text = "Standard colours (1–9):",
            FontWeight = FontWeights.SemiBold });
        var std = new WrapPanel { Margin = new Thickness(0, 4, 0, 10) };
        for (int i = 1; i <= 9; i++) Add(std, i, 30, 24);
        panel.Children.Add(std);
        panel.Children.Add(new TextBlock { Text = "Full palette (10–255):",
            FontWeight = FontWeights.SemiBold });
        var full = new WrapPanel { Margin = new Thickness(0, 4, 0, 0), MaxWidth = 410 };
        for (int i = 10; i <= 255; i++) Add(full, i, 15, 13);
        var scroll = new ScrollViewer { MaxHeight = 230, VerticalScrollBarVisibility =
            ScrollBarVisibility.Auto, Content = full };
        panel.Children.Add(scroll);

        var buttons = new StackPanel { Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 10, 0, 0) };
        buttons.Children.Add(new Button { Content = "Cancel", IsCancel = true });
        panel.Children.Add(buttons);
        win.Content = panel;
        // ShowDialog returns true only when a swatch set DialogResult; Cancel (IsCancel) or
        // closing the window yields false, so null is returned.
        return win.ShowDialog() == true ? result : null;
    }

    /// <summary>
    /// Alpha is the top byte, then red, green, blue; e.g. 0xFFFF0000 unpacks to A=255, R=255, G=0,
    /// B=0.
    /// </summary>
    private static Color FromArgb(uint a) =>
        Color.FromArgb((byte)(a >> 24), (byte)(a >> 16), (byte)(a >> 8), (byte)a);
}
