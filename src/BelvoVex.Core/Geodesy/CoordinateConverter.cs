namespace BelvoVex.Core.Geodesy;

/// <summary>
/// Converts coordinates between geodetic (WGS84) and local grid systems.
///
/// Strategy:
///   * WGS84  → local grid:  WGS84 → ETRS89 (≈0) → TM on GRS80;                 then,
///                            for OSGB36, a 7-parameter Helmert to OSGB36 cartesians
///                            → TM on the Airy ellipsoid (±~5 m horizontal).
///   * ETRS89 → OSGB36 grid (and back) uses the OSTN15 grid-shift file when supplied,
///     delegating the final plane hop to OSTN; otherwise falls back to Helmert.
/// </summary>
public sealed class CoordinateConverter
{
    /// <summary>
    /// Never null after construction. A missing transform is replaced by an unloaded one, so
    /// IsLoaded alone decides whether OSTN15 is tried.
    /// </summary>
    private readonly Ostn15Transform _ostn15;

    /// <param name="ostn15">Optional OSTN15 transform for survey-grade OSGB36. Without it,
    /// OSGB36 shifts fall back to the Helmert 7-parameter method (~±5 m horizontal).</param>
    public CoordinateConverter(Ostn15Transform? ostn15 = null)
        => _ostn15 = ostn15 ?? new Ostn15Transform();

    /// <summary>True if the survey-grade OSGB36 (OSTN15) transform is active.</summary>
    public bool UsingPreciseTransform => _ostn15.IsLoaded;

    /// <summary>
    /// OSGB36 grid from ETRS89/WGS84 geodetic. Uses OSTN15 for the plane shift if loaded;
    /// otherwise the Helmert approximation.
    /// </summary>
    public (GridCoord Grid, Method Method) Etrs89ToOsgb36Grid(GeodeticCoord etrs89)
    {
        // Loaded data is not enough. Points outside the shift grid, or in all-zero cells, get null
        // and fall through to Helmert below.
        if (_ostn15.IsLoaded)
        {
            // ETRS89 geodetic → the same-lat/lon TM grid on GRS80, then OSTN15 shifts that grid.
            var (easting, northing) = TransverseMercator.Forward(
                ProjectionParameters.NationalGridOnGrs80, etrs89.LatDeg, etrs89.LonDeg);
            // OSTN15 shifts a grid computed with National Grid constants on GRS80, not the lat/lon
            // directly.
            var shifted = _ostn15.Etrs89GridToOsgb36Grid(new GridCoord(easting, northing, etrs89.Height));
            if (shifted is not null) return (shifted.Value, Method.Ostn15);
        }
        // Helmert fallback: same point, datum-shifted geodetic, then TM on Airy.
        var eCart = HelmertTransform.GeodeticToCartesian(etrs89, Ellipsoid.Grs80);
        var oGeo = HelmertTransform.CartesianToGeodetic(
            HelmertTransform.Etrs89ToOsgb36.Apply(eCart), Ellipsoid.Airy1830);
        var (e36, n36) = TransverseMercator.Forward(
            ProjectionParameters.BritishNationalGrid, oGeo.LatDeg, oGeo.LonDeg);
        // Height passes through as the input ETRS89 height; the Helmert result's height in oGeo is
        // not used.
        return (new GridCoord(e36, n36, etrs89.Height), Method.HelmertApprox);
    }

    /// <summary>Geodetic ETRS89/WGS84 from an OSGB36 grid reference. OSTN15 if loaded, else Helmert.</summary>
    public (GeodeticCoord Geodetic, Method Method) Osgb36GridToEtrs89(GridCoord osgbGrid)
    {
        if (_ostn15.IsLoaded)
        {
            // Null here means the point is outside usable shift data, and the Helmert branch below
            // handles it.
            var etrsGrid = _ostn15.Osgb36GridToEtrs89Grid(osgbGrid);
            if (etrsGrid is not null)
            {
                var (lat, lon) = TransverseMercator.Reverse(
                    ProjectionParameters.NationalGridOnGrs80, etrsGrid.Value.Easting, etrsGrid.Value.Northing);
                return (new GeodeticCoord(lat, lon, osgbGrid.Height), Method.Ostn15);
            }
        }
        // Helmert fallback.
        var (lat36, lon36) = TransverseMercator.Reverse(
            ProjectionParameters.BritishNationalGrid, osgbGrid.Easting, osgbGrid.Northing);
        var oCart = HelmertTransform.GeodeticToCartesian(
            new GeodeticCoord(lat36, lon36, osgbGrid.Height), Ellipsoid.Airy1830);
        // The reverse direction reuses the same published parameters via Inverse().
        var eCart = HelmertTransform.Etrs89ToOsgb36.Inverse().Apply(oCart);
        // Height here is the ellipsoidal height from the Helmert solve, whereas the OSTN15 branch
        // returns the input grid height unchanged.
        return (HelmertTransform.CartesianToGeodetic(eCart, Ellipsoid.Grs80), Method.HelmertApprox);
    }

    /// <summary>High-level: geodetic → chosen grid system.</summary>
    public (GridCoord Grid, string Note) ToGrid(GridSystem sys, GeodeticCoord geo)
    {
        if (sys.IsBritishNationalGrid)
        {
            var (g, m) = Etrs89ToOsgb36Grid(geo);
            return (g, m == Method.Ostn15 ? "OSTN15 (survey grade)" : "Helmert approx (±~5 m)");
        }
        // Params is non-null whenever IsBritishNationalGrid is false, which is what the
        // null-forgiving operator relies on.
        var p = sys.Params!;
        // Plain projection with no datum shift, so the input is taken as already in the
        // projection's datum.
        var (e, n) = TransverseMercator.Forward(p, geo.LatDeg, geo.LonDeg);
        return (new GridCoord(e, n, geo.Height), "Transverse Mercator on GRS80");
    }

    /// <summary>High-level: grid system + grid → geodetic.</summary>
    public (GeodeticCoord Geo, string Note) ToGeodetic(GridSystem sys, GridCoord grid)
    {
        if (sys.IsBritishNationalGrid)
        {
            var (g, m) = Osgb36GridToEtrs89(grid);
            return (g, m == Method.Ostn15 ? "OSTN15 (survey grade)" : "Helmert approx (±~5 m)");
        }
        var p = sys.Params!;
        var (lat, lon) = TransverseMercator.Reverse(p, grid.Easting, grid.Northing);
        return (new GeodeticCoord(lat, lon, grid.Height), "Transverse Mercator on GRS80");
    }

    public enum Method { Ostn15, HelmertApprox }
}
