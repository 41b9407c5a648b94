namespace BeldeRen.LandaZo.Revit.Addin.Core.Constants
{
    /// <summary>
    /// Centralized schedule name constants for all Revit schedules
    /// </summary>
    public static class ScheduleNames
    {
        /// <summary>
        /// Schedule lookup uses these exact names, so renaming one stops the add-in from finding
        /// schedules made before.
        /// </summary>
        public const string Ducts = "BeldeRen - Ducts Schedule";
        public const string DuctFittings = "BeldeRen - Duct Fittings Schedule";
        public const string DuctAccessories = "BeldeRen - Duct Accessories Schedule";
        public const string FlexDucts = "BeldeRen - Flex Ducts Schedule";
    }
}
