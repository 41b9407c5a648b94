/*
 * Checks that About Us and Contact Us open the page matching the stored profile. The constructor
 * puts a script named xdg-open first on PATH, and that script appends each address it gets to
 * opened.txt. Run saves the profile, runs the command and reads the address from that file, or
 * from the last dialog when the command fails. A direct UrlResolverService test covers the lookup
 * order.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Autodesk.Revit.UI;
using BeldeRen.LandaZo.Revit.Addin.Adapter;
using BeldeRen.LandaZo.Revit.Addin.Commands;
using BeldeRen.LandaZo.Revit.Addin.Core.Models;
using Xunit;

namespace BeldeRen.LandaZo.Revit.Addin.Tests
{
    /// <summary>
    /// The browser is a recording xdg-open put first on PATH. Debian's Mono 6.8 does not run a
    /// URL handler for Process.Start with UseShellExecute, so there the command fails and the
    /// address it tried is read from its dialog.
    /// </summary>
    [Collection("host")]
    public class WebPageTests
    {
        private readonly AddinHost _host;
        private readonly string _opened;

        public WebPageTests(AddinHost host)
        {
            _host = host;
            var bin = Path.Combine(host.Root, "bin");
            _opened = Path.Combine(host.Root, "opened.txt");
            // xUnit builds this class for every test, and the bin check keeps the script and PATH
            // setup to one time per host root. The PATH change applies to the whole process.
            if (!Directory.Exists(bin))
            {
                Directory.CreateDirectory(bin);
                var opener = Path.Combine(bin, "xdg-open");
                File.WriteAllText(opener, "#!/bin/sh\necho \"$1\" >> \"" + _opened + "\"\n");
                System.Diagnostics.Process.Start("chmod", "+x \"" + opener + "\"").WaitForExit();
                Environment.SetEnvironmentVariable("PATH", bin + ":" + Environment.GetEnvironmentVariable("PATH"));
            }
        }

        private string Run(IExternalCommand command, UserProfile profile)
        {
            new UserProfileStore().Save(profile);
            // Deleting the file first makes the wait below see only this command's address.
            File.Delete(_opened);
            var result = _host.Session.RunCommand(command, out _);
            // The address may be written after the command returns, so this polls up to 50 times
            // at 100 ms, about five seconds in all.
            for (var i = 0; i < 50 && result == Result.Succeeded && !File.Exists(_opened); i++)
                Thread.Sleep(100);
            if (result == Result.Succeeded)
                return File.ReadAllText(_opened).Trim();
            Assert.Equal(Result.Failed, result);
            // The third line of the failure dialog holds the address the command tried.
            return _host.Session.Dialogs.Last().Text.Split('\n')[2];
        }

        [Fact]
        public void AboutUsOpensTheCountryPageOfAMetricUkUser()
        {
            // Country 1 with Metric and English resolves to the UK about-us page.
            var url = Run(new AboutUsCommand(), new UserProfile { UserId = Guid.NewGuid(), CountryId = 1, UnitSystem = "Metric", Language = "English" });
            Assert.Equal("https://belderen.example/uk/about-us", url);
        }

        [Fact]
        public void ContactUsOpensTheImperialPageOfAnImperialUser()
        {
            var url = Run(new ContactUsCommand(), new UserProfile { UserId = Guid.NewGuid(), CountryId = 6, UnitSystem = "Imperial", Language = "English" });
            Assert.Equal("https://belderen.example/us/contact-us", url);
        }

        [Fact]
        public void PagesArePickedByUnitSystemThenCountryThenLanguage()
        {
            var resolver = new UrlResolverService();
            // Imperial decides first, even for a German user in country 1 and written in
            // lowercase. The Metric cases resolve through country and language, and an unknown
            // language with country 3 still gets the English page.
            Assert.Equal("https://belderen.example/us/about-us", resolver.GetAboutUsUrlAsync("German", "imperial", 1).Result);
            Assert.Equal("https://belderen.example/fr/contact-us", resolver.GetContactUsUrlAsync("French", "Metric", 2).Result);
            Assert.Equal("https://belderen.example/da/about-us", resolver.GetAboutUsUrlAsync("da", "Metric", 4).Result);
            Assert.Equal("https://belderen.example/en/contact-us", resolver.GetContactUsUrlAsync("Klingon", "Metric", 3).Result);
        }
    }
}
