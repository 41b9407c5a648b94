using Autodesk.Revit.UI;
using Newtonsoft.Json;
using BeldeRen.LandaZo.Revit.Addin.Adapter.EventHandler;
using BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace BeldeRen.LandaZo.Revit.Addin.Adapter;

/// <summary>
/// Class adding Revit add-in specific functionality
/// </summary>
public class RevitAddinService : IAddinService
{
    /// <summary>
    /// Initialize an instance of <see cref="AsyncEventHandler"/>
    /// </summary>
    private readonly AsyncEventHandler _asyncEventHandler = new AsyncEventHandler();

    /// <summary>
    /// Launches the action in the context of Api Mode provided by the <see cref="AsyncEventHandler"/>
    /// </summary>
    /// <param name="action">The action to perform in the context</param>
    /// <returns></returns>
    public async Task RunInsideAddinContext(Action action)
    {
        // The default checks API mode first, so calls already inside the host's context run at
        // once instead of raising the event again.
        await RunInsideAddinContext(action, verifyApiMode: true);
    }

    public async Task RunInsideAddinContext(Action action, bool verifyApiMode)
    {
        // If api mode is already set, then just run the action. Do not run raise async event again
        if (verifyApiMode && RevitContext.IsRevitInApiMode)
        {
            // The action runs synchronously on the caller's thread, and its exceptions propagate
            // directly.
            action();
            return;
        }

        // Without the mode check, the action is always queued through the event handler, even when
        // already in API mode.
        await _asyncEventHandler.RaiseAsync(() => action());
    }

    /// <summary>
    /// Launches the action in the context of Api Mode provided by <see cref="AsyncEventHandler "/>
    /// Allows to return a value of the function <paramref name="func"/>
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="func"></param>
    /// <returns></returns>
    public async Task<T> RunInsideAddinContext<T>(Func<T> func)
    {
        return await RunInsideAddinContext(func, verifyApiMode: true);

    }

    /// <inheritdoc />
    public async Task<T> RunInsideAddinContext<T>(Func<T> func, bool verifyApiMode)
    {
        if (verifyApiMode && RevitContext.IsRevitInApiMode)
        {
            return func();
        }

        // The result is captured by the lambda and read only after RaiseAsync completes. It stays
        // default(T) if func never runs.
        var result = default(T);
        await _asyncEventHandler.RaiseAsync(() => result = func());
        return result;
    }
}
