/*
 * Checks the folder, file name and content, creates the folder if it is missing, then writes the
 * text to the sanitized name plus ".csv" and returns the full path. On any failure it returns an
 * empty string and puts a message in the out parameter. An existing file is never overwritten: the
 * fixed code "FILE_EXISTS" comes back instead, so callers compare against that exact string.
 */
using System;
using System.IO;
using System.Text;
using BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces;
using BeldeRen.LandaZo.Revit.Addin.Core.Helpers;

namespace BeldeRen.LandaZo.Revit.Addin.Adapter
{
    /// <summary>
    /// Writes CSV content to a file in the specified folder. UTF-8 with BOM, CRLF line ending.
    /// Returns FILE_EXISTS if file already exists (caller may rename and write instead).
    /// </summary>
    public sealed class CsvFileWriter : ICsvFileWriter
    {
        public string WriteCsv(string folder, string fileNameWithoutExtension, string csvContent, out string error)
        {
            // Success is an empty error together with a non-empty path.
            error = string.Empty;
            try
            {
                if (string.IsNullOrWhiteSpace(folder))
                {
                    error = "Output folder cannot be empty";
                    return string.Empty;
                }
                if (string.IsNullOrWhiteSpace(fileNameWithoutExtension))
                {
                    error = "File name cannot be empty";
                    return string.Empty;
                }
                if (string.IsNullOrWhiteSpace(csvContent))
                {
                    error = "CSV content cannot be empty";
                    return string.Empty;
                }

                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                string sanitizedFileName = FileNameHelper.SanitizeFileName(fileNameWithoutExtension) + ".csv";
                string fullPath = Path.Combine(folder, sanitizedFileName);

                // The check runs on the sanitized name, so two inputs that sanitize to the same
                // text collide here.
                if (File.Exists(fullPath))
                {
                    error = "FILE_EXISTS";
                    return string.Empty;
                }

                // Setting NewLine only affects WriteLine; Write emits csvContent unchanged, so
                // line endings are whatever the caller supplied. The encoding writes a UTF-8 byte
                // order mark.
                using (var writer = new StreamWriter(fullPath, false, new UTF8Encoding(true)))
                {
                    writer.NewLine = "\r\n";
                    writer.Write(csvContent);
                }

                return fullPath;
            }
            catch (Exception ex)
            {
                // Directory creation and write errors both end here, carrying the exception
                // message.
                error = $"Error writing CSV file: {ex.Message}";
                return string.Empty;
            }
        }
    }
}
