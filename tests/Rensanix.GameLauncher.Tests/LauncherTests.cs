/*
 * Runs the launcher end to end. Each test serves a release, starts a launcher run against it,
 * waits for the primary button to show a given text and clicks it, then checks the window's texts
 * and the files left in the run folder. Moving a served zip aside makes its download a 404, so a
 * failure and a retry can both be seen in one run.
 */
using Xunit;

namespace Rensanix.GameLauncher.Tests;

public class LauncherTests
{
    [Fact]
    public void StartShowsTheStateOfTheInstalledClient()
    {
        using var release = new Release("1.1.0");
        // The installed client's version file is compared with the served game fileName: no client
        // gives Download Game, game-1.1.0.zip gives Play, and game-1.0.0.zip gives Update.
        using (var run = new LauncherRun(release.VersionsUrl))
        {
            LauncherRun.Until(() => run.Window.ButtonText == "Download Game", "Download Game");
            Assert.Equal("Legends of Renrinex Launcher (1.0.0.0)", run.Window.Title);
        }
        using (var run = new LauncherRun(release.VersionsUrl, "game-1.1.0.zip"))
        {
            LauncherRun.Until(() => run.Window.ButtonText == "Play", "Play");
            Assert.Equal("Version 1.1.0", run.Window.VersionText);
        }
        using (var run = new LauncherRun(release.VersionsUrl, "game-1.0.0.zip"))
        {
            LauncherRun.Until(() => run.Window.ButtonText == "Update", "Update");
        }
    }

    [Fact]
    public void DownloadGameInstallsTheClient()
    {
        using var release = new Release("1.1.0");
        using var run = new LauncherRun(release.VersionsUrl);
        // With the zip moved aside the server answers 404, so the first download must fail and
        // offer the button again.
        File.Move(Path.Combine(release.Folder, "game-1.1.0.zip"), Path.Combine(release.Folder, "away.zip"));
        run.Click("Download Game");
        LauncherRun.Until(() => run.Window.ButtonText == "Download Game", "Download Game again after a failed download");
        Assert.Contains(run.Window.DownloadTexts, text => text.StartsWith("Download failed: ") && text.Contains("404"));
        File.Move(Path.Combine(release.Folder, "away.zip"), Path.Combine(release.Folder, "game-1.1.0.zip"));
        run.Click("Download Game");
        LauncherRun.Until(() => run.Window.ButtonText == "Play", "Play");

        // After success, the progress bar stays shown and the version file holds the zip name. The
        // unpacked executable must match the test folder's copy, and the zip must be gone.
        Assert.True(run.Window.ProgressBarShown);
        Assert.Contains(run.Window.DownloadTexts, text => text.StartsWith("Downloaded ") && text.Contains(" MB, (100%)"));
        Assert.Equal("The install is complete!", run.Window.DownloadTexts.Last());
        Assert.Equal("game-1.1.0.zip", File.ReadAllText(run.Folder + "GameClientVersion.txt"));
        Assert.Equal(File.ReadAllBytes(run.Folder + "Legends Of Renrinex.exe"), File.ReadAllBytes(run.Folder + "GameClient/Legends Of Renrinex.exe"));
        Assert.False(File.Exists(run.Folder + "game-1.1.0.zip"));
    }

    [Fact]
    public void UpdateAppliesThePatch()
    {
        using var release = new Release("1.1.0", patchFrom: "1.0.0");
        using var run = new LauncherRun(release.VersionsUrl, "game-1.0.0.zip");
        run.Click("Update");
        LauncherRun.Until(() => run.Window.ButtonText == "Play", "Play");

        // The patch from 1.0.0 is used, and the version label must show the new version in the
        // same window.
        Assert.Contains("Patch applied successfully!", run.Window.DownloadTexts);
        Assert.Equal("game-1.1.0.zip", File.ReadAllText(run.Folder + "GameClientVersion.txt"));
        Assert.Equal(File.ReadAllBytes(run.Folder + "Legends Of Renrinex.exe"), File.ReadAllBytes(run.Folder + "GameClient/Legends Of Renrinex.exe"));
        Assert.False(File.Exists(run.Folder + "patch-1.0.0-to-1.1.0.zip"));
        Assert.Equal("Version 1.1.0", run.Window.VersionText);
    }

    [Fact]
    public void PlayStartsTheGameAndExits()
    {
        using var release = new Release("1.1.0");
        using var run = new LauncherRun(release.VersionsUrl, "game-1.1.0.zip");
        // The installed client is only text, so the test folder's game executable replaces it,
        // giving Play something that can run.
        File.Copy(run.Folder + "Legends Of Renrinex.exe", run.Folder + "GameClient/Legends Of Renrinex.exe", true);
        run.Click("Play");

        // The launcher's Main must return, and game-ran.txt must then show up in the run folder.
        Assert.True(run.Exited);
        LauncherRun.Until(() => File.Exists(run.Folder + "game-ran.txt"), "the game to run");
    }

    [Fact]
    public void LauncherUpdateIsDownloadedThenInstalled()
    {
        using var release = new Release("1.1.0", launcher: "1.0.1.0");
        using var run = new LauncherRun(release.VersionsUrl, "game-1.1.0.zip");
        File.Move(Path.Combine(release.Folder, "launcher-1.0.1.0.zip"), Path.Combine(release.Folder, "away.zip"));
        run.Click("Download Launcher Update");
        LauncherRun.Until(() => run.Window.ButtonText == "Download Launcher Update", "Download Launcher Update again after a failed download");
        File.Move(Path.Combine(release.Folder, "away.zip"), Path.Combine(release.Folder, "launcher-1.0.1.0.zip"));
        run.Click("Download Launcher Update");
        run.Click("Install Launcher Update");

        Assert.Equal(release.Bytes("launcher-1.0.1.0.zip"), File.ReadAllBytes(run.Folder + "Updates/launcher-1.0.1.0.zip"));
        LauncherRun.Until(() => File.Exists(run.Folder + "__update_launcher.bat"), "the update script");
        var script = File.ReadAllText(run.Folder + "__update_launcher.bat");
        // Group 1 is the source folder before \* and group 2 the target. The target must be the
        // run folder, and the source must hold the same launcher executable, since the served zip
        // was made from it.
        var copy = System.Text.RegularExpressions.Regex.Match(script, @"xcopy ""(.+)\\\*"" ""(.+)""");
        Assert.Equal(run.Folder, copy.Groups[2].Value);
        Assert.Equal(File.ReadAllBytes(run.Folder + "Rensanix.GameLauncher.exe"), File.ReadAllBytes(Path.Combine(copy.Groups[1].Value, "Rensanix.GameLauncher.exe")));
        Assert.Contains($"\"{run.Folder}Rensanix.GameLauncher.exe\"", script);
    }

    [Fact]
    public void WithoutTheServerTheLauncherStillOffersTheDownload()
    {
        using var release = new Release("1.1.0");
        var url = release.VersionsUrl;
        // The server is closed before the launcher starts, so the versions fetch fails.
        release.Dispose();
        using var run = new LauncherRun(url);
        LauncherRun.Until(() => run.Window.ButtonText == "Download Game", "Download Game");
    }

    [Fact]
    public void VersionsWithoutAVersionAreRefused()
    {
        using var release = new Release("1.1.0");
        // Empty game and launcher objects carry no version. With a client installed, Update is
        // still offered, and clicking it must end with this exact status text.
        File.WriteAllText(Path.Combine(release.Folder, "versions.json"), "{\"game\": {}, \"launcher\": {}}");
        using var run = new LauncherRun(release.VersionsUrl, "game-1.0.0.zip");
        run.Click("Update");
        LauncherRun.Until(() => run.Window.StatusText == "Download failed: Unable to fetch version information: Invalid version data received", "the refusal");
    }
}
