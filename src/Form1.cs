/*
 * Shows the site named by the "url_" app setting in a maximized WebView2 browser that fills the
 * form, and runs a confirm, backup and logout sequence against that site when the form closes. The
 * constructor creates the browser control and starts its setup without awaiting it. The setup
 * builds one environment that pop-up windows reuse, each in its own maximized form. Closing is
 * cancelled first; the handler then checks the session over HTTP, may download a backup to a file
 * the user picks, starts a logout request, detaches itself and closes again.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using System.Configuration;
using System.Drawing;
using Newtonsoft.Json;

namespace BradaRo
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Created once in the constructor and reused by every close attempt; it offers a .backup
        /// filter and asks before overwriting an existing file.
        /// </summary>
        private readonly SaveFileDialog _saveFileDialog;
        /// <summary>
        /// Assigned by InitializeWebViewAsync before NewWindowRequested is subscribed, so pop-ups
        /// always find it set.
        /// </summary>
        private CoreWebView2Environment sharedEnvironment;

        public Form1()
        {
            InitializeComponent();
            this.WindowState = FormWindowState.Maximized;
            // The browser control is created here rather than in the designer and docks to fill
            // the whole client area.
            webView = new WebView2
            {
                Dock = DockStyle.Fill,
            };
            this.Controls.Add(webView);
            // Initialize WebView2
            InitializeWebViewAsync();

            _saveFileDialog = new SaveFileDialog
            {
                Title = "حفظ نسخة احتياطية",

                Filter = "Backup Files (*.backup)|*.backup|All Files (*.*)|*.*",
                OverwritePrompt = true,
                CheckPathExists = true
            };
        }
        /// <summary>
        /// Async void because the constructor cannot await it, so the form can appear before
        /// navigation begins. A null browser folder makes WebView2 use the installed runtime, and
        /// the user data folder is a relative path.
        /// </summary>
        private async void InitializeWebViewAsync()
        {
            // Create the environment
            var options = new CoreWebView2EnvironmentOptions(
                additionalBrowserArguments: "--lang=en-US"
            );
            sharedEnvironment = await CoreWebView2Environment.CreateAsync(
                null, @"webview2_userdata_english", options);
            await webView.EnsureCoreWebView2Async(sharedEnvironment);

            string _web_url = ConfigurationManager.AppSettings["url_"];

            webView.CoreWebView2.Navigate(_web_url);
            // Subscribed after navigation starts; the shared environment already exists by then.
            webView.CoreWebView2.NewWindowRequested += CoreWebView2_NewWindowRequested;
        }
        /// <summary>
        /// Setting Handled stops WebView2 from opening its own window. Each request gets a new
        /// maximized form sized like the main one, and its browser uses the shared environment
        /// before loading the requested Uri.
        /// </summary>
        private async void CoreWebView2_NewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs e)
        {
            // Prevent default handling
            e.Handled = true;

            Form form2 = new Form
            {

                Width = this.Width,
                Height = this.Height,
                AutoScaleDimensions = new SizeF(6F, 13F),
                AutoScaleMode = AutoScaleMode.Font,
                ClientSize = new Size(800, 450),
                MaximizeBox = false,
                Name = "Form2",
                Text = "melvinia",
                WindowState = FormWindowState.Maximized
            };

            // Create and initialize controls
            form2.SuspendLayout();
            form2.ResumeLayout(false);

            // Create and configure WebView2
            var popupWebView = new WebView2
            {
                Dock = DockStyle.Fill
            };
            form2.Controls.Add(popupWebView);
            form2.Show();
            // Ensure WebView2 is initialized
            await popupWebView.EnsureCoreWebView2Async(sharedEnvironment);

            // Navigate to URL
            popupWebView.CoreWebView2.Navigate(e.Uri);
        }
        private void Form1_Load(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Sets the browser's bounds to the panel's client area, then switches Dock to None and
        /// back to Fill so docking is applied again, and finally asks the panel to lay out.
        /// </summary>
        void FixBounds()
        {
            // Assign child's bounds to the parent's client rectangle
            webView.Bounds = hostPanel.ClientRectangle;
            // Make the child dock after re‑assigning the bounds
            webView.Dock = DockStyle.None;
            webView.Dock = DockStyle.Fill;
            // Let the parent adjust to the child changes
            hostPanel.PerformLayout();
        }

        /// <summary>
        /// The handler is async void, so cancellation has to be decided before the first await;
        /// every later close goes through unsubscribing and calling Close again.
        /// </summary>
        private async void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            e.Cancel = true;
            DialogResult result = MessageBox.Show("هل تريد الخروج ?",
                                    "خروج",
                                     MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            // Handles the case when the user clicked No.
            if (result == DialogResult.No)
                return;

            string statusUrl = ConfigurationManager.AppSettings["url_"] + "/api/session/status";
            // CheckStatusAsync returns false on any HTTP failure or exception, so an unreachable
            // server skips the backup question and goes straight to logout and close.
            bool sessionActive = await CheckStatusAsync(statusUrl);

            if (!sessionActive)
            {
                logout_web();
                // Removing the handler lets the next Close proceed instead of being cancelled and
                // asking again.
                this.FormClosing -= Form1_FormClosing;
                this.Close();
                return;
            }

            result = MessageBox.Show("هل تريد حفظ نسخة احتياطية?",
                                    "حفظ نسخة احتياطية",
                                     MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (result == DialogResult.No)
            {
                logout_web();
                this.FormClosing -= Form1_FormClosing;
                this.Close();

                return;
            }

            // If the dialog is cancelled, no branch runs and the form stays open because Cancel
            // was already set.
            if (_saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                string apiUrl = ConfigurationManager.AppSettings["url_"] + "/api/session/backup";
                bool backupSaved = await DownloadBackupFileAsync(apiUrl, _saveFileDialog.FileName);
                if (backupSaved)
                {
                    logout_web();
                    this.FormClosing -= Form1_FormClosing;
                    this.Close();
                }
                else
                {
                    // The download method has already shown its own error text, so on failure the
                    // user sees a second message before the form closes anyway.
                    MessageBox.Show("Backup failed.");
                    logout_web();
                    this.FormClosing -= Form1_FormClosing;
                    this.Close();
                }
            }
        }

        public void logout_web()
        {
            string apiUrl = ConfigurationManager.AppSettings["url_"] + "/account/logout";
            // The discarded task starts the logout without awaiting it, and callers close the form
            // right after, so its result is never observed.
            _ = LogOutAsync(apiUrl);
        }
        /// <summary>
        /// Returns true only after a success status and a full copy of the body into the file,
        /// which File.Create replaces if it exists. A non-success status throws from
        /// EnsureSuccessStatusCode and ends in the catch, which returns false.
        /// </summary>
        public async Task<bool> DownloadBackupFileAsync(string apiUrl, string filePath)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    var response = await httpClient.GetAsync(apiUrl);
                    response.EnsureSuccessStatusCode();

                    // The backup is written to the file chosen in the save dialog.
                    using (var contentStream = await response.Content.ReadAsStreamAsync())
                    using (var fileStream = File.Create(filePath))
                    {
                        await contentStream.CopyToAsync(fileStream);
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// A body of {"IsActive":true} yields true; Newtonsoft also matches "isActive". A body of
        /// "null" deserializes to null, and reading IsActive then throws into the catch, which
        /// returns false.
        /// </summary>
        public async Task<bool> CheckStatusAsync(string apiUrl)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    var response = await httpClient.GetAsync(apiUrl);
                    if (response.IsSuccessStatusCode)
                    {
                        var result = await response.Content.ReadAsStringAsync();
                        var status = JsonConvert.DeserializeObject<MyResponse>(result);

                        return status.IsActive;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// True for a success status, false for any other status or exception; only exceptions show
        /// a message.
        /// </summary>
        public async Task<bool> LogOutAsync(string apiUrl)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    var response = await httpClient.GetAsync(apiUrl);
                    if (response.IsSuccessStatusCode)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message);
                return false;
            }
        }
    }
    /// <summary>
    /// Matches the JSON returned by the session status endpoint; only IsActive is read.
    /// </summary>
    public class MyResponse
    {
        public bool IsActive { get; set; }
    }
}
