namespace BelvoVex.App;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

/// <summary>
/// Ready-made colour themes. Applying one swaps the app's accent colours live (the
/// palette the whole UI reads). One click to recolour the software for any client.
/// </summary>
public static class Themes
{
    /// <summary>Applies a theme by replacing the four accent brushes app-wide.</summary>
    public static void Apply(Theme t)
    {
        // Outside a running WPF application there are no app resources, and the call does nothing.
        var res = Application.Current?.Resources;
        if (res is null) return;
        // These four keys must match the SetResourceReference names used by the windows; replacing
        // an entry updates every control that refers to it.
        Set(res, "Navy",   t.Navy);
        Set(res, "Accent", t.Accent);
        Set(res, "Light",  t.Light);
        Set(res, "Rule",   t.Rule);
    }

    private static void Set(ResourceDictionary res, string key, string hex)
    {
        // ConvertFromString throws on malformed text; only the fixed hex strings of All are passed
        // in.
        var b = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        // A frozen brush is immutable, which lets WPF share it across the UI cheaply.
        b.Freeze();
        res[key] = b;
    }

    public sealed record Theme(string Name, string Navy, string Accent, string Light, string Rule);

    /// <summary>
    /// All[0] is the starting theme of MainWindow. Each row lists the colours in record order:
    /// Navy, Accent, Light, Rule.
    /// </summary>
    public static readonly Theme[] All =
    [
        new("Blue & White (default)", "#1F3A5F", "#2E6E8E", "#EAF1F5", "#9BB4C4"),
        new("Teal",                  "#0F4C4A", "#138D7F", "#E3F2F0", "#8AC4BC"),
        new("Forest Green",          "#21402A", "#3C7D4E", "#E6F1E8", "#9CBEA6"),
        new("Graphite",              "#2A2E33", "#566270", "#ECEEF1", "#A9B2BB"),
        new("Plum",                  "#3B2144", "#7B4A88", "#F1E8F4", "#C0A6C8"),
        new("Burgundy",              "#4B2030", "#8E3A52", "#F5E9ED", "#C79BAA"),
        new("Warm Amber",            "#5A3A1C", "#8E6A2A", "#F5EFE3", "#C8B896"),
        new("Slate Grey",            "#37474F", "#546E7A", "#ECEFF1", "#B0BEC5"),
        new("Charcoal",              "#212121", "#424242", "#ECECEC", "#C4C4C4"),
        new("Graphite Dark",         "#1A1D21", "#3A4048", "#E8EAED", "#B8BEC6"),
        new("Black & Grey",          "#000000", "#2B2B2B", "#E6E6E6", "#BDBDBD"),
    ];
}

/// <summary>
/// Theme picker: lists every theme with a preview swatch (its four colours) and the
/// name beside it. Clicking a row applies that theme and highlights it as selected,
/// so you can see exactly which one is in use. A Done button closes the dialog.
/// </summary>
public sealed class ThemeDialog : Window
{
    /// <summary>The theme that was applied from this dialog, if any.</summary>
    public string? AppliedThemeName { get; private set; }

    /// <summary>
    /// Without onBackground the background row is left out, and currentDark has no effect.
    /// </summary>
    public ThemeDialog(Window? owner, Action<bool>? onBackground = null,
                       bool currentDark = true, string? currentTheme = null)
    {
        Title = "Colour theme";
        Width = 330; SizeToContent = SizeToContent.Height;
        Owner = owner; WindowStartupLocation = WindowStartupLocation.CenterOwner;
        ResizeMode = ResizeMode.NoResize;

        var root = new StackPanel { Margin = new Thickness(14) };

        // Drawing background: Black (dark, CAD style) or White (light, for clients /
        // print / PDF where a white background reads better).
        if (onBackground is not null)
        {
            root.Children.Add(new TextBlock
            {
                Text       = "Drawing background:",
                FontWeight = FontWeights.SemiBold,
                Margin     = new Thickness(0, 0, 0, 4),
            });

            var bgRow = new StackPanel { Orientation = Orientation.Horizontal,
                                         Margin = new Thickness(0, 0, 0, 10) };

            // Highlight the button for the CURRENT background in bold, so the user
            // can see which surface is active rather than guessing.
            var blackBtn = new Button { Content = "Black", Width = 90, Margin = new Thickness(0, 0, 8, 0) };
            var whiteBtn = new Button { Content = "White", Width = 90 };

            // The bold weight marks the active background. It is set at open and again after each
            // click, once the callback has run.
            void MarkCurrent(bool dark)
            {
                blackBtn.FontWeight = dark ? FontWeights.Bold   : FontWeights.Normal;
                whiteBtn.FontWeight = dark ? FontWeights.Normal : FontWeights.Bold;
            }
            MarkCurrent(currentDark);

            blackBtn.Click += (_, _) => { onBackground(true);  MarkCurrent(true);  };
            whiteBtn.Click += (_, _) => { onBackground(false); MarkCurrent(false); };

            bgRow.Children.Add(blackBtn);
            bgRow.Children.Add(whiteBtn);
            root.Children.Add(bgRow);
        }

        root.Children.Add(new TextBlock
        {
            Text       = "Click a theme — it applies straight away:",
            FontWeight = FontWeights.SemiBold,
            Margin     = new Thickness(0, 0, 0, 8),
        });

        // every row, so selecting one can clear the highlight from the others
        var rows = new List<Border>();
        // Grey marks idle rows and green marks the theme in use. Both are fixed colours, not theme
        // brushes, so they stay the same when the theme changes.
        Brush idle   = Brush("#CCCCCC");
        Brush chosen = Brush("#2E7D32");

        foreach (var t in Themes.All)
        {
            // swatch: the theme's four colours side by side
            var swatches = new StackPanel { Orientation = Orientation.Horizontal };
            foreach (var hex in new[] { t.Navy, t.Accent, t.Light, t.Rule })
                swatches.Children.Add(new Border
                {
                    Width = 20, Height = 20,
                    Background = Brush(hex),
                    BorderBrush = Brushes.White,
                    BorderThickness = new Thickness(1),
                });

            var content = new DockPanel { LastChildFill = true };
            DockPanel.SetDock(swatches, Dock.Left);
            content.Children.Add(swatches);
            content.Children.Add(new TextBlock
            {
                Text              = t.Name,
                VerticalAlignment = VerticalAlignment.Center,
                Margin            = new Thickness(12, 0, 0, 0),
            });

            // A fixed white background keeps the name readable under any theme.
            var row = new Border
            {
                Background      = Brushes.White,
                BorderBrush     = idle,
                BorderThickness = new Thickness(1),
                CornerRadius    = new CornerRadius(4),
                Padding         = new Thickness(6),
                Margin          = new Thickness(0, 0, 0, 6),
                Cursor          = System.Windows.Input.Cursors.Hand,
                Child           = content,
            };
            rows.Add(row);

            // Clicking a row applies its theme and marks it as the one in use.
            row.MouseLeftButtonUp += (_, _) =>
            {
                Themes.Apply(t);                                       // instant recolour
                // This holds the last theme clicked; it stays null if the user only closes the
                // dialog.
                AppliedThemeName = t.Name;
                foreach (var r in rows) r.BorderThickness = new Thickness(1);
                foreach (var r in rows) r.BorderBrush     = idle;
                row.BorderBrush     = chosen;                          // mark as in use
                row.BorderThickness = new Thickness(2);
            };

            // Highlight the theme that is actually in use when the dialog opens.
            if (currentTheme is not null && t.Name == currentTheme)
            {
                row.BorderBrush     = chosen;
                row.BorderThickness = new Thickness(2);
            }

            root.Children.Add(row);
        }

        // Done has no Click handler. It closes the window through IsCancel, which WPF does for a
        // window shown with ShowDialog; Enter and Esc trigger it too.
        var done = new Button
        {
            Content             = "Done",
            Width               = 80,
            HorizontalAlignment = HorizontalAlignment.Right,
            IsDefault           = true,
            IsCancel            = true,
            Margin              = new Thickness(0, 4, 0, 0),
        };
        root.Children.Add(done);

        Content = root;
    }

    private static SolidColorBrush Brush(string hex)
        => new((Color)ColorConverter.ConvertFromString(hex));
}
