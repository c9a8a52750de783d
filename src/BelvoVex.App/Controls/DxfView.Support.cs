/*
 * Supplies helpers for the DxfView canvas: per-layer colours and pens, label drawing,
 * command-alias mapping, parsing of typed coordinates, frozen pen and brush builders, hatch
 * tables, and small nested types for snaps, surfaces and snapshot undo. SetLayerColor writes the
 * colour into both the view's and the model's dictionaries, then calls BuildLayerPens.
 * BuildLayerPens fills _effLayerColor, which GetLayerColor reads, and _layerPens. The typed-entry
 * parsers only turn text into numbers and leave applying them to callers. History keeps one
 * current snapshot plus undo and redo stacks, and restores states through delegates given at
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using BelvoVex.Core.Io;

namespace BelvoVex.App.Controls;

/// <summary>WPF drawing canvas: 3D viewing (orbit/iso/plan) and a small
/// CAD-style command set (line, point, circle, pline, measure, erase,
/// undo, pan, zoom, select) with coordinate entry and snap.</summary>
public sealed partial class DxfView : FrameworkElement
{
    /// <summary>
    /// Reads the colour chosen by the last BuildLayerPens run, so a layer not seen by that run, or
    /// any layer before the first build, gets opaque light grey 0xFFCCCCCC.
    /// </summary>
    public uint GetLayerColor(string layer)
        => _effLayerColor.TryGetValue(layer, out var c) ? c : 0xFFCCCCCC;
    public void SetLayerColor(string layer, uint argb)
    {
        // Old values are captured before overwriting so the undo action can put them back; when a
        // layer has no entry, TryGetValue leaves the variable at its default.
        _layerColors.TryGetValue(layer, out var oldView);
        _model.LayerColors.TryGetValue(layer, out var oldModel);
        _layerColors[layer] = argb;
        _model.LayerColors[layer] = argb;
        _undo.Push(() =>
        {
            // A layer with no earlier view override loses its entry entirely, so it falls back to
            // the palette on the next BuildLayerPens.
            if (oldView.HasValue) _layerColors[layer] = oldView.Value;
            else _layerColors.Remove(layer);
            _model.LayerColors[layer] = oldModel;
            MarkEdited();
            BuildLayerPens();
            RenderContent();
            LayersChanged?.Invoke();
        });
        // Pens are rebuilt before rendering so the redraw and the LayersChanged listeners both see
        // the new effective colour.
        MarkEdited();
        BuildLayerPens();
        RenderContent();
        LayersChanged?.Invoke();
    }

    /// <summary>
    /// Unpacks 0xAARRGGBB by shifting and truncating to byte; for example 0xFF3F9C6B gives A=0xFF,
    /// R=0x3F, G=0x9C, B=0x6B. ToArgb below packs the channels back the same way.
    /// </summary>
    private static Color FromArgb(uint a)
        => Color.FromArgb(
            (byte)(a >> 24), (byte)(a >> 16), (byte)(a >> 8), (byte)a);

    private static uint ToArgb(Color c)
        => ((uint)c.A << 24) | ((uint)c.R << 16) | ((uint)c.G << 8) | c.B;

    private void BuildLayerPens()
    {
        _layerPens.Clear();
        // The empty-string key holds the default pen, picked by the dark or light theme flag.
        _layerPens[""] = Frozen(_dark
            ? Color.FromRgb(0xD0, 0xD6, 0xDC)
            : Color.FromRgb(0x30, 0x30, 0x30), 1);
        var palette = new[]
        {
            Color.FromRgb(0xE6, 0xE6, 0xE6),
            Color.FromRgb(0x4F, 0xC3, 0xF7),
            Color.FromRgb(0xFF, 0xD5, 0x4A),
            Color.FromRgb(0x81, 0xC7, 0x84),
            Color.FromRgb(0xE0, 0x8A, 0xD0),
            Color.FromRgb(0xFF, 0x8A, 0x65),
            Color.FromRgb(0x90, 0xCA, 0xF9),
            Color.FromRgb(0xEF, 0x9A, 0x9A),
            Color.FromRgb(0xC5, 0xE1, 0xA5)
        };
        _effLayerColor.Clear();
        int i = 0;
        // Layers are sorted case-insensitively, so palette slots do not depend on model order; for
        // example, layers "B", "a" and "C" take palette[0], [1] and [2] in the order a, B, C.
        foreach (var name in _model.Layers.OrderBy(x => x, StringComparer.OrdinalIgnoreCase))
        {
            // The pattern t is { } c passes only a non-null override; otherwise the next palette
            // colour is used, wrapping after nine layers, so the tenth gets palette[0] again.
            var drawn = _layerColors.TryGetValue(name, out var t) && t is { } c
                ? FromArgb(c)
                : palette[i % palette.Length];
            // The counter advances for overridden layers too, so an override still uses up a
            // palette slot.
            i++;
            // The stored effective colour is the chosen colour before Contrast; only the pen gets
            // the Contrast result.
            _effLayerColor[name] = ToArgb(drawn);
            drawn = FromArgb(Contrast(ToArgb(drawn)));
            // Every pen is a uniform 1 DIP.
            _layerPens[name] = Frozen(drawn, 1);
        }

    }

    /// <summary>Draws a text label over a semi-transparent black pad, using
    /// the shared label face and brush.</summary>
    private void DrawLabel(DrawingContext dc, Point at, string text, double dip)
    {
        // Text is 12 DIPs in the shared face, and dip is the pixels-per-DIP value that
        // FormattedText needs for layout.
        var ft = new FormattedText(text, CultureInfo.CurrentCulture,
            FlowDirection.LeftToRight, _face, 12, _labelBrush, dip);
        // The pad reaches 2 left of and 1 above the anchor and is 6 wider and 2 taller than the
        // text, which is drawn 1 to the right so it sits inside the pad.
        dc.DrawRectangle(
            new SolidColorBrush(Color.FromArgb(0xC0, 0, 0, 0)),
            null,
            new Rect(at.X - 2, at.Y - 1, ft.Width + 6, ft.Height + 2));
        dc.DrawText(ft, new Point(at.X + 1, at.Y));
    }

    /// <summary>Maps a typed command or its alias to the canonical command
    /// name; unknown input gives an empty string.</summary>
    private static string Normalize(string s)
        => s.Trim().ToUpperInvariant() switch
        {
            "LINE" or "L" => "LINE",
            "PO" or "POINT" => "POINT",
            "CIRCLE" or "C" => "CIRCLE",
            "PL" or "PLINE" or "POLYLINE" => "PLINE",
            "ARC" or "A" => "ARC",
            "MOVE" or "M" => "MOVE",
            "COPY" or "CO" or "CP" => "COPY",
            "RO" or "ROTATE" => "ROTATE",
            "OFFSET" or "OFF" or "O" => "OFFSET",
            "EX" or "EXTEND" => "EXTEND",
            "EXPLODE" or "X" => "EXPLODE",
            "RECT" or "REC" or "RECTANGLE" => "RECTANGLE",
            "SC" or "SCALE" => "SCALE",
            "DIVIDE" or "DIV" => "DIVIDE",
            "FILLET" or "F" => "FILLET",
            "EXPTS" or "EXPORTPTS" or "EXPORTPOINTS" => "EXPORTPTS",
            "ID" or "IDENTIFY" => "ID",
            "DIST" or "DI" or "MEASURE" => "MEASURE",
            "AREA" or "AA" => "AREA",
            "HATCH" or "BHATCH" or "H" => "HATCH",
            "ERASE" or "DELETE" or "E" => "ERASE",
            "UNDO" or "U" => "UNDO",
            "SE" or "SELECT" => "SELECT",
            "PAN" or "P" => "PAN",
            "ZOOM" or "Z" => "ZOOM",
            "NEW" => "NEW",
            "TEXT" or "DT" or "MTEXT" or "T" => "TEXT",
            "LP" or "LABEL" or "LABELPOINT" => "LABELPOINT",
            "DAL" or "ALIGNED" or "DIMALIGNED" => "DIMALIGNED",
            "LINEAR" or "DLI" or "DIMLINEAR" => "DIMLINEAR",
            "DAN" or "ANGULAR" or "DIMANGULAR" => "DIMANGULAR",
            "RADIUS" or "DRA" or "DIMRADIUS" => "DIMRADIUS",
            "CLIP" or "COPYCLIP" => "COPYCLIP",
            "CB" or "COPYBASE" => "COPYBASE",
            "PASTE" or "PASTECLIP" => "PASTE",
            _ => ""
        };

    /// <summary>Parses "x,y" or "x,y,z" (invariant culture).</summary>
    private static bool TryParsePoint(string t, out Point p, out double? z)
    {
        p = default;
        z = null;
        // Empty entries are dropped, so "1,,2" reads as (1, 2); parts after the third are ignored.
        var parts = t.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (parts.Length < 2) return false;
        if (double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var x)
            && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var y))
        {
            p = new Point(x, y);
            // A third part that does not parse leaves z null but still returns true; for example
            // "10, 20, abc" gives (10, 20) with no elevation.
            if (parts.Length >= 3
                && double.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out var zv))
                z = zv;
            return true;
        }
        return false;
    }

    /// <summary>Parses polar entry "length&lt;angle" (angle in degrees).</summary>
    private static bool TryParsePolar(string t, out double len, out double angDeg)
    {
        len = angDeg = 0;
        int lt = t.IndexOf('<');
        // Rejects input with no '<', a leading '<' (no length) or a trailing '<' (no angle);
        // "5<90" gives length 5 and angle 90.
        if (lt <= 0 || lt >= t.Length - 1) return false;
        return double.TryParse(t.Substring(0, lt).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out len)
            && double.TryParse(t.Substring(lt + 1).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out angDeg);
    }

    /// <summary>Parses relative entry "@dx,dy".</summary>
    private static bool TryParseRelative(string t, out double dx, out double dy)
    {
        dx = dy = 0;
        // A bare "@" is too short; "@3,-4" gives dx=3, dy=-4.
        if (t.Length < 2 || t[0] != '@') return false;
        var parts = t.Substring(1).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        return parts.Length >= 2
            && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out dx)
            && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out dy);
    }

    private static Pen Frozen(Color c, double w)
    {
        var pen = new Pen(new SolidColorBrush(c), w);
        // A frozen WPF Freezable cannot be modified afterwards and can be shared across threads
        // and draws.
        pen.Freeze();
        return pen;
    }

    private static Pen FrozenDashed(Color c, double w)
    {
        // The dash pattern is 4 units on and 3 off; WPF scales it by the pen width.
        var pen = new Pen(new SolidColorBrush(c), w)
        {
            DashStyle = new DashStyle(new double[] { 4, 3 }, 0)
        };
        pen.Freeze();
        return pen;
    }

    private static Brush Freeze(Brush b)
    {
        b.Freeze();
        return b;
    }

    /// <summary>
    /// Static, so the clipboard list is shared by every DxfView in the process.
    /// </summary>
    private static List<DrawingEntity> _clip = new();

    private static readonly string[] HatchNames =
        { "Diagonal 45°", "Diagonal 135°", "Cross-hatch", "Horizontal", "Vertical" };

    /// <summary>
    /// Every entry is fully opaque (alpha 0xFF).
    /// </summary>
    private static readonly (string Name, uint Argb)[] HatchColours =
    {
        ("Grey", 0xFF808080),
        ("Black", 0xFF000000),
        ("Red", 0xFFD03A2E),
        ("Blue", 0xFF2E6ED0),
        ("Green", 0xFF2E9C4A),
        ("Brown", 0xFF8B5A2B),
        ("Cyan", 0xFF13A8A8),
        ("Orange", 0xFFE08A1E)
    };

    private readonly struct Snap
    {
        public readonly double X;
        public readonly double Y;
        /// <summary>
        /// Z is nullable so a snap can carry an elevation or none.
        /// </summary>
        public readonly double? Z;
        public readonly string Kind;

        public Snap(double x, double y, double? z, string kind)
        {
            X = x;
            Y = y;
            Z = z;
            Kind = kind;
        }
    }

    private sealed class SurfSlot
    {
        public SurfaceDisplay Display;
        public Surface? Tin;

        /// <summary>
        /// Tin is not kept in sync on its own: after changing the point, breakline or edge lists,
        /// or Name, Rebuild must be called to recompute it.
        /// </summary>
        public void Rebuild()
            => Tin = Surface.Build(SourcePoints, Breaklines, AddedEdges, DeletedEdges, Name);

        public string Name = "Surface";
        public bool Visible = true;
        public uint Color = 0xFF3F9C6B;
        public readonly List<Vertex> SourcePoints = new();
        public readonly List<IReadOnlyList<Vertex>> Breaklines = new();
        public readonly List<(Vertex, Vertex)> AddedEdges = new();
        public readonly List<(Vertex, Vertex)> DeletedEdges = new();
    }

    /// <summary>Snapshot-based undo/redo: each Push stores the state captured
    /// before the edit and re-captures the current one.</summary>
    private sealed class History
    {
        private readonly Func<object> _capture;
        private readonly Action<object> _restore;
        private readonly Action? _changed;
        /// <summary>
        /// Holds the state as of the last Push, Undo, Redo or Clear; the undo stack holds earlier
        /// states and the redo stack holds later ones.
        /// </summary>
        private object _current;
        private readonly Stack<object> _undoStack = new();
        private readonly Stack<object> _redoStack = new();

        public History(Func<object> capture, Action<object> restore, Action? changed = null)
        {
            _capture = capture;
            _restore = restore;
            _changed = changed;
            // The baseline is captured at construction, so the first Push has a pre-edit state to
            // store.
            _current = capture();
        }

        public int Count => _undoStack.Count;
        public bool CanRedo => _redoStack.Count > 0;

        public void Push(Action? ignored = null)
        {
            // Push must be called after the edit is applied: it stores the previous snapshot and
            // captures the edited one.
            _undoStack.Push(_current);
            _current = _capture();
            // A new edit discards the redo branch.
            _redoStack.Clear();
            _changed?.Invoke();
        }

        public void Clear()
        {
            _undoStack.Clear();
            _redoStack.Clear();
            // Clear makes the present state the new baseline and does not raise the change
            // callback.
            _current = _capture();
        }

        public bool Undo()
        {
            if (_undoStack.Count == 0) return false;
            // Trace: start at A and edit to B, so undo holds [A] and current is B; Undo moves B to
            // redo, pops A and restores A; Redo reverses this.
            _redoStack.Push(_current);
            _current = _undoStack.Pop();
            _restore(_current);
            _changed?.Invoke();
            return true;
        }

        public bool Redo()
        {
            if (_redoStack.Count == 0) return false;
            _undoStack.Push(_current);
            _current = _redoStack.Pop();
            _restore(_current);
            _changed?.Invoke();
            return true;
        }
    }

    /// <summary>
    /// Groups the model, hidden layer names, per-layer colour overrides (null meaning none) and the
    /// current draw layer into one immutable value.
    /// </summary>
    private sealed record StateSnap(
        DrawingModel Model,
        HashSet<string> Hidden,
        Dictionary<string, uint?> LayerColors,
        string DrawLayer);

    public readonly partial record struct SurfaceStats(
        string Name,
        int Points,
        int Triangles,
        int Breaklines,
        double PlanArea,
        double SurfaceArea,
        double MinZ,
        double MaxZ,
        double MeanZ,
        double Volume);
}
