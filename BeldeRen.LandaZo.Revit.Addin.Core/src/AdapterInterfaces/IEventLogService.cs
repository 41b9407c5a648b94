using BeldeRen.LandaZo.Revit.Addin.Core.Models;

namespace BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces
{
    /// <summary>
    /// Event log sender. Callers push events; the implementation
    /// queues them for sending to the API.
    /// </summary>
    public interface IEventLogService
    {
        void Enqueue(EventRecord eventRecord);

        /// <summary>
        /// Profile, selection and document info may be null; the event is still queued with what is
        /// known.
        /// </summary>
        void EnqueueFamilyInsertionEvent(
            UserProfile? userProfile,
            ComboSelection? selection,
            FamilyItem familyItem,
            string familyName,
            string symbolName,
            DocumentInfo? documentInfo);

        void EnqueueBomEvent(
            UserProfile? userProfile,
            DocumentInfo? documentInfo);

        void EnqueueTemplateEvent(
            UserProfile? userProfile,
            string templateKey,
            DocumentInfo? documentInfo);
    }
}
