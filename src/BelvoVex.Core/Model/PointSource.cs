namespace BelvoVex.Core.Model;

/// <summary>Where a point came from, so exports can group/filter it.</summary>
public enum PointSource
{
    /// <summary>
    /// Underlying values follow declaration order, so inserting or reordering members shifts every
    /// later value.
    /// </summary>
    Design,      // generated from the design
    AsBuilt,     // as-built observation
    Control,     // survey control station
    Observed,    // raw instrument observation, not yet reduced
    Imported,    // from a file
    Manual,      // typed directly
}

/// <summary>Set-out lifecycle status of a design point.</summary>
public enum SetOutStatus
{
    NotSet,
    SetOut,
    Checked,
    Approved,
    OutOfTolerance,
}
