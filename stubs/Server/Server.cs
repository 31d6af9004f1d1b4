// Stand-in for the web application server at the "url_" setting: `Server.exe <port> <data file>` serves one
// session, signed out at start, on http://127.0.0.1:<port>/; the data file stands for the application's database.
using System.IO;
using System.Net;
using System.Text;

namespace Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            bool active = false;
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                HttpListenerResponse response = context.Response;
                string path = context.Request.Url.AbsolutePath;
                byte[] body = new byte[0];
                switch (path)
                {
                    case "/account/login":
                        active = true;
                        goto case "/";
                    case "/account/logout":
                        active = false;
                        goto case "/";
                    case "/":
                        response.ContentType = "text/html; charset=utf-8";
                        body = Encoding.UTF8.GetBytes("<html><body><p>Session active: " + active + "</p> "
                            + "<a href=\"/account/login\">Sign in</a> <a href=\"/api/session/status\" target=\"_blank\">Session status</a></body></html>");
                        break;
                    case "/api/session/status":
                        response.ContentType = "application/json";
                        body = Encoding.UTF8.GetBytes("{\"IsActive\": " + (active ? "true" : "false") + "}");
                        break;
                    case "/api/session/backup" when active:
                        body = File.ReadAllBytes(args[1]);
                        break;
                    default:
                        response.StatusCode = path == "/api/session/backup" ? 401 : 404;
                        break;
                }
                response.OutputStream.Write(body, 0, body.Length);
                response.Close();
            }
        }
    }
}
