using ACadSharp.IO;

namespace BelvoVex.Core.Io;

/// <summary>
/// Writes a native AutoCAD .DWG — no external converter required. Strategy:
/// serialize the faithful DXF (with layer colours) to a temp file, read it back
/// as an ACadSharp document, then have the DWG writer encode that document.
/// This reuses the DXF writer as the single source of geometry truth and lets
/// ACadSharp handle the binary DWG container/checksums.
/// </summary>
public static class DwgSaver
{
    /// <summary>Save the drawing as a native .DWG via ACadSharp.</summary>
    public static void Save(DrawingModel model, string path)
    {
        // A fresh GUID-based name per call, so concurrent saves each get their own intermediate
        // DXF.
        string dxfTemp = Path.Combine(Path.GetTempPath(),
            $"belvovex_{Guid.NewGuid():N}.dxf");
        try
        {
            DxfWriter.Save(model, dxfTemp);
            // The DWG is encoded from the DXF as read back, so it holds exactly what the DXF
            // writer emitted.
            var document = ACadSharp.IO.DxfReader.Read(dxfTemp);
            using (var writer = new DwgWriter(path, document))
            {
                writer.Write();
            }
        }
        finally
        {
            // Cleanup errors are swallowed so a failed delete cannot hide a write exception or
            // fail a completed save.
            try { if (File.Exists(dxfTemp)) File.Delete(dxfTemp); } catch { }
        }
    }
}
