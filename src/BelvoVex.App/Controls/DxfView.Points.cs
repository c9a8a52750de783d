using BelvoVex.Core.Io;
using BelvoVex.Core.Model;

namespace BelvoVex.App.Controls;

public sealed partial class DxfView
{
    /// <summary>Puts survey points into the drawing as point objects (one undo step): number = Id,
    /// level = Z (0 when none), on the point's layer or else the current layer.</summary>
    public void AddSurveyPoints(IEnumerable<SurveyPoint> points)
    {
        // Snapshot of the layer count, so that layers created by adding points with new layer
        // names can be detected afterwards.
        int layers = _model.Layers.Count, n = 0;
        foreach (var p in points)
        {
            _model.Add(new DrawingPoint
            {
                Position = new Vertex(p.E, p.N, p.Z ?? 0), Number = p.Id, Code = p.Code ?? "",
                Layer = string.IsNullOrWhiteSpace(p.Layer) ? DrawLayer : p.Layer,
            });
            n++;
        }
        // An empty input adds nothing and pushes no undo step.
        if (n == 0) { Prompt("No points to add."); return; }
        // Pens and listeners are refreshed only when the add created at least one new layer.
        if (_model.Layers.Count != layers) { BuildLayerPens(); LayersChanged?.Invoke(); }
        _undo.Push();
        NotifyEdited();
        Prompt($"{n} point(s) added to the drawing.");
    }
}
