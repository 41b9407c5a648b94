using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces;

namespace BeldeRen.LandaZo.Revit.Addin.Adapter
{
    /// <summary>
    /// Combines multiple CSV blocks into one BOM CSV: a separator line naming the category,
    /// followed by header and data rows. Empty blocks and header-only blocks (all data cells blank) are skipped.
    /// </summary>
    public sealed class BomCsvAggregator : ICsvAggregator
    {
        public string? BuildAggregatedCsv((string title, string csv)[] blocks)
        {
            // Returns null, not an empty string, when there is nothing to write.
            if (blocks == null || blocks.Length == 0)
            {
                return null;
            }

            var output = new List<string>();

            foreach (var (categoryName, csvContent) in blocks)
            {
                if (string.IsNullOrWhiteSpace(csvContent))
                {
                    continue;
                }

                // Lines are split on CRLF only; the exporter has already normalised line endings.
                // A block needs a header plus at least one line to be kept.
                var lines = csvContent.TrimEnd().Split(new[] { "\r\n" }, StringSplitOptions.None).ToList();
                if (lines.Count < 2)
                {
                    continue;
                }

                // Skip blocks with no data rows (every data cell empty after trim); do not skip rows that only have a leading empty column.
                bool hasAnyDataValue = lines.Skip(1).Any(line => RowHasAnyNonEmptyValue(line));
                if (!hasAnyDataValue)
                {
                    continue;
                }

                var sb = new StringBuilder();
                // The block starts with a separator line that has the category name between two
                // runs of dashes.
                sb.AppendLine($"---------------------------{categoryName}----------------------------");
                // Trailing newlines are trimmed so the blocks are joined with exactly one CRLF
                // between them.
                sb.Append(string.Join("\r\n", lines).TrimEnd('\r', '\n'));
                output.Add(sb.ToString());
            }

            if (output.Count == 0)
            {
                return null;
            }

            // The output always ends with one final CRLF.
            return string.Join("\r\n", output) + "\r\n";
        }

        /// <summary>
        /// True if any comma-separated field on the line is non-empty after trim.
        /// </summary>
        private static bool RowHasAnyNonEmptyValue(string line)
        {
            if (string.IsNullOrWhiteSpace(line))
                return false;

            foreach (var field in ParseCsvLine(line))
            {
                var val = field?.Trim();
                if (string.IsNullOrEmpty(val))
                    continue;
                // Any non-empty field returns true below, so stripping quotes here does not change
                // the result.
                if (val.Length >= 2 && val[0] == '"' && val[^1] == '"')
                {
                    val = val.Substring(1, val.Length - 2).Replace("\"\"", "\"").Trim();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Parses a CSV line into fields, treating commas inside double-quoted strings as part of the value (e.g. "20,5").
        /// </summary>
        private static IEnumerable<string> ParseCsvLine(string line)
        {
            var sb = new StringBuilder();
            bool inQuotes = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (inQuotes)
                {
                    if (c == '"')
                    {
                        // A doubled quote inside a quoted value is an escaped quote: e.g. "a""b"
                        // gives a"b.
                        if (i + 1 < line.Length && line[i + 1] == '"')
                        {
                            sb.Append('"');
                            i++;
                        }
                        else
                        {
                            inQuotes = false;
                        }
                    }
                    else
                    {
                        sb.Append(c);
                    }
                }
                else if (c == ',')
                {
                    yield return sb.ToString();
                    sb.Clear();
                }
                else if (c == '"')
                {
                    inQuotes = true;
                }
                else
                {
                    sb.Append(c);
                }
            }
            // The last field is always yielded, so "a," gives two fields: "a" and "".
            yield return sb.ToString();
        }
    }
}
