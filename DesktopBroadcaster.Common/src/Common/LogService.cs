/*
 * Manages the *.log files of the application and of CEF, each kept in a fixed data folder.
 * RotateCefLogs picks the path the CEF log should be written to: it reuses the newest file while
 * it is at most 1 MiB, and otherwise tries to delete the oldest files until four remain, leaving
 * room for a new file. ZipLogFiles reads every log from both folders into an in-memory zip and
 * returns its bytes. The two methods share no state beyond the constants and folder paths.
 */
using DesktopBroadcaster.Config;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using System.Reflection;
using Newtonsoft.Json;

namespace DesktopBroadcaster.Common
{
    public class LogService : ILogService
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private const string logPattern = "*.log";
        private const int maxCefLogs = 5;
        private const int maxLogFileSize = 1024 * 1024;

        public string RotateCefLogs()
        {
            // Default result is a new file named with the prefix and the UTC time in
            // yyyyMMdd-HHmmss form, where K appends Z for UTC; it is returned when rotation
            // happens, when no logs exist, or when listing fails.
            string newCefLogPath = Path.Combine(Constants.CefDataFolder, Constants.CefLogFilePrefix + "-" + DateTime.UtcNow.ToString("yyyyMMdd-HHmmssK") + ".log");
            try
            {
                DirectoryInfo directory = new DirectoryInfo(Constants.CefDataFolder);
                // Sorted oldest first by creation time, so the last entry counts as the current
                // log and the first entries are deleted first.
                List<FileInfo> logFiles = directory.GetFiles(logPattern).OrderBy(log => log.CreationTimeUtc).ToList();
                if (logFiles.Count > 0)
                {
                    FileInfo currentCefLog = logFiles[logFiles.Count - 1];
                    if (currentCefLog.Length > maxLogFileSize)
                    {
                        // Example: with 6 logs and the newest over the limit, entries 0 and 1 are
                        // removed, leaving 4 plus the new file.
                        while (logFiles.Count >= maxCefLogs)
                        {
                            FileInfo fileToDelete = logFiles[0];
                            try
                            {
                                fileToDelete.Delete();
                            }
                            catch (Exception ex)
                            {
                                Log.Warn("Unable to delete CEF log [" + fileToDelete.Name + "]", ex);
                            }
                            finally
                            {
                                // Removing the entry in finally, even when Delete fails, keeps the
                                // loop finite; a file that could not be deleted stays on disk.
                                logFiles.RemoveAt(0);
                            }
                        }
                    }
                    else
                    {
                        // A newest log at or under the size limit keeps being appended to instead
                        // of starting a new one.
                        newCefLogPath = currentCefLog.FullName;
                    }
                }
            }
            catch (Exception ex)
            {
                // On any failure the timestamped new path from the start is still returned.
                Log.Error("Unable to rotate CEF log files", ex);
            }
            return newCefLogPath;
        }

        public async Task<byte[]> ZipLogFiles(CancellationToken cancellationToken)
        {
            DirectoryInfo appDirectory = new DirectoryInfo(Constants.ApplicationDataFolder);
            FileInfo[] appLogs = appDirectory.GetFiles(logPattern);
            DirectoryInfo cefDirectory = new DirectoryInfo(Constants.CefDataFolder);
            FileInfo[] cefLogs = cefDirectory.GetFiles(logPattern);

            // App logs come first, then CEF logs; entries use the file name only, so a name found
            // in both folders yields two entries with that name.
            FileInfo[] allLogs = new FileInfo[appLogs.Length + cefLogs.Length];
            appLogs.CopyTo(allLogs, 0);
            cefLogs.CopyTo(allLogs, appLogs.Length);

            using (var stream = new MemoryStream())
            {
                // leaveOpen keeps the MemoryStream usable after the archive is disposed, and that
                // disposal is what writes the zip's central directory before the bytes are read.
                using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
                {
                    foreach (var file in allLogs)
                    {
                        var entry = zip.CreateEntry(file.Name, CompressionLevel.Optimal);
                        using (var entryStream = entry.Open())
                        using (var logReader = new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            // A cancelled token ends the copy with an exception rather than
                            // returning a partial zip.
                            await logReader.CopyToAsync(entryStream, 81920, cancellationToken).ConfigureAwait(false);
                        }
                    }
                }
                stream.Seek(0, SeekOrigin.Begin);
                return stream.ToArray();
            }
        }
    }
}
