using Rensanix.GameLauncher.Configuration;
using Rensanix.GameLauncher.Services;
using System.Diagnostics;
using System.IO.Compression;

namespace Rensanix.GameLauncher;

/// <summary>
/// Entry point and update flow of the launcher. It picks the primary button state, with launcher
/// updates taking precedence over client updates. It also downloads and installs client builds and
/// replaces the launcher through a batch script.
/// </summary>
static class Program
{
    private static S3LauncherService? _s3Service;
    private static S3Configuration _s3Config = new S3Configuration();
    private static string? _downloadedClientFile;
    
    public static bool IsRunning { get; private set; } = true;
    public static string MainUrl { get; } = "http://app.example/";
    public static string DiscordUrl { get; } = "https://discord.gg/example";
    
    // Button state texts
    public const string NewLauncherAvailableText = "New launcher available, click here to download.";
    public const string RestartToInstallNewLauncherText = "Restart to install new launcher";
    public const string DownloadGameText = "Download Game";
    public const string PlayGameText = "Play";
    public const string UpdateGameText = "Update";
    public const string DownloadLauncherText = "Download Launcher Update";
    public const string InstallLauncherText = "Install Launcher Update";
    public const string DownloadingLauncherText = "Downloading Launcher...";
    public const string DownloadingGameText = "Downloading Game...";
    public const string DownloadCompletedText = "Download Completed!";
    public const string ConnectionLostText = "Connection lost. Download will resume when internet is restored...";

    public const string UpdatesFolder = ".\\Updates";
    public const string ClientFolder = ".\\GameClient";
    public const string ClientExeFile = "Legends Of Renrinex.exe";
    public const string GameClientVersionFile = "GameClientVersion.txt";
    public const string LauncherExeFile = "Rensanix.GameLauncher.exe";

    public static MainForm MainForm { get; private set; } = null!;
    public static FileVersionInfo? FileVersionInfo { get; private set; }
    public static bool IsDownloadingNewLauncher { get; set; }
    public static bool IsDownloadingNewClient { get; set; }
    public static string? GameClientVersion { get; set; } = null;

    private static readonly string UpdatesRelativeFolder = Path.Combine(AppContext.BaseDirectory, UpdatesFolder);
    private static readonly string ClientRelativeFolder = Path.Combine(AppContext.BaseDirectory, ClientFolder);

    // Updates the primary button to a given state and text
    public static void SetPrimaryButtonState(PrimaryButtonState state)
    {
        if (MainForm?.StartButton == null) return;
        
        // Ensure we're on the UI thread
        if (MainForm.InvokeRequired)
        {
            // BeginInvoke queues the change and returns at once, so worker threads don't wait for
            // the UI. The target re-checks for a missing button because the form may be gone by
            // the time it runs.
            MainForm.BeginInvoke(new Action(() => SetPrimaryButtonStateInternal(state)));
            return;
        }
        
        SetPrimaryButtonStateInternal(state);
    }

    private static void SetPrimaryButtonStateInternal(PrimaryButtonState state)
    {
        if (MainForm?.StartButton == null) return;
        
        switch (state)
        {
            case PrimaryButtonState.LauncherUpdateAvailable:
                MainForm.StartButton.Text = DownloadLauncherText;
                MainForm.StartButton.Enabled = true;
                MainForm.StartButton.Show();
                MainForm.ClickHereToDownloadLinkLabel.Hide();
                break;
            case PrimaryButtonState.LauncherReadyToInstall:
                MainForm.StartButton.Text = InstallLauncherText;
                MainForm.StartButton.Enabled = true;
                MainForm.StartButton.Show();
                MainForm.ClickHereToDownloadLinkLabel.Hide();
                break;
            case PrimaryButtonState.LauncherDownloading:
                MainForm.StartButton.Text = DownloadingLauncherText;
                MainForm.StartButton.Enabled = false;
                MainForm.StartButton.Show();
                MainForm.ClickHereToDownloadLinkLabel.Hide();
                break;
            // Game states leave ClickHereToDownloadLinkLabel as it was.
            case PrimaryButtonState.GameDownloadNeeded:
                MainForm.StartButton.Text = DownloadGameText;
                MainForm.StartButton.Enabled = true;
                MainForm.StartButton.Show();
                break;
            case PrimaryButtonState.GameUpdateNeeded:
                MainForm.StartButton.Text = UpdateGameText;
                MainForm.StartButton.Enabled = true;
                MainForm.StartButton.Show();
                break;
            case PrimaryButtonState.GameReadyToPlay:
                MainForm.StartButton.Text = PlayGameText;
                MainForm.StartButton.Enabled = true;
                MainForm.StartButton.Show();
                break;
            case PrimaryButtonState.GameDownloading:
                MainForm.StartButton.Text = DownloadingGameText;
                MainForm.StartButton.Enabled = false;
                MainForm.StartButton.Show();
                break;
        }
    }

    private static bool HasPendingLauncherUpdate()
    {
        // Any .zip counts, whatever version its name carries.
        if (!Directory.Exists(UpdatesRelativeFolder)) return false;
        return Directory.GetFiles(UpdatesRelativeFolder, "*.zip").Any();
    }

    [STAThread]
    static void Main()
    {
        // To customize application configuration such as set high DPI settings or default font,
        // see https://aka.ms/applicationconfiguration.
        ApplicationConfiguration.Initialize();
        MainForm = new MainForm();
        
        // Runs synchronously up to the first await of the update check, so the controls are hidden
        // and the check is started before Application.Run shows the form.
        Initialize();
        Application.ApplicationExit += (_, _) =>
        {
            // Set once on exit and never back to true.
            IsRunning = false;
        };
        Application.Run(MainForm);
    }

    private static void Initialize()
    {
        // AppContext.BaseDirectory ends with a directory separator, so plain concatenation forms
        // the path.
        FileVersionInfo = FileVersionInfo.GetVersionInfo(AppContext.BaseDirectory + LauncherExeFile);
        string version = FileVersionInfo.FileVersion ?? "0.0.0";
        
        MainForm.Text = "Legends of Renrinex Launcher (" + version + ")";
        MainForm.VersionLabel.Hide();
        MainForm.StatusLabel.Hide();
        MainForm.ClickHereToDownloadLinkLabel.Hide();
        MainForm.ProgressBar.Hide();
        MainForm.DownloadStatusLabel.Hide();
        MainForm.StartButton.Hide();
        MainForm.StartButton.Text = "...";

        // Initialize S3 service with default configuration
        _s3Service = new S3LauncherService(_s3Config);
        
        // Start checking for updates - launcher updates have priority
        CheckUpdatesOnStartup();
    }

    private static async Task CheckUpdatesWithPriorityAsync()
    {
        // First, check for launcher updates (highest priority)
        var launcherUpdateState = await CheckLauncherUpdateStateAsync();
        
        // A launcher state skips the client check entirely, so client status is not looked at
        // until the launcher is current.
        if (launcherUpdateState.HasValue)
        {
            // Launcher update or pending update found - set button state immediately
            SetPrimaryButtonState(launcherUpdateState.Value);
            return;
        }
        
        // No launcher updates, check client updates
        var clientState = await CheckClientUpdateStateAsync();
        SetPrimaryButtonState(clientState);
    }

    /// <summary>
    /// This is async void, so every exception must be caught here; one escaping would surface on
    /// the UI synchronization context rather than reach any caller.
    /// </summary>
    private static async void CheckUpdatesOnStartup()
    {
        try
        {
            await CheckUpdatesWithPriorityAsync();
        }
        catch (Exception)
        {
            // Report the failure in the status text
            MainForm?.SetStatusText("Failed to connect to update servers");
        }
    }

    private static async Task<PrimaryButtonState?> CheckLauncherUpdateStateAsync()
    {
        if (MainForm == null || _s3Service == null) return null;
        
        try
        {
            // First check if S3 has a newer version available
            var hasUpdate = await _s3Service.HasLauncherUpdateAsync(FileVersionInfo?.FileVersion ?? "0.0.0");
            
            // Always check S3 for the latest version info
            VersionInfo latestVersion = await _s3Service.GetLatestLauncherVersionAsync();
            
            // Ensure updates directory exists
            if (!Directory.Exists(UpdatesRelativeFolder))
            {
                Directory.CreateDirectory(UpdatesRelativeFolder);
            }
            
            // Check if we have the specific update file already downloaded
            var allFiles = Directory.GetFiles(UpdatesRelativeFolder).ToList();
            // This is a substring match on the file name: any file in Updates whose name contains
            // the latest version string counts as already downloaded.
            var expectedUpdateFile = allFiles.FirstOrDefault(f => 
                Path.GetFileNameWithoutExtension(f).Contains(latestVersion.Version));
            
            // Priority logic: 
            // 1. If update available on S3 but no local file for that version → Show "Download Launcher Update"
            // 2. If update available on S3 and the local file for that version exists → Show "Install Launcher Update"
            
            if (expectedUpdateFile == null && hasUpdate)
            {
                // Update available on S3 but no local file
                return PrimaryButtonState.LauncherUpdateAvailable;
            }
            else if (expectedUpdateFile != null && hasUpdate)
            {
                // We have an update file and S3 confirms an update is available
                return PrimaryButtonState.LauncherReadyToInstall;
            }
            
            // No launcher updates needed
            return null;
        }
        catch (Exception)
        {
            // If we can't check S3, don't block client updates
            return null;
        }
    }

    private static async Task<PrimaryButtonState> CheckClientUpdateStateAsync()
    {
        if (MainForm == null || _s3Service == null) 
            return PrimaryButtonState.GameDownloadNeeded;
            
        try
        {
            if (!Directory.Exists(ClientRelativeFolder))
            {
                Directory.CreateDirectory(ClientRelativeFolder);
            }
            
            // First check if the game client executable exists at all
            var existingClientFile = Directory.GetFiles(ClientRelativeFolder).ToList()
                .Find(x => x.Contains(ClientExeFile));
                
            if (existingClientFile == null)
            {
                return PrimaryButtonState.GameDownloadNeeded;
            }
            
            // Read current version to determine if update is needed
            ReadGameClientVersion();
            
            // Check if client update is needed by comparing actual versions
            // Default to 0.0.0.0 only if we can't read a version at all
            string currentVersionForComparison = "0.0.0.0";
            // GameClientVersion holds the downloaded zip name, e.g. "client-1.4.2.zip" gives
            // "1.4.2". A name without a usable dash gives "", and the comparison falls back to
            // 0.0.0.0.
            if (GameClientVersion != null && !string.IsNullOrEmpty(GameClientVersion))
            {
                // GameClientVersion contains the S3 filename, we need to extract version from it
                var extractedVersion = ExtractVersionFromFilename(GameClientVersion);
                currentVersionForComparison = !string.IsNullOrEmpty(extractedVersion) ? extractedVersion : "0.0.0.0";
            }
            
            var hasClientUpdate = await _s3Service.HasGameClientUpdateAsync(currentVersionForComparison);
            
            if (hasClientUpdate)
            {
                return PrimaryButtonState.GameUpdateNeeded;
            }
            
            // Client is up to date and ready to play
            return PrimaryButtonState.GameReadyToPlay;
        }
        catch (Exception)
        {
            // If we can't check S3, assume client needs download/update to be safe
            return PrimaryButtonState.GameDownloadNeeded;
        }
    }

    private static void ReadGameClientVersion()
    {
        // GameClientVersionFile is a bare relative name, so it is read and written relative to the
        // process's current directory, not AppContext.BaseDirectory like the Updates and
        // GameClient folders.
        if (!File.Exists(GameClientVersionFile)) return;
        
        GameClientVersion = File.ReadAllText(GameClientVersionFile);
        if (MainForm != null)
        {
            // Extract version more robustly - find the last dash and take everything after
            int lastDashIndex = GameClientVersion.LastIndexOf("-", StringComparison.Ordinal) + 1;
            string versionString = GameClientVersion[lastDashIndex..].Replace(".zip", string.Empty);
            
            MainForm.VersionLabel.Show();
            MainForm.VersionLabel.Text = "Version " + versionString;
        }
    }

    public static void StartGame()
    {
        var filename = Directory.GetFiles(ClientRelativeFolder).ToList()
            .Find(x => x.Contains(ClientExeFile));

        // This is null when no file in GameClient contains the executable name; nothing starts and
        // the launcher stays open.
        if (filename is null) return;
        
        Process.Start(filename);
        Application.Exit();
    }

    public static async Task<string?> DownloadNewestLauncher()
    {
        if (_s3Service == null) return null;
        
        try
        {
            // Get the latest version info from S3
            var latestVersion = await _s3Service.GetLatestLauncherVersionAsync();
            
            string localPath = Path.Combine(UpdatesRelativeFolder, latestVersion.FileName);
            
            IsDownloadingNewLauncher = true;
            SetPrimaryButtonState(PrimaryButtonState.LauncherDownloading);
            MainForm?.StatusLabel.Show();

            var downloadProgress = new Progress<DownloadProgress>(p =>
            {
                // The button switches to ready-to-install as soon as 100 percent is reported,
                // before result.Success is known. The failure paths below put it back to
                // LauncherUpdateAvailable.
                if (p.PercentComplete >= 100)
                {
                    MainForm.StatusLabel.Hide();
                    SetPrimaryButtonState(PrimaryButtonState.LauncherReadyToInstall);
                    IsDownloadingNewLauncher = false;
                }
                else
                {
                    var percentage = (int)p.PercentComplete;
                    var statusText = !string.IsNullOrEmpty(p.StatusMessage) ? p.StatusMessage : $"Downloading {percentage}%";
                    MainForm?.SetStatusText(statusText);
                }
            });

            var result = await _s3Service.DownloadFileAsync(latestVersion.DownloadUrl, localPath, downloadProgress);
            
            if (result.Success)
            {
                return localPath;
            }
            
            SetPrimaryButtonState(PrimaryButtonState.LauncherUpdateAvailable);
            IsDownloadingNewLauncher = false;
            return null;
        }
        catch (Exception)
        {
            SetPrimaryButtonState(PrimaryButtonState.LauncherUpdateAvailable);
            IsDownloadingNewLauncher = false;
            return null;
        }
    }

    public static async Task DownloadNewestClient()
    {
        if (MainForm == null || _s3Service == null) return;
        
        try
        {
            // Get the latest version info from S3 (get current info to ensure fresh patch detection)
            var latestVersion = await _s3Service.GetLatestGameClientVersionAsync();
            
            // Determine if we should use patching
            if (CanUsePatchUpdate(latestVersion))
            {
                await DownloadAndApplyPatch(latestVersion);
            }
            else
            {
                await DownloadFullClient(latestVersion);
            }
        }
        catch (Exception ex)
        {
            MainForm?.SetStatusText($"Download failed: {ex.Message}");
            IsDownloadingNewClient = false;
        }
    }

    private static bool CanUsePatchUpdate(VersionInfo latestVersion)
    {
        // Check if patching is possible
        if (!latestVersion.PatchingEnabled || string.IsNullOrEmpty(latestVersion.PatchUrl))
            return false;
            
        // Check if we have a previous version to patch from
        if (string.IsNullOrEmpty(GameClientVersion) || string.IsNullOrEmpty(latestVersion.PatchFromVersion))
            return false;
            
        // Extract current version from GameClientVersion filename to compare accurately
        var currentVersionFromFilename = ExtractVersionFromFilename(GameClientVersion);
        
        // Check if the current version matches the expected source version for this patch
        return currentVersionFromFilename == latestVersion.PatchFromVersion;
    }
    
    private static string ExtractVersionFromFilename(string filename)
    {
        try
        {
            var nameWithoutExtension = Path.GetFileNameWithoutExtension(filename);
            var lastDashIndex = nameWithoutExtension.LastIndexOf('-');
            // Requires a dash that is not the last character; "client-.zip" and "client.zip" both
            // give "".
            if (lastDashIndex >= 0 && lastDashIndex < nameWithoutExtension.Length - 1)
            {
                return nameWithoutExtension.Substring(lastDashIndex + 1);
            }
        }
        catch (Exception)
        {
            // Ignore parsing errors
        }
        return "";
    }

    private static async Task DownloadAndApplyPatch(VersionInfo latestVersion)
    {
        if (MainForm == null || _s3Service == null) return;
        
        // For example, PatchFromVersion "1.3.0" and Version "1.4.0" give
        // "patch-1.3.0-to-1.4.0.zip" in the base directory.
        string patchFileName = $"patch-{latestVersion.PatchFromVersion}-to-{latestVersion.Version}.zip";
        string patchPath = Path.Combine(AppContext.BaseDirectory, patchFileName);

        IsDownloadingNewClient = true;
        SetPrimaryButtonState(PrimaryButtonState.GameDownloading);
        
        // Show progress bar and status for patch download
        MainForm.ProgressBar.Show();
        MainForm.ProgressBar.Value = 0;
        MainForm.DownloadStatusLabel.Show();

        // Track when download completes to propagate UI updates
        bool downloadCompleted = false;
        // A missing PatchSize becomes 0, which selects the shorter status text without a total.
        var patchSizeBytes = latestVersion.PatchSize ?? 0L;
        
        var downloadProgress = new Progress<DownloadProgress>(p =>
        {
            // Track completion but don't write version file yet - we need to apply the patch first
            if (p.PercentComplete >= 100 && !downloadCompleted)
            {
                downloadCompleted = true;
            }
            
            var percentage = (int)p.PercentComplete;
            var statusText = !string.IsNullOrEmpty(p.StatusMessage) ? p.StatusMessage : 
                (patchSizeBytes > 0 ? $"Patch: {p.BytesDownloaded * 0.000000953674f:##.0}/{patchSizeBytes * 0.000000953674f:##.0} MB ({percentage}%)" :
                $"Patch: {p.BytesDownloaded * 0.000000953674f:##.0} MB ({percentage}%)");
            
            // The cast truncates, so 99.9 percent shows as 99.
            MainForm.ProgressBar.Value = percentage;
            MainForm.DownloadStatusLabel.Text = statusText;
        });

        // PatchUrl is non-empty here because DownloadNewestClient only calls this after
        // CanUsePatchUpdate returned true.
        var result = await _s3Service.DownloadFileAsync(latestVersion.PatchUrl!, patchPath, downloadProgress);
        
        if (result.Success)
        {
            // Wait for UI to catch up to 100% completion
            while (!downloadCompleted)
            {
                await Task.Delay(100);
            }
            
            MainForm.DownloadStatusLabel.Text = "Applying patch...";
            await ApplyPatchAsync(patchPath, latestVersion);
            MainForm.DownloadStatusLabel.Text = "Patch applied successfully!";
        }
        else
        {
            // Patch download failed, fall back to full client download
            MainForm.DownloadStatusLabel.Text = "Patch failed, downloading full version...";
            await DownloadFullClient(latestVersion);
            return; // Skip setting flag to false since DownloadFullClient will handle it
        }

        IsDownloadingNewClient = false;
    }

    private static async Task ApplyPatchAsync(string patchPath, VersionInfo latestVersion)
    {
        try
        {
            if (!File.Exists(patchPath))
            {
                throw new Exception($"Patch file not found: {patchPath}");
            }

            // Extract the patch to the client directory
            await ZipFile.ExtractToDirectoryAsync(patchPath, ClientRelativeFolder, true);

            // Update version file
            File.WriteAllText(GameClientVersionFile, latestVersion.FileName);

            // Clean up patch file
            File.Delete(patchPath);

            if (MainForm != null)
            {
                SetPrimaryButtonState(PrimaryButtonState.GameReadyToPlay);
                ReadGameClientVersion();
            }
        }
        catch (Exception ex)
        {
            // Only the message is carried over. DownloadNewestClient catches this, shows it, and
            // clears IsDownloadingNewClient, which DownloadAndApplyPatch leaves set when it
            // throws.
            throw new Exception($"Failed to apply patch: {ex.Message}");
        }
    }

    private static async Task DownloadFullClient(VersionInfo latestVersion)
    {
        if (MainForm == null || _s3Service == null) return;
        
        // The full client zip goes to the base directory, not Updates, which is where
        // InstallNewClientAsync looks for it.
        string localPath = Path.Combine(AppContext.BaseDirectory, latestVersion.FileName);

        IsDownloadingNewClient = true;
        SetPrimaryButtonState(PrimaryButtonState.GameDownloading);
        
        // Show progress bar and status for full client download
        MainForm.ProgressBar.Show();
        MainForm.ProgressBar.Value = 0;
        MainForm.DownloadStatusLabel.Show();

        // Track when download completes to trigger installation check at exactly 100%
        bool downloadCompleted = false;
        
        var downloadProgress = new Progress<DownloadProgress>(p =>
        {
            // Trigger installation check exactly when we reach 100%
            if (p.PercentComplete >= 100 && !downloadCompleted)
            {
                // Remember the downloaded file; InstallNewClientAsync writes the version file once it is installed
                _downloadedClientFile = latestVersion.FileName;
                downloadCompleted = true;
            }
            
            var percentage = (int)p.PercentComplete;
            var statusText = !string.IsNullOrEmpty(p.StatusMessage) ? p.StatusMessage : 
                $"Downloaded {p.BytesDownloaded * 0.000000953674f:##.0}/{p.TotalBytes * 0.000000953674f:##.0} MB, ({percentage}%)";
            
            MainForm.ProgressBar.Value = percentage;
            MainForm.DownloadStatusLabel.Text = statusText;
        });

        var result = await _s3Service.DownloadFileAsync(latestVersion.DownloadUrl, localPath, downloadProgress);
        
        if (result.Success)
        {
            // Wait for the UI to catch up to 100% before showing completion message
            while (!downloadCompleted)
            {
                await Task.Delay(100);
            }
            
            MainForm.DownloadStatusLabel.Text = DownloadCompletedText;
        }
        else
        {
            MainForm.DownloadStatusLabel.Text = $"Download failed: {result.ErrorMessage}";
            // Re-evaluates the client state so the button is enabled again with download or update
            // instead of staying on the disabled downloading text.
            SetPrimaryButtonState(await CheckClientUpdateStateAsync());
        }

        IsDownloadingNewClient = false;
    }

    public static async Task InstallNewClientAsync()
    {
        if (MainForm == null) return;
        
        try
        {
            if (_downloadedClientFile == null) return;
            var newClientFile = Path.Combine(AppContext.BaseDirectory, _downloadedClientFile);
            
            if (!File.Exists(newClientFile)) return;
                
            MainForm.DownloadStatusLabel.Text = "Installing...";
            
            // Clean up old client files
            Directory.Delete(ClientRelativeFolder, true);
            
            // Install new client - ZIP already contains GameClient/ structure
            await Task.Run(() =>
            {
                ZipFile.ExtractToDirectory(newClientFile, ClientRelativeFolder + @"/");
            });
            
            // Written only after extraction succeeds. It holds the zip file name rather than a
            // bare version, and readers extract the version from it.
            File.WriteAllText(GameClientVersionFile, _downloadedClientFile);
            File.Delete(newClientFile);
            
            MainForm.DownloadStatusLabel.Text = "The install is complete!";
            SetPrimaryButtonState(PrimaryButtonState.GameReadyToPlay);
            ReadGameClientVersion();
        }
        catch (Exception ex)
        {
            MainForm.DownloadStatusLabel.Text = $"Installation failed: {ex.Message}";
        }
    }

    /// <summary>
    /// This is async void like CheckUpdatesOnStartup, so all failures are caught and reported in
    /// the status text.
    /// </summary>
    public static async void InstallLauncherUpdateAndRestart()
    {
        try
        {
            var files = Directory.GetFiles(UpdatesRelativeFolder, "*.zip");
            if (!files.Any()) return;

            // Find the newest versioned "launcher-<version>.zip" update file
            string? updateFile = GetLatestLauncherUpdateFile();
            if (updateFile == null) return;

            string currentVersion = FileVersionInfo?.FileVersion ?? "0.0.0";

            string latestVersion;
            try
            {
                // S3's latest version wins; only when S3 cannot be reached is the version taken
                // from the local file name.
                latestVersion = (await _s3Service!.GetLatestLauncherVersionAsync()).Version;
            }
            catch (Exception)
            {
                latestVersion = ExtractVersionFromUpdateFileName(updateFile);
            }

            // Only install when S3 (or, when it can't be reached, the update file) offers a newer version
            if (new Version(latestVersion) <= new Version(currentVersion)) return;

            bool isArchiveValid = true;
            try
            {
                using var archive = ZipFile.OpenRead(updateFile);
                // An archive that opens but has no entries is treated like an unreadable one and
                // replaced by a fresh download.
                if (archive.Entries.Count == 0)
                {
                    throw new InvalidDataException("Zip file is empty");
                }
            }
            catch (Exception)
            {
                isArchiveValid = false;
            }

            if (!isArchiveValid)
            {
                // If the update file is unusable, re-download from S3
                File.Delete(updateFile);
                // DownloadNewestLauncher saves under the S3 file name in Updates and returns that
                // path, or null on any failure.
                updateFile = await DownloadNewestLauncher();
                if (updateFile == null)
                {
                    throw new Exception("Failed to re-download launcher update");
                }
            }

            // Extract update to temporary location
            string tempUpdateDir = Path.Combine(Path.GetTempPath(), "LauncherUpdate_" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(tempUpdateDir);
            
            ZipFile.ExtractToDirectory(updateFile, tempUpdateDir);

            // Create update/restart batch script - copy over current directory, preserving client files
            string updateScript = Path.Combine(AppContext.BaseDirectory, "__update_launcher.bat");
            string currentExePath = Path.Combine(AppContext.BaseDirectory, LauncherExeFile);
            
            // Copy the updated launcher over the existing one, preserving other files
            string scriptContent = $@"
@echo off
echo Waiting for launcher to close...
timeout /t 3 /nobreak >nul

echo Copying updated files...
xcopy ""{tempUpdateDir}\*"" ""{AppContext.BaseDirectory}"" /E /Y /I /Q
if errorlevel 1 (
    echo Error copying files
    pause
    exit /b 1
)

echo Cleaning up...
rmdir ""{tempUpdateDir}"" /S /Q
del ""{updateFile}""

echo Starting updated launcher...
cd /d ""{AppContext.BaseDirectory}""
""{currentExePath}""
if errorlevel 1 (
    echo Error starting launcher
    pause
)

del ""%~f0""
";
            
            // The script sleeps three seconds so this process has exited and released the launcher
            // files. Then xcopy copies the extracted update over the base directory (/E
            // subfolders, /Y no prompt, /I target is a folder, /Q quiet). Files not in the update,
            // such as GameClient, are left as they are, and the final del "%~f0" removes the
            // script itself.
            File.WriteAllText(updateScript, scriptContent);

            // Start the update script
            Process.Start(new ProcessStartInfo
            {
                FileName = updateScript,
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true
            });

            // Give the batch script a moment to start, then exit
            await Task.Delay(500);
            // The half-second delay only lets the script start; the script's own three-second wait
            // covers the time this process needs to exit.
            Application.Exit();
        }
        catch (Exception ex)
        {
            MainForm?.SetStatusText($"Update failed: {ex.Message}");
        }
    }

    private static string? GetLatestLauncherUpdateFile()
    {
        try
        {
            var files = Directory.GetFiles(UpdatesRelativeFolder, "*.zip");
            if (!files.Any()) return null;
            
            // Find the highest version number
            var filesWithVersions = new List<(string filePath, Version version)>();
            
            foreach (var file in files)
            {
                var version = ExtractVersionFromUpdateFileName(file);
                if (Version.TryParse(version, out var parsedVersion))
                {
                    filesWithVersions.Add((file, parsedVersion));
                }
            }
            
            // When no file name parses as a Version, FirstOrDefault yields a default tuple whose
            // filePath is null, so the method returns null just as it does for an empty folder.
            return filesWithVersions
                .OrderByDescending(x => x.version)
                .FirstOrDefault().filePath;
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static string ExtractVersionFromUpdateFileName(string filePath)
    {
        try
        {
            var fileName = Path.GetFileNameWithoutExtension(filePath);
            // Expected format: launcher-1.2.6.0
            var parts = fileName.Split('-');
            if (parts.Length >= 2)
            {
                return parts[1];
            }
            return "0.0.0";
        }
        catch (Exception)
        {
            return "0.0.0";
        }
    }
}

enum PrimaryButtonState
{
    LauncherUpdateAvailable,
    LauncherReadyToInstall,
    LauncherDownloading,
    GameDownloadNeeded,
    GameUpdateNeeded,
    GameReadyToPlay,
    GameDownloading
}
