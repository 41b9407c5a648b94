using BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces;
using BeldeRen.LandaZo.Revit.Addin.Core.Models;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace BeldeRen.LandaZo.Revit.Addin.Adapter
{
    /// <summary>
    /// Event logging service that sends HTTP requests to /Logs endpoint.
    /// Handles async HTTP calls in a fire-and-forget manner.
    /// </summary>
    public class EventLogService : IEventLogService
    {
        private readonly IApiClient _apiClient;
        private readonly string _apiKey;
        private readonly IAddinInfoService _addinInfoService;

        /// <summary>
        /// Initializes a new instance of EventLogService.
        /// </summary>
        /// <param name="apiClient">API client for HTTP requests</param>
        /// <param name="addinInfoService">Service for obtaining the addin version</param>
        /// <exception cref="ArgumentNullException">Thrown when apiClient or addinInfoService is null</exception>
        public EventLogService(IApiClient apiClient, IAddinInfoService addinInfoService)
        {
            // The API key is read once at construction, so a later change to the stored value is
            // not seen by this instance.
            _apiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
            _addinInfoService = addinInfoService ?? throw new ArgumentNullException(nameof(addinInfoService));
            _apiKey = CoreConstantsManager.GetValue("ApiKey");
        }

        /// <summary>
        /// Enqueues an event record for asynchronous HTTP transmission.
        /// If the HTTP request fails, the event is silently ignored.
        /// </summary>
        /// <param name="eventRecord">Event record to send</param>
        public void Enqueue(EventRecord eventRecord)
        {
            // Null records are dropped without error.
            if (eventRecord == null)
                return;

            // Fire and forget: Send async without awaiting
            _ = Task.Run(async () =>
            {
                try
                {
                    // Runs on a thread-pool task that nobody awaits, so callers never block or see
                    // failures and delivery order is not guaranteed.
                    await PostEventAsync(eventRecord);
                }
                catch (Exception)
                {
                    // Silently drop on failure - fire and forget approach
                }
            });
        }

        /// <summary>
        /// Enqueues a family insertion event using EventRecordBuilder pattern.
        /// </summary>
        public void EnqueueFamilyInsertionEvent(UserProfile userProfile, ComboSelection selection, Core.Models.FamilyItem familyItem, string familyName, string symbolName, DocumentInfo documentInfo)
        {
            // The builder may return null, which is passed on as no event rather than an error;
            // the same applies to the BOM and template events below.
            var eventRecord = EventRecordBuilder.BuildFamilyInsertedEvent(userProfile, selection, familyItem, familyName, symbolName, documentInfo, _addinInfoService.GetAddinVersion());
            if (eventRecord != null)
                Enqueue(eventRecord);
        }

        /// <summary>
        /// Enqueues a BOM report event using EventRecordBuilder pattern.
        /// </summary>
        public void EnqueueBomEvent(UserProfile userProfile, DocumentInfo documentInfo)
        {
            var eventRecord = EventRecordBuilder.BuildBomEvent(userProfile, documentInfo, _addinInfoService.GetAddinVersion());
            if (eventRecord != null)
                Enqueue(eventRecord);
        }

        /// <summary>
        /// Enqueues a template event using EventRecordBuilder pattern.
        /// </summary>
        public void EnqueueTemplateEvent(UserProfile userProfile, string templateKey, DocumentInfo documentInfo)
        {
            var eventRecord = EventRecordBuilder.BuildTemplateEvent(userProfile, templateKey, documentInfo, _addinInfoService.GetAddinVersion());
            if (eventRecord != null)
                Enqueue(eventRecord);
        }

        /// <summary>
        /// Asynchronously posts an event to the /Logs endpoint.
        /// </summary>
        /// <param name="eventRecord">Event record to send</param>
        private async Task PostEventAsync(EventRecord eventRecord)
        {
            // The same headers are sent on every post; the response body is typed as object and
            // discarded.
            var headers = new Dictionary<string, string>
            {
                ["Content-Type"] = "application/json",
                ["x-api-key"] = _apiKey
            };

            // Send POST request (fire and forget - no response needed)
            await _apiClient.PostAsync<EventRecord, object>("/Logs", eventRecord, headers);
        }
    }
}
