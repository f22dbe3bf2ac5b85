// Stand-in for the game's level download server (http://downloads.example/levels/), which is
// not ours. It serves one local folder: index.xml is made from the *.syobonlevel.xml files in it
// at the time of the request, and any other name is that file. The game reaches it through the
// http_proxy setting (http_proxy=http://127.0.0.1:PORT), so request lines come in proxy form.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace SyobonAction4.Stubs
{
    /// <summary>
    /// A minimal HTTP server on 127.0.0.1: one GET a connection, answered from one folder.
    /// </summary>
    public class DownloadServer
    {
        const string LevelSuffix = ".syobonlevel.xml";
        readonly string folder;
        TcpListener listener;

        /// <summary>
        /// Port 0 picks a free port; Port tells which once started.
        /// </summary>
        public DownloadServer(string folder, int port)
        {
            this.folder = Path.GetFullPath(folder);
            Port = port;
        }

        public int Port { get; private set; }

        public void Start()
        {
            listener = new TcpListener(IPAddress.Loopback, Port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    ThreadPool.QueueUserWorkItem(_ => Handle(client));
                }
            }
            catch (SocketException)
            {
                // The listener was stopped.
            }
        }

        /// <summary>
        /// Reads the request line ("GET http://downloads.example/levels/index.xml HTTP/1.1" or
        /// "GET /levels/index.xml HTTP/1.1"), answers it and closes the connection.
        /// </summary>
        void Handle(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                string requestLine = reader.ReadLine() ?? "";
                while (!string.IsNullOrEmpty(reader.ReadLine()))
                {
                    // Skip the headers.
                }
                string[] parts = requestLine.Split(' ');
                string path = parts.Length > 1 ? parts[1] : "";
                Uri uri;
                if (Uri.TryCreate(path, UriKind.Absolute, out uri))
                    path = uri.AbsolutePath;
                string name = Uri.UnescapeDataString(path.Substring(path.LastIndexOf('/') + 1));
                byte[] body = null;
                if (name == "index.xml")
                    body = BuildIndex();
                else if (File.Exists(Path.Combine(folder, name)))
                    body = File.ReadAllBytes(Path.Combine(folder, name));
                string status = body != null ? "200 OK" : "404 Not Found";
                body = body ?? new byte[0];
                byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: text/xml\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                stream.Write(head, 0, head.Length);
                stream.Write(body, 0, body.Length);
                Console.WriteLine("[DownloadServer] " + requestLine + " -> " + status);
            }
        }

        /// <summary>
        /// index.xml as the game's XmlSerializer reads a DownloadContainer: Name and DownloadURL
        /// from the file name, Date from the file's time, the fields it cannot know left empty.
        /// </summary>
        public byte[] BuildIndex()
        {
            XElement levels = new XElement("Levels");
            foreach (string file in Directory.GetFiles(folder, "*" + LevelSuffix))
            {
                string fileName = Path.GetFileName(file);
                levels.Add(new XElement("Download",
                    new XElement("Name", fileName.Substring(0, fileName.Length - LevelSuffix.Length)),
                    new XElement("Author", ""),
                    new XElement("Version", ""),
                    new XElement("Date", File.GetLastWriteTime(file).ToString("yyyy-MM-dd HH:mm")),
                    new XElement("Score", ""),
                    new XElement("Description", ""),
                    new XElement("DownloadURL", fileName)));
            }
            return Encoding.UTF8.GetBytes(new XElement("DownloadContainer", levels).ToString());
        }
    }

    public static class Program
    {
        /// <summary>
        /// DownloadServer FOLDER PORT: serves until the process is stopped.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("Usage: DownloadServer <folder> <port>");
                return 2;
            }
            DownloadServer server = new DownloadServer(args[0], int.Parse(args[1]));
            server.Start();
            Console.WriteLine("Serving " + Path.GetFullPath(args[0]) + " on port " + server.Port + " (http_proxy=http://127.0.0.1:" + server.Port + ")");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
