/*
 * Fetches a JSON document that describes the latest game and launcher builds, keeps it in memory
 * for five minutes, and answers questions about version, file name, download URL and whether an
 * update is needed. Every public accessor goes through GetVersionsAsync, so they all share one
 * cached VersionsResponse and the same fetch failures. The update checks parse both version
 * strings with System.Version and compare them numerically. VersionInfo copies one entry of that
 * response into a separate object for callers that want every field of the game or launcher entry.
 */
using System;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace Rensanix.GameLauncher.Services
{
    public static class GameVersions
    {
        /// <summary>
        /// Read once, when the class is first used, so a later change to the setting does not reach
        /// this field.
        /// </summary>
        private static readonly string VERSIONS_URL = Properties.Settings.Default.VersionsUrl;
        /// <summary>
        /// Set together with _lastFetch, and only after a fetched response passes validation, so a
        /// failed fetch leaves the previous value and time untouched.
        /// </summary>
        private static VersionsResponse? _cachedVersions;
        private static DateTime _lastFetch = DateTime.MinValue;
        private static readonly TimeSpan CacheTimeout = TimeSpan.FromMinutes(5);
        private static readonly HttpClient _httpClient = new HttpClient();
        private static readonly JsonSerializerOptions _jsonOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

        // Cache the versions response to avoid multiple requests
        public static async Task<VersionsResponse> GetVersionsAsync()
        {
            // Example: after a fetch at minute 0, a call at minute 4 reuses the cache and a call
            // at minute 5 or later fetches again. If that new fetch fails, the call throws even
            // though an older copy is still held.
            if (_cachedVersions != null && DateTime.Now - _lastFetch < CacheTimeout)
            {
                return _cachedVersions;
            }

            try
            {
                var response = await _httpClient.GetStringAsync(VERSIONS_URL);
                // Case-insensitive matching lets keys such as game or version fill Game and
                // Version. A body that is the JSON literal null yields null, which the next check
                // rejects.
                var versions = JsonSerializer.Deserialize<VersionsResponse>(response, _jsonOptions);
                
                // Only the two Version strings are required. Empty FileName or DownloadUrl values
                // pass.
                if (string.IsNullOrEmpty(versions?.Game?.Version) || string.IsNullOrEmpty(versions?.Launcher?.Version))
                {
                    throw new Exception("Invalid version data received");
                }

                _cachedVersions = versions;
                _lastFetch = DateTime.Now;
                return versions;
            }
            catch (Exception ex)
            {
                // HTTP errors, malformed JSON and the check above all reach callers as a plain
                // Exception whose message carries only the inner message.
                throw new Exception($"Unable to fetch version information: {ex.Message}");
            }
        }

        public static async Task<string> GetLatestGameVersionAsync()
        {
            var versions = await GetVersionsAsync();
            return versions.Game.Version;
        }

        public static async Task<string> GetLatestLauncherVersionAsync()
        {
            var versions = await GetVersionsAsync();
            return versions.Launcher.Version;
        }

        public static async Task<bool> NeedsGameUpdateAsync(string installedVersion)
        {
            try
            {
                var latestVersion = await GetLatestGameVersionAsync();
                // Version needs two to four numeric parts, so a bare single number or a tagged
                // string throws and falls into the catch. Parts are compared numerically one by
                // one: 1.10 is greater than 1.2, and 1.2.0 is greater than 1.2 because a missing
                // build part ranks lower.
                var latest = new Version(latestVersion);
                var installed = new Version(installedVersion);
                return latest > installed;
            }
            catch (Exception)
            {
                return true; // If we can't check the version, assume update is needed
            }
        }

        public static async Task<bool> NeedsLauncherUpdateAsync(string installedVersion)
        {
            try
            {
                var latestVersion = await GetLatestLauncherVersionAsync();
                var latest = new Version(latestVersion);
                var installed = new Version(installedVersion);
                return latest > installed;
            }
            catch (Exception)
            {
                return true; // If we can't check the version, assume update is needed
            }
        }

        /// <summary>
        /// These getters return whatever the JSON held, which may be empty, because only Version is
        /// validated.
        /// </summary>
        public static async Task<string> GetGameDownloadUrlAsync()
        {
            var versions = await GetVersionsAsync();
            return versions.Game.DownloadUrl;
        }

        public static async Task<string> GetLauncherDownloadUrlAsync()
        {
            var versions = await GetVersionsAsync();
            return versions.Launcher.DownloadUrl;
        }

        public static async Task<string> GetGameFileNameAsync()
        {
            var versions = await GetVersionsAsync();
            return versions.Game.FileName;
        }

        public static async Task<string> GetLauncherFileNameAsync()
        {
            var versions = await GetVersionsAsync();
            return versions.Launcher.FileName;
        }
    }

    /// <summary>
    /// Both entries start as empty objects. A document that omits one of them leaves it non-null
    /// with an empty Version, which GetVersionsAsync rejects.
    /// </summary>
    public class VersionsResponse
    {
        public VersionEntry Game { get; set; } = new();
        public VersionEntry Launcher { get; set; } = new();
    }

    public class VersionEntry
    {
        public string Version { get; set; } = string.Empty;
        public string FileName { get; set; } = string.Empty;
        public string DownloadUrl { get; set; } = string.Empty;
        /// <summary>
        /// The patch fields are optional. GameVersions never reads them; they are only carried
        /// through to VersionInfo.
        /// </summary>
        public string? PatchUrl { get; set; }
        public string? PatchFromVersion { get; set; }
        public long? PatchSize { get; set; }
        public bool PatchingEnabled { get; set; }
    }

    public class VersionInfo
    {
        public string Version { get; set; } = string.Empty;
        public string FileName { get; set; } = string.Empty;
        public string DownloadUrl { get; set; } = string.Empty;
        public string? PatchUrl { get; set; }
        public string? PatchFromVersion { get; set; }
        public long? PatchSize { get; set; }
        public bool PatchingEnabled { get; set; }

        /// <summary>
        /// Each call goes through the shared cache and builds a new object, so a later cache
        /// refresh does not alter a VersionInfo that was already returned.
        /// </summary>
        public static async Task<VersionInfo> ForGameAsync()
        {
            var versions = await GameVersions.GetVersionsAsync();
            return new VersionInfo
            {
                Version = versions.Game.Version,
                FileName = versions.Game.FileName,
                DownloadUrl = versions.Game.DownloadUrl,
                PatchUrl = versions.Game.PatchUrl,
                PatchFromVersion = versions.Game.PatchFromVersion,
                PatchSize = versions.Game.PatchSize,
                PatchingEnabled = versions.Game.PatchingEnabled
            };
        }

        public static async Task<VersionInfo> ForLauncherAsync()
        {
            var versions = await GameVersions.GetVersionsAsync();
            return new VersionInfo
            {
                Version = versions.Launcher.Version,
                FileName = versions.Launcher.FileName,
                DownloadUrl = versions.Launcher.DownloadUrl,
                PatchUrl = versions.Launcher.PatchUrl,
                PatchFromVersion = versions.Launcher.PatchFromVersion,
                PatchSize = versions.Launcher.PatchSize,
                PatchingEnabled = versions.Launcher.PatchingEnabled
            };
        }
    }
}
