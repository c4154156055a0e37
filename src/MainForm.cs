/*
 * Routes clicks on the link label, start button and picture box to static operations on Program,
 * choosing the action by comparing the control's current text with Program's text constants.
 * Downloads and installs run through async void wrappers, so the click handler returns while the
 * awaited Program tasks continue. SetStatusText may be called from any thread and re-posts itself
 * to the label's UI thread when needed.
 */
using Rensanix.GameLauncher.Properties;

namespace Rensanix.GameLauncher
{
    public partial class MainForm : Form
    {
        public MainForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The action depends only on the label's current text, and any text other than the two
        /// constants does nothing.
        /// </summary>
        private void ClickHereToDownload_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (sender is LinkLabel linkLabel)
            {
                if (linkLabel.Text == Program.NewLauncherAvailableText)
                {
                    DownloadNewestVersionAsync();
                }
                else if (linkLabel.Text == Program.RestartToInstallNewLauncherText)
                {
                    Program.InstallLauncherUpdateAndRestart();
                }
            }
        }

        private async void DownloadNewestVersionAsync()
        {
            await Program.DownloadNewestLauncher();
        }

        /// <summary>
        /// A null text, missing label or disposed label makes the call a no-op.
        /// </summary>
        public void SetStatusText(string text)
        {
            if (text == null)
                return;

            if (StatusLabel == null)
                return;

            if (StatusLabel.IsDisposed)
                return;

            // Off the UI thread, the same method is queued on the label's thread without waiting,
            // and any exception from queuing is swallowed, so that update is simply dropped.
            if (StatusLabel.InvokeRequired)
            {
                try
                {
                    StatusLabel.BeginInvoke((Action<string>)SetStatusText, text);
                }
                catch
                {
                    // ignored
                }

                return;
            }

            StatusLabel.Text = text;
        }

        private void StartButton_Click(object sender, EventArgs e)
        {
            if (sender is not Button button)
            {
                return;
            }

            // Dispatch matches the button text exactly, so code that relabels the button must use
            // one of these texts. Any other text only disables it.
            switch (button.Text)
            {
                case Program.DownloadLauncherText:
                    DownloadLauncherUpdateAsync();
                    break;
                case Program.InstallLauncherText:
                    Program.InstallLauncherUpdateAndRestart();
                    break;
                case Program.DownloadGameText:
                case Program.UpdateGameText:
                    DownloadLatestClientAsync();
                    break;
                case Program.PlayGameText:
                    Program.StartGame();
                    break;
            }
            // The button is disabled after every click, whichever case ran, so a second click
            // cannot repeat the action until other code re-enables it.
            button.Enabled = false;
        }

        private async void DownloadLauncherUpdateAsync()
        {
            await Program.DownloadNewestLauncher();
        }

        /// <summary>
        /// The install starts only after the download task has completed.
        /// </summary>
        private async void DownloadLatestClientAsync()
        {
            DownloadStatusLabel.Text = "Preparing...";
            DownloadStatusLabel.Show();

            await Program.DownloadNewestClient();
            await Program.InstallNewClientAsync();
        }

        private void MainPictureBox_Click(object sender, EventArgs e)
        {
            // UseShellExecute hands the URL to the system's default handler, and the returned
            // process is discarded.
            _ = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = Program.DiscordUrl,
                UseShellExecute = true
            });
        }

        private void TopPanel_Paint(object sender, PaintEventArgs e)
        {

        }
    }
}
