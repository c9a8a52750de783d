namespace BelvoVex.Core.Io;

/// <summary>
/// The kind of designed dimension: straight-line distance between two points ("Aligned"),
/// its Easting or Northing difference alone ("Linear"), the angle at a central vertex between
/// two outgoing legs ("Angular"), or the radius of a circle ("Radius").
/// </summary>
public enum DimKind { Aligned, Linear, Angular, Radius }
