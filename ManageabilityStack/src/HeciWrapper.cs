// The local management engine, reached through its driver (the native library "Heci"): the
// driver's version, the engine's firmware versions and, where the engine runs the management
// firmware, what it tells of its setup (MeInfo). Each request is a line of text; the answer is
// the status number, then the value.
using System;
using System.Collections;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Metadata.W3cXsd2001;
using System.Text;

namespace ManageabilityStack
{
    public class HeciWrapper : IDisposable
    {
        public enum AMTSTATUS : uint { AMT_STATUS_SUCCESS = 0, AMT_STATUS_INTERNAL_ERROR = 1, AMT_STATUS_NOT_READY = 2, AMT_STATUS_INVALID_AMT_MODE = 3 }

        [DllImport("Heci")] private static extern int HeciOpen();
        [DllImport("Heci")] private static extern int HeciCall(string request, StringBuilder response, int size);

        public int major, minor, hotfix;
        public MeCoreVersions Versions;
        public HeciMeInfo MeInfo;
        private bool open;

        // Without the driver, or without an engine, Versions and MeInfo stay null.
        public HeciWrapper()
        {
            try { open = HeciOpen() == 1; } catch (DllNotFoundException) { }
            string driver = Get("DriverVersion"), versions = Get("Versions");
            if (driver == null || versions == null) return;
            string[] v = driver.Split('.');
            major = int.Parse(v[0]); minor = int.Parse(v[1]); hotfix = int.Parse(v[2]);
            Versions = new MeCoreVersions { BiosVersion = Get("BiosVersion"), Versions = new Hashtable() };
            foreach (string entry in versions.Split('\t')) Versions.Versions[entry.Substring(0, entry.IndexOf('='))] = entry.Substring(entry.IndexOf('=') + 1);
            if (Versions.Versions.ContainsKey("AMT")) MeInfo = new HeciMeInfo(this);
        }

        // The management firmware's version as major.minor, for example 8.1 for "8.1.20".
        public decimal GetVersion()
        {
            string[] v = ((string)Versions.Versions["AMT"]).Split('.');
            return decimal.Parse(v[0] + "." + v[1], CultureInfo.InvariantCulture);
        }

        internal AMTSTATUS Call(string request, out string value)
        {
            value = null;
            if (!open) return AMTSTATUS.AMT_STATUS_NOT_READY;
            StringBuilder response = new StringBuilder(1024);
            string answer = response.ToString(0, HeciCall(request, response, response.Capacity));
            int space = answer.IndexOf(' ');
            if (space >= 0) value = answer.Substring(space + 1);
            return (AMTSTATUS)uint.Parse((space < 0) ? answer : answer.Substring(0, space));
        }

        // The named value, or null where the engine has none.
        internal string Get(string name)
        {
            string value;
            return (Call("get " + name, out value) == AMTSTATUS.AMT_STATUS_SUCCESS) ? value : null;
        }

        public void Dispose() { open = false; }
    }

    public class HeciMeInfo
    {
        public enum ProvisioningStateEnum { PreProvisioning = 0, InProvisioning = 1, PostProvisioning = 2, Error }
        public enum RandomGeneratorStatus { Initialized = 0, InitializationPending = 1, NotInitialized = 2, Error }

        private HeciWrapper engine;

        internal HeciMeInfo(HeciWrapper engine) { this.engine = engine; }

        // Whether the management firmware answers at all.
        public HeciWrapper.AMTSTATUS GetAmtState() { string state; return engine.Call("get ProvisioningState", out state); }

        public MeProvisioningMode GetProvisioningMode()
        {
            string mode = engine.Get("ProvisioningMode");
            return (mode == null) ? null : new MeProvisioningMode { ProvisioningMode = mode };
        }

        public ProvisioningStateEnum GetProvisioningState()
        {
            int state;
            return int.TryParse(engine.Get("ProvisioningState"), out state) ? (ProvisioningStateEnum)state : ProvisioningStateEnum.Error;
        }

        public MeMacAddresses GetMacAddresses()
        {
            string host = engine.Get("HostMac"), dedicated = engine.Get("DedicatedMac");
            return (host == null) ? null : new MeMacAddresses { Host = Mac(host), Dedicated = Mac(dedicated) };
        }

        private static byte[] Mac(string text)
        {
            if (string.IsNullOrEmpty(text)) return null;
            string[] parts = text.Split(':');
            return Array.ConvertAll(parts, p => Convert.ToByte(p, 16));
        }

        public bool GetZeroTouchEnabled() { return engine.Get("ZeroTouchEnabled") == "1"; }

        public string GetPkiFqdnSuffix() { return NullIfEmpty(engine.Get("PkiFqdnSuffix")); }

        public RandomGeneratorStatus GetRandomGeneratorStatus()
        {
            int status;
            return int.TryParse(engine.Get("RandomGeneratorStatus"), out status) ? (RandomGeneratorStatus)status : RandomGeneratorStatus.Error;
        }

        public string GetConfigurationServerFqdn() { return NullIfEmpty(engine.Get("ConfigurationServerFqdn")); }

        // Tab-separated: TLS mode, TLS start time, server address, secure DNS, server name, OEM default, host initiated.
        public MeAuditRecord GetAuditRecord()
        {
            string record = NullIfEmpty(engine.Get("AuditRecord"));
            if (record == null) return null;
            string[] f = record.Split('\t');
            return new MeAuditRecord { ProvisioningTLSMode = f[0], TlsStartTime = DateTime.Parse(f[1], CultureInfo.InvariantCulture), ProvServerIP = f[2], SecureDNS = f[3] == "1", ProvServerFQDN = f[4], IsOemDefault = f[5] == "1", HostInitiated = f[6] == "1" };
        }

        // The trusted root certificate hashes, '|' between entries; each tab-separated: name, algorithm, hash in hex, default, active.
        public MeHashEntry[] EnumerateHashHandles()
        {
            string hashes = NullIfEmpty(engine.Get("Hashes"));
            if (hashes == null) return new MeHashEntry[0];
            return Array.ConvertAll(hashes.Split('|'), h =>
            {
                string[] f = h.Split('\t');
                return new MeHashEntry { Name = f[0], HashAlgorithm = f[1], Hash = SoapHexBinary.Parse(f[2]).Value, IsDefault = f[3] == "1", IsActive = f[4] == "1" };
            });
        }

        // The user name and password of the account that the engine keeps for the local system.
        public string[] GetLocalSystemAccount()
        {
            string account = NullIfEmpty(engine.Get("LocalSystemAccount"));
            return (account == null) ? null : account.Split('\t');
        }

        private static string NullIfEmpty(string text) { return string.IsNullOrEmpty(text) ? null : text; }
    }

    public class MeCoreVersions { public string BiosVersion; public Hashtable Versions; }
    public class MeProvisioningMode { public string ProvisioningMode; }
    public class MeMacAddresses { public byte[] Host, Dedicated; }
    public class MeAuditRecord { public string ProvisioningTLSMode, ProvServerIP, ProvServerFQDN; public DateTime TlsStartTime; public bool SecureDNS, IsOemDefault, HostInitiated; }
    public class MeHashEntry { public string Name, HashAlgorithm; public byte[] Hash; public bool IsDefault, IsActive; }
}
