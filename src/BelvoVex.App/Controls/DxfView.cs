using System.Collections.Generic;
using System.Linq;
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls;
using BelvoVex.Core;
using BelvoVex.Core.Io;
using DrawingImage = BelvoVex.Core.Io.DrawingImage;

namespace BelvoVex.App.Controls;

/// <summary>
/// A built-in CAD-style drawing editor: a custom FrameworkElement hosting DrawingVisuals for performance,
/// with per-layer and per-object visibility, a selection, and a command prompt.
/// </summary>
public sealed partial class DxfView : FrameworkElement
{
    private readonly VisualCollection _visuals;
    private bool _ortho;
    private double _cx;
    private double _cy;
    private double _cz;
    private bool _fitted;
    private bool _fastNav;
    /// <summary>
    /// Set on load above 50,000 entities; it switches navigation to the deferred redraw of
    /// BeginFastNav.
    /// </summary>
    private bool _bigDrawing;
    private System.Windows.Threading.DispatcherTimer? _navTimer;
    private bool _freeSpin;
    private bool _view3dDrag;
    private bool _panMode;
    private bool _v3dMoved;
    private Point _v3dDownPos;
    private bool _panning;
    private bool _leftDown;
    private bool _draggedPan;
    private bool _zoomWinMode;
    private Point _lastMouse;
    private Point _leftDownPos;
    private Point _mouseWorld;
    private bool _hasSnap;
    private Snap _snap;
    private bool _gripDrag;
    private DrawingEntity? _gripEntity;
    private DrawingEntity? _gripSnapshot;
    private int _gripIndex;
    private int _step;
    private Point _prev;
    private Point _basePt;
    private Point _textPt;
    private double? _prevZ;
    private double? _baseZ;
    private bool _collectingSel;
    private bool _awaitText;
    private (Point World, double? Z)? _identified;
    private int _pointCounter;
    private readonly History _undo;
    private bool _awaitDist;
    private bool _awaitScale;
    private bool _awaitCount;
    private double _offsetDist;
    private DrawingLine? _extendLine;
    private DrawingLine? _filletLine1;
    private DrawingLine? _filletLine2;
    private bool _awaitFilletR;
    private int _extendEnd;
    private Vertex _surfEditA;
    /// <summary>
    /// Static, like the clipboard it belongs to, so it is shared by every view.
    /// </summary>
    private static Point _clipBase;
    private string? _pendingImage;
    private Action<(double minX, double minY, double maxX, double maxY)>? _plotWindowCb;
    private int _hatchStyle;
    private const string HatchLayer = "HATCH";

    // Drawing, selection and visibility.
    private DrawingModel _model = NewModel();
    private readonly List<DrawingEntity> _sel = new();
    /// <summary>
    /// Layer names match case-insensitively, here and in the pen and colour maps.
    /// </summary>
    private readonly HashSet<string> _hidden = new(StringComparer.OrdinalIgnoreCase);
    private readonly HashSet<DrawingEntity> _hiddenEntities = new();
    /// <summary>
    /// Keyed by entity reference; a null value is cached too. FlagEdited empties it.
    /// </summary>
    private readonly Dictionary<DrawingEntity, (double, double, double, double)?> _boundsCache = new();

    // Active command: name, picked points and their levels, snap candidates.
    private string _cmd = "";
    private readonly List<Point> _pts = new();
    private readonly List<double?> _ptsZ = new();
    private List<(double, double, double, double, double, double)> _segs = new();
    private List<Snap> _snaps = new();
    private SnapMode _snapModes = SnapMode.Default;

    // View: world units to DIPs, plan or 3D basis (screen right / up as world vectors).
    private double _scale = 1.0;
    private bool _isTop = true;
    private string _viewName = "ABOVE";
    /// <summary>
    /// Plan view: screen right is world +X and screen up is world +Y.
    /// </summary>
    private double[] _vr = { 1.0, 0, 0 };
    private double[] _vu = { 0.0, 1, 0 };
    /// <summary>
    /// Starting orbit of -45° yaw and 36° pitch.
    /// </summary>
    private double _yaw = -Math.PI / 4, _pitch = Math.PI / 5;   // free (orbit) view angles
    private readonly DrawingVisual _content = new();
    private readonly DrawingVisual _overlay = new();

    // Colours and styles.
    private bool _dark = true;
    private Brush Bg = Brushes.Black;
    private Brush _labelBrush = Brushes.White;
    private readonly Typeface _face = new("Segoe UI");
    private readonly Dictionary<string, Pen> _layerPens = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, uint?> _layerColors = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, uint> _effLayerColor = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<uint, Pen> _colorPens = new();
    private PtStyle _ptStyle = PtStyle.Cross;
    private double _ptSize = 0.006;
    private bool _ptScreen = true;
    private double _dimTextH = 2.0;
    private int _dimDecimals = 3;

    /// <summary>Height given to new texts.</summary>
    public double TextHeight { get; set; } = 2.5;

    // Surfaces and hatches.
    private readonly List<SurfSlot> _surfaces = new();
    private int _curSurf = -1;
    private readonly List<HatchRec> _hatches = new();
    private double _hatchSpacing = 1.0;
    private readonly Dictionary<uint, Brush> _surfBrushCache = new();
    private readonly Dictionary<uint, Pen> _surfPenCache = new();

    // Pens and brushes of the overlay and the markers.
    private readonly Pen _ghostPen = FrozenDashed(Color.FromRgb(0x4F, 0xC3, 0xF7), 1);
    private readonly Pen _measurePen = Frozen(Color.FromRgb(0xFF, 0xD5, 0x4A), 1.5);
    private readonly Pen _snapPen = Frozen(Color.FromRgb(0x00, 0xE6, 0x76), 1.5);
    private readonly Pen _selPen = Frozen(Color.FromRgb(0x29, 0x79, 0xFF), 2);
    private readonly Pen _pointPen = Frozen(Color.FromRgb(0xFF, 0x8A, 0x65), 1.2);
    private readonly Pen _areaClosePen = FrozenDashed(Color.FromRgb(0xFF, 0xD5, 0x4A), 1);
    private readonly Pen _winPen = FrozenDashed(Color.FromRgb(0x29, 0x79, 0xFF), 1);
    private readonly Brush _areaFill = Freeze(new SolidColorBrush(Color.FromArgb(0x40, 0xFF, 0xD5, 0x4A)));
    private readonly Brush _winFill = Freeze(new SolidColorBrush(Color.FromArgb(0x30, 0x29, 0x79, 0xFF)));
    private readonly Brush _gripFill = Freeze(new SolidColorBrush(Color.FromRgb(0x29, 0x79, 0xFF)));
    private readonly Brush _selHighlight = Freeze(new SolidColorBrush(Color.FromArgb(0x50, 0x29, 0x79, 0xFF)));
    private readonly Brush _ptFill = Freeze(new SolidColorBrush(Color.FromRgb(0xFF, 0x8A, 0x65)));

    public DxfView()
    {
        // Children draw in collection order, so the overlay sits above the content.
        _visuals = new VisualCollection(this) { _content, _overlay };
        _undo = new History(CaptureState, RestoreState, FlagEdited);
        Focusable = true;
        ClipToBounds = true;
        Cursor = System.Windows.Input.Cursors.Cross;
        // Also builds the layer pens, which must exist before anything is rendered.
        SetDarkBackground(true);
        // Lengths are shown in the current units, so a unit change redraws both layers.
        Units.Changed += () => { RenderContent(); RenderOverlay(); };
    }

    /// <summary>
    /// These overrides let WPF find, render and hit-test the DrawingVisual children.
    /// </summary>
    protected override int VisualChildrenCount => _visuals.Count;
    protected override Visual GetVisualChild(int index) => _visuals[index];

    /// <summary>
    /// Every new drawing holds layer "0", the default DrawLayer.
    /// </summary>
    private static DrawingModel NewModel()
    {
        var m = new DrawingModel();
        m.Layers.Add("0");
        return m;
    }

    /// <summary>Shows a drawing: layers and pens, its surfaces, snaps, undo cleared, zoom to fit.</summary>
    public void LoadModel(DrawingModel model)
    {
        // Cancelled before the model is swapped, so no command works on entities of the old
        // drawing.
        CancelInternal(keepCommand: false);
        _model = model;
        // At least one layer is guaranteed so First() below cannot throw.
        if (_model.Layers.Count == 0) _model.Layers.Add("0");
        _sel.Clear(); _hidden.Clear(); _hiddenEntities.Clear(); _boundsCache.Clear(); _hatches.Clear();
        _layerColors.Clear();
        // Only non-null colours are carried into the view map.
        foreach (var kv in model.LayerColors) if (kv.Value is uint c) _layerColors[kv.Key] = c;
        DrawLayer = _model.Layers.Contains("0") ? "0" : _model.Layers.First();
        _bigDrawing = EntityCount > 50_000;
        LoadSurfaces();
        BuildLayerPens();
        BuildSnaps();
        // Cleared after loading so the baseline snapshot is the loaded drawing and undo cannot
        // step back past it.
        _undo.Clear();
        // Loading does not count as an edit.
        EditedSinceSave = false;
        _fitted = false;
        ZoomToFit();
        LayersChanged?.Invoke();
    }

    private void NewDrawing()
    {
        LoadModel(NewModel());
        Prompt("New drawing.");
    }

    /// <summary>After an edit: flag it, rebuild the snaps and redraw.</summary>
    private void NotifyEdited()
    {
        // FlagEdited runs first so the bounds cache is empty before snaps and redraw use it.
        FlagEdited();
        BuildSnaps();
        RenderContent();
        RenderOverlay();
    }

    /// <summary>
    /// Copies everything, so later edits cannot change a stored snapshot.
    /// </summary>
    private object CaptureState() => new StateSnap(CopyModel(_model),
        new HashSet<string>(_hidden, StringComparer.OrdinalIgnoreCase),
        new Dictionary<string, uint?>(_layerColors, StringComparer.OrdinalIgnoreCase), DrawLayer);

    private void RestoreState(object state)
    {
        var s = (StateSnap)state;
        // Copied again because the same snapshot may be restored more than once through redo.
        _model = CopyModel(s.Model);
        _hidden.Clear(); _hidden.UnionWith(s.Hidden);
        _layerColors.Clear();
        foreach (var kv in s.LayerColors) _layerColors[kv.Key] = kv.Value;
        DrawLayer = s.DrawLayer;
        // Selection, hidden entities and bounds refer to entities of the replaced model, so they
        // are dropped.
        _sel.Clear(); _hiddenEntities.Clear(); _boundsCache.Clear();
        // Surfaces follow the live slots, not the snapshot: this rewrites the restored model's
        // surfaces from _surfaces.
        SyncSurfaces();
        BuildLayerPens();
        BuildSnaps();
        RenderContent();
        RenderOverlay();
        LayersChanged?.Invoke();
    }

    /// <summary>A deep copy of a drawing: every entity cloned; layers, layer colours and surfaces kept.</summary>
    private static DrawingModel CopyModel(DrawingModel m)
    {
        var c = new DrawingModel();
        foreach (var e in m.AllEntities()) c.Add(e.Clone());
        c.Layers.UnionWith(m.Layers);
        foreach (var kv in m.LayerColors) c.LayerColors[kv.Key] = kv.Value;
        c.Surfaces.AddRange(m.Surfaces);
        return c;
    }

    // ---------------- layers ----------------
    /// <summary>The layer new objects are drawn on.</summary>
    public string DrawLayer { get; set; } = "0";

    public bool IsLayerVisible(string layer) => !_hidden.Contains(layer);

    /// <summary>Turns a layer on or off (undoable).</summary>
    public void SetLayerVisible(string layer, bool on)
    {
        // Applied before Push, which captures the state after the change.
        if (on) _hidden.Remove(layer); else _hidden.Add(layer);
        _undo.Push();
        RenderContent();
        RenderOverlay();
    }

    public void AddLayer(string layer)
    {
        // Blank names and names already present change nothing and push no undo step.
        if (string.IsNullOrWhiteSpace(layer) || !_model.Layers.Add(layer)) return;
        BuildLayerPens();
        _undo.Push();
        LayersChanged?.Invoke();
    }

    /// <summary>Deletes an empty layer; a layer that holds objects is kept.</summary>
    public bool DeleteLayer(string layer)
    {
        // A layer holding objects is refused; a deleted layer also loses its colour and hidden
        // flag.
        if (_model.LayerHasObjects(layer) || !_model.Layers.Remove(layer)) return false;
        _model.LayerColors.Remove(layer);
        _layerColors.Remove(layer);
        _hidden.Remove(layer);
        // Drawing continues on layer "0" when the active layer is deleted.
        if (string.Equals(DrawLayer, layer, StringComparison.OrdinalIgnoreCase)) DrawLayer = "0";
        BuildLayerPens();
        _undo.Push();
        LayersChanged?.Invoke();
        return true;
    }

    // ---------------- text editor / linework levels (called from the window) ----------------
    /// <summary>The single selected text, for the text editor.</summary>
    public DrawingText? SelectedText => _sel.Count == 1 ? _sel[0] as DrawingText : null;

    /// <summary>Whether the selection holds any text (the text height's "Selected text" scope).</summary>
    public bool SelectionHasText => _sel.OfType<DrawingText>().Any();

    /// <summary>Whether a command takes the typed line as its input (<see cref="FeedCommandText"/>'s rule),
    /// so that a typed NEW is text for it rather than the NEW command.</summary>
    public bool CommandRunning => _awaitText || _cmd.Length > 0 && _cmd != "SELECT";

    /// <summary>Applies the text editor's result to the selected text (undoable).</summary>
    public void EditSelectedText(string value, double height, bool bold, bool italic, uint? color)
    {
        if (SelectedText is not { } t) return;
        t.Value = value; t.Height = height; t.Bold = bold; t.Italic = italic; t.Color = color;
        _undo.Push();
        NotifyEdited();
    }

    /// <summary>Start / end level of a single selected line or polyline, else null.</summary>
    public (double Start, double End)? SelectionLineworkLevels => _sel.Count != 1 ? null : _sel[0] switch
    {
        DrawingLine l => (l.Start.Z, l.End.Z),
        DrawingPolyline { Vertices.Count: >= 2 } pl => (pl.Vertices[0].Z, pl.Vertices[^1].Z),
        _ => null,
    };

    /// <summary>Sets the start and end level of the selected linework; polyline vertices between
    /// take levels interpolated along the plan length (undoable).</summary>
    public void SetSelectedLineworkLevels(double start, double end)
    {
        // Lines take both levels. Polyline levels follow the running plan length: segments of 10
        // and 30 from 100 to 140 put the middle vertex at 100 + 40 × 10 / 40 = 110. If the total
        // length is 0, every vertex gets the start level.
        foreach (var e in _sel)
        {
            if (e is DrawingLine l) { l.Start = l.Start with { Z = start }; l.End = l.End with { Z = end }; }
            if (e is not DrawingPolyline { Vertices.Count: >= 2 } pl) continue;
            var v = pl.Vertices;
            double total = 0, run = 0;
            for (int i = 1; i < v.Count; i++) total += Dist(P(v[i - 1]), P(v[i]));
            for (int i = 0; i < v.Count; i++)
            {
                if (i > 0) run += Dist(P(v[i - 1]), P(v[i]));
                v[i] = v[i] with { Z = total > 0 ? start + (end - start) * run / total : start };
            }
        }
        _undo.Push();
        NotifyEdited();
    }

    /// <summary>True if the layer is turned off (or the entity is hidden by isolation).</summary>
    private bool Hidden(DrawingEntity e) => _hidden.Contains(e.Layer) || _hiddenEntities.Contains(e);

    /// <summary>Hide the current selection (layers untouched).</summary>
    public void HideSelected()
    {
        if (_sel.Count == 0) { Prompt("Select objects first, then Hide."); return; }
        // Hiding is view state: no undo step, and LoadModel and RestoreState clear it.
        foreach (var e in _sel) _hiddenEntities.Add(e);
        _sel.Clear();
        RenderContent();
        RenderOverlay();
        Prompt($"{_hiddenEntities.Count} object(s) hidden. Right-click → End isolation to show all.");
    }

    /// <summary>ISOLATE: hide every object EXCEPT the current selection, leaving the rest untouched.</summary>
    public void IsolateSelected()
    {
        if (_sel.Count == 0) { Prompt("Select the objects to keep, then Isolate."); return; }
        var keep = new HashSet<DrawingEntity>(_sel);
        foreach (var e in _model.AllEntities())
            if (!keep.Contains(e)) _hiddenEntities.Add(e);
        RenderContent();
        RenderOverlay();
        Prompt("Isolated. Right-click → End isolation to show everything again.");
    }

    /// <summary>END ISOLATION: show all isolated objects again.</summary>
    public void EndIsolation()
    {
        if (_hiddenEntities.Count == 0) { Prompt("Nothing is hidden or isolated."); return; }
        _hiddenEntities.Clear();
        RenderContent();
        RenderOverlay();
        Prompt("All objects shown.");
    }

    /// <summary>True if any objects are currently hidden or isolated (so the menu can offer the restore).</summary>
    public bool HasHiddenObjects => _hiddenEntities.Count > 0;

    /// <summary>True when the viewport is currently showing the dark background.</summary>
    public bool DarkBackground => _dark;

    /// <summary>Switch the viewport between dark and white backgrounds.</summary>
    public void SetDarkBackground(bool dark)
    {
        _dark = dark;
        Bg = new SolidColorBrush(dark ? Color.FromRgb(32, 36, 40) : Colors.White);
        _labelBrush = new SolidColorBrush(dark ? Colors.White : Colors.Black);
        _colorPens.Clear();             // Contrast(color) depends on the background — rebuild pens
        BuildLayerPens();
        RenderContent();
        RenderOverlay();
    }

    /// <summary>A colour readable on the current background: near-white lines are shown dark on the
    /// white background, and near-black lines are shown white on the dark background.</summary>
    private uint Contrast(uint argb)
    {
        // Luminance uses the 0.299 / 0.587 / 0.114 luma weights. 0xE6 grey gives 0.90 and turns
        // black on white; 0x20 grey gives 0.125 and turns white on dark. Alpha is always kept.
        byte r = (byte)(argb >> 16), g = (byte)(argb >> 8), b = (byte)argb;
        double lum = (0.299 * r + 0.587 * g + 0.114 * b) / 255.0;
        if (!_dark && lum > 0.8) return argb & 0xFF000000;          // near-white -> black on white
        if (_dark && lum < 0.15) return (argb & 0xFF000000) | 0xFFFFFF; // near-black -> white on dark
        return argb;
    }

    /// <summary>Cached hit-test bounds of an entity (cleared on any edit) — keeps mouse handlers fast on
    /// large drawings. Null is cached too (unbounded entity), so those aren't re-walked either.</summary>
    private (double, double, double, double)? BoundsCached(DrawingEntity e)
    {
        // Null results are stored too, so unbounded entities are not measured again.
        if (!_boundsCache.TryGetValue(e, out var b)) { b = EntityBounds(e); _boundsCache[e] = b; }
        return b;
    }

    /// <summary>Start fast navigation on a big drawing: the full redraw waits until navigation pauses,
    /// so scrolling a very large drawing stays smooth. No-op on regular-size drawings.</summary>
    private void BeginFastNav()
    {
        if (!_bigDrawing) return;
        _fastNav = true;
        if (_navTimer == null)
        {
            // The timer is created once and reused.
            _navTimer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromMilliseconds(130) };
            _navTimer.Tick += (_, _) => { _navTimer.Stop(); if (_fastNav) { _fastNav = false; RenderContent(); RenderOverlay(); } };
        }
        // Restarted on every call, so the full redraw runs 130 ms after the last navigation step.
        _navTimer.Stop(); _navTimer.Start();
    }

    /// <summary>True once the drawing changes; false right after a successful save.</summary>
    public bool EditedSinceSave { get; private set; }
    /// <summary>Mark the current state as saved.</summary>
    public void MarkSaved() => EditedSinceSave = false;
    /// <summary>Mark the drawing edited — for edits done outside the view.</summary>
    public void MarkEdited() => FlagEdited();
    /// <summary>Fires on every committed edit since the last MarkSaved.</summary>
    public event System.Action? EditRegistered;
    private void FlagEdited()
    {
        // Geometry may have changed, so cached bounds are dropped.
        _boundsCache.Clear();
        EditedSinceSave = true; EditRegistered?.Invoke();
    }
    /// <summary>
    /// Walks every entity on each call.
    /// </summary>
    public int EntityCount => _model.AllEntities().Count();

    // ---------------- surfaces (chosen in the combo on the toolbar) ----------------
    private SurfSlot? CurSlot => (_curSurf >= 0 && _curSurf < _surfaces.Count) ? _surfaces[_curSurf] : null;
    /// <summary>Fires when the surfaces list / active surface changes (so the toolbar combo updates).</summary>
    public event System.Action? SurfacesChanged;

    // ---------------- POINT STYLE (settable per surface from the toolbar combo) ----------------
    public double PointElevation { get; set; } = 0;

    public PtStyle PointStyleValue => _ptStyle;
    public double PointSizeValue => _ptSize;
    public bool PointScreenRelativeValue => _ptScreen;

    public void SetPointStyle(PtStyle style, double size, bool screenRelative)
    {
        // A non-positive size keeps the previous one.
        _ptStyle = style; _ptSize = size > 0 ? size : _ptSize; _ptScreen = screenRelative;
        RenderContent();
    }

    // ---------------- DIMENSION STYLE (settable from the toolbar Dim combo, per drawing) ----------------
    private double _dimArrow = 1.5;

    public double DimTextHeight => _dimTextH;
    public double DimArrowSize => _dimArrow;
    public int DimDecimals => _dimDecimals;

    /// <summary>Apply a dimension style. <paramref name="applyExisting"/> re-styles every dimension in
    /// the current drawing; either way it becomes the default for dimensions added afterwards.</summary>
    public void SetDimStyle(double textH, double arrow, int decimals, bool applyExisting)
    {
        // Non-positive text height and negative arrow size keep the old values (an arrow of 0 is
        // allowed); decimals are clamped to 0–6, so 9 becomes 6.
        _dimTextH = textH > 0 ? textH : _dimTextH;
        _dimArrow = arrow >= 0 ? arrow : _dimArrow;
        _dimDecimals = Math.Clamp(decimals, 0, 6);
        if (applyExisting)
            foreach (var d in _model.Dimensions)
            {
                d.TextHeight = _dimTextH; d.ArrowSize = _dimArrow; d.Decimals = _dimDecimals;
            }
        // An undo step is pushed only when existing dimensions were restyled, after the change.
        if (applyExisting && _model.Dimensions.Count > 0) _undo.Push();
        RenderContent();
    }
    public DrawingModel? Model => _model;
    /// <summary>Fires when a text label is double-clicked — the host opens the text editor.</summary>
    public event System.Action? TextEditRequested;

    // ---------------- property panel (AutoCAD-style) ----------------
    public string SelectionTypeName => _sel.Count == 0 ? "(nothing)" : _sel.Count == 1 ? TypeName(_sel[0]) : $"{_sel.Count} objects";

    public string SelectionLayer => _sel.Count == 0 ? "" : (_sel.All(e => string.Equals(e.Layer, _sel[0].Layer, StringComparison.OrdinalIgnoreCase)) ? _sel[0].Layer : "(varies)");

    public void SetSelectedLayer(string layer)
    {
        if (_sel.Count == 0 || string.IsNullOrWhiteSpace(layer)) return;
        // A missing target layer is created first, with its pen.
        if (!_model.Layers.Contains(layer)) { _model.Layers.Add(layer); BuildLayerPens(); LayersChanged?.Invoke(); }
        var changed = _sel.Select(e => (e, e.Layer)).ToList();
        foreach (var (e, _) in changed) e.Layer = layer;
        _undo.Push(() => { foreach (var (e, lay) in changed) e.Layer = lay; RenderContent(); });
        RenderContent();
        Prompt($"Moved {changed.Count} object(s) to layer '{layer}'.");
    }

    public bool SelectionHasGeometry => _sel.Any(e => e is DrawingLine or DrawingPoint or DrawingPolyline or DrawingCircle or DrawingArc or DrawingText);

    public double? SelectionElevation
    {
        get
        {
            // Entities without a level are ignored. Null when nothing has a level or levels differ
            // by more than 1e-9.
            double? first = null; bool any = false;
            foreach (var e in _sel)
            {
                var z = RepZ(e);
                if (z == null) continue;
                if (!any) { first = z; any = true; }
                else if (Math.Abs(first!.Value - z.Value) > 1e-9) return null; // mixed
            }
            return first;
        }
    }

    /// <summary>Representative elevation of an entity (first vertex for a polyline).</summary>
    private static double? RepZ(DrawingEntity e) => e switch
    {
        DrawingLine l => l.Start.Z,
        DrawingPoint p => p.Position.Z,
        DrawingPolyline pl => pl.Vertices.Count > 0 ? pl.Vertices[0].Z : null,
        DrawingCircle c => c.Center.Z,
        DrawingArc a => a.Center.Z,
        DrawingText t => t.Position.Z,
        _ => null,
    };

    // ---------------- selected-point info (only when exactly one POINT entity is selected) ----------------
    /// <summary>E (X) and N (Y) of the selected point, or null when the selection isn't a single point.</summary>
    public (double E, double N)? SelectionSinglePointEN =>
        _sel.Count == 1 && _sel[0] is DrawingPoint p ? (p.Position.X, p.Position.Y) : null;

    /// <summary>Number and Code of the selected single point, or null when not exactly one point is selected.</summary>
    public (string Number, string Code)? SelectionSinglePointInfo
    {
        get
        {
            if (_sel.Count != 1 || _sel[0] is not DrawingPoint p) return null;
            var num = p.Number ?? "";
            var code = p.Code ?? "";
            // Nearby text is consulted only when both number and code are blank.
            if (string.IsNullOrWhiteSpace(num) && string.IsNullOrWhiteSpace(code))
            {
                var txt = ExtractNearbyPointText(p);
                if (txt is { } t) { num = t.number; code = t.code; }
            }
            return (num, code);
        }
    }

    /// <summary>Try to find point number/code from nearby text (for points with no embedded data,
    /// e.g. loaded from DWG that already has separate TEXT entities near the symbol).</summary>
    private (string number, string code)? ExtractNearbyPointText(DrawingPoint p)
    {
        double px = p.Position.X, py = p.Position.Y;
        // Collect text entities within a reasonable radius (scale-aware: ~20 screen pixels at current zoom).
        var candidates = new List<(DrawingText txt, double dist)>();
        foreach (var t in _model.Texts)
        {
            if (string.IsNullOrWhiteSpace(t.Value)) continue;
            double dx = t.Position.X - px, dy = t.Position.Y - py;
            var d = Math.Sqrt(dx * dx + dy * dy);
            // Radius is the larger of six text heights and 20 DIP in world units: height 2.5 at
            // scale 2 gives max(15, 10) = 15. The floor on scale avoids dividing by zero.
            var searchR = Math.Max(t.Height * 6, 20 / Math.Max(_scale, 1e-9));
            if (d <= searchR) candidates.Add((t, d));
        }
        if (candidates.Count == 0) return null;

        // Nearest text first, so the closest candidates win.
        candidates.Sort((a, b) => a.dist.CompareTo(b.dist));
        var number = "";
        var code = "";
        foreach (var (t, _) in candidates)
        {
            var raw = t.Value.Replace("\r", "").Trim();
            // Text starting "E " and containing "N " and "H " is taken as a coordinate label and
            // skipped.
            if (raw.StartsWith("E ") && raw.Contains("N ") && raw.Contains("H ")) continue;
            var val = raw.Replace("\n", " ").Trim();
            if (val.Length == 0) continue;

            // Heuristic: a pure number word is likely the point number; contains letters → code/description.
            // Skip if it looks like an elevation (numeric, close to the point's Z).
            bool isNum = System.Text.RegularExpressions.Regex.IsMatch(val, @"^\d{1,6}$");
            // Text within 0.005 of the point's level is taken as an elevation and skipped; a level
            // of 0 is treated as none. This parse uses the current culture.
            if (double.TryParse(val, out var zVal) && Math.Abs(zVal - p.Position.Z) < 0.005 && p.Position.Z != 0) continue;
            bool hasAlpha = System.Text.RegularExpressions.Regex.IsMatch(val, @"[A-Za-z]");

            // The first 1–6 digit text becomes the number, the first text with a letter the code,
            // and failing both, the first other text that differs from the number.
            if (isNum && number.Length == 0) number = val;
            else if (hasAlpha && code.Length == 0) code = val;
            else if (code.Length == 0 && number != val) code = val;

            // Stops once both fields are found.
            if (number.Length > 0 && code.Length > 0) break;
        }

        return number.Length == 0 && code.Length == 0 ? null : (number, code);
    }

    public void SetSelectedPointFields(string number, string code)
    {
        if (_sel.Count != 1 || _sel[0] is not DrawingPoint p) return;
        var oldN = p.Number; var oldC = p.Code;
        // Null input is stored as an empty string.
        p.Number = number ?? ""; p.Code = code ?? "";
        _undo.Push(() => { p.Number = oldN; p.Code = oldC; });
        Prompt($"Point number '{p.Number}', code '{p.Code}' set.");
    }

    /// <summary>Move the selected lone point to a new E (X) / N (Y).</summary>
    public void SetSelectedPointPosition(double e, double n)
    {
        if (_sel.Count != 1 || _sel[0] is not DrawingPoint p) return;
        var old = p.Position;
        // Only E and N change; the level is kept.
        p.Position = new Vertex(e, n, old.Z);
        _undo.Push(() => { p.Position = old; NotifyEdited(); });
        NotifyEdited();
        Prompt($"Point moved to E {e:F3}, N {n:F3}.");
    }

    public void SetSelectedElevation(double z)
    {
        if (_sel.Count == 0) return;
        var snaps = _sel.Select(e => (e, orig: e.Clone())).ToList();
        foreach (var e in _sel)
        {
            SetZ(e, z);
        }
        _undo.Push(() => { foreach (var (e, orig) in snaps) CopyGeom(e, orig); NotifyEdited(); });
        NotifyEdited();
        Prompt($"Elevation set to {z:F3} m on {snaps.Count} object(s).");
    }

    /// <summary>
    /// Circles, arcs and texts change only their centre or position; other entity types are left
    /// unchanged.
    /// </summary>
    private static void SetZ(DrawingEntity e, double z)
    {
        switch (e)
        {
            case DrawingLine l: l.Start = new Vertex(l.Start.X, l.Start.Y, z); l.End = new Vertex(l.End.X, l.End.Y, z); break;
            case DrawingPoint p: p.Position = new Vertex(p.Position.X, p.Position.Y, z); break;
            case DrawingPolyline pl:
                for (int i = 0; i < pl.Vertices.Count; i++) pl.Vertices[i] = new Vertex(pl.Vertices[i].X, pl.Vertices[i].Y, z);
                break;
            case DrawingCircle c: c.Center = new Vertex(c.Center.X, c.Center.Y, z); break;
            case DrawingArc a: a.Center = new Vertex(a.Center.X, a.Center.Y, z); break;
            case DrawingText t: t.Position = new Vertex(t.Position.X, t.Position.Y, z); break;
        }
    }

    /// <summary>
    /// Copies only when both are the same type; a text gets back only its position.
    /// </summary>
    private static void CopyGeom(DrawingEntity target, DrawingEntity src)
    {
        switch (target)
        {
            case DrawingLine l when src is DrawingLine s: l.Start = s.Start; l.End = s.End; break;
            case DrawingPolyline pl when src is DrawingPolyline ps: pl.Vertices.Clear(); pl.Vertices.AddRange(ps.Vertices); break;
            case DrawingPoint p when src is DrawingPoint ps: p.Position = ps.Position; break;
            case DrawingCircle c when src is DrawingCircle cs: c.Center = cs.Center; c.Radius = cs.Radius; break;
            case DrawingArc a when src is DrawingArc asrc: a.Center = asrc.Center; a.Radius = asrc.Radius; a.StartAngleDeg = asrc.StartAngleDeg; a.EndAngleDeg = asrc.EndAngleDeg; break;
            case DrawingText t when src is DrawingText ts: t.Position = ts.Position; break;
        }
    }

    private static string TypeName(DrawingEntity e) => e switch
    {
        DrawingLine => "Line",
        DrawingPolyline => "Polyline",
        DrawingPoint => "Point",
        DrawingCircle => "Circle",
        DrawingArc => "Arc",
        DrawingText => "Text",
        DrawingDimension => "Dimension",
        DrawingImage => "Image",
        _ => "Object"
    };
    /// <summary>Fires when the user picks a screen entity (E, N, elevation-or-null).</summary>
    public event System.Action<double, double, double?>? PointPicked;

    /// <summary>Fires with the current world E/N (and elevation, when known) under the cursor.</summary>
    public event System.Action<double, double, double?>? CoordinatesChanged;

    /// <summary>Fires when status text changes.</summary>
    public event System.Action<string>? StatusChanged;

    /// <summary>Fires when the command prompt text changes.</summary>
    public event System.Action<string>? PromptChanged;

    /// <summary>Fires when the layer list changes (e.g. a new layer created when moving the selection to it).</summary>
    public event System.Action? LayersChanged;

    public event System.Action? ExportPointsRequested;

    public event System.Action? PropertiesRequested;

    public event System.Action? PrintRequested;

    /// <summary>Start the print-window rubber-band pick (PLOT's W option): the next two clicks define
    /// the window (rectangle preview), Esc cancels.</summary>
    public void StartPlotWindow(Action<(double minX, double minY, double maxX, double maxY)> onPicked)
    {
        CancelInternal(restoreLast: false);
        _plotWindowCb = onPicked;
        _cmd = "PLOTWIN"; _step = 0;
        Prompt("PRINT WINDOW — click the first corner of the area to plot.");
    }

    public IEnumerable<(string number, double e, double n, double? z, string code, string layer)> SelectedPoints()
    {
        // A level of exactly 0 is reported as null (no level).
        foreach (var p in _sel.OfType<DrawingPoint>())
            yield return (p.Number, p.Position.X, p.Position.Y, p.Position.Z == 0 ? null : p.Position.Z, p.Code, p.Layer);
    }
}
