// CameraStandIn: a plain stand-in for the camera device, not the device; it keeps its state in
// memory and answers the program's HTTP and SIO requests so the program and its tests run without
// a camera.
//
// HTTP (GET only, Basic authentication) is served on 127.0.0.1:<Port>; the SIO status/command
// channel listens on 127.0.0.1:65311 only while it has been started with /cgi-bin/sio_opt?a=1.
// Every reply is computed from the state that earlier requests left behind (see Device.cs).

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CameraStandIn
{
    /// <summary>Settings of one stand-in camera.</summary>
    public class CameraOptions
    {
        /// <summary>HTTP port on 127.0.0.1; 0 picks any free port.</summary>
        public int Port = 8080;
        /// <summary>Admin user name expected in Basic authentication.</summary>
        public string UserName = "root";
        /// <summary>Admin password expected in Basic authentication.</summary>
        public string Password = "camera";
        /// <summary>Hardware id reported as <c>s.hwid</c> (25 or 45).</summary>
        public int Hwid = 25;
        /// <summary>Behave as an M series model (model name and SIO page 81 layout).</summary>
        public bool MSeries;
        /// <summary>Behave as a China spec model (<c>s.spec</c> and SIO page 81 layout).</summary>
        public bool ChinaSpec;
    }

    /// <summary>The stand-in camera: an HTTP server and, on request, an SIO server on loopback.</summary>
    public sealed class Camera : IDisposable
    {
        /// <summary>Fixed TCP port of the SIO channel.</summary>
        public const int SioPort = 65311;

        private readonly CameraOptions options;
        private readonly Device device;
        private readonly object gate = new object();
        private readonly HashSet<TcpClient> httpClients = new HashSet<TcpClient>();
        private readonly HashSet<TcpClient> sioClients = new HashSet<TcpClient>();
        private TcpListener http;
        private TcpListener sio;

        /// <summary>Creates a stopped camera with the given options.</summary>
        public Camera(CameraOptions options)
        {
            this.options = options ?? new CameraOptions();
            if (this.options.Hwid != 25 && this.options.Hwid != 45)
                throw new ArgumentException("Hwid must be 25 or 45");
            device = new Device(this.options);
        }

        /// <summary>The HTTP port actually bound (valid after <see cref="Start"/>).</summary>
        public int Port { get; private set; }

        /// <summary>Binds the HTTP port on 127.0.0.1 and starts serving.</summary>
        public void Start()
        {
            lock (gate)
            {
                if (http != null)
                    return;
                var listener = Listen(options.Port);
                http = listener;
                Port = ((IPEndPoint)listener.LocalEndpoint).Port;
                StartThread(() => AcceptLoop(listener, httpClients, ServeHttp));
            }
        }

        /// <summary>Stops HTTP and SIO, closes open connections and frees both ports.</summary>
        public void Stop()
        {
            lock (gate)
            {
                if (http != null)
                {
                    http.Stop();
                    http = null;
                }
                CloseAll(httpClients);
                StopSio();
            }
        }

        /// <summary>Same as <see cref="Stop"/>.</summary>
        public void Dispose() => Stop();

        private static TcpListener Listen(int port)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                // Lets a new listener bind while old connections of the port are in TIME_WAIT.
                listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            }
            listener.Start();
            return listener;
        }

        private static void StartThread(ThreadStart body) => new Thread(body) { IsBackground = true }.Start();

        private static void CloseAll(HashSet<TcpClient> clients)
        {
            foreach (var c in clients)
                c.Close();
            clients.Clear();
        }

        /// <summary>Accepts connections until the listener is stopped; each one gets its own thread.</summary>
        private void AcceptLoop(TcpListener listener, HashSet<TcpClient> clients, Action<TcpClient> serve)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                lock (gate)
                {
                    if (http != listener && sio != listener)
                    {
                        client.Close();
                        return;
                    }
                    clients.Add(client);
                }
                StartThread(() =>
                {
                    try
                    {
                        serve(client);
                    }
                    catch (Exception)
                    {
                        // A peer that resets or closes early ends only its own connection.
                    }
                    finally
                    {
                        lock (gate)
                        {
                            clients.Remove(client);
                        }
                        client.Close();
                    }
                });
            }
        }

        // ---------------------------------------------------------------- HTTP

        private void ServeHttp(TcpClient client)
        {
            client.ReceiveTimeout = 10000;
            var stream = client.GetStream();
            string head = ReadHead(stream);
            if (head == null)
                return;
            var reply = Answer(head);
            var text = new StringBuilder();
            text.Append("HTTP/1.1 ").Append(reply.Status).Append(' ').Append(Reason(reply.Status)).Append("\r\n");
            text.Append("Content-Type: ").Append(reply.ContentType).Append("\r\n");
            text.Append("Content-Length: ").Append(reply.Body.Length).Append("\r\n");
            if (reply.Status == 401)
                text.Append("WWW-Authenticate: Basic realm=\"camera\"\r\n");
            text.Append("Connection: close\r\n\r\n");
            byte[] header = Encoding.ASCII.GetBytes(text.ToString());
            stream.Write(header, 0, header.Length);
            stream.Write(reply.Body, 0, reply.Body.Length);
            stream.Flush();
            client.Client.Shutdown(SocketShutdown.Send);
        }

        /// <summary>Reads the request line and headers (up to the empty line); null if the peer closed first.</summary>
        private static string ReadHead(Stream stream)
        {
            var bytes = new List<byte>();
            while (bytes.Count < 16384)
            {
                int b = stream.ReadByte();
                if (b < 0)
                    return null;
                bytes.Add((byte)b);
                int n = bytes.Count;
                if (n >= 4 && bytes[n - 4] == '\r' && bytes[n - 3] == '\n' && bytes[n - 2] == '\r' && bytes[n - 1] == '\n')
                    break;
            }
            return Encoding.ASCII.GetString(bytes.ToArray());
        }

        private Reply Answer(string head)
        {
            string[] lines = head.Split(new[] { "\r\n" }, StringSplitOptions.None);
            string[] start = lines[0].Split(' ');
            if (start.Length != 3 || !start[2].StartsWith("HTTP/1."))
                return Reply.Error(400);
            if (start[0] != "GET")
                return Reply.Error(405);
            if (!Authorized(lines))
                return Reply.Error(401);
            string target = start[1];
            int scheme = target.IndexOf("://", StringComparison.Ordinal);
            if (scheme >= 0)
            {
                int slash = target.IndexOf('/', scheme + 3);
                target = slash < 0 ? "/" : target.Substring(slash);
            }
            int q = target.IndexOf('?');
            string path = q < 0 ? target : target.Substring(0, q);
            var query = ParseQuery(q < 0 ? string.Empty : target.Substring(q + 1));
            if (query == null)
                return Reply.Error(400);
            switch (path)
            {
                case "/cgi-bin/sio_opt":
                    return SioOption(query);
                case "/admin/-set-":
                    if (query.Count != 1 || query[0].Key != "pt" || query[0].Value != "6")
                        return Reply.Error(400);
                    lock (gate)
                    {
                        StopSio();
                        device.Reboot();
                    }
                    return Reply.Text(string.Empty);
                default:
                    return device.Handle(path, query);
            }
        }

        private bool Authorized(string[] lines)
        {
            foreach (string line in lines)
            {
                int colon = line.IndexOf(':');
                if (colon < 0 || !line.Substring(0, colon).Trim().Equals("Authorization", StringComparison.OrdinalIgnoreCase))
                    continue;
                string value = line.Substring(colon + 1).Trim();
                if (!value.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                    return false;
                try
                {
                    string pair = Encoding.UTF8.GetString(Convert.FromBase64String(value.Substring(6).Trim()));
                    return pair == options.UserName + ":" + options.Password;
                }
                catch (FormatException)
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>Splits a query string into decoded name/value pairs in their order; null if malformed.</summary>
        private static List<KeyValuePair<string, string>> ParseQuery(string query)
        {
            var pairs = new List<KeyValuePair<string, string>>();
            foreach (string part in query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = part.IndexOf('=');
                try
                {
                    string name = Uri.UnescapeDataString((eq < 0 ? part : part.Substring(0, eq)).Replace('+', ' '));
                    string value = eq < 0 ? null : Uri.UnescapeDataString(part.Substring(eq + 1).Replace('+', ' '));
                    pairs.Add(new KeyValuePair<string, string>(name, value));
                }
                catch (UriFormatException)
                {
                    return null;
                }
            }
            return pairs;
        }

        private static string Reason(int status)
        {
            var names = new Dictionary<int, string> { { 200, "OK" }, { 400, "Bad Request" }, { 401, "Unauthorized" },
                { 404, "Not Found" }, { 405, "Method Not Allowed" }, { 409, "Conflict" }, { 500, "Internal Server Error" } };
            return names[status];
        }

        // ---------------------------------------------------------------- SIO

        private Reply SioOption(List<KeyValuePair<string, string>> query)
        {
            if (query.Count != 1 || query[0].Key != "a" || (query[0].Value != "0" && query[0].Value != "1"))
                return Reply.Error(400);
            lock (gate)
            {
                if (query[0].Value == "0")
                    StopSio();
                else if (sio == null)
                {
                    try
                    {
                        var listener = Listen(SioPort);
                        sio = listener;
                        StartThread(() => AcceptLoop(listener, sioClients, ServeSio));
                    }
                    catch (SocketException)
                    {
                        return Reply.Error(500);
                    }
                }
            }
            return Reply.Text(string.Empty);
        }

        /// <summary>Stops the SIO listener and its connections; the caller holds <see cref="gate"/>.</summary>
        private void StopSio()
        {
            if (sio != null)
            {
                sio.Stop();
                sio = null;
            }
            CloseAll(sioClients);
        }

        /// <summary>Writes pages F8 and 81, then applies <c>[length][bytes]</c> commands until EOF.</summary>
        private void ServeSio(TcpClient client)
        {
            var stream = client.GetStream();
            try
            {
                byte[] pages = device.SioPages();
                stream.Write(pages, 0, pages.Length);
            }
            catch (IOException)
            {
                // The client may close without reading the pages; its commands are still read.
            }
            while (true)
            {
                int length = stream.ReadByte();
                if (length < 0)
                    return;
                var command = new byte[length];
                for (int got = 0; got < length;)
                {
                    int n = stream.Read(command, got, length - got);
                    if (n <= 0)
                        return;
                    got += n;
                }
                device.SioCommand(command);
            }
        }
    }
}
