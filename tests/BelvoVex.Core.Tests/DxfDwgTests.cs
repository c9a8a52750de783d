/*
 * Exercises DXF and DWG input and output. Each test writes its input into its own temporary
 * directory, reads it back through DxfReader, AcadDwgReader or DwgToDxfConverter, and checks the
 * resulting DrawingModel. xUnit makes a new instance for each test, so each test gets a fresh
 * directory, and Dispose deletes it. Round-trip tests build the model twice with Sample and
 * compare the two with AssertSame, which turns each model into an ordered list of description
 * strings. Text inputs use '|' as a separator, and Write turns each one into a newline, giving one
 * DXF group code or value per line.
 */
using BelvoVex.Core.Io;

namespace BelvoVex.Core.Tests;

/// <summary>DXF/DWG open and save through the project's readers and writers (and the stand-in libraries/converter).</summary>
public sealed class DxfDwgTests : IDisposable
{
    // A layer colour, a block TREE (base 1,1) inserted at 10,20 scaled 2 and turned 90°, a point and its ID label,
    // a surface face (which only the library path reads).
    private const string Site =
        "0|SECTION|2|TABLES|0|TABLE|2|LAYER|0|LAYER|2|Walls|62|1|0|LAYER|2|PointID|62|7|0|ENDTAB|0|ENDSEC|" +
        "0|SECTION|2|BLOCKS|0|BLOCK|2|TREE|10|1|20|1|30|0|0|CIRCLE|8|0|10|1|20|1|30|0|40|0.5|" +
        "0|LINE|8|Walls|10|1|20|1|30|0|11|2|21|1|31|0|0|ENDBLK|0|ENDSEC|" +
        "0|SECTION|2|ENTITIES|0|INSERT|8|Trees|2|TREE|10|10|20|20|30|0|41|2|42|2|50|90|" +
        "0|POINT|8|Points|10|100|20|200|30|5|0|TEXT|8|PointID|10|100.5|20|200.5|30|0|40|0.5|1|P17|" +
        "0|3DFACE|8|_SURF_EG|10|0|20|0|30|1|11|1|21|0|31|2|12|0|22|1|32|3|13|0|23|1|33|3|0|ENDSEC|0|EOF";

    /// <summary>
    /// The prefix differs from the converter's staging folders, so the staging test, which counts
    /// the temp folders carrying that other prefix, never counts these.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("belvovex_test_").FullName;

    /// <summary>
    /// The recursive delete also removes subfolders such as out, along with converted DXFs.
    /// </summary>
    public void Dispose() => Directory.Delete(_dir, recursive: true);

    private string Write(string name, string groups)
    {
        string path = Path.Combine(_dir, name);
        File.WriteAllText(path, groups.Replace('|', '\n'));
        return path;
    }

    [Fact]
    public void DxfReader_ReadsLayerColoursInsertsAndPointLabels()
    {
        var m = DxfReader.Read(Write("site.dxf", Site));

        // Layer Walls has colour index 1, which maps to opaque red.
        Assert.Equal(0xFFFF0000u, m.LayerColors["Walls"]);
        var circle = Assert.Single(m.Circles);
        // The block circle at (1,1) with radius 0.5 is taken relative to base (1,1), giving (0,0).
        // Scaling by 2 and turning leave it at (0,0) with radius 1, and the insert point then
        // moves it to (10,20). Because the circle sits on layer 0, it takes the insert's layer
        // Trees.
        Assert.Equal((new Vertex(10, 20), 1.0, "Trees"), (circle.Center, circle.Radius, circle.Layer));
        var line = Assert.Single(m.Lines);
        Assert.Equal("Walls", line.Layer);
        // The line end (2,1) becomes (1,0) relative to the base, then (2,0) after scaling, then
        // (0,2) after turning 90° anticlockwise, then (10,22) after the offset. The line keeps its
        // own layer, Walls. The check uses 9 places because the rotation leaves rounding noise.
        Assert.Equal(10, line.End.X, 9);
        Assert.Equal(22, line.End.Y, 9);
        // The TEXT half a unit from the point at (100,200) is read as that point's number.
        Assert.Equal("P17", Assert.Single(m.Points).Number);
        // The 3DFACE on layer _SURF_EG gives a surface named after the layer without its _SURF_
        // prefix.
        Assert.Equal("EG", Assert.Single(m.Surfaces).Name);
    }

    [Fact]
    public void DxfReader_FallsBackToTextReader_WhenTheLibraryRefusesTheFile()
    {
        // A stray first line breaks the code/value pairing; the text reader re-aligns past it.
        var m = DxfReader.Read(Write("noisy.dxf", "exported by survey kit|" + Site));

        Assert.Empty(m.Surfaces); // the text reader skips 3DFACEs
        // Block expansion still happens on this path.
        Assert.Equal(new Vertex(10, 20), Assert.Single(m.Circles).Center);
        Assert.Equal("P17", Assert.Single(m.Points).Number);
    }

    [Fact]
    public void DxfReader_TextReaderFallback_ExpandsNestedBlocks()
    {
        // Block PAIR holds two inserts of block DOT (a circle); the stray first line sends the read to the text reader.
        var m = DxfReader.Read(Write("nested.dxf", "exported by survey kit|0|SECTION|2|BLOCKS|" +
            "0|BLOCK|2|DOT|10|0|20|0|0|CIRCLE|8|0|10|0|20|0|40|1|0|ENDBLK|" +
            "0|BLOCK|2|PAIR|10|0|20|0|0|INSERT|8|0|2|DOT|10|0|20|0|0|INSERT|8|0|2|DOT|10|5|20|0|0|ENDBLK|0|ENDSEC|" +
            "0|SECTION|2|ENTITIES|0|INSERT|8|Trees|2|PAIR|10|100|20|200|0|ENDSEC|0|EOF"));

        // DOT's circle goes through PAIR's inserts at (0,0) and (5,0), then through the outer
        // insert at (100,200), giving centres (100,200) and (105,200). Every inner entity is on
        // layer 0, so both circles take the outermost layer, Trees.
        Assert.Equal([(new Vertex(100, 200), "Trees"), (new Vertex(105, 200), "Trees")], m.Circles.Select(c => (c.Center, c.Layer)));
    }

    [Fact]
    public void BinaryDxf_IsRefused()
    {
        string path = Path.Combine(_dir, "bin.dxf");
        // Only the binary header matters here; the trailing bytes are arbitrary.
        File.WriteAllBytes(path, [.. "AutoCAD Binary DXF\r\n\u001a\0"u8, 0, 0, 1, 2]);

        Assert.Throws<NotSupportedException>(() => DxfReader.Read(path));
    }

    [Fact]
    public void DxfWriter_SaveThenRead_GivesTheDrawingBack()
    {
        string path = Path.Combine(_dir, "out.dxf");
        DxfWriter.Save(Sample(), path);

        // A fresh Sample is compared, so the expected result does not depend on the instance that
        // was saved.
        AssertSame(Sample(), DxfReader.Read(path));
    }

    [Fact]
    public void DwgSaver_SaveThenAcadDwgReader_GivesTheDrawingBack()
    {
        string path = Path.Combine(_dir, "out.dwg");
        DwgSaver.Save(Sample(), path);

        AssertSame(Sample(), AcadDwgReader.Read(path));
    }

    [Fact]
    public void ConvertFile_ThroughTheConverter_GivesADxfTheReaderReads()
    {
        // The upper-case .DWG shows that the output name keeps the stem and gets a lower-case .dxf
        // extension.
        string dwg = Path.Combine(_dir, "Site.DWG");
        DwgSaver.Save(Sample(), dwg);

        // The second argument is the output folder, and the return value is the path of the DXF
        // written there.
        string dxf = new DwgToDxfConverter(ConverterPath()).ConvertFile(dwg, Path.Combine(_dir, "out"));

        Assert.Equal("Site.dxf", Path.GetFileName(dxf));
        AssertSame(Sample(), DxfReader.Read(dxf));
    }

    [Fact]
    public void ConvertFile_MissingConverterOrDwg_Throws()
    {
        string noConverter = Path.Combine(_dir, "ODAFileConverter"), noDwg = Path.Combine(_dir, "none.dwg");

        // With both files missing, the converter is reported first, so its check runs before the
        // DWG check.
        Assert.Equal(noConverter, Assert.Throws<FileNotFoundException>(() => new DwgToDxfConverter(noConverter).ConvertFile(noDwg)).FileName);
        Assert.Equal(noDwg, Assert.Throws<FileNotFoundException>(() => new DwgToDxfConverter(ConverterPath()).ConvertFile(noDwg)).FileName);
    }

    [Fact]
    public void ConvertFile_WithNoOutputForThisDrawing_ThrowsAndRemovesTheStagingFolder()
    {
        string dwg = Path.Combine(_dir, "Real.dwg"), outDir = Path.Combine(_dir, "out");
        File.WriteAllBytes(dwg, [.. "AC1032"u8, 0, 1, 2]);     // not a stand-in DWG: the converter gives no output
        Directory.CreateDirectory(outDir);
        Write("out/Other.dxf", "0|EOF");                         // left by an earlier conversion
        // Staging folders sit in the system temp directory under this prefix. Comparing snapshots
        // taken before and after shows that a failed conversion deletes the folder it made.
        string[] Staging() => Directory.GetDirectories(Path.GetTempPath(), "belvovex_dwg_in_*");
        var before = Staging();

        // The unrelated Other.dxf in the output folder is not taken as the result; with no
        // Real.dxf present, the call throws.
        Assert.Throws<InvalidOperationException>(() => new DwgToDxfConverter(ConverterPath()).ConvertFile(dwg, outDir));
        Assert.Equal(before, Staging());
    }

    [Fact]
    public void DxfReader_TextReaderFallback_GivesTheInsertColourOnlyToByBlockEntities()
    {
        // Block MIX: a by-layer line on Walls and a by-block circle on 0, inserted in colour 3; a by-block point in model space.
        var m = DxfReader.Read(Write("colours.dxf", "exported by survey kit|0|SECTION|2|BLOCKS|" +
            "0|BLOCK|2|MIX|10|0|20|0|0|LINE|8|Walls|10|0|20|0|11|1|21|0|0|CIRCLE|8|0|62|0|10|0|20|0|40|1|0|ENDBLK|0|ENDSEC|" +
            "0|SECTION|2|ENTITIES|0|INSERT|8|Trees|62|3|2|MIX|10|0|20|0|0|POINT|8|Pts|62|0|10|5|20|5|0|ENDSEC|0|EOF"));

        // A by-layer entity keeps a null colour rather than taking the insert's colour 3.
        Assert.Null(Assert.Single(m.Lines).Color);
        // Colour 0 means by-block, so the circle gets the insert's index 3 as ARGB.
        Assert.Equal(AciColors.ToArgb(3), Assert.Single(m.Circles).Color);
        // A by-block point outside any block has no insert colour to take, so its colour stays
        // null.
        Assert.Null(Assert.Single(m.Points).Color);
    }

    [Fact]
    public void AciColors_MapsIndicesAndBack()
    {
        Assert.Equal(0xFFFF0000u, AciColors.ToArgb(1));
        Assert.Equal(0xFF0000FFu, AciColors.ToArgb(5));
        Assert.Equal(0xFFEDEDEDu, AciColors.ToArgb(7));
        Assert.Equal(0xFFFFBF7Fu, AciColors.ToArgb(31)); // hue 30°, full brightness, half saturation
        Assert.True(AciColors.TryToIndex(0xFFFFBF7F, out int index));
        Assert.Equal(31, index);
        // The reverse lookup finds 31 from the value index 31 produces, but 0xFF123456 matches no
        // index.
        Assert.False(AciColors.TryToIndex(0xFF123456, out _));
    }

    private static string ConverterPath()
    {
        // Walks up from the test binaries' folder to the one holding BelvoVex.sln. If no folder up
        // to the root holds it, Parent becomes null and the next check throws.
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "BelvoVex.sln"))) dir = dir.Parent!;
        return Path.Combine(dir.FullName, "stubs", "OdaFileConverter", "ODAFileConverter");
    }

    /// <summary>
    /// Covers every entity kind that Describe names. It includes layer colours, an explicit ARGB
    /// colour, an index colour, fractional and non-zero Z coordinates, an open and a closed
    /// polyline, a two-line text and one surface.
    /// </summary>
    private static DrawingModel Sample()
    {
        var m = new DrawingModel();
        m.LayerColors["Pts"] = 0xFFFF0000;
        // This layer colour matches no colour index, so the round trip must carry it as a plain
        // colour value.
        m.LayerColors["Kerb"] = 0xFF123456;
        m.Add(new DrawingPoint { Position = new(1.5, 2.25, 3.125), Layer = "Pts" });
        m.Add(new DrawingLine { Start = new(0, 0, 0), End = new(10, 0.1, 0), Layer = "Kerb", Color = 0xFFABCDEF });
        m.Add(new DrawingPolyline { Layer = "Kerb", Closed = true, Color = AciColors.ToArgb(30), Vertices = { new(0, 0, 4.5), new(5, 0, 4.5), new(5, 5, 4.5) } });
        m.Add(new DrawingPolyline { Layer = "Kerb", Vertices = { new(0, 0, 1), new(1, 1, 2) } });
        m.Add(new DrawingCircle { Center = new(3, 4, 0), Radius = 2.5, Layer = "Pts" });
        m.Add(new DrawingArc { Center = new(1, 1, 0), Radius = 1, StartAngleDeg = 30, EndAngleDeg = 120, Layer = "Kerb" });
        m.Add(new DrawingText { Position = new(7, 8, 0), Value = "MH1", Height = 0.35, Layer = "Labels" });
        m.Add(new DrawingText { Position = new(9, 8, 0), Value = "two\nlines", Height = 0.5, Layer = "Labels" });
        m.Surfaces.Add(new SurfaceMesh { Name = "EG", Color = 0xFF3F9C6B, Triangles = { (new(0, 0, 1), new(1, 0, 2), new(0, 1, 3)) } });
        return m;
    }

    private static void AssertSame(DrawingModel expected, DrawingModel actual)
    {
        // Subset lets the reader report extra layers while still requiring every expected one.
        Assert.Subset(actual.Layers, expected.Layers);
        // Only expected layer colours are checked, and the indexer throws if one is absent.
        foreach (var (layer, colour) in expected.LayerColors) Assert.Equal(colour, actual.LayerColors[layer]);
        // The lists are ordered, so entity order must survive as well as content.
        Assert.Equal(Describe(expected), Describe(actual));
    }

    /// <summary>
    /// Each entity is formatted by kind, followed by its layer and its colour in hex; a null colour
    /// prints as nothing. Surfaces are appended after all entities. Arc angles are rounded to nine
    /// decimals so that conversion noise below that does not fail the comparison.
    /// </summary>
    private static IEnumerable<string> Describe(DrawingModel m) => m.AllEntities().Select(e => e switch
    {
        DrawingPoint p => $"point {p.Position}",
        DrawingLine l => $"line {l.Start} {l.End}",
        DrawingPolyline pl => $"polyline {pl.Closed} {string.Join(" ", pl.Vertices)}",
        DrawingCircle c => $"circle {c.Center} {c.Radius}",
        DrawingArc a => $"arc {a.Center} {a.Radius} {a.StartAngleDeg:F9} {a.EndAngleDeg:F9}",
        DrawingText t => $"text {t.Position} {t.Value} {t.Height}",
        _ => e.GetType().Name,
    } + $" {e.Layer} {e.Color:X}").Concat(m.Surfaces.Select(s => $"surface {s.Name} {s.Color:X} {string.Join(" ", s.Triangles)}")).ToList();
}
