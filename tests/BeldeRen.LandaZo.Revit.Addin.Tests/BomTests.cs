using System.IO;
using System.Linq;
using BeldeRen.LandaZo.Revit.Addin.Adapter;
using BeldeRen.LandaZo.Revit.Addin.Forms.ViewModels;
using Xunit;

namespace BeldeRen.LandaZo.Revit.Addin.Tests
{
    [Collection("host")]
    public class BomTests
    {
        private const string Belderen = "\"Manufacturer\": \"Belderen Ducting\"";
        private const string Other = "\"Manufacturer\": \"Other Co\"";
        private readonly AddinHost _host;

        public BomTests(AddinHost host) => _host = host;

        /// <summary>
        /// Each fragment ends with a comma, so the last list joined into a project has its trailing
        /// comma trimmed.
        /// </summary>
        private static string Type(string kind, string id, string category, string manufacturer, string model, string family = null) =>
            $"{{ \"kind\": \"{kind}\", \"uniqueId\": \"{id}\", \"name\": \"{id}\", \"category\": \"{category}\", \"family\": \"{family}\", \"parameters\": {{ {manufacturer}, \"Model\": \"{model}\", \"Description\": \"{id} description\" }} }},";

        private static string Instance(string type, string itemName, string diameter = "160") =>
            $"{{ \"kind\": \"instance\", \"type\": \"{type}\", \"parameters\": {{ \"Item Name\": \"{itemName}\", \"Item Description\": \"{itemName} item\", \"Diameter\": \"{diameter}\", \"Length\": \"1000\" }} }},";

        private static readonly string OtherItems =
            Type("type", "other-duct", "Ducts", Other, "Ducts") + Instance("other-duct", "Other Duct") +
            "{ \"kind\": \"family\", \"name\": \"OtherBend\", \"category\": \"Duct Fittings\" }," +
            Type("symbol", "other-bend", "Duct Fittings", Other, "Bends", "OtherBend") + Instance("other-bend", "Other Bend");

        /// <summary>
        /// The expected report is two Duct rows (200 and 160), one Bend 90 row counting two
        /// instances, one gate and one hose.
        /// </summary>
        private static readonly string BelderenItems =
            Type("type", "bd-duct", "Ducts", Belderen, "Ducts") + Instance("bd-duct", "Duct", "200") + Instance("bd-duct", "Duct", "160") +
            "{ \"kind\": \"family\", \"name\": \"Bend\", \"category\": \"Duct Fittings\" }," +
            Type("symbol", "bd-bend", "Duct Fittings", Belderen, "Bends", "Bend") + Instance("bd-bend", "Bend 90") + Instance("bd-bend", "Bend 90") +
            "{ \"kind\": \"family\", \"name\": \"Gate\", \"category\": \"Duct Accessories\" }," +
            Type("symbol", "bd-gate", "Duct Accessories", Belderen, "Dampers", "Gate") + Instance("bd-gate", "Blast Gate") +
            Type("type", "bd-hose", "Flex Ducts", Belderen, "Ducts") + Instance("bd-hose", "Hose");

        [Fact]
        public void ReportListsTheBelderenItemsPerScheduleInOrder()
        {
            // The Other Co items come first, so the report must drop them even where they share a
            // category.
            var document = _host.Session.OpenActiveDocument(TestFiles.Project(_host, "bom", OtherItems + BelderenItems.TrimEnd(',')));
            var folder = _host.NewFolder("bom");
            var viewModel = new BomReportViewModel(new BomReportService(), document) { ReportName = "Site BOM", OutputFolder = folder };
            bool? closed = null;
            viewModel.RequestClose += ok => closed = ok;

            _host.Session.Invoke(() => viewModel.OkCommand.Execute(null));

            Assert.True(closed);
            Assert.Equal(Path.Combine(folder, "Site BOM.csv"), viewModel.FullPath);
            var lines = File.ReadAllLines(viewModel.FullPath);
            // Section lines start with "---". The four sections must come in this order.
            Assert.Equal(new[] { "Ducts", "Duct Fittings", "Duct Accessories", "Flex Ducts" },
                lines.Where(l => l.StartsWith("---")).Select(l => l.Trim('-')));
            Assert.DoesNotContain(lines, l => l.Contains("Other"));

            // This skips the section line and the line after it, then takes rows up to the next
            // section.
            string[] Rows(string title) => lines.SkipWhile(l => l.Trim('-') != title).Skip(2).TakeWhile(l => !l.StartsWith("---")).ToArray();
            Assert.Equal(new[] { "\"Duct\"", "\"Duct\"" }, Rows("Ducts").Select(r => r.Split(',')[3]));
            // 160 is listed before 200 although the 200 instance comes first in the project.
            Assert.Equal(new[] { "\"160\"", "\"200\"" }, Rows("Ducts").Select(r => r.Split(',')[5]));
            // The two identical Bend 90 instances make one row whose first column is the count, 2.
            Assert.StartsWith("\"2\",\"Bend 90\"", Assert.Single(Rows("Duct Fittings")));
            Assert.StartsWith("\"1\",\"Blast Gate\"", Assert.Single(Rows("Duct Accessories")));
            Assert.Contains("\"Hose item\"", Assert.Single(Rows("Flex Ducts")));
        }

        [Fact]
        public void NoBelderenItemsWriteNothingAndAnExistingFileIsNotOverwritten()
        {
            var service = new BomReportService();
            var folder = _host.NewFolder("bom-empty");
            var other = _host.Session.OpenActiveDocument(TestFiles.Project(_host, "bom-other", OtherItems.TrimEnd(',')));
            var (written, error) = _host.Session.Invoke(() => (service.GenerateBomReport("Empty", folder, other, out _, out var e), e));
            Assert.Equal((false, "No Belderen elements in scope"), (written, error));
            Assert.Empty(Directory.GetFiles(folder));

            // An existing file of the same name makes the report fail with FILE_EXISTS and leaves
            // its content untouched.
            File.WriteAllText(Path.Combine(folder, "Taken.csv"), "old");
            var belderen = _host.Session.OpenActiveDocument(TestFiles.Project(_host, "bom-taken", BelderenItems.TrimEnd(',')));
            (written, error) = _host.Session.Invoke(() => (service.GenerateBomReport("Taken", folder, belderen, out _, out var e), e));
            Assert.Equal((false, "FILE_EXISTS"), (written, error));
            Assert.Equal("old", File.ReadAllText(Path.Combine(folder, "Taken.csv")));
        }
    }
}
