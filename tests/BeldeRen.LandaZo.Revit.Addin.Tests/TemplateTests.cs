/*
 * Covers template listing and project creation against the host's API and Revit session.
 * TemplateSelectionViewModel is loaded through ConstructorLoading with a language and a unit
 * system, and it lists only the templates that match them. CreateProjectFromTemplate runs inside
 * Session.Invoke and builds and activates a project from the named template, and the host records
 * a create_from_template event. An unknown template key ends in a failure result and writes no
 * file.
 */
using System;
using System.IO;
using System.Linq;
using BeldeRen.LandaZo.Revit.Addin.Adapter;
using BeldeRen.LandaZo.Revit.Addin.Commands;
using BeldeRen.LandaZo.Revit.Addin.Core.Models;
using BeldeRen.LandaZo.Revit.Addin.Forms.ViewModels;
using Xunit;

namespace BeldeRen.LandaZo.Revit.Addin.Tests
{
    [Collection("host")]
    public class TemplateTests
    {
        private readonly AddinHost _host;

        public TemplateTests(AddinHost host) => _host = host;

        /// <summary>
        /// Blocks until loading ends, so the tests read AvailableTemplates and ErrorMessage without
        /// awaiting.
        /// </summary>
        private TemplateSelectionViewModel Loaded(string language, string unitSystem) =>
            ConstructorLoading.CreateAndWaitAsync(() => new TemplateSelectionViewModel(new TemplateService(new ApiClient()), _host.Session.UIApplication, language, unitSystem))
                .GetAwaiter().GetResult();

        [Fact]
        public void ActiveTemplatesAreListedForTheUsersLanguageAndUnitSystem()
        {
            var english = Loaded("English", "Metric");
            // A single template matches Metric with English, and the view model preselects the
            // first one listed.
            Assert.Equal(new[] { "residential-metric-english-v2" }, english.AvailableTemplates.Select(t => t.Key));
            Assert.Same(english.AvailableTemplates.First(), english.SelectedTemplate);

            // The code "de" selects the German template. A null language lists all three Metric
            // templates.
            Assert.Equal(new[] { "commercial-metric-german-v1" }, Loaded("de", "Metric").AvailableTemplates.Select(t => t.Key));
            Assert.Equal(3, new TemplateService(new ApiClient()).GetAvailableTemplatesAsync(null, "Metric").Result.Count());

            // No template matches Swedish with Imperial, which leaves the list empty and sets a
            // message.
            var none = Loaded("Swedish", "Imperial");
            Assert.Empty(none.AvailableTemplates);
            Assert.StartsWith("No templates are available", none.ErrorMessage);
        }

        [Fact]
        public void ProjectIsCreatedFromTheTemplateForThisRevitYearAndActivated()
        {
            // A fresh user id lets the recorded event be matched to this call.
            var profile = new UserProfile { UserId = Guid.NewGuid() };
            var fullPath = Path.Combine(_host.NewFolder("template"), "Site.rvt");

            var result = _host.Session.Invoke(() => OpenTemplateSelectionCommand.CreateProjectFromTemplate(
                _host.Session.UIApplication, new TemplateService(new ApiClient()), "residential-metric-english-v2", fullPath, profile));

            // The result's message is passed so that a failure shows its reason.
            Assert.True(result.Success, result.Message);
            Assert.True(result.DocumentOpened);
            var active = _host.Session.UIApplication.ActiveUIDocument.Document;
            // The new project is the active document, titled by its file name without the
            // extension, and its project number comes from the 2024 template.
            Assert.Equal((fullPath, "Site", "TEMPLATE-2024"), (active.PathName, active.Title, active.ProjectInformation.Number));
            Assert.Contains(_host.Events("create_from_template"), e => e.Contains(profile.UserId.ToString()) && e.Contains("residential-metric-english-v2"));
        }

        [Fact]
        public void UnknownTemplateEndsInAMessageAndNoProject()
        {
            var fullPath = Path.Combine(_host.NewFolder("template-missing"), "Site.rvt");

            // An unknown key comes back from the API as not found, and that text ends up in the
            // result's message.
            var result = _host.Session.Invoke(() => OpenTemplateSelectionCommand.CreateProjectFromTemplate(
                _host.Session.UIApplication, new TemplateService(new ApiClient()), "no-such-template", fullPath, new UserProfile()));

            Assert.False(result.Success);
            Assert.Contains("Resource not found", result.Message);
            Assert.False(File.Exists(fullPath));
        }
    }
}
