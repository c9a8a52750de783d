/*
 * Defines the drawing entity types and the container that holds one world-space drawing, split
 * into one list per entity kind, plus layer names, layer colours, triangle surfaces and import
 * notes. Each entity can clone itself and transform its own points in place, so a caller can copy
 * and then move, rotate or scale a selection entity by entity. Add routes an entity to its list by
 * runtime type, records its layer and counts it against EntityCap, throwing
 * DrawingTooLargeException once the count passes the cap. Extents computes a 2D bounding box,
 * which Simplify uses to pick a distance tolerance before it thins polylines, drops zero-length
 * lines and removes blank texts.
 */
namespace BelvoVex.Core.Io;

/// <summary>A raster image placed in the drawing.</summary>
public sealed class DrawingImage : DrawingEntity
{
    public string Path { get; set; } = "";        // projected PNG file path (transient)
    public Vertex Position { get; set; }          // world lower-left
    public double Width { get; set; }
    public double Height { get; set; }            // both in world units
    /// <summary>
    /// The clone copies every property, so it starts with the same file path, placement and layer
    /// as the original.
    /// </summary>
    public override DrawingEntity Clone() => new DrawingImage
    {
        Path = Path, Position = Position, Width = Width, Height = Height, Layer = Layer, Color = Color
    };
    public override void Translate(double dx, double dy) => Position = Position.Translated(dx, dy);
    public override void Rotate(double cx, double cy, double a) => Position = Position.Rotated(cx, cy, a);
    /// <summary>
    /// Width and Height are multiplied by the same factor as the position, so the image keeps its
    /// aspect ratio; a negative factor makes both negative.
    /// </summary>
    public override void Scale(double cx, double cy, double f)
    { Position = Position.Scaled(cx, cy, f); Width *= f; Height *= f; }
}

public sealed class DrawingPoint : DrawingEntity
{
    public Vertex Position { get; set; }
    /// <summary>
    /// Number and Code default to empty strings, not null, so a clone of a new point also carries
    /// empty strings.
    /// </summary>
    public string Number { get; set; } = "";
    public string Code { get; set; } = "";
    public override DrawingEntity Clone() => new DrawingPoint { Position = Position, Number = Number, Code = Code, Layer = Layer, Color = Color };
    public override void Translate(double dx, double dy) => Position = Position.Translated(dx, dy);
    public override void Rotate(double cx, double cy, double a) => Position = Position.Rotated(cx, cy, a);
    public override void Scale(double cx, double cy, double f) => Position = Position.Scaled(cx, cy, f);
    public override void TranslateZ(double dz) => Position = Position.Elevated(dz);
}

public sealed class DrawingPolyline : DrawingEntity
{
    public List<Vertex> Vertices { get; } = new();
    public bool Closed { get; set; }
    public override DrawingEntity Clone()
    {
        // The clone gets its own Vertices list, so adding or removing vertices on one polyline
        // does not change the other.
        var c = new DrawingPolyline { Closed = Closed, Layer = Layer, Color = Color };
        c.Vertices.AddRange(Vertices);
        return c;
    }

    /// <summary>
    /// Each vertex is replaced in place by index, because the list holds returned values that must
    /// be written back; the same pattern is used for Rotate, Scale and TranslateZ.
    /// </summary>
    public override void Translate(double dx, double dy)
    { for (int i = 0; i < Vertices.Count; i++) Vertices[i] = Vertices[i].Translated(dx, dy); }

    public override void Rotate(double cx, double cy, double a)
    { for (int i = 0; i < Vertices.Count; i++) Vertices[i] = Vertices[i].Rotated(cx, cy, a); }

    public override void Scale(double cx, double cy, double f)
    { for (int i = 0; i < Vertices.Count; i++) Vertices[i] = Vertices[i].Scaled(cx, cy, f); }

    public override void TranslateZ(double dz)
    { for (int i = 0; i < Vertices.Count; i++) Vertices[i] = Vertices[i].Elevated(dz); }
}

public sealed class DrawingCircle : DrawingEntity
{
    public Vertex Center { get; set; }
    public double Radius { get; set; }
    public override DrawingEntity Clone() => new DrawingCircle { Center = Center, Radius = Radius, Layer = Layer, Color = Color };
    public override void Translate(double dx, double dy) => Center = Center.Translated(dx, dy);
    public override void Rotate(double cx, double cy, double a) => Center = Center.Rotated(cx, cy, a);
    public override void Scale(double cx, double cy, double f) { Center = Center.Scaled(cx, cy, f); Radius *= f; }
    public override void TranslateZ(double dz) => Center = Center.Elevated(dz);
}

public sealed class DrawingArc : DrawingEntity
{
    public Vertex Center { get; set; }
    public double Radius { get; set; }
    public double StartAngleDeg { get; set; }
    public double EndAngleDeg { get; set; }
    public override DrawingEntity Clone() => new DrawingArc
    {
        Center = Center, Radius = Radius, StartAngleDeg = StartAngleDeg, EndAngleDeg = EndAngleDeg,
        Layer = Layer, Color = Color
    };
    public override void Translate(double dx, double dy) => Center = Center.Translated(dx, dy);
    /// <summary>
    /// The angle a is in radians, while the arc stores degrees, so the centre is rotated and both
    /// end angles are shifted by the same amount; for example a = π/2 turns a 0°–90° arc into
    /// 90°–180°.
    /// </summary>
    public override void Rotate(double cx, double cy, double a)
    {
        Center = Center.Rotated(cx, cy, a);
        double dd = a * 180.0 / Math.PI;
        StartAngleDeg = Norm360(StartAngleDeg + dd);
        EndAngleDeg = Norm360(EndAngleDeg + dd);
    }
    public override void Scale(double cx, double cy, double f) { Center = Center.Scaled(cx, cy, f); Radius *= f; }
    public override void TranslateZ(double dz) => Center = Center.Elevated(dz);
    /// <summary>
    /// C# % keeps the sign of the dividend, so negative results are shifted up by 360; -30 stays
    /// -30 after % and becomes 330, and 370 becomes 10. Results fall in [0, 360).
    /// </summary>
    private static double Norm360(double d) { d %= 360; return d < 0 ? d + 360 : d; }
}

public sealed class DrawingText : DrawingEntity
{
    public Vertex Position { get; set; }
    public string Value { get; set; } = "";
    /// <summary>
    /// The default is 2.5 world units, and Scale multiplies it along with the insertion point.
    /// </summary>
    public double Height { get; set; } = 2.5; // cap height
    public bool Bold { get; set; }
    public bool Italic { get; set; }
    public override DrawingEntity Clone() => new DrawingText
    {
        Position = Position, Value = Value, Height = Height, Bold = Bold, Italic = Italic,
        Layer = Layer, Color = Color
    };
    public override void Translate(double dx, double dy) => Position = Position.Translated(dx, dy);
    public override void Rotate(double cx, double cy, double a) => Position = Position.Rotated(cx, cy, a);
    public override void Scale(double cx, double cy, double f) { Position = Position.Scaled(cx, cy, f); Height *= f; }
    public override void TranslateZ(double dz) => Position = Position.Elevated(dz);
}

/// <summary>A measurement callout (length / horizontal / vertical) with a label.</summary>
public sealed class DrawingDimension : DrawingEntity
{
    public DimKind Kind { get; set; }
    public Vertex P1 { get; set; }
    public Vertex P2 { get; set; }
    /// <summary>
    /// Translate, Rotate and Scale apply the same operation to all three points, so this offset
    /// point keeps its place relative to P1 and P2.
    /// </summary>
    public Vertex P3 { get; set; }      // dim-line location (offset from P1–P2)
    public double TextHeight { get; set; } = 2.0;
    public double ArrowSize { get; set; }
    public int Decimals { get; set; } = 3;
    public string? Override { get; set; }        // user text override (null/empty = auto)
    public override DrawingEntity Clone() => new DrawingDimension
    {
        Kind = Kind, P1 = P1, P2 = P2, P3 = P3, TextHeight = TextHeight,
        ArrowSize = ArrowSize, Decimals = Decimals, Override = Override, Layer = Layer, Color = Color
    };

    /// <summary>
    /// The tuple assignment computes all three new points from the old values before assigning any
    /// of them.
    /// </summary>
    public override void Translate(double dx, double dy)
        => (P1, P2, P3) = (P1.Translated(dx, dy), P2.Translated(dx, dy), P3.Translated(dx, dy));

    public override void Rotate(double cx, double cy, double a)
        => (P1, P2, P3) = (P1.Rotated(cx, cy, a), P2.Rotated(cx, cy, a), P3.Rotated(cx, cy, a));

    /// <summary>
    /// Text height and arrow size scale with the geometry; Decimals and Override are left
    /// unchanged.
    /// </summary>
    public override void Scale(double cx, double cy, double f)
    {
        (P1, P2, P3) = (P1.Scaled(cx, cy, f), P2.Scaled(cx, cy, f), P3.Scaled(cx, cy, f));
        TextHeight *= f;
        ArrowSize *= f;
    }

    public override void TranslateZ(double dz)
        => (P1, P2, P3) = (P1.Elevated(dz), P2.Elevated(dz), P3.Elevated(dz));
}

/// <summary>Mutable world-space drawing with layer registry.</summary>
public sealed class DrawingModel
{
    /// <summary>
    /// Each entity kind has its own list, and Add and Remove pick the list by runtime type, so
    /// entities should be added through Add rather than these lists so the layer set and the entity
    /// count stay in step.
    /// </summary>
    public List<DrawingPoint> Points { get; } = new();
    public List<DrawingLine> Lines { get; } = new();
    public List<DrawingPolyline> Polylines { get; } = new();
    public List<DrawingCircle> Circles { get; } = new();
    public List<DrawingArc> Arcs { get; } = new();
    public List<DrawingText> Texts { get; } = new();
    public List<DrawingDimension> Dimensions { get; } = new();
    public List<DrawingImage> Images { get; } = new();
    /// <summary>Layer names referenced by entities.</summary>
    public HashSet<string> Layers { get; } = new();

    /// <summary>Layer name → layer colour (null = no explicit colour).</summary>
    public Dictionary<string, uint?> LayerColors { get; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>3D triangle surfaces (DXF 3DFACE / LandXML Surface Definition).</summary>
    public List<SurfaceMesh> Surfaces { get; } = new();

    /// <summary>
    /// Images are yielded first, then points, lines, polylines, circles, arcs, texts and
    /// dimensions; Surfaces are not entities and are not included.
    /// </summary>
    public IEnumerable<DrawingEntity> AllEntities()
    {
        foreach (var e in Images) yield return e;
        foreach (var e in Points) yield return e;
        foreach (var e in Lines) yield return e;
        foreach (var e in Polylines) yield return e;
        foreach (var e in Circles) yield return e;
        foreach (var e in Arcs) yield return e;
        foreach (var e in Texts) yield return e;
        foreach (var e in Dimensions) yield return e;
    }

    /// <summary>
    /// An entity of a type not in the switch is added to no list, but its layer is still recorded
    /// and it still counts toward EntityCap.
    /// </summary>
    public void Add(DrawingEntity e)
    {
        switch (e)
        {
            case DrawingPoint p: Points.Add(p); break;
            case DrawingLine l: Lines.Add(l); break;
            case DrawingPolyline pl: Polylines.Add(pl); break;
            case DrawingCircle c: Circles.Add(c); break;
            case DrawingArc a: Arcs.Add(a); break;
            case DrawingText t: Texts.Add(t); break;
            case DrawingDimension d: Dimensions.Add(d); break;
            case DrawingImage im: Images.Add(im); break;
        }
        Layers.Add(e.Layer);
        // The counter is incremented before the comparison and the entity is already in its list
        // when the exception is thrown; with EntityCap = 1000 the 1001st call throws with
        // CountReached = 1001.
        if (++_entityCount > EntityCap) throw new DrawingTooLargeException(_entityCount);
    }

    /// <summary>Whether any entity (including rasters) sits on the named layer (case-insensitive).</summary>
    public bool LayerHasObjects(string layer)
    {
        // This scans every entity, so the cost grows with the drawing size, and the match ignores
        // case.
        foreach (var e in AllEntities())
            if (string.Equals(e.Layer, layer, StringComparison.OrdinalIgnoreCase)) return true;
        return false;
    }

    /// <summary>Remove an entity previously added.</summary>
    public void Remove(DrawingEntity e)
    {
        // Images is tested first here, while Add tests it last; the order does not change the
        // result because each entity matches one case.
        switch (e)
        {
            case DrawingImage im: Images.Remove(im); break;
            case DrawingPoint p: Points.Remove(p); break;
            case DrawingLine l: Lines.Remove(l); break;
            case DrawingPolyline pl: Polylines.Remove(pl); break;
            case DrawingCircle c: Circles.Remove(c); break;
            case DrawingArc a: Arcs.Remove(a); break;
            case DrawingText t: Texts.Remove(t); break;
            case DrawingDimension d: Dimensions.Remove(d); break;
        }
    }

    /// <summary>Max number of entities before import aborts (runaway/looped file).</summary>
    public int EntityCap { get; set; } = int.MaxValue;
    /// <summary>
    /// Counts successful Add calls for the cap check and is never reset by Remove.
    /// </summary>
    private int _entityCount;

    /// <summary>
    /// Human-readable notes recorded during import, e.g. object types that were
    /// skipped, so the user can see what was dropped.
    /// </summary>
    public List<string> ImportNotes { get; } = new();

    /// <summary>
    /// Conservative mesh cleanup: drop collinear-redundant vertices, sub-resolution
    /// segments and empty labels. Threshold is relative to the drawing's extent, so
    /// dense contour geometry isn't over-simplified. Returns the count removed.
    /// </summary>
    public int Simplify()
    {
        // An empty drawing has no extents, so nothing is removed.
        var ext = Extents();
        if (ext is null) return 0;
        var (minX, minY, maxX, maxY) = ext.Value;
        double span = Math.Sqrt((maxX - minX) * (maxX - minX) + (maxY - minY) * (maxY - minY));
        // For a drawing spanning 300 by 400 units, the diagonal is 500, tol is 0.05 and tolSq is
        // 0.0025.
        double tol = span * 0.0001;              // 1 in 10,000 of the drawing extent
        // A drawing whose extents collapse to a single point gives tol = 0, so no simplification
        // is attempted.
        if (tol <= 0) return 0;
        double tolSq = tol * tol;
        int removed = 0;

        foreach (var pl in Polylines)
        {
            var v = pl.Vertices;
            // Polylines with four or fewer vertices are left unchanged.
            if (v.Count <= 4) continue;
            var keep = new List<Vertex>(v.Count) { v[0] };
            // A vertex is kept only if it is at least tol away in XY from the last kept vertex,
            // not from its immediate neighbour, so a run of tiny steps is thinned until the
            // distance builds up; Z is ignored.
            for (int i = 1; i < v.Count - 1; i++)
            {
                var a = keep[^1];
                double dx = v[i].X - a.X, dy = v[i].Y - a.Y;
                if (dx * dx + dy * dy >= tolSq) keep.Add(v[i]);
            }
            // The last vertex is always kept even if it is closer than tol to the previous kept
            // one, so the polyline keeps both endpoints.
            keep.Add(v[^1]);
            if (keep.Count < v.Count)
            {
                v.Clear(); v.AddRange(keep);
                // This adds one per polyline that lost vertices, not the number of vertices
                // dropped.
                removed++;
            }
        }
        removed += Lines.RemoveAll(l =>
        {
            double dx = l.End.X - l.Start.X, dy = l.End.Y - l.Start.Y, dz = l.End.Z - l.Start.Z;
            // The test uses the squared 3D length, so lines shorter than about 1e-6 units are
            // removed, including ones that differ only in Z.
            return dx * dx + dy * dy + dz * dz < 1e-12;
        });
        // Texts that are null, empty or only whitespace are removed; their count is added to the
        // total.
        removed += Texts.RemoveAll(t => string.IsNullOrWhiteSpace(t.Value));
        return removed;
    }

    public (double minX, double minY, double maxX, double maxY)? Extents()
    {
        // The bounds start at opposite extremes so that the first accumulated point sets all four.
        double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
        bool any = false;

        void Acc(double x, double y)
        {
            any = true;
            if (x < minX) minX = x; if (y < minY) minY = y;
            if (x > maxX) maxX = x; if (y > maxY) maxY = y;
        }

        foreach (var p in Points) Acc(p.Position.X, p.Position.Y);
        foreach (var l in Lines) { Acc(l.Start.X, l.Start.Y); Acc(l.End.X, l.End.Y); }
        foreach (var pl in Polylines) foreach (var v in pl.Vertices) Acc(v.X, v.Y);
        // Circles add their full square bounding box.
        foreach (var c in Circles) { Acc(c.Center.X - c.Radius, c.Center.Y - c.Radius); Acc(c.Center.X + c.Radius, c.Center.Y + c.Radius); }
        // Arcs add the full circle's bounding box regardless of their start and end angles, so the
        // extents can be larger than the drawn arc.
        foreach (var a in Arcs) { Acc(a.Center.X - a.Radius, a.Center.Y - a.Radius); Acc(a.Center.X + a.Radius, a.Center.Y + a.Radius); }
        // Only the text insertion point is counted; the text's height and width do not widen the
        // extents.
        foreach (var t in Texts) Acc(t.Position.X, t.Position.Y);
        foreach (var d in Dimensions) { Acc(d.P1.X, d.P1.Y); Acc(d.P2.X, d.P2.Y); Acc(d.P3.X, d.P3.Y); }
        // Images add their lower-left corner and the corner offset by Width and Height.
        foreach (var im in Images) { Acc(im.Position.X, im.Position.Y); Acc(im.Position.X + im.Width, im.Position.Y + im.Height); }

        // Returns null when no entity supplied a point; surfaces never contribute.
        return any ? (minX, minY, maxX, maxY) : null;
    }

}

/// <summary>A surface triangle mesh (LandXML Surface Definition / DXF 3DFACE).</summary>
public sealed class SurfaceMesh
{
    public string Name { get; set; } = "Surface";
    public List<(Vertex A, Vertex B, Vertex C)> Triangles { get; } = new();
    /// <summary>AARRGGBB colour used when drawing in 3D.</summary>
    public uint Color { get; set; } = 0xFF3F9C6B;
}

/// <summary>Thrown when a drawing exceeds the safe object limit (e.g. a looped or corrupt file).</summary>
public sealed class DrawingTooLargeException : Exception
{
    public int CountReached { get; }
    /// <summary>
    /// The message formats the count with thousands separators for the current culture.
    /// </summary>
    public DrawingTooLargeException(int countReached)
        : base($"Drawing exceeds the safe size limit (reached {countReached:N0} objects).")
        => CountReached = countReached;
}
