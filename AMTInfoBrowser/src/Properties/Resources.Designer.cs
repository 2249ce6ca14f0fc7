namespace AMT_Info_Browser.Properties
{
    using System;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute(), global::System.Runtime.CompilerServices.CompilerGeneratedAttribute(), global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal class Resources
    {
        private static System.Resources.ResourceManager resourceMan;

        private static System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode"), global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(AMT_Info_Browser.Properties.Resources.resourceMan, null))
                {
                    System.Resources.ResourceManager manager = new System.Resources.ResourceManager("AMT_Info_Browser.Properties.Resources", typeof(AMT_Info_Browser.Properties.Resources).Assembly);
                    AMT_Info_Browser.Properties.Resources.resourceMan = manager;
                }
                return AMT_Info_Browser.Properties.Resources.resourceMan;
            }
        }

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode"), global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.resourceCulture;
            }
            set
            {
                AMT_Info_Browser.Properties.Resources.resourceCulture = value;
                return;
            }
        }

        internal static string Abortconnection
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Abortconnection", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Account_Num_Multiple
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Account_Num_Multiple", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Account_Num_None
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Account_Num_None", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Account_Num_One
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Account_Num_One", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string ACL_Access_Any
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("ACL_Access_Any", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string ACL_Access_Local
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("ACL_Access_Local", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string ACL_Access_Network
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("ACL_Access_Network", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string ACL_Realm_All
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("ACL_Realm_All", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string ACL_Realm_Multiple
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("ACL_Realm_Multiple", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string ACL_Realm_None
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("ACL_Realm_None", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string ACL_Realm_One
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("ACL_Realm_One", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string AlertMessagesAllowed
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("AlertMessagesAllowed", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string AssetComputerSystem
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("AssetComputerSystem", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string AssetEmpty
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("AssetEmpty", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string AssetIdentifier
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("AssetIdentifier", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string AssetManufacturer
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("AssetManufacturer", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string AssetMediaDevices
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("AssetMediaDevices", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string AssetMediaNumber
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("AssetMediaNumber", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string AssetMegabytes
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("AssetMegabytes", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string AssetMemory
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("AssetMemory", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string AssetMemoryNumber
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("AssetMemoryNumber", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string AssetMotherboard
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("AssetMotherboard", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string AssetProcessorNumber
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("AssetProcessorNumber", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string AssetProcessors
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("AssetProcessors", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string AssetProduct
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("AssetProduct", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string AssetSerialNumber
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("AssetSerialNumber", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string AssetVersion
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("AssetVersion", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string BIOSversionunknownlabel
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("BIOSversionunknownlabel", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Bootbiosconfirmation
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Bootbiosconfirmation", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Bootbiosconfirmationtle
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Bootbiosconfirmationtle", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Bootbiosfailmsg
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Bootbiosfailmsg", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Bootbiosfailmsgtle
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Bootbiosfailmsgtle", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Cdisomsg
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Cdisomsg", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Chknwconfigmsg
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Chknwconfigmsg", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Chknwconfigmsgtle
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Chknwconfigmsgtle", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Closebutton
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Closebutton", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap Computer2
        {
            get
            {
                object obj = AMT_Info_Browser.Properties.Resources.ResourceManager.GetObject("Computer2", AMT_Info_Browser.Properties.Resources.resourceCulture);
                return (System.Drawing.Bitmap)obj;
            }
        }

        internal static string Connectbutton
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Connectbutton", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Connectionstatus1
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Connectionstatus1", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Connectionstatus2
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Connectionstatus2", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Connectionstatus3
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Connectionstatus3", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Currentstatelabel
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Currentstatelabel", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string DHCPwarningmsg
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("DHCPwarningmsg", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string DHCPwarningmsgtle
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("DHCPwarningmsgtle", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Disconnectbutton
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Disconnectbutton", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string EnableAMTtitle
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("EnableAMTtitle", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Enterhostnamemsg
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Enterhostnamemsg", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Enterpasswordmsg
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Enterpasswordmsg", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Enterusernamemsg
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Enterusernamemsg", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Erasefailedmsg
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Erasefailedmsg", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Erasefailtle
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Erasefailtle", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Erasemsgtle
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Erasemsgtle", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Erasesuccessmsg
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Erasesuccessmsg", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string ErrorcommunicatePC
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("ErrorcommunicatePC", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Errorexportexcelmsg
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Errorexportexcelmsg", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Errorexportexcelmsgtle
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Errorexportexcelmsgtle", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string ErrorNVRAMmsg
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("ErrorNVRAMmsg", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string ErrorNVRAMmsgtle
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("ErrorNVRAMmsgtle", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap EventLog
        {
            get
            {
                object obj = AMT_Info_Browser.Properties.Resources.ResourceManager.GetObject("EventLog", AMT_Info_Browser.Properties.Resources.resourceCulture);
                return (System.Drawing.Bitmap)obj;
            }
        }

        internal static string Eventlogclearfailmsg
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Eventlogclearfailmsg", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Exception
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Exception", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Exception_Sink
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Exception_Sink", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Exportcompletedmsg
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Exportcompletedmsg", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Exportcompletedmsgtle
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Exportcompletedmsgtle", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Exportfailmsg
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Exportfailmsg", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Exportfailmsgtle
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Exportfailmsgtle", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Fileemptymsg
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Fileemptymsg", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Fileemptymsgtitle
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Fileemptymsgtitle", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Fileerroemsgtle
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Fileerroemsgtle", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Fileerrormsg
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Fileerrormsg", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Filenameerroetle
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Filenameerroetle", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Filenameerrormsg
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Filenameerrormsg", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Filenotopenmsg
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Filenotopenmsg", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Fileopenerror
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Fileopenerror", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Fileopenerrortle
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Fileopenerrortle", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Filtercreationfailmsg
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Filtercreationfailmsg", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Floppyimgmsg
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Floppyimgmsg", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap Header_Center
        {
            get
            {
                object obj = AMT_Info_Browser.Properties.Resources.ResourceManager.GetObject("Header_Center", AMT_Info_Browser.Properties.Resources.resourceCulture);
                return (System.Drawing.Bitmap)obj;
            }
        }

        internal static System.Drawing.Bitmap Header_intel
        {
            get
            {
                object obj = AMT_Info_Browser.Properties.Resources.ResourceManager.GetObject("Header_intel", AMT_Info_Browser.Properties.Resources.resourceCulture);
                return (System.Drawing.Bitmap)obj;
            }
        }

        internal static System.Drawing.Bitmap Header_New01
        {
            get
            {
                object obj = AMT_Info_Browser.Properties.Resources.ResourceManager.GetObject("Header_New01", AMT_Info_Browser.Properties.Resources.resourceCulture);
                return (System.Drawing.Bitmap)obj;
            }
        }

        internal static string Imageselect
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Imageselect", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Imageselecttitle
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Imageselecttitle", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string IntelAMTComputers
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("IntelAMTComputers", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap IntelLogo
        {
            get
            {
                object obj = AMT_Info_Browser.Properties.Resources.ResourceManager.GetObject("IntelLogo", AMT_Info_Browser.Properties.Resources.resourceCulture);
                return (System.Drawing.Bitmap)obj;
            }
        }

        internal static System.Drawing.Bitmap key
        {
            get
            {
                object obj = AMT_Info_Browser.Properties.Resources.ResourceManager.GetObject("key", AMT_Info_Browser.Properties.Resources.resourceCulture);
                return (System.Drawing.Bitmap)obj;
            }
        }

        internal static string LanguagesChanging
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("LanguagesChanging", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string LanguagesTitle
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("LanguagesTitle", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string linkHTTPInterface
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("linkHTTPInterface", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Loading
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Loading", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Lookupbutton
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Lookupbutton", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string MainForm_DiscoveryBtn_Start
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("MainForm_DiscoveryBtn_Start", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string MainForm_DiscoveryBtn_Stop
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("MainForm_DiscoveryBtn_Stop", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string MainForm_Reg_ErrStr
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("MainForm_Reg_ErrStr", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string MainForm_RegSetting
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("MainForm_RegSetting", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap Mesh
        {
            get
            {
                object obj = AMT_Info_Browser.Properties.Resources.ResourceManager.GetObject("Mesh", AMT_Info_Browser.Properties.Resources.resourceCulture);
                return (System.Drawing.Bitmap)obj;
            }
        }

        internal static System.Drawing.Bitmap MeshCentral
        {
            get
            {
                object obj = AMT_Info_Browser.Properties.Resources.ResourceManager.GetObject("MeshCentral", AMT_Info_Browser.Properties.Resources.resourceCulture);
                return (System.Drawing.Bitmap)obj;
            }
        }

        internal static System.Drawing.Bitmap MeshCentral2
        {
            get
            {
                object obj = AMT_Info_Browser.Properties.Resources.ResourceManager.GetObject("MeshCentral2", AMT_Info_Browser.Properties.Resources.resourceCulture);
                return (System.Drawing.Bitmap)obj;
            }
        }

        internal static System.Drawing.Bitmap MeshCentralSmall
        {
            get
            {
                object obj = AMT_Info_Browser.Properties.Resources.ResourceManager.GetObject("MeshCentralSmall", AMT_Info_Browser.Properties.Resources.resourceCulture);
                return (System.Drawing.Bitmap)obj;
            }
        }

        internal static System.Drawing.Bitmap MeshCentralTitle
        {
            get
            {
                object obj = AMT_Info_Browser.Properties.Resources.ResourceManager.GetObject("MeshCentralTitle", AMT_Info_Browser.Properties.Resources.resourceCulture);
                return (System.Drawing.Bitmap)obj;
            }
        }

        internal static string MsgBox_NeedPermission
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("MsgBox_NeedPermission", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string MsgBox_NeedPermission_Title
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("MsgBox_NeedPermission_Title", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Networkerrormsg
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Networkerrormsg", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Networkerrormsgtle
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Networkerrormsgtle", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap NetworkMap
        {
            get
            {
                object obj = AMT_Info_Browser.Properties.Resources.ResourceManager.GetObject("NetworkMap", AMT_Info_Browser.Properties.Resources.resourceCulture);
                return (System.Drawing.Bitmap)obj;
            }
        }

        internal static System.Drawing.Bitmap NetworkPolicies
        {
            get
            {
                object obj = AMT_Info_Browser.Properties.Resources.ResourceManager.GetObject("NetworkPolicies", AMT_Info_Browser.Properties.Resources.resourceCulture);
                return (System.Drawing.Bitmap)obj;
            }
        }

        internal static string NetworkSettingDHCPPrompt
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("NetworkSettingDHCPPrompt", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Noadaptererrormsg
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Noadaptererrormsg", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Noadaptererrormsgtle
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Noadaptererrormsgtle", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Nodatamsg
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Nodatamsg", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Nodatamsgtle
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Nodatamsgtle", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string NodataNVRAM
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("NodataNVRAM", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string NOdatatle
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("NOdatatle", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Node_AMTSys_AbortConn
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Node_AMTSys_AbortConn", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Node_AMTSys_Conn
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Node_AMTSys_Conn", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Node_AMTSys_Disabled
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Node_AMTSys_Disabled", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Node_AMTSys_Discon
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Node_AMTSys_Discon", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Node_AMTSys_Enabled
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Node_AMTSys_Enabled", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Node_AMTSys_IdleTimeOut_0
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Node_AMTSys_IdleTimeOut_0", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Node_AMTSys_IdleTimeOut_01_Format
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Node_AMTSys_IdleTimeOut_01_Format", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Node_AMTSys_IdleTimeOut_02_Format
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Node_AMTSys_IdleTimeOut_02_Format", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Node_AMTSys_IdleTimeOut_1
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Node_AMTSys_IdleTimeOut_1", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Node_AMTSys_IdleTimeOut_2
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Node_AMTSys_IdleTimeOut_2", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Node_AMTSys_NA
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Node_AMTSys_NA", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Node_AMTSys_NoProf
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Node_AMTSys_NoProf", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Node_AMTSys_Prof
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Node_AMTSys_Prof", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Node_AMTSys_Prof_Format
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Node_AMTSys_Prof_Format", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Node_AMTSys_RadioOff
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Node_AMTSys_RadioOff", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Node_AMTSys_RadioOn
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Node_AMTSys_RadioOn", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Node_AMTSys_StaUnk
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Node_AMTSys_StaUnk", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Node_AMTSys_UnsuppFeat
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Node_AMTSys_UnsuppFeat", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string NotSpecified
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("NotSpecified", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string NVRAMaccessGrp
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("NVRAMaccessGrp", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string NVRAMfullmsg
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("NVRAMfullmsg", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string NVRAMfullmsgtle
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("NVRAMfullmsgtle", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string NVRAMwriteerrormsg
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("NVRAMwriteerrormsg", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string NVRAMwriteerrormsg2
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("NVRAMwriteerrormsg2", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string NVRAMwriteerrormsgtle
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("NVRAMwriteerrormsgtle", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string NWsettingerrormsg
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("NWsettingerrormsg", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string NWsettingerrormsgtle
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("NWsettingerrormsgtle", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string NWsettingfail
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("NWsettingfail", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Opernotpermittle
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Opernotpermittle", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Opernotpremitmsg
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Opernotpremitmsg", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Origerrormsg
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Origerrormsg", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap Padlock2
        {
            get
            {
                object obj = AMT_Info_Browser.Properties.Resources.ResourceManager.GetObject("Padlock2", AMT_Info_Browser.Properties.Resources.resourceCulture);
                return (System.Drawing.Bitmap)obj;
            }
        }

        internal static System.Drawing.Bitmap People
        {
            get
            {
                object obj = AMT_Info_Browser.Properties.Resources.ResourceManager.GetObject("People", AMT_Info_Browser.Properties.Resources.resourceCulture);
                return (System.Drawing.Bitmap)obj;
            }
        }

        internal static string Permission_Add
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Permission_Add", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Permission_Update
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Permission_Update", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Powercycleconfirmation
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Powercycleconfirmation", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Powercycleconfirmation2
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Powercycleconfirmation2", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Powercycleconfirmationtle
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Powercycleconfirmationtle", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Powercyclefail
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Powercyclefail", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Powerdownconfirmation
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Powerdownconfirmation", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Powerdownconfirmationtle
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Powerdownconfirmationtle", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Powerdownfailmsg
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Powerdownfailmsg", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Powerdowntconfirmationmsg2
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Powerdowntconfirmationmsg2", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Powerupconfirmationmsg
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Powerupconfirmationmsg", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Powerupconfirmationmsg2
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Powerupconfirmationmsg2", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Powerupconfirmationmsgtle
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Powerupconfirmationmsgtle", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Powerupfailmsg
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Powerupfailmsg", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Readerrormsg
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Readerrormsg", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Readerrormsgtle
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Readerrormsgtle", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Reconnectsystempromt
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Reconnectsystempromt", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Reconnectsystemtitle
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Reconnectsystemtitle", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Redirectfilemsg
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Redirectfilemsg", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Redirectfilemsg1
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Redirectfilemsg1", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string RemoteDesktopAccess
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("RemoteDesktopAccess", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string RemoteFileSystemAccess
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("RemoteFileSystemAccess", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string RemoteLocationAccess
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("RemoteLocationAccess", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string RemoteManagementAccess
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("RemoteManagementAccess", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string RemoteTerminalAccess
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("RemoteTerminalAccess", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Removeselectitemmsg
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Removeselectitemmsg", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Removeselectitemmsgtle
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Removeselectitemmsgtle", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Resetconfirmationmsg
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Resetconfirmationmsg", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Resetconfirmationmsg2
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Resetconfirmationmsg2", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Resetconfirmationmsgtle
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Resetconfirmationmsgtle", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Resetfailmsg
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Resetfailmsg", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string ResetOffOperations
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("ResetOffOperations", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string SDremoveandtryagainmsg
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("SDremoveandtryagainmsg", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap Service24x2
        {
            get
            {
                object obj = AMT_Info_Browser.Properties.Resources.ResourceManager.GetObject("Service24x2", AMT_Info_Browser.Properties.Resources.resourceCulture);
                return (System.Drawing.Bitmap)obj;
            }
        }

        internal static System.Drawing.Bitmap Service24x3
        {
            get
            {
                object obj = AMT_Info_Browser.Properties.Resources.ResourceManager.GetObject("Service24x3", AMT_Info_Browser.Properties.Resources.resourceCulture);
                return (System.Drawing.Bitmap)obj;
            }
        }

        internal static string SlashSeperator
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("SlashSeperator", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string SleepOperations
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("SleepOperations", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Startscanbutton
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Startscanbutton", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Stopscanbtton
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Stopscanbtton", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap SystemConfig
        {
            get
            {
                object obj = AMT_Info_Browser.Properties.Resources.ResourceManager.GetObject("SystemConfig", AMT_Info_Browser.Properties.Resources.resourceCulture);
                return (System.Drawing.Bitmap)obj;
            }
        }

        internal static string TcpRelayOperations
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("TcpRelayOperations", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Useraccunknownlabel
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Useraccunknownlabel", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Verifyconnchkmsg
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Verifyconnchkmsg", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Verifyconnchkmsgtle
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Verifyconnchkmsgtle", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string VersionStr
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("VersionStr", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string Versionunknownlbl
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("Versionunknownlbl", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string ViewPermissionbutton
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("ViewPermissionbutton", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static string WakeupOperations
        {
            get
            {
                return AMT_Info_Browser.Properties.Resources.ResourceManager.GetString("WakeupOperations", AMT_Info_Browser.Properties.Resources.resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap WarningIcon
        {
            get
            {
                object obj = AMT_Info_Browser.Properties.Resources.ResourceManager.GetObject("WarningIcon", AMT_Info_Browser.Properties.Resources.resourceCulture);
                return (System.Drawing.Bitmap)obj;
            }
        }
    }
}
