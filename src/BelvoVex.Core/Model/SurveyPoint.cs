using System;

namespace BelvoVex.Core.Model
{
    /// <summary>A survey point with coordinates, code and set-out status.</summary>
    public sealed class SurveyPoint
    {
        /// <summary>Unique id within the project (or the point number from a file).</summary>
        public string Id { get; set; } = "";

        public double E { get; set; }
        public double N { get; set; }
        /// <summary>Elevation / level (Z). Optional.</summary>
        public double? Z { get; set; }
        /// <summary>Field code (e.g. "TBM", "EoW", "C"). May map to a layer.</summary>
        public string? Code { get; set; }
        /// <summary>Target layer name (especially for set-out / mark lists).</summary>
        public string? Layer { get; set; }
        /// <summary>Free-text description.</summary>
        public string? Description { get; set; }

        public PointSource Source { get; set; } = PointSource.Manual;
        /// <summary>
        /// Defaults to local time with its offset, taken when the point is constructed.
        /// </summary>
        public DateTimeOffset Created { get; set; } = DateTimeOffset.Now;

        /// <summary>Set-out progress for computed/staked points.</summary>
        public SetOutStatus Status { get; set; } = SetOutStatus.NotSet;

        /// <summary>
        /// Z is left out when null, and Trim drops the trailing space when there is no code. The F3
        /// values use the current culture's decimal separator.
        /// </summary>
        public override string ToString() => $"{Id} ({E:F3}, {N:F3}{(Z is null ? "" : $", {Z:F3}")}) {Code}".Trim();
    }
}
