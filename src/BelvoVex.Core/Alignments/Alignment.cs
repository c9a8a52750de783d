using BelvoVex.Core.Geometry;
using BelvoVex.Core.Model;

namespace BelvoVex.Core.Alignments;

/// <summary>A point located on an alignment: chainage along it, and signed offset from it.</summary>
public readonly record struct StationOffset(double Station, double Offset);

/// <summary>
/// A 2D alignment (straight line segments, vertices in site-local grid metres)
/// with conversion between station/offset and map coordinates, used to generate set-out points
/// (chainage stakes) along a line.
/// </summary>
public sealed class Alignment
{
    public Alignment(IEnumerable<Pos> vertices)
    {
        // The vertices are copied, so later changes to the caller's sequence do not reach the
        // alignment.
        _vertices = vertices.ToList();
        if (_vertices.Count < 2) throw new ArgumentException("An alignment needs at least two vertices.", nameof(vertices));

        double chain = 0;
        for (int i = 0; i < _vertices.Count - 1; i++)
        {
            var (dir, dist) = Cogo.Inverse(_vertices[i], _vertices[i + 1]);
            // Zero-length legs from repeated vertices have no direction, so they are skipped and
            // add nothing to the chainage.
            if (dist <= 1e-9) continue;
            _segments.Add(new Segment(chain, dist, dir, _vertices[i]));
            chain += dist;
        }
        TotalLength = chain;
        // Vertices that all sit on one spot pass the count check but fail here.
        if (_segments.Count == 0) throw new ArgumentException("Alignment has zero length.", nameof(vertices));
    }

    private readonly List<Pos> _vertices;
    public IReadOnlyList<Pos> Vertices => _vertices;

    /// <summary>Total length in metres (sum of segment lengths).</summary>
    public double TotalLength { get; }

    private readonly List<Segment> _segments = new();

    /// <summary>Converts a chainage (plus optional offset to the right-hand side looking along it) to a map point.</summary>
    public Pos StationToPoint(double station, double offset = 0)
    {
        // Stations outside 0..TotalLength extend along the first or last segment.
        var seg = SegmentAt(station);
        var onAlignment = Cogo.Polar(seg.Start, seg.Dir, station - seg.Chain0);
        // Right-hand side of the alignment is perpendicular (clockwise-perpendicular) to Dir.
        double rightE = Math.Cos(seg.Dir.Radians);
        double rightN = Math.Sin(seg.Dir.Radians);
        // The right of bearing θ is θ + 90°, direction (cos θ, −sin θ). Heading north, an offset
        // of +2 moves 2 m east.
        return new Pos(onAlignment.E + offset * rightE, onAlignment.N - offset * rightN);
    }

    /// <summary>Finds the station and signed offset of a map point relative to this alignment (the closest point).</summary>
    public StationOffset PointToStationOffset(Pos p)
    {
        double bestStation = 0, bestSigned = 0, bestDist = double.MaxValue;
        foreach (var seg in _segments)
        {
            double sinB = Math.Sin(seg.Dir.Radians), cosB = Math.Cos(seg.Dir.Radians);
            double dE = p.E - seg.Start.E, dN = p.N - seg.Start.N;
            // The foot is clamped to the segment, while the signed offset is measured from the
            // segment's full line; positive means right.
            double along = Math.Clamp(dE * sinB + dN * cosB, 0, seg.Length);
            double signed = dE * cosB - dN * sinB;
            var foot = Cogo.Polar(seg.Start, seg.Dir, along);
            double dist = Math.Sqrt((p.E - foot.E) * (p.E - foot.E) + (p.N - foot.N) * (p.N - foot.N));
            // The comparison is strict, so on a tie the earlier segment wins.
            if (dist < bestDist)
            {
                bestDist = dist;
                bestStation = seg.Chain0 + along;
                bestSigned = signed;
            }
        }
        return new StationOffset(bestStation, bestSigned);
    }

    /// <summary>
    /// Generates design set-out points at a fixed chainage interval (one point per offset
    /// at every station), optionally restricted to a chainage range.
    /// </summary>
    public List<SurveyPoint> GenerateSetOut(double interval, IReadOnlyList<double> offsets,
        string codePrefix = "CH", double? startStation = null, double? endStation = null)
    {
        if (interval <= 0) throw new ArgumentException("Interval must be positive.", nameof(interval));
        // No offsets means one point per station on the centre line.
        if (offsets.Count == 0) offsets = new[] { 0.0 };

        // The requested range is clipped to 0..TotalLength.
        double start = Math.Max(0, startStation ?? 0);
        double end = Math.Min(TotalLength, endStation ?? TotalLength);

        var stations = new List<double>();
        // Example: length 25 and interval 10 give stations 0, 10, 20 and 25. The end is added
        // unless the last step landed within 1e-6 of it, and an empty range yields only the end
        // station.
        for (double s = start; s < end - 1e-6; s += interval) stations.Add(s);
        if (stations.Count == 0 || Math.Abs(stations[^1] - end) > 1e-6) stations.Add(end);

        var points = new List<SurveyPoint>();
        foreach (double station in stations)
        {
            foreach (double offset in offsets)
            {
                var pos = StationToPoint(station, offset);
                string label = codePrefix + ChainageString(station);
                // Zero offsets get no suffix; a −5 m offset gives e.g. "CH0+020.000/-5.0".
                if (Math.Abs(offset) > 1e-9) label += "/" + offset.ToString("+0.0;-0.0", System.Globalization.CultureInfo.InvariantCulture);
                points.Add(new SurveyPoint
                {
                    Id = label,
                    E = pos.E,
                    N = pos.N,
                    Code = codePrefix,
                    Description = "CH " + ChainageString(station) + " O/S " + offset.ToString("+0.000;-0.000;0.000", System.Globalization.CultureInfo.InvariantCulture),
                    Source = PointSource.Design,
                    Status = SetOutStatus.NotSet,
                });
            }
        }
        return points;
    }

    /// <summary>Conventional construction-drawing chainage notation: 1500 m -> "1+500.000".</summary>
    public static string ChainageString(double metres)
    {
        // Rounding first keeps the remainder under 1000: 1999.9996 gives "2+000.000", not
        // "1+1000.000".
        metres = Math.Round(metres, 3);
        int whole = (int)Math.Floor(metres / 1000.0);
        double remainder = metres - whole * 1000.0;
        return $"{whole}+{remainder.ToString("000.000", System.Globalization.CultureInfo.InvariantCulture)}";
    }

    private Segment SegmentAt(double station)
    {
        foreach (var seg in _segments)
            if (station <= seg.Chain0 + seg.Length + 1e-9) return seg;
        return _segments[^1];
    }

    private readonly record struct Segment(double Chain0, double Length, Bearing Dir, Pos Start);
}
