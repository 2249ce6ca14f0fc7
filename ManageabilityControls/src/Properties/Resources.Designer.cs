namespace ManageabilityControls.Properties
{
    using System;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute(), global::System.Runtime.CompilerServices.CompilerGeneratedAttribute(), global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal class Resources
    {
        private static System.Resources.ResourceManager resourceMan;

        private static System.Globalization.CultureInfo resourceCulture;

        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null)) resourceMan = new System.Resources.ResourceManager("ManageabilityControls.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string NotSupported
        {
            get { return ResourceManager.GetString("NotSupported", resourceCulture); }
        }

        internal static string NotAdministrator
        {
            get { return ResourceManager.GetString("NotAdministrator", resourceCulture); }
        }

        internal static string Versions
        {
            get { return ResourceManager.GetString("Versions", resourceCulture); }
        }

        internal static string HeciVersion
        {
            get { return ResourceManager.GetString("HeciVersion", resourceCulture); }
        }

        internal static string BiosVersion
        {
            get { return ResourceManager.GetString("BiosVersion", resourceCulture); }
        }

        internal static string Provisioning
        {
            get { return ResourceManager.GetString("Provisioning", resourceCulture); }
        }

        internal static string ProvisioningMode
        {
            get { return ResourceManager.GetString("ProvisioningMode", resourceCulture); }
        }

        internal static string ProvisioningState
        {
            get { return ResourceManager.GetString("ProvisioningState", resourceCulture); }
        }

        internal static string HostMac
        {
            get { return ResourceManager.GetString("HostMac", resourceCulture); }
        }

        internal static string DedicatedMac
        {
            get { return ResourceManager.GetString("DedicatedMac", resourceCulture); }
        }

        internal static string RemoteConfiguration
        {
            get { return ResourceManager.GetString("RemoteConfiguration", resourceCulture); }
        }

        internal static string Enabled
        {
            get { return ResourceManager.GetString("Enabled", resourceCulture); }
        }

        internal static string Disabled
        {
            get { return ResourceManager.GetString("Disabled", resourceCulture); }
        }

        internal static string NoElement
        {
            get { return ResourceManager.GetString("NoElement", resourceCulture); }
        }

        internal static string PkiFqdnSuffix
        {
            get { return ResourceManager.GetString("PkiFqdnSuffix", resourceCulture); }
        }

        internal static string RandomGenerator
        {
            get { return ResourceManager.GetString("RandomGenerator", resourceCulture); }
        }

        internal static string ConfigurationServer
        {
            get { return ResourceManager.GetString("ConfigurationServer", resourceCulture); }
        }

        internal static string ProvisioningAuditRecord
        {
            get { return ResourceManager.GetString("ProvisioningAuditRecord", resourceCulture); }
        }

        internal static string TlsMode
        {
            get { return ResourceManager.GetString("TlsMode", resourceCulture); }
        }

        internal static string TlsStartTime
        {
            get { return ResourceManager.GetString("TlsStartTime", resourceCulture); }
        }

        internal static string ProvisioningServer
        {
            get { return ResourceManager.GetString("ProvisioningServer", resourceCulture); }
        }

        internal static string SecureDNS
        {
            get { return ResourceManager.GetString("SecureDNS", resourceCulture); }
        }

        internal static string ServerFQDN
        {
            get { return ResourceManager.GetString("ServerFQDN", resourceCulture); }
        }

        internal static string OemDefault
        {
            get { return ResourceManager.GetString("OemDefault", resourceCulture); }
        }

        internal static string HostInitiated
        {
            get { return ResourceManager.GetString("HostInitiated", resourceCulture); }
        }

        internal static string TrustedConfigurationCertificateTitle
        {
            get { return ResourceManager.GetString("TrustedConfigurationCertificateTitle", resourceCulture); }
        }

        internal static string Name
        {
            get { return ResourceManager.GetString("Name", resourceCulture); }
        }

        internal static string Hash
        {
            get { return ResourceManager.GetString("Hash", resourceCulture); }
        }

        internal static string Default
        {
            get { return ResourceManager.GetString("Default", resourceCulture); }
        }

        internal static string Active
        {
            get { return ResourceManager.GetString("Active", resourceCulture); }
        }

        internal static System.Drawing.Bitmap Chip
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("Chip", resourceCulture); }
        }

        internal static string Term_Tool_Redirect
        {
            get { return ResourceManager.GetString("Term_Tool_Redirect", resourceCulture); }
        }

        internal static string Term_BatteryPower
        {
            get { return ResourceManager.GetString("Term_BatteryPower", resourceCulture); }
        }

        internal static string Term_PluggedIn
        {
            get { return ResourceManager.GetString("Term_PluggedIn", resourceCulture); }
        }

        internal static string Term_OsLockup
        {
            get { return ResourceManager.GetString("Term_OsLockup", resourceCulture); }
        }

        internal static string Term_PowerIndicatorDisabled
        {
            get { return ResourceManager.GetString("Term_PowerIndicatorDisabled", resourceCulture); }
        }

        internal static string Term_TCP
        {
            get { return ResourceManager.GetString("Term_TCP", resourceCulture); }
        }

        internal static string Term_SetPwrState_NoMapping
        {
            get { return ResourceManager.GetString("Term_SetPwrState_NoMapping", resourceCulture); }
        }

        internal static string Term_SetPwrState_NoTCP
        {
            get { return ResourceManager.GetString("Term_SetPwrState_NoTCP", resourceCulture); }
        }

        internal static string Term_TcpRedirectTransfer
        {
            get { return ResourceManager.GetString("Term_TcpRedirectTransfer", resourceCulture); }
        }

        internal static string Term_SetPwrState_IDER_Dis
        {
            get { return ResourceManager.GetString("Term_SetPwrState_IDER_Dis", resourceCulture); }
        }

        internal static string Term_SetPwrState_IDER_Act_Format
        {
            get { return ResourceManager.GetString("Term_SetPwrState_IDER_Act_Format", resourceCulture); }
        }

        internal static string Term_SetPwrState_IDER_DT_Dis
        {
            get { return ResourceManager.GetString("Term_SetPwrState_IDER_DT_Dis", resourceCulture); }
        }

        internal static string Term_StateChgH_TLS
        {
            get { return ResourceManager.GetString("Term_StateChgH_TLS", resourceCulture); }
        }

        internal static string Term_MsgBox_StartSerial_0
        {
            get { return ResourceManager.GetString("Term_MsgBox_StartSerial_0", resourceCulture); }
        }

        internal static string Term_MsgBox_StartSerial_1
        {
            get { return ResourceManager.GetString("Term_MsgBox_StartSerial_1", resourceCulture); }
        }

        internal static string Term_SOL_Conn
        {
            get { return ResourceManager.GetString("Term_SOL_Conn", resourceCulture); }
        }

        internal static string Term_SOL_Disconn
        {
            get { return ResourceManager.GetString("Term_SOL_Disconn", resourceCulture); }
        }

        internal static string Term_Web_Conn
        {
            get { return ResourceManager.GetString("Term_Web_Conn", resourceCulture); }
        }

        internal static string Term_Web_Disconn
        {
            get { return ResourceManager.GetString("Term_Web_Disconn", resourceCulture); }
        }

        internal static string Term_Web_Err
        {
            get { return ResourceManager.GetString("Term_Web_Err", resourceCulture); }
        }

        internal static System.Drawing.Bitmap Padlock2
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("Padlock2", resourceCulture); }
        }

        internal static System.Drawing.Bitmap Harddisk1
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("Harddisk1", resourceCulture); }
        }

        internal static System.Drawing.Bitmap Harddisk2
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("Harddisk2", resourceCulture); }
        }

        internal static System.Drawing.Bitmap Harddisk3
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("Harddisk3", resourceCulture); }
        }

        internal static System.Drawing.Bitmap Harddisk4
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("Harddisk4", resourceCulture); }
        }
    }
}
