/*
 * Hatching for the drawing view. TraceBoundary takes a clicked point and cuts the nearby segments
 * at their crossings into a planar graph. It then casts a ray to the right and walks faces to find
 * the smallest polygon around the click. FindHatchHoles picks closed polylines lying inside that
 * polygon, and GenerateHatchSegments turns the boundary and holes into parallel fill lines.
 * EditHatchProperties recolours, regenerates or deletes lines on the hatch layer, and each change
 * pushes an undo closure that restores both the model lines and the `_hatches` records. The
 * remaining members are area reporting, formatting and cached pen or brush helpers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using BelvoVex.Core.Io;

namespace BelvoVex.App.Controls;

public sealed partial class DxfView : FrameworkElement
{
    // Boundary tracing & hatch generation ---------------------------------
    private List<Point>? TraceBoundary(Point p)
    {
        // 1. Gather candidate boundary segments
        var segs = GatherHatchSegments(p);
        // With no candidate segments there is nothing to trace, so the caller gets null.
        if (segs.Count == 0) return null;

        // 2. Break each segment at every shared endpoint / crossing with another
        var split = new List<(Point S, Point E)>();
        // parts[i] holds the parameters along segment i where it must be cut; 0 and 1 are always
        // present, so the original endpoints survive as nodes.
        var parts = new List<List<double>>();
        for (int i = 0; i < segs.Count; i++) parts.Add(new List<double> { 0.0, 1.0 });
        // Every ordered pair is tested, so each segment records its own crossing parameter;
        // crossings within 1e-7 of an end are dropped because those endpoints are already in the
        // list.
        for (int i = 0; i < segs.Count; i++)
            for (int j = 0; j < segs.Count; j++)
                if (i != j && SegSegIntersect(segs[i].Item1, segs[i].Item2, segs[j].Item1, segs[j].Item2, out double ti))
                    if (ti > 1e-7 && ti < 0.9999999) parts[i].Add(ti);
        for (int i = 0; i < segs.Count; i++)
        {
            var (s, e) = segs[i];
            // Once sorted, each pair of neighbouring parameters becomes one piece. For example,
            // params {0, 0.25, 1} on (0,0)-(4,0) give (0,0)-(1,0) and (1,0)-(4,0); gaps of 1e-9 or
            // less are skipped.
            parts[i].Sort();
            double pv = double.NaN;
            foreach (double q in parts[i])
            {
                if (!double.IsNaN(pv) && q - pv > 1e-9)
                    split.Add((new Point(s.X + pv * (e.X - s.X), s.Y + pv * (e.Y - s.Y)), new Point(s.X + q * (e.X - s.X), s.Y + q * (e.Y - s.Y))));
                pv = q;
            }
        }
        if (split.Count == 0) return null;

        // 3. Build planar graph
        var ids = new Dictionary<(long, long), int>();
        var coords = new List<Point>();
        var adj = new List<HashSet<int>>();
        // Points snap to a 1e-6 grid key, so endpoints that differ only by rounding merge into one
        // node. For example, (1.0000001, 2) and (1.0000004, 2) both become key (1000000, 2000000).
        int NodeId(Point pt)
        {
            var k = ((long)Math.Round(pt.X * 1e6), (long)Math.Round(pt.Y * 1e6));
            if (!ids.TryGetValue(k, out var id)) { id = coords.Count; ids[k] = id; coords.Add(pt); adj.Add(new HashSet<int>()); }
            return id;
        }
        foreach (var (a, b) in split)
        {
            int av = NodeId(a), bv = NodeId(b);
            // A piece that collapses to a single node adds no self-loop, and the HashSet ignores
            // repeated edges.
            if (av != bv) { adj[av].Add(bv); adj[bv].Add(av); }
        }

        // 4. Walk the face to the RIGHT of the cursor (ray cast to +X)
        int a0 = -1, b0 = -1;
        double bestX = double.MaxValue;
        for (int v = 0; v < coords.Count; v++)
            foreach (int w in adj[v])
            {
                // Each undirected edge is visited once, from its lower-numbered end.
                if (w <= v) continue;
                var pv = coords[v]; var pw = coords[w];
                // The crossing test is half-open: exactly one endpoint must be strictly above p.Y.
                // This skips horizontal edges and counts a shared vertex only once.
                if ((pv.Y > p.Y) == (pw.Y > p.Y)) continue;
                double xi = pv.X + (p.Y - pv.Y) / (pw.Y - pv.Y) * (pw.X - pv.X);
                if (xi > p.X - 1e-9 && xi < bestX) { bestX = xi; a0 = v; b0 = w; }
            }
        if (a0 < 0) return null;

        // The chosen edge is walked in both directions because its two sides bound different
        // faces. The result is the walk that contains p and has the smallest non-zero area, which
        // rejects a walk around the outside.
        List<Point>? best = null; double bestA = double.MaxValue;
        foreach (var start in new[] { (a0, b0), (b0, a0) })
        {
            var poly = TraceFace(adj, coords, start.Item1, start.Item2);
            if (poly == null || poly.Count < 3) continue;
            if (!PointInPolygon(p, poly)) continue;
            double A = Math.Abs(SignedArea(poly));
            if (A > 1e-9 && A < bestA) { bestA = A; best = poly; }
        }
        return best;
    }

    /// <summary>
    /// Walks one face starting along the directed edge prev→cur. At each node it takes the
    /// neighbour reached by the smallest positive clockwise turn (Y up) from the direction pointing
    /// back to prev. The walk ends when it returns to the first vertex; it returns null on a dead
    /// end with no neighbours or after too many steps.
    /// </summary>
    private static List<Point>? TraceFace(List<HashSet<int>> adj, List<Point> coords, int prev, int cur)
    {
        var faceIds = new List<int> { cur };
        for (int guard = 0; guard < 200000; guard++)
        {
            var pp = coords[prev]; var pc = coords[cur];
            double arrA = Math.Atan2(pp.Y - pc.Y, pp.X - pc.X);
            int next = -1; double best = double.MaxValue;
            foreach (int w in adj[cur])
            {
                // Going back to prev is allowed only at a node with one neighbour, so the walk
                // goes out along a dangling spur and comes back.
                if (w == prev && adj[cur].Count > 1) continue;
                var pw = coords[w];
                double aw = Math.Atan2(pw.Y - pc.Y, pw.X - pc.X);
                // d is normalised into (0, 2π], so reversing straight back along the incoming edge
                // scores 2π and is always the last choice.
                double d = arrA - aw;
                while (d <= 0) d += 2 * Math.PI;
                while (d > 2 * Math.PI) d -= 2 * Math.PI;
                if (d < best) { best = d; next = w; }
            }
            if (next < 0) return null;
            // The walk closes when it reaches the starting vertex again, but only after it has
            // left that vertex.
            if (next == faceIds[0] && cur != faceIds[0])
            {
                var poly = new List<Point>(faceIds.Count);
                foreach (int v in faceIds) poly.Add(coords[v]);
                return poly;
            }
            faceIds.Add(next);
            prev = cur; cur = next;
            // This step cap, together with the guard counter, stops walks that never return to the
            // start.
            if (faceIds.Count > 100000) return null;
        }
        return null;
    }

    /// <summary>
    /// Holes are visible closed polylines with at least 3 vertices whose area is smaller than the
    /// boundary's and whose vertices all lie inside the boundary; containment is judged from
    /// vertices alone.
    /// </summary>
    private List<List<Point>> FindHatchHoles(List<Point> boundary)
    {
        var holes = new List<List<Point>>();
        double aOuter = Math.Abs(SignedArea(boundary));
        foreach (var e in _model.Polylines)
        {
            if (Hidden(e) || !e.Closed || e.Vertices.Count < 3) continue;
            var poly = new List<Point>(e.Vertices.Count);
            foreach (var v in e.Vertices) poly.Add(new Point(v.X, v.Y));
            double a = Math.Abs(SignedArea(poly));
            // Requiring a smaller area excludes the boundary's own polyline, because its area
            // equals aOuter.
            if (a < 1e-9 || a >= aOuter - 1e-9) continue;
            bool inside = true;
            foreach (var v in poly) if (!PointInPolygon(v, boundary)) { inside = false; break; }
            if (inside) holes.Add(poly);
        }
        return holes;
    }

    private List<(Point S, Point E)> GenerateHatchSegments(List<Point> boundary, List<List<Point>> holes, int style, double spacing)
    {
        // Style codes map to angles: 0 → 45°, 1 → 135°, 2 → both (cross-hatch), 3 → 0°, 4 → 90°;
        // any other value falls back to 45°.
        double[] angles = style switch { 0 => new[] { 45.0 }, 1 => new[] { 135.0 }, 2 => new[] { 45.0, 135.0 }, 3 => new double[] { 0.0 }, 4 => new[] { 90.0 }, _ => new[] { 45.0 } };
        var all = new List<List<Point>> { boundary }; all.AddRange(holes);
        var segs = new List<(Point, Point)>();
        foreach (double deg in angles)
        {
            double th = deg * Math.PI / 180.0;
            // Rotating by -θ makes the hatch direction horizontal, so scan lines become constant
            // y; cosA and sinA rotate the results back.
            double cos = Math.Cos(-th), sin = Math.Sin(-th);
            double cosA = Math.Cos(th), sinA = Math.Sin(th);
            var segEdges = new List<(double x1, double y1, double x2, double y2)>();
            double vMin = double.MaxValue, vMax = double.MinValue;
            foreach (var poly in all)
            {
                for (int i = 0; i < poly.Count; i++)
                {
                    var pa = poly[i]; var pb = poly[(i + 1) % poly.Count];
                    double x1 = pa.X * cos - pa.Y * sin, y1 = pa.X * sin + pa.Y * cos;
                    double x2 = pb.X * cos - pb.Y * sin, y2 = pb.X * sin + pb.Y * cos;
                    segEdges.Add((x1, y1, x2, y2));
                    vMin = Math.Min(vMin, Math.Min(y1, y2));
                    vMax = Math.Max(vMax, Math.Max(y1, y2));
                }
            }
            if (segEdges.Count == 0) continue;
            var hits = new List<double>();
            // Scan lines start at the first multiple of spacing at or above vMin, so hatches with
            // the same angle and spacing line up; for example, vMin 3.2 with spacing 1 starts at y
            // = 4. Spacing must be positive for this loop to advance.
            for (double y = Math.Ceiling(vMin / spacing) * spacing; y <= vMax - 1e-9; y += spacing)
            {
                hits.Clear();
                foreach (var (x1, y1, x2, y2) in segEdges)
                    if ((y1 > y) != (y2 > y)) hits.Add(x1 + (y - y1) / (y2 - y1) * (x2 - x1));
                if (hits.Count < 2) continue;
                hits.Sort();
                for (int i = 0; i + 1 < hits.Count; i += 2)
                {
                    if (hits[i + 1] - hits[i] <= 1e-9) continue;
                    double xs = hits[i], xe = hits[i + 1];
                    segs.Add((new Point(xs * cosA - y * sinA, xs * sinA + y * cosA), new Point(xe * cosA - y * sinA, xe * sinA + y * cosA)));
                }
                // Once more than 20000 segments exist, generation stops and returns what it has,
                // skipping any remaining angles.
                if (segs.Count > 20000) return segs;
            }
        }
        return segs;
    }

    public void EditHatchProperties()
    {
        var win = Window.GetWindow(this);
        if (win == null) return;

        // hasLayer catches hatch lines loaded from a file, which have no entry in _hatches.
        bool hasLayer = _model.Lines.Exists(l => l.Layer == HatchLayer);
        if (_hatches.Count == 0 && !hasLayer)
        {
            Prompt("No hatches yet — create one with the Hatch button first.");
            return;
        }

        // The dialog starts from the hatch layer's colour when one is set, or from this fallback
        // ARGB value otherwise.
        uint currentArgb = _model.LayerColors.TryGetValue(HatchLayer, out uint? lc) && lc.HasValue
            ? lc.Value : 0xFF808080;

        var dlg = new HatchPropsDialog(win, _hatchSpacing, _hatchStyle, currentArgb, HatchNames, HatchColours)
        {
            Owner = win
        };
        if (dlg.ShowDialog() != true) return;

        if (dlg.Action == HatchPropsDialog.HatchAction.DeleteAll)
        {
            DeleteAllHatches();
            return;
        }

        // The colour applies to the whole layer, so reopened hatch lines are recoloured too;
        // spacing and style can only be rebuilt from this session's _hatches records.
        if (dlg.Colour != currentArgb) ApplyHatchColour(dlg.Colour);
        if (_hatches.Count > 0) RegenerateHatches(dlg.Spacing, dlg.Style);
        else Prompt("Hatch colour updated. (Spacing/pattern can only be changed on hatches made this session — reopened hatches can be recoloured or deleted.)");

        // These values are stored even when nothing was regenerated, so the next dialog opens with
        // them.
        _hatchSpacing = dlg.Spacing;
        _hatchStyle = dlg.Style;
    }

    private void ApplyHatchColour(uint argb)
    {
        if (!_model.Layers.Contains(HatchLayer)) _model.Layers.Add(HatchLayer);
        SetLayerColor(HatchLayer, argb);
    }

    /// <summary>
    /// Finds this session's existing lines by regenerating each record's segments from its current
    /// style and spacing and matching exact Start/End pairs. Lines on the hatch layer that do not
    /// match are left in place.
    /// </summary>
    private void RegenerateHatches(double spacing, int style)
    {
        // Only this session's hatch lines are regenerated; reopened hatch lines stay as they are.
        var own = _hatches.SelectMany(h => GenerateHatchSegments(h.Boundary, h.Holes, h.Style, h.Spacing)).Select(p => (V(p.S), V(p.E))).ToHashSet();
        var oldLines = _model.Lines.Where(l => l.Layer == HatchLayer && own.Contains((l.Start, l.End))).Cast<DrawingEntity>().ToList();
        // Old definitions are copied into new HatchRec objects before the loop below changes Style
        // and Spacing, so undo can restore them. Boundary and Holes lists are shared, not copied.
        var oldDefs = _hatches.Select(h => new HatchRec { Boundary = h.Boundary, Holes = h.Holes, Style = h.Style, Spacing = h.Spacing }).ToList();
        foreach (var l in oldLines) _model.Remove(l);

        var newLines = new List<DrawingEntity>();
        foreach (var h in _hatches)
        {
            h.Style = style;
            h.Spacing = spacing;
            foreach (var (s, e) in GenerateHatchSegments(h.Boundary, h.Holes, style, spacing))
            {
                var ln = new DrawingLine { Start = V(s), End = V(e), Layer = HatchLayer };
                _model.Add(ln);
                newLines.Add(ln);
            }
        }
        // Undo removes the new lines, puts back the old ones and restores the previous records in
        // one step.
        _undo.Push(() =>
        {
            foreach (var l in newLines) _model.Remove(l);
            foreach (var l in oldLines) _model.Add(l);
            _hatches.Clear(); _hatches.AddRange(oldDefs);
            NotifyEdited();
        });
        NotifyEdited();
        // Style is clamped only for the name lookup, because it may fall outside HatchNames.
        Prompt($"Hatches updated — {newLines.Count} line(s) at {spacing:0.###} m, {HatchNames[Math.Clamp(style, 0, HatchNames.Length - 1)]}.");
    }

    /// <summary>
    /// Every line on the hatch layer is removed, including reopened ones that have no record.
    /// </summary>
    private void DeleteAllHatches()
    {
        var removed = _model.Lines.Where(l => l.Layer == HatchLayer).Cast<DrawingEntity>().ToList();
        if (removed.Count == 0 && _hatches.Count == 0) { Prompt("No hatches to delete."); return; }

        foreach (var l in removed) _model.Remove(l);
        // The records are copied before the clear so undo can add them back.
        var defs = new List<HatchRec>(_hatches);
        _hatches.Clear();
        _undo.Push(() =>
        {
            foreach (var l in removed) _model.Add(l);
            _hatches.AddRange(defs);
            NotifyEdited();
        });
        NotifyEdited();
        Prompt($"Deleted all hatches ({removed.Count} line(s)).");
    }
    // Geometry helpers for hatch boundary tracing ---------------------------
    private static bool PointInPolygon(Point p, IReadOnlyList<Point> poly)
    {
        bool inside = false;
        int n = poly.Count;
        for (int i = 0, j = n - 1; i < n; j = i++)
            if ((poly[i].Y > p.Y) != (poly[j].Y > p.Y))
                if (p.X < (poly[j].X - poly[i].X) * (p.Y - poly[i].Y) / (poly[j].Y - poly[i].Y) + poly[i].X)
                    inside = !inside;
        return inside;
    }

    /// <summary>
    /// Shoelace formula: the result is positive for counter-clockwise order with Y up. For example,
    /// (0,0),(1,0),(1,1),(0,1) gives 1.
    /// </summary>
    private static double SignedArea(IReadOnlyList<Point> p)
    {
        double s = 0; int n = p.Count;
        for (int i = 0; i < n; i++)
        {
            var a = p[i]; var b = p[(i + 1) % n];
            s += a.X * b.Y - b.X * a.Y;
        }
        return s / 2;
    }

    /// <summary>
    /// Solves a1 + t1(a2−a1) = b1 + t2(b2−b1) with 2D cross products. Parallel or collinear pairs
    /// are rejected, and a 1e-9 slack lets endpoint touches count; t is the parameter along the
    /// first segment.
    /// </summary>
    private static bool SegSegIntersect(Point a1, Point a2, Point b1, Point b2, out double t)
    {
        t = 0;
        double den = (a2.X - a1.X) * (b2.Y - b1.Y) - (a2.Y - a1.Y) * (b2.X - b1.X);
        if (Math.Abs(den) < 1e-14) return false;
        double t1 = ((b1.X - a1.X) * (b2.Y - b1.Y) - (b1.Y - a1.Y) * (b2.X - b1.X)) / den;
        double t2 = ((b1.X - a1.X) * (a2.Y - a1.Y) - (b1.Y - a1.Y) * (a2.X - a1.X)) / den;
        if (t1 < -1e-9 || t1 > 1 + 1e-9 || t2 < -1e-9 || t2 > 1 + 1e-9) return false;
        t = t1; return true;
    }

    // Area / perimeter of a selection ---------------------------------------
    private static double PolygonArea(IReadOnlyList<Point> p)
    {
        // Fewer than 3 points enclose no area, so the result is 0.
        int n = p.Count;
        if (n < 3) return 0;
        double s = 0;
        for (int i = 0; i < n; i++)
        {
            var a = p[i]; var b = p[(i + 1) % n];
            s += a.X * b.Y - b.X * a.Y;
        }
        return Math.Abs(s) * 0.5;
    }

    private static double PolygonPerimeter(IReadOnlyList<Point> p)
    {
        int n = p.Count;
        if (n < 2) return 0;
        double s = 0;
        for (int i = 0; i < n; i++) s += Dist(p[i], p[(i + 1) % n]);
        return s;
    }

    private static Point MeanPoint(IReadOnlyList<Point> p)
    {
        double sx = 0, sy = 0;
        foreach (var q in p) { sx += q.X; sy += q.Y; }
        return new Point(sx / p.Count, sy / p.Count);
    }

    /// <summary>
    /// A usable polygon is either a single selected closed polyline with 3 or more vertices, or 3
    /// or more selected items that are all points, taken in selection order.
    /// </summary>
    private bool TrySelectionPolygon(out List<Point> pts)
    {
        pts = new List<Point>();
        if (_sel.Count == 1 && _sel[0] is DrawingPolyline pl && pl.Closed && pl.Vertices.Count >= 3)
        {
            foreach (var v in pl.Vertices) pts.Add(new Point(v.X, v.Y));
            return true;
        }
        var points = _sel.OfType<DrawingPoint>().ToList();
        if (_sel.Count >= 3 && points.Count == _sel.Count)
        {
            foreach (var dp in points) pts.Add(new Point(dp.Position.X, dp.Position.Y));
            return true;
        }
        return false;
    }

    private void ReportArea(List<Point> pts)
    {
        double area = PolygonArea(pts);
        double perim = PolygonPerimeter(pts);
        // Area is taken as square metres: 10000 m² per hectare and 4046.8564224 m² per
        // international acre.
        double ha = area / 10000.0;
        double acres = area / 4046.8564224;
        // Imperial mode shows acres only; metric mode shows both hectares and acres.
        string extra = Units.Imperial ? $"{acres:N3} acres" : $"{ha:N3} ha · {acres:N3} acres";
        Prompt($"Area = {Units.Area(area)}  ({extra})   ·   Perimeter = {Units.Len(perim, 3)}   ·   {pts.Count} points.");
        StatusChanged?.Invoke($"AREA: {Units.Area(area)} from {pts.Count} points. Perimeter {Units.Len(perim, 3)}.");
    }

    /// <summary>
    /// Capitalises the first character and lower-cases the rest; an empty string is returned
    /// unchanged.
    /// </summary>
    private static string Title(string v) => v.Length == 0 ? v : char.ToUpperInvariant(v[0]) + v.Substring(1).ToLowerInvariant();

    /// <summary>
    /// V flattens a point to z = 0, while Vz falls back to PointElevation when no z is given.
    /// </summary>
    private static Vertex V(Point p) => new(p.X, p.Y, 0);
    private Vertex Vz(Point p, double? z) => new(p.X, p.Y, z ?? PointElevation);

    // Surface-proposal helpers: cached Brush/Pen from ARGB ----------------
    private Brush SurfaceBrush(uint argb)
    {
        // Brushes are frozen once and cached per ARGB value, so repeated surface draws reuse one
        // object.
        if (!_surfBrushCache.TryGetValue(argb, out var br))
        {
            br = new SolidColorBrush(FromArgb(argb));
            br.Freeze();
            _surfBrushCache[argb] = br;
        }
        return br;
    }

    private Pen SurfacePen(uint argb)
    {
        if (!_surfPenCache.TryGetValue(argb, out var p))
        {
            // The outline pen forces full opacity; for example, 0x40FF0000 becomes 0xFFFF0000. The
            // cache key stays the original ARGB value.
            p = new Pen(new SolidColorBrush(FromArgb(argb & 0x00FFFFFFu | 0xFF000000u)), 0.7);
            p.Freeze();
            _surfPenCache[argb] = p;
        }
        return p;
    }
    private static double Dist(Point a, Point b) { double dx = b.X - a.X, dy = b.Y - a.Y; return Math.Sqrt(dx * dx + dy * dy); }
    private static Point Sub(Point a, Point b) => new(a.X - b.X, a.Y - b.Y);
    private static Point Add(Point a, Point b) => new(a.X + b.X, a.Y + b.Y);
    private static Point Scale(Point a, double f) => new(a.X * f, a.Y * f);
    private static double Dot(Point a, Point b) => a.X * b.X + a.Y * b.Y;
    private static Point Mid(Point a, Point b) => new((a.X + b.X) / 2, (a.Y + b.Y) / 2);
    /// <summary>
    /// A vector shorter than 1e-12 returns (1,0) instead of dividing by nearly zero.
    /// </summary>
    private static Point Unit(Point a) { double L = Math.Sqrt(a.X * a.X + a.Y * a.Y); return L < 1e-12 ? new Point(1, 0) : new Point(a.X / L, a.Y / L); }
    private static string Fmt(double v) => v.ToString("F3", System.Globalization.CultureInfo.InvariantCulture) + " m";

    private static string FmtN(double v, int dec)
    {
        if (!Units.Imperial)
        {
            // Decimals are clamped to 0–6 before building the F format string.
            return v.ToString("F" + Math.Clamp(dec, 0, 6), System.Globalization.CultureInfo.InvariantCulture) + " m";
        }
        return Units.FeetInches(v);
    }

    private static string Fmt1(double v) => v.ToString("F1", System.Globalization.CultureInfo.InvariantCulture);

    private static double[] Cross(double[] a, double[] b) => new[] { a[1] * b[2] - a[2] * b[1], a[2] * b[0] - a[0] * b[2], a[0] * b[1] - a[1] * b[0] };
    private static double Len(double[] a) => Math.Sqrt(a[0] * a[0] + a[1] * a[1] + a[2] * a[2]);
    private static void Norm(double[] a) { double L = Len(a); if (L > 1e-12) { a[0] /= L; a[1] /= L; a[2] /= L; } }
    /// <summary>
    /// Bearing is measured clockwise from +Y because the arguments are Atan2(dx, dy). For example,
    /// a point due +X gives 90, due −Y gives 180, and due −X gives −90 + 360 = 270.
    /// </summary>
    private static double BearingDeg(Point a, Point b) { double d = Math.Atan2(b.X - a.X, b.Y - a.Y) * 180 / Math.PI; return d < 0 ? d + 360 : d; }
    /// <summary>
    /// Rotates p counter-clockwise by ang radians about c.
    /// </summary>
    private static Point RotWorld(Point p, Point c, double ang) { double dx = p.X - c.X, dy = p.Y - c.Y, cs = Math.Cos(ang), sn = Math.Sin(ang); return new Point(c.X + dx * cs - dy * sn, c.Y + dx * sn + dy * cs); }
    /// <summary>
    /// Projects p onto ab with t clamped to [0,1]; a zero-length segment uses t = 0, so the result
    /// is the distance to a.
    /// </summary>
    private static double SegDist(Point p, Point a, Point b)
    { double dx = b.X - a.X, dy = b.Y - a.Y, wx = p.X - a.X, wy = p.Y - a.Y, den = dx * dx + dy * dy; double t = den <= 1e-12 ? 0 : Math.Clamp((wx * dx + wy * dy) / den, 0, 1); double cx = a.X + t * dx, cy = a.Y + t * dy; return Math.Sqrt((p.X - cx) * (p.X - cx) + (p.Y - cy) * (p.Y - cy)); }
    /// <summary>
    /// The denominator is zero for collinear points, which have no circle, so the method returns
    /// false.
    /// </summary>
    private static bool Circumcircle(Point a, Point b, Point c, out Point centre, out double radius)
    {
        centre = default; radius = 0;
        double den = 2 * (a.X * (b.Y - c.Y) + b.X * (c.Y - a.Y) + c.X * (a.Y - b.Y));
        if (Math.Abs(den) < 1e-9) return false;
        double a2 = a.X * a.X + a.Y * a.Y, b2 = b.X * b.X + b.Y * b.Y, c2 = c.X * c.X + c.Y * c.Y;
        centre = new Point((a2 * (b.Y - c.Y) + b2 * (c.Y - a.Y) + c2 * (a.Y - b.Y)) / den, (a2 * (c.X - b.X) + b2 * (a.X - c.X) + c2 * (b.X - a.X)) / den);
        radius = Dist(centre, a);
        return true;
    }
    /// <summary>
    /// Orders the ends so that a counter-clockwise sweep from A0 to A1 passes through mid. For
    /// example, with S=0 and E=90, M=45 gives (0,90), while M=200 exceeds the 90° span and gives
    /// (90,0).
    /// </summary>
    private static (double A0, double A1) ArcAnglesThrough(Point centre, Point start, Point mid, Point end)
    {
        double S = Ang(centre, start), M = Ang(centre, mid), E = Ang(centre, end);
        double span = NormDeg(E - S);
        return NormDeg(M - S) <= span ? (S, E) : (E, S);
    }
    private static double Ang(Point c, Point p) => NormDeg(Math.Atan2(p.Y - c.Y, p.X - c.X) * 180 / Math.PI);
    private static double NormDeg(double d) { d %= 360; return d < 0 ? d + 360 : d; }

    /// <summary>Returns the pre-built frozen Pen for an entity's display colour (selection > explicit colour > layer colour).</summary>
    private Pen PenForEntity(DrawingEntity e)
    {
        if (_sel.Contains(e)) return _selPen;
        if (e.Color is uint ec) return ColorPen(ec);
        return PenFor(e.Layer);
    }

    private Pen PenFor(string layer) => _layerPens.TryGetValue(layer, out var p) ? p : _layerPens[""];

    /// <summary>
    /// Pens are cached by the requested colour, so Contrast and pen creation run once per colour.
    /// </summary>
    private Pen ColorPen(uint argb)
    {
        if (_colorPens.TryGetValue(argb, out var cached)) return cached;
        uint drawn = Contrast(argb);
        var p = Frozen(FromArgb(drawn), 1.0);
        _colorPens[argb] = p;
        return p;
    }
}
