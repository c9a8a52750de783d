/*
 * Maps world to screen and paints the drawing. W2S/S2W give the plan transform about (_cx,_cy) at
 * _scale px per metre, while 3D views project through the screen-right/up basis _vr/_vu in
 * Project. RenderContent paints into _content through DrawScene, which draws the background, the
 * surfaces and each visible entity via DrawEntity and DrawPoly. Pan and Orbit change the shared
 * view state that every later projection reads. PlotBitmap and PlotBitmap3D work out a fitting
 * centre and scale and pass them to PlotRender, which swaps in a temporary view, renders
 * off-screen at _plotSize and restores the on-screen view.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BelvoVex.Core.Io;
using DrawingImage = BelvoVex.Core.Io.DrawingImage;

namespace BelvoVex.App.Controls;

public sealed partial class DxfView
{
    // ---------------- view transform ----------------
    /// <summary>Target size while a plot bitmap is rendered; null = the control itself.</summary>
    private Size? _plotSize;
    /// <summary>
    /// While _plotSize is set, every transform uses the bitmap's size instead of the control's.
    /// </summary>
    private double VW => _plotSize?.Width ?? ActualWidth;
    private double VH => _plotSize?.Height ?? ActualHeight;

    /// <summary>Decoded raster images by file path (null = could not be read).</summary>
    private readonly Dictionary<string, BitmapSource?> _imageCache = new();

    private Point W2S(Point w) => W2S(w.X, w.Y);
    /// <summary>
    /// The view centre maps to (_cx,_cy), and Y flips because screen Y grows downward. Example:
    /// view 800×600, scale 10 and centre (100,50) put world (101,50) at (410,300).
    /// </summary>
    private Point W2S(double x, double y) => new((x - _cx) * _scale + VW / 2, VH / 2 - (y - _cy) * _scale);
    /// <summary>
    /// This is the exact inverse of W2S.
    /// </summary>
    private Point S2W(Point s) => new((s.X - VW / 2) / _scale + _cx, _cy - (s.Y - VH / 2) / _scale);
    private static Point P(Vertex v) => new(v.X, v.Y);

    /// <summary>A world point on the 3D view's screen plane: along screen-right and screen-up from the view centre.</summary>
    private (double X, double Y) ViewXY(Vertex v)
    {
        // Dotting the offset from the view centre with the right and up vectors gives an
        // orthographic projection, with depth dropped.
        double dx = v.X - _cx, dy = v.Y - _cy, dz = v.Z - _cz;
        return (dx * _vr[0] + dy * _vr[1] + dz * _vr[2], dx * _vu[0] + dy * _vu[1] + dz * _vu[2]);
    }

    /// <summary>World → screen in the current view (the inverse of Pick3DWorld); plan view: W2S.</summary>
    private Point Project(Vertex v)
    {
        // The plan view ignores Z.
        if (_isTop) return W2S(v.X, v.Y);
        var (sx, sy) = ViewXY(v);
        return new(VW / 2 + sx * _scale, VH / 2 - sy * _scale);
    }

    /// <summary>The entity's linework as 3D polylines (circles, arcs, dimensions and images at their points' level).</summary>
    private IEnumerable<Vertex[]> Polys3D(DrawingEntity e)
    {
        switch (e)
        {
            case DrawingLine l: return new[] { new[] { l.Start, l.End } };
            case DrawingPolyline pl:
                // A polyline with fewer than two vertices draws nothing. A closed one repeats its
                // first vertex.
                if (pl.Vertices.Count < 2) return Array.Empty<Vertex[]>();
                var v = pl.Vertices.ToList();
                if (pl.Closed && v.Count > 2) v.Add(v[0]);
                return new[] { v.ToArray() };
        }
        // Flat objects are lifted to the level of their reference point. Any other kind sits at 0.
        double z = e switch
        {
            DrawingCircle c => c.Center.Z, DrawingArc a => a.Center.Z,
            DrawingDimension d => d.P1.Z, DrawingImage im => im.Position.Z, _ => 0,
        };
        return PolysOf(e).Select(p => p.Select(q => new Vertex(q.X, q.Y, z)).ToArray());
    }

    /// <summary>Every 3D point of an entity (its linework, or its position).</summary>
    private IEnumerable<Vertex> Verts3D(DrawingEntity e) => e switch
    {
        DrawingPoint p => new[] { p.Position },
        DrawingText t => new[] { t.Position },
        _ => Polys3D(e).SelectMany(a => a),
    };

    /// <summary>Pans by a screen offset in pixels.</summary>
    private void Pan(double dx, double dy)
    {
        // Dragging right moves the centre left. Screen Y is down, so dy adds to _cy. Example: at
        // 10 px/m, a 50 px drag right lowers _cx by 5.
        if (_isTop) { _cx -= dx / _scale; _cy += dy / _scale; return; }
        // In 3D the centre moves along the screen-right and screen-up vectors, so the view slides
        // in its own plane.
        double a = -dx / _scale, b = dy / _scale;
        _cx += _vr[0] * a + _vu[0] * b; _cy += _vr[1] * a + _vu[1] * b; _cz += _vr[2] * a + _vu[2] * b;
    }

    /// <summary>Free view: turn (drag across) and tilt (drag up/down) around the view centre.</summary>
    private void Orbit(double dx, double dy)
    {
        // Each pixel turns 0.01 rad. Pitch is clamped to ±90° so the view cannot flip over the
        // top.
        _yaw -= dx * 0.01;
        _pitch = Math.Clamp(_pitch + dy * 0.01, -Math.PI / 2, Math.PI / 2);
        RecomputeFreeBasis();
    }

    /// <summary>Screen right / up of the free view from its angles, world Z up.</summary>
    private void RecomputeFreeBasis()
    {
        double cy = Math.Cos(_yaw), sy = Math.Sin(_yaw), cp = Math.Cos(_pitch), sp = Math.Sin(_pitch);
        // Right stays horizontal. Up is world Z at pitch 0 and tips to horizontal at ±90°.
        _vr = new[] { -sy, cy, 0 };
        _vu = new[] { -sp * cy, -sp * sy, cp };
    }

    /// <summary>Middle of the drawing's level range (0 when empty).</summary>
    private double MidZ()
    {
        double lo = double.MaxValue, hi = double.MinValue;
        foreach (var e in _model.AllEntities())
            foreach (var v in Verts3D(e)) { lo = Math.Min(lo, v.Z); hi = Math.Max(hi, v.Z); }
        // No vertices leave lo above hi, which gives 0.
        return lo > hi ? 0 : (lo + hi) / 2;
    }

    /// <summary>True in a 3D view (the plot can print it as it is seen).</summary>
    public bool IsOrbitView => !_isTop;

    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
        base.OnRenderSizeChanged(sizeInfo);
        // The first sizing fits the drawing. Later sizes only redraw.
        if (!_fitted) ZoomToFit();
        else { RenderContent(); RenderOverlay(); }
    }

    // ---------------- drawing ----------------
    private void RenderContent()
    {
        using var dc = _content.RenderOpen();
        DrawScene(dc, VisualTreeHelper.GetDpi(this).PixelsPerDip);
    }

    /// <summary>Background, surfaces and every visible entity (linework only during fast navigation).</summary>
    private void DrawScene(DrawingContext dc, double dip)
    {
        dc.DrawRectangle(Bg, null, new Rect(0, 0, VW, VH));
        // Surfaces are drawn first so entities appear on top. They are skipped during fast
        // navigation.
        if (!_fastNav) DrawSurfaces(dc);
        foreach (var e in _model.AllEntities())
        {
            // During fast navigation only lines, polylines, circles and arcs are drawn, and hidden
            // objects are always skipped.
            if (Hidden(e) || _fastNav && e is not (DrawingLine or DrawingPolyline or DrawingCircle or DrawingArc)) continue;
            DrawEntity(dc, e, PenForEntity(e), null, dip);
        }
    }

    private void DrawSurfaces(DrawingContext dc)
    {
        foreach (var s in _surfaces)
        {
            if (!s.Visible || s.Tin is not { } tin) continue;
            // The TIN points are projected once. Each triangle's indices then form one closed,
            // filled figure.
            var sp = tin.Points.Select(Project).ToArray();
            var g = new StreamGeometry();
            using (var c = g.Open())
                foreach (var (a, b, t) in tin.Triangles)
                {
                    c.BeginFigure(sp[a], true, true);
                    c.PolyLineTo(new[] { sp[b], sp[t] }, true, false);
                }
            g.Freeze();
            Brush? fill = s.Display switch
            {
                SurfaceDisplay.Solid => SurfaceBrush(s.Color),
                SurfaceDisplay.Transparent => SurfaceBrush(s.Color & 0x00FFFFFFu | 0x50000000u),
                _ => null,
            };
            dc.DrawGeometry(fill, SurfacePen(s.Color), g);
        }
    }

    /// <summary>Draws one entity. <paramref name="xf"/> is a world → world transform (ghost previews) applied
    /// before W2S; without it a 3D view draws the entity projected.</summary>
    private void DrawEntity(DrawingContext dc, DrawingEntity e, Pen pen, Func<Point, Point>? xf, double dip)
    {
        // With a preview transform the entity is drawn in plan even in a 3D view.
        bool in3D = !_isTop && xf == null;
        Point S(Point w) => W2S(xf == null ? w : xf(w));
        Point At(Vertex v) => in3D ? Project(v) : S(P(v));
        switch (e)
        {
            case DrawingPoint p:
                DrawPointMarker(dc, At(p.Position), _sel.Contains(e));
                return;
            case DrawingText t:
                DrawWorldText(dc, t.Value, At(t.Position), t.Height, pen.Brush, t.Bold, t.Italic, false, dip);
                return;
            case DrawingDimension d:
                // The dimension text is drawn centred, then the break draws the dimension's
                // linework.
                DimGeometry(d, out var tp, out var text);
                DrawWorldText(dc, text, At(new Vertex(tp.X, tp.Y, d.P1.Z)), d.TextHeight, pen.Brush, false, false, true, dip);
                break;
            // Pictures are drawn only in plan without a preview transform. An unreadable file
            // falls through to its outline. The rectangle runs from the top-left (Y + height)
            // because screen Y is flipped.
            case DrawingImage im when !in3D && xf == null && Bitmap(im.Path) is { } bmp:
                dc.DrawImage(bmp, new Rect(S(new Point(im.Position.X, im.Position.Y + im.Height)),
                                           S(new Point(im.Position.X + im.Width, im.Position.Y))));
                // A selected picture also gets its outline drawn below.
                if (!_sel.Contains(e)) return;                       // the frame shows only when selected
                break;
        }
        if (in3D) foreach (var poly in Polys3D(e)) DrawPoly(dc, pen, poly.Select(Project).ToArray());
        else foreach (var poly in PolysOf(e)) DrawPoly(dc, pen, poly.Select(S).ToArray());
    }

    private static void DrawPoly(DrawingContext dc, Pen pen, Point[] a)
    {
        if (a.Length < 2) return;
        // A single segment uses DrawLine. Longer chains become one frozen geometry.
        if (a.Length == 2) { dc.DrawLine(pen, a[0], a[1]); return; }
        var g = new StreamGeometry();
        using (var c = g.Open())
        {
            c.BeginFigure(a[0], false, false);
            c.PolyLineTo(new ArraySegment<Point>(a, 1, a.Length - 1), true, false);
        }
        g.Freeze();
        dc.DrawGeometry(null, pen, g);
    }

    /// <summary>Text at its world cap height: baseline at <paramref name="at"/>, or centred on it.</summary>
    private void DrawWorldText(DrawingContext dc, string s, Point at, double height, Brush brush,
                               bool bold, bool italic, bool centred, double dip)
    {
        // The em size is the world height in pixels divided by 0.7. Example: 0.35 m at 20 px/m
        // gives a 7 px height and a 10 px em. Text under 1 px tall is skipped.
        double em = height * _scale / 0.7;
        if (string.IsNullOrEmpty(s) || height * _scale < 1 || em > 35000) return;   // unreadable, or past WPF's em limit
        var face = new Typeface(_face.FontFamily, italic ? FontStyles.Italic : FontStyles.Normal,
            bold ? FontWeights.Bold : FontWeights.Normal, FontStretches.Normal);
        var ft = new FormattedText(s, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, face, em, brush, dip);
        // Subtracting Baseline puts the baseline on the point. Centred text subtracts half its
        // size instead.
        dc.DrawText(ft, centred ? new Point(at.X - ft.Width / 2, at.Y - ft.Height / 2) : new Point(at.X, at.Y - ft.Baseline));
    }

    private BitmapSource? Bitmap(string path)
    {
        // The cache also holds failed reads as null, so a bad path is not read again.
        if (_imageCache.TryGetValue(path, out var b)) return b;
        try
        {
            var bi = new BitmapImage();
            bi.BeginInit();
            // OnLoad reads the file during EndInit, and Freeze lets the image be shared.
            bi.CacheOption = BitmapCacheOption.OnLoad;
            bi.UriSource = new Uri(System.IO.Path.GetFullPath(path));
            bi.EndInit();
            bi.Freeze();
            b = bi;
        }
        catch (Exception) { b = null; }
        return _imageCache[path] = b;
    }

    // ---------------- prompt, status, menu, keys ----------------
    private void Prompt(string text) => PromptChanged?.Invoke(text);

    private void Status()
    {
        StatusChanged?.Invoke($"Selected: {SelectionTypeName}  ·  Command: {(_cmd.Length > 0 ? _cmd : "none")}  ·  Layer: {DrawLayer}"
                              + (_ortho ? "  ·  ORTHO" : ""));
        // The level is given only while a snap is active.
        CoordinatesChanged?.Invoke(_mouseWorld.X, _mouseWorld.Y, _hasSnap ? _snap.Z : null);
    }

    private static class HandCursors
    {
        public static Cursor Open => Cursors.Hand;
        public static Cursor Grab => Cursors.SizeAll;
    }

    /// <summary>The middle-click menu: views, zoom, pan, hide/isolate, properties, print.</summary>
    private void ShowViewMenu()
    {
        var menu = new ContextMenu { PlacementTarget = this, Placement = PlacementMode.MousePoint };
        void Add(string header, Action act)
        {
            // Each header passes through Localization.Tr.
            var item = new MenuItem { Header = Localization.Tr(header) };
            item.Click += (_, _) => act();
            menu.Items.Add(item);
        }
        foreach (var (header, view) in new[] { ("Above (plan)", "ABOVE"), ("Below", "BELOW"), ("Front", "FRONT"),
                     ("Back", "BACK"), ("Left", "LEFT"), ("Right", "RIGHT"), ("Free orbit", "FREE") })
            Add(header, () => SetView(view));
        menu.Items.Add(new Separator());
        Add("Zoom fit", ZoomToFit);
        Add("Zoom window", () => { _zoomWinMode = true; Prompt("Zoom window — drag a box to zoom to."); });
        Add("Pan mode", () => SetPanMode(true));
        menu.Items.Add(new Separator());
        Add("Hide selected", HideSelected);
        Add("Isolate selected", IsolateSelected);
        // "End isolation" appears only when something is hidden.
        if (HasHiddenObjects) Add("End isolation", EndIsolation);
        menu.Items.Add(new Separator());
        Add("Properties", () => PropertiesRequested?.Invoke());
        Add("Print…", () => PrintRequested?.Invoke());
        menu.IsOpen = true;
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        switch (e.Key)
        {
            case Key.Escape: CancelCommand(); break;
            case Key.Enter: FeedEnter(); break;
            case Key.F8: Ortho = !Ortho; Status(); break;
            // Other keys are left unhandled for other handlers.
            default: return;
        }
        e.Handled = true;
    }

    // ---------------- plot bitmaps ----------------
    /// <summary>The world window on white, fitted (no stretch) inside the frame above the bottom zone,
    /// at the same pixels per metre as PlotDialog's scale bar.</summary>
    public RenderTargetBitmap PlotBitmap(int pxW, int pxH, double minX, double minY, double maxX, double maxY, double frame, double bottomZone)
    {
        // s is px per metre, the smaller of the two fits inside the frame with the bottom zone
        // kept free. Example: 1000×800 px, frame 50, zone 100 and a 90×50 m window give min(10,
        // 12) = 10. Lowering the world centre by bottomZone/(2s) lifts the drawing clear of the
        // zone.
        double s = Math.Min((pxW - 2 * frame) / Math.Max(maxX - minX, 1e-6), (pxH - 2 * frame - bottomZone) / Math.Max(maxY - minY, 1e-6));
        return PlotRender(pxW, pxH, (minX + maxX) / 2, (minY + maxY) / 2 - bottomZone / (2 * s), _cz, s, true);
    }

    /// <summary>The current 3D view on white, fitted to the drawing's projected extent.</summary>
    public RenderTargetBitmap PlotBitmap3D(int pxW, int pxH, double frame, double bottomZone)
    {
        // The extent covers the visible entities and visible surfaces in view-plane coordinates.
        // An empty drawing gives a zero box.
        double x0 = double.MaxValue, x1 = double.MinValue, y0 = double.MaxValue, y1 = double.MinValue;
        void Acc(Vertex v)
        {
            var (x, y) = ViewXY(v);
            x0 = Math.Min(x0, x); x1 = Math.Max(x1, x); y0 = Math.Min(y0, y); y1 = Math.Max(y1, y);
        }
        foreach (var e in _model.AllEntities()) if (!Hidden(e)) foreach (var v in Verts3D(e)) Acc(v);
        foreach (var sf in _surfaces) if (sf.Visible && sf.Tin != null) foreach (var v in sf.Tin.Points) Acc(v);
        if (x0 > x1) x0 = x1 = y0 = y1 = 0;
        double s = Math.Min((pxW - 2 * frame) / Math.Max(x1 - x0, 1e-6), (pxH - 2 * frame - bottomZone) / Math.Max(y1 - y0, 1e-6));
        double mx = (x0 + x1) / 2, my = (y0 + y1) / 2 - bottomZone / (2 * s);
        // The fitted centre (mx,my) goes back to world along the right and up vectors. _isTop is
        // passed so a plan view stays a plan view.
        return PlotRender(pxW, pxH, _cx + _vr[0] * mx + _vu[0] * my, _cy + _vr[1] * mx + _vu[1] * my,
                          _cz + _vr[2] * mx + _vu[2] * my, s, _isTop);
    }

    /// <summary>Renders the drawing with a temporary view (centre, scale, size, white ground, no selection)
    /// into a frozen bitmap; the on-screen view is restored afterwards.</summary>
    private RenderTargetBitmap PlotRender(int pxW, int pxH, double cx, double cy, double cz, double scale, bool top)
    {
        // _plotSize is not in this tuple, so it is cleared on its own. The selection is emptied so
        // highlights do not print.
        var saved = (_cx, _cy, _cz, _scale, _isTop, _vr, _vu, _dark, Bg, _fastNav);
        var sel = _sel.ToList();
        var bmp = new RenderTargetBitmap(pxW, pxH, 96, 96, PixelFormats.Pbgra32);
        try
        {
            (_cx, _cy, _cz, _scale, _isTop, _plotSize) = (cx, cy, cz, scale, top, new Size(pxW, pxH));
            // A plan render uses world X and Y as the screen right and up axes.
            if (top) { _vr = new[] { 1.0, 0, 0 }; _vu = new[] { 0.0, 1, 0 }; }
            _dark = false; Bg = Brushes.White; _fastNav = false; _sel.Clear();
            // The pens are rebuilt after the swap and again after the restore, so each set matches
            // the view state it is drawn with.
            _colorPens.Clear(); BuildLayerPens();
            var visual = new DrawingVisual();
            // The bitmap is at 96 DPI, so one pixel per DIP is passed.
            using (var dc = visual.RenderOpen()) DrawScene(dc, 1);
            bmp.Render(visual);
        }
        finally
        {
            (_cx, _cy, _cz, _scale, _isTop, _vr, _vu, _dark, Bg, _fastNav) = saved;
            _plotSize = null;
            _sel.AddRange(sel);
            _colorPens.Clear(); BuildLayerPens();
        }
        // Freezing makes the bitmap read-only and lets it be used across threads.
        bmp.Freeze();
        return bmp;
    }
}
