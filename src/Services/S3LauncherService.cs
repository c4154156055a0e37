/*
 * Downloads a file to a local path, resuming partial files and retrying failures, and passes
 * version and update queries straight through to GameVersions. Each attempt in DownloadFileAsync
 * first calls ValidateExistingFileAsync, which compares the local length with the server's HEAD
 * Content-Length. From that result it skips the download, deletes the file, or sends a ranged GET,
 * then streams the body into the file while reporting progress. On an exception it classifies the
 * error as network-related or not, picks a retry limit and delay, reports a status message and
 * starts the whole attempt again. Both the HEAD and GET requests share one HttpClient, which
 * Dispose releases.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Threading;
using Rensanix.GameLauncher.Configuration;

namespace Rensanix.GameLauncher.Services
{
    public class S3LauncherService : IDisposable
    {
        // One HttpClient per service, reused for all its requests: its timeout can only be set before the first
        private readonly HttpClient _httpClient = new HttpClient();

        /// <summary>
        /// Supplies the HTTP timeout, the progress reporting interval, both retry limits, the fixed
        /// retry delay and the cap on network backoff.
        /// </summary>
        private readonly S3Configuration _config;
        private bool _disposed = false;

        public S3LauncherService(S3Configuration config)
        {
            _config = config;
            // With ResponseHeadersRead below, this timeout limits only the wait for response
            // headers. Reads of the body are bounded separately by the per-read token.
            _httpClient.Timeout = config.HttpTimeout;
        }

        /// <summary>
        /// These four methods add nothing of their own. They share GameVersions' five-minute cache
        /// and its rule that a failed update check returns true.
        /// </summary>
        public async Task<bool> HasLauncherUpdateAsync(string currentVersion)
        {
            return await GameVersions.NeedsLauncherUpdateAsync(currentVersion);
        }

        public async Task<bool> HasGameClientUpdateAsync(string currentVersion)
        {
            return await GameVersions.NeedsGameUpdateAsync(currentVersion);
        }

        public async Task<VersionInfo> GetLatestLauncherVersionAsync()
        {
            return await VersionInfo.ForLauncherAsync();
        }

        public async Task<VersionInfo> GetLatestGameClientVersionAsync()
        {
            return await VersionInfo.ForGameAsync();
        }

        /// <summary>
        /// Failures inside the loop are returned as a DownloadResult, not thrown. Every retry
        /// reruns validation, so a fresh HEAD and the current file length decide where the next
        /// attempt starts.
        /// </summary>
        public async Task<DownloadResult> DownloadFileAsync(string url, string localPath, IProgress<DownloadProgress>? progress = null)
        {
            // Simple retry with resume using HTTP Range requests + file validation
            for (int retryCount = 0; ; retryCount++) // Infinite retry loop
            {
                try
                {
                    // Ensure directory exists
                    var directory = Path.GetDirectoryName(localPath);
                    // A bare file name yields an empty directory, in which case nothing is created
                    // and the file goes to the working directory.
                    if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }

                    // Validate existing file before any download attempt
                    var validation = await ValidateExistingFileAsync(url, localPath);
                    // IsComplete holds only when the local length equals the server's
                    // Content-Length. In that case no GET is made and progress jumps straight to
                    // 100.
                    if (validation.IsComplete)
                    {
                        progress?.Report(new DownloadProgress
                        {
                            BytesDownloaded = validation.LocalBytes,
                            TotalBytes = validation.LocalBytes,
                            PercentComplete = 100,
                            StatusMessage = "Download already complete"
                        });
                        
                        return new DownloadResult { Success = true };
                    }
                    
                    // Handle corrupted files
                    if (validation.State == ValidationState.FileOversized)
                    {
                        // Setting LocalBytes to 0 makes resumeFrom 0, so the GET below has no
                        // Range header and FileMode.Create rewrites the file. Example: 1200 local
                        // bytes against 1000 on the server.
                        File.Delete(localPath);  // Remove corrupted file
                        validation.LocalBytes = 0;
                    }
                    
                    // Download only what's needed
                    long resumeFrom = validation.NeedsDownload ? 
                        validation.LocalBytes : 0;
                    // Example: a FilePartial result with 300 of 1000 bytes gives resumeFrom 300
                    // and totalSize 1000. ServerUnknownSize and ValidationFailed carry
                    // ExpectedBytes 0 but keep the local length, so they still resume from it,
                    // with totalSize 0.
                    long totalSize = validation.ExpectedBytes > 0 ? 
                        validation.ExpectedBytes : 0;

                    // Create HTTP request
                    using var request = new HttpRequestMessage(HttpMethod.Get, url);
                    
                    // Add Range header for resume (after validation confirms it's safe)
                    if (resumeFrom > 0)
                    {
                        // Open-ended range from the byte after the last one on disk, e.g. 300
                        // requests bytes 300 to the end.
                        request.Headers.Range = new System.Net.Http.Headers.RangeHeaderValue(resumeFrom, null);
                    }

                    // Returning at the headers lets the body be streamed to disk in chunks instead
                    // of being buffered whole in memory.
                    using var response = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);
                    
                    // Accept both 200 OK (fresh download) and 206 PartialContent (resume)
                    if (response.StatusCode != System.Net.HttpStatusCode.OK && 
                        response.StatusCode != System.Net.HttpStatusCode.PartialContent)
                    {
                        // Throws HttpRequestException without an inner exception, which the catch
                        // normally counts as a non-network error under MaxRetryAttempts.
                        response.EnsureSuccessStatusCode(); // Will throw with proper error details
                    }

                    // The server sent the whole file, so write it from the start
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        // A zero resumeFrom selects FileMode.Create, which truncates the partial
                        // bytes so the full body is not appended after them.
                        resumeFrom = 0;
                    }
                
                    // Get total size for progress reporting
                    var contentLength = response.Content.Headers.ContentLength ?? 0;
                    // The size from validation wins. Otherwise, for a 206 with 300 bytes on disk
                    // and Content-Length 700, the total is 1000. If both are unknown the total
                    // equals resumeFrom, and when that is 0 the percentage stays 0.
                    long totalBytes = totalSize > 0 ? totalSize : resumeFrom + contentLength;
                    // Counting starts at the bytes already on disk, so progress on a resumed
                    // download continues rather than restarting at zero.
                    long bytesDownloaded = resumeFrom;

                    using var stream = await response.Content.ReadAsStreamAsync();
                    // Append adds the ranged body after the existing bytes. Create starts a new or
                    // truncated file.
                    using var fileStream = new FileStream(localPath, 
                        resumeFrom > 0 ? FileMode.Append : FileMode.Create, 
                        FileAccess.Write);

                    var buffer = new byte[8192]; // Efficient 8KB buffer
                    int bytesRead;
                    // Starting at the current time means the first periodic report comes only
                    // after one full interval has passed.
                    var lastProgressUpdate = DateTime.Now;
                    // Abort a read that stalls for 10 seconds
                    using var readTimeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));

                    // A stalled read ends in an OperationCanceledException, which the catch treats
                    // as a network error.
                    while ((bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length, readTimeout.Token)) > 0)
                    {
                        await fileStream.WriteAsync(buffer, 0, bytesRead);
                        bytesDownloaded += bytesRead;

                        // Update progress periodically
                        if (progress != null && 
                            DateTime.Now - lastProgressUpdate > TimeSpan.FromMilliseconds(_config.ProgressReportingIntervalMs))
                        {
                            // Example: 250 of 1000 bytes gives 25.0.
                            var percentComplete = totalBytes > 0 ? (double)bytesDownloaded / totalBytes * 100 : 0;
                            progress.Report(new DownloadProgress
                            {
                                BytesDownloaded = bytesDownloaded,
                                TotalBytes = totalBytes,
                                PercentComplete = percentComplete
                            });
                            lastProgressUpdate = DateTime.Now;
                        }

                        // Restarting the countdown after every chunk makes the 10 seconds a limit
                        // per read, not for the whole download.
                        readTimeout.CancelAfter(TimeSpan.FromSeconds(10));
                    }

                    // Final progress update
                    progress?.Report(new DownloadProgress
                    {
                        BytesDownloaded = bytesDownloaded,
                        TotalBytes = totalBytes,
                        PercentComplete = 100
                    });

                    // End of stream ends the attempt. The using declarations close and flush the
                    // file when the method returns.
                    return new DownloadResult { Success = true };
                }
                catch (Exception ex)
                {
                    // Check if this is a network-related error
                    // A status the server answered with (no inner cause) is not a network error
                    bool isNetworkError = ex is HttpRequestException { InnerException: not null } ||
                                        ex is TaskCanceledException ||
                                        ex is OperationCanceledException ||
                                        ex is System.Net.Sockets.SocketException ||
                                        ex.Message.Contains("network") ||
                                        ex.Message.Contains("timeout") ||
                                        ex.Message.Contains("connection") ||
                                        ex.Message.Contains("Name or service not known") ||
                                        ex.Message.Contains("No such host is known") ||
                                        ex.Message.Contains("canceled");

                    // Also check if network is actually down
                    bool actuallyNetworkDown = !IsNetworkAvailable();

                    // Use the network retry limit for network issues, the general limit otherwise
                    int maxRetryAttempts = (isNetworkError || actuallyNetworkDown) ? 
                        _config.MaxNetworkRetryAttempts : 
                        _config.MaxRetryAttempts;

                    // Any HttpClient timeout or read cancellation, an inner cause on
                    // HttpRequestException, or a case-sensitive message match counts as a network
                    // error. A failing interface check routes any error to MaxNetworkRetryAttempts
                    // as well. The limit is chosen anew on each failure, so mixed errors are each
                    // measured against their own limit.
                    if (retryCount < maxRetryAttempts)
                    {
                        // Report network down status
                        var statusMessage = (isNetworkError || actuallyNetworkDown)
                            ? $"Connection lost. Download will resume when internet is restored... (Attempt {retryCount + 1})"
                            : $"Download error. Retrying... (Retry {retryCount + 1}/{_config.MaxRetryAttempts})";

                        // Reads the file length so the status shows the bytes kept for resuming.
                        // If reading the length fails, it stays 0.
                        long currentBytes = 0;
                        try
                        {
                            if (File.Exists(localPath))
                                currentBytes = new FileInfo(localPath).Length;
                        }
                        catch { }

                        // This status report carries 0 for total and percent. Only BytesDownloaded
                        // and StatusMessage describe the current state.
                        progress?.Report(new DownloadProgress
                        {
                            BytesDownloaded = currentBytes,
                            TotalBytes = 0,
                            PercentComplete = 0,
                            StatusMessage = statusMessage
                        });

                        // Use intelligent retry delay for network issues
                        var delay = (isNetworkError || actuallyNetworkDown) 
                            ? CalculateNetworkRetryDelay(retryCount + 1)
                            : _config.RetryDelay;
                        
                        // Network errors back off via CalculateNetworkRetryDelay, starting at 3
                        // seconds for the first retry. Other errors wait the fixed RetryDelay.
                        await Task.Delay(delay);
                        // With a limit of 3, failures at retryCount 0, 1 and 2 retry and the next
                        // failure returns, so there are at most limit plus one attempts.
                        continue; // Resume from where we left off
                    }
                    else
                    {
                        // Fail after exhausting retries
                        return new DownloadResult { Success = false, ErrorMessage = ex.Message ?? "Unknown error" };
                    }
                }
            }
        }
        
        /// <summary>
        /// Maps the local file and the server's HEAD response to a ValidationState. Network and
        /// HTTP problems become ValidationFailed instead of exceptions, so the GET that follows
        /// raises the error that drives retries.
        /// </summary>
        private async Task<FileValidationResult> ValidateExistingFileAsync(string url, string localPath)
        {
            // If no local file exists, definitely need to download from 0
            if (!File.Exists(localPath))
            {
                return new FileValidationResult
                {
                    IsComplete = false,
                    NeedsDownload = true,
                    LocalBytes = 0,
                    ExpectedBytes = 0,
                    State = ValidationState.FileNotExists
                };
            }
            
            // The length is taken before the HEAD request and is what any resume uses.
            var fileInfo = new FileInfo(localPath);
            long localBytes = fileInfo.Length;
            
            try
            {
                // HEAD request to get server file size for validation
                using (var headRequest = new HttpRequestMessage(HttpMethod.Head, url))
                using (var headResponse = await _httpClient.SendAsync(headRequest))
                {
                    // A rejected HEAD still keeps the local length, so the caller resumes from it
                    // anyway.
                    if (!headResponse.IsSuccessStatusCode)
                        return new FileValidationResult
                        {
                            IsComplete = false,
                            NeedsDownload = true,
                            LocalBytes = localBytes,
                            ExpectedBytes = 0,
                            State = ValidationState.ValidationFailed
                        };
                    
                    // A missing or zero Content-Length gives no size to compare against, so
                    // completeness cannot be detected in this case.
                    var serverBytes = headResponse.Content.Headers.ContentLength;
                    if (serverBytes == null || serverBytes <= 0)
                        return new FileValidationResult
                        {
                            IsComplete = false,
                            NeedsDownload = true,
                            LocalBytes = localBytes,
                            ExpectedBytes = 0,
                            State = ValidationState.ServerUnknownSize
                        };
                    
                    // Example with 1000 bytes on the server: 1000 local bytes is FileComplete,
                    // 1200 is FileOversized, and 400 is FilePartial.
                    if (localBytes >= serverBytes.Value)
                    {
                        // File is same size or larger - check if complete
                        if (localBytes == serverBytes.Value)
                        {
                            // File is complete and safe to run
                            return new FileValidationResult
                            {
                                IsComplete = true,
                                NeedsDownload = false,
                                LocalBytes = localBytes,
                                ExpectedBytes = serverBytes.Value,
                                State = ValidationState.FileComplete
                            };
                        }
                        // Local file is larger than expected - corrupted
                        return new FileValidationResult
                        {
                            IsComplete = false,
                            NeedsDownload = true,
                            LocalBytes = localBytes,
                            ExpectedBytes = serverBytes.Value,
                            State = ValidationState.FileOversized
                        };
                    }
                    
                    // File is partial - safe to resume
                    return new FileValidationResult
                    {
                        IsComplete = false,
                        NeedsDownload = true,
                        LocalBytes = localBytes,
                        ExpectedBytes = serverBytes.Value,
                        State = ValidationState.FilePartial
                    };
                }
            }
            catch (Exception)
            {
                // If validation fails, be conservative
                return new FileValidationResult
                {
                    IsComplete = false,
                    NeedsDownload = true,
                    LocalBytes = localBytes,
                    ExpectedBytes = 0,
                    State = ValidationState.ValidationFailed
                };
            }
        }
        
        // NETWORK DETECTION AND RETRY HELPERS
        private static bool IsNetworkAvailable()
        {
            try
            {
                // Reports whether any network interface is up. An exception here counts as
                // offline, which selects the network retry limit.
                return System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
            }
            catch
            {
                return false;
            }
        }
        
        /// <summary>
        /// The caller passes retryCount + 1, giving 3, 4.5, 6.75 and 10.125 seconds for the first
        /// four retries, with every value capped at MaxRetryDelay.
        /// </summary>
        private TimeSpan CalculateNetworkRetryDelay(int retryCount)
        {
            // Exponential backoff: 2s multiplied by 1.5 per retry, capped at MaxRetryDelay
            // This gives quick reconnection for brief outages, less aggressive for longer ones
            return TimeSpan.FromSeconds(Math.Min(2 * Math.Pow(1.5, retryCount), _config.MaxRetryDelay.TotalSeconds));
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The HttpClient is released only when disposing is true. After that it cannot send
            // any request.
            if (disposing) _httpClient.Dispose();
            _disposed = true;
        }
    }

    /// <summary>
    /// PercentComplete runs from 0 to 100. A TotalBytes of 0 appears both when the size is unknown
    /// and in retry status reports.
    /// </summary>
    public class DownloadProgress
    {
        public long BytesDownloaded { get; set; }
        public long TotalBytes { get; set; }
        public double PercentComplete { get; set; }
        public string? StatusMessage { get; set; }
    }

    /// <summary>
    /// ErrorMessage is set only on failure and holds the message of the last exception.
    /// </summary>
    public class DownloadResult
    {
        public bool Success { get; set; }
        public string? ErrorMessage { get; set; }
    }
    
    /// <summary>
    /// NeedsDownload is true for every state except FileComplete. DownloadFileAsync may reset
    /// LocalBytes to 0 after deleting an oversized file.
    /// </summary>
    public class FileValidationResult
    {
        public bool IsComplete { get; set; }
        public bool NeedsDownload { get; set; }
        public long LocalBytes { get; set; }
        public long ExpectedBytes { get; set; }
        public ValidationState State { get; set; }
    }

    /// <summary>
    /// Produced only by ValidateExistingFileAsync. DownloadFileAsync branches on IsComplete and
    /// FileOversized and treats the other states alike.
    /// </summary>
    public enum ValidationState
    {
        FileNotExists,
        FileComplete,
        FilePartial,
        FileOversized,
        ServerUnknownSize,
        ValidationFailed
    }
}
