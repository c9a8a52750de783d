/*
 * Reads an ASCII DXF file into a DrawingModel for preview. ReadPairs turns the file into one list
 * of (group code, value) tuples, and three scans then run over that same list: ParseBlocks builds
 * block definitions, ParseLayers collects layer names and colors from TABLES, and ScanEntities
 * walks ENTITIES. In ENTITIES, INSERT goes to ReadInsert and every other entity goes to
 * ReadEntity. Each reader returns the index of the next 0-group so the calling loop resumes there.
 * Colors go through ColorOf, which uses a ByBlock sentinel that an INSERT replaces and that Read
 * clears at the end.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BelvoVex.Core.Io;

/// <summary>
/// Dependency-free, ASCII-only DXF reader for the preview. Parses code/value
/// pairs and extracts model-space LINE/LWPOLYLINE/POLYLINE/TEXT/MTEXT/POINT/CIRCLE/ARC
/// and expands INSERT (block references).
/// </summary>
public static class DxfTextReader
{
    /// <summary>
    /// One block definition: its base point and the entities already read from its body, with any
    /// nested INSERTs already expanded. ReadInsert clones these entities and places the base point
    /// on each insertion point.
    /// </summary>
    private readonly record struct BlockDef(double BaseX, double BaseY, List<DrawingEntity> Entities);

    /// <summary>Reads a DXF file at <paramref name="path"/> and returns the parsed model-space geometry.</summary>
    public static DrawingModel Read(string path)
    {
        // The pair list is read once and shared read-only by every later pass.
        var pairs = ReadPairs(path);
        // Blocks must exist before ScanEntities runs, because ReadInsert looks each block up by
        // name and draws nothing for a name it cannot find.
        var blocks = ParseBlocks(pairs);
        var m = new DrawingModel();

        ParseLayers(pairs, m);
        ScanEntities(pairs, m, blocks);
        // Anything still ByBlock here never received an INSERT color, for example a model-space
        // entity with ACI 0 or an INSERT that was itself ByBlock. Null makes it render with its
        // layer color.
        foreach (var e in m.AllEntities()) if (e.Color == ByBlock) e.Color = null; // BYBLOCK outside a block

        // S defaults a missing layer group to "0", so entities can name layer "0" even when TABLES
        // never declared it.
        if (!m.Layers.Contains("0")) m.Layers.Add("0");

        return m;
    }

    // ------------------------------------------------------------------
    // TABLES/LAYER
    // ------------------------------------------------------------------

    private static void ParseLayers(List<(int code, string value)> pairs, DrawingModel m)
    {
        var inTables = false;
        for (var i = 0; i < pairs.Count; i++)
        {
            var (code, val) = pairs[i];
            if (code == 0 && val == "SECTION")
            {
                // The section name is taken only when the next pair has code 2, and the i++ skips
                // that pair either way.
                var name = i + 1 < pairs.Count && pairs[i + 1].code == 2 ? pairs[i + 1].value : "";
                inTables = name == "TABLES";
                i++;
            }
            else if (code == 0 && val == "ENDSEC")
            {
                inTables = false;
            }
            else if (inTables && code == 0 && val == "LAYER")
            {
                var j = i + 1;
                var body = new List<(int, string)>();
                // A table record's groups run up to the next 0-group, which starts the next record
                // or ENDTAB.
                while (j < pairs.Count && pairs[j].code != 0) { body.Add(pairs[j]); j++; }
                var name = S(body, 2, "");
                var colorIndex = I(body, 62, 7); // standard DXF ACI layer color; unset defaults to 7
                if (name.Length > 0)
                {
                    m.Layers.Add(name);
                    // An index outside 1..255, such as a negative value on a layer that is turned
                    // off, stores null rather than a color.
                    m.LayerColors[name] = colorIndex is >= 1 and <= 255 ? AciColors.ToArgb(colorIndex) : null;
                }
                // Setting i to j - 1 lets the loop's i++ land on the 0-group that ended this
                // record.
                i = j - 1;
            }
        }
    }

    /// <summary>Marks a BYBLOCK (ACI 0) entity until an INSERT gives it its color; no ARGB color is 0.</summary>
    private const uint ByBlock = 0u;

    /// <summary>
    /// Entity/layer color: true color (DXF 420) wins, else standard ACI (62).
    /// 0 → <see cref="ByBlock"/>. Unset or another index outside 1..255 (256, negative/off layer) → null,
    /// i.e. render with the layer color.
    /// </summary>
    private static uint? ColorOf(List<(int code, string value)> body)
    {
        // True color wins: the first parsable 420 value keeps its low 24 bits and is forced
        // opaque. For example, 16711680 becomes 0xFFFF0000.
        foreach (var (code, val) in body)
            if (code == 420 && int.TryParse(val, NumberStyles.Integer, CultureInfo.InvariantCulture, out var tc))
                return 0xFF000000u | ((uint)tc & 0x00FFFFFFu);
        // Only the first parsable 62 is used. 1..255 maps to ARGB, 0 maps to ByBlock, and 256 or
        // negative values fall through to null.
        foreach (var (code, val) in body)
            if (code == 62 && int.TryParse(val, NumberStyles.Integer, CultureInfo.InvariantCulture, out var ci))
                return ci is >= 1 and <= 255 ? AciColors.ToArgb(ci) : ci == 0 ? ByBlock : null;
        return null;
    }

    // ------------------------------------------------------------------
    // BLOCKS section — parsed before ENTITIES so INSERTs can resolve by name.
    // ------------------------------------------------------------------

    private static Dictionary<string, BlockDef> ParseBlocks(List<(int code, string value)> pairs)
    {
        // Block names are matched case-insensitively. A later BLOCK with the same name replaces
        // the earlier entry.
        var blocks = new Dictionary<string, BlockDef>(StringComparer.OrdinalIgnoreCase);
        var inBlocks = false;

        for (var i = 0; i < pairs.Count; i++)
        {
            var (code, val) = pairs[i];
            if (code == 0 && val == "SECTION")
            {
                var name = i + 1 < pairs.Count && pairs[i + 1].code == 2 ? pairs[i + 1].value : "";
                inBlocks = name == "BLOCKS";
                i++;
            }
            else if (code == 0 && val == "ENDSEC")
            {
                inBlocks = false;
            }
            else if (inBlocks && code == 0 && val == "BLOCK")
            {
                // Block header: its own 0-group span, holding name, anchor point and flags.
                var hdrEnd = i + 1;
                var header = new List<(int, string)>();
                // Group 2 gives the name, and groups 10/20 give the base point; a missing point
                // defaults to 0,0.
                while (hdrEnd < pairs.Count && pairs[hdrEnd].code != 0) { header.Add(pairs[hdrEnd]); hdrEnd++; }
                var name = S(header, 2, "");
                var baseX = D(header, 10);
                var baseY = D(header, 20);

                var j = hdrEnd;
                var entities = new DrawingModel(); // reuse model as a block-local entity sink
                // A nested INSERT explodes the blocks defined above this one.
                while (j < pairs.Count && !(pairs[j].code == 0 && pairs[j].value == "ENDBLK"))
                {
                    // Each reader consumes one whole entity and returns the index of the next
                    // 0-group. The else branch only steps over stray non-zero pairs.
                    if (pairs[j].code == 0) j = pairs[j].value == "INSERT" ? ReadInsert(pairs, j, entities, blocks) : ReadEntity(pairs, j, entities);
                    else j++;
                }
                // Skip the ENDBLK span itself (handle/layer groups until the next entity).
                if (j < pairs.Count && pairs[j].code == 0 && pairs[j].value == "ENDBLK")
                {
                    j++;
                    while (j < pairs.Count && pairs[j].code != 0) j++;
                }

                // A block with no name is dropped, but its span has still been consumed.
                if (name.Length > 0)
                    blocks[name] = new BlockDef(baseX, baseY, entities.AllEntities().ToList());

                // The outer loop's i++ then resumes at the first pair after the ENDBLK span.
                i = j - 1;
            }
        }

        return blocks;
    }

    // ------------------------------------------------------------------
    // ENTITIES section
    // ------------------------------------------------------------------

    private static void ScanEntities(List<(int code, string value)> pairs, DrawingModel m,
        Dictionary<string, BlockDef> blocks)
    {
        var inEntities = false;
        // The loop body moves i itself, because entity readers jump ahead by whole spans.
        for (var i = 0; i < pairs.Count; )
        {
            var (code, val) = pairs[i];
            if (code == 0 && val == "SECTION")
            {
                var name = i + 1 < pairs.Count && pairs[i + 1].code == 2 ? pairs[i + 1].value : "";
                inEntities = name == "ENTITIES";
                // Skips both SECTION and the pair after it, assuming that pair is the name.
                i += 2;
                continue;
            }
            if (code == 0 && val == "ENDSEC")
            {
                inEntities = false;
                i++;
                continue;
            }
            // Outside ENTITIES, and for non-zero groups, the loop just advances one pair.
            if (!inEntities || code != 0) { i++; continue; }

            // Both readers return the index just past the entity, so the next iteration starts on
            // a 0-group.
            i = val == "INSERT"
                ? ReadInsert(pairs, i, m, blocks)
                : ReadEntity(pairs, i, m);
        }
    }

    /// <summary>
    /// INSERT. Explodes the block (each block primitive transformed and
    /// copied into the model) — the fastest path for a preview. An INSERT whose
    /// block isn't found in the BLOCKS section is skipped.
    /// </summary>
    private static int ReadInsert(List<(int code, string value)> pairs, int start, DrawingModel m,
        Dictionary<string, BlockDef> blocks)
    {
        var i = start + 1;
        var body = new List<(int, string)>();
        while (i < pairs.Count && pairs[i].code != 0) { body.Add(pairs[i]); i++; }

        var name = S(body, 2, "");
        var ix = D(body, 10);
        var iy = D(body, 20);
        var iz = D(body, 30);
        // Only group 41 is read, and it is applied as a single factor about the base point. It
        // defaults to 1 when absent.
        var sx = D(body, 41, 1);

        var rotDeg = D(body, 50);
        // Group 50 is in degrees; for example, 90 becomes π/2 before being passed to Rotate.
        var rotRad = rotDeg * Math.PI / 180.0;

        // Block entities on layer "0" take the INSERT's layer, and BYBLOCK entities
        // take the INSERT's color. Read once, reused per-entity.
        var insertLayer = S(body, 8);
        var insertColor = ColorOf(body);

        if (blocks.TryGetValue(name, out var def))
        {
            // Explode: transform each block primitive into the model, no block indirection.
            foreach (var src in def.Entities)
            {
                // The clone keeps the stored block entities untouched, so the same definition can
                // be reused by later INSERTs.
                var dst = src.Clone();
                // Identity scale and rotation are skipped using small tolerances. Both pivot on
                // the block base point before any translation.
                if (Math.Abs(sx - 1.0) > 1e-9) dst.Scale(def.BaseX, def.BaseY, sx);
                if (Math.Abs(rotRad) > 1e-12) dst.Rotate(def.BaseX, def.BaseY, rotRad);
                // The offset moves the base point onto the insertion point. For example, base
                // (1,0) and insertion (10,5) give a shift of (9,5).
                dst.Translate(ix - def.BaseX, iy - def.BaseY);
                if (Math.Abs(iz) > 1e-9) dst.TranslateZ(iz);
                if (string.Equals(dst.Layer, "0", StringComparison.Ordinal)) dst.Layer = insertLayer;
                // If the INSERT has no color, the entity becomes null (layer color). If the INSERT
                // is ByBlock itself, the sentinel passes on to an outer INSERT or to Read.
                if (dst.Color == ByBlock) dst.Color = insertColor;
                m.Add(dst);
            }
        }

        // An INSERT naming an unknown block adds nothing, but its span is still consumed so
        // scanning continues.
        return i;
    }

    /// <summary>Reads one model-space entity starting at <paramref name="start"/>; returns the index after it.</summary>
    private static int ReadEntity(List<(int code, string value)> pairs, int start, DrawingModel m)
    {
        // Types not listed in the switch add nothing, but their span is still skipped through j.
        var type = pairs[start].value;
        var j = start + 1;
        var body = new List<(int, string)>();
        while (j < pairs.Count && pairs[j].code != 0) { body.Add(pairs[j]); j++; }
        switch (type)
        {
            // Coordinates missing from the body default to 0 through D.
            case "LINE":
                m.Add(new DrawingLine
                {
                    Start = new Vertex(D(body, 10), D(body, 20), D(body, 30)),
                    End = new Vertex(D(body, 11), D(body, 21), D(body, 31)),
                    Layer = S(body, 8),
                    Color = ColorOf(body),
                });
                break;
            case "POINT":
                m.Add(new DrawingPoint
                {
                    Position = new Vertex(D(body, 10), D(body, 20), D(body, 30)),
                    Layer = S(body, 8),
                    Color = ColorOf(body),
                });
                break;
            case "CIRCLE":
                m.Add(new DrawingCircle
                {
                    Center = new Vertex(D(body, 10), D(body, 20), D(body, 30)),
                    Radius = D(body, 40),
                    Layer = S(body, 8),
                    Color = ColorOf(body),
                });
                break;
            case "ARC":
                m.Add(new DrawingArc
                {
                    Center = new Vertex(D(body, 10), D(body, 20), D(body, 30)),
                    Radius = D(body, 40),
                    StartAngleDeg = D(body, 50),
                    EndAngleDeg = D(body, 51),
                    Layer = S(body, 8),
                    Color = ColorOf(body),
                });
                break;
            // Height falls back to 2.5 when group 40 is absent or unparsable.
            case "TEXT":
                m.Add(new DrawingText
                {
                    Position = new Vertex(D(body, 10), D(body, 20), D(body, 30)),
                    Value = S(body, 1, ""),
                    Height = D(body, 40, 2.5),
                    Layer = S(body, 8),
                    Color = ColorOf(body),
                });
                break;
            case "MTEXT":
                m.Add(new DrawingText
                {
                    Position = new Vertex(D(body, 10), D(body, 20), D(body, 30)),
                    Value = CleanMText(ConcatText(body)),
                    Height = D(body, 40, 2.5),
                    Layer = S(body, 8),
                    Color = ColorOf(body),
                });
                break;
            case "LWPOLYLINE":
            {
                // coords in repeated 10/20 pairs within this span
                var poly = new DrawingPolyline
                {
                    Closed = (I(body, 70) & 1) != 0,
                    Layer = S(body, 8),
                    Color = ColorOf(body),
                };
                // A vertex is formed only when a 20 follows a 10. A 10 without its 20 is
                // overwritten by the next 10. Z is always 0.
                double? pendingX = null;
                foreach (var (code, val) in body)
                {
                    if (code == 10) pendingX = ParseD(val);
                    else if (code == 20 && pendingX.HasValue)
                    {
                        poly.Vertices.Add(new Vertex(pendingX.Value, ParseD(val), 0));
                        pendingX = null;
                    }
                }
                // A polyline with fewer than two vertices is discarded here, and in the POLYLINE
                // case below.
                if (poly.Vertices.Count >= 2) m.Add(poly);
                break;
            }
            case "POLYLINE":
            {
                // Legacy 2D polyline: header has 0=POLYLINE, then VERTEX spans, then SEQEND.
                var poly = new DrawingPolyline
                {
                    Closed = (I(body, 70) & 1) != 0,
                    Layer = S(body, 8),
                    Color = ColorOf(body),
                };
                // The POLYLINE header body stopped at the first 0-group, so j sits on the first
                // VERTEX. Each VERTEX span is then read in turn.
                while (j < pairs.Count && pairs[j].code == 0 && pairs[j].value == "VERTEX")
                {
                    var vj = j + 1;
                    var vbody = new List<(int, string)>();
                    while (vj < pairs.Count && pairs[vj].code != 0) { vbody.Add(pairs[vj]); vj++; }
                    poly.Vertices.Add(new Vertex(D(vbody, 10), D(vbody, 20), D(vbody, 30)));
                    j = vj;
                }
                // The SEQEND span, including its trailing groups, is consumed so it does not reach
                // ScanEntities as an entity.
                if (j < pairs.Count && pairs[j].code == 0 && pairs[j].value == "SEQEND")
                {
                    j++;
                    while (j < pairs.Count && pairs[j].code != 0) j++;
                }
                if (poly.Vertices.Count >= 2) m.Add(poly);
                break;
            }
        }

        return j;
    }

    // ------------------------------------------------------------------
    // Pair reading / group accessors
    // ------------------------------------------------------------------

    private static List<(int code, string value)> ReadPairs(string path)
    {
        // The whole file is held in memory as lines, and every pair is built from two consecutive
        // lines.
        var lines = File.ReadAllLines(path);

        // A binary DXF starts with the "AutoCAD Binary DXF" sentinel and cannot be parsed as text.
        if (lines.Length > 0 && lines[0].TrimStart().StartsWith("AutoCAD Binary", StringComparison.Ordinal))
            throw new NotSupportedException(
                "Binary DXF is not supported — please save the file as ASCII DXF.");

        var result = new List<(int, string)>(lines.Length / 2 + 1);
        // The bound i + 1 < Length drops a trailing unpaired line.
        for (var i = 0; i + 1 < lines.Length; i += 2)
        {
            if (!int.TryParse(lines[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var code))
            {
                // Header noise / malformed pair: re-align one line at a time.
                i -= 1;
                continue;
            }
            // Values are trimmed, so leading and trailing spaces in text are lost.
            result.Add((code, lines[i + 1].Trim()));
        }

        return result;
    }

    /// <summary>
    /// The first matching code wins. If its value is unparsable, def is returned without searching
    /// further.
    /// </summary>
    private static double D(List<(int code, string value)> body, int code, double def = 0)
    {
        foreach (var (c, val) in body)
            if (c == code) return ParseD(val, def);
        return def;
    }

    private static int I(List<(int code, string value)> body, int code, int def = 0)
    {
        // Unlike D, an unparsable match is skipped and the search goes on to the next occurrence.
        foreach (var (c, val) in body)
            if (c == code && int.TryParse(val, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n))
                return n;
        return def;
    }

    /// <summary>
    /// The "0" default matches layer group 8's fallback layer. An empty value also returns the
    /// default.
    /// </summary>
    private static string S(List<(int code, string value)> body, int code, string def = "0")
    {
        foreach (var (c, val) in body)
            if (c == code) return val.Length > 0 ? val : def;
        return def;
    }

    /// <summary>MTEXT description: code 3 segments are chunks, code 1 is the final tail.</summary>
    private static string ConcatText(List<(int code, string value)> body)
    {
        // All code 3 chunks are appended in file order, then the code 1 tail, whatever their
        // positions in the body.
        var sb = new StringBuilder();
        foreach (var (c, val) in body)
            if (c == 3) sb.Append(val);
        foreach (var (c, val) in body)
            if (c == 1) sb.Append(val);
        return sb.ToString();
    }

    /// <summary>
    /// Invariant culture keeps "." as the decimal separator under any system locale.
    /// </summary>
    private static double ParseD(string s, double def = 0)
        => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var n) ? n : def;

    /// <summary>Strips MTEXT paragraph/format codes down to a plain label.</summary>
    private static string CleanMText(string s)
        => s.Replace("\\P", " ")
            .Replace("\\p", " ")
            .Replace("{", "")
            .Replace("}", "")
            .Trim();
}
