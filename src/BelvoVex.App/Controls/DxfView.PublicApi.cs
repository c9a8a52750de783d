/*
 * Implements the drawing panel's public operations: cut/fill volume analysis between two stored
 * surfaces, spot levels, colour and text-height edits, zoom and view switching, and the entry
 * points that start, feed and cancel commands. These methods share one set of command-state
 * fields: `_cmd`, `_step`, the point lists `_pts`/`_ptsZ` and the `_await…` and `_collectingSel`
 * flags. StartCommand sets that state up, FeedCommandText and FeedEnter move it forward, and
 * CancelCommand resets it. Edits first change the entities, then push a closure onto `_undo` that
 * restores the captured old values. After any change to view or content, RenderContent and
 * RenderOverlay are called.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DrawingEntity = BelvoVex.Core.Io.DrawingEntity;
using DrawingLine = BelvoVex.Core.Io.DrawingLine;
using DrawingText = BelvoVex.Core.Io.DrawingText;
using DrawingModel = BelvoVex.Core.Io.DrawingModel;
using Surface = BelvoVex.Core.Io.Surface;
using Vertex = BelvoVex.Core.Io.Vertex;

namespace BelvoVex.App.Controls;

/// <summary>
/// Interactive 2D drawing panel: renders a <see cref="DrawingModel"/> with
/// orthographic projection (pan/zoom), hit-testing for selection, and AutoCAD-style
/// command handling routed through a shared command line.
/// </summary>
public sealed partial class DxfView : FrameworkElement
{
    #region Volume analysis — existing vs proposed

    /// <summary>
    /// Cut/fill analysis of finish (<paramref name="overlayIdx"/>) against existing
    /// ground (<paramref name="baseIdx"/>): a regular XY grid over the existing ground's extent,
    /// dz = finish − ground (+ = fill, − = cut), with totals in cubic metres — and, when
    /// <paramref name="batterRun"/> is positive, cells outside the finish hull are battered
    /// from its boundary to meet the ground.
    /// </summary>
    public VolumeAnalysisResult? AnalyzeVolumes(int baseIdx, int overlayIdx,
        int gridCells = 160, double batterRun = 0.0)
    {
        // Out-of-range indices give null rather than an exception, so the caller must treat null
        // as "cannot analyse".
        if (baseIdx < 0 || baseIdx >= _surfaces.Count ||
            overlayIdx < 0 || overlayIdx >= _surfaces.Count) return null;
        Surface existing = _surfaces[baseIdx].Tin;
        Surface proposed = _surfaces[overlayIdx].Tin;
        if (existing == null || proposed == null) return null;

        // The bounding box starts at the opposite extremes, so the first vertex sets both min and
        // max.
        double minX = double.MaxValue, minY = double.MaxValue;
        double maxX = double.MinValue, maxY = double.MinValue;
        foreach (Vertex v in existing.Points)
        {
            if (v.X < minX) minX = v.X; if (v.Y < minY) minY = v.Y;
            if (v.X > maxX) maxX = v.X; if (v.Y > maxY) maxY = v.Y;
        }
        double width = maxX - minX, height = maxY - minY;
        // A surface with no points leaves the extremes inverted, and a surface lying on one line
        // has zero width or height; both cases return null here, before dividing by width.
        if (width <= 0 || height <= 0) return null;

        // Equal-aspect grid: the X side gets gridCells cells.
        int nx = Math.Max(20, gridCells);
        // ny scales the cell count by aspect ratio so cells come out near square, with at least 20
        // rows. Example: gridCells 160 over a 200 × 100 extent gives nx 160 and ny 80, so dx = dy
        // = 1.25 and each cell is 1.5625 m².
        int ny = Math.Max(20, (int)Math.Round(gridCells * height / width));
        double dx = width / nx, dy = height / ny;
        double cell = dx * dy;

        // Batter zone needs the proposed surface's hull boundary, once.
        var overlayEdges = batterRun > 0 ? proposed.BoundaryEdges() : null;
        // Batter is switched on only when a run was given and the proposed surface actually has
        // boundary edges, so NearestBoundary is never called on an empty list.
        bool batterOn = overlayEdges is { Count: > 0 } && batterRun > 0;

        var dz = new double?[nx, ny];
        var top = new double?[nx, ny];   // finish elevation (incl. batter)
        double cutVol = 0.0, fillVol = 0.0, overlap = 0.0, maxC = 0.0, maxF = 0.0;
        double zMin = double.MaxValue, zMax = double.MinValue;   // finish-surface relief

        for (int ix = 0; ix < nx; ix++)
            for (int iy = 0; iy < ny; iy++)
            {
                // Each cell is sampled once at its centre, and the whole cell takes that single dz
                // (a midpoint rule).
                double x = minX + (ix + 0.5) * dx, y = minY + (iy + 0.5) * dy;
                double? ge = existing.ElevationAt(x, y);
                // Cells that fall outside the existing ground's triangles are left null; they add
                // nothing to any volume or area.
                if (ge == null) { dz[ix, iy] = null; continue; }
                double? pe = proposed.ElevationAt(x, y);
                if (pe == null && batterOn)
                {
                    // Reconciliation: outside the finish hull, batter from the nearest
                    // boundary edge up or down until it meets the ground.
                    var (boundDist, boundZ) = NearestBoundary(overlayEdges!, x, y);
                    const double tol = 1e-9;
                    // batterRun is the horizontal run per unit of rise. Example: boundary at 10,
                    // ground at 12, run 2, distance 3 gives a cut batter at 10 + 3/2 = 11.5, so dz
                    // = −0.5. At distance 5 it would reach 12.5, which is clamped to the ground at
                    // 12.
                    double rising = ge.Value - boundZ;
                    double surfZ;
                    if (rising > 0)
                        surfZ = Math.Min(boundZ + boundDist / batterRun, ge.Value);   // cut batter
                    else if (rising < 0)
                        surfZ = Math.Max(boundZ - boundDist / batterRun, ge.Value);   // fill batter
                    else surfZ = ge.Value;                                            // level with it
                    // Once the batter has met the ground (daylight), the cell is left out just
                    // like cells outside the finish.
                    if (Math.Abs(surfZ - ge.Value) < tol) { dz[ix, iy] = null; continue; }
                    pe = surfZ;
                }
                if (pe == null) { dz[ix, iy] = null; continue; }
                double diff = pe.Value - ge.Value;
                dz[ix, iy] = diff;
                top[ix, iy] = pe;
                if (pe.Value < zMin) zMin = pe.Value;
                if (pe.Value > zMax) zMax = pe.Value;
                // overlap counts only cells that have both a ground level and a finish or batter
                // level, so it is the area over which Cut and Fill were summed.
                overlap += cell;
                if (diff > 0) { fillVol += diff * cell; if (diff > maxF) maxF = diff; }
                else if (diff < 0) { cutVol += -diff * cell; if (-diff > maxC) maxC = -diff; }
            }
        // With no counted cells, zMin still holds MaxValue and zMax holds MinValue; reporting 0..0
        // keeps them out of any later range arithmetic.
        if (zMin > zMax) zMin = zMax = 0;   // no overlap cells at all

        return new VolumeAnalysisResult
        {
            BaseName = _surfaces[baseIdx].Name, OverlayName = _surfaces[overlayIdx].Name,
            Area1 = existing.PlanArea, Area2 = proposed.PlanArea,
            Cut = cutVol, Fill = fillVol, Net = fillVol - cutVol, OverlapArea = overlap,
            Nx = nx, Ny = ny, MinX = minX, MinY = minY, MaxX = maxX, MaxY = maxY,
            MaxCut = maxC, MaxFill = maxF, Dz = dz, Top = top,
            BatterRun = batterOn ? batterRun : 0, MinZ = zMin, MaxZ = zMax,
            BaseEdges = SurfaceBoundary(existing), OverlayEdges = SurfaceBoundary(proposed),
            BaseColor = _surfaces[baseIdx].Color, OverlayColor = _surfaces[overlayIdx].Color,
        };
    }

    /// <summary>Plan distance from (x, y) to the nearest of the given boundary edges,
    /// and that edge's interpolated elevation at the closest point.</summary>
    private static (double dist, double z) NearestBoundary(
        List<(Vertex A, Vertex B)> edges, double x, double y)
    {
        // If no edge is closer, MaxValue and 0 are returned, but AnalyzeVolumes only calls this
        // with a non-empty list.
        double best = double.MaxValue, bestZ = 0;
        foreach (var (a, b) in edges)
        {
            double ex = b.X - a.X, ey = b.Y - a.Y, l2 = ex * ex + ey * ey;
            // t is the projection parameter of the point onto segment AB. A near-zero-length edge
            // uses A itself, which avoids dividing by zero.
            double t = l2 < 1e-12 ? 0 : ((x - a.X) * ex + (y - a.Y) * ey) / l2;
            // Clamping t to 0..1 measures to the nearest point on the segment rather than on its
            // infinite line, so ends of edges behave like corners.
            if (t < 0) t = 0; else if (t > 1) t = 1;
            double px = a.X + t * ex, py = a.Y + t * ey;
            double d = Math.Sqrt((x - px) * (x - px) + (y - py) * (y - py));
            // The elevation is interpolated linearly along the edge at the same t, so the batter
            // starts from the hull's height exactly at the closest point.
            if (d < best) { best = d; bestZ = a.Z + t * (b.Z - a.Z); }
        }
        return (best, bestZ);
    }

    /// <summary>
    /// Returns plan-only (x, y) segments of the triangulation's outline. These are used for
    /// drawing, unlike BoundaryEdges, whose vertices keep Z for the batter.
    /// </summary>
    private static List<(double x1, double y1, double x2, double y2)> SurfaceBoundary(Surface s)
    {
        var edgeCount = new Dictionary<(int, int), int>();
        foreach (var (a, b, c) in s.Triangles)
            foreach (var (p, q) in new[] { (a, b), (b, c), (c, a) })
            {
                // Keys are stored in sorted index order, so an edge shared by two triangles counts
                // twice whatever the winding of each triangle.
                var key = p < q ? (p, q) : (q, p);
                edgeCount[key] = edgeCount.TryGetValue(key, out int k) ? k + 1 : 1;
            }
        var edges = new List<(double, double, double, double)>();
        foreach (var kv in edgeCount)
            if (kv.Value == 1)   // boundary edge of this surface
            {
                // An edge used by exactly one triangle lies on the outer boundary or on the rim of
                // a hole.
                var a = s.Points[kv.Key.Item1]; var b = s.Points[kv.Key.Item2];
                edges.Add((a.X, a.Y, b.X, b.Y));
            }
        return edges;
    }

    #endregion

    #region Spot levels, colour, bulk text

    /// <summary>SPOT: report the surface elevation at every clicked point (Esc stops).</summary>
    public void StartSpotLevel()
    {
        // Spot levels need a current surface; without one, no command state is touched.
        if (CurTin == null) { Prompt("No surface yet — use Survey ▸ Build surface first."); return; }
        CancelInternal(keepCommand: false);
        // SURFLEVEL is set here directly, not through StartCommand, so it never passes through
        // that method's Normalize and switch.
        _cmd = "SURFLEVEL";
        _step = 0;
        _pts.Clear();
        _ptsZ.Clear();
        Prompt("SPOT LEVEL — click on the surface to read its level (Esc to stop).");
    }

    /// <summary>Set the entity colour of everything selected (undoable). null = ByLayer.</summary>
    public void SetSelectedColor(uint? argb)
    {
        if (_sel.Count == 0) { Prompt("Select objects first, then set colour."); return; }
        // The list pairs each selected entity with its colour before the change, so undo restores
        // per-entity colours, ByLayer (null) included, rather than one shared value.
        var before = _sel.Select(e => (e, e.Color)).ToList();
        foreach (var (e, _) in before) e.Color = argb;
        _undo.Push(() =>
        {
            foreach (var (e, c) in before) e.Color = c;
            MarkEdited(); RenderContent();
        });
        MarkEdited();
        RenderContent();
        Prompt($"Colour changed for {before.Count} object(s).");
    }

    /// <summary>Change the height of every selected text (undoable in one step).</summary>
    public void SetSelectedTextHeight(double h)
    {
        var texts = _sel.OfType<DrawingText>().ToList();
        if (texts.Count == 0) return;
        // old is index-aligned with texts, and the undo closure relies on both lists keeping the
        // same order.
        var old = texts.Select(t => t.Height).ToList();
        foreach (var t in texts) t.Height = h;
        _undo.Push(() => { for (int i = 0; i < texts.Count; i++) texts[i].Height = old[i]; NotifyEdited(); });
        NotifyEdited();
        Prompt($"Text height set on {texts.Count} selected object(s).");
    }

    /// <summary>Set every text in the drawing to one height.</summary>
    public void SetAllTextHeight(double h)
    {
        // The texts are snapshotted to a list so the undo closure restores exactly these objects,
        // even if the model's text collection changes later.
        var texts = _model.Texts.ToList();
        if (texts.Count == 0) return;
        var old = texts.Select(t => t.Height).ToList();
        foreach (var t in texts) t.Height = h;
        _undo.Push(() => { for (int i = 0; i < texts.Count; i++) texts[i].Height = old[i]; NotifyEdited(); });
        NotifyEdited();
        Prompt($"Text height set on all {texts.Count} text object(s).");
    }

    #endregion

    #region Public API (called from MainWindow)

    /// <summary>
    /// Fits the whole model's extents into the panel, with about 5% margin on each side.
    /// </summary>
    public void ZoomToFit()
    {
        var ext = _model.Extents();
        // The depth centre is reset even when there is nothing to fit, so other views start from
        // the current mid elevation.
        _cz = MidZ();
        // With no extents, or before layout gives the panel a size, the scale and centre are left
        // unchanged and the panel just redraws.
        if (ext is not { } box || ActualWidth < 2 || ActualHeight < 2)
        {
            RenderContent();
            RenderOverlay();
            return;
        }

        // The 1e-6 floor keeps a single point or a perfectly straight line from dividing by zero.
        double w = Math.Max(box.maxX - box.minX, 1e-6);
        double h = Math.Max(box.maxY - box.minY, 1e-6);
        _cx = (box.minX + box.maxX) / 2;
        _cy = (box.minY + box.maxY) / 2;
        // The smaller of the two axis ratios wins, so both extents fit. Example: a 1000 × 600
        // panel over a 200 × 100 extent gives min(1000/220, 600/110) ≈ 4.55 pixels per unit.
        _scale = Math.Min(ActualWidth / (w * 1.1), ActualHeight / (h * 1.1));
        _fitted = true;
        RenderContent();
        RenderOverlay();
    }

    /// <summary>Zoom/pan so the world rectangle (x0,y0)–(x1,y1) fills the panel;
    /// no-op while the panel has no size yet.</summary>
    public void ZoomToWindow(double x0, double y0, double x1, double y1)
    {
        if (ActualWidth < 2 || ActualHeight < 2) return;
        // Abs lets the two corners come in any order, such as a window dragged right-to-left.
        double w = Math.Max(Math.Abs(x1 - x0), 1e-6);
        double h = Math.Max(Math.Abs(y1 - y0), 1e-6);
        _cx = (x0 + x1) / 2;
        _cy = (y0 + y1) / 2;
        // The 1.02 factor leaves a narrower margin than ZoomToFit's 1.1, so the chosen window
        // fills almost the whole panel.
        _scale = Math.Min(ActualWidth / (w * 1.02), ActualHeight / (h * 1.02));
        _fitted = true;
        RenderContent();
        RenderOverlay();
    }

    /// <summary>Starts a command typed into the shared command line.</summary>
    public void StartCommand(string name)
    {
        var cmd = Normalize(name);
        // An empty normalized name means the input was not recognised, so the raw text is echoed
        // back in the prompt.
        if (cmd.Length == 0) { Prompt("Unknown command: " + name); return; }
        CancelInternal(keepCommand: false);

        // These commands run immediately and return without setting `_cmd`, so no command stays
        // active afterwards.
        switch (cmd)
        {
            case "UNDO": Undo(); return;
            case "ZOOM": ZoomToFit(); Prompt("Command:"); return;
            case "PAN":
                SetPanMode(true);
                return;
            case "ERASE": DoErase(); return;
            case "EXPLODE": DoExplode(); return;
            case "NEW": NewDrawing(); return;
            case "EXPORTPTS": ExportPointsRequested?.Invoke(); Prompt("Command:"); return;
        }

        // Reached by every other normalized name. The per-command point state is reset here so
        // nothing carries over from an earlier command.
        _cmd = cmd;
        _step = 0;
        _pts.Clear();
        _ptsZ.Clear();
        _awaitText = false;

        switch (cmd)
        {
            case "LINE": Prompt("LINE — start point (click, snap, or type E,N):"); break;
            case "POINT": Prompt("POINT — click to place points (Esc to stop)."); break;
            case "CIRCLE": Prompt("CIRCLE — centre:"); break;
            case "RECTANGLE": Prompt("RECTANGLE — base (first) corner point:"); break;
            case "PLINE": Prompt("PLINE — start point:"); break;
            case "ARC": Prompt("ARC — start point:"); break;
            case "TEXT": Prompt("TEXT — insertion point:"); break;
            case "LABELPOINT": Prompt("LABEL POINT — click points to label E/N/H (Esc to stop)."); break;
            case "ID": Prompt("IDENTIFY — click points to read E/N/H (Esc to stop)."); break;
            case "MEASURE": Prompt("MEASURE — click points; Enter/Esc to finish."); break;
            case "AREA":
                // AREA finishes at once when the current selection already gives a polygon;
                // otherwise it waits for corners clicked by the user.
                if (TrySelectionPolygon(out var selPoly))
                {
                    ReportArea(selPoly);
                    CancelInternal(keepCommand: false);
                }
                else Prompt("AREA — click the corners of the boundary; Enter/Esc to finish. (Or select a closed polyline / points first.)");
                break;
            case "SELECT":
                Prompt("SELECT — click to add each object (click again to remove). Esc clears.");
                break;
            case "HATCH":
                StartHatch();
                break;
            case "DIMALIGNED": Prompt("ALIGNED DIM — first point:"); break;
            case "DIMLINEAR": Prompt("LINEAR DIM — first point:"); break;
            case "DIMANGULAR": Prompt("ANGULAR DIM — vertex point:"); break;
            case "DIMRADIUS": Prompt("RADIUS DIM — click on a circle:"); break;
            case "COPYCLIP":
                // Without a selection there is nothing to copy, so the just-set command is
                // cancelled again rather than left waiting.
                if (_sel.Count == 0) { CancelInternal(keepCommand: false); Prompt("Select objects first, then Copy."); break; }
                CopySelectionToClipboard();
                CancelInternal(keepCommand: false);
                break;
            case "COPYBASE":
                if (_sel.Count == 0) { CancelInternal(keepCommand: false); Prompt("Select objects first, then Copy (base point)."); break; }
                Prompt("COPY — base point (click, or type E,N):");
                break;
            case "PASTE":
                if (_clip.Count == 0) { CancelInternal(keepCommand: false); Prompt("Clipboard is empty — use Copy first."); break; }
                Prompt("PASTE — target point (click, or type E,N):");
                break;
            case "MOVE":
            case "COPY":
            case "ROTATE":
                // With no selection, clicks first collect objects (`_collectingSel`) until Enter;
                // with a selection already present, the command goes straight to asking for the
                // base point.
                if (_sel.Count == 0)
                {
                    _collectingSel = true;
                    Prompt(cmd + " — select objects, then Enter.");
                }
                else { _collectingSel = false; Prompt(cmd + " — base point."); }
                break;
            case "OFFSET":
                _awaitDist = false; _step = 0;
                if (_sel.Count == 0) { _collectingSel = true; Prompt("OFFSET — select objects, then Enter."); }
                else { _collectingSel = false; _awaitDist = true; Prompt("OFFSET — offset distance (e.g. 1, 0.5, 250mm):"); }
                break;
            case "EXTEND":
                _awaitDist = false; _step = 0; _extendLine = null;
                if (_sel.Count == 0) { _collectingSel = true; Prompt("EXTEND — select a line, then Enter."); }
                else { _collectingSel = false; Prompt("EXTEND — click near the end you want to extend."); }
                break;
            case "SCALE":
                _awaitScale = false; _step = 0;
                if (_sel.Count == 0) { _collectingSel = true; Prompt("SCALE — select objects, then Enter."); }
                else { _collectingSel = false; Prompt("SCALE — base point (click, or type E,N)."); }
                break;
            case "DIVIDE":
                _awaitCount = false; _step = 0;
                if (_sel.Count == 0) { _collectingSel = true; Prompt("DIVIDE — select one object (line, polyline, arc or circle), then Enter."); }
                else { _collectingSel = false; _awaitCount = true; Prompt("DIVIDE — number of segments (e.g. 4):"); }
                break;
            case "FILLET":
                _filletLine1 = null; _filletLine2 = null; _awaitFilletR = false;
                Prompt("FILLET — click the first line.");
                break;
        }
        // The overlay is redrawn so the new prompt state and any rubber-band start are shown right
        // away.
        RenderOverlay();
    }

    #endregion

    #region Input

    /// <summary>One line typed by the user. While a command is active it feeds the
    /// command cascade (E,N[,H] / polar / @relative / C); otherwise it starts a command.</summary>
    public void FeedCommandText(string raw)
    {
        // Null input is treated as an empty line.
        string s = (raw ?? "").Trim();

        if (_awaitText)                      // the text-entry box is open — the command line is redundant here
        {
            if (s.Length > 0) HandleText(s);
            return;
        }

        // During SELECT the line is still read as a command name, so typing a command ends
        // selection mode and starts that command.
        if (_cmd.Length == 0 || _cmd == "SELECT")
        {
            // No active command: the typed line is a command name.
            if (s.Length == 0) return;
            StartCommand(s);
            return;
        }

        // Bare Enter acts like the Enter key during a command (e.g. finishing a
        // polyline whose vertices were typed as coordinates).
        if (s.Length == 0) { OnEnter(); return; }

        // "C" is checked before point parsing so it closes the polyline instead of being rejected
        // as an unparseable point.
        if (s.Equals("C", StringComparison.OrdinalIgnoreCase) && _cmd == "PLINE")
        {
            CommitPolyline(closed: true);
            return;
        }

        // Distance expected right now (OFFSET / EXTEND).
        if (_awaitDist && _cmd is "OFFSET" or "EXTEND")
        {
            // A bad distance keeps `_awaitDist` set, so the user can simply type again.
            if (ParseDistance(s, out double dist)) { HandleDistance(dist); return; }
            Prompt("Enter a distance like 1, 0.5, 250mm, 1.2cm."); return;
        }

        // Scale factor expected right now (SCALE).
        if (_awaitScale && _cmd == "SCALE")
        {
            // Only a positive factor is accepted; zero or negative input leaves SCALE waiting.
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double f) && f > 0)
            {
                ScaleSelection(f);
                EndCommand();
                return;
            }
            Prompt("Enter a scale factor greater than zero (e.g. 0.001 or 1000)."); return;
        }

        // Segment count expected right now (DIVIDE).
        if (_awaitCount && _cmd == "DIVIDE")
        {
            // At least 2 segments are needed for DIVIDE to place any division point.
            if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int n) && n >= 2)
            {
                DoDivide(n);
                EndCommand();
                return;
            }
            Prompt("Enter a whole number of segments, 2 or more (e.g. 4)."); return;
        }

        // Fillet radius expected right now (FILLET).
        if (_awaitFilletR && _cmd == "FILLET")
        {
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double r) && r >= 0)
            {
                // A radius of 0 is allowed. The fillet runs only if both lines were picked; the
                // command ends either way.
                if (_filletLine1 != null && _filletLine2 != null) DoFillet(_filletLine1, _filletLine2, r);
                EndCommand();
                return;
            }
            Prompt("Enter a radius (0 or more)."); return;
        }

        // RECTANGLE's second corner may be typed as "length,width" (two lengths).
        if (_cmd == "RECTANGLE" && _step == 1)
        {
            // This check comes before TryParsePoint, so at the second corner "10,5" means 10 by 5
            // from the base corner, not a point at E 10, N 5. "10x5" and "10 5" are read the same
            // way.
            var parts = s.Split(new[] { ',', 'x', 'X', ' ' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            if (parts.Length >= 1 && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double len))
            {
                // A single value gives a square. Example: "10" makes a 10 × 10 rectangle whose far
                // corner is at base + (10, 10) metres after unit conversion.
                double wid = parts.Length >= 2 && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double w) ? w : len;
                // Typed lengths are in the drawing's length unit, while model coordinates are in
                // metres.
                double pl = Units.LengthToMetres(len), pw = Units.LengthToMetres(wid);
                // Both lengths are added to the base corner, so the rectangle always extends
                // toward +E and +N.
                CommitRectangle(_basePt, new Point(_basePt.X + pl, _basePt.Y + pw));
                EndCommand();
                return;
            }
        }

        // Rubber-band modifiers (LINE / PLINE): polar "distance<angle"
        // (absolute convention — AutoCAD's default — angle measured from the
        // east, counter-clockwise) or relative "@dx,dy" from the last point.
        if ((_cmd == "LINE" && _step >= 1) || (_cmd == "PLINE" && _pts.Count >= 1))
        {
            // LINE needs a first point already (step ≥ 1) and PLINE at least one vertex; otherwise
            // polar and relative input have no origin.
            Point last = RubberFrom();
            if (TryParsePolar(s, out double dist, out double ang))
            {
                // Example: "10<90" gives r = π/2, so the new point is 10 units due north of the
                // last point.
                double r = ang * Math.PI / 180.0;
                double m = Units.LengthToMetres(dist);   // drawing length unit → metres
                var pt = new Point(last.X + m * Math.Cos(r), last.Y + m * Math.Sin(r));
                // The new point keeps the elevation of the rubber-band origin;
                HandlePoint(pt, RubberFromZ());
                return;
            }
            if (TryParseRelative(s, out double dx, out double dy))
            {
                // … relative "@dx,dy" keeps it too.
                HandlePoint(new Point(last.X + Units.LengthToMetres(dx),         // drawing length unit → metres
                                      last.Y + Units.LengthToMetres(dy)),
                    RubberFromZ());
                return;
            }
        }

        // A bare point: "E,N" planimetric, or "E,N,H" with an explicit elevation
        // (third comma-separated value).
        if (TryParsePoint(s, out var p, out double? pz))
        {
            // pz is null for "E,N", which lets HandlePoint pick the elevation itself.
            HandlePoint(p, pz);
            return;
        }

        // A bare number that matches none of the await states above is passed to HandleValue for
        // the active command.
        if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double v))
        {
            HandleValue(v);
            return;
        }

        Prompt("Didn't understand '" + s + "'.");
    }

    /// <summary>Command-line Enter — finishes point collection and ends SELECT.</summary>
    public void FeedEnter() => OnEnter();

    /// <summary>Cancels the active command (Escape).</summary>
    public void CancelCommand()
    {
        // Computed before anything is cleared, so the prompt reports whether Esc actually
        // discarded something.
        bool wasBusy = _cmd.Length > 0 || _sel.Count > 0 || _identified != null || _gripDrag || _collectingSel;
        // Every flag is then reset explicitly, so no await state or grip drag survives a cancel.
        CancelInternal();
        _cmd = "";
        _step = 0;
        _pts.Clear();
        _ptsZ.Clear();
        _collectingSel = false;
        _awaitText = false;
        _awaitDist = false;
        _awaitScale = false;
        _awaitCount = false;
        _awaitFilletR = false;
        _extendLine = null;
        _gripDrag = false;
        _gripEntity = null;
        _gripSnapshot = null;
        _leftDown = false;
        _draggedPan = false;
        _panMode = false;
        Cursor = Cursors.Cross;
        // Capture is released in case Esc arrives during a drag, otherwise the panel would keep
        // receiving mouse input.
        if (IsMouseCaptured) ReleaseMouseCapture();
        // Unlike starting a new command, Escape also drops the selection and the identified
        // entity.
        _sel.Clear();
        _identified = null;
        RenderContent();
        RenderOverlay();
        Prompt(wasBusy ? "Cancelled — nothing selected." : "Command:");
    }

    #endregion

    #region Commands

    public void Undo()
    {
        // `_undo.Undo()` returns false when there is nothing to undo, and the prompt reports that.
        if (!_undo.Undo()) { Prompt("Nothing to undo."); return; }
        Prompt("Undone.");
    }

    public void Redo()
    {
        // Redo reports its result the same way.
        if (!_undo.Redo()) { Prompt("Nothing to redo."); return; }
        Prompt("Redone.");
    }

    #endregion

    #region View switching

    /// <summary>Standard 2D/3D view switch — View dropdown (AutoCAD working views).
    /// ABOVE is plan view (eastings horizontal, northings up).</summary>
    public void SetView(string name) => SetViewInternal(name);

    private void SetViewInternal(string name)
    {
        // Matching is case-insensitive, and the stored `_viewName` is upper-case.
        name = name.ToUpperInvariant();
        _viewName = name;
        _freeSpin = name == "FREE";
        _isTop = name == "ABOVE";
        switch (name)
        {
            // `_vr` and `_vu` are the world directions mapped to screen right and screen up. Each
            // view sets them as a pair of unit axes.
            case "ABOVE":  _vr = new[] { 1.0, 0, 0 }; _vu = new[] { 0.0, 1, 0 }; break;   // E across, N up
            case "BELOW":  _vr = new[] { 1.0, 0, 0 }; _vu = new[] { 0.0, -1, 0 }; break;  // E across, N down
            case "FRONT":  _vr = new[] { 1.0, 0, 0 }; _vu = new[] { 0.0, 0, 1 }; break;   // east vs elevation
            // BACK and RIGHT flip the right axis relative to FRONT and LEFT, since they view the
            // model from the opposite side.
            case "BACK":   _vr = new[] { -1.0, 0, 0 }; _vu = new[] { 0.0, 0, 1 }; break;
            case "LEFT":   _vr = new[] { 0.0, 1, 0 }; _vu = new[] { 0.0, 0, 1 }; break;   // north vs elevation
            case "RIGHT":  _vr = new[] { 0.0, -1, 0 }; _vu = new[] { 0.0, 0, 1 }; break;
            case "FREE":   RecomputeFreeBasis(); break;
            // An unknown name falls back to plan and forces `_isTop`, even though `_viewName`
            // keeps the unknown name.
            default: _vr = new[] { 1.0, 0, 0 }; _vu = new[] { 0.0, 1, 0 }; _isTop = true; break;   // fallback = plan
        }
        // The depth centre is recomputed after each switch, because side views project elevation
        // onto the screen.
        _cz = MidZ();
        RenderContent();
        RenderOverlay();
        Prompt(_isTop
            ? "Plan view — editing enabled."
            : Title(name) + " view — drag to orbit · middle-drag (or the Pan tool) to pan · wheel to zoom · click to select. " +
              "You can draw/edit here too — points snap to existing 3D geometry.");
    }

    private void SetPanMode(bool on)
    {
        _panMode = on;
        // The cursor shows the mode, and Cross is the normal drawing cursor that CancelCommand
        // also restores.
        Cursor = on ? HandCursors.Open : Cursors.Cross;
        Prompt(on ? "Pan mode — left-drag to move the drawing. Esc or right-click to stop." : "Command:");
    }

    #endregion
}
