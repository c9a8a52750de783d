/*
 * Turns a line or polyline of the drawing into survey points at regular chainages and offsets,
 * appended to the shared Point Manager list. LoadAlignments rebuilds the alignment choices from a
 * model, each labelled with its layer and length, and tries to keep the earlier choice. The
 * settings are held as typed strings and parsed with the invariant culture only when Generate
 * runs, which reports any bad field in Status instead of generating.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using BelvoVex.App.Mvvm;
using BelvoVex.Core.Alignments;
using BelvoVex.Core.Geometry;
using BelvoVex.Core.Io;

namespace BelvoVex.App.ViewModels;

// --------------------------------------------------------------- Set-out

/// <summary>Set-out tool view-model: chainage points along a line or polyline of the drawing,
/// added to the Points page.</summary>
public sealed class SetOutViewModel : ObservableObject
{
    /// <summary>
    /// The same points view-model the Point Manager page shows, so generated points appear there.
    /// </summary>
    private readonly PointsViewModel _points;
    public SetOutViewModel(PointsViewModel points)
    {
        _points = points;
        // The command is enabled only while an alignment is chosen.
        GenerateCommand = new RelayCommand(Generate, () => SelectedAlignment is not null);
    }

    /// <summary>The lines and polylines of the open drawing.</summary>
    public ObservableCollection<AlignmentChoice> Alignments { get; } = new();
    private AlignmentChoice? _selected;
    public AlignmentChoice? SelectedAlignment { get => _selected; set => SetProperty(ref _selected, value); }

    /// <summary>
    /// Text fields stay as strings so whatever is typed is kept; parsing waits until Generate.
    /// </summary>
    private string _interval = "10";
    /// <summary>Chainage interval (metres).</summary>
    public string Interval { get => _interval; set => SetProperty(ref _interval, value); }
    private string _offsets = "0";
    /// <summary>Offsets right of the alignment (metres), comma-separated.</summary>
    public string Offsets { get => _offsets; set => SetProperty(ref _offsets, value); }
    private string _codePrefix = "CH";
    public string CodePrefix { get => _codePrefix; set => SetProperty(ref _codePrefix, value); }
    private string _startChainage = "";
    /// <summary>Optional first chainage (blank = start of the alignment).</summary>
    public string StartChainage { get => _startChainage; set => SetProperty(ref _startChainage, value); }
    private string _endChainage = "";
    /// <summary>Optional last chainage (blank = end of the alignment).</summary>
    public string EndChainage { get => _endChainage; set => SetProperty(ref _endChainage, value); }

    private string _status = "Pick an alignment from the drawing.";
    public string Status { get => _status; set => SetProperty(ref _status, value); }
    public RelayCommand GenerateCommand { get; }

    /// <summary>Offers every line and polyline of <paramref name="model"/>; the chosen one stays chosen.</summary>
    public void LoadAlignments(DrawingModel? model)
    {
        // The choice is matched again by label, which includes index, layer and length, so it
        // survives only when the same label still exists; otherwise the first alignment is taken,
        // or null when there is none.
        string? keep = SelectedAlignment?.Label;
        Alignments.Clear();
        if (model is not null)
        {
            int i = 0;
            foreach (var l in model.Lines) Add($"Line {++i}", l.Layer, new[] { l.Start, l.End });
            i = 0;
            foreach (var pl in model.Polylines)
                Add($"Polyline {++i}", pl.Layer, pl.Closed && pl.Vertices.Count > 2 ? pl.Vertices.Append(pl.Vertices[0]) : pl.Vertices);
        }
        SelectedAlignment = Alignments.FirstOrDefault(a => a.Label == keep) ?? Alignments.FirstOrDefault();
        Status = Alignments.Count == 0 ? "No lines or polylines in the drawing." : $"{Alignments.Count} alignment(s) in the drawing.";
    }

    private void Add(string name, string layer, IEnumerable<Vertex> vertices)
    {
        var v = vertices.Select(p => new Pos(p.X, p.Y)).ToList();
        double len = 0;
        // Length is the sum of segment distances: vertices (0,0), (3,4), (3,10) give 5 + 6 = 11,
        // shown as "11.000 m"; one vertex gives 0.
        for (int k = 1; k < v.Count; k++) len += Cogo.Inverse(v[k - 1], v[k]).Distance;
        Alignments.Add(new AlignmentChoice
        {
            Label = $"{name} (layer {layer}, {len.ToString("F3", CultureInfo.InvariantCulture)} m)",
            Vertices = v,
        });
    }

    private void Generate()
    {
        // The command's enable condition normally prevents a null choice; this guard also covers a
        // direct call.
        if (SelectedAlignment is not { } choice) return;
        bool ok = TryD(Interval, out double interval);
        var offsets = new List<double>();
        // Commas split the offsets and empty pieces are dropped, so "-5, 0, 5" gives -5, 0 and 5,
        // and a blank box gives an empty list.
        foreach (var part in Offsets.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            if (TryD(part, out double o)) offsets.Add(o); else ok = false;
        // Every field is parsed before checking, so all of them are reported by one message.
        double? start = Optional(StartChainage, ref ok), end = Optional(EndChainage, ref ok);
        if (!ok)
        {
            Status = "Enter a valid interval, offsets (e.g. -5, 0, 5) and chainages (metres).";
            return;
        }
        try
        {
            // The points are added only after the whole list is generated, so an ArgumentException
            // from the generator leaves the Point Manager unchanged and puts the message in
            // Status.
            var pts = new Alignment(choice.Vertices).GenerateSetOut(interval, offsets, CodePrefix, start, end);
            foreach (var p in pts) _points.Points.Add(p);
            Status = $"Generated {pts.Count} set-out points — see the Point Manager.";
        }
        catch (ArgumentException ex) { Status = ex.Message; }
    }

    /// <summary>A blank box is no value; otherwise it must parse.</summary>
    private static double? Optional(string s, ref bool ok)
    {
        // A blank box returns null and leaves ok as it was.
        if (string.IsNullOrWhiteSpace(s)) return null;
        if (TryD(s, out double v)) return v;
        ok = false;
        return null;
    }

    /// <summary>
    /// Invariant culture with NumberStyles.Float takes a dot as the decimal point and allows sign,
    /// exponent and surrounding spaces but no thousands separators, so an interval of "1,5" fails.
    /// </summary>
    private static bool TryD(string s, out double v) =>
        double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v);
}
