using System;
using System.Threading.Tasks;

namespace BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces
{
    /// <summary>
    /// Runs an action inside the addin's context, optionally verifying the API mode first.
    /// </summary>
    public interface IAddinService
    {
        Task RunInsideAddinContext(Action action);

        Task<T> RunInsideAddinContext<T>(Func<T> func);

        /// <summary>
        /// When verifyApiMode is true the API mode is checked before the action runs.
        /// </summary>
        Task RunInsideAddinContext(Action action, bool verifyApiMode);

        Task<T> RunInsideAddinContext<T>(Func<T> func, bool verifyApiMode);
    }
}
