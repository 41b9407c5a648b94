using System;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;

namespace BeldeRen.LandaZo.Revit.Addin.Core.Utils
{
    /// <summary>
    /// Safe ZIP archive extractor that prevents path traversal (Zip Slip) vulnerabilities.
    /// Validates all extraction paths to ensure they remain within the target directory.
    /// </summary>
    public static class ZipArchiveSafeExtractor
    {
        /// <summary>
        /// Shared by the output FileStream buffer and the copy buffer.
        /// </summary>
        private const int BufferSize = 81920; // 80 KB buffer for better I/O performance

        /// <summary>
        /// Safely extracts a ZIP archive to the specified directory.
        /// Protects against path traversal attacks by validating all destination paths.
        /// </summary>
        /// <param name="zipPath">Path to the ZIP archive file</param>
        /// <param name="extractPath">Target directory for extraction</param>
        /// <param name="ct">Cancellation token for operation cancellation</param>
        /// <returns>True if extraction succeeded, false otherwise</returns>
        public static async Task<bool> ExtractAsync(
            string zipPath,
            string extractPath,
            CancellationToken ct = default)
        {
            try
            {
                // Every failure, including these argument checks and cancellation, is swallowed by
                // the outer catch and reported as false, never thrown.
                if (string.IsNullOrWhiteSpace(zipPath) || !File.Exists(zipPath))
                {
                    throw new FileNotFoundException($"ZIP file not found: {zipPath}");
                }

                if (string.IsNullOrWhiteSpace(extractPath))
                {
                    throw new ArgumentException("Extract path cannot be null or empty", nameof(extractPath));
                }

                // Ensure extraction directory exists
                Directory.CreateDirectory(extractPath);
                // Trailing separators are trimmed and one is appended, so the prefix test needs a
                // whole folder name; a sibling like "out2" does not pass for "out".
                string extractRootFull = Path.GetFullPath(extractPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                string extractRootSeparator = extractRootFull + Path.DirectorySeparatorChar;

                using (var fs = new FileStream(zipPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var archive = new ZipArchive(fs, ZipArchiveMode.Read, leaveOpen: false))
                {
                    // Extraction is not rolled back: if a later entry fails, files already written
                    // stay on disk.
                    foreach (var entry in archive.Entries)
                    {
                        ct.ThrowIfCancellationRequested();

                        // Directory entries (zero-length entries ending with /)
                        if (string.IsNullOrEmpty(entry.Name))
                        {
                            string directoryPath = Path.GetFullPath(Path.Combine(extractRootSeparator, entry.FullName));

                            // Security check: Validate directory path
                            if (!directoryPath.StartsWith(extractRootSeparator, StringComparison.OrdinalIgnoreCase))
                            {
                                throw new InvalidOperationException($"ZIP entry resolves outside target directory: {entry.FullName}");
                            }

                            Directory.CreateDirectory(directoryPath);
                            continue;
                        }

                        // Calculate destination path and validate it
                        string destinationPath = Path.GetFullPath(Path.Combine(extractRootSeparator, entry.FullName));

                        // CRITICAL SECURITY CHECK: 
                        // Ensure the full resolved path starts with the extraction root directory
                        // This prevents Zip Slip attacks where entry.FullName contains "..\"
                        if (!destinationPath.StartsWith(extractRootSeparator, StringComparison.OrdinalIgnoreCase))
                        {
                            throw new InvalidOperationException($"ZIP entry resolves outside target directory: {entry.FullName}");
                        }

                        // Ensure parent directory exists
                        string destinationDirectory = Path.GetDirectoryName(destinationPath);
                        // Entries may omit their folder entries, so each file's parent folder is
                        // created here.
                        if (!string.IsNullOrEmpty(destinationDirectory))
                        {
                            Directory.CreateDirectory(destinationDirectory);
                        }

                        // Extract file with optimized buffer and proper disposal
                        using (var entryStream = entry.Open())
                        using (var outStream = new FileStream(destinationPath, FileMode.Create, FileAccess.Write, FileShare.None, bufferSize: BufferSize, useAsync: true))
                        {
                            await CopyStreamWithCancellationAsync(
                                entryStream,
                                outStream,
                                BufferSize,
                                ct);
                        }

                        // Preserve file timestamps (optional but useful for version tracking)
                        try
                        {
                            // Timestamp failures are ignored on purpose so they never turn a good
                            // extraction into false.
                            if (entry.LastWriteTime != default(DateTimeOffset))
                            {
                                File.SetLastWriteTimeUtc(destinationPath, entry.LastWriteTime.UtcDateTime);
                            }
                        }
                        catch
                        {
                            // Ignore timestamp preservation failures - non-critical operation
                        }
                    }
                }

                return true;
            }
            catch
            {
                // Extraction failed
                return false;
            }
        }

        /// <summary>
        /// Copies stream to destination with cancellation token support.
        /// Process buffer in chunks to allow mid-stream cancellation checks.
        /// </summary>
        private static async Task CopyStreamWithCancellationAsync(
            Stream source,
            Stream destination,
            int bufferSize,
            CancellationToken ct)
        {
            byte[] buffer = new byte[bufferSize];
            int bytesRead;

            while ((bytesRead = await source.ReadAsync(buffer, 0, buffer.Length, ct)) > 0)
            {
                // Checked again after each read so cancellation takes effect between chunks even
                // if the stream ignores the token.
                ct.ThrowIfCancellationRequested();
                await destination.WriteAsync(buffer, 0, bytesRead, ct);
            }
        }
    }
}
