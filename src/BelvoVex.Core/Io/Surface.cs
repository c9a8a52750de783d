/*
 * Triangulates survey points into a plan TIN in three steps: Build merges points by exact plan
 * position, Delaunay sweeps a Bowyer–Watson triangulation, and Constrain flips edges until each
 * breakline or added edge is a triangle edge. Deleted edges then remove the triangles holding both
 * of their ends. Delaunay appends three super-triangle points to the shared point list and removes
 * them before returning, so triangle indices below the original count refer only to the caller's
 * points. A built surface keeps its counter-clockwise triangles with one cached bounding box each;
 * ElevationAt scans these boxes and interpolates linearly inside a triangle, and BoundaryEdges
 * reports edges used by one triangle.
 */
namespace BelvoVex.Core.Io;

/// <summary>
/// A triangulated surface (TIN): a Delaunay triangulation in plan of survey points,
/// with breaklines and added edges forced in as triangle edges and deleted edges' triangles removed.
/// </summary>
public sealed class Surface
{
    /// <summary>
    /// Used only by Match, so a deleted edge's ends need not equal a surface point exactly.
    /// </summary>
    private const double Tol = 1e-6;
    /// <summary>
    /// One plan box per triangle, in the same order as Triangles, so ElevationAt can reject most
    /// triangles before the barycentric test.
    /// </summary>
    private readonly (double X0, double Y0, double X1, double Y1)[] _boxes;

    private Surface(string name, List<Vertex> points, List<(int A, int B, int C)> triangles)
    {
        Name = name;
        Points = points;
        Triangles = triangles;
        _boxes = triangles.Select(t => Box(points, t)).ToArray();
    }

    public string Name { get; }

    /// <summary>The surface points, each plan (X, Y) position once.</summary>
    public IReadOnlyList<Vertex> Points { get; }

    /// <summary>Counter-clockwise triangles as index triples into <see cref="Points"/>.</summary>
    public IReadOnlyList<(int A, int B, int C)> Triangles { get; }

    /// <summary>Sum of the triangles' plan areas.</summary>
    public double PlanArea => Triangles.Sum(t => Orient(Points[t.A], Points[t.B], Points[t.C]) / 2);

    /// <summary>
    /// Triangulate <paramref name="points"/> plus the breakline vertices and added-edge ends;
    /// null when fewer than three non-collinear points remain.
    /// </summary>
    public static Surface? Build(IReadOnlyList<Vertex> points, IReadOnlyList<IReadOnlyList<Vertex>> breaklines,
        IReadOnlyList<(Vertex A, Vertex B)> addedEdges, IReadOnlyList<(Vertex A, Vertex B)> deletedEdges, string name)
    {
        var pts = new List<Vertex>();
        var index = new Dictionary<(double, double), int>();
        int Add(Vertex v)
        {
            // Points are keyed by exact (X, Y); a later vertex at the same plan position reuses
            // the first one's index and keeps the first one's Z.
            if (!index.TryGetValue((v.X, v.Y), out int i)) { index[(v.X, v.Y)] = i = pts.Count; pts.Add(v); }
            return i;
        }
        foreach (var v in points) Add(v);
        var constraints = new List<(int, int)>();
        foreach (var line in breaklines)
            for (int k = 1; k < line.Count; k++) constraints.Add((Add(line[k - 1]), Add(line[k])));
        foreach (var (a, b) in addedEdges) constraints.Add((Add(a), Add(b)));
        // The count includes breakline and added-edge vertices, so two survey points plus one
        // breakline end still triangulate.
        if (pts.Count < 3) return null;

        var tris = Delaunay(pts);
        foreach (var (i, j) in constraints) Constrain(pts, tris, i, j);
        foreach (var (a, b) in deletedEdges)
        {
            // Match gives -1 for an end that matches no point, and no triangle holds -1, so such
            // an edge removes nothing.
            int i = Match(pts, a), j = Match(pts, b);
            tris.RemoveAll(t => Has(t, i) && Has(t, j));
        }
        return tris.Count == 0 ? null : new Surface(name, pts, tris);
    }

    /// <summary>Level at plan position (x, y) on the triangle under it; null outside every triangle.</summary>
    public double? ElevationAt(double x, double y)
    {
        for (int k = 0; k < _boxes.Length; k++)
        {
            var (x0, y0, x1, y1) = _boxes[k];
            if (x < x0 || x > x1 || y < y0 || y > y1) continue;
            Vertex a = Points[Triangles[k].A], b = Points[Triangles[k].B], c = Points[Triangles[k].C];
            double det = Orient(a, b, c);
            // u and v are the weights of a and b, 1 - u - v that of c; e.g. a=(0,0,0), b=(1,0,10),
            // c=(0,1,20) at (0.25,0.25) gives det 1, u 0.5, v 0.25, so a level of 7.5.
            double u = ((b.X - x) * (c.Y - y) - (b.Y - y) * (c.X - x)) / det;
            double v = ((c.X - x) * (a.Y - y) - (c.Y - y) * (a.X - x)) / det;
            // The slack keeps points on an edge inside; two triangles sharing that edge
            // interpolate the same level along it, so the first one found is enough.
            if (u >= -1e-9 && v >= -1e-9 && u + v <= 1 + 1e-9) return u * a.Z + v * b.Z + (1 - u - v) * c.Z;
        }
        return null;
    }

    /// <summary>Edges used by one triangle only.</summary>
    public List<(Vertex A, Vertex B)> BoundaryEdges()
    {
        var count = new Dictionary<(int, int), int>();
        foreach (var (a, b, c) in Triangles)
            foreach (var (p, q) in new[] { (a, b), (b, c), (c, a) })
            {
                // Lower index first, so an edge walked in opposite directions by its two triangles
                // is one key; results come in no hull order.
                var key = p < q ? (p, q) : (q, p);
                count[key] = count.GetValueOrDefault(key) + 1;
            }
        return count.Where(kv => kv.Value == 1).Select(kv => (Points[kv.Key.Item1], Points[kv.Key.Item2])).ToList();
    }

    /// <summary>Bowyer–Watson over the points sorted by X, dropping triangles whose circle lies left of the sweep.</summary>
    private static List<(int A, int B, int C)> Delaunay(List<Vertex> pts)
    {
        int n = pts.Count;
        double x0 = pts.Min(p => p.X), y0 = pts.Min(p => p.Y);
        // The super triangle is counter-clockwise (its Orient is 9d²), so every triangle fanned
        // from it stays counter-clockwise.
        double d = 100 * Math.Max(pts.Max(p => p.X) - x0, pts.Max(p => p.Y) - y0) + 1;
        pts.AddRange([new(x0 - d, y0 - d), new(x0 + 2 * d, y0 - d), new(x0 - d, y0 + 2 * d)]);
        // Each open triangle carries its circumcircle centre and squared radius, so tests compare
        // squared distances.
        var open = new List<((int A, int B, int C) T, (double X, double Y, double R2) C)>();
        void Open((int A, int B, int C) t) => open.Add((t, Circle(pts, t)));
        Open((n, n + 1, n + 2));
        var done = new List<(int A, int B, int C)>();
        var cavity = new HashSet<(int, int)>();
        foreach (int i in Enumerable.Range(0, n).OrderBy(i => pts[i].X))
        {
            Vertex p = pts[i];
            cavity.Clear();
            for (int k = open.Count - 1; k >= 0; k--)
            {
                var (t, c) = open[k];
                double dx = p.X - c.X, dy = p.Y - c.Y;
                // Points arrive by increasing X; e.g. a circle centred at x 0 with R2 4 and p.X 3
                // gives 9 > 4, and no later point can fall in it, so the triangle is final.
                if (dx > 0 && dx * dx > c.R2) done.Add(t);
                else if (dx * dx + dy * dy >= c.R2) continue;
                else cavity.UnionWith([(t.A, t.B), (t.B, t.C), (t.C, t.A)]);
                // The last entry is swapped in; walking k downwards means it was already tested
                // against this point.
                open[k] = open[^1];
                open.RemoveAt(open.Count - 1);
            }
            foreach (var (a, b) in cavity)
                if (!cavity.Contains((b, a))) Open((i, a, b));
        }
        done.AddRange(open.Select(o => o.T));
        done.RemoveAll(t => t.A >= n || t.B >= n || t.C >= n);
        pts.RemoveRange(n, 3);
        for (bool filled = true; filled;)   // fill the hull notches a finite super triangle leaves
        {
            filled = false;
            var edges = done.SelectMany(t => new[] { (t.A, t.B), (t.B, t.C), (t.C, t.A) }).ToHashSet();
            var next = new Dictionary<int, int>();
            foreach (var (a, b) in edges)
                if (!edges.Contains((b, a))) next[a] = b;
            foreach (var (a, b) in next)
            {
                Vertex p = pts[a], r = pts[next[b]];   // b must turn right, beyond rounding of near-collinear points
                // A right turn at b is a notch, closed by (a, next[b], b), which is
                // counter-clockwise; the tolerance scales with the squared span a–r. One triangle
                // is added per pass before the edges are rebuilt.
                if (Orient(p, pts[b], r) >= -1e-9 * ((r.X - p.X) * (r.X - p.X) + (r.Y - p.Y) * (r.Y - p.Y))) continue;
                done.Add((a, next[b], b));
                filled = true;
                break;
            }
        }
        return done;
    }

    /// <summary>Make i–j a triangle edge (split at points lying on it): flip the edges crossing it,
    /// re-queueing those in a non-convex quad and new ones still crossing (Sloan).</summary>
    private static void Constrain(List<Vertex> p, List<(int A, int B, int C)> tris, int i, int j)
    {
        if (i == j) return;
        Vertex a = p[i], b = p[j];
        double ex = b.X - a.X, ey = b.Y - a.Y, l2 = ex * ex + ey * ey;
        for (int k = 0; k < p.Count; k++)
        {
            double s = ((p[k].X - a.X) * ex + (p[k].Y - a.Y) * ey) / l2;
            // s is point k's position along i–j, 0 at i and 1 at j; a point strictly between the
            // ends and on the line splits the constraint, so no forced edge passes through a
            // point.
            if (s <= 0 || s >= 1 || Math.Abs(Orient(a, b, p[k])) > 1e-9 * l2) continue;
            Constrain(p, tris, i, k);
            Constrain(p, tris, k, j);
            return;
        }
        var near = Enumerable.Range(0, tris.Count).Where(t =>   // only these triangles can meet i–j, before and after flips
        {
            var (x0, y0, x1, y1) = Box(p, tris[t]);
            return x0 <= Math.Max(a.X, b.X) && x1 >= Math.Min(a.X, b.X) && y0 <= Math.Max(a.Y, b.Y) && y1 >= Math.Min(a.Y, b.Y);
        }).ToList();
        var queue = new Queue<(int, int)>();
        foreach (var (u, v, w) in near.Select(t => tris[t]))
            foreach (var (e0, e1) in new[] { (u, v), (v, w), (w, u) })
                if (e0 < e1 && Crosses(p[e0], p[e1], a, b)) queue.Enqueue((e0, e1));
        while (queue.TryDequeue(out var e))
        {
            var (e0, e1) = e;
            // List<int>.Find and FindLast return 0 when nothing matches, so t equals o both when
            // the edge is gone and when only one near triangle holds it.
            int t = near.Find(k => Has(tris[k], e0) && Has(tris[k], e1)), o = near.FindLast(k => Has(tris[k], e0) && Has(tris[k], e1));
            if (t == o) continue;
            // Subtracting the shared indices leaves the opposite vertex; e.g. (4, 7, 9) with edge
            // 4–7 gives 20 - 11 = 9.
            int c = tris[t].A + tris[t].B + tris[t].C - e0 - e1, d = tris[o].A + tris[o].B + tris[o].C - e0 - e1;
            // A diagonal c–d that misses e0–e1 means a non-convex quad where a flip would fold
            // triangles over each other; the edge waits for other flips to change its quad.
            if (!Crosses(p[e0], p[e1], p[c], p[d])) { queue.Enqueue(e); continue; }
            tris[t] = Ccw(p, c, d, e0);
            tris[o] = Ccw(p, c, d, e1);
            // Only a new diagonal still crossing i–j is queued; when none cross, i–j is an edge.
            if (Crosses(p[c], p[d], a, b)) queue.Enqueue((c, d));
        }
    }

    private static (double X, double Y, double R2) Circle(List<Vertex> p, (int A, int B, int C) t)
    {
        Vertex a = p[t.A];
        double bx = p[t.B].X - a.X, by = p[t.B].Y - a.Y, cx = p[t.C].X - a.X, cy = p[t.C].Y - a.Y;
        double d = 2 * (bx * cy - by * cx), b2 = bx * bx + by * by, c2 = cx * cx + cy * cy;
        // Circumcentre relative to a from the perpendicular-bisector equations; the squared radius
        // is its squared distance from a.
        double ux = (cy * b2 - by * c2) / d, uy = (bx * c2 - cx * b2) / d;
        return (a.X + ux, a.Y + uy, ux * ux + uy * uy);
    }

    private static (double X0, double Y0, double X1, double Y1) Box(List<Vertex> p, (int A, int B, int C) t)
        => (Math.Min(p[t.A].X, Math.Min(p[t.B].X, p[t.C].X)), Math.Min(p[t.A].Y, Math.Min(p[t.B].Y, p[t.C].Y)),
            Math.Max(p[t.A].X, Math.Max(p[t.B].X, p[t.C].X)), Math.Max(p[t.A].Y, Math.Max(p[t.B].Y, p[t.C].Y)));

    private static double Orient(Vertex a, Vertex b, Vertex c) => (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);

    /// <summary>
    /// Both products must be negative: segments meeting only at an end or lying on one line give
    /// zero and do not count as crossing.
    /// </summary>
    private static bool Crosses(Vertex a, Vertex b, Vertex c, Vertex d)
        => Orient(a, b, c) * Orient(a, b, d) < 0 && Orient(c, d, a) * Orient(c, d, b) < 0;

    private static (int A, int B, int C) Ccw(List<Vertex> p, int a, int b, int c) => Orient(p[a], p[b], p[c]) > 0 ? (a, b, c) : (a, c, b);

    private static bool Has((int A, int B, int C) t, int i) => t.A == i || t.B == i || t.C == i;

    /// <summary>
    /// First point within Tol on both axes, or -1 when none.
    /// </summary>
    private static int Match(List<Vertex> pts, Vertex v)
        => pts.FindIndex(p => Math.Abs(p.X - v.X) < Tol && Math.Abs(p.Y - v.Y) < Tol);
}
