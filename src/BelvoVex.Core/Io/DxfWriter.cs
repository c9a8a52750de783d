using System.Globalization;
using System.Text;

namespace BelvoVex.Core.Io;

/// <summary>
/// The faithful ASCII DXF writer: the LAYER table with each layer's colour, the points, lines,
/// polylines, circles, arcs and texts with their colours, and each surface as 3DFACEs on layer
/// <c>_SURF_&lt;name&gt;</c> — all that <see cref="DxfReader"/> and ACadSharp read back.
/// </summary>
public static class DxfWriter
{
    /// <summary>Writes <paramref name="model"/> to <paramref name="path"/> as ASCII DXF.</summary>
    public static void Save(DrawingModel model, string path)
    {
        var sb = new StringBuilder();
        // Doubles use "R" with the invariant culture so they read back to the same value and
        // always use '.' as the decimal point.
        void G(int code, object value) => sb.Append(code).Append('\n')
            .Append(value is double d ? d.ToString("R", CultureInfo.InvariantCulture) : value).Append('\n');
        void P(int code, Vertex v) { G(code, v.X); G(code + 10, v.Y); G(code + 20, v.Z); }
        void Color(uint? c)
        {
            if (c is not uint argb) return;
            // An exact ACI match is written as group 62. Any other colour goes out as group 420
            // with alpha dropped, e.g. 0xFF00FF00 gives 65280.
            if (AciColors.TryToIndex(argb, out int aci)) G(62, aci);
            else G(420, (int)(argb & 0xFFFFFF));
        }
        void Ent(string type, DrawingEntity e) { G(0, type); G(8, e.Layer); Color(e.Color); }

        G(0, "SECTION"); G(2, "HEADER"); G(9, "$ACADVER"); G(1, "AC1018"); G(0, "ENDSEC"); // R2004: has true colour
        G(0, "SECTION"); G(2, "TABLES"); G(0, "TABLE"); G(2, "LAYER");
        var layers = model.Layers.Select(l => (l, model.LayerColors.GetValueOrDefault(l)))
            .Concat(model.Surfaces.Select(s => ("_SURF_" + s.Name, (uint?)s.Color)));
        foreach (var (name, color) in layers)
        {
            G(0, "LAYER"); G(2, name);
            // A layer without a colour is written as ACI 7. An entity without a colour writes no
            // colour group at all.
            if (color is null) G(62, 7); else Color(color);
        }
        G(0, "ENDTAB"); G(0, "ENDSEC");

        G(0, "SECTION"); G(2, "ENTITIES");
        foreach (var p in model.Points) { Ent("POINT", p); P(10, p.Position); }
        foreach (var l in model.Lines) { Ent("LINE", l); P(10, l.Start); P(11, l.End); }
        foreach (var pl in model.Polylines)
        {
            // LWPOLYLINE holds a single elevation in group 38, so it is used only when every
            // vertex shares the first vertex's Z. Otherwise the polyline goes out as a 3D POLYLINE
            // with VERTEX records.
            double z = pl.Vertices.FirstOrDefault().Z;
            if (pl.Vertices.All(v => v.Z == z))
            {
                Ent("LWPOLYLINE", pl); G(90, pl.Vertices.Count); G(70, pl.Closed ? 1 : 0); G(38, z);
                foreach (var v in pl.Vertices) { G(10, v.X); G(20, v.Y); }
                continue;
            }
            // Flag 8 marks a 3D polyline and adding 1 closes it. Group 66 = 1 says VERTEX records
            // follow, and vertex flag 32 marks each one as a 3D vertex.
            Ent("POLYLINE", pl); G(66, 1); P(10, default); G(70, pl.Closed ? 9 : 8);
            foreach (var v in pl.Vertices) { G(0, "VERTEX"); G(8, pl.Layer); P(10, v); G(70, 32); }
            G(0, "SEQEND"); G(8, pl.Layer);
        }
        foreach (var c in model.Circles) { Ent("CIRCLE", c); P(10, c.Center); G(40, c.Radius); }
        foreach (var a in model.Arcs) { Ent("ARC", a); P(10, a.Center); G(40, a.Radius); G(50, a.StartAngleDeg); G(51, a.EndAngleDeg); }
        foreach (var t in model.Texts)
        {
            // A TEXT value holds one line; a text with line breaks goes out as MTEXT with \P breaks.
            bool multi = t.Value.Contains('\n');
            Ent(multi ? "MTEXT" : "TEXT", t); P(10, t.Position); G(40, t.Height);
            G(1, multi ? t.Value.Replace("\r", "").Replace("\n", "\\P") : t.Value);
        }
        foreach (var s in model.Surfaces)
            foreach (var (a, b, c) in s.Triangles)
            {
                // Faces carry no colour group, so they show the colour of their _SURF_ layer.
                G(0, "3DFACE"); G(8, "_SURF_" + s.Name);
                // A 3DFACE always takes four corners; repeating the third makes it a triangle.
                P(10, a); P(11, b); P(12, c); P(13, c);
            }
        G(0, "ENDSEC"); G(0, "EOF");
        File.WriteAllText(path, sb.ToString());
    }
}
