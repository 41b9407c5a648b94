using Autodesk.Revit.UI;

namespace BeldeRen.LandaZo.Revit.Addin.Adapter.EventHandler
{
    /// <summary>
    /// Base class providing external event scaffolding for Revit add-ins.
    /// Integrates with Autodesk.Revit.UI.IExternalEventHandler and exposes
    /// convenience members for naming and raising events.
    ///
    /// This base does not implement Execute; concrete handlers must supply it.
    /// </summary>
    public abstract class ExternalEventHandler : IExternalEventHandler
    {
        // Optional logical name used to identify a specific external event handler implementation.
        private string _identifier;

        // Internal ExternalEvent instance wired to this handler.
        private readonly ExternalEvent _externalEvent;

        /// <summary>
        /// Creates a new external event wrapper and registers this handler 
        /// with Revit's external event system
        /// </summary>
        protected ExternalEventHandler()
        {
            // ExternalEvent.Create must run in a valid Revit API context, so handlers have to be
            // built there, for example during startup.
            _externalEvent = ExternalEvent.Create(this);
        }

        #region IExternalEventHandler

        /// <summary>
        /// Entry point invoked by Revit when the external event is executed.
        /// Concrete subclasses must implement actual work inside this method.
        /// </summary>
        public abstract void Execute(UIApplication uiApplication);

        /// <summary>
        /// Returns the handler's type name when an identifier is set;
        /// otherwise an empty string.
        /// </summary>
        /// <returns></returns>
        public string GetName()
        {
            // No code shown sets _identifier, so this returns the empty string as things stand.
            if (_identifier == null)
            {
                return string.Empty;
            }

            return GetType().Name;
        }
        #endregion

        /// <summary>
        /// Signals Revit to process pending tasks in this event queue.
        /// </summary>
        public void Raise()
        {
            // Raise only requests execution; Revit invokes Execute later, when it is idle.
            _externalEvent.Raise();
        }
    }
}
