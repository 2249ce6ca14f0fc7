// Stand-in for the mesh server's account web service (MeshAccounts.asmx): SOAP 1.1 over HTTPS on
// 127.0.0.1, answering the calls of stubs/MeshWebService. Every call but the challenges carries a
// CMS signature, by the mesh certificate, over the challenge this client's cookie was given.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Xml;
using MeshInterface;

namespace MeshServerStandIn
{
    public class MeshAccountsService
    {
        const string Ns = "http://tempuri.org/";
        private MeshServer server;
        private TcpListener listener;
        private Dictionary<string, byte[]> challenges = new Dictionary<string, byte[]>(); // cookie -> last challenge
        private Dictionary<string, MeshData> ciraBindings = new Dictionary<string, MeshData>(); // node id hex -> mesh

        public MeshAccountsService(MeshServer server) { this.server = server; }

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        public void Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(delegate ()
            {
                while (true)
                {
                    TcpClient client;
                    try { client = listener.AcceptTcpClient(); } catch (Exception) { return; }
                    new Thread(delegate () { try { Serve(client); } catch (Exception) { } client.Close(); }) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop() { listener.Stop(); }

        // One request a connection: headers, a body of Content-Length bytes, one answer.
        private void Serve(TcpClient client)
        {
            SslStream stream = server.Authenticate(client);
            StringBuilder head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n")) { int b = stream.ReadByte(); if (b < 0) return; head.Append((char)b); }
            string cookie = null;
            int length = 0;
            foreach (string line in head.ToString().Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)) length = int.Parse(line.Substring(15).Trim());
                if (line.StartsWith("Cookie:", StringComparison.OrdinalIgnoreCase) && line.Contains("MeshSession=")) cookie = line.Substring(line.IndexOf("MeshSession=") + 12).Split(';')[0];
            }
            byte[] body = new byte[length];
            for (int ptr = 0; ptr < length;) { int r = stream.Read(body, ptr, length - ptr); if (r <= 0) return; ptr += r; }

            string setCookie = "";
            if (cookie == null) { cookie = MeshUtils.BytesToHex(BitConverter.GetBytes(MeshUtils.GetRandomLong())); setCookie = "Set-Cookie: MeshSession=" + cookie + "; path=/\r\n"; }
            XmlDocument request = new XmlDocument();
            request.LoadXml(Encoding.UTF8.GetString(body));
            XmlElement call = (XmlElement)request.GetElementsByTagName("Body", "http://schemas.xmlsoap.org/soap/envelope/")[0].FirstChild;
            string result = Call(cookie, call.LocalName, call);
            string answer = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><" + call.LocalName + "Response xmlns=\"" + Ns + "\"><" + call.LocalName + "Result>" + result + "</" + call.LocalName + "Result></" + call.LocalName + "Response></soap:Body></soap:Envelope>";
            byte[] a = Encoding.UTF8.GetBytes(answer);
            byte[] h = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/xml; charset=utf-8\r\n" + setCookie + "Content-Length: " + a.Length + "\r\nConnection: close\r\n\r\n");
            stream.Write(h);
            stream.Write(a);
            stream.Flush();
        }

        private static byte[] Arg(XmlElement call, string name) { return Convert.FromBase64String(call[name, Ns].InnerText); }

        // The mesh whose certificate signed this client's last challenge, or null.
        private MeshData SignedMesh(string cookie, byte[] signature)
        {
            byte[] content, challenge;
            X509Certificate2 signer;
            lock (challenges) { if (!challenges.TryGetValue(cookie, out challenge)) return null; }
            if (!MeshUtils.VerifyMsg(signature, out content, out signer) || !MeshUtils.ByteArrayCompare(content, challenge)) return null;
            return server.Data.GetMesh(MeshUtils.GetKeyHash(signer));
        }

        private string Call(string cookie, string method, XmlElement call)
        {
            if (method == "GetChallenge" || method == "GetCiraChallenge")
            {
                byte[] challenge = new byte[32];
                MeshUtils.CryptoRandom.GetBytes(challenge);
                if (method == "GetChallenge") lock (challenges) challenges[cookie] = challenge;
                else lock (challenges) challenges[cookie + "cira"] = challenge;
                return Convert.ToBase64String(challenge);
            }
            MeshData mesh = SignedMesh(cookie, Arg(call, "signature"));
            switch (method)
            {
                case "GetMeshUserRights": // "user:rights" for each user with access to the mesh
                    {
                        if (mesh == null) return "";
                        StringBuilder sb = new StringBuilder();
                        foreach (UserData u in server.Data.Users) { AccessData x = u.Access.Find(y => y.Mesh == mesh.Name); if (x != null) sb.Append("<string>" + System.Security.SecurityElement.Escape(u.Name + ":" + x.Rights) + "</string>"); }
                        return sb.ToString();
                    }
                case "SetMeshUserRights":
                    {
                        UserData u = (mesh == null) ? null : server.Data.Users.Find(y => y.Name == call["username", Ns].InnerText);
                        if (u == null) return "false";
                        u.Access.RemoveAll(y => y.Mesh == mesh.Name);
                        ushort rights = ushort.Parse(call["rights", Ns].InnerText);
                        if (rights != 0) u.Access.Add(new AccessData { Mesh = mesh.Name, Rights = rights });
                        return "true";
                    }
                case "DeleteMesh":
                    if (mesh == null) return "false";
                    server.Data.Meshes.Remove(mesh);
                    return "true";
                case "BindCiraCertificate": // the CIRA certificate signs [CIRA challenge|node id 32]
                    {
                        byte[] content, challenge;
                        X509Certificate2 signer;
                        lock (challenges) challenges.TryGetValue(cookie + "cira", out challenge);
                        if (mesh == null || challenge == null || !MeshUtils.VerifyMsg(Arg(call, "ciraSignature"), out content, out signer) || content.Length != challenge.Length + 32) return "1";
                        byte[] nodeid = new byte[32];
                        Array.Copy(content, challenge.Length, nodeid, 0, 32);
                        lock (ciraBindings) ciraBindings[MeshUtils.BytesToHex(nodeid)] = mesh;
                        return "0";
                    }
                case "UnBindCiraCertificate":
                    {
                        string node = MeshUtils.BytesToHex(Arg(call, "nodeid"));
                        MeshData bound;
                        lock (ciraBindings) { if (mesh == null || !ciraBindings.TryGetValue(node, out bound) || bound != mesh) return "false"; ciraBindings.Remove(node); }
                        return "true";
                    }
            }
            return "";
        }
    }
}
