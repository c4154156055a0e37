/*
 * Runs the download service against a local HTTP server that serves a release folder. It checks
 * how a local file that is partial, complete or longer than the served one is handled, and how a
 * missing file and a closed server end once their retry limits are spent. Progress reports are
 * collected so their status texts can be compared.
 */
using Rensanix.GameLauncher.Configuration;
using Rensanix.GameLauncher.Services;
using Xunit;

namespace Rensanix.GameLauncher.Tests;

public class DownloadTests
{
    /// <summary>
    /// Two ordinary retries and three network retries give the counts the second test expects, and
    /// the 10 ms delays keep the retries from slowing the tests.
    /// </summary>
    private readonly S3LauncherService Service = new(new S3Configuration
    {
        MaxRetryAttempts = 2,
        MaxNetworkRetryAttempts = 3,
        RetryDelay = TimeSpan.FromMilliseconds(10),
        MaxRetryDelay = TimeSpan.FromMilliseconds(10)
    });

    /// <summary>
    /// Keeps every progress report in the order it arrived, so a test can count them and compare
    /// their status texts.
    /// </summary>
    private sealed class Reports : List<DownloadProgress>, IProgress<DownloadProgress>
    {
        public void Report(DownloadProgress value) => Add(value);
    }

    [Fact]
    public async Task ALocalFileIsResumedKeptOrReplaced()
    {
        using var release = new Release("1.1.0");
        var url = release.Server.Url + "game-1.1.0.zip";
        var served = release.Bytes("game-1.1.0.zip");
        var local = Path.Combine(release.Folder, "local.zip");

        // With the first 1000 served bytes on disk, the download must ask for bytes=1000- and end
        // with a file equal to the served one.
        File.WriteAllBytes(local, served.Take(1000).ToArray());
        Assert.True((await Service.DownloadFileAsync(url, local)).Success);
        Assert.Equal("bytes=1000-", release.Server.LastRange);
        Assert.Equal(served, File.ReadAllBytes(local));

        // A second service, made after the first has sent its requests
        var reports = new Reports();
        Assert.True((await new S3LauncherService(new S3Configuration()).DownloadFileAsync(url, local, reports)).Success);
        Assert.Equal("Download already complete", Assert.Single(reports).StatusMessage);

        // A local file 10 bytes longer than the served one must be fetched whole: no Range header
        // is sent, and the result equals the served bytes.
        File.WriteAllBytes(local, served.Concat(new byte[10]).ToArray());
        Assert.True((await Service.DownloadFileAsync(url, local)).Success);
        Assert.Null(release.Server.LastRange);
        Assert.Equal(served, File.ReadAllBytes(local));
    }

    [Fact]
    public async Task AMissingFileOrALostServerGivesUpAfterItsRetries()
    {
        using var release = new Release("1.1.0");
        var local = Path.Combine(release.Folder, "local.zip");

        var reports = new Reports();
        var result = await Service.DownloadFileAsync(release.Server.Url + "missing.zip", local, reports);
        Assert.False(result.Success);
        Assert.Contains("404", result.ErrorMessage);
        Assert.Equal(new[] { "Download error. Retrying... (Retry 1/2)", "Download error. Retrying... (Retry 2/2)" },
            reports.Select(r => r.StatusMessage));

        // Once the listener is closed the Url can still be read, but connections fail, so all
        // three network retries are spent.
        release.Server.Dispose();
        reports.Clear();
        Assert.False((await Service.DownloadFileAsync(release.Server.Url + "game-1.1.0.zip", local, reports)).Success);
        Assert.Equal(3, reports.Count);
        Assert.All(reports, r => Assert.StartsWith("Connection lost. Download will resume when internet is restored...", r.StatusMessage));
    }
}
