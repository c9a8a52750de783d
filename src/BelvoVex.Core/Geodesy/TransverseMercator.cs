/*
 * Converts between geodetic latitude/longitude and projected easting/northing for one Transverse
 * Mercator projection described by a ProjectionParameters value. Forward finds the radii of
 * curvature at the latitude and the meridional arc from the origin latitude, then adds power
 * series in the longitude difference. Reverse iterates a footpoint latitude until its meridional
 * arc matches the northing, then applies series in the easting difference. Both rely on
 * MeridionalArc, which already includes F0, so outputs are in grid metres.
 */
using static System.Math;

namespace BelvoVex.Core.Geodesy;

/// <summary>
/// Transverse Mercator projection: forward (geodetic -> projected) and reverse transforms, using
/// the meridional arc / foot-of-perpendicular series formulation.
/// </summary>
public static class TransverseMercator
{
    /// <summary>
    /// Forward transform: geodetic latitude/longitude in degrees to projected easting/northing.
    /// </summary>
    public static (double East, double North) Forward(ProjectionParameters p, double latDeg, double lonDeg)
    {
        // The series terms below all expect radians, so degrees are converted first.
        double phi = latDeg * PI / 180.0;
        double lambda = lonDeg * PI / 180.0;
        double a = p.Ellipsoid.A, e2 = p.Ellipsoid.E2, f0 = p.F0;

        double sinPhi = Sin(phi), cosPhi = Cos(phi), tanPhi = Tan(phi);
        // nu and rho are the transverse and meridional radii of curvature, both pre-scaled by F0;
        // eta2 is nu/rho minus one.
        double nu = a * f0 / Sqrt(1.0 - e2 * sinPhi * sinPhi);
        double rho = a * f0 * (1.0 - e2) / Pow(1.0 - e2 * sinPhi * sinPhi, 1.5);
        double eta2 = nu / rho - 1.0;

        // Adding N0 here gives the false northing plus the arc distance from Lat0, before any
        // longitude terms.
        double M = MeridionalArc(p, phi) + p.N0;

        double term1 = nu / 2.0 * sinPhi * cosPhi;
        double term2 = nu / 24.0 * sinPhi * Pow(cosPhi, 3) * (5.0 - tanPhi * tanPhi + 9.0 * eta2);
        double term3 = nu / 720.0 * sinPhi * Pow(cosPhi, 5) * (61.0 - 58.0 * tanPhi * tanPhi + Pow(tanPhi, 4));
        double term4 = nu * cosPhi;
        double term5 = nu / 6.0 * Pow(cosPhi, 3) * (nu / rho - tanPhi * tanPhi);
        double term6 = nu / 120.0 * Pow(cosPhi, 5)
            * (5.0 - 18.0 * tanPhi * tanPhi + Pow(tanPhi, 4) + 14.0 * eta2 - 58.0 * tanPhi * tanPhi * eta2);

        // deltaLambda is in radians and is negative west of the central meridian, which flips the
        // sign of the odd easting terms but not the even northing terms.
        double deltaLambda = lambda - p.Lon0;
        double north = M + term1 * Pow(deltaLambda, 2) + term2 * Pow(deltaLambda, 4) + term3 * Pow(deltaLambda, 6);
        double east = p.E0 + term4 * deltaLambda + term5 * Pow(deltaLambda, 3) + term6 * Pow(deltaLambda, 5);
        return (east, north);
    }

    /// <summary>
    /// Inverse transform: projected easting/northing back to geodetic latitude/longitude, via
    /// footpoint-latitude iteration.
    /// </summary>
    public static (double LatDeg, double LonDeg) Reverse(ProjectionParameters p, double easting, double northing)
    {
        double a = p.Ellipsoid.A, e2 = p.Ellipsoid.E2, f0 = p.F0;
        // Starting at Lat0 with m = 0 makes the first step the plain ratio of northing above N0 to
        // a*F0.
        double phi = p.Lat0;
        double m = 0;
        for (int iter = 0; iter < 100; iter++)
        {
            // Each pass adds the leftover northing divided by a*F0 and stops once the residual is
            // under 1e-6 m, or after 100 passes.
            phi = (northing - p.N0 - m) / (a * f0) + phi;
            m = MeridionalArc(p, phi);
            if (Abs(northing - p.N0 - m) < 1e-6) break;
        }

        double sinPhi = Sin(phi), cosPhi = Cos(phi), tanPhi = Tan(phi);
        double nu = a * f0 / Sqrt(1.0 - e2 * sinPhi * sinPhi);
        double rho = a * f0 * (1.0 - e2) / Pow(1.0 - e2 * sinPhi * sinPhi, 1.5);
        double eta2 = nu / rho - 1.0;

        double th1 = tanPhi / (2.0 * rho * nu);
        double th2 = tanPhi / (24.0 * rho * Pow(nu, 3))
            * (5.0 + 3.0 * tanPhi * tanPhi + eta2 - 9.0 * tanPhi * tanPhi * eta2);
        double th3 = tanPhi / (720.0 * rho * Pow(nu, 5)) * (61.0 + 90.0 * tanPhi * tanPhi + 45.0 * Pow(tanPhi, 4));

        double th4 = 1.0 / (cosPhi * nu);
        double th5 = 1.0 / (cosPhi * 6.0 * Pow(nu, 3)) * (nu / rho + 2.0 * tanPhi * tanPhi);
        double th6 = 1.0 / (cosPhi * 120.0 * Pow(nu, 5)) * (5.0 + 28.0 * tanPhi * tanPhi + 24.0 * Pow(tanPhi, 4));
        double th7 = 1.0 / (cosPhi * 5040.0 * Pow(nu, 7))
            * (61.0 + 662.0 * tanPhi * tanPhi + 1320.0 * Pow(tanPhi, 4) + 720.0 * Pow(tanPhi, 6));

        // At deltaE = 0 the result is the footpoint latitude and Lon0 exactly.
        double deltaE = easting - p.E0;
        double outLat = phi - th1 * Pow(deltaE, 2) + th2 * Pow(deltaE, 4) - th3 * Pow(deltaE, 6);
        double outLon = p.Lon0 + th4 * deltaE - th5 * Pow(deltaE, 3) + th6 * Pow(deltaE, 5) - th7 * Pow(deltaE, 7);
        return (outLat * 180.0 / PI, outLon * 180.0 / PI);
    }

    private static double MeridionalArc(ProjectionParameters p, double lat)
    {
        double a = p.Ellipsoid.A, b = p.Ellipsoid.B, f0 = p.F0;
        // n is the third flattening; the arc series is truncated at n cubed.
        double n = (a - b) / (a + b), n2 = n * n, n3 = n * n * n;
        double dPhi = lat - p.Lat0;
        double sPhi = lat + p.Lat0;
        // At lat = Lat0, dPhi is zero, so every term and the result are zero.
        return b * f0 * ((1.0 + n + 1.25 * n2 + 1.25 * n3) * dPhi
            - (3.0 * n + 3.0 * n2 + 2.625 * n3) * Sin(dPhi) * Cos(sPhi)
            + (1.875 * n2 + 1.875 * n3) * Sin(2.0 * dPhi) * Cos(2.0 * sPhi)
            - (35.0 / 24.0) * n3 * Sin(3.0 * dPhi) * Cos(3.0 * sPhi));
    }
}
