/*
 * Reads and writes survey points as delimited text in four column orders. Read passes the whole
 * file to ReadLines, which splits strictly on commas. ReadFlexible uses Split to honour a chosen
 * comma, space or tab delimiter, or to detect one, and joins any trailing fields into the code.
 * Both skip blank lines and an optional header, number Enz/Nez rows from 1, and drop rows that
 * fail to parse. Write emits three-decimal invariant-culture values under a matching header.
 */
using BelvoVex.Core.Model;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace BelvoVex.Core.Io
{
    public static class CsvPointIo
    {
        /// <summary>
        /// Comma-only parsing: a space-delimited file yields no points, because every row fails.
        /// </summary>
        public static List<SurveyPoint> Read(string path, CsvPointFormat format = CsvPointFormat.Penzd, bool hasHeader = false)
            => ReadLines(File.ReadAllLines(path), format, hasHeader);

        /// <summary>Import with a chosen delimiter; N/E-only formats get sequential ids.</summary>
        public static List<SurveyPoint> ReadFlexible(string path, CsvPointFormat format, bool hasHeader, PointDelimiter delim)
        {
            var list = new List<SurveyPoint>();
            bool first = true;
            // The counter advances before the coordinates are parsed, so a bad row still uses up
            // an id. Rows good, bad, good become ids 1 and 3.
            int seq = 1;
            foreach (var raw in File.ReadAllLines(path))
            {
                if (string.IsNullOrWhiteSpace(raw)) continue;
                // The header is the first non-blank line, not the literal first line.
                if (first && hasHeader) { first = false; continue; }
                first = false;
                var parts = Split(raw, delim);
                if (parts.Length == 0) continue;
                var p = new SurveyPoint { Source = PointSource.Imported };
                try
                {
                    switch (format)
                    {
                        case CsvPointFormat.Penzd:
                            // Fewer than three fields raises IndexOutOfRangeException, and the row
                            // is skipped. An empty level field leaves Z null.
                            p.Id = parts[0]; p.E = D(parts[1]); p.N = D(parts[2]);
                            if (parts.Length > 3 && parts[3].Length > 0) p.Z = D(parts[3]);
                            // All fields after the level form the code, e.g. "1 100 200 5 EDGE OF
                            // ROAD" gives "EDGE OF ROAD".
                            if (parts.Length > 4) p.Code = string.Join(" ", parts[4..]);
                            break;
                        case CsvPointFormat.Pnezd:
                            p.Id = parts[0]; p.N = D(parts[1]); p.E = D(parts[2]);
                            if (parts.Length > 3 && parts[3].Length > 0) p.Z = D(parts[3]);
                            if (parts.Length > 4) p.Code = string.Join(" ", parts[4..]);
                            break;
                        case CsvPointFormat.Enz:
                            p.Id = (seq++).ToString(); p.E = D(parts[0]); p.N = D(parts[1]);
                            if (parts.Length > 2 && parts[2].Length > 0) p.Z = D(parts[2]);
                            break;
                        case CsvPointFormat.Nez:
                            p.Id = (seq++).ToString(); p.N = D(parts[0]); p.E = D(parts[1]);
                            if (parts.Length > 2 && parts[2].Length > 0) p.Z = D(parts[2]);
                            break;
                    }
                    list.Add(p);
                }
                catch (FormatException) { /* skip unreadable row */ }
                catch (IndexOutOfRangeException) { }
            }
            return list;
        }

        private static string[] Split(string line, PointDelimiter delim)
        {
            // Auto mode decides per line, so any line containing a comma is split on commas.
            bool comma = delim switch
            {
                PointDelimiter.Comma => true,
                PointDelimiter.Space => false,
                _ => line.Contains(','),
            };
            string[] parts;
            if (comma)
            {
                parts = line.Split(',', StringSplitOptions.TrimEntries);
                // One leading empty field is removed, so ",1,100,200" gives "1", "100", "200".
                if (parts.Length > 0 && parts[0].Length == 0) parts = parts[1..];
            }
            else
            {
                // Runs of spaces and tabs count as a single separator.
                parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            }
            return parts;
        }

        public static List<SurveyPoint> ReadLines(IEnumerable<string> lines, CsvPointFormat format, bool hasHeader = false)
        {
            var list = new List<SurveyPoint>();
            bool first = true;
            int seq = 1;
            foreach (var raw in lines)
            {
                if (string.IsNullOrWhiteSpace(raw)) continue;
                if (first && hasHeader) { first = false; continue; }
                first = false;
                // Unlike ReadFlexible, only parts[4] becomes the code, and any fields after it are
                // ignored.
                var parts = raw.Split(',');
                var p = new SurveyPoint { Source = PointSource.Imported };
                try
                {
                    switch (format)
                    {
                        case CsvPointFormat.Penzd:
                            p.Id = parts[0].Trim(); p.E = D(parts[1]); p.N = D(parts[2]);
                            if (parts.Length > 3 && parts[3].Trim().Length > 0) p.Z = D(parts[3]);
                            if (parts.Length > 4) p.Code = parts[4].Trim();
                            break;
                        case CsvPointFormat.Pnezd:
                            p.Id = parts[0].Trim(); p.N = D(parts[1]); p.E = D(parts[2]);
                            if (parts.Length > 3 && parts[3].Trim().Length > 0) p.Z = D(parts[3]);
                            if (parts.Length > 4) p.Code = parts[4].Trim();
                            break;
                        case CsvPointFormat.Enz:
                            p.Id = (seq++).ToString(); p.E = D(parts[0]); p.N = D(parts[1]);
                            if (parts.Length > 2 && parts[2].Trim().Length > 0) p.Z = D(parts[2]);
                            break;
                        case CsvPointFormat.Nez:
                            p.Id = (seq++).ToString(); p.N = D(parts[0]); p.E = D(parts[1]);
                            if (parts.Length > 2 && parts[2].Trim().Length > 0) p.Z = D(parts[2]);
                            break;
                    }
                    list.Add(p);
                }
                catch (FormatException) { /* skip unreadable row */ }
                catch (IndexOutOfRangeException) { }
            }
            return list;
        }

        public static void Write(string path, IEnumerable<SurveyPoint> points, CsvPointFormat format = CsvPointFormat.Penzd, bool header = true)
        {
            var sb = new System.Text.StringBuilder();
            if (header) sb.AppendLine(HeaderFor(format));
            foreach (var p in points)
            {
                // A missing level leaves an empty field, e.g. "7,100.000,200.000,,TBM". A null
                // code writes as empty.
                string z = p.Z is { } zz ? zz.ToString("F3", CultureInfo.InvariantCulture) : "";
                string e = p.E.ToString("F3", CultureInfo.InvariantCulture);
                string n = p.N.ToString("F3", CultureInfo.InvariantCulture);
                // Enz and Nez drop the id and code, so reading the file back renumbers the points
                // from 1.
                sb.AppendLine(format switch
                {
                    CsvPointFormat.Penzd => $"{p.Id},{e},{n},{z},{p.Code}",
                    CsvPointFormat.Pnezd => $"{p.Id},{n},{e},{z},{p.Code}",
                    CsvPointFormat.Enz => $"{e},{n},{z}",
                    CsvPointFormat.Nez => $"{n},{e},{z}",
                    _ => $"{p.Id},{e},{n},{z},{p.Code}",
                });
            }
            File.WriteAllText(path, sb.ToString());
        }

        private static string HeaderFor(CsvPointFormat f) => f switch
        {
            CsvPointFormat.Penzd => "Point,Easting,Northing,Level,Code",
            CsvPointFormat.Pnezd => "Point,Northing,Easting,Level,Code",
            CsvPointFormat.Enz => "Easting,Northing,Level",
            CsvPointFormat.Nez => "Northing,Easting,Level",
            _ => "Point,Easting,Northing,Level,Code",
        };

        /// <summary>
        /// Parsing uses the invariant culture and no thousands separators, so "1,5" throws
        /// FormatException and its row is skipped.
        /// </summary>
        private static double D(string s) => double.Parse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
    }
}
