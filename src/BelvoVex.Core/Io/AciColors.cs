using netDxf;
using System.Collections.Generic;

namespace BelvoVex.Core.Io
{
    /// <summary>AutoCAD Color Index (ACI) 1-255 to 32-bit RGBA (0xAARRGGBB). Uses netDxf's ACI table.</summary>
    public static class AciColors
    {
        /// <summary>Ambiguous indices collapse to one ARGB; pick a stable representative for reverse lookup.</summary>
        private static Dictionary<uint, int>? _reverse;

        public static uint ToArgb(int index)
        {
            // 0=ByBlock, 256=ByLayer are not colors — caller should treat those as "use layer color".
            if (index < 1 || index > 255) return 0xFFFFFFFF;
            if (index == 7) return 0xFFEDEDED; // white drawn as light grey
            try
            {
                var rgb = new AciColor((short)index);
                // Alpha is always opaque; e.g. R=255, G=128, B=0 gives 0xFFFF8000.
                return 0xFF000000u | ((uint)rgb.R << 16) | ((uint)rgb.G << 8) | rgb.B;
            }
            catch
            {
                // Any index netDxf refuses also falls back to opaque white.
                return 0xFFFFFFFF;
            }
        }

        public static uint ToArgb(byte r, byte g, byte b) => 0xFF000000u | ((uint)r << 16) | ((uint)g << 8) | b;

        /// <summary>Exact reverse lookup of an ARGB colour in the ACI table (alpha ignored).</summary>
        public static bool TryToIndex(uint argb, out int index)
        {
            if (_reverse is null)
            {
                var map = new Dictionary<uint, int>();
                for (int i = 1; i <= 255; i++)
                {
                    uint c = ToArgb(i);
                    if (!map.ContainsKey(c)) map[c] = i; // first wins so round-trip stays deterministic
                }
                _reverse = map;
            }
            // Every key is opaque, so setting the alpha bits lets an input with any alpha match.
            return _reverse.TryGetValue(argb | 0xFF000000u, out index);
        }
    }
}
