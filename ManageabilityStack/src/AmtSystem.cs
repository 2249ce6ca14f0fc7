using System;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Intel.Manageability.WSManagement;

namespace ManageabilityStack
{
    /// <summary>
    /// One managed computer's management firmware and the parts that manage it. Connect works on
    /// a thread of its own and reports through OnStateChanged: Connecting, then Connected once the
    /// firmware answered with its version, or Error when it refused or could not be reached.
    /// </summary>
    public class AmtSystem
    {
        public delegate void ObjectStateHandler(AmtSystem sender);
        public delegate void FetchHandler(AmtSystem sender);
        public event ObjectStateHandler OnStateChanged;
        public event FetchHandler OnFetchCompleted;

        private AmtSystemObjState state = AmtSystemObjState.Disconnected;
        public AmtSystemObjState State { get { return state; } }

        public string HostName { get; set; }
        public int Port { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public bool RememberPassword { get; set; }
        public bool UseTls { get; set; }

        // Slots kept for the program: its options, its windows, the mesh node and server that reach this computer.
        public object Tag { get; set; }
        public object ControlForm { get; set; }
        public string FrendlyName { get; set; }
        public string MeshId { get; set; }
        public object MeshInfo { get; set; }
        public object MeshServer { get; set; }
        public int RedirectionOverridePort { get; set; }
        public int RemoteDesktopOverridePort { get; set; }

        // Fetch every part's cache once connected.
        public bool AutoFetchCache { get; set; }
        // False: never use WS-Management, even where the firmware speaks it.
        public bool WsManSupport { get; set; }
        // True: use WS-Management alone, for the calls that have no SOAP form on newer firmware.
        public bool WsManOnly { get; private set; }

        // The firmware version, read on connect: "8.1.20" gives AmtRev 8, AmtRevMin 1, CoreVersion 8.1.
        public uint AmtRev { get; private set; }
        public uint AmtRevMin { get; private set; }
        public float CoreVersion { get; private set; }

        // The WS-Management service, for firmware of version 3.0 and later; null otherwise.
        public AmtWsMan WsMan { get; private set; }

        // A mobile platform (battery power, wireless interface); desktop unless set.
        public bool IsMobile { get; set; }

        // The parts, made on connect. Assets needs WS-Management and is null without it.
        public AmtGeneralInfo Info { get; private set; }
        public AmtRemoteControl Remote { get; private set; }
        public AmtEventManager Events { get; private set; }
        public AmtRedirect Redirection { get; private set; }
        public AmtSecurityAdmin SecurityAdmin { get; private set; }
        public AmtAssets Assets { get; private set; }
        public AmtNetworkAdmin Network { get; private set; }
        public AmtUserConsent UserConsent { get; private set; }
        public AmtRemoteAccessAdmin RemoteAccess { get; private set; }
        public AmtCircuitbreaker CircuitBreaker { get; private set; }
        // From firmware 6.0, with WS-Management; null otherwise.
        public AmtRemoteDesktop RemoteDesktop { get; private set; }
        public AmtStorage Storage { get; private set; }
        public AmtRedirectorWrapper RedirectorWrapper { get; private set; }
        public AmtWatchdog Watchdog { get; private set; }

        // True where the firmware is reached in a mode that lacks sensors, alerts and subscriptions.
        public bool LimitedFeatures { get; set; }

        public AmtSystem(string host, int port, string user, string password, bool rememberPassword, bool wsManOnly)
        {
            HostName = host;
            Port = port;
            Username = user;
            Password = password;
            RememberPassword = rememberPassword;
            WsManOnly = wsManOnly;
            WsManSupport = true;
        }

        // Where the firmware's web interface and services are.
        public string WebURL { get { return (UseTls ? "https://" : "http://") + HostName + ":" + Port + "/"; } }

        public NetworkCredential Credentials { get { return new NetworkCredential(Username, Password); } }

        // Points a SOAP service of the firmware's at this computer.
        internal T Service<T>(T service) where T : System.Web.Services.Protocols.SoapHttpClientProtocol
        {
            service.Url = WebURL + typeof(T).Name;
            service.Credentials = Credentials;
            service.Timeout = Properties.Settings.Default.HttpTimeout * 1000;
            return service;
        }

        private void SetState(AmtSystemObjState newstate)
        {
            if (state == newstate) return;
            state = newstate;
            if (OnStateChanged != null) OnStateChanged(this);
        }

        public void Connect()
        {
            if (state == AmtSystemObjState.Connecting || state == AmtSystemObjState.Connected) return;
            SetState(AmtSystemObjState.Connecting);
            new Thread(ConnectEx) { IsBackground = true }.Start();
        }

        private void ConnectEx()
        {
            string version;
            try { version = (Info = new AmtGeneralInfo(Service(new GeneralInfoService()))).GetCoreVersion(); }
            catch (Exception) { SetState(AmtSystemObjState.Error); return; }
            string[] v = version.Split('.');
            AmtRev = uint.Parse(v[0]);
            AmtRevMin = (v.Length > 1) ? uint.Parse(v[1]) : 0;
            CoreVersion = AmtRev + AmtRevMin / ((AmtRevMin < 10) ? 10f : 100f);
            WsMan = (WsManSupport && AmtRev >= 3) ? new AmtWsMan(new WsManClient(new Uri(WebURL + "wsman"), Credentials)) : null;
            Remote = new AmtRemoteControl(Service(new RemoteControlService()), this);
            Events = new AmtEventManager(Service(new EventManagerService()), this, false);
            Redirection = new AmtRedirect(Service(new IAMT.RedirectionService()), this);
            SecurityAdmin = new AmtSecurityAdmin(Service(new SecurityAdministrationService()), this);
            Assets = (WsMan != null) ? new AmtAssets(this) : null;
            Network = new AmtNetworkAdmin(this, new NetworkAdministrationService());
            UserConsent = new AmtUserConsent(this);
            RemoteAccess = new AmtRemoteAccessAdmin(this, Service(new RemoteAccessAdminService()));
            CircuitBreaker = new AmtCircuitbreaker(Service(new CircuitBreakerService()));
            RemoteDesktop = (WsMan != null && AmtRev >= 6) ? new AmtRemoteDesktop(this) : null;
            Storage = new AmtStorage(this, Service(new StorageAdministrationService()));
            RedirectorWrapper = new AmtRedirectorWrapper(this);
            Watchdog = (WsMan != null) ? new AmtWatchdog(this) : null;
            SetState(AmtSystemObjState.Connected);
            if (!AutoFetchCache) return;
            // A disconnection while the caches fill ends the fetch.
            AmtEventManager events = Events;
            AmtRedirect redirection = Redirection;
            AmtSecurityAdmin securityAdmin = SecurityAdmin;
            AmtAssets assets = Assets;
            try
            {
                events.FetchCache();
                redirection.FetchCache();
                securityAdmin.FetchCache();
                if (assets != null) assets.FetchCache();
            }
            catch (Exception) { return; }
            if (state == AmtSystemObjState.Connected && OnFetchCompleted != null) OnFetchCompleted(this);
        }

        public void Disconnect()
        {
            WsMan = null;
            Remote = null;
            if (Events != null) { Events.Dispose(); Events = null; }
            if (Redirection != null) { Redirection.Dispose(); Redirection = null; }
            if (RemoteAccess != null) { RemoteAccess.Dispose(); RemoteAccess = null; }
            SecurityAdmin = null;
            Assets = null;
            Network = null;
            UserConsent = null;
            CircuitBreaker = null;
            if (RemoteDesktop != null) { RemoteDesktop.Proxy.Stop(); RemoteDesktop = null; }
            Storage = null;
            Watchdog = null;
            if (RedirectorWrapper != null) { RedirectorWrapper.CloseSol(); RedirectorWrapper.CloseIder(); RedirectorWrapper = null; }
            SetState(AmtSystemObjState.Disconnected);
        }

        public void Dispose() { Disconnect(); }

        public IPHostEntry GetDnsEntry() { return Dns.GetHostEntry(HostName); }

        // The certificates that the firmware's TLS port presents.
        public X509Certificate2[] GetTlsCertificates()
        {
            X509Certificate2[] result = null;
            using (TcpClient client = new TcpClient(HostName, Port))
            using (SslStream stream = new SslStream(client.GetStream(), false, delegate (object s, X509Certificate cert, X509Chain chain, SslPolicyErrors errors)
            {
                result = new X509Certificate2[chain.ChainElements.Count];
                for (int i = 0; i < result.Length; i++) result[i] = chain.ChainElements[i].Certificate;
                return true;
            }))
            {
                stream.AuthenticateAsClient(HostName);
            }
            return result;
        }
    }

    /// <summary>
    /// The firmware's general information.
    /// </summary>
    public class AmtGeneralInfo
    {
        private GeneralInfoService service;
        private string coreVersion;

        public AmtGeneralInfo(GeneralInfoService service) { this.service = service; }

        // The firmware's version, such as "8.1.20", read once.
        public string GetCoreVersion()
        {
            string version;
            if (coreVersion == null && service.GetCoreVersion(out version) == (uint)AmtCallStatus.SUCCESS) coreVersion = version;
            if (coreVersion == null) throw new WebException("The firmware gave no version");
            return coreVersion;
        }
    }

    /// <summary>
    /// The firmware's WS-Management service: its client, and the report of a failed call.
    /// </summary>
    public class AmtWsMan
    {
        public WsManClient Client;
        public AmtWsMan(WsManClient client) { Client = client; }
        public void WsmanException(Exception e) { AmtDebugForm.LogEvent(this, AmtDebugForm.EventType.CallFailed, "WS-Management call failed", e.ToString()); }
    }

    public enum AmtSystemObjState { Disconnected, Connecting, Connected, Error }

    // Firmware major versions that callers compare AmtRev with.
    public static class AmtVersion { public const uint AMT3 = 3; }

    // The firmware's status codes, which every call result is cast to.
    public enum AmtCallStatus : uint
    {
        SUCCESS = 0,
        // The call is not allowed in this mode or on this version, or the firmware lacks it
        // (also given by the stack without calling).
        NOT_PERMITTED = 0x10,
        UNSUPPORTED = 0x11,
        // The reply did not fit the caller's buffer; what fitted was returned.
        BUFFER_TOO_SMALL = 0x1A,
        // A call that did not reach the firmware or was refused by it.
        FAILED_WEB_CALL = 0xFFFFFFFF,
        // A call that was not made.
        CALL_SKIPPED = 0xFFFFFFFE,
    }
}
