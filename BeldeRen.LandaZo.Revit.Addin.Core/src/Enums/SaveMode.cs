namespace BeldeRen.LandaZo.Revit.Addin.Core.Enums
{
    // Where a user profile write should go.
    public enum SaveMode
    {
        LocalOnly,
        ApiAndLocal,
        ApiOnly
    }
}
