/*
 * Exercises the core library through xUnit facts: grid conversions checked against a published
 * worked example, COGO computations, alignment stationing and set-out labels, CSV point reading
 * and writing, drawing-entity cloning and edits, and the DXF reader's entity cap. Each test
 * instance creates its own temporary directory when the field initialises and deletes it in
 * Dispose, so files made with Write last for one test only. Shared fixtures come from helpers:
 * Etrs89Example derives the geodetic start point by reversing the grid example, TwoLeg gives a
 * right-angled 200 m alignment, and OneOfEach fills a model with one entity of each kind that
 * Anchors handles.
 */
using BelvoVex.Core.Alignments;
using BelvoVex.Core.Geodesy;
using BelvoVex.Core.Geometry;
using BelvoVex.Core.Io;
using BelvoVex.Core.Model;

namespace BelvoVex.Core.Tests;

/// <summary>Core jobs: coordinate conversion, COGO, alignments and set-out, CSV points, drawing edits.</summary>
public sealed class CoreJobTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new class instance for each test, so every test gets a fresh directory under
    /// the system temp folder.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("belvovex_core_").FullName;

    /// <summary>
    /// The recursive delete removes every file the test wrote; xUnit calls it after each test
    /// because the class is IDisposable.
    /// </summary>
    public void Dispose() => Directory.Delete(_dir, recursive: true);

    /// <summary>
    /// Writes the lines to a named file in the test directory and returns the full path, for
    /// readers that take a file path.
    /// </summary>
    private string Write(string name, params string[] lines)
    {
        string path = Path.Combine(_dir, name);
        File.WriteAllLines(path, lines);
        return path;
    }

    /// <summary>
    /// Compares only easting and northing, each within an absolute tolerance that defaults to 1e-9.
    /// </summary>
    private static void Near(Pos expected, Pos actual, double tol = 1e-9)
    {
        Assert.Equal(expected.E, actual.E, tol);
        Assert.Equal(expected.N, actual.N, tol);
    }

    // ---------------------------------------------------------------- coordinate conversion

    private static readonly GridSystem Bng = GridSystem.All[0];

    // The OS worked-example point: ETRS89 grid E 651307.003 N 313255.686; OSGB36 E 651409.903 N 313177.270.
    private static GeodeticCoord Etrs89Example()
    {
        // Reversing the ETRS89 grid coordinates on the GRS80 national-grid projection yields the
        // latitude and longitude the example starts from; the height 50 is carried into the
        // coordinate.
        var (lat, lon) = TransverseMercator.Reverse(ProjectionParameters.NationalGridOnGrs80, 651307.003, 313255.686);
        return new GeodeticCoord(lat, lon, 50);
    }

    [Fact]
    public void TransverseMercator_NationalGrid_MatchesTheOsWorkedExampleBothWays()
    {
        // 52°39'27.2531" and 1°43'4.5177" as decimal degrees; the forward projection must land
        // within a millimetre of the grid values, and the reverse must return within 1e-8 degrees.
        double lat = 52 + 39 / 60.0 + 27.2531 / 3600, lon = 1 + 43 / 60.0 + 4.5177 / 3600;
        var (e, n) = TransverseMercator.Forward(ProjectionParameters.BritishNationalGrid, lat, lon);
        Assert.Equal(651409.903, e, 0.001);
        Assert.Equal(313177.270, n, 0.001);

        var (lat2, lon2) = TransverseMercator.Reverse(ProjectionParameters.BritishNationalGrid, e, n);
        Assert.Equal(lat, lat2, 1e-8);
        Assert.Equal(lon, lon2, 1e-8);
    }

    [Fact]
    public void Converter_WithoutOstn15_UsesHelmert_WithinMetres_AndRoundTrips()
    {
        // With no OSTN15 data the converter has no precise transform, so both directions use the
        // Helmert approximation, which is only held to ±5 m of the published OSGB36 values.
        var conv = new CoordinateConverter();
        var geo = Etrs89Example();

        var (grid, note) = conv.ToGrid(Bng, geo);
        Assert.False(conv.UsingPreciseTransform);
        Assert.Contains("Helmert", note);
        Assert.InRange(grid.Easting - 651409.903, -5, 5);
        Assert.InRange(grid.Northing - 313177.270, -5, 5);

        // Grid back to geodetic must reproduce the start to 1e-7 degrees, so the forward and
        // reverse Helmert steps must invert each other.
        var (back, note2) = conv.ToGeodetic(Bng, grid);
        Assert.Contains("Helmert", note2);
        Assert.Equal(geo.LatDeg, back.LatDeg, 1e-7);
        Assert.Equal(geo.LonDeg, back.LonDeg, 1e-7);
    }

    [Fact]
    public void Converter_WithOstn15File_AppliesTheInterpolatedShift_AndFallsBackToHelmertOffTheGrid()
    {
        // Four nodes around the example point (cell cols 651-652, rows 313-314): dE rises 2 m per column, 4 m per row.
        static string Node(int row, int col, double dE) => $"{row * 701 + col + 1},{col * 1000},{row * 1000},{dE},-80,45";
        // Node writes a CSV row with id row*701 + col + 1, a node at 1 km spacing, the given dE,
        // dN −80 and dH 45. The point lies 0.307003 of a cell east and 0.255686 north, so the
        // bilinear dE is 100 + 2·0.307003 + 4·0.255686 ≈ 101.637.
        var ostn = new Ostn15Transform();
        ostn.Load(Write("ostn15.csv", "id,east,north,dE,dN,dH",
            Node(313, 651, 100), Node(313, 652, 102), Node(314, 651, 104), Node(314, 652, 106)));
        // Passing the loaded transform is what switches the converter to the precise OSTN15 path.
        var conv = new CoordinateConverter(ostn);
        Assert.True(conv.UsingPreciseTransform);

        // Etrs89ToOsgb36Grid reports the method it used; the northing shifts by the constant −80
        // given at every node.
        var (grid, method) = conv.Etrs89ToOsgb36Grid(Etrs89Example());
        Assert.Equal(CoordinateConverter.Method.Ostn15, method);
        Assert.Equal(651307.003 + 100 + 2 * 0.307003 + 4 * 0.255686, grid.Easting, 0.001);
        Assert.Equal(313255.686 - 80, grid.Northing, 0.001);

        // The reverse direction must also use OSTN15 and return the start within 1e-8 degrees.
        var (back, note) = conv.ToGeodetic(Bng, grid);
        Assert.StartsWith("OSTN15", note);
        Assert.Equal(Etrs89Example().LatDeg, back.LatDeg, 1e-8);
        Assert.Equal(Etrs89Example().LonDeg, back.LonDeg, 1e-8);

        // Latitude 55, longitude −3 lies outside the four loaded nodes, so the conversion falls
        // back to Helmert rather than failing.
        Assert.Equal(CoordinateConverter.Method.HelmertApprox, conv.Etrs89ToOsgb36Grid(new GeodeticCoord(55, -3)).Method);
    }

    [Fact]
    public void Converter_Nztm2000_GivesTheGridAndBack()
    {
        // Single throws unless exactly one grid system name contains NZTM2000.
        var nztm = GridSystem.All.Single(s => s.Name.Contains("NZTM2000"));
        var conv = new CoordinateConverter();
        var geo = new GeodeticCoord(-41.2865, 174.7762, 12);

        var (grid, _) = conv.ToGrid(nztm, geo);
        // Expected grid values for latitude −41.2865, longitude 174.7762, held to a centimetre.
        Assert.Equal(1748735.553, grid.Easting, 0.01);
        Assert.Equal(5427916.479, grid.Northing, 0.01);

        var (back, _) = conv.ToGeodetic(nztm, grid);
        Assert.Equal(geo.LatDeg, back.LatDeg, 1e-8);
        Assert.Equal(geo.LonDeg, back.LonDeg, 1e-8);
        // The ellipsoidal height passes through the round trip unchanged.
        Assert.Equal(12, back.Height);
    }

    // ---------------------------------------------------------------- COGO

    [Fact]
    public void Cogo_InverseThenPolar_GivesThePointBack()
    {
        var a = new Pos(1000, 2000);
        var b = new Pos(970, 1960); // 30 W, 40 S: 50 m on 180° + atan(3/4)
        // dE −30 and dN −40 give 50 m on a bearing of 180° + atan(3/4) ≈ 216.87°; Polar from the
        // same start must then land back on b.
        var (brg, dist) = Cogo.Inverse(a, b);
        Assert.Equal(50, dist, 1e-9);
        Assert.Equal(180 + Math.Atan2(3, 4) * 180 / Math.PI, brg.Degrees, 1e-9);
        Near(b, Cogo.Polar(a, brg, dist));
    }

    [Fact]
    public void Cogo_IntersectBearingBearing_MeetsOrIsNullWhenParallel()
    {
        // Bearings run clockwise from north, so 45° heads north-east from (0,0) and 315°
        // north-west from (100,0); the two lines cross at (50,50). In the second call 45° and 225°
        // are opposite directions, so the lines are parallel and no point results.
        var hit = Cogo.IntersectBearingBearing(new Pos(0, 0), Bearing.FromDegrees(45), new Pos(100, 0), Bearing.FromDegrees(315));
        Near(new Pos(50, 50), hit!.Value);
        Assert.Null(Cogo.IntersectBearingBearing(new Pos(0, 0), Bearing.FromDegrees(45), new Pos(10, 0), Bearing.FromDegrees(225)));
    }

    [Fact]
    public void Cogo_IntersectDistanceDistance_GivesBothPoints_OrNullWhenCirclesDoNotMeet()
    {
        // Circles of radius 5 with centres 8 apart meet at (4, ±3), since 4² + 3² = 5²; the point
        // with positive northing is returned first.
        var (p, q) = Cogo.IntersectDistanceDistance(new Pos(0, 0), 5, new Pos(8, 0), 5)!.Value;
        Near(new Pos(4, 3), p);
        Near(new Pos(4, -3), q);
        Assert.Null(Cogo.IntersectDistanceDistance(new Pos(0, 0), 3, new Pos(8, 0), 3));  // apart
        Assert.Null(Cogo.IntersectDistanceDistance(new Pos(0, 0), 10, new Pos(1, 0), 2)); // one inside the other
        Assert.Null(Cogo.IntersectDistanceDistance(new Pos(0, 0), 1, new Pos(0, 0), 1));   // same centre
    }

    [Fact]
    public void Cogo_Offset_PositiveIsRightOfTheLine()
    {
        // Facing north (bearing 0), right is east, so offset 3 gives (3,0); facing east (90°),
        // right is south, giving (0,−3); a negative offset goes to the left.
        Near(new Pos(3, 0), Cogo.Offset(new Pos(0, 0), Bearing.FromDegrees(0), 3));
        Near(new Pos(0, -3), Cogo.Offset(new Pos(0, 0), Bearing.FromDegrees(90), 3));
        Near(new Pos(-3, 0), Cogo.Offset(new Pos(0, 0), Bearing.FromDegrees(0), -3));
    }

    [Fact]
    public void Cogo_AreaIsSignedByDirection_PerimeterClosesTheRing()
    {
        // Anticlockwise order gives +100 and the reversed order −100; the 3-4-5 triangle's
        // perimeter of 12 includes the closing side of 5.
        var square = new[] { new Pos(0, 0), new Pos(10, 0), new Pos(10, 10), new Pos(0, 10) };
        Assert.Equal(100, Cogo.Area(square), 1e-9);
        Assert.Equal(-100, Cogo.Area(square.Reverse().ToArray()), 1e-9);
        Assert.Equal(12, Cogo.Perimeter(new[] { new Pos(0, 0), new Pos(3, 0), new Pos(3, 4) }), 1e-9);
    }

    [Fact]
    public void Bearing_ToDms_FormatsAndCarriesRoundedSecondsIntoMinutesAndDegrees()
    {
        // 15.67 seconds prints to one decimal as 15.7; 59.97 rounds to 60.0, which must carry into
        // the minutes and then the degrees instead of printing 60.
        Assert.Equal("123°04'15.7\"", Bearing.FromDms(123, 4, 15.67).ToDms());
        string carried = Bearing.FromDms(10, 59, 59.97).ToDms();
        Assert.StartsWith("11°00'", carried);
        Assert.DoesNotContain("60", carried);
        Assert.StartsWith("0°00'", Bearing.FromDms(359, 59, 59.97).ToDms()); // carries past 360 back to 0
    }

    // ---------------------------------------------------------------- alignment and set-out

    /// <summary>100 m north, then 100 m east.</summary>
    private static Alignment TwoLeg() => new(new[] { new Pos(0, 0), new Pos(0, 100), new Pos(100, 100) });

    [Fact]
    public void Alignment_StationOffset_BothWays_RightHandOffsetPositive()
    {
        // TwoLeg runs north 100 m and then east 100 m. Station 40 lies on the first leg, where a
        // right offset of 2 is east, giving (2,40). Station 150 lies 50 m along the second leg,
        // where right is south, giving (50,98).
        var al = TwoLeg();
        Assert.Equal(200, al.TotalLength, 1e-9);
        Near(new Pos(2, 40), al.StationToPoint(40, 2));
        Near(new Pos(50, 98), al.StationToPoint(150, 2));

        // The inverse must recover both station and offset; a point west of the first leg gets a
        // negative offset.
        var so = al.PointToStationOffset(new Pos(50, 98));
        Assert.Equal(150, so.Station, 1e-9);
        Assert.Equal(2, so.Offset, 1e-9);
        so = al.PointToStationOffset(new Pos(-3, 40));
        Assert.Equal(40, so.Station, 1e-9);
        Assert.Equal(-3, so.Offset, 1e-9);
    }

    [Fact]
    public void Alignment_GenerateSetOut_StakesEachIntervalAndTheEnd_WithChainageLabels()
    {
        // An interval of 75 over 200 m stakes 0, 75 and 150, then the end at 200. Each station
        // gives one point per offset, centre line first, labelled CH plus kilometres+metres, with
        // /+2.0 marking the offset.
        var pts = TwoLeg().GenerateSetOut(75, new[] { 0.0, 2.0 });
        Assert.Equal(new[]
        {
            "CH0+000.000", "CH0+000.000/+2.0", "CH0+075.000", "CH0+075.000/+2.0",
            "CH0+150.000", "CH0+150.000/+2.0", "CH0+200.000", "CH0+200.000/+2.0",
        }, pts.Select(p => p.Id));
        // pts[5] is station 150 at offset +2, so it must match StationToPoint(150, 2) above.
        Near(new Pos(50, 98), new Pos(pts[5].E, pts[5].N));
        Assert.All(pts, p => Assert.Equal((PointSource.Design, SetOutStatus.NotSet), (p.Source, p.Status)));

        // Starting at 30 with an end of 500, beyond the 200 m length, stations run 30, 80, 130 and
        // 180, then stop at the alignment end of 200; labels use the SO prefix.
        var range = TwoLeg().GenerateSetOut(50, new[] { -1.5 }, "SO", startStation: 30, endStation: 500);
        Assert.Equal(new[] { "SO0+030.000/-1.5", "SO0+080.000/-1.5", "SO0+130.000/-1.5", "SO0+180.000/-1.5", "SO0+200.000/-1.5" },
            range.Select(p => p.Id));
        Assert.Equal(5, TwoLeg().GenerateSetOut(50, Array.Empty<double>()).Count); // no offsets: the centre line
    }

    [Fact]
    public void Alignment_GenerateSetOut_RoundsAChainageUpToTheNextKilometre()
    {
        // 999.9996 m to three decimals is 1000.000, so the label must carry into the kilometre as
        // 1+000.000 rather than show 0+1000.000.
        var pts = new Alignment(new[] { new Pos(0, 0), new Pos(0, 999.9996) }).GenerateSetOut(500, new[] { 0.0 });
        Assert.Equal("CH1+000.000", pts[^1].Id);
    }

    [Fact]
    public void Alignment_Rejects_TooFewVertices_ZeroLength_AndNonPositiveInterval()
    {
        // One vertex, two coincident vertices (zero length), and a zero or negative interval must
        // each throw ArgumentException.
        Assert.Throws<ArgumentException>(() => new Alignment(new[] { new Pos(1, 1) }));
        Assert.Throws<ArgumentException>(() => new Alignment(new[] { new Pos(1, 1), new Pos(1, 1) }));
        Assert.Throws<ArgumentException>(() => TwoLeg().GenerateSetOut(0, new[] { 0.0 }));
        Assert.Throws<ArgumentException>(() => TwoLeg().GenerateSetOut(-5, new[] { 0.0 }));
    }

    // ---------------------------------------------------------------- CSV points

    [Fact]
    public void CsvPointIo_WriteThenRead_AsThePointsWindowDoes_GivesThePointsBack()
    {
        string path = Path.Combine(_dir, "points.csv");
        // The values carry more decimals than the file keeps. After the round trip they come back
        // to three places, so 12.3456 becomes 12.346, and P2's missing level stays null.
        CsvPointIo.Write(path, new[]
        {
            new SurveyPoint { Id = "P1", E = 651409.9031, N = 313177.2704, Z = 12.3456, Code = "TBM" },
            new SurveyPoint { Id = "P2", E = -1.5, N = 2 },
        });
        // The header lists the columns as point, easting, northing, level, code.
        Assert.Equal("Point,Easting,Northing,Level,Code", File.ReadLines(path).First());

        var pts = CsvPointIo.Read(path); // the header row does not parse and is dropped
        Assert.Equal(2, pts.Count);
        Assert.Equal(("P1", 651409.903, 313177.270, (double?)12.346, "TBM"), (pts[0].Id, pts[0].E, pts[0].N, pts[0].Z, pts[0].Code));
        Assert.Equal(("P2", -1.5, 2.0, (double?)null), (pts[1].Id, pts[1].E, pts[1].N, pts[1].Z));
        Assert.All(pts, p => Assert.Equal(PointSource.Imported, p.Source));
    }

    [Fact]
    public void CsvPointIo_ReadLines_SkipsTheHeader_TrimsFields_AndSkipsBadRows()
    {
        // Pnezd order is point, northing, easting, level, description, so K1's 200.5 becomes N and
        // 100.25 E. The first row is skipped as a header, fields are trimmed, the blank level
        // becomes null, and rows with a non-numeric coordinate or too few fields are dropped.
        var pnez = CsvPointIo.ReadLines(new[] { "0,0,0,0", " K1 , 200.5 , 100.25 , , kerb ", "K2,x,1", "K3,5" }, CsvPointFormat.Pnezd, hasHeader: true);
        var k1 = Assert.Single(pnez);
        Assert.Equal(("K1", 100.25, 200.5, (double?)null, "kerb"), (k1.Id, k1.E, k1.N, k1.Z, k1.Code));

        // Nez rows have no id, so points are numbered 1, 2, 3 in order. The empty line is skipped
        // without using a number, and the two-field row gets no level.
        var nez = CsvPointIo.ReadLines(new[] { "1,2,3", "", "10,20,5", "30,40" }, CsvPointFormat.Nez);
        Assert.Equal(new[] { ("1", 2.0, 1.0, (double?)3), ("2", 20, 10, 5), ("3", 40, 30, null) }, nez.Select(p => (p.Id, p.E, p.N, p.Z)));
    }

    [Fact]
    public void CsvPointIo_ReadFlexible_SpaceDelimitedAndSequentialEnz_SkippingBadRows()
    {
        // With space delimiting, runs of spaces and tabs act as one separator, and the text after
        // the level becomes the code "kerb edge".
        var penz = CsvPointIo.ReadFlexible(Write("pts.txt", "Point E N Z Code", "P1  100.5\t200.25 10 kerb edge", "P2 abc 1", "P3 7"),
            CsvPointFormat.Penzd, hasHeader: true, PointDelimiter.Space);
        var p1 = Assert.Single(penz);
        Assert.Equal(("P1", 100.5, 200.25, (double?)10, "kerb edge"), (p1.Id, p1.E, p1.N, p1.Z, p1.Code));

        // Enz has no id column, so points are numbered 1 and 2 in order. The first row's leading
        // empty field does not shift its coordinates, and "1,x" is dropped.
        var enz = CsvPointIo.ReadFlexible(Write("enz.csv", ",100,200,5", "101,201", "1,x"), CsvPointFormat.Enz, false, PointDelimiter.Auto);
        Assert.Equal(new[] { ("1", 100.0, 200.0, (double?)5), ("2", 101, 201, null) }, enz.Select(p => (p.Id, p.E, p.N, p.Z)));
    }

    // ---------------------------------------------------------------- drawing model

    private static Vertex[] Anchors(DrawingEntity e) => e switch
    {
        DrawingPoint p => new[] { p.Position },
        DrawingLine l => new[] { l.Start, l.End },
        DrawingPolyline pl => pl.Vertices.ToArray(),
        DrawingCircle c => new[] { c.Center },
        DrawingArc a => new[] { a.Center },
        DrawingText t => new[] { t.Position },
        DrawingDimension d => new[] { d.P1, d.P2, d.P3 },
        DrawingImage im => new[] { im.Position },
        _ => throw new ArgumentException(e.GetType().Name),
    };

    /// <summary>
    /// Builds one entity of each kind Anchors handles, with mixed layers, colours and text styles,
    /// so Clone has non-default values to copy.
    /// </summary>
    private static DrawingModel OneOfEach()
    {
        var m = new DrawingModel();
        var pl = new DrawingPolyline { Closed = true, Layer = "Kerb", Color = 0xFF00FF00 };
        pl.Vertices.AddRange(new[] { new Vertex(2, 1, 1), new Vertex(3, 1, 2), new Vertex(3, 4, 3) });
        foreach (var e in new DrawingEntity[]
        {
            new DrawingPoint { Position = new(2, 1, 1), Number = "17", Code = "TBM", Layer = "Points" },
            new DrawingLine { Start = new(2, 1, 1), End = new(5, -1, 0), Color = 0xFFFF0000 },
            pl,
            new DrawingCircle { Center = new(1, 2, 3), Radius = 2 },
            new DrawingArc { Center = new(0, 0, 1), Radius = 3, StartAngleDeg = 10, EndAngleDeg = 300 },
            new DrawingText { Position = new(4, 4, 0), Value = "MH1", Height = 2.5, Bold = true, Italic = true },
            new DrawingDimension { Kind = DimKind.Linear, P1 = new(0, 0), P2 = new(6, 0), P3 = new(3, 2), ArrowSize = 1, Decimals = 2, Override = "6 m" },
            new DrawingImage { Path = "aerial.png", Position = new(-1, -1, 0), Width = 3, Height = 2 },
        }) m.Add(e);
        return m;
    }

    [Fact]
    public void DrawingEntities_Clone_CopiesEverything_AndEditingTheCloneLeavesTheOriginal()
    {
        // Rotate 90° about (1,1), scale 2 about the origin, move (10,0), raise 5: (x, y, z) -> (14 - 2y, 2x, 2z + 5).
        static Vertex Expected(Vertex v, DrawingEntity e) => new(14 - 2 * v.Y, 2 * v.X, 2 * v.Z + (e is DrawingImage ? 0 : 5)); // images lie flat
        // Worked example: the line start (2,1,1) rotates about (1,1) to (1,2,1), scales to
        // (2,4,2), moves to (12,4,2) and rises to (12,4,7), which matches 14 − 2y, 2x, 2z + 5.
        var model = OneOfEach();
        var clones = new List<DrawingEntity>();
        foreach (var e in model.AllEntities())
        {
            var before = Anchors(e);
            var c = e.Clone();
            Assert.IsType(e.GetType(), c);
            // Vertices is left out of the property comparison; the polyline's vertices are checked
            // through Anchors instead.
            foreach (var prop in e.GetType().GetProperties().Where(p => p.Name != "Vertices"))
                Assert.Equal(prop.GetValue(e), prop.GetValue(c));

            // Expected encodes exactly this order of edits, so reordering these calls would change
            // the wanted coordinates.
            c.Rotate(1, 1, Math.PI / 2);
            c.Scale(0, 0, 2);
            c.Translate(10, 0);
            c.TranslateZ(5);
            clones.Add(c);

            // The original's anchors must be unchanged, which would fail if the clone shared
            // mutable state such as a vertex list with it.
            Assert.Equal(before, Anchors(e));
            var after = Anchors(c);
            Assert.Equal(before.Length, after.Length);
            for (int i = 0; i < before.Length; i++)
            {
                var want = Expected(before[i], e);
                Assert.Equal((want.X, want.Y, want.Z), (Math.Round(after[i].X, 9), Math.Round(after[i].Y, 9), Math.Round(after[i].Z, 9)));
            }
        }
        // Scaling by 2 doubles sizes: circle radius 2 to 4, arc radius 3 to 6, text height 2.5 to
        // 5, dimension arrow 1 to 2, image 3×2 to 6×4. Rotating by 90° turns the arc's 10° into
        // 100° and its 300° into 390°, which wraps to 30°.
        Assert.Equal(8, clones.Count);
        Assert.Equal(4, clones.OfType<DrawingCircle>().Single().Radius);
        var arc = clones.OfType<DrawingArc>().Single();
        Assert.Equal((6.0, 100.0, 30.0), (arc.Radius, Math.Round(arc.StartAngleDeg, 9), Math.Round(arc.EndAngleDeg, 9)));
        Assert.Equal(5, clones.OfType<DrawingText>().Single().Height);
        var dim = clones.OfType<DrawingDimension>().Single();
        Assert.Equal((4.0, 2.0), (dim.TextHeight, dim.ArrowSize));
        var img = clones.OfType<DrawingImage>().Single();
        Assert.Equal((6.0, 4.0), (img.Width, img.Height));
    }

    [Fact]
    public void DrawingModel_Simplify_DropsNearDuplicateVerticesZeroLinesAndEmptyTexts()
    {
        var m = new DrawingModel();
        var pl = new DrawingPolyline();
        pl.Vertices.AddRange(new[] { new Vertex(0, 0), new Vertex(50, 0), new Vertex(50.001, 0), new Vertex(100, 0), new Vertex(100, 100), new Vertex(0, 100) });
        var shortPl = new DrawingPolyline();
        shortPl.Vertices.AddRange(new[] { new Vertex(0, 0), new Vertex(0, 0.001), new Vertex(10, 0), new Vertex(10, 10) });
        foreach (var e in new DrawingEntity[]
        {
            pl, shortPl,
            new DrawingLine { Start = new(5, 5, 1), End = new(5, 5, 1) },
            new DrawingLine { Start = new(5, 5, 1), End = new(5, 5, 2) }, // vertical: kept
            new DrawingText { Position = new(1, 1), Value = "  " },
            new DrawingText { Position = new(1, 1), Value = "A" },
        }) m.Add(e);

        // Three removals: the vertex (50.001,0), 1 mm from its neighbour, the zero-length line,
        // and the blank text. The vertical line is kept because its ends differ in Z.
        Assert.Equal(3, m.Simplify());
        Assert.Equal(new[] { new Vertex(0, 0), new Vertex(50, 0), new Vertex(100, 0), new Vertex(100, 100), new Vertex(0, 100) }, pl.Vertices);
        Assert.Equal(4, shortPl.Vertices.Count); // four or fewer vertices are left alone
        Assert.Equal(new Vertex(5, 5, 2), Assert.Single(m.Lines).End);
        Assert.Equal("A", Assert.Single(m.Texts).Value);
        // A second pass finds nothing left to remove.
        Assert.Equal(0, m.Simplify());
    }

    [Fact]
    public void DrawingModel_Extents_TakeInRadiiAndImageSizes_AndAreNullWhenEmpty()
    {
        var m = new DrawingModel();
        // An empty model has no extents, so Extents returns null instead of a box.
        Assert.Null(m.Extents());
        m.Add(new DrawingLine { Start = new(-1, -20), End = new(0, 0) });
        m.Add(new DrawingCircle { Radius = 5 });
        m.Add(new DrawingArc { Center = new(0, 30), Radius = 1 });
        m.Add(new DrawingImage { Position = new(10, 10), Width = 4, Height = 2 });
        // The box is min E, min N, max E, max N: the origin-centred circle of radius 5 gives −5,
        // the line −20, the image 10 + 4 = 14, and the arc 30 + 1 = 31.
        Assert.Equal((-5.0, -20.0, 14.0, 31.0), m.Extents());
    }

    [Fact]
    public void DxfReader_PastTheEntityCap_ThrowsDrawingTooLarge()
    {
        string path = Path.Combine(_dir, "three.dxf");
        // A minimal ASCII DXF with group codes and values on alternating lines, holding three
        // POINT entities on layer 0; '|' is replaced by newlines.
        File.WriteAllText(path, "0|SECTION|2|ENTITIES|0|POINT|8|0|10|1|20|1|30|0|0|POINT|8|0|10|2|20|2|30|0|0|POINT|8|0|10|3|20|3|30|0|0|ENDSEC|0|EOF".Replace('|', '\n'));
        Assert.Equal(3, DxfReader.Read(path, entityCap: 3).Points.Count);
        // A cap of 3 reads all three points; a cap of 2 throws, and the exception reports 3 as the
        // count reached.
        Assert.Equal(3, Assert.Throws<DrawingTooLargeException>(() => DxfReader.Read(path, entityCap: 2)).CountReached);
    }

    [Fact]
    public void DrawingModel_LayerHasObjects_UntilItsLastObjectIsRemoved()
    {
        var m = new DrawingModel();
        var photo = new DrawingImage { Layer = "Photos" };
        var wall = new DrawingLine { Layer = "Walls", End = new(1, 0) };
        m.Add(photo);
        m.Add(wall);
        Assert.True(m.LayerHasObjects("photos")); // case-insensitive, rasters count

        m.Remove(photo);
        Assert.False(m.LayerHasObjects("Photos"));
        Assert.Contains("Photos", m.Layers); // the layer stays until deleted
        Assert.True(m.LayerHasObjects("WALLS"));
        // Removing the last entity leaves the model with no entities at all.
        m.Remove(wall);
        Assert.Empty(m.AllEntities());
    }
}
