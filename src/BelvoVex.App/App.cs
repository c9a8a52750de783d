using System.Windows;

namespace BelvoVex.App;

/// <summary>The application: the theme brushes in its resources, then the main window.</summary>
public sealed class App : Application
{
    [STAThread]
    private static void Main()
    {
        var app = new App();
        // The theme goes in before the window is created, so the main window is built with its
        // brushes already in the resources.
        Themes.Apply(Themes.All[0]);          // Navy, Accent, Light, Rule: the default theme's colours
        app.Run(new MainWindow());
    }
}
