// Stand-in for the Data Suite server's HTTP front (the "agent" site the client's Big2MCIHttp talks to):
// serves {site}/FenlaVan/{GetPublicKey,SetKeyHandshake,Login,RequestDocument,Download,Upload} on 127.0.0.1
// with FenlaVan.Channel.Big2Channel, one session a cookie.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;

using FenlaVan.Channel;

namespace FenlaVan.Agent
{
    public static class Big2Agent
    {
        private const string SessionCookieName = "FenlaVanSession";

        private static readonly Dictionary<string, Dictionary<string, object>> _Sessions = new Dictionary<string, Dictionary<string, object>>();

        /// <summary>
        /// FenlaVan.Agent --port 8085 --site /agent [--data folder]
        /// </summary>
        public static int Main(string[] args)
        {
            int port = 8085;
            string site = "/agent";
            string dataPath = null;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--port":
                        port = int.Parse(args[++i]);
                        break;
                    case "--site":
                        site = args[++i];
                        break;
                    case "--data":
                        dataPath = args[++i];
                        break;
                }
            }

            HttpListener listener = Start(port, site, dataPath);
            Console.WriteLine("FenlaVan.Agent on http://127.0.0.1:" + port + "/" + site.Trim('/') + " data " + Big2Channel.DataPath);

            using (ManualResetEvent stop = new ManualResetEvent(false))
            {
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                stop.WaitOne();
            }
            listener.Stop();
            return 0;
        }

        /// <summary>
        /// Starts serving on http://127.0.0.1:port{site}/ in the background; Stop the listener to end.
        /// </summary>
        public static HttpListener Start(int port, string site, string dataPath)
        {
            if (dataPath != null)
                Big2Channel.DataPath = Path.GetFullPath(dataPath);
            Big2Channel.Log = Console.Out;

            string prefix = "/" + site.Trim('/');
            if (prefix != "/")
                prefix += "/";

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + prefix);
            listener.Start();

            Thread thread = new Thread(() => Serve(listener, prefix + "FenlaVan/"));
            thread.IsBackground = true;
            thread.Start();
            return listener;
        }

        private static void Serve(HttpListener listener, string actionPrefix)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    break;
                }
                Handle(context, actionPrefix);
            }
        }

        private static void Handle(HttpListenerContext context, string actionPrefix)
        {
            HttpListenerRequest request = context.Request;
            HttpListenerResponse response = context.Response;
            try
            {
                string path = request.Url.AbsolutePath;
                string action = path.StartsWith(actionPrefix, StringComparison.OrdinalIgnoreCase) ? path.Substring(actionPrefix.Length) : null;
                Dictionary<string, object> session = GetSession(request, response);

                using (MemoryStream output = new MemoryStream())
                {
                    switch (action)
                    {
                        case "GetPublicKey":
                            Big2Channel.GetAsymmetricAlgorithm(output);
                            break;
                        case "SetKeyHandshake":
                            Big2Channel.SetKeyHandshake("Win", request.InputStream, output, session);
                            break;
                        case "Login":
                        case "RequestDocument":
                            Big2Channel.RequestDocument(request.InputStream, output, session);
                            break;
                        case "Download":
                            Big2Channel.Download(request.QueryString["DownloadStyle"], ParseKeyValue(request.QueryString["KeyValue"]), output, session);
                            break;
                        case "Upload":
                            Big2Channel.Upload(request.QueryString["UploadStyle"], ParseKeyValue(request.QueryString["KeyValue"]), request.InputStream, session);
                            break;
                        default:
                            response.StatusCode = 404;
                            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + request.HttpMethod + " " + path + " not found");
                            break;
                    }

                    byte[] body = output.ToArray();
                    response.ContentLength64 = body.Length;
                    response.OutputStream.Write(body, 0, body.Length);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + request.HttpMethod + " " + request.Url.AbsolutePath + " failed: " + ex.Message);
                response.StatusCode = 500;
            }
            finally
            {
                response.Close();
            }
        }

        /// <summary>
        /// The session of the request's cookie; a request without a known cookie starts a new session.
        /// </summary>
        private static Dictionary<string, object> GetSession(HttpListenerRequest request, HttpListenerResponse response)
        {
            Cookie cookie = request.Cookies[SessionCookieName];
            if (cookie != null && _Sessions.ContainsKey(cookie.Value))
                return _Sessions[cookie.Value];

            string sessionId = Guid.NewGuid().ToString("N");
            Dictionary<string, object> session = new Dictionary<string, object>();
            _Sessions.Add(sessionId, session);
            response.AppendHeader("Set-Cookie", SessionCookieName + "=" + sessionId + "; Path=/");
            return session;
        }

        /// <summary>
        /// "key=value;key=value;" as the client's MCI builds it.
        /// </summary>
        private static Dictionary<string, string> ParseKeyValue(string keyValue)
        {
            Dictionary<string, string> keyValues = new Dictionary<string, string>();
            if (keyValue == null)
                return keyValues;

            foreach (string pair in keyValue.Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                int at = pair.IndexOf('=');
                if (at > 0)
                    keyValues[pair.Substring(0, at)] = pair.Substring(at + 1);
            }
            return keyValues;
        }
    }
}
