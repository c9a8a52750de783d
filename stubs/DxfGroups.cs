// Shared by the netDxf and ACadSharp stand-ins (neither library is served by any registry here):
// reads an ASCII DXF into its (code, value) groups and into the layers, blocks and entities the
// stand-ins map, and computes the ACI palette. Own code, written from the stand-ins' callers.
using System.Globalization;

namespace StubDxf;

/// <summary>One DXF object: its type (group 0), its own groups, and the VERTEX/ATTRIB objects that follow it.</summary>
internal sealed class Rec
{
    public string Type = "";
    public List<(int Code, string Value)> G = new();
    public List<Rec> Subs = new();

    public string S(int code, string def = "") { foreach (var (c, v) in G) if (c == code) return v; return def; }
    public double D(int code, double def = 0) { foreach (var (c, v) in G) if (c == code) return double.Parse(v, CultureInfo.InvariantCulture); return def; }
    public int I(int code, int def = 0) => (int)D(code, def);
    /// <summary>The point in groups code, code+10, code+20.</summary>
    public (double X, double Y, double Z) P(int code) => (D(code), D(code + 10), D(code + 20));
    /// <summary>Every value of the group (e.g. the repeated vertex groups of an LWPOLYLINE).</summary>
    public List<double> All(int code) => G.Where(g => g.Code == code).Select(g => double.Parse(g.Value, CultureInfo.InvariantCulture)).ToList();

    /// <summary>Colour from 420 (true colour, index -1) or 62 (ACI; sign = layer off), else <paramref name="absent"/>.</summary>
    public (short Index, int Rgb) Color(short absent)
    {
        if (G.Any(g => g.Code == 420)) return (-1, I(420) & 0xFFFFFF);
        short i = (short)Math.Abs(I(62, absent));
        return (i, i is >= 1 and <= 255 ? Aci.Rgb(i) : 0);
    }
}

/// <summary>An ASCII DXF file: its groups, and the layer table, blocks and model-space entities in it.</summary>
internal sealed class DxfData
{
    public List<(int Code, string Value)> Groups = new();
    public List<Rec> Layers = new();
    public Dictionary<string, (Rec Head, List<Rec> Ents)> Blocks = new(StringComparer.OrdinalIgnoreCase);
    public List<Rec> Entities = new();

    /// <summary>Reads the file; throws on binary DXF or anything that is not code/value line pairs.</summary>
    public static DxfData Load(string path)
    {
        var lines = File.ReadAllLines(path);
        // Binary DXF is refused here, unlike netDxf and ACadSharp, which both read binary DXF
        // files.
        if (lines.Length > 0 && lines[0].StartsWith("AutoCAD Binary DXF", StringComparison.Ordinal))
            throw new NotSupportedException("Binary DXF is not supported.");
        var d = new DxfData();
        for (int i = 0; i + 1 < lines.Length; i += 2)
        {
            if (!int.TryParse(lines[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int code))
                throw new InvalidDataException($"Not an ASCII DXF: line {i + 1} is not a group code.");
            d.Groups.Add((code, lines[i + 1].Trim()));
        }
        var recs = new List<Rec>();
        foreach (var g in d.Groups)
            if (g.Code == 0) recs.Add(new Rec { Type = g.Value });
            else if (recs.Count > 0) recs[^1].G.Add(g);

        string section = "";
        List<Rec>? block = null;
        Rec? last = null;
        foreach (var r in recs)
        {
            switch (r.Type)
            {
                case "SECTION": section = r.S(2); break;
                case "ENDSEC": section = ""; break;
                case "SEQEND": break;
                case "VERTEX" or "ATTRIB": last?.Subs.Add(r); break;
                case "BLOCK": block = new(); d.Blocks[r.S(2)] = (r, block); break;
                case "ENDBLK": block = null; break;
                case "LAYER" when section == "TABLES": d.Layers.Add(r); break;
                default:
                    if (section == "BLOCKS" && block != null) block.Add(last = r);
                    else if (section == "ENTITIES") d.Entities.Add(last = r);
                    break;
            }
        }
        return d;
    }
}

/// <summary>Where an INSERT puts its block: off the base point, scaled, rotated (degrees), onto the insert point.</summary>
internal readonly record struct Place((double X, double Y, double Z) Base, (double X, double Y, double Z) At, double Sx, double Sy, double Sz, double RotDeg)
{
    public (double X, double Y, double Z) Of(double x, double y, double z)
    {
        double a = RotDeg * Math.PI / 180, c = Math.Cos(a), s = Math.Sin(a);
        x = (x - Base.X) * Sx; y = (y - Base.Y) * Sy;
        return (At.X + x * c - y * s, At.Y + x * s + y * c, At.Z + (z - Base.Z) * Sz);
    }

    /// <summary>The placement of INSERT <paramref name="ins"/> of the block whose header is <paramref name="head"/>.</summary>
    public static Place For(Rec ins, Rec head) =>
        new(head.P(10), ins.P(10), ins.D(41, 1), ins.D(42, 1), ins.D(43, 1), ins.D(50));
}

/// <summary>The AutoCAD Color Index palette, computed: 1–6 the primaries and secondaries, 7 white, 8/9 greys,
/// 10–249 24 hues of 15° × 5 brightness levels × full/half saturation, 250–255 greys.</summary>
internal static class Aci
{
    private static readonly int[] Levels = { 255, 204, 153, 127, 76 };

    /// <summary>0xRRGGBB of ACI index 1–255.</summary>
    public static int Rgb(int i) => i switch
    {
        < 1 or > 255 => throw new ArgumentOutOfRangeException(nameof(i)),
        < 7 => Hsv((i - 1) * 60, 1, 255),
        7 => Hsv(0, 0, 255),
        8 => Hsv(0, 0, 128),
        9 => Hsv(0, 0, 192),
        >= 250 => Hsv(0, 0, 51 + (i - 250) * 204 / 5),
        _ => Hsv((i / 10 - 1) * 15, i % 2 == 1 ? 0.5 : 1, Levels[i % 10 / 2]),
    };

    private static int Hsv(double h, double s, int v)
    {
        int sector = (int)(h / 60);
        double f = h / 60 - sector;
        int p = (int)(v * (1 - s)), q = (int)(v * (1 - s * f)), t = (int)(v * (1 - s * (1 - f)));
        var (r, g, b) = sector switch { 0 => (v, t, p), 1 => (q, v, p), 2 => (p, v, t), 3 => (p, q, v), 4 => (t, p, v), _ => (v, p, q) };
        return (r << 16) | (g << 8) | b;
    }
}
