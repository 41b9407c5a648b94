namespace BeldeRen.LandaZo.Revit.Addin.Core.Enums
{
    /// <summary>
    /// Filter types for schedule filters.
    /// </summary>
    public enum FilterType
    {
        Equals,
        NotEquals,
        Contains,
        NotContains,
        BeginsWith,
        EndsWith
    }
}
