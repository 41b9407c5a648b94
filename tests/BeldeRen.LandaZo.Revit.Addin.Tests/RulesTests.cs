/*
 * Unit tests for helpers that need neither the host nor the API: BOM CSV merging, the CSV writer
 * and file-name sanitising, bundle and selection keys, language and culture mapping, Revit-year
 * parsing with template choice, zip extraction, and event records. Each test builds its input
 * inline and asserts exact outputs, so the expected strings show each helper's format. Temp
 * folders are named with a new Guid so that they never collide.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using BeldeRen.LandaZo.Revit.Addin.Adapter;
using BeldeRen.LandaZo.Revit.Addin.Core.Helpers;
using BeldeRen.LandaZo.Revit.Addin.Core.Models;
using BeldeRen.LandaZo.Revit.Addin.Core.Utils;
using Xunit;

namespace BeldeRen.LandaZo.Revit.Addin.Tests
{
    /// <summary>
    /// This class has no Collection attribute, so xUnit may run it in parallel with the classes
    /// bound to the host.
    /// </summary>
    public class RulesTests
    {
        [Fact]
        public void AggregatorKeepsBlocksWithDataInOrderUnderTheirTitles()
        {
            // Each tuple holds a title and a CSV whose first line is a header. Duct Fittings is
            // dropped because its only row has empty cells, while Flex Ducts stays because of its
            // one value.
            var csv = new BomCsvAggregator().BuildAggregatedCsv(new[]
            {
                ("Ducts", "\"Model\",\"Count\"\r\n\"Ducts\",\"2\"\r\n"),
                ("Duct Fittings", "\"Model\",\"Count\"\r\n\"\",\"\"\r\n"),
                ("Flex Ducts", "\"Model\",\"Size\"\r\n\"\",\"20,5\"")
            });

            // Each kept block gets a dashed title line that ends in Environment.NewLine. Flex
            // Ducts lacked a final CRLF, and the output adds one.
            Assert.Equal(
                "---------------------------Ducts----------------------------" + Environment.NewLine + "\"Model\",\"Count\"\r\n\"Ducts\",\"2\"\r\n" +
                "---------------------------Flex Ducts----------------------------" + Environment.NewLine + "\"Model\",\"Size\"\r\n\"\",\"20,5\"\r\n", csv);
            // A block with only a header leaves nothing to keep, and the result is then null
            // rather than an empty string.
            Assert.Null(new BomCsvAggregator().BuildAggregatedCsv(new[] { ("Ducts", "\"Model\"") }));
        }

        [Fact]
        public void CsvWriterNeverOverwritesAndSanitizesTheName()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var writer = new CsvFileWriter();

            // "BOM/Report." becomes BOM_Report.csv: the slash turns into an underscore and the
            // trailing dot is dropped. The file starts with the UTF-8 byte order mark.
            var path = writer.WriteCsv(folder, "BOM/Report.", "a,b\r\n", out var error);
            Assert.Equal(Path.Combine(folder, "BOM_Report.csv"), path);
            Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF, (byte)'a' }, new ArraySegment<byte>(File.ReadAllBytes(path), 0, 4));
            // A second write to the same name returns an empty path with FILE_EXISTS instead of
            // overwriting. Whitespace-only content is refused with its own message.
            Assert.Equal(string.Empty, writer.WriteCsv(folder, "BOM/Report.", "c\r\n", out error));
            Assert.Equal("FILE_EXISTS", error);
            Assert.Equal(string.Empty, writer.WriteCsv(folder, "Other", " ", out error));
            Assert.Equal("CSV content cannot be empty", error);
            // A blank name falls back to a fixed default name.
            Assert.Equal("Belderen_Duct_Report", FileNameHelper.SanitizeFileName("  "));
        }

        [Fact]
        public void BundleKeyAndSelectionRulesDependOnTheUnitSystem()
        {
            // Both keys are lowercase with spaces turned into underscores. Neither key contains
            // the gauge, and the Imperial key alone ends in _standard. The selection key joins the
            // parts with pipes, keeps the spaces and ends with an empty last part.
            var metric = new ComboSelection("Quick Connect", "Galvanised", "22ga", "Metric", "English");
            var imperial = new ComboSelection("quick_connect", "galvanized", null, "Imperial", "English");

            Assert.Equal("metric_english_quick_connect_galvanised", BundleHelper.BuildBundleKey(metric));
            Assert.Equal("imperial_english_quick_connect_galvanized_standard", BundleHelper.BuildBundleKey(imperial));
            Assert.Equal("metric|english|quick connect|galvanised|", metric.GetSelectionKey());
            Assert.True(metric.IsValid());
            // The same shape of selection is valid when Metric with a gauge and invalid when
            // Imperial without one.
            Assert.False(imperial.IsValid());
        }

        [Fact]
        public void LanguagesNormalizeAndMapToCultures()
        {
            // Normalising trims the input and accepts both a culture code and a lowercase name.
            // Null gives English, and the native name dansk maps to da-DK.
            Assert.Equal("German", LanguageHelper.NormalizeLanguage(" de-DE "));
            Assert.Equal("French", LanguageHelper.NormalizeLanguage("french"));
            Assert.Equal("English", LanguageHelper.NormalizeLanguage(null));
            Assert.Equal("da-DK", LanguageHelper.GetCultureFromLanguage("dansk").Name);
            Assert.Equal("en-US", LanguageHelper.GetCultureFromLanguage("French").Name);
        }

        [Fact]
        public void TemplateFileForTheRevitYearIsPreferred()
        {
            // The year is the number before the first dot, and a string that starts with a letter
            // gives 0.
            Assert.Equal(2024, RevitVersionHelper.GetRevitVersion("2024.0.38"));
            Assert.Equal(0, RevitVersionHelper.GetRevitVersion("R2024"));
            // A name that ends in _2024 before the extension wins. _20245 does not count as 2024,
            // so the 2023 file is chosen over it, and an empty list throws.
            Assert.Equal("b/Home_2024.rte", RevitVersionHelper.SelectBestTemplateFile(new[] { "a/Home_2023.rte", "b/Home_2024.rte" }, 2024));
            Assert.Equal("a/Home_2023.rte", RevitVersionHelper.SelectBestTemplateFile(new[] { "a/Home_2023.rte", "c/Home_20245.rte" }, 2024));
            Assert.Throws<ArgumentException>(() => RevitVersionHelper.SelectBestTemplateFile(new string[0], 2024));
        }

        [Fact]
        public void ExtractorRefusesEntriesLeavingTheTargetFolder()
        {
            // The archive holds one entry inside the target and one that starts with "../".
            var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var zipPath = Path.Combine(root, "evil.zip");
            Directory.CreateDirectory(root);
            using (var zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                using (var w = new StreamWriter(zip.CreateEntry("ok/inside.txt").Open())) w.Write("in");
                using (var w = new StreamWriter(zip.CreateEntry("../outside.txt").Open())) w.Write("out");
            }

            // The whole extraction returns false and nothing is written outside the target. A
            // missing archive also returns false instead of throwing.
            Assert.False(ZipArchiveSafeExtractor.ExtractAsync(zipPath, Path.Combine(root, "out")).Result);
            Assert.False(File.Exists(Path.Combine(root, "outside.txt")));
            Assert.False(ZipArchiveSafeExtractor.ExtractAsync(Path.Combine(root, "missing.zip"), Path.Combine(root, "out")).Result);
        }

        [Fact]
        public void EventRecordsCarryTheSelectionAndSkipMissingInput()
        {
            var profile = new UserProfile { UserId = Guid.NewGuid() };
            var family = new FamilyItem("Bend", "Bend.rfa", null, "quick_connect", "galvanised", null, "Duct Fittings");
            var document = new DocumentInfo("Project", null, "2024", null);

            // A blank symbol name is recorded as "N/A". The Metric event's gauge is null while the
            // Imperial event's gauge is "N/A", and the bundle key matches BuildBundleKey.
            var metric = EventRecordBuilder.BuildFamilyInsertedEvent(profile, new ComboSelection("quick_connect", "galvanised", "22ga", "Metric", "English"), family, "Bend", " ", document, "1.0");
            var imperial = EventRecordBuilder.BuildFamilyInsertedEvent(profile, new ComboSelection("quick_connect", "galvanized", null, "Imperial", "English"), family, "Bend", "6\"", document, "1.0");

            Assert.Equal("family_inserted", metric.EventType);
            Assert.Null(metric.SelectionContext.Gauge);
            Assert.Equal("N/A", metric.Family.SymbolName);
            Assert.Equal("metric_english_quick_connect_galvanised", metric.SelectionContext.BundleKey);
            Assert.Equal("N/A", imperial.SelectionContext.Gauge);
            // A null profile with a null selection gives no event, as does a blank template name,
            // while a BOM event is still built with a null third argument.
            Assert.Null(EventRecordBuilder.BuildFamilyInsertedEvent(null, null, family, "Bend", "A", document, "1.0"));
            Assert.Null(EventRecordBuilder.BuildTemplateEvent(profile, " ", document, "1.0"));
            Assert.Equal("bill_of_material", EventRecordBuilder.BuildBomEvent(profile, document, null).EventType);
        }
    }
}
