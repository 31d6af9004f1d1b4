using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using BradaRo;
using Microsoft.Web.WebView2.WinForms;
using Xunit;

public class FormTests
{
    /// <summary>
    /// Declared before Url because static fields initialize in textual order, and StartServer
    /// writes its data file into Dir.
    /// </summary>
    static readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
    static readonly string Url = StartServer();

    // The server stand-in, on a free port, with "database" as its data file.
    static string StartServer()
    {
        // Port 0 lets the system pick a free port; the probe is stopped so the server can bind
        // that same port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        string port = ((IPEndPoint)probe.LocalEndpoint).Port.ToString();
        probe.Stop();
        string data = Path.Combine(Dir, "db.backup");
        File.WriteAllText(data, "database");
        new Thread(() => Server.Program.Main(new[] { port, data })) { IsBackground = true }.Start();
        // Retries the connection until the server accepts it, for up to 10 seconds; the result is
        // ignored, so a slow server only makes later requests fail.
        SpinWait.SpinUntil(() =>
        {
            try { new TcpClient("127.0.0.1", int.Parse(port)).Close(); return true; }
            catch (SocketException) { return false; }
        }, 10000);
        return "http://127.0.0.1:" + port;
    }

    /// <summary>
    /// Uses its own HttpClient, yet the server's single flag still changes what Form1's requests
    /// see.
    /// </summary>
    static void Get(string path) => new HttpClient().GetStringAsync(Url + path).Wait();

    // Runs the message loop, where Form1's awaits resume, until done.
    static void Wait(Func<bool> done)
    {
        // Capped at 20 seconds, checking every 10 ms.
        for (DateTime end = DateTime.Now.AddSeconds(20); !done() && DateTime.Now < end; Thread.Sleep(10))
            Application.DoEvents();
        // A timeout fails the test here instead of hanging it.
        Assert.True(done());
    }

    static T Await<T>(Task<T> task)
    {
        Wait(() => task.IsCompleted);
        // Result no longer blocks here; a faulted task throws an AggregateException.
        return task.Result;
    }

    static WebView2 Browser(Form form) => form.Controls.OfType<WebView2>().Single();

    static Form1 Start()
    {
        var form = new Form1();
        form.Show();
        Wait(() => Browser(form).Text != "");
        return form;
    }

    [Fact]
    public void MainWindowShowsTheUrlSetting()
    {
        using (Form1 form = Start())
            Assert.Equal(ConfigurationManager.AppSettings["url_"], Browser(form).Text.Split('\n')[0]);
    }

    [Fact]
    public void PopUpOpensInItsOwnWindow()
    {
        using (Form1 form = Start())
        {
            WebView2 main = Browser(form);
            main.CoreWebView2.Navigate(Url + "/");
            Wait(() => main.Text.StartsWith(Url + "/\n"));
            string home = main.Text;
            // A click on the page's target="_blank" link.
            typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(main, new object[] { new LinkLabelLinkClickedEventArgs(main.Links[1]) });
            // Single throws unless exactly one Form2 is open.
            using (Form popup = Application.OpenForms.OfType<Form>().Single(f => f.Name == "Form2"))
            {
                Wait(() => Browser(popup).Text.StartsWith(Url + "/api/session/status\n\n{"));
                Assert.Equal(home, main.Text);
            }
        }
    }

    [Fact]
    public void StatusFollowsTheSession()
    {
        using (var form = new Form1())
        {
            Get("/account/login");
            Assert.True(Await(form.CheckStatusAsync(Url + "/api/session/status")));
            Assert.True(Await(form.LogOutAsync(Url + "/account/logout")));
            Assert.False(Await(form.CheckStatusAsync(Url + "/api/session/status")));
            // A 404 answer must also count as inactive.
            Assert.False(Await(form.CheckStatusAsync(Url + "/missing")));
        }
    }

    [Fact]
    public void BackupIsSavedOnlyWhileSignedIn()
    {
        string saved = Path.Combine(Dir, "x.backup");
        using (var form = new Form1())
        using (var closer = new System.Windows.Forms.Timer { Interval = 100 })
        {
            Get("/account/login");
            Assert.True(Await(form.DownloadBackupFileAsync(Url + "/api/session/backup", saved)));
            Assert.Equal("database", File.ReadAllText(saved));
            File.Delete(saved);

            Get("/account/logout");
            // Closes the error's message box.
            closer.Tick += (sender, e) => Application.OpenForms.OfType<Form>().Where(f => !(f is Form1)).ToList().ForEach(f => f.Close());
            closer.Start();
            Assert.False(Await(form.DownloadBackupFileAsync(Url + "/api/session/backup", saved)));
            // After the 401 answer no file may be written.
            Assert.False(File.Exists(saved));
        }
    }
}
