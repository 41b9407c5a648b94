using BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces;
using BeldeRen.LandaZo.Revit.Addin.Core.Constants;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BeldeRen.LandaZo.Revit.Addin.Adapter
{
    /// <summary>
    /// Implementation of IBomReportService that orchestrates BOM report generation.
    /// Coordinates schedule creation, CSV export, aggregation, and file writing.
    /// </summary>
    public class BomReportService : IBomReportService
    {
        private readonly IScheduleService _scheduleService;
        private readonly IBomCsvExporter _csvExporter;
        private readonly ICsvAggregator _csvAggregator;
        private readonly ICsvFileWriter _csvFileWriter;

        /// <summary>
        /// Initializes a new instance of the <see cref="BomReportService"/> class.
        /// </summary>
        public BomReportService()
        {
            _scheduleService = new ScheduleService();
            _csvExporter = new RevitBomCsvExporter();
            _csvAggregator = new BomCsvAggregator();
            _csvFileWriter = new CsvFileWriter();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BomReportService"/> class with service dependencies (for testing).
        /// </summary>
        /// <param name="scheduleService">The schedule service.</param>
        /// <param name="csvExporter">The BOM CSV exporter.</param>
        /// <param name="csvAggregator">The CSV aggregator.</param>
        /// <param name="csvFileWriter">The CSV file writer.</param>
        public BomReportService(IScheduleService scheduleService, IBomCsvExporter csvExporter, ICsvAggregator csvAggregator, ICsvFileWriter csvFileWriter)
        {
            _scheduleService = scheduleService ?? throw new ArgumentNullException(nameof(scheduleService));
            _csvExporter = csvExporter ?? throw new ArgumentNullException(nameof(csvExporter));
            _csvAggregator = csvAggregator ?? throw new ArgumentNullException(nameof(csvAggregator));
            _csvFileWriter = csvFileWriter ?? throw new ArgumentNullException(nameof(csvFileWriter));
        }

        /// <summary>
        /// Returns false with errorMessage set instead of throwing; on success fullPath holds the
        /// written file and errorMessage may still hold whatever the writer reported.
        /// </summary>
        public bool GenerateBomReport(string reportName, string outputFolder, object document, out string fullPath, out string errorMessage)
        {
            fullPath = string.Empty;
            errorMessage = string.Empty;

            try
            {
                if (string.IsNullOrWhiteSpace(reportName))
                {
                    errorMessage = "Report name cannot be empty";
                    return false;
                }

                if (string.IsNullOrWhiteSpace(outputFolder))
                {
                    errorMessage = "Output folder cannot be empty";
                    return false;
                }

                // Typed as object so callers need no Revit reference; anything that is not a Revit
                // Document is rejected here.
                if (document is not Autodesk.Revit.DB.Document revitDoc)
                {
                    errorMessage = "Revit document is required";
                    return false;
                }

                // Step 1: Create all BeldeRen schedules in the document
                // This must happen first because schedules need to exist in the document
                CreateSchedulesInDocument(revitDoc);

                // Step 2: Export schedules to CSV blocks
                // Converts Revit schedules to formatted CSV strings
                var csvBlocks = ExportSchedulesToCsvBlocks(revitDoc);

                // An empty result means none of the four named schedules exists or every export
                // was blank; the same message is used when the aggregator returns null below.
                if (csvBlocks.Length == 0)
                {
                    errorMessage = "No Belderen elements in scope";
                    return false;
                }

                // Step 3: Aggregate all CSV blocks into single string
                // Combines multiple schedules into one file structure
                var aggregatedCsv = _csvAggregator.BuildAggregatedCsv(csvBlocks);
                if (aggregatedCsv == null)
                {
                    errorMessage = "No Belderen elements in scope";
                    return false;
                }

                // Step 4: Write CSV to file
                fullPath = _csvFileWriter.WriteCsv(outputFolder, reportName, aggregatedCsv, out errorMessage);
                // The writer signals failure with a null or empty path and fills errorMessage
                // itself, so that message is passed through unchanged.
                if (string.IsNullOrEmpty(fullPath))
                    return false;

                return true;
            }
            catch (Exception ex)
            {
                errorMessage = $"Error generating BOM report: {ex.Message}";
                return false;
            }
        }

        /// <summary>
        /// Creates all BeldeRen schedules in the document.
        /// This is a prerequisite step because schedules must exist before CSV export.
        /// </summary>
        /// <param name="document">The Revit document.</param>
        /// <returns>List of created schedule views.</returns>
        private List<Autodesk.Revit.DB.ViewSchedule> CreateSchedulesInDocument(Autodesk.Revit.DB.Document document)
        {
            // Schedule creation changes the document, so it needs an open transaction; the using
            // disposes it even when an exception escapes.
            using var transaction = new Autodesk.Revit.DB.Transaction(document, "Create BeldeRen Schedules for BOM Report");
            transaction.Start();

            try
            {
                // Invoke schedule creation via service
                // Returns list of schedule IDs as strings
                var scheduleIdStrings = _scheduleService.CreateAllSchedules(document);

                // Convert ID strings to actual ViewSchedule elements
                var schedules = new List<Autodesk.Revit.DB.ViewSchedule>();
                foreach (var scheduleIdString in scheduleIdStrings)
                {
                    // IDs that do not parse as int, or that point to something other than a
                    // ViewSchedule, are skipped silently.
                    if (int.TryParse(scheduleIdString, out int scheduleId))
                    {
                        var element = document.GetElement(new Autodesk.Revit.DB.ElementId(scheduleId));
                        if (element is Autodesk.Revit.DB.ViewSchedule schedule)
                        {
                            schedules.Add(schedule);
                        }
                    }
                }

                // Commits only when at least one schedule was resolved; otherwise every change is
                // rolled back and an empty list is returned, so the export step then finds no
                // schedules.
                if (schedules.Count > 0)
                {
                    transaction.Commit();
                    return schedules;
                }

                transaction.RollBack();
                return new List<Autodesk.Revit.DB.ViewSchedule>();
            }
            catch (Exception ex)
            {
                // Rolls back before rethrowing so the document is not left with half-created
                // schedules; the wrapper keeps the original as its inner exception.
                transaction.RollBack();
                throw new Exception($"Error creating schedules: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Exports discovered BeldeRen schedules to CSV blocks using IBomCsvExporter.
        /// Schedules are exported in a fixed order (Ducts -> Fittings -> Accessories -> Flex ducts).
        /// Each returned tuple contains a display title and the CSV text produced by the exporter for that schedule.
        /// </summary>
        private (string Title, string CsvText)[] ExportSchedulesToCsvBlocks(Autodesk.Revit.DB.Document doc)
        {
            // Fixed order & titles
            var pairs = new (string ScheduleName, string OutTitle)[]
            {
                (ScheduleNames.Ducts, "Ducts"),
                (ScheduleNames.DuctFittings, "Duct Fittings"),
                (ScheduleNames.DuctAccessories, "Duct Accessories"),
                (ScheduleNames.FlexDucts, "Flex Ducts"),
            };

            // Output order follows the pairs array, not the order the schedules were created in.
            var results = new List<(string Title, string CsvText)>();

            foreach (var (scheduleBaseName, outTitle) in pairs)
            {
                // Find schedule by name (case-insensitive)
                var schedule = FindScheduleByName(doc, scheduleBaseName);
                // A missing schedule or a blank export drops only that block; the remaining
                // schedules are still exported.
                if (schedule == null)
                    continue;

                var csv = _csvExporter.ExportScheduleToCsv(schedule);

                // Skip empty exports
                if (string.IsNullOrWhiteSpace(csv))
                    continue;

                // Store a block with the friendly title and the CSV text.
                results.Add((outTitle, csv));
            }

            return results.ToArray();
        }

        private static Autodesk.Revit.DB.ViewSchedule? FindScheduleByName(Autodesk.Revit.DB.Document doc, string name)
        {
            try
            {
                // Returns the first case-insensitive name match, so duplicate names differing only
                // in case resolve to whichever the collector yields first; a collector error is
                // treated as not found.
                return new Autodesk.Revit.DB.FilteredElementCollector(doc)
                    .OfClass(typeof(Autodesk.Revit.DB.ViewSchedule))
                    .Cast<Autodesk.Revit.DB.ViewSchedule>()
                    .FirstOrDefault(vs => vs.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
