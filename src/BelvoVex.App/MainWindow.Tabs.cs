/*
 * Builds the non-drawing pages of the main window in code (Point Manager, Converter, Set-out,
 * About) from small helpers that create controls and bind them to view-model paths. The bindings
 * resolve against the window's DataContext, so each path such as "Points.Status" names a property
 * chain on the main view-model. The Point Manager page and the drawing exchange points: one button
 * pushes the point list into the drawing, and the drawing's export request fills the list and
 * switches to that page.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using BelvoVex.Core.Model;

namespace BelvoVex.App;

public sealed partial class MainWindow
{
    /// <summary>Binds <paramref name="dp"/> of <paramref name="el"/> to a view-model path (updated as typed).</summary>
    private static T Bind<T>(T el, DependencyProperty dp, string path) where T : FrameworkElement
    {
        // PropertyChanged pushes each keystroke to the source, so a command clicked straight after
        // typing sees the new text without the box first losing focus.
        el.SetBinding(dp, new Binding(path) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
        return el;
    }

    /// <summary>
    /// A button whose Command is bound to a view-model command, so its enabled state follows that
    /// command's CanExecute.
    /// </summary>
    private static Button CmdBtn(string text, string commandPath) =>
        Bind(new Button { Content = text, Margin = new Thickness(2), Padding = new Thickness(8, 2, 8, 2) }, Button.CommandProperty, commandPath);

    /// <summary>
    /// Lays the given elements left to right in the order passed, with a small vertical gap between
    /// rows.
    /// </summary>
    private static StackPanel Row(params UIElement[] items)
    {
        var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 4, 0, 4) };
        foreach (var i in items) row.Children.Add(i);
        return row;
    }

    /// <summary>A caption and a text box bound to <paramref name="path"/>.</summary>
    private static StackPanel Field(string caption, string path, double width = 160) =>
        Row(new TextBlock { Text = caption, Width = 170, VerticalAlignment = VerticalAlignment.Center },
            Bind(new TextBox { Width = width }, TextBox.TextProperty, path));

    /// <summary>
    /// SetResourceReference keeps the colour linked to the "Navy" resource, so a later change of
    /// that resource recolours existing headings.
    /// </summary>
    private static TextBlock Heading(string text)
    {
        var t = new TextBlock { Text = text, FontSize = 15, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 10, 0, 4) };
        t.SetResourceReference(TextBlock.ForegroundProperty, "Navy");
        return t;
    }

    // ------------------------------------------------------------------ Point Manager

    private UIElement BuildPointsPage()
    {
        // The last button is not command-bound: it hands the current point list to the drawing
        // view and then shows the drawing tab.
        var bar = Row(CmdBtn("Import CSV", "Points.ImportCsvCommand"), CmdBtn("Import DXF", "Points.ImportDxfCommand"),
            CmdBtn("Export CSV", "Points.ExportCsvCommand"), CmdBtn("Add point", "Points.AddPointCommand"),
            CmdBtn("Clear", "Points.ClearCommand"), Btn("Export to drawing", () =>
            {
                _view.AddSurveyPoints(_vm.Points.Points);
                _tabs.SelectedItem = _drawingTab;
            }));
        // Background follows the "Light" resource, so it updates when that resource changes.
        bar.SetResourceReference(Panel.BackgroundProperty, "Light");
        var status = Bind(new TextBlock { Margin = new Thickness(6, 4, 6, 4) }, TextBlock.TextProperty, "Points.Status");
        var grid = Bind(new DataGrid { AutoGenerateColumns = true }, ItemsControl.ItemsSourceProperty, "Points.Points");
        // DockPanel fills the remaining space with its last child, so the bar and status must be
        // added before the grid for the grid to take the middle.
        var page = new DockPanel();
        DockPanel.SetDock(bar, Dock.Top);
        DockPanel.SetDock(status, Dock.Bottom);
        page.Children.Add(bar);
        page.Children.Add(status);
        page.Children.Add(grid);
        return page;
    }

    /// <summary>The selected point objects of the drawing into the Point Manager, which is then shown.</summary>
    private void ExportPointsToManager()
    {
        // Counts the points actually added, so the status can tell an empty selection apart from a
        // successful export.
        int n = 0;
        // Each selected point arrives as a tuple of number, easting, northing, height, code and
        // layer, copied into a new SurveyPoint appended to the Point Manager list; with three
        // selected, the status reads "Exported 3 point(s) from the drawing."
        foreach (var (number, e, north, z, code, layer) in _view.SelectedPoints())
        {
            _vm.Points.Points.Add(new SurveyPoint { Id = number, E = e, N = north, Z = z, Code = code, Layer = layer });
            n++;
        }
        _vm.Points.Status = n == 0 ? "No points selected — select point objects in the drawing first."
                                   : $"Exported {n} point(s) from the drawing.";
        _tabs.SelectedItem = _pointsTab;
    }

    // ------------------------------------------------------------------ Converter

    private UIElement BuildConverterPage()
    {
        // The grid list shows each item's Name; the chosen object itself is bound to SelectedGrid,
        // while the unit list is bound by position through UnitIndex.
        var grids = Bind(new ComboBox { Width = 260, DisplayMemberPath = "Name" }, ItemsControl.ItemsSourceProperty, "Converter.GridSystems");
        Bind(grids, Selector.SelectedItemProperty, "Converter.SelectedGrid");
        var units = Bind(new ComboBox { Width = 260 }, ItemsControl.ItemsSourceProperty, "Converter.Units");
        Bind(units, Selector.SelectedIndexProperty, "Converter.UnitIndex");

        // Captions are 170 wide, the same as the captions made by Field, so all input boxes on the
        // page line up.
        var root = new StackPanel { Margin = new Thickness(14) };
        root.Children.Add(Row(new TextBlock { Text = "Grid system:", Width = 170 }, grids));
        root.Children.Add(Row(new TextBlock { Text = "Output unit:", Width = 170 }, units));
        root.Children.Add(Heading("WGS84 latitude / longitude → grid"));
        root.Children.Add(Field("Latitude (°):", "Converter.InLat"));
        root.Children.Add(Field("Longitude (°):", "Converter.InLon"));
        root.Children.Add(Field("Ellipsoid height (m):", "Converter.InHeight"));
        root.Children.Add(Row(CmdBtn("Convert to grid", "Converter.ConvertForwardCommand")));
        // A monospaced font gives every character the same width.
        root.Children.Add(Bind(new TextBlock { FontFamily = new System.Windows.Media.FontFamily("Consolas") }, TextBlock.TextProperty, "Converter.ForwardResult"));
        root.Children.Add(Heading("Grid easting / northing → latitude / longitude"));
        root.Children.Add(Field("Easting:", "Converter.InEast"));
        root.Children.Add(Field("Northing:", "Converter.InNorth"));
        root.Children.Add(Row(CmdBtn("Convert to lat / lon", "Converter.ConvertReverseCommand")));
        root.Children.Add(Bind(new TextBlock { FontFamily = new System.Windows.Media.FontFamily("Consolas") }, TextBlock.TextProperty, "Converter.ReverseResult"));
        // Wrapped in a scroller because the stacked sections can be taller than the window.
        return new ScrollViewer { Content = root, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
    }

    // ------------------------------------------------------------------ Set-out

    private UIElement BuildSetOutPage()
    {
        // Alignment choices are listed by their Label text; the selection drives whether Generate
        // is enabled.
        var choices = Bind(new ComboBox { Width = 360, DisplayMemberPath = "Label" }, ItemsControl.ItemsSourceProperty, "SetOut.Alignments");
        Bind(choices, Selector.SelectedItemProperty, "SetOut.SelectedAlignment");
        var root = new StackPanel { Margin = new Thickness(14) };
        root.Children.Add(Heading("Set-out points along an alignment"));
        root.Children.Add(Row(new TextBlock { Text = "Alignment (line / polyline):", Width = 170 }, choices));
        root.Children.Add(Field("Interval (m):", "SetOut.Interval"));
        root.Children.Add(Field("Offsets (m, comma-separated):", "SetOut.Offsets"));
        root.Children.Add(Field("Code prefix:", "SetOut.CodePrefix"));
        // Blank chainage boxes are allowed; the view-model treats blank as the alignment's own
        // start or end.
        root.Children.Add(Field("Start chainage (m, optional):", "SetOut.StartChainage"));
        root.Children.Add(Field("End chainage (m, optional):", "SetOut.EndChainage"));
        root.Children.Add(Row(CmdBtn("Generate", "SetOut.GenerateCommand")));
        root.Children.Add(Bind(new TextBlock { TextWrapping = TextWrapping.Wrap }, TextBlock.TextProperty, "SetOut.Status"));
        return root;
    }

    // ------------------------------------------------------------------ About

    private static UIElement BuildAboutPage()
    {
        // Static because it uses no window fields; its bindings still reach the view-model through
        // the DataContext inherited from the window once the page is placed in a tab.
        var root = new StackPanel { Margin = new Thickness(14) };
        var version = Bind(new TextBlock { FontSize = 16, FontWeight = FontWeights.SemiBold }, TextBlock.TextProperty, "Version");
        version.SetResourceReference(TextBlock.ForegroundProperty, "Navy");
        root.Children.Add(version);
        root.Children.Add(Bind(new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 0) }, TextBlock.TextProperty, "TransformStatus"));
        return root;
    }
}
