namespace BelvoVex.Core.Geodesy;

/// <summary>Geodetic (lat/long) coordinate, decimal degrees, optional ellipsoidal height m.</summary>
public readonly record struct GeodeticCoord(double LatDeg, double LonDeg, double Height = 0);

/// <summary>Local/projected grid coordinate (Easting/Northing in metres) + height.</summary>
public readonly record struct GridCoord(double Easting, double Northing, double Height = 0);

/// <summary>Cartesian 3D coordinate (metres), geocentric X/Y/Z.</summary>
public readonly record struct CartesianCoord(double X, double Y, double Z);
