namespace BeldeRen.LandaZo.Revit.Addin.Core.Enums
{
    /// <summary>
    /// Sort order for schedule grouping and sorting.
    /// </summary>
    public enum SortOrder
    {
        Ascending,
        Descending
    }
}
