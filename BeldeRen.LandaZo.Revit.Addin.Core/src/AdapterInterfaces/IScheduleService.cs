namespace BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces
{
    /// <summary>
    /// Operates against <c>Autodesk.Revit.DB.Document</c> and the Revit ViewSchedule
    /// API. The <c>document</c> parameter is typed as <see cref="object"/> so the
    /// interface itself doesn't drag a Revit API dependency into
    /// core; the platform implementation casts internally.
    /// </summary>
    public interface IScheduleService
    {
        /// <summary>
        /// Returns the names of the schedules created.
        /// </summary>
        System.Collections.Generic.IEnumerable<string> CreateAllSchedules(object document);
        bool ScheduleExists(object document, string scheduleName);
        /// <summary>
        /// Returns the schedule as object; callers cast to ViewSchedule.
        /// </summary>
        object GetExistingSchedule(object document, string scheduleName);
    }
}
