/*
 * Sets up whole-launcher test runs. Release fills a temporary folder with zips made from the test
 * folder's executables and a versions.json, and serves it on a free loopback port. LauncherRun
 * copies the test folder, points its configuration at that versions.json and runs the launcher's
 * entry point in a new AppDomain, where LauncherWindow reads and clicks its form. Parallel tests
 * are turned off because LauncherRun changes the process-wide current folder.
 */
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.RegularExpressions;
using Rensanix.GameLauncher.Stubs;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Rensanix.GameLauncher.Tests;

// Starts the real launcher exe through its own Main, as a double-click does: in a fresh copy of its
// folder, which is also the current folder, and in a fresh AppDomain, so that its entry assembly,
// .exe.config, base folder and static state are its own. Its VersionsUrl points at the given address.
sealed class LauncherRun : IDisposable
{
    /// <summary>
    /// Ends in a separator, so tests append file names straight to it, and the update test compares
    /// it as is with the script's target folder.
    /// </summary>
    public readonly string Folder = Path.Combine(Path.GetTempPath(), "launcher-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
    public readonly LauncherWindow Window;
    private readonly AppDomain _domain;
    private readonly Thread _thread;
    private readonly string _previousFolder = Environment.CurrentDirectory;

    // installedClient: the GameClientVersion.txt of an installed client, or null for none
    public LauncherRun(string versionsUrl, string? installedClient = null)
    {
        Directory.CreateDirectory(Folder);
        foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
        {
            File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)));
        }
        var config = Path.Combine(Folder, "Rensanix.GameLauncher.exe.config");
        // Each <value> element whose text ends in versions.json is replaced by the given address;
        // the [^<]* keeps a match inside one element.
        File.WriteAllText(config, Regex.Replace(File.ReadAllText(config), "<value>[^<]*versions.json</value>", $"<value>{versionsUrl}</value>"));
        if (installedClient != null)
        {
            // The installed client is a small text file, and its version file holds a served zip
            // name such as game-1.0.0.zip, which the launcher compares with the served fileName.
            Directory.CreateDirectory(Path.Combine(Folder, "GameClient"));
            File.WriteAllText(Path.Combine(Folder, "GameClient", Program.ClientExeFile), "installed client");
            File.WriteAllText(Path.Combine(Folder, Program.GameClientVersionFile), installedClient);
        }

        // Set before the launcher starts and restored in Dispose; PlayStartsTheGameAndExits looks
        // for game-ran.txt in this folder.
        Environment.CurrentDirectory = Folder;
        _domain = AppDomain.CreateDomain(Folder, null, new AppDomainSetup { ApplicationBase = Folder, ConfigurationFile = config });
        // LauncherWindow derives from MarshalByRefObject, so this returns a proxy. Each call then
        // runs inside the new domain, where Program.MainForm is the launcher's own form.
        Window = (LauncherWindow)_domain.CreateInstanceAndUnwrap(typeof(LauncherWindow).Assembly.FullName, typeof(LauncherWindow).FullName);
        _thread = new Thread(() => _domain.ExecuteAssemblyByName(typeof(Program).Assembly.GetName()));
        // Windows Forms needs a single-threaded apartment on its UI thread.
        _thread.SetApartmentState(ApartmentState.STA);
        _thread.Start();
    }

    /// <summary>
    /// True only if the launcher's Main returns within 30 seconds, and each read waits again.
    /// </summary>
    public bool Exited => _thread.Join(TimeSpan.FromSeconds(30));

    public static void Until(Func<bool> condition, string what)
    {
        var end = DateTime.Now.AddSeconds(30);
        while (!condition())
        {
            if (DateTime.Now > end) throw new TimeoutException("Waited in vain for " + what);
            Thread.Sleep(100);
        }
    }

    // Waits for the primary button to read the text, then clicks it
    public void Click(string buttonText)
    {
        Until(() => Window.ButtonText == buttonText, buttonText);
        Window.Click();
    }

    public void Dispose()
    {
        // Application.Exit is asked for only while Main still runs. An IOException on deleting the
        // folder is swallowed, which leaves the folder behind.
        if (_thread.IsAlive) Window.Exit();
        _thread.Join(TimeSpan.FromSeconds(10));
        Environment.CurrentDirectory = _previousFolder;
        try { Directory.Delete(Folder, true); } catch (IOException) { }
    }
}

// Reads and clicks the launcher's window from inside the launcher's AppDomain, on its UI thread
public sealed class LauncherWindow : MarshalByRefObject
{
    /// <summary>
    /// Filled only on the UI thread. The first OnUi call that finds the form records the label's
    /// current text and subscribes to later changes, so texts shown before that call are not seen.
    /// </summary>
    private readonly List<string> _downloadTexts = new();

    private T OnUi<T>(Func<MainForm, T> action)
    {
        var form = Program.MainForm;
        // Until the form exists and has a handle, every read gives its type's default: null text,
        // false, or an empty DownloadTexts.
        if (form == null || !form.IsHandleCreated) return default!;
        return (T)form.Invoke(new Func<T>(() =>
        {
            if (_downloadTexts.Count == 0)
            {
                _downloadTexts.Add(form.DownloadStatusLabel.Text);
                form.DownloadStatusLabel.TextChanged += (_, _) => _downloadTexts.Add(form.DownloadStatusLabel.Text);
            }
            return action(form);
        }));
    }

    public string? Title => OnUi(form => form.Text);
    /// <summary>
    /// Null while the button is hidden or disabled, so waiting for a text also waits for the button
    /// to be clickable.
    /// </summary>
    public string? ButtonText => OnUi(form => form.StartButton.Visible && form.StartButton.Enabled ? form.StartButton.Text : null);
    public string? VersionText => OnUi(form => form.VersionLabel.Visible ? form.VersionLabel.Text : null);
    public string? StatusText => OnUi(form => form.StatusLabel.Text);
    public bool ProgressBarShown => OnUi(form => form.ProgressBar.Visible);

    // Every text the download status label has shown
    public string[] DownloadTexts => OnUi(form => _downloadTexts.ToArray()) ?? new string[0];

    public void Click() => OnUi(form => { form.StartButton.PerformClick(); return 0; });
    public void Exit() => OnUi(form => { Application.Exit(); return 0; });
}

// A release as the download server serves it, made from the stand-in game and served by the stand-in server
sealed class Release : IDisposable
{
    public readonly string Folder = Path.Combine(Path.GetTempPath(), "release-" + Guid.NewGuid().ToString("N"));
    public readonly CdnServer Server;

    public string VersionsUrl => Server.Url + "versions.json";

    public Release(string game, string launcher = "1.0.0.0", string? patchFrom = null)
    {
        Directory.CreateDirectory(Folder);
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Server = new CdnServer(Folder, port);

        // With patchFrom 1.0.0 and game 1.1.0 this is patch-1.0.0-to-1.1.0.zip. With no patchFrom
        // the name becomes patch--to-1.1.0.zip, which is still written as patchUrl but never
        // created, and patchingEnabled is false.
        var patch = $"patch-{patchFrom}-to-{game}.zip";
        Zip($"game-{game}.zip", Program.ClientExeFile);
        Zip($"launcher-{launcher}.zip", Program.LauncherExeFile);
        // The full download and the patch hold the same executable, so either way the installed
        // client should equal the one in the test folder.
        if (patchFrom != null) Zip(patch, Program.ClientExeFile);
        File.WriteAllText(Path.Combine(Folder, "versions.json"), JsonSerializer.Serialize(new
        {
            game = new
            {
                version = game, fileName = $"game-{game}.zip", downloadUrl = Server.Url + $"game-{game}.zip",
                patchUrl = Server.Url + patch, patchFromVersion = patchFrom, patchSize = 1L, patchingEnabled = patchFrom != null
            },
            launcher = new { version = launcher, fileName = $"launcher-{launcher}.zip", downloadUrl = Server.Url + $"launcher-{launcher}.zip" }
        }));
    }

    private void Zip(string name, string file)
    {
        using var zip = ZipFile.Open(Path.Combine(Folder, name), ZipArchiveMode.Create);
        zip.CreateEntryFromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), file);
    }

    public byte[] Bytes(string name) => File.ReadAllBytes(Path.Combine(Folder, name));

    public void Dispose()
    {
        Server.Dispose();
        try { Directory.Delete(Folder, true); } catch (IOException) { }
    }
}
