// Stand-in for the WebView2 browser control, whose native Windows runtime can't run here: Navigate GETs the page
// through its environment's client and shows the address, the page's text without its tags, and its links, which
// can be clicked. No scripts, no styles, no history.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2EnvironmentOptions
    {
        public CoreWebView2EnvironmentOptions(string additionalBrowserArguments = null)
        {
        }
    }

    public class CoreWebView2Environment
    {
        // One client for every browser of this environment: its handler's cookie container is shared, so pop-ups
        // keep the main window's cookies and session.
        internal readonly HttpClient Client = new HttpClient();

        public static Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder, string userDataFolder, CoreWebView2EnvironmentOptions options)
        {
            return Task.FromResult(new CoreWebView2Environment());
        }
    }

    public class CoreWebView2NewWindowRequestedEventArgs : EventArgs
    {
        internal CoreWebView2NewWindowRequestedEventArgs(string uri)
        {
            Uri = uri;
        }

        public string Uri { get; }
        public bool Handled { get; set; }
    }

    public class CoreWebView2
    {
        private readonly WinForms.WebView2 _view;
        private readonly CoreWebView2Environment _environment;

        public event EventHandler<CoreWebView2NewWindowRequestedEventArgs> NewWindowRequested;

        internal CoreWebView2(WinForms.WebView2 view, CoreWebView2Environment environment)
        {
            _view = view;
            _environment = environment;
            // A link with target="_blank" asks for a new window, as a page's pop-up does; where no handler takes
            // the request, and for every other link, the page opens in place.
            view.LinkClicked += (sender, e) =>
            {
                var link = (string[])e.Link.LinkData;
                var request = new CoreWebView2NewWindowRequestedEventArgs(link[0]);
                if (link[1] == "_blank")
                    NewWindowRequested?.Invoke(this, request);
                if (!request.Handled)
                    Navigate(link[0]);
            };
        }

        public async void Navigate(string uri)
        {
            var text = new StringBuilder(uri + "\n\n");
            var links = new List<LinkLabel.Link>();
            try
            {
                string html = await _environment.Client.GetStringAsync(uri);
                int last = 0;
                foreach (Match tag in Regex.Matches(html, "<a\\s([^>]*)>(.*?)</a>|<[^>]*>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
                {
                    text.Append(html, last, tag.Index - last);
                    last = tag.Index + tag.Length;
                    Match href = Regex.Match(tag.Groups[1].Value, "href=\"([^\"]*)\"");
                    if (href.Success)
                    {
                        string target = Regex.Match(tag.Groups[1].Value, "target=\"([^\"]*)\"").Groups[1].Value;
                        links.Add(new LinkLabel.Link(text.Length, tag.Groups[2].Length, new[] { new Uri(new Uri(uri), href.Groups[1].Value).AbsoluteUri, target }));
                    }
                    text.Append(tag.Groups[2].Value);
                }
                text.Append(html, last, html.Length - last);
            }
            catch (Exception ex)
            {
                text.Append(ex.Message);
            }
            _view.Text = text.ToString();
            _view.Links.Clear();
            foreach (LinkLabel.Link link in links)
                _view.Links.Add(link);
        }
    }
}

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : LinkLabel
    {
        public Core.CoreWebView2 CoreWebView2 { get; private set; }

        public Task EnsureCoreWebView2Async(Core.CoreWebView2Environment environment)
        {
            if (CoreWebView2 == null)
                CoreWebView2 = new Core.CoreWebView2(this, environment);
            return Task.CompletedTask;
        }
    }
}
