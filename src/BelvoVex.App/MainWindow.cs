/*
 * Builds the main window entirely in code: a tab control whose drawing page holds the ribbon, the
 * DxfView, a prompt line, a command box and a status bar, plus the pages made in the partial Tabs
 * file. The constructor subscribes to the view's events so prompts, status and coordinates appear
 * below the drawing, and requests from the view open properties, printing, text editing or the
 * Point Manager. Prompt and status text are kept untranslated in _lastPrompt and _lastStatus and
 * translated only for display, which lets SetLanguage re-translate them. File handling shares one
 * rule: any action that would drop the drawing first goes through ConfirmDiscard, and title,
 * layers and surfaces are refreshed after every load.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using BelvoVex.App.Controls;
using BelvoVex.App.ViewModels;
using BelvoVex.Core.Io;

namespace BelvoVex.App;

/// <summary>
/// The main window, built in code: the drawing (ribbon, DxfView, command line), the Point Manager,
/// the converter, set-out, the spreadsheet and About. Its labels are the English keys of
/// <see cref="Localization"/>, so the language picker translates them.
/// </summary>
public sealed partial class MainWindow : Window
{
    /// <summary>Objects read from one file at most (a looped or corrupt file stops there).</summary>
    private const int EntityCap = 2_000_000;

    private readonly MainViewModel _vm = new();
    private readonly DxfView _view = new() { FlowDirection = FlowDirection.LeftToRight };   // never mirrored
    private readonly TabControl _tabs = new();
    private readonly TabItem _drawingTab, _pointsTab, _setOutTab;
    private readonly TextBox _cmdBox = new() { MinWidth = 200 };
    private readonly TextBlock _promptLine = new() { Margin = new Thickness(6, 2, 6, 2) };
    private readonly TextBlock _statusLine = new() { Foreground = Brushes.White, Margin = new Thickness(6, 2, 6, 2) };
    private readonly TextBlock _coordLine = new() { Foreground = Brushes.White, Margin = new Thickness(6, 2, 6, 2) };
    private readonly ToggleButton _orthoBtn = new() { Content = "Ortho (F8)", Margin = new Thickness(2), Padding = new Thickness(6, 2, 6, 2) };
    /// <summary>
    /// Untranslated text of the latest prompt, re-translated when the language changes.
    /// </summary>
    private string _lastPrompt = "Type a command (LINE, CIRCLE, PLINE, ARC, MOVE, COPY, ROTATE, ID) or use the ribbon.";
    private string _lastStatus = "Wheel = zoom · middle-drag (or left-drag empty space) = pan · click a tool or type a command.";
    /// <summary>
    /// Null while the drawing has never been opened from or saved to a file; the title and Save
    /// rely on this.
    /// </summary>
    private string? _filePath;
    /// <summary>
    /// Kept between plot dialogs so each one reopens with the previous settings, including a picked
    /// window.
    /// </summary>
    private PlotSettings? _plotSettings;
    private string? _themeName = Themes.All[0].Name;

    public MainWindow()
    {
        // DataContext is set before the pages are built so their bindings resolve from the start.
        Width = 1400; Height = 900;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        DataContext = _vm;

        _drawingTab = new TabItem { Header = "Drawing", Content = BuildDrawingPage() };
        _pointsTab = new TabItem { Header = "Point Manager", Content = BuildPointsPage() };
        _setOutTab = new TabItem { Header = "Set-out", Content = BuildSetOutPage() };
        _tabs.Items.Add(_drawingTab);
        _tabs.Items.Add(_pointsTab);
        _tabs.Items.Add(new TabItem { Header = "Converter", Content = BuildConverterPage() });
        _tabs.Items.Add(_setOutTab);
        _tabs.Items.Add(new TabItem { Header = "Spreadsheet", Content = new SheetView() });
        _tabs.Items.Add(new TabItem { Header = "About", Content = BuildAboutPage() });
        _tabs.SetResourceReference(Control.BorderBrushProperty, "Accent");
        // SelectionChanged bubbles up from nested selectors such as combo boxes, the data grid and
        // the ribbon's own tab control, so only a change raised by the main tab control itself
        // reloads the alignments from the current drawing.
        _tabs.SelectionChanged += (_, e) =>
        {
            if (ReferenceEquals(e.OriginalSource, _tabs) && _tabs.SelectedItem == _setOutTab)
                _vm.SetOut.LoadAlignments(_view.Model);
        };
        Content = _tabs;

        // The raw text is stored before translating so a later language switch can translate the
        // latest prompt again rather than the already translated one.
        _view.PromptChanged += s => { _lastPrompt = s; _promptLine.Text = Localization.Tr(s); };
        _view.StatusChanged += s => { _lastStatus = s; _statusLine.Text = Localization.Tr(s); };
        _view.CoordinatesChanged += (e, n, z) => _coordLine.Text = Coords(e, n, z);
        _view.PointPicked += (e, n, z) => _coordLine.Text = "Picked " + Coords(e, n, z);
        _view.PropertiesRequested += ShowProperties;
        _view.PrintRequested += Print;
        _view.TextEditRequested += EditText;
        _view.ExportPointsRequested += ExportPointsToManager;
        _view.EditRegistered += UpdateTitle;
        _view.LayersChanged += RefreshLayers;
        _view.SurfacesChanged += RefreshSurfaces;
        // Show the startup hints until the view sends its first prompt or status.
        _promptLine.Text = _lastPrompt;
        _statusLine.Text = _lastStatus;
        RefreshLayers();
        RefreshSurfaces();
        UpdateTitle();
        // Closing the window is cancelled when the user picks Cancel or a save fails.
        Closing += (_, e) => { if (!ConfirmDiscard()) e.Cancel = true; };
    }

    // ------------------------------------------------------------------ drawing page

    private UIElement BuildDrawingPage()
    {
        // The ribbon is a tab control of its own, with one tab per group set.
        var ribbon = new TabControl { Margin = new Thickness(0, 0, 0, 2) };
        ribbon.SetResourceReference(Control.BackgroundProperty, "Light");
        ribbon.Items.Add(RibbonTab("Home", HomeGroups()));
        ribbon.Items.Add(RibbonTab("Annotate", AnnotateGroups()));
        ribbon.Items.Add(RibbonTab("Survey", SurveyGroups()));

        var caption = new TextBlock { Text = "Command:", FontWeight = FontWeights.SemiBold, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(6, 0, 6, 0) };
        caption.SetResourceReference(TextBlock.ForegroundProperty, "Accent");
        // The command box is added last so it fills the row to the right of the docked caption.
        var cmdRow = new DockPanel { Margin = new Thickness(0, 0, 0, 2) };
        DockPanel.SetDock(caption, Dock.Left);
        cmdRow.Children.Add(caption);
        cmdRow.Children.Add(_cmdBox);

        var statusRow = new DockPanel();
        statusRow.SetResourceReference(Panel.BackgroundProperty, "Navy");
        // Coordinates dock right and the status line takes the remaining width.
        DockPanel.SetDock(_coordLine, Dock.Right);
        statusRow.Children.Add(_coordLine);
        statusRow.Children.Add(_statusLine);

        var bottom = new StackPanel();
        bottom.Children.Add(_promptLine);
        bottom.Children.Add(cmdRow);
        bottom.Children.Add(statusRow);

        // Ribbon and bottom bar are added before the framed view, which therefore fills the middle
        // as the last child.
        var page = new DockPanel();
        DockPanel.SetDock(ribbon, Dock.Top);
        DockPanel.SetDock(bottom, Dock.Bottom);
        page.Children.Add(ribbon);
        page.Children.Add(bottom);
        var frame = new Border { BorderThickness = new Thickness(1), Child = _view };
        frame.SetResourceReference(Border.BorderBrushProperty, "Rule");
        page.Children.Add(frame);

        // IsChecked can be null for a toggle button; anything but true turns ortho off.
        _orthoBtn.Click += (_, _) => _view.Ortho = _orthoBtn.IsChecked == true;
        // PreviewKeyDown tunnels, so the page sees these keys before the focused command box or
        // view does.
        page.PreviewKeyDown += (_, e) =>
        {
            if (e.Key == Key.Escape) { if (!ReferenceEquals(e.OriginalSource, _view)) _view.CancelCommand(); return; }   // the view cancels itself; not handled: an open list still closes
            // F8 toggles ortho on the view and then mirrors the new state on the ribbon toggle.
            if (e.Key == Key.F8) { _view.Ortho = !_view.Ortho; _orthoBtn.IsChecked = _view.Ortho; }
            else if (e.Key == Key.Enter && ReferenceEquals(e.OriginalSource, _cmdBox))
            {
                string text = _cmdBox.Text;
                _cmdBox.Clear();
                // "NEW" is taken as the window's new-drawing action only when no command is
                // running; during a command the text goes to that command as input.
                if (!_view.CommandRunning && text.Trim().Equals("NEW", StringComparison.OrdinalIgnoreCase)) NewDrawing();   // asks to save first
                else _view.FeedCommandText(text);
            }
            else if (e.Key == Key.Enter && ReferenceEquals(e.OriginalSource, _view)) _view.FeedEnter();
            else return;
            // Only the keys acted on above are marked handled; any other key has already returned
            // and reaches the focused control.
            e.Handled = true;
        };
        _view.TextInput += (_, e) =>   // typed while the drawing has the focus: into the command box, which takes the focus
        {
            // Only printable text moves focus; control characters keep acting on the view.
            if (e.Text.Length == 0 || char.IsControl(e.Text[0])) return;   // Esc, Enter, Backspace stay as they are
            _cmdBox.Focus();
            _cmdBox.AppendText(e.Text);
            // AppendText does not move the caret, so it is put at the end for the next typed
            // character.
            _cmdBox.CaretIndex = _cmdBox.Text.Length;
            e.Handled = true;
        };
        return page;
    }

    /// <summary>
    /// Groups sit side by side and scroll sideways when wider than the window; vertical scrolling
    /// is disabled so the ribbon keeps a fixed height.
    /// </summary>
    private static TabItem RibbonTab(string header, IEnumerable<UIElement> groups)
    {
        var row = new StackPanel { Orientation = Orientation.Horizontal };
        foreach (var g in groups) row.Children.Add(g);
        return new TabItem
        {
            Header = header,
            Content = new ScrollViewer { Content = row, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Disabled },
        };
    }

    /// <summary>A ribbon group: its controls in columns, the caption below, a rule on the right.</summary>
    private static UIElement Group(string caption, params UIElement[] items)
    {
        // A vertical wrap panel stacks the controls downward and starts a new column once 96 units
        // of height are used.
        var wrap = new WrapPanel { Orientation = Orientation.Vertical, MaxHeight = 96 };
        foreach (var i in items) wrap.Children.Add(i);
        var cap = new TextBlock { Text = caption, FontSize = 11, HorizontalAlignment = HorizontalAlignment.Center };
        cap.SetResourceReference(TextBlock.ForegroundProperty, "Navy");
        var dock = new DockPanel { Margin = new Thickness(4, 2, 4, 2) };
        DockPanel.SetDock(cap, Dock.Bottom);
        dock.Children.Add(cap);
        dock.Children.Add(wrap);
        // Only the right edge has a border, drawing the rule between neighbouring groups.
        var border = new Border { BorderThickness = new Thickness(0, 0, 1, 0), Child = dock };
        border.SetResourceReference(Border.BorderBrushProperty, "Rule");
        return border;
    }

    private static Button Btn(string text, Action act)
    {
        var b = new Button { Content = text, Margin = new Thickness(2), Padding = new Thickness(6, 2, 6, 2) };
        b.Click += (_, _) => act();
        return b;
    }

    /// <summary>A ribbon button that starts a typed command of the view.</summary>
    private Button Cmd(string text, string name) => Btn(text, () => { _view.StartCommand(name); _view.Focus(); });

    /// <summary>
    /// Height is appended only when a value is given; with null z the text has just E and N.
    /// </summary>
    private static string Coords(double e, double n, double? z) =>
        $"E {Units.Len(e)}   N {Units.Len(n)}" + (z is { } h ? $"   H {Units.Len(h)}" : "");

    private void ShowPrompt(string text) { _lastPrompt = text; _promptLine.Text = Localization.Tr(text); }

    private void Info(string text, string title) =>
        MessageBox.Show(this, text, title, MessageBoxButton.OK, MessageBoxImage.Information);

    /// <summary>
    /// Applies the language to the window's labels, then mirrors the layout for right-to-left
    /// languages; the DxfView keeps its own left-to-right setting.
    /// </summary>
    private void SetLanguage(string lang)
    {
        Localization.Apply(this, lang);
        FlowDirection = Localization.IsRightToLeft(lang) ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        // Prompt and status change at run time, so they are re-translated from the stored raw
        // text.
        _promptLine.Text = Localization.Tr(_lastPrompt);   // dynamic lines: the latest text, not the captured one
        _statusLine.Text = Localization.Tr(_lastStatus);
    }

    // ------------------------------------------------------------------ files

    private void UpdateTitle() =>
        Title = "SiteCAD+ — " + (_filePath is null ? "(new drawing)" : Path.GetFileName(_filePath)) + (_view.EditedSinceSave ? " *" : "");

    /// <summary>True when the drawing may be dropped: unchanged, saved on Yes, or No.</summary>
    private bool ConfirmDiscard()
    {
        // No question is asked when nothing changed since the last save.
        if (!_view.EditedSinceSave) return true;
        var r = MessageBox.Show(this, "The drawing has unsaved changes. Save them first?", "SiteCAD+",
            MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
        // Yes counts only if the save succeeds, so a cancelled file dialog or a failed save keeps
        // the drawing; Cancel or closing the box returns false.
        return r == MessageBoxResult.No || (r == MessageBoxResult.Yes && Save(false));
    }

    /// <summary>
    /// The view runs its own NEW command; clearing _filePath then makes the title read "(new
    /// drawing)".
    /// </summary>
    private void NewDrawing()
    {
        if (!ConfirmDiscard()) return;
        _view.StartCommand("NEW");
        _filePath = null;
        AfterLoad();
    }

    /// <summary>
    /// The unsaved-changes question comes before the file dialog, so cancelling it leaves the
    /// drawing untouched.
    /// </summary>
    private void Open(bool dwg)
    {
        if (!ConfirmDiscard()) return;
        var dlg = new OpenFileDialog { Filter = dwg ? "DWG drawings (*.dwg)|*.dwg|All files|*.*" : "DXF drawings (*.dxf)|*.dxf|All files|*.*" };
        if (dlg.ShowDialog(this) != true) return;
        try
        {
            // DWG files are read in one of two ways: with the ODA_FILE_CONVERTER variable set to a
            // non-blank path, the file is converted to DXF by that program and read as DXF;
            // otherwise the built-in DWG reader is used. Both readers stop at EntityCap objects.
            string? oda = Environment.GetEnvironmentVariable("ODA_FILE_CONVERTER");
            DrawingModel model = !dwg ? DxfReader.Read(dlg.FileName, EntityCap)
                : !string.IsNullOrWhiteSpace(oda) ? DxfReader.Read(new DwgToDxfConverter(oda).ConvertFile(dlg.FileName), EntityCap)
                : AcadDwgReader.Read(dlg.FileName, EntityCap);
            // The path is recorded only after the model loads, so a failed open keeps the previous
            // file name.
            _view.LoadModel(model);
            _filePath = dlg.FileName;
            AfterLoad();
            // Notes collected while importing are shown only after the drawing is on screen.
            if (model.ImportNotes.Count > 0) Info(string.Join("\n", model.ImportNotes), "Import notes");
        }
        catch (DrawingTooLargeException ex) { MessageBox.Show(this, ex.Message, "Drawing too large", MessageBoxButton.OK, MessageBoxImage.Warning); }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "Open failed", MessageBoxButton.OK, MessageBoxImage.Warning); }
    }

    /// <summary>
    /// Brings title, layer list and surfaces in line with the newly loaded or cleared model.
    /// </summary>
    private void AfterLoad()
    {
        UpdateTitle();
        RefreshLayers();
        RefreshSurfaces();
    }

    /// <summary>Saves as DXF or DWG by the file's extension; asks for a file when there is none or on Save As.</summary>
    private bool Save(bool saveAs)
    {
        // Save uses the current file unless Save As was chosen or there is no file yet.
        string? path = _filePath;
        if (saveAs || path is null)
        {
            var dlg = new SaveFileDialog
            {
                Filter = "DXF drawing (*.dxf)|*.dxf|DWG drawing (*.dwg)|*.dwg",
                FileName = path is null ? "drawing.dxf" : Path.GetFileName(path),
                FilterIndex = IsDwg(path) ? 2 : 1,
            };
            // A cancelled dialog returns false, which ConfirmDiscard treats as "keep the drawing".
            if (dlg.ShowDialog(this) != true) return false;
            path = dlg.FileName;
        }
        try
        {
            var model = _view.ModelToSave();   // dimensions as their lines and text
            // The format follows the extension of the final path, whichever filter was shown.
            if (IsDwg(path)) DwgSaver.Save(model, path);
            else DxfWriter.Save(model, path);
            // The saved state, file path and title change only after the writer returns, so a
            // failed save leaves the drawing marked as edited.
            _view.MarkSaved();
            _filePath = path;
            UpdateTitle();
            return true;
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, ex.Message, "Save failed", MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }
    }

    /// <summary>
    /// Path.GetExtension returns null for a null path, so a drawing with no file counts as DXF
    /// here.
    /// </summary>
    private static bool IsDwg(string? path) => string.Equals(Path.GetExtension(path), ".dwg", StringComparison.OrdinalIgnoreCase);

    /// <summary>The plot dialog with the last settings; a window pick reopens it with the picked area.</summary>
    private void Print()
    {
        // The dialog is modal; its settings are taken whether the user prints, closes or asks to
        // pick.
        var dlg = new PlotDialog(this, _view, _plotSettings);
        dlg.ShowDialog();
        // The snapshot is kept in _plotSettings and also held in settings, so the pick callback
        // below changes the object the next dialog will read.
        var settings = _plotSettings = dlg.Snapshot();
        // Without a pick request the plot flow ends here.
        if (!dlg.WantPick) return;
        // The drawing tab must be visible for the user to pick the area on the view.
        _tabs.SelectedItem = _drawingTab;
        _view.StartPlotWindow(w =>
        {
            settings.HasWindow = true;
            settings.WinMinX = w.minX; settings.WinMinY = w.minY; settings.WinMaxX = w.maxX; settings.WinMaxY = w.maxY;
            // The picked corners are stored, the window flag is set and the area choice is set to
            // index 1 before the dialog reopens.
            settings.AreaIndex = 1;
            Dispatcher.BeginInvoke(new Action(Print));         // after the click that finished the pick
        });
    }
}
