// Stand-in for the maker's web service that the program reports to: crash reports
// (ManageabilityControls.AutoUpdate.ReportCrash) and first-run reports (ISDUUtils.SendHTTPRequest)
// are posted to it, and the update check (AutoUpdate.AutoUpdateCheck) asks it for the latest
// version. Each request is kept in the log file, a line each: the time, the method and path,
// and what was posted (URL-encoded); GET /update answers the latest version and where it is,
// two lines of the data file.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ReportServerStandIn
{
    public class ReportServer
    {
        public string LatestFile, LogFile;
        private TcpListener listener;

        public ReportServer(string latestFile, string logFile) { LatestFile = latestFile; LogFile = logFile; }

        public int Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(delegate ()
            {
                while (true)
                {
                    TcpClient client;
                    try { client = listener.AcceptTcpClient(); } catch (Exception) { return; }
                    new Thread(delegate () { try { using (client) Serve(client.GetStream()); } catch (Exception) { } }) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        public void Stop() { listener.Stop(); }

        // One request a connection.
        private void Serve(NetworkStream stream)
        {
            string[] request = ReadLine(stream).Split(' ');
            int length = 0;
            for (string line = ReadLine(stream); line != ""; line = ReadLine(stream))
            {
                if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)) length = int.Parse(line.Substring(15).Trim());
                if (line.StartsWith("Expect:", StringComparison.OrdinalIgnoreCase)) Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
            }
            byte[] body = new byte[length];
            for (int n = 0, r; n < length; n += r) if ((r = stream.Read(body, n, length - n)) == 0) return;
            lock (this) File.AppendAllText(LogFile, DateTime.Now.ToString("s") + "\t" + request[0] + " " + request[1] + "\t" + Encoding.UTF8.GetString(body) + Environment.NewLine);
            string answer = (request[0] == "GET" && request[1].StartsWith("/update")) ? File.ReadAllText(LatestFile) : "";
            int status = (request[0] == "POST" || answer != "") ? 200 : 404;
            byte[] b = Encoding.UTF8.GetBytes(answer);
            Write(stream, "HTTP/1.1 " + status + " " + (HttpStatusCode)status + "\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: " + b.Length + "\r\nConnection: close\r\n\r\n");
            stream.Write(b, 0, b.Length);
        }

        private static string ReadLine(Stream stream)
        {
            StringBuilder line = new StringBuilder();
            for (int c; (c = stream.ReadByte()) != '\n';) { if (c < 0) throw new EndOfStreamException(); if (c != '\r') line.Append((char)c); }
            return line.ToString();
        }

        private static void Write(Stream stream, string text) { byte[] b = Encoding.ASCII.GetBytes(text); stream.Write(b, 0, b.Length); }
    }
}
