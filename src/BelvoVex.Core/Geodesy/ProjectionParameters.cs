using static System.Math;

namespace BelvoVex.Core.Geodesy;

/// <summary>Ellipsoid plus a Transverse Mercator projection's origin and scale.</summary>
public sealed class ProjectionParameters
{
    public Ellipsoid Ellipsoid { get; }
    public double Lat0 { get; }   // radians
    /// <summary>
    /// For Mga2020 and UtmNorth this is 6 * zone - 183 degrees, so zone 30 gives -3 and zone 55
    /// gives 147.
    /// </summary>
    public double Lon0 { get; }   // radians
    public double E0 { get; }     // metres
    /// <summary>
    /// Added to the meridian arc measured from Lat0; the National Grid presets make it negative.
    /// </summary>
    public double N0 { get; }     // metres
    public double F0 { get; }     // dimensionless scale factor

    /// <summary>
    /// Angles are passed in degrees and stored in radians, e.g. 49 becomes about 0.85521; offsets
    /// and scale are stored unchanged.
    /// </summary>
    public ProjectionParameters(Ellipsoid ellipsoid, double lat0Deg, double lon0Deg,
        double e0, double n0, double f0)
    {
        Ellipsoid = ellipsoid;
        Lat0 = lat0Deg * PI / 180.0;
        Lon0 = lon0Deg * PI / 180.0;
        E0 = e0; N0 = n0; F0 = f0;
    }

    /// <summary>MGA2020 zone, northing offset 10,000,000 m.</summary>
    public static ProjectionParameters Mga2020(int zone) => new(
        Ellipsoid.Grs80, 0, 6 * zone - 183, 500_000.0, 10_000_000.0, 0.9996);

    /// <summary>UTM North zone on GRS80, no northing offset.</summary>
    public static ProjectionParameters UtmNorth(int zone) => new(
        Ellipsoid.Grs80, 0, 6 * zone - 183, 500_000.0, 0.0, 0.9996);

    /// <summary>British National Grid - Airy 1830.</summary>
    public static readonly ProjectionParameters BritishNationalGrid = new(
        Ellipsoid.Airy1830, 49.0, -2.0, 400_000.0, -100_000.0, 0.9996012717);

    /// <summary>National Grid origin, false origin and scale applied on the GRS80 ellipsoid.</summary>
    public static readonly ProjectionParameters NationalGridOnGrs80 = new(
        Ellipsoid.Grs80, 49.0, -2.0, 400_000.0, -100_000.0, 0.9996012717);

    /// <summary>Irish Transverse Mercator on GRS80.</summary>
    public static readonly ProjectionParameters IrishTM = new(
        Ellipsoid.Grs80, 53.5, -8.0, 600_000.0, 750_000.0, 0.99982);

    /// <summary>NZTM2000 on GRS80.</summary>
    public static readonly ProjectionParameters Nztm2000 = new(
        Ellipsoid.Grs80, 0, 173.0, 1_600_000.0, 10_000_000.0, 0.9996);
}
