using System;
using System.IO;
using System.Text;
using Autodesk.Revit.DB;
using BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces;
using BeldeRen.LandaZo.Revit.Addin.Core.Helpers;

namespace BeldeRen.LandaZo.Revit.Addin.Adapter
{
    /// <summary>
    /// Revit-specific implementation of IBomCsvExporter.
    /// Exports a Revit ViewSchedule to CSV content without touching disk for the final user file
    /// (temporary files are created and removed immediately).
    /// </summary>
    public sealed class RevitBomCsvExporter : IBomCsvExporter
    {
        /// <summary>
        /// Exports the given schedule to CSV and returns the file content as a string.
        /// Uses Revit native export to guarantee formatting and blank handling parity with Revit UI.
        /// </summary>
        public string? ExportScheduleToCsv(object schedule)
        {
            // Defensive cast
            if (schedule is not ViewSchedule viewSchedule)
            {
                return null;
            }

            string? tempFilePath = null;
            string? tempFolder = null;

            try
            {
                // All exports share one fixed temp folder, so schedules whose names sanitise to
                // the same file name overwrite each other's temp file.
                tempFolder = Path.Combine(Path.GetTempPath(), "belderen_bom");
                Directory.CreateDirectory(tempFolder);

                string sanitizedName = FileNameHelper.SanitizeFileName(viewSchedule.Name) + ".csv";
                tempFilePath = Path.Combine(tempFolder, sanitizedName);

                // Require comma field delimiter and double quotes, include headers.
                var options = new ViewScheduleExportOptions
                {
                    ColumnHeaders = ExportColumnHeaders.OneRow,
                    FieldDelimiter = ",",
                    TextQualifier = ExportTextQualifier.DoubleQuote,
                    Title = false // Exclude schedule title row to output only header + data
                };

                // Ensure no stale file
                if (File.Exists(tempFilePath))
                {
                    // A file left over from an earlier run is removed so a failed Export cannot be
                    // mistaken for fresh output.
                    File.Delete(tempFilePath);
                }

                viewSchedule.Export(tempFolder, sanitizedName, options);

                // Read file content as UTF8 string
                string content = File.ReadAllText(tempFilePath, Encoding.UTF8);
                
                // Remove BOM if present
                if (!string.IsNullOrEmpty(content) && content[0] == '\ufeff')
                {
                    // The BOM is removed so the text can be joined with other blocks without a
                    // stray U+FEFF in the middle.
                    content = content.Substring(1);
                }

                // Normalize newlines to CRLF (Revit usually outputs CRLF already, but this enforces it)
                content = content.Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", "\r\n");

                // Cleanup temp file
                try { File.Delete(tempFilePath); } catch { }

                return content;
            }
            catch
            {
                // Any IO or Revit error gives null; the temp file may be left behind in that case.
                return null; // Allow caller to fallback
            }
        }
    }
}
