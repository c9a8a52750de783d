namespace BelvoVex.Core.Io;

/// <summary>Delimiter choices for point files.</summary>
public enum PointDelimiter { Auto, Comma, Space }

/// <summary>Ordering of the point-number and coordinate fields in a CSV row.</summary>
public enum CsvPointFormat { Penzd, Pnezd, Enz, Nez }
