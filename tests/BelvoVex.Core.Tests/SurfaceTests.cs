/*
 * Checks Surface.Build through a local wrapper that turns absent breakline and edge lists into
 * empty ones and names every surface S. HasEdge finds two vertices by their positions in Points
 * and reports whether any triangle holds both indices. The edge tests use it to see which diagonal
 * of a kite was chosen, and they read levels at the kite's centre to confirm the choice.
 */
using BelvoVex.Core.Io;

namespace BelvoVex.Core.Tests;

public class SurfaceTests
{
    private static Surface? Build(List<Vertex> points, List<IReadOnlyList<Vertex>>? breaklines = null,
        List<(Vertex, Vertex)>? added = null, List<(Vertex, Vertex)>? deleted = null)
        => Surface.Build(points, breaklines ?? [], added ?? [], deleted ?? [], "S");

    private static bool HasEdge(Surface s, Vertex p, Vertex q)
    {
        var pts = s.Points.ToList();
        int i = pts.IndexOf(p), j = pts.IndexOf(q);
        return s.Triangles.Any(t => new[] { t.A, t.B, t.C }.Contains(i) && new[] { t.A, t.B, t.C }.Contains(j));
    }

    // A kite whose Delaunay diagonal is B–D.
    private static readonly Vertex A = new(0, 0, 1), B = new(4, -1, 5), C = new(8, 0, 1), D = new(4, 1, 5);

    [Fact]
    public void TiltedPlaneGridGivesPlaneLevelsInsideNullOutsideAndArea()
    {
        const double x0 = 530000, y0 = 180000;   // OS grid scale coordinates
        double Level(double x, double y) => 10 + 0.2 * (x - x0) - 0.1 * (y - y0);
        var pts = new List<Vertex>();
        for (int i = 0; i <= 4; i++)
            for (int j = 0; j <= 4; j++) pts.Add(new(x0 + 5 * i, y0 + 5 * j, Level(x0 + 5 * i, y0 + 5 * j)));
        // pts[7] is grid point (x0+5, y0+10) added again; the duplicate is dropped, leaving 25
        // points.
        pts.Add(pts[7]);

        var s = Build(pts)!;

        Assert.Equal(25, s.Points.Count);
        // The grid has 16 cells of two triangles each, giving 32 triangles, and spans 20 by 20,
        // giving an area of 400.
        Assert.Equal(32, s.Triangles.Count);
        Assert.Equal(400, s.PlanArea, 6);
        foreach (var (x, y) in new[] { (x0 + 1.3, y0 + 17.2), (x0 + 12.5, y0 + 12.5), (x0 + 19.9, y0 + 0.4) })
            Assert.Equal(Level(x, y), s.ElevationAt(x, y)!.Value, 6);
        // Points just past the west and north edges fall outside every triangle.
        Assert.Null(s.ElevationAt(x0 - 0.1, y0 + 5));
        Assert.Null(s.ElevationAt(x0 + 10, y0 + 20.1));
    }

    [Fact]
    public void BreaklineOrAddedEdgeFlipsTheDiagonal()
    {
        var plain = Build([A, B, C, D])!;
        var broken = Build([A, B, C, D], breaklines: [new[] { A, C }])!;
        // C is supplied only by the added edge, whose end points must join the surface for the
        // edge to exist.
        var added = Build([A, B, D], added: [(A, C)])!;

        Assert.True(HasEdge(plain, B, D));
        // (4,0) is the midpoint of both diagonals, so it reads 5 on B–D and 1 on A–C.
        Assert.Equal(5, plain.ElevationAt(4, 0)!.Value, 9);
        foreach (var s in new[] { broken, added })
        {
            Assert.True(HasEdge(s, A, C));
            Assert.False(HasEdge(s, B, D));
            Assert.Equal(1, s.ElevationAt(4, 0)!.Value, 9);
        }
    }

    [Fact]
    public void DeletedEdgeRemovesItsTriangleAndChangesTheBoundary()
    {
        var e = new Vertex(4, -4, 0);
        var whole = Build([A, B, C, D, e])!;
        // A shifted by 1e-9 still matches A, so the ends of a deleted edge are matched to points
        // within a tolerance.
        var cut = Build([A, B, C, D, e], deleted: [(new(A.X + 1e-9, A.Y), e)])!;

        // B lies inside the hull A–E–C–D, giving four boundary edges.
        Assert.Equal(4, whole.BoundaryEdges().Count);
        Assert.Equal(whole.Triangles.Count - 1, cut.Triangles.Count);
        // Removing triangle A–B–E leaves (2,-1.5) uncovered and makes the boundary A–B, B–E, E–C,
        // C–D, D–A.
        Assert.Null(cut.ElevationAt(2, -1.5));
        Assert.Equal(5, cut.BoundaryEdges().Count);
        Assert.DoesNotContain(cut.BoundaryEdges(), x => x == (A, e) || x == (e, A));
    }

    [Fact]
    public void FewerThanThreeOrCollinearPointsGiveNull()
    {
        // The repeated A leaves only two distinct points.
        Assert.Null(Build([A, B, A]));
        // All four points lie on y = x, so no triangle has area.
        Assert.Null(Build([new(0, 0), new(1, 1), new(3, 3), new(7, 7)]));
    }
}
