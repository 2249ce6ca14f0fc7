using System;
using System.Xml.Serialization;
using Microsoft.Win32;
using System.Collections;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;
using System.Net;

namespace MeshInterface
{
    /// <summary>
    /// Contains the information about a MeSH service where MeSH agent can connect to.
    /// </summary>
    [Serializable()]
    public class MeshServiceInfo
    {
        /// <summary>
        /// Contains CIRA connection information
        /// </summary>
        [Serializable()]
        public class CiraInformation
        {
            /// <summary>
            /// The CIRA root certificate
            /// </summary>
            public System.Security.Cryptography.X509Certificates.X509Certificate2 RootCertificate;

            /// <summary>
            /// The address of the CIRA server
            /// </summary>
            public System.Net.IPAddress Address = null;

            /// <summary>
            /// The hostname of the CIRA server
            /// </summary>
            public string Hostname = null;

            /// <summary>
            /// The port of the CIRA server
            /// </summary>
            public int Port;

            /// <summary>
            /// Constructor for CIRA connection string
            /// </summary>
            public CiraInformation(String RootCertificateHex, IPAddress Address, String Hostname, int Port)
            {
                RootCertificate = new X509Certificate2(MeshUtils.HexToBytes(RootCertificateHex));
                this.Address = Address;
                this.Hostname = Hostname;
                this.Port = Port;
            }
        }

        /// <summary>
        /// Contains the MeSH master root certificate in hex
        /// </summary>
        public static string MeshcentralMasterRootHex = "308202E2308201CA020900F0CED1D911C8459B300D06092A864886F70D01010505003033310B3009060355040613027573310F300D060355040A130673616D706C65311330110603550403130A4D6173746572526F6F74301E170D3039313132343030313034355A170D3239313131393030313034355A3033310B3009060355040613027573310F300D060355040A130673616D706C65311330110603550403130A4D6173746572526F6F7430820122300D06092A864886F70D01010105000382010F003082010A0282010100E2CC50FACA4D15EE9495707739A3B4AACDB3CADD3539AECD85B2E60A6A2555BEF264E4602CF636C71D18A2B1637F9ABF27C67C128C09271F203F870FB6A3BE3C9A43337491869575510AE14F6189E6D2AC8782F4488B144FDFA0D5F86E22F4F841A5731492628F5B113C3060B9F6759977FFEEE1BA66FB777ABBE86B973F33C66E0048782A3856C71A4D3A6C1E4AD097DC0E6C2E27F3B0883B9FF13A45025112CB5D0014C1E550D524034D40F7A537CB54A78C9A6EF7EE2D10DE336E27FB6030768D9964816448DBB74EF3C0DB0CD22D70C80004D707ACFCB3F4F72EA2B12C4FF99DDCCF9C5FA9F3856EAA7C9D9FD07709E910A1F724EA014B76902C3512678B0203010001300D06092A864886F70D010105050003820101006868448657A361D1078DB91872AC3C421D69DE179FCE5735EF40BA1F506FCEDAFE89D383FAC3856EFD76602B1F5C57F49917ABCF2AD30AB60A23A3BA960E4024C3732809160294E01D824824ADAC6EB7E4CD36CFCA40FA929F95BF784859FD1DF22EE9242C0F4AA61CE81F2C8DD77387EB375E9CED516D69DF5FB377170E71DAADB46D1A54BB7D1980F7ED37E0C176A4830CC887E9242F78E699BC52EA7235DFBB39DD880D62A20D885131E8460B51848AD59EE7E239EC18C32E4B95B06519B651EC0693CEAB66CBD598DCEFF29B62AB91866938A2FB4A9A4186B6B6D7E690F7A21E5189432F8300945C72D3F657D62ABCF71B3758BFB7C7A39FE7F72C383E74";

        public static MeshServiceInfo MeshCentral = null;
        public static MeshServiceInfo MeshCentralIntel = null;
        public static MeshServiceInfo MeshCentralDev = null;
        public static CiraInformation MeshCentralCira = null;
        public static CiraInformation MeshCentralIntelCira = null;
        public static CiraInformation MeshCentralDevCira = null; 
        public static bool ShowDebugService = false;

        /// <summary>
        /// Default well known services
        /// </summary>
        internal static MeshServiceInfo[] KnownServicesPublic;
        internal static MeshServiceInfo[] KnownServicesIntranet;
        internal static MeshServiceInfo[] KnownServicesDebug;

        /// <summary>
        /// Holds the certificate chain of each mesh swarm server
        /// </summary>
        public static Hashtable SwarmServerCertChains = new Hashtable();

        static MeshServiceInfo()
        {
            MeshCentralCira = new CiraInformation(MeshcentralMasterRootHex, null, "swarm-public.example", 8080);
            MeshCentralIntelCira = new CiraInformation(MeshcentralMasterRootHex, null, "swarm-corp.example", 8080);
            MeshCentralDevCira = new CiraInformation(MeshcentralMasterRootHex, null, "devbox.swarm-corp.example", 8080);
            MeshCentral = new MeshServiceInfo("Swarm-public.example", "swarm-public.example", 8080, "4A7B79B4819C42D976DFE81A7889D11CE666E3D8882F53A7271A1BAE39E0D8E4", new Uri("https://swarm-public.example"), false, MeshCentralCira);
            MeshCentralIntel = new MeshServiceInfo("Swarm-corp.example", "swarm-corp.example", 8080, "4A7B79B4819C42D976DFE81A7889D11CE666E3D8882F53A7271A1BAE39E0D8E4", new Uri("https://swarm-corp.example"), true, MeshCentralIntelCira);
            MeshCentralDev = new MeshServiceInfo("Meshcentral (Dev)", "devbox", 8080, "EAE73BA54A745670DE651A6312A4D62AECD7299A9D7A5A3F829B23FE65F62958", new Uri("http://devbox"), false, MeshCentralDevCira);
            KnownServicesPublic = new MeshServiceInfo[] { MeshCentral };
            KnownServicesIntranet = new MeshServiceInfo[] { MeshCentral, MeshCentralIntel };
            KnownServicesDebug = new MeshServiceInfo[] { MeshCentral, MeshCentralIntel, MeshCentralDev };
        }
		
        /// <summary>
        /// The mesh service URL name
        /// </summary>
        public string Name;

        /// <summary>
        /// The mesh service URL name if TCP is used
        /// </summary>
        public string Host;

        /// <summary>
        /// The mesh service URL port if TCP is used
        /// </summary>
        public int Port;

        /// <summary>
        /// The mesh service endpoint if TCP is used
        /// </summary>
        public IPEndPoint EndPoint;

        /// <summary>
        /// The root certificate hash of the mesh swarm server
        /// </summary>
        public string Hash;

        /// <summary>
        /// The mesh swarm server URL
        /// </summary>
        public Uri Url;

        /// <summary>
        /// True if the mesh server requires domain authentication
        /// </summary>
        public bool DomainAuth;

        /// <summary>
        /// The CIRA connection information
        /// </summary>
        public MeshServiceInfo.CiraInformation CiraInfo = null;

        /// <summary>
        /// The connection info as a String
        /// </summary>
        /// <returns>The connection info as a String</returns>
        public override String ToString()
        {
            return Name;
        }

        /// <summary>
        /// Get the list of known mesh services in this registry
        /// </summary>
        /// <returns>The list of known mesh services</returns>
        public static MeshServiceInfo[] KnownServices
        {
            get
            {
                MeshServiceInfo[] customservices = GetCustomServices();
                // The debug service is in the third list only.
                if (customservices == null)
                {
                    if (ShowDebugService == true) return MeshServiceInfo.KnownServicesDebug; else if (MeshUtils.IsIntelIntranet()) return MeshServiceInfo.KnownServicesIntranet; else return MeshServiceInfo.KnownServicesPublic;
                }
                else
                {
                    List<MeshServiceInfo> svrs = new List<MeshServiceInfo>();
                    if (ShowDebugService == true) svrs.AddRange(MeshServiceInfo.KnownServicesDebug); else if (MeshUtils.IsIntelIntranet()) svrs.AddRange(MeshServiceInfo.KnownServicesIntranet); else svrs.AddRange(MeshServiceInfo.KnownServicesPublic);
                    svrs.AddRange(customservices);
                    return svrs.ToArray();
                }
            }
        }

        /// <summary>
        /// Gets the certificate chain stored for a mesh service
        /// </summary>
        /// <returns>The certificate chain, or null if none is stored</returns>
        public static System.Security.Cryptography.X509Certificates.X509Chain GetCertChain(MeshServiceInfo service)
        {
            return (System.Security.Cryptography.X509Certificates.X509Chain)SwarmServerCertChains[service];
        }

        /// <summary>
        /// Returns corresponing service info from the specified hostname and hash. Returns null if not found.
        /// </summary>
        public static MeshServiceInfo GetServiceInfoFromHash(string hash, string dns)
        {
            foreach (MeshServiceInfo i in MeshServiceInfo.KnownServicesIntranet)
            {
                if ((i.Hash == hash) && (string.Compare(dns, i.Host, true) == 0)) return i;
            }
            foreach (MeshServiceInfo i in MeshServiceInfo.KnownServicesIntranet)
            {
                if (i.Hash == hash) return i;
            }
            return null;
        }

        /// <summary>
        /// Constructor when MeSH service is based on hostname
        /// </summary>
        /// <param name="name">MeSH service friendly name</param>
        /// <param name="host">MeSH service hostname</param>
        /// <param name="port">MeSH service port number</param>
        /// <param name="hash">MeSH service hash</param>
        /// <param name="domainauth">If the MeSH service requires domain authentication</param>
        public MeshServiceInfo(String name, String host, int port, String hash, Uri url, bool domainauth, CiraInformation CiraInfo)
        {
            Name = name;
            Host = host;
            Port = port;
            Hash = hash;
            Url = url;
            DomainAuth = domainauth;
            this.CiraInfo = CiraInfo;

            if ((this.CiraInfo == null) && (MeshServiceInfo.KnownServicesIntranet != null))
            {
                // Find the CIRA information by looking at known services
                foreach (MeshServiceInfo si in MeshServiceInfo.KnownServicesIntranet)
                {
                    if ((si.Hash == hash) && (si.Host == host))
                    {
                        this.CiraInfo = si.CiraInfo;
                    }
                }
            }
        }

        /// <summary>
        /// Constructor when MeSH service is based on IPEndpoint
        /// </summary>
        /// <param name="name">MeSH service friendly name</param>
        /// <param name="endPoint">MeSH service endpoint</param>
        /// <param name="hash">MeSH service hash</param>
        /// <param name="domainauth">If the MeSH service requires domain authentication</param>
        public MeshServiceInfo(String name, IPEndPoint endPoint, String hash, Uri url, bool domainauth, CiraInformation CiraInfo)
        {
            Name = name;
            EndPoint = endPoint;
            Hash = hash;
            Url = url;
            DomainAuth = domainauth;
            this.CiraInfo = CiraInfo;

            if ((this.CiraInfo == null) && (MeshServiceInfo.KnownServicesIntranet != null))
            {
                // Find the CIRA information by looking at known services
                foreach (MeshServiceInfo si in MeshServiceInfo.KnownServicesIntranet)
                {
                    if ((si.Hash == hash) && (si.Url.ToString() == url.ToString()))
                    {
                        this.CiraInfo = si.CiraInfo;
                    }
                }
            }
        }

        /// <summary>
        /// Retrieves the custom mesh services stored in the registry
        /// </summary>
        /// <returns>The list of custom mesh services</returns>
        public static MeshServiceInfo[] GetCustomServices()
        {
            RegistryKey k = Registry.CurrentUser.OpenSubKey("Software", true);
            k.CreateSubKey("Open Source").Close();
            RegistryKey k2 = k.OpenSubKey("Open Source", true);
            k2.CreateSubKey("Meshcentral").Close();
            RegistryKey k3 = k2.OpenSubKey("Meshcentral", true);
            string b = (string)k3.GetValue("CustomServers", null);
            k.Close();
            k2.Close();
            k3.Close();
            if (string.IsNullOrEmpty(b)) return new MeshServiceInfo[0];
            return (MeshServiceInfo[])MeshUtils.UnserializeBinary(MeshUtils.HexToBytes(b));
        }

        /// <summary>
        /// Stores the list of custom mesh services in the registry.
        /// </summary>
        /// <param name="services">The services to store</param>
        public static void SetCustomServices(MeshServiceInfo[] services)
        {
            string hex = MeshUtils.BytesToHex(MeshUtils.SerializeBinary(services));
            RegistryKey k = Registry.CurrentUser.OpenSubKey("Software", true);
            k.CreateSubKey("Open Source").Close();
            RegistryKey k2 = k.OpenSubKey("Open Source", true);
            k2.CreateSubKey("Meshcentral").Close();
            RegistryKey k3 = k2.OpenSubKey("Meshcentral", true);
            k3.SetValue("CustomServers", hex);
            k.Close();
            k2.Close();
            k3.Close();
        }

        /// <summary>
        /// Adds a new services to the current mesh services
        /// </summary>
        public static void AddCustomService(MeshServiceInfo service)
        {
            List<MeshServiceInfo> svrs = new List<MeshServiceInfo>();
            MeshServiceInfo[] currentservices = GetCustomServices();
            if (currentservices != null) svrs.AddRange(currentservices);
            MeshServiceInfo serviceToDelete = null;
            foreach (MeshServiceInfo i in svrs) { if (string.Compare(i.Name, service.Name, true) == 0) serviceToDelete = i; }
            if (serviceToDelete != null) svrs.Remove(serviceToDelete);
            svrs.Add(service);
            SetCustomServices(svrs.ToArray());
        }

        /// <summary>
        /// Removes an entry from the list of services
        /// </summary>
        public static void RemoveCustomService(MeshServiceInfo service)
        {
            List<MeshServiceInfo> svrs = new List<MeshServiceInfo>();
            MeshServiceInfo[] currentservices = GetCustomServices();
            if (currentservices == null) return;
            svrs.AddRange(currentservices);
            MeshServiceInfo serviceToDelete = null;
            foreach (MeshServiceInfo i in svrs) { if (string.Compare(i.Name, service.Name, true) == 0) serviceToDelete = i; }
            if (serviceToDelete != null) svrs.Remove(serviceToDelete);
            SetCustomServices(svrs.ToArray());
        }

    }
}
