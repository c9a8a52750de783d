/*
 * Moves geocentric cartesian points between datums with a 7-parameter Helmert transform and
 * converts between geodetic and cartesian coordinates on a given ellipsoid. A datum shift chains
 * three steps: GeodeticToCartesian on the source ellipsoid, Apply, then CartesianToGeodetic on the
 * target ellipsoid. Instances are immutable once built, and Inverse returns a new instance for the
 * reverse direction.
 */
namespace BelvoVex.Core.Geodesy;

/// <summary>7-parameter (Helmert) transform between two geocentric coordinate systems.</summary>
public sealed class HelmertTransform
{
    /// <summary>
    /// One arcsecond in radians, since 648 000 = 180 × 3600; the rotations below are given in
    /// arcseconds.
    /// </summary>
    private const double SecToRad = Math.PI / 648_000;

    public double Tx { get; init; } // translations (m)
    public double Ty { get; init; }
    public double Tz { get; init; }
    public double Rx { get; init; } // rotations (rad)
    public double Ry { get; init; }
    public double Rz { get; init; }
    public double Scale { get; init; } = 1.0; // scale factor (dimensionless)

    /// <summary>
    /// Negates each parameter and mirrors the scale about 1, e.g. 1.0000204894 becomes
    /// 0.9999795106.
    /// </summary>
    public HelmertTransform Inverse() => new()
    {
        Tx = -Tx, Ty = -Ty, Tz = -Tz, Rx = -Rx, Ry = -Ry, Rz = -Rz,
        Scale = 1.0 + (1.0 - Scale)
    };

    /// <summary>Apply: cartesian in source datum → cartesian in target datum (small-angle linearised).</summary>
    public CartesianCoord Apply(CartesianCoord c)
    {
        // Rotates and scales the source point, then adds the translation.
        double x = Tx + Scale * (c.X - Rz * c.Y + Ry * c.Z);
        double y = Ty + Scale * (Rz * c.X + c.Y - Rx * c.Z);
        double z = Tz + Scale * (-Ry * c.X + Rx * c.Y + c.Z);
        return new CartesianCoord(x, y, z);
    }

    /// <summary>ETRS89/WGS84 ↔ OSGB36 (published Helmert). ≤5 m; for OSTN15 use <see cref="Ostn15Transform"/>.</summary>
    public static readonly HelmertTransform Etrs89ToOsgb36 = new()
    {
        Tx = -446.448, Ty = 125.157, Tz = -542.060,
        Rx = -0.1502 * SecToRad,
        Ry = -0.2470 * SecToRad,
        Rz = -0.8421 * SecToRad,
        Scale = 1.0000204894
    };

    /// <summary>Geodetic → cartesian (geocentric) using <paramref name="e"/>.</summary>
    public static CartesianCoord GeodeticToCartesian(GeodeticCoord g, Ellipsoid e)
    {
        double latR = g.LatDeg * Math.PI / 180;
        double lonR = g.LonDeg * Math.PI / 180;
        double sinLat = Math.Sin(latR), cosLat = Math.Cos(latR);
        // Radius of curvature in the prime vertical at this latitude.
        double n = e.A / Math.Sqrt(1 - e.E2 * sinLat * sinLat);
        double x = (n + g.Height) * cosLat * Math.Cos(lonR);
        double y = (n + g.Height) * cosLat * Math.Sin(lonR);
        double z = ((1 - e.E2) * n + g.Height) * sinLat;
        return new CartesianCoord(x, y, z);
    }

    /// <summary>Cartesian → geodetic (iterative latitude solution).</summary>
    public static GeodeticCoord CartesianToGeodetic(CartesianCoord c, Ellipsoid e)
    {
        double p = Math.Sqrt(c.X * c.X + c.Y * c.Y);
        double lon = Math.Atan2(c.Y, c.X);
        // First latitude guess assumes zero height.
        double lat = Math.Atan2(c.Z, p * (1 - e.E2));
        double h = 0;
        // Refines latitude and height together, stopping after 10 passes or once latitude changes
        // by under 1e-12 rad.
        for (int i = 0; i < 10; i++)
        {
            double sinLat = Math.Sin(lat);
            double n = e.A / Math.Sqrt(1 - e.E2 * sinLat * sinLat);
            h = p / Math.Cos(lat) - n;
            double next = Math.Atan2(c.Z, p * (1 - e.E2 * n / (n + h)));
            if (Math.Abs(next - lat) < 1e-12) { lat = next; break; }
            lat = next;
        }
        return new GeodeticCoord(lat * 180 / Math.PI, lon * 180 / Math.PI, h);
    }
}
