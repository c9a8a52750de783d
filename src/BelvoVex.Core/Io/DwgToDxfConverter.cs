using System.Diagnostics;

namespace BelvoVex.Core.Io;

/// <summary>
/// Converts .dwg → .dxf using the Open Design Alliance (ODA) File Converter —
/// the community-standard way to read modern AutoCAD DWG (including 2025, which
/// no open-source library can parse). Requires the free, user-installed
/// "ODA File Converter" application:
///   https://www.opendesign.com/guestfiles/oda_file_converter
///
/// BelvoVex converts DWG → temp DXF and then feeds it through the existing,
/// validated DXF importer.
/// </summary>
public sealed class DwgToDxfConverter
{
    public string ConverterPath { get; }

    /// <summary>
    /// Passed as the converter's output-version argument. It is init-only, so one instance always
    /// converts to a single version.
    /// </summary>
    public string OutputVersion { get; init; } = "ACAD2018";

    public DwgToDxfConverter(string converterPath) => ConverterPath = converterPath;

    /// <summary>True if the configured ODA File Converter executable exists.</summary>
    public bool IsAvailable => File.Exists(ConverterPath);
    /// <summary>
    /// Convert a single DWG file to DXF. Returns the path of the produced .dxf.
    /// The converter works on whole folders, so the file is staged into a temp
    /// input folder, converted, then the result is located in a temp output folder.
    /// </summary>
    public string ConvertFile(string dwgPath, string? outputDir = null, int timeoutMs = 120_000)
    {
        // Both checks run before any temp folder is created, so a missing converter or input
        // leaves nothing behind.
        if (!IsAvailable)
            throw new FileNotFoundException(
                "ODA File Converter not found. Set ConverterPath to ODAFileConverter.exe.", ConverterPath);
        if (!File.Exists(dwgPath))
            throw new FileNotFoundException("DWG not found.", dwgPath);

        string inputDir = Directory.CreateTempSubdirectory("belvovex_dwg_in_").FullName;
        // Only the input staging folder is deleted afterwards. The output folder, supplied or
        // created here, holds the returned DXF and is left to the caller.
        outputDir ??= Directory.CreateTempSubdirectory("belvovex_dxf_out_").FullName;
        // This does nothing when the folder already exists. It is needed for a caller-supplied
        // path that does not exist yet.
        Directory.CreateDirectory(outputDir);

        // Stage only the file being converted (avoids converting a whole folder).
        string staged = Path.Combine(inputDir, Path.GetFileName(dwgPath));
        File.Copy(dwgPath, staged, overwrite: true);

        try
        {
            RunFolder(inputDir, outputDir, timeoutMs);

            // The converter restores filename case; derive from the input name.
            string expectedStem = Path.GetFileNameWithoutExtension(dwgPath);
            string dxf = Path.Combine(outputDir, expectedStem + ".dxf");
            if (!File.Exists(dxf))
            {
                // Fall back: the DXF of that name in another case (the folder may hold other drawings' DXFs).
                var any = Directory.GetFiles(outputDir, "*.dxf").Where(f => string.Equals(
                    Path.GetFileNameWithoutExtension(f), expectedStem, StringComparison.OrdinalIgnoreCase)).ToArray();
                // Success is judged only by whether a matching DXF exists, not by the converter's
                // exit code.
                if (any.Length == 0) throw new InvalidOperationException(
                    "Conversion produced no DXF output.");
                // Several case variants of the stem could match; the first returned by the
                // directory listing is used.
                dxf = any[0];
            }
            return dxf;
        }
        finally
        {
            // Best-effort cleanup of the input staging folder.
            try { Directory.Delete(inputDir, recursive: true); } catch { }
        }
    }

    /// <summary>Convert every .dwg in a folder (batch mode — per ODA docs a
    /// whole-folder conversion is far more efficient than per-file runs).</summary>
    public void RunFolder(string inputDir, string outputDir, int timeoutMs = 120_000)
    {
        Directory.CreateDirectory(outputDir);
        var psi = new ProcessStartInfo
        {
            FileName = ConverterPath,
            UseShellExecute = false,
            CreateNoWindow = true,
        };
        // ODA CLI (positional, per the official console help):
        //   ODAFileConverter "InputDir" "OutputDir" ACAD2018 DXF 0 1 "*.DWG"
        //   O_VER  O_FMT  O_REC  O_AUD  I_FILTER  e.g. ACAD2018 DXF 0 1 *.DWG
        // Filter is "*.DWG" (+ "*.DXB" if ever needed), not "*.DXF".
        foreach (var a in new[] { inputDir, outputDir, OutputVersion, "DXF", "0", "1", "*.DWG" })
            psi.ArgumentList.Add(a);

        // Process.Start returns null when no new process was started.
        using var p = Process.Start(psi) ?? throw new InvalidOperationException(
            "Failed to start ODA File Converter.");
        if (!p.WaitForExit(timeoutMs))
        {
            // On timeout the whole process tree is killed. A failed kill is ignored so the
            // TimeoutException is what surfaces.
            try { p.Kill(entireProcessTree: true); } catch { }
            throw new TimeoutException("ODA File Converter timed out.");
        }
    }
}
