using System;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using Xunit.Sdk;

namespace BeldeRen.LandaZo.Revit.Addin.Tests
{
    /// <summary>
    /// View models whose constructor starts its loading as async void, as their windows build them.
    /// </summary>
    internal static class ConstructorLoading
    {
        /// <summary>
        /// Builds the view model and waits until the loading its constructor started has ended with
        /// no exception, so that nothing it writes lands after the test's own reads and edits.
        /// </summary>
        public static async Task<T> CreateAndWaitAsync<T>(Func<T> create)
        {
            var previous = SynchronizationContext.Current;
            var loading = new AsyncTestSyncContext(null);
            SynchronizationContext.SetSynchronizationContext(loading);
            T viewModel;
            try
            {
                viewModel = create();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
            Assert.Null(await loading.WaitForCompletionAsync());
            return viewModel;
        }
    }
}
