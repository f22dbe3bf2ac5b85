// Stand-in for the game's level download server (http://downloads.example/levels/), which is
// not ours. It serves one local folder: index.xml is generated from the *.syobonlevel.xml files
// in it, any other name is that file. Point the game here with http_proxy=http://127.0.0.1:PORT.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

namespace SyobonAction4.Stubs
{
    /// <summary>
    /// Minimal HTTP/1.1 server on 127.0.0.1 that answers proxy-form ("GET http://host/path")
    /// and origin-form ("GET /path") requests from one folder, one request per connection.
    /// </summary>
    public class DownloadServer : IDisposable
    {
        const string LevelSuffix = ".syobonlevel.xml";
        readonly string folder;
        TcpListener listener;
        Thread acceptThread;

        /// <summary>
        /// Creates a server for folder on port (0 picks a free port once started).
        /// </summary>
        public DownloadServer(string folder, int port)
        {
            if (folder == null)
            {
                throw new ArgumentNullException(nameof(folder));
            }
            if (port < 0 || port > 65535)
            {
                throw new ArgumentOutOfRangeException(nameof(port));
            }
            this.folder = Path.GetFullPath(folder);
            Port = port;
        }

        /// <summary>
        /// The port being listened on; the actual one after Start when 0 was asked for.
        /// </summary>
        public int Port { get; private set; }

        /// <summary>
        /// Where the one-line-per-request log goes (Console.Out by default, null for none).
        /// </summary>
        public TextWriter Log { get; set; } = Console.Out;

        /// <summary>
        /// Starts listening and accepting connections on a background thread.
        /// </summary>
        public void Start()
        {
            if (listener != null)
            {
                throw new InvalidOperationException("Already started.");
            }
            listener = new TcpListener(IPAddress.Loopback, Port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "DownloadServer" };
            acceptThread.Start(listener);
        }

        /// <summary>
        /// Stops listening; connections already accepted finish on their own.
        /// </summary>
        public void Stop()
        {
            TcpListener l = Interlocked.Exchange(ref listener, null);
            if (l == null)
            {
                return;
            }
            l.Stop();
            acceptThread.Join();
        }

        /// <summary>
        /// Same as Stop.
        /// </summary>
        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// Accepts connections until the listener is stopped, handling each on the thread pool.
        /// </summary>
        void AcceptLoop(object state)
        {
            TcpListener l = (TcpListener)state;
            while (true)
            {
                TcpClient client;
                try
                {
                    client = l.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return; // listener stopped
                }
                Task.Run(() => Handle(client));
            }
        }

        /// <summary>
        /// Reads one request head, writes one response and closes the connection.
        /// </summary>
        void Handle(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    stream.ReadTimeout = 5000;
                    stream.WriteTimeout = 5000;
                    string requestLine = ReadRequestLine(stream);
                    if (requestLine == null)
                    {
                        return;
                    }
                    string[] parts = requestLine.Split(' ');
                    int status;
                    byte[] body;
                    string contentType = "text/plain; charset=utf-8";
                    if (parts.Length != 3 || !parts[2].StartsWith("HTTP/", StringComparison.Ordinal))
                    {
                        status = 400;
                        body = Encoding.UTF8.GetBytes("Bad Request");
                    }
                    else if (parts[0] != "GET" && parts[0] != "HEAD")
                    {
                        status = 405;
                        body = Encoding.UTF8.GetBytes("Method Not Allowed");
                    }
                    else
                    {
                        status = Serve(parts[1], out body, ref contentType);
                    }
                    string head = "HTTP/1.1 " + status + " " + Reason(status) + "\r\n"
                        + "Content-Type: " + contentType + "\r\n"
                        + "Content-Length: " + body.Length + "\r\n"
                        + (status == 405 ? "Allow: GET, HEAD\r\n" : "")
                        + "Connection: close\r\n\r\n";
                    byte[] headBytes = Encoding.ASCII.GetBytes(head);
                    stream.Write(headBytes, 0, headBytes.Length);
                    if (parts[0] != "HEAD")
                    {
                        stream.Write(body, 0, body.Length);
                    }
                    stream.Flush();
                    client.Client.Shutdown(SocketShutdown.Send);
                    Log?.WriteLine("[DownloadServer] " + requestLine + " -> " + status + " (" + body.Length + " bytes)");
                }
                catch (Exception e)
                {
                    Log?.WriteLine("[DownloadServer] connection error: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Produces the response for a request target (absolute URL or path): status, body, type.
        /// </summary>
        int Serve(string target, out byte[] body, ref string contentType)
        {
            string path = target;
            if (Uri.TryCreate(target, UriKind.Absolute, out Uri uri) && (uri.Scheme == "http" || uri.Scheme == "https"))
            {
                path = uri.AbsolutePath;
            }
            int query = path.IndexOfAny(new[] { '?', '#' });
            if (query >= 0)
            {
                path = path.Substring(0, query);
            }
            string name = Uri.UnescapeDataString(path.Substring(path.LastIndexOf('/') + 1));
            if (name.Length == 0 || name.Contains("..") || name.IndexOfAny(new[] { '/', '\\', Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }) >= 0
                || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                body = Encoding.UTF8.GetBytes(name.Length == 0 ? "Not Found" : "Bad Request");
                return name.Length == 0 ? 404 : 400;
            }
            if (name.Equals("index.xml", StringComparison.OrdinalIgnoreCase))
            {
                contentType = "text/xml; charset=utf-8";
                body = BuildIndex();
                return 200;
            }
            string file = Path.Combine(folder, name);
            if (!File.Exists(file))
            {
                body = Encoding.UTF8.GetBytes("Not Found");
                return 404;
            }
            contentType = "text/xml";
            body = File.ReadAllBytes(file);
            return 200;
        }

        /// <summary>
        /// Builds index.xml (UTF-8, no BOM) in the shape XmlSerializer reads into the game's
        /// DownloadContainer: DownloadContainer/Levels/Download with Name ... DownloadURL.
        /// </summary>
        public byte[] BuildIndex()
        {
            string[] files = Directory.Exists(folder)
                ? Directory.GetFiles(folder, "*" + LevelSuffix).OrderBy(f => f, StringComparer.Ordinal).ToArray()
                : new string[0];
            XElement levels = new XElement("Levels");
            foreach (string file in files)
            {
                string fileName = Path.GetFileName(file);
                if (!fileName.EndsWith(LevelSuffix, StringComparison.OrdinalIgnoreCase))
                {
                    continue; // e.g. Windows 8.3 name matches
                }
                levels.Add(new XElement("Download",
                    new XElement("Name", fileName.Substring(0, fileName.Length - LevelSuffix.Length)),
                    new XElement("Author", ""),
                    new XElement("Version", ""),
                    new XElement("Date", File.GetLastWriteTime(file).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture)),
                    new XElement("Score", ""),
                    new XElement("Description", ""),
                    new XElement("DownloadURL", fileName)));
            }
            XDocument doc = new XDocument(new XDeclaration("1.0", "utf-8", null), new XElement("DownloadContainer", levels));
            using (MemoryStream ms = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(ms, new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true }))
                {
                    doc.Save(writer);
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Reads the request head up to the blank line and returns its first line (null if none).
        /// </summary>
        static string ReadRequestLine(NetworkStream stream)
        {
            StringBuilder head = new StringBuilder();
            byte[] buffer = new byte[4096];
            while (head.Length < 32768)
            {
                int read = stream.Read(buffer, 0, buffer.Length);
                if (read <= 0)
                {
                    break;
                }
                head.Append(Encoding.ASCII.GetString(buffer, 0, read));
                string text = head.ToString();
                if (text.Contains("\r\n\r\n") || text.Contains("\n\n"))
                {
                    break;
                }
            }
            string all = head.ToString();
            int end = all.IndexOf('\n');
            string line = (end >= 0 ? all.Substring(0, end) : all).TrimEnd('\r');
            return line.Length == 0 ? null : line;
        }

        /// <summary>
        /// Reason phrase for the few status codes used.
        /// </summary>
        static string Reason(int status)
        {
            switch (status)
            {
                case 200: return "OK";
                case 400: return "Bad Request";
                case 404: return "Not Found";
                case 405: return "Method Not Allowed";
                default: return "Error";
            }
        }
    }

    /// <summary>
    /// Command line: DownloadServer FOLDER PORT. Serves until Ctrl+C or SIGTERM (never reads stdin).
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Starts the server and blocks until Ctrl+C or SIGTERM.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 2 || !int.TryParse(args[1], out int port) || port < 0 || port > 65535)
            {
                Console.Error.WriteLine("Usage: DownloadServer <folder> <port>   (port 0 = any free port)");
                return 2;
            }
            if (!Directory.Exists(args[0]))
            {
                Console.Error.WriteLine("Folder not found: " + args[0]);
                return 2;
            }
            using (ManualResetEvent quit = new ManualResetEvent(false))
            using (DownloadServer server = new DownloadServer(args[0], port))
            {
                Action<PosixSignalContext> onSignal = context =>
                {
                    context.Cancel = true;
                    quit.Set();
                };
                using PosixSignalRegistration onInt = PosixSignalRegistration.Create(PosixSignal.SIGINT, onSignal);
                using PosixSignalRegistration onTerm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, onSignal);
                server.Start();
                Console.WriteLine("Serving " + Path.GetFullPath(args[0]) + " on http://127.0.0.1:" + server.Port
                    + "/ (set http_proxy=http://127.0.0.1:" + server.Port + "); Ctrl+C to stop.");
                quit.WaitOne();
                server.Stop();
                Console.WriteLine("Stopped.");
            }
            return 0;
        }
    }
}
