using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Net;
using AMT_Info_Browser;
using System.Windows.Forms;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using ManageabilityStack;

namespace AMT_Info_Browser
{
    public class ISDUUtils
    {
        private const int MAX_ADAPTER_NAME_LENGTH = 256;
        private const int MAX_ADAPTER_DESCRIPTION_LENGTH = 128;
        private const int MAX_ADAPTER_ADDRESS_LENGTH = 6;

        public const byte MAXLEN_PHYSADDR = 8;
        public byte[] bPhysAddr = new byte[MAXLEN_PHYSADDR];

        //Control Codes used by ISDU GUI during Remote Control operations
        #region Control_Codes

        public enum AmtRebootOption
        {
            None = 0,
            BootWithBIOS = 1,
            CyclePwrOFFOn = 2,
            Reset = 3,
            PowerUp = 4        // Power back up to whatever state Reset or CyclePwr put us in
        }

        public enum AmtImageReboot
        {
            NoImageReboot = 0,
            RebootWithFloppy = 1,
            RebootWithCDDrive = 2,
            RebootWithFloppyImage = 3,
            RebootWithCDImage = 4
        };

        public enum AmtImageRebootOptionSelected
        {
            NoImageRebootSelected = 0,
            FloppyImageSelected = 1,
            CDImageSelected = 2,
            FileImageSelected = 3
        };

        public enum AmtRemoteControlOptionSelected
        {
            NoRemoteControlSelected = 0,
            PowerOnSelected = 1,
            PowerOffSelected = 2,
            BootWithBiosSelected = 3,
            CyclePowerSelected = 4,
            WarmResetSelected = 5
        };

        public class UserOptions
        {
            public AmtRebootOption RebootOptions = AmtRebootOption.None;
            public AmtImageReboot ImageOptions = AmtImageReboot.NoImageReboot;
            public bool BootConsoleEnabled = false;
            public bool IsBootImageChecked = false;
            public bool IsBootImageEnabled = false;
            public AmtImageRebootOptionSelected ImageRebootOptionSelected = AmtImageRebootOptionSelected.NoImageRebootSelected;
            public AmtRemoteControlOptionSelected RemoteControlOptionSelected = AmtRemoteControlOptionSelected.NoRemoteControlSelected;

            public bool IsShowConsoleChecked = false;
            public bool IsShowConsoleEnabled = false;

        };
        #endregion Control_Codes

        [System.Runtime.InteropServices.DllImport("iphlpapi.dll", ExactSpelling = true)]
        public static extern int SendARP(int DestIP, int SrcIP, byte[] pMacAddr, ref int PhyAddrLen);
        private const int ARP_RETRY = 3;

        [System.Runtime.InteropServices.DllImport("iphlpapi.dll", SetLastError = true)]
        public static extern uint DeleteIpNetEntry(ref ArpEntryStruct pArpEntry);

        //This is a Utility routine used by ISDU to insert an entry in the treeview 
        static public void AddTreeNodeSorted(TreeNode root, TreeNode node)
        {
            int iCount = 0;
            foreach (TreeNode rootnode in root.Nodes)
            {
                if (0 == rootnode.Text.CompareTo(node.Text))
                {
                    return;
                }
                if (0 < rootnode.Text.CompareTo(node.Text))
                {
                    root.Nodes.Insert(iCount, node);

                    return;
                }
                iCount++;

            }
            root.Nodes.Add(node);
        }

        //This Structure defines the ARP entry structure used with the DeleteIpNetEntry interface.
        public struct ArpEntryStruct
        {
            public uint dwIndex;
            public uint dwPhysAddrLen;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = (int)MAXLEN_PHYSADDR)]
            public byte[] bPhysAddr;
            public uint dwAddr;
            public uint dwType;
        }

        //This is a utility routine used by ISDU GUI to set the ARP entry for the device.

        public static ArpEntryStruct getArpEntry(Int32 dest)
        {
            ArpEntryStruct pArpEntry = new ArpEntryStruct();
            pArpEntry.bPhysAddr = new byte[MAXLEN_PHYSADDR];
            System.Array.Copy(pArpEntry.bPhysAddr, pArpEntry.bPhysAddr, MAXLEN_PHYSADDR);
            pArpEntry.dwAddr = (uint)dest;
            pArpEntry.dwIndex = 2;
            pArpEntry.dwPhysAddrLen = MAX_ADAPTER_ADDRESS_LENGTH;
            pArpEntry.dwType = 3;
            return pArpEntry;
        }


        //This is a utility routine used by ISDU GUI to convert an IP address value to its dotted string form

        public static string GetIPAdressString(uint iData)
        {

            Byte[] abIPAddr = System.BitConverter.GetBytes(iData);
            string strConvertIpAddr = "";
            try
            {
                strConvertIpAddr = abIPAddr[3].ToString();
                strConvertIpAddr += ".";
                strConvertIpAddr += abIPAddr[2].ToString();
                strConvertIpAddr += ".";
                strConvertIpAddr += abIPAddr[1].ToString();
                strConvertIpAddr += ".";
                strConvertIpAddr += abIPAddr[0].ToString();
            }
            catch
            {
                throw;
            }
            return strConvertIpAddr;
        }

        // Circuitbreaker filters are used to pass ping packets.This groups all the constants
        // used to pass ping packet 

        //Allow ARP to pass thru, will be used later by IT
        ///<summary>This API is constructing constant ARP.This routine is self explanatory 
        ///</summary>
        /// <returns>CircuitBreakerFilterType</returns>
        public static CircuitBreakerFilterType GetAllowARP()
        {
            CircuitBreakerFilterType applyFilterARP = new CircuitBreakerFilterType();

            string strFilterName = "AllowARP";
            applyFilterARP.FilterName = strFilterName;
            applyFilterARP.FilterDirection = (ushort)AmtCircuitbreaker.FilterDirection.Inbound;
            applyFilterARP.FilterProfile = (ushort)AmtCircuitbreaker.FilterProfile.WarmSxAy;  //0<<0|1<<1 - inboundpolicy

            applyFilterARP.FilterPacket = new CircuitBreakerPacketType();

            CircuitBreakerPacketETHType ethernetPacket = new CircuitBreakerPacketETHType();
            ethernetPacket.EthernetFrameType = (ushort)AmtCircuitbreaker.EthernetFrameType.ARP;
            applyFilterARP.FilterPacket.Item = ethernetPacket;

            return applyFilterARP;
        }

        ///<summary>This API is constructing the filter allowing ping from the local subnet
        ///</summary>
        /// <returns>CircuitBreakerFilterType</returns>
        public static CircuitBreakerFilterType GetAllowPingFilter(AmtSystem computer)
        {
            CircuitBreakerFilterType applyFilterAllowPing = new CircuitBreakerFilterType();

            //Constructing Item3 Allowping
            applyFilterAllowPing.FilterName = "AllowPing";
            applyFilterAllowPing.FilterDirection = (ushort)AmtCircuitbreaker.FilterDirection.Inbound;
            applyFilterAllowPing.FilterProfile = (ushort)AmtCircuitbreaker.FilterProfile.WarmSxAy;  //0<<0|1<<1 - inboundpolicy


            applyFilterAllowPing.FilterPacket = new CircuitBreakerPacketType();

            CircuitBreakerIPv4Type ipv4 = new CircuitBreakerIPv4Type();
            ipv4.IPv4Desc = new CircuitBreakerIPv4AddressAndMaskType();

            uint dwDestinationIP;
            byte[] newDestinationIP = new byte[4];
            //code to include the local IP and Netmask

            StaticIPv4ParametersType getting_ip;
            AmtNetworkAdmin.DhcpMode mode;
            if (computer.AmtRev < AmtVersion.AMT3)
            {
                computer.Network.GetTcpIpParameters(out mode, out getting_ip);

                newDestinationIP[0] = (byte)(getting_ip.LocalAddress & 0x000000FF);
                newDestinationIP[1] = (byte)((getting_ip.LocalAddress >> 8) & 0x000000FF);
                newDestinationIP[2] = (byte)((getting_ip.LocalAddress >> 16) & 0x000000FF);
                newDestinationIP[3] = (byte)((getting_ip.LocalAddress >> 24) & 0x000000FF);
                dwDestinationIP = getting_ip.SubnetMask;
            }
            else
            {
                InterfaceDescriptorGetType currentSettings = computer.Network.Wired.GetInterfaceSettings();
                newDestinationIP[0] = (byte)(currentSettings.IPv4Parameters.LocalAddress & 0x000000FF);
                newDestinationIP[1] = (byte)((currentSettings.IPv4Parameters.LocalAddress >> 8) & 0x000000FF);
                newDestinationIP[2] = (byte)((currentSettings.IPv4Parameters.LocalAddress >> 16) & 0x000000FF);
                newDestinationIP[3] = (byte)((currentSettings.IPv4Parameters.LocalAddress >> 24) & 0x000000FF);
                dwDestinationIP = currentSettings.IPv4Parameters.SubnetMask;
            }

            ipv4.IPv4Desc.Address = newDestinationIP[3].ToString() + "." + newDestinationIP[2].ToString() + "." + newDestinationIP[1].ToString() + "." + newDestinationIP[0].ToString();
            ipv4.IPv4Desc.AddressMask = GetIPAdressString(dwDestinationIP);
            ipv4.IPv4Desc.IPAddressDirection = (ushort)AmtCircuitbreaker.Direction.IPSource;

            CircuitBreakerPacketIPType pingPacket = new CircuitBreakerPacketIPType();
            pingPacket.NextProtocol = (byte)AmtCircuitbreaker.IPProtType.Ping;
            pingPacket.NextProtocolSpecified = true;
            pingPacket.IPPacket = new CircuitBreakerIPPacketType();
            pingPacket.IPPacket.Item = ipv4;
            applyFilterAllowPing.FilterPacket.Item = pingPacket;
            return applyFilterAllowPing;
        }

        ///<summary>This API is constructing the filter blocking ping from the local subnet
        ///</summary>
        /// <returns>CircuitBreakerFilterType</returns>
        public static CircuitBreakerFilterType GetNoPingFilter(AmtSystem computer)
        {
            CircuitBreakerFilterType applyFilterNoPing = new CircuitBreakerFilterType();

            //Constructing Item4 NoPing
            string strFilterName = "NoPing";
            applyFilterNoPing.FilterName = strFilterName;
            applyFilterNoPing.FilterDirection = (ushort)AmtCircuitbreaker.FilterDirection.Inbound;
            applyFilterNoPing.FilterProfile = (ushort)AmtCircuitbreaker.FilterProfile.PowerUp;

            applyFilterNoPing.FilterPacket = new CircuitBreakerPacketType();

            CircuitBreakerIPv4Type ipv4 = new CircuitBreakerIPv4Type();
            ipv4.IPv4Desc = new CircuitBreakerIPv4AddressAndMaskType();

            //code to include the local IP and Netmask

            uint dwDestinationIP;
            byte[] newDestinationIP = new byte[4];
            //code to include the local IP and Netmask

            StaticIPv4ParametersType getting_ip;
            AmtNetworkAdmin.DhcpMode mode;
            if (computer.AmtRev < AmtVersion.AMT3)
            {
                computer.Network.GetTcpIpParameters(out mode, out getting_ip);

                newDestinationIP[0] = (byte)(getting_ip.LocalAddress & 0x000000FF);
                newDestinationIP[1] = (byte)((getting_ip.LocalAddress >> 8) & 0x000000FF);
                newDestinationIP[2] = (byte)((getting_ip.LocalAddress >> 16) & 0x000000FF);
                newDestinationIP[3] = (byte)((getting_ip.LocalAddress >> 24) & 0x000000FF);
                dwDestinationIP = getting_ip.SubnetMask;
            }
            else
            {
                InterfaceDescriptorGetType currentSettings = computer.Network.Wired.GetInterfaceSettings();
                newDestinationIP[0] = (byte)(currentSettings.IPv4Parameters.LocalAddress & 0x000000FF);
                newDestinationIP[1] = (byte)((currentSettings.IPv4Parameters.LocalAddress >> 8) & 0x000000FF);
                newDestinationIP[2] = (byte)((currentSettings.IPv4Parameters.LocalAddress >> 16) & 0x000000FF);
                newDestinationIP[3] = (byte)((currentSettings.IPv4Parameters.LocalAddress >> 24) & 0x000000FF);
                dwDestinationIP = currentSettings.IPv4Parameters.SubnetMask;
            }

            ipv4.IPv4Desc.Address = newDestinationIP[3].ToString() + "." + newDestinationIP[2].ToString() + "." + newDestinationIP[1].ToString() + "." + newDestinationIP[0].ToString();
            ipv4.IPv4Desc.AddressMask = GetIPAdressString(dwDestinationIP);
            ipv4.IPv4Desc.IPAddressDirection = (ushort)AmtCircuitbreaker.Direction.IPSource;

            CircuitBreakerPacketIPType pingPacket = new CircuitBreakerPacketIPType();
            pingPacket.NextProtocol = (byte)AmtCircuitbreaker.IPProtType.Ping;
            pingPacket.NextProtocolSpecified = true;
            pingPacket.IPPacket = new CircuitBreakerIPPacketType();
            pingPacket.IPPacket.Item = ipv4;
            applyFilterNoPing.FilterPacket.Item = pingPacket;
            return applyFilterNoPing;
        }

        ///<summary>This API is constructing the filter passing local subnet access through
        ///</summary>
        /// <returns>CircuitBreakerFilterType</returns>
        public static CircuitBreakerFilterType GetPassThruLocalAcess(AmtSystem computer)
        {
            CircuitBreakerFilterType applyFilterLocalAccess = new CircuitBreakerFilterType();
            applyFilterLocalAccess.FilterName = "PassThruLocal";
            applyFilterLocalAccess.FilterDirection = (ushort)AmtCircuitbreaker.FilterDirection.Inbound;
            applyFilterLocalAccess.FilterProfile = (ushort)AmtCircuitbreaker.FilterProfile.WarmSxAy;  //0<<0|1<<1 - inboundpolicy
            applyFilterLocalAccess.FilterPacket = new CircuitBreakerPacketType();
            CircuitBreakerIPv4Type ipv4 = new CircuitBreakerIPv4Type();
            ipv4.IPv4Desc = new CircuitBreakerIPv4AddressAndMaskType();
            // To pass through any local access to PC
            //code to include the local IP and Netmask
            uint dwDestinationIP;
            byte[] newDestinationIP = new byte[4];
            //code to include the local IP and Netmask
            StaticIPv4ParametersType getting_ip;
            AmtNetworkAdmin.DhcpMode mode;

            if (computer.AmtRev < AmtVersion.AMT3)
            {
                computer.Network.GetTcpIpParameters(out mode, out getting_ip);
                newDestinationIP[0] = (byte)(getting_ip.LocalAddress & 0x000000FF);
                newDestinationIP[1] = (byte)((getting_ip.LocalAddress >> 8) & 0x000000FF);
                newDestinationIP[2] = (byte)((getting_ip.LocalAddress >> 16) & 0x000000FF);
                newDestinationIP[3] = (byte)((getting_ip.LocalAddress >> 24) & 0x000000FF);
                dwDestinationIP = getting_ip.SubnetMask;
            }
            else
            {
                InterfaceDescriptorGetType currentSettings = computer.Network.Wired.GetInterfaceSettings();
                newDestinationIP[0] = (byte)(currentSettings.IPv4Parameters.LocalAddress & 0x000000FF);
                newDestinationIP[1] = (byte)((currentSettings.IPv4Parameters.LocalAddress >> 8) & 0x000000FF);
                newDestinationIP[2] = (byte)((currentSettings.IPv4Parameters.LocalAddress >> 16) & 0x000000FF);
                newDestinationIP[3] = (byte)((currentSettings.IPv4Parameters.LocalAddress >> 24) & 0x000000FF);
                dwDestinationIP = currentSettings.IPv4Parameters.SubnetMask;
            }

            ipv4.IPv4Desc.Address = newDestinationIP[3].ToString() + "." + newDestinationIP[2].ToString() + "." + newDestinationIP[1].ToString() + "." + newDestinationIP[0].ToString();
            ipv4.IPv4Desc.AddressMask = GetIPAdressString(dwDestinationIP);
            ipv4.IPv4Desc.IPAddressDirection = (ushort)AmtCircuitbreaker.Direction.IPSource;

            CircuitBreakerPacketIPType localAccessPacket = new CircuitBreakerPacketIPType();
            localAccessPacket.NextProtocol = (byte)AmtCircuitbreaker.IPProtType.None;
            localAccessPacket.NextProtocolSpecified = false;
            localAccessPacket.IPPacket = new CircuitBreakerIPPacketType();
            localAccessPacket.IPPacket.Item = ipv4;
            applyFilterLocalAccess.FilterPacket.Item = localAccessPacket;

            return applyFilterLocalAccess;
        }

        //Circuitbreaker filters are used to resrtict ports. These routines are used to create Drop and
        //pass filters used for restricting ports binding to a single source and 
        //range of ports binding to a single source and a finite range of ports
        ///<summary>This API is constructing the filter dropping a single TCP port
        ///</summary>
        /// <returns>CircuitBreakerFilterType</returns>
        public static CircuitBreakerFilterType GetFilterToDropPortOnTCP(AmtSystem computer, int DropPort)
        {
            CircuitBreakerFilterType applyFilterDropTcp = new CircuitBreakerFilterType();

            //Construct FilterToBlockTCPholeIPv4
            string strFilterName = "FltDrpTCP";
            applyFilterDropTcp.FilterName = strFilterName + DropPort;
            applyFilterDropTcp.FilterDirection = (ushort)AmtCircuitbreaker.FilterDirection.Inbound;
            applyFilterDropTcp.FilterProfile = (ushort)AmtCircuitbreaker.FilterProfile.PowerUp;

            applyFilterDropTcp.FilterPacket = new CircuitBreakerPacketType();

            CircuitBreakerIPv4Type ipv4 = new CircuitBreakerIPv4Type();
            ipv4.IPv4Desc = new CircuitBreakerIPv4AddressAndMaskType();

            uint localIP, dwDestinationIP;
            StaticIPv4ParametersType getting_ip;
            AmtNetworkAdmin.DhcpMode mode;
            if (computer.AmtRev < AmtVersion.AMT3)
            {
                computer.Network.GetTcpIpParameters(out mode, out getting_ip);
                localIP = getting_ip.LocalAddress;
                dwDestinationIP = getting_ip.SubnetMask;
            }
            else
            {
                InterfaceDescriptorGetType currentSettings = computer.Network.Wired.GetInterfaceSettings();
                dwDestinationIP = currentSettings.IPv4Parameters.SubnetMask;
                localIP = currentSettings.IPv4Parameters.LocalAddress;
            }

            byte[] abIPAddr = new byte[4];
            //convert the local IP to a byte stream

            abIPAddr[0] = (byte)(localIP & 0x000000FF);
            abIPAddr[1] = (byte)((localIP >> 8) & 0x000000FF);
            abIPAddr[2] = (byte)((localIP >> 16) & 0x000000FF);
            abIPAddr[3] = (byte)((localIP >> 24) & 0x000000FF);

            ipv4.IPv4Desc.Address = abIPAddr[3].ToString() + "." + abIPAddr[2].ToString() + "." + abIPAddr[1].ToString() + "." + abIPAddr[0].ToString();
            ipv4.IPv4Desc.AddressMask = GetIPAdressString(dwDestinationIP);
            ipv4.IPv4Desc.IPAddressDirection = (ushort)AmtCircuitbreaker.Direction.IPSource;

            CircuitBreakerPacketTCPType tcpPacket = new CircuitBreakerPacketTCPType();
            tcpPacket.IPPacket = new CircuitBreakerIPPacketType();

            tcpPacket.IPPacket.Item = ipv4;
            tcpPacket.IPLayeredPort = new CircuitBreakerIPLayeredPortType();
            tcpPacket.IPLayeredPort.Item = null;
            CircuitBreakerIPLayeredPortRangeType layeredPackTCP = new CircuitBreakerIPLayeredPortRangeType();
            layeredPackTCP.PortMin = ushort.Parse(DropPort.ToString());
            layeredPackTCP.PortMax = ushort.Parse(DropPort.ToString());
            tcpPacket.IPLayeredPort.Item = layeredPackTCP;
            applyFilterDropTcp.FilterPacket.Item = tcpPacket;

            return applyFilterDropTcp;
        }

        ///<summary>This API is constructing the filter dropping a range of TCP ports
        ///</summary>
        /// <returns>CircuitBreakerFilterType</returns>
        public static CircuitBreakerFilterType GetFilterToDropPortOnTCP(AmtSystem computer, int minDropPort, int maxDropPort)
        {
            CircuitBreakerFilterType applyFilterDropTcp = new CircuitBreakerFilterType();

            //Construct FilterToBlockTCPholeIPv4
            string strFilterName = "DrTcp";
            applyFilterDropTcp.FilterName = strFilterName + minDropPort.ToString() + "-" + maxDropPort.ToString();
            applyFilterDropTcp.FilterDirection = (ushort)AmtCircuitbreaker.FilterDirection.Inbound;
            applyFilterDropTcp.FilterProfile = (ushort)AmtCircuitbreaker.FilterProfile.PowerUp;

            applyFilterDropTcp.FilterPacket = new CircuitBreakerPacketType();

            CircuitBreakerIPv4Type ipv4 = new CircuitBreakerIPv4Type();
            ipv4.IPv4Desc = new CircuitBreakerIPv4AddressAndMaskType();

            uint localIP, dwDestinationIP;
            StaticIPv4ParametersType getting_ip;
            AmtNetworkAdmin.DhcpMode mode;
            if (computer.AmtRev < AmtVersion.AMT3)
            {
                computer.Network.GetTcpIpParameters(out mode, out getting_ip);
                localIP = getting_ip.LocalAddress;
                dwDestinationIP = getting_ip.SubnetMask;
            }
            else
            {
                InterfaceDescriptorGetType currentSettings = computer.Network.Wired.GetInterfaceSettings();
                dwDestinationIP = currentSettings.IPv4Parameters.SubnetMask;
                localIP = currentSettings.IPv4Parameters.LocalAddress;
            }

            byte[] abIPAddr = new byte[4];
            //convert the local IP to a byte stream

            abIPAddr[0] = (byte)(localIP & 0x000000FF);
            abIPAddr[1] = (byte)((localIP >> 8) & 0x000000FF);
            abIPAddr[2] = (byte)((localIP >> 16) & 0x000000FF);
            abIPAddr[3] = (byte)((localIP >> 24) & 0x000000FF);

            ipv4.IPv4Desc.Address = abIPAddr[3].ToString() + "." + abIPAddr[2].ToString() + "." + abIPAddr[1].ToString() + "." + abIPAddr[0].ToString();
            ipv4.IPv4Desc.AddressMask = GetIPAdressString(dwDestinationIP);
            ipv4.IPv4Desc.IPAddressDirection = (ushort)AmtCircuitbreaker.Direction.IPSource;

            CircuitBreakerPacketTCPType tcpPacket = new CircuitBreakerPacketTCPType();
            tcpPacket.IPPacket = new CircuitBreakerIPPacketType();

            tcpPacket.IPPacket.Item = ipv4;
            tcpPacket.IPLayeredPort = new CircuitBreakerIPLayeredPortType();
            tcpPacket.IPLayeredPort.Item = null;
            CircuitBreakerIPLayeredPortRangeType layeredPackTCP = new CircuitBreakerIPLayeredPortRangeType();
            layeredPackTCP.PortMin = ushort.Parse(minDropPort.ToString());
            layeredPackTCP.PortMax = ushort.Parse(maxDropPort.ToString());
            tcpPacket.IPLayeredPort.Item = layeredPackTCP;
            applyFilterDropTcp.FilterPacket.Item = tcpPacket;

            return applyFilterDropTcp;
        }

        //Circuitbreake filter to allow packets to bind to a single source and a 
        //finite port range
        ///<summary>This API is constructing the filter allowing a single TCP port
        ///</summary>
        /// <returns>CircuitBreakerFilterType</returns>
        public static CircuitBreakerFilterType GetFilterToAllowPortOnTCP(AmtSystem computer, int DropPort)
        {
            CircuitBreakerFilterType applyFilterAllowTcp = new CircuitBreakerFilterType();

            //Construct FilterToAllowTCPIPv4
            string strFilterName = "FltAlwTCP";
            applyFilterAllowTcp.FilterName = strFilterName + DropPort.ToString();

            applyFilterAllowTcp.FilterDirection = (ushort)AmtCircuitbreaker.FilterDirection.Inbound;
            applyFilterAllowTcp.FilterProfile = (ushort)AmtCircuitbreaker.FilterProfile.WarmSxAy;  //0<<0|1<<1 - inboundpolicy

            applyFilterAllowTcp.FilterPacket = new CircuitBreakerPacketType();

            CircuitBreakerIPv4Type ipv4 = new CircuitBreakerIPv4Type();
            ipv4.IPv4Desc = new CircuitBreakerIPv4AddressAndMaskType();

            uint localIP, dwDestinationIP;
            StaticIPv4ParametersType getting_ip;
            AmtNetworkAdmin.DhcpMode mode;
            if (computer.AmtRev < AmtVersion.AMT3)
            {
                computer.Network.GetTcpIpParameters(out mode, out getting_ip);
                localIP = getting_ip.LocalAddress;
                dwDestinationIP = getting_ip.SubnetMask;
            }
            else
            {
                InterfaceDescriptorGetType currentSettings = computer.Network.Wired.GetInterfaceSettings();
                dwDestinationIP = currentSettings.IPv4Parameters.SubnetMask;
                localIP = currentSettings.IPv4Parameters.LocalAddress;
            }


            byte[] abIPAddr = new byte[4];
            //convert the local IP to a byte stream

            abIPAddr[0] = (byte)(localIP & 0x000000FF);
            abIPAddr[1] = (byte)((localIP >> 8) & 0x000000FF);
            abIPAddr[2] = (byte)((localIP >> 16) & 0x000000FF);
            abIPAddr[3] = (byte)((localIP >> 24) & 0x000000FF);

            ipv4.IPv4Desc.Address = abIPAddr[3].ToString() + "." + abIPAddr[2].ToString() + "." + abIPAddr[1].ToString() + "." + abIPAddr[0].ToString();
            ipv4.IPv4Desc.AddressMask = GetIPAdressString(dwDestinationIP);
            ipv4.IPv4Desc.IPAddressDirection = (ushort)AmtCircuitbreaker.Direction.IPSource;

            CircuitBreakerPacketTCPType tcpPacket = new CircuitBreakerPacketTCPType();
            tcpPacket.IPPacket = new CircuitBreakerIPPacketType();

            tcpPacket.IPPacket.Item = ipv4;
            tcpPacket.IPLayeredPort = new CircuitBreakerIPLayeredPortType();
            tcpPacket.IPLayeredPort.Item = null;
            CircuitBreakerIPLayeredPortRangeType layeredPackTCP = new CircuitBreakerIPLayeredPortRangeType();
            layeredPackTCP.PortMin = ushort.Parse(DropPort.ToString());
            layeredPackTCP.PortMax = ushort.Parse(DropPort.ToString());
            tcpPacket.IPLayeredPort.Item = layeredPackTCP;
            applyFilterAllowTcp.FilterPacket.Item = tcpPacket;

            return applyFilterAllowTcp;
        }
        ///<summary>This API is constructing the filter allowing a range of TCP ports
        ///</summary>
        /// <returns>CircuitBreakerFilterType</returns>
        public static CircuitBreakerFilterType GetFilterToAllowPortOnTCP(AmtSystem computer, int minDropPort, int maxDropPort)
        {
            CircuitBreakerFilterType applyFilterAllowTcp = new CircuitBreakerFilterType();

            //Construct FilterToAllowTCPIPv4
            string strFilterName = "AlRan";
            applyFilterAllowTcp.FilterName = strFilterName + minDropPort.ToString() + "-" + maxDropPort.ToString();
            applyFilterAllowTcp.FilterDirection = (ushort)AmtCircuitbreaker.FilterDirection.Inbound;
            applyFilterAllowTcp.FilterProfile = (ushort)AmtCircuitbreaker.FilterProfile.WarmSxAy;  //0<<0|1<<1 - inboundpolicy

            applyFilterAllowTcp.FilterPacket = new CircuitBreakerPacketType();

            CircuitBreakerIPv4Type ipv4 = new CircuitBreakerIPv4Type();
            ipv4.IPv4Desc = new CircuitBreakerIPv4AddressAndMaskType();

            uint localIP, dwDestinationIP;
            StaticIPv4ParametersType getting_ip;
            AmtNetworkAdmin.DhcpMode mode;
            if (computer.AmtRev < AmtVersion.AMT3)
            {
                computer.Network.GetTcpIpParameters(out mode, out getting_ip);
                localIP = getting_ip.LocalAddress;
                dwDestinationIP = getting_ip.SubnetMask;
            }
            else
            {
                InterfaceDescriptorGetType currentSettings = computer.Network.Wired.GetInterfaceSettings();
                dwDestinationIP = currentSettings.IPv4Parameters.SubnetMask;
                localIP = currentSettings.IPv4Parameters.LocalAddress;
            }

            byte[] abIPAddr = new byte[4];
            //convert the local IP to a byte stream
            abIPAddr[0] = (byte)(localIP & 0x000000FF);
            abIPAddr[1] = (byte)((localIP >> 8) & 0x000000FF);
            abIPAddr[2] = (byte)((localIP >> 16) & 0x000000FF);
            abIPAddr[3] = (byte)((localIP >> 24) & 0x000000FF);

            ipv4.IPv4Desc.Address = abIPAddr[3].ToString() + "." + abIPAddr[2].ToString() + "." + abIPAddr[1].ToString() + "." + abIPAddr[0].ToString();
            ipv4.IPv4Desc.AddressMask = GetIPAdressString(dwDestinationIP);
            ipv4.IPv4Desc.IPAddressDirection = (ushort)AmtCircuitbreaker.Direction.IPSource;

            CircuitBreakerPacketTCPType tcpPacket = new CircuitBreakerPacketTCPType();
            tcpPacket.IPPacket = new CircuitBreakerIPPacketType();

            tcpPacket.IPPacket.Item = ipv4;
            tcpPacket.IPLayeredPort = new CircuitBreakerIPLayeredPortType();
            tcpPacket.IPLayeredPort.Item = null;
            CircuitBreakerIPLayeredPortRangeType layeredPackTCP = new CircuitBreakerIPLayeredPortRangeType();
            layeredPackTCP.PortMin = ushort.Parse(minDropPort.ToString());
            layeredPackTCP.PortMax = ushort.Parse(maxDropPort.ToString());
            tcpPacket.IPLayeredPort.Item = layeredPackTCP;

            applyFilterAllowTcp.FilterPacket.Item = tcpPacket;

            return applyFilterAllowTcp;
        }


        // confgure the filter and Allow all TCP packets to pass thru
        ///<summary>This API is constructing the filter allowing all TCP ports
        ///</summary>
        /// <returns>CircuitBreakerFilterType</returns>
        public static CircuitBreakerFilterType GetFilterToAllowAllTCPPorts(AmtSystem computer)
        {
            CircuitBreakerFilterType applyFilterAllowTcp = new CircuitBreakerFilterType();

            //Construct FilterToAllowAllTCPIPv4
            string strFilterName = "AllowTCP";
            applyFilterAllowTcp.FilterName = strFilterName;
            applyFilterAllowTcp.FilterDirection = (ushort)AmtCircuitbreaker.FilterDirection.Inbound;
            applyFilterAllowTcp.FilterProfile = (ushort)AmtCircuitbreaker.FilterProfile.WarmSxAy;  //0<<0|1<<1 - inboundpolicy

            applyFilterAllowTcp.FilterPacket = new CircuitBreakerPacketType();

            CircuitBreakerIPv4Type ipv4 = new CircuitBreakerIPv4Type();
            ipv4.IPv4Desc = new CircuitBreakerIPv4AddressAndMaskType();

            uint localIP, dwDestinationIP;
            StaticIPv4ParametersType getting_ip;
            AmtNetworkAdmin.DhcpMode mode;
            if (computer.AmtRev < AmtVersion.AMT3)
            {
                computer.Network.GetTcpIpParameters(out mode, out getting_ip);
                localIP = getting_ip.LocalAddress;
                dwDestinationIP = getting_ip.SubnetMask;
            }
            else
            {
                InterfaceDescriptorGetType currentSettings = computer.Network.Wired.GetInterfaceSettings();
                dwDestinationIP = currentSettings.IPv4Parameters.SubnetMask;
                localIP = currentSettings.IPv4Parameters.LocalAddress;
            }

            byte[] abIPAddr = new byte[4];
            //convert the local IP to a byte stream
            abIPAddr[0] = (byte)(localIP & 0x000000FF);
            abIPAddr[1] = (byte)((localIP >> 8) & 0x000000FF);
            abIPAddr[2] = (byte)((localIP >> 16) & 0x000000FF);
            abIPAddr[3] = (byte)((localIP >> 24) & 0x000000FF);

            ipv4.IPv4Desc.Address = abIPAddr[3].ToString() + "." + abIPAddr[2].ToString() + "." + abIPAddr[1].ToString() + "." + abIPAddr[0].ToString();
            ipv4.IPv4Desc.AddressMask = GetIPAdressString(dwDestinationIP);
            ipv4.IPv4Desc.IPAddressDirection = (ushort)AmtCircuitbreaker.Direction.IPSource;

            CircuitBreakerPacketTCPType tcpPacket = new CircuitBreakerPacketTCPType();
            tcpPacket.IPPacket = new CircuitBreakerIPPacketType();

            tcpPacket.IPPacket.Item = ipv4;

            applyFilterAllowTcp.FilterPacket.Item = tcpPacket;

            return applyFilterAllowTcp;
        }

        //Circuitbreaker filters are used to resrtict ports. These routines are used to create Drop and
        //pass filters used for restricting ports binding to a single source and 
        //range of ports binding to a single source and a finite range of ports
        ///<summary>This API is constructing the filter dropping a single UDP port
        ///</summary>
        /// <returns>CircuitBreakerFilterType</returns>
        public static CircuitBreakerFilterType GetFilterToDropPortOnUDP(AmtSystem computer, int DropPort)
        {
            CircuitBreakerFilterType applyFilterDropUdp = new CircuitBreakerFilterType();

            //Construct FilterToBlockTCPholeIPv4
            string strFilterName = "FltDrpUDP";
            applyFilterDropUdp.FilterName = strFilterName + DropPort.ToString();
            applyFilterDropUdp.FilterDirection = (ushort)AmtCircuitbreaker.FilterDirection.Inbound;
            applyFilterDropUdp.FilterProfile = (ushort)AmtCircuitbreaker.FilterProfile.PowerUp;

            applyFilterDropUdp.FilterPacket = new CircuitBreakerPacketType();

            CircuitBreakerIPv4Type ipv4 = new CircuitBreakerIPv4Type();
            ipv4.IPv4Desc = new CircuitBreakerIPv4AddressAndMaskType();

            uint localIP, dwDestinationIP;
            StaticIPv4ParametersType getting_ip;
            AmtNetworkAdmin.DhcpMode mode;
            if (computer.AmtRev < AmtVersion.AMT3)
            {
                computer.Network.GetTcpIpParameters(out mode, out getting_ip);
                localIP = getting_ip.LocalAddress;
                dwDestinationIP = getting_ip.SubnetMask;
            }
            else
            {
                InterfaceDescriptorGetType currentSettings = computer.Network.Wired.GetInterfaceSettings();
                dwDestinationIP = currentSettings.IPv4Parameters.SubnetMask;
                localIP = currentSettings.IPv4Parameters.LocalAddress;
            }

            byte[] abIPAddr = new byte[4];
            //convert the local IP to a byte stream
            abIPAddr[0] = (byte)(localIP & 0x000000FF);
            abIPAddr[1] = (byte)((localIP >> 8) & 0x000000FF);
            abIPAddr[2] = (byte)((localIP >> 16) & 0x000000FF);
            abIPAddr[3] = (byte)((localIP >> 24) & 0x000000FF);

            ipv4.IPv4Desc.Address = abIPAddr[3].ToString() + "." + abIPAddr[2].ToString() + "." + abIPAddr[1].ToString() + "." + abIPAddr[0].ToString();
            ipv4.IPv4Desc.AddressMask = GetIPAdressString(dwDestinationIP);
            ipv4.IPv4Desc.IPAddressDirection = (ushort)AmtCircuitbreaker.Direction.IPSource;

            CircuitBreakerPacketUDPType udpPacket = new CircuitBreakerPacketUDPType();
            udpPacket.IPPacket = new CircuitBreakerIPPacketType();

            udpPacket.IPPacket.Item = ipv4;
            udpPacket.IPLayeredPort = new CircuitBreakerIPLayeredPortType();
            udpPacket.IPLayeredPort.Item = null;
            CircuitBreakerIPLayeredPortRangeType layeredPackUDP = new CircuitBreakerIPLayeredPortRangeType();
            layeredPackUDP.PortMin = ushort.Parse(DropPort.ToString());
            layeredPackUDP.PortMax = ushort.Parse(DropPort.ToString());
            udpPacket.IPLayeredPort.Item = layeredPackUDP;
            applyFilterDropUdp.FilterPacket.Item = udpPacket;


            return applyFilterDropUdp;
        }

        ///<summary>This API is constructing the filter allowing a single UDP port
        ///</summary>
        /// <returns>CircuitBreakerFilterType</returns>
        public static CircuitBreakerFilterType GetFilterToAllowPortOnUDP(AmtSystem computer, int DropPort)
        {
            CircuitBreakerFilterType applyFilterAlowUdp = new CircuitBreakerFilterType();

            //Construct FilterToAllowUDPIPv4
            string strFilterName = "FltAlwUDP";
            applyFilterAlowUdp.FilterName = strFilterName + DropPort.ToString();
            applyFilterAlowUdp.FilterDirection = (ushort)AmtCircuitbreaker.FilterDirection.Inbound;
            applyFilterAlowUdp.FilterProfile = (ushort)AmtCircuitbreaker.FilterProfile.WarmSxAy;  //0<<0|1<<1 - inboundpolicy

            applyFilterAlowUdp.FilterPacket = new CircuitBreakerPacketType();

            CircuitBreakerIPv4Type ipv4 = new CircuitBreakerIPv4Type();
            ipv4.IPv4Desc = new CircuitBreakerIPv4AddressAndMaskType();

            uint localIP, dwDestinationIP;
            StaticIPv4ParametersType getting_ip;
            AmtNetworkAdmin.DhcpMode mode;
            if (computer.AmtRev < AmtVersion.AMT3)
            {
                computer.Network.GetTcpIpParameters(out mode, out getting_ip);
                localIP = getting_ip.LocalAddress;
                dwDestinationIP = getting_ip.SubnetMask;
            }
            else
            {
                InterfaceDescriptorGetType currentSettings = computer.Network.Wired.GetInterfaceSettings();
                dwDestinationIP = currentSettings.IPv4Parameters.SubnetMask;
                localIP = currentSettings.IPv4Parameters.LocalAddress;
            }

            byte[] abIPAddr = new byte[4];
            //convert the local IP to a byte stream

            abIPAddr[0] = (byte)(localIP & 0x000000FF);
            abIPAddr[1] = (byte)((localIP >> 8) & 0x000000FF);
            abIPAddr[2] = (byte)((localIP >> 16) & 0x000000FF);
            abIPAddr[3] = (byte)((localIP >> 24) & 0x000000FF);

            ipv4.IPv4Desc.Address = abIPAddr[3].ToString() + "." + abIPAddr[2].ToString() + "." + abIPAddr[1].ToString() + "." + abIPAddr[0].ToString();
            ipv4.IPv4Desc.AddressMask = GetIPAdressString(dwDestinationIP);
            ipv4.IPv4Desc.IPAddressDirection = (ushort)AmtCircuitbreaker.Direction.IPSource;

            CircuitBreakerPacketUDPType udpPacket = new CircuitBreakerPacketUDPType();
            udpPacket.IPPacket = new CircuitBreakerIPPacketType();

            udpPacket.IPPacket.Item = ipv4;
            udpPacket.IPLayeredPort = new CircuitBreakerIPLayeredPortType();
            udpPacket.IPLayeredPort.Item = null;
            CircuitBreakerIPLayeredPortRangeType layeredPackUDP = new CircuitBreakerIPLayeredPortRangeType();
            layeredPackUDP.PortMin = ushort.Parse(DropPort.ToString());
            layeredPackUDP.PortMax = ushort.Parse(DropPort.ToString());
            udpPacket.IPLayeredPort.Item = layeredPackUDP;

            applyFilterAlowUdp.FilterPacket.Item = udpPacket;

            return applyFilterAlowUdp;
        }

        ///<summary>This API is constructing the filter allowing a range of UDP ports
        ///</summary>
        /// <returns>CircuitBreakerFilterType</returns>
        public static CircuitBreakerFilterType GetFilterToAllowPortOnUDP(AmtSystem computer, int minAlowPort, int maxAlowPort)
        {
            CircuitBreakerFilterType applyFilterAlowUdp = new CircuitBreakerFilterType();

            //Construct FilterToAllowUDPIPv4
            string strFilterName = "FltAlwUDP";
            applyFilterAlowUdp.FilterName = strFilterName;
            applyFilterAlowUdp.FilterDirection = (ushort)AmtCircuitbreaker.FilterDirection.Inbound;
            applyFilterAlowUdp.FilterProfile = (ushort)AmtCircuitbreaker.FilterProfile.WarmSxAy;  //0<<0|1<<1 - inboundpolicy

            applyFilterAlowUdp.FilterPacket = new CircuitBreakerPacketType();

            CircuitBreakerIPv4Type ipv4 = new CircuitBreakerIPv4Type();
            ipv4.IPv4Desc = new CircuitBreakerIPv4AddressAndMaskType();

            uint localIP, dwDestinationIP;
            StaticIPv4ParametersType getting_ip;
            AmtNetworkAdmin.DhcpMode mode;
            if (computer.AmtRev < AmtVersion.AMT3)
            {
                computer.Network.GetTcpIpParameters(out mode, out getting_ip);
                localIP = getting_ip.LocalAddress;
                dwDestinationIP = getting_ip.SubnetMask;
            }
            else
            {
                InterfaceDescriptorGetType currentSettings = computer.Network.Wired.GetInterfaceSettings();
                dwDestinationIP = currentSettings.IPv4Parameters.SubnetMask;
                localIP = currentSettings.IPv4Parameters.LocalAddress;
            }

            byte[] abIPAddr = new byte[4];
            //convert the local IP to a byte stream

            abIPAddr[0] = (byte)(localIP & 0x000000FF);
            abIPAddr[1] = (byte)((localIP >> 8) & 0x000000FF);
            abIPAddr[2] = (byte)((localIP >> 16) & 0x000000FF);
            abIPAddr[3] = (byte)((localIP >> 24) & 0x000000FF);

            ipv4.IPv4Desc.Address = abIPAddr[3].ToString() + "." + abIPAddr[2].ToString() + "." + abIPAddr[1].ToString() + "." + abIPAddr[0].ToString();
            ipv4.IPv4Desc.AddressMask = GetIPAdressString(dwDestinationIP);
            ipv4.IPv4Desc.IPAddressDirection = (ushort)AmtCircuitbreaker.Direction.IPSource;

            CircuitBreakerPacketUDPType udpPacket = new CircuitBreakerPacketUDPType();
            udpPacket.IPPacket = new CircuitBreakerIPPacketType();

            udpPacket.IPPacket.Item = ipv4;
            udpPacket.IPLayeredPort = new CircuitBreakerIPLayeredPortType();
            udpPacket.IPLayeredPort.Item = null;
            CircuitBreakerIPLayeredPortRangeType layeredPackUDP = new CircuitBreakerIPLayeredPortRangeType();
            layeredPackUDP.PortMin = ushort.Parse(minAlowPort.ToString());
            layeredPackUDP.PortMax = ushort.Parse(maxAlowPort.ToString());
            udpPacket.IPLayeredPort.Item = layeredPackUDP;

            applyFilterAlowUdp.FilterPacket.Item = udpPacket;

            return applyFilterAlowUdp;
        }
        /// ********************************************************
        /// These are utility routines used by ISDU
        /// Xml based Serialization and deserialization of objects
        /// writes the object in Xml format and returns it as a string

        public static string Serialize(object o, Type t)
        {
            XmlSerializer s = new XmlSerializer(t);
            MemoryStream stream = new MemoryStream();
            s.Serialize(stream, o);
            return System.Text.Encoding.Default.GetString(stream.ToArray());
        }

        ///<summary>This API unWraps the Xml string and deserialises the object
        ///</summary>
        /// <returns>Object</returns>
        public static object Unserialize(string s, Type t)
        {
            try
            {
                MemoryStream stream = new MemoryStream();
                byte[] data = System.Text.Encoding.Default.GetBytes(s);
                stream.Write(data, 0, data.Length);
                stream.Seek(0, SeekOrigin.Begin);
                XmlSerializer serializer = new XmlSerializer(t);
                System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings();
                settings.DtdProcessing = System.Xml.DtdProcessing.Prohibit;
                settings.XmlResolver = null;
                return serializer.Deserialize(System.Xml.XmlReader.Create(stream, settings));
            }
            catch (Exception)
            {
                return null;
            }
        }

        ///<summary>This API is used to serialize and stream Object  to binary
        ///</summary>
        /// <returns>byte[]</returns>
        public static byte[] SerializeBinary(object o)
        {
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter s = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            MemoryStream stream = new MemoryStream();
            s.Serialize(stream, o);
            return stream.ToArray();
        }

        ///<summary>This API is used to Deserialize system Object passed as a parameter
        ///</summary>
        /// <returns>object</returns>
        public static object UnserializeBinary(byte[] buf)
        {
            try
            {
                MemoryStream stream = new MemoryStream();
                stream.Write(buf, 0, buf.Length);
                stream.Seek(0, SeekOrigin.Begin);
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter serializer = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                return serializer.Deserialize(stream);
            }
            catch (Exception)
            {
                return null;
            }
        }

        ///<summary>This API is used to serialize the System Object and write to clipboard
        ///</summary>
        /// <returns>Void</returns>
        public static void SerializeToClipboard(object o, Type t)
        {
            XmlSerializer s = new XmlSerializer(t);
            MemoryStream stream = new MemoryStream();
            s.Serialize(stream, o);
            System.Windows.Forms.Clipboard.SetDataObject(System.Text.Encoding.Default.GetString(stream.ToArray()), true);
        }

        ///<summary>This API is used to read the data from clipboard and unserialize
        ///</summary>
        /// <returns>object</returns>
        public static object UnSerializeFromClipboard(Type t)
        {
            try
            {
                System.Windows.Forms.IDataObject iData = System.Windows.Forms.Clipboard.GetDataObject();
                String s = (string)iData.GetData(typeof(String));
                MemoryStream stream = new MemoryStream();
                byte[] data = System.Text.Encoding.Default.GetBytes(s);
                stream.Write(data, 0, data.Length);
                stream.Seek(0, SeekOrigin.Begin);
                XmlSerializer serializer = new XmlSerializer(t);
                System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings();
                settings.DtdProcessing = System.Xml.DtdProcessing.Prohibit;
                settings.XmlResolver = null;
                return serializer.Deserialize(System.Xml.XmlReader.Create(stream, settings));
            }
            catch (Exception)
            {
                return null;
            }
        }

        ///<summary>This API is used to get the Item with the listview tag
        ///</summary>
        /// <returns>ListViewItem</returns>
        public static ListViewItem GetItemWithTag(ListView listview, object tag)
        {
            foreach (ListViewItem item in listview.Items)
                if (item.Tag.Equals(tag)) return item;
            return null;
        }

        ///<summary>This API is used to check all items in the ListView
        ///</summary>
        /// <returns>Void</returns>
        public static void CheckAllItems(ListView listview)
        {
            foreach (ListViewItem item in listview.Items)
                item.Checked = true;
        }

        ///<summary>This API is used to remove the checked items from the ListView
        ///</summary>
        /// <returns>Void</returns>

        public static void RemoveAllCheckedItems(ListView listview)
        {
            System.Collections.ArrayList checkedItemsArray = new System.Collections.ArrayList();

            foreach (ListViewItem item in listview.Items)
                if (item.Checked) checkedItemsArray.Add(item);
            foreach (ListViewItem item in checkedItemsArray)
                listview.Items.Remove(item);

        }

        ///<summary>This API is used to Get the NodeTags of the passed type recursively
        ///</summary>
        /// <returns>System.Collections.ArrayList</returns>

        public static System.Collections.ArrayList GetNodeTagsofTypeRec(TreeNode node, Type tagType)
        {
            System.Collections.ArrayList list = new System.Collections.ArrayList();
            GetNodeTagsofTypeRecEx(ref list, node, tagType);
            return list;
        }

        ///<summary>This API is used to Get the NodeTags of the passed type recursively
        ///</summary>
        /// <returns>void</returns>
        private static void GetNodeTagsofTypeRecEx(ref System.Collections.ArrayList list, TreeNode node, Type tagType)
        {
            foreach (TreeNode childNode in node.Nodes)
            {
                if (childNode.Tag != null && childNode.Tag.GetType() == tagType)
                {
                    list.Add(childNode.Tag);
                    continue;
                }
                GetNodeTagsofTypeRecEx(ref list, childNode, tagType);
            }
        }

        ///<summary>This API is used to Filter the string containing Registered trade marks
        /// and copy right logos
        ///</summary>
        /// <returns>string</returns>
        public static string FilterStrEx(string s)
        {
            if (s == null) return null;
            if (s.IndexOf('\0') >= 0) s = s.Substring(0, s.IndexOf('\0'));
            s = s.Replace("(R)", "®").Replace("(C)", "©").Trim();
            return s;
        }

        ///<summary>This API is used to Filter the string containing Registered trade marks
        /// and copy right logos,change null strings to string (Not Specified)
        ///</summary>
        /// <returns>string</returns>
        public static string FilterStr(string s)
        {
            if (s == null) return null;
            if (s.IndexOf('\0') >= 0) s = s.Substring(0, s.IndexOf('\0'));
            s = s.Replace("(R)", "®").Replace("(C)", "©").Trim();
            if (s.Length == 0) s = "(Not Specified)";
            return s;
        }

        ///<summary>This API is used to Filter the Amt name to follow the standards
        ///</summary>
        /// <returns>void</returns>
        public static void FilterAmtName(TextBox textbox)
        {
            int selectionStart = textbox.SelectionStart;
            int selectionLength = textbox.SelectionLength;
            textbox.Text = FilterAmtName(textbox.Text);
            textbox.SelectionStart = selectionStart;
            textbox.SelectionLength = selectionLength;
        }

        ///<summary>This API is used to Filter the Amt name to follow the standards
        ///</summary>
        /// <returns>string</returns>
        public static string FilterAmtName(string name)
        {
            name = name.Replace(" ", "").Replace(":", "").Replace(",", "").Replace("<", "").Replace(">", "").Replace("&", "").Replace("\"", "").Trim();
            string newname = "";
            foreach (char c in name)
            {
                if (c <= ' ' || c >= 127) continue;
                newname += c;
            }
            if (newname.Length > 16) newname = newname.Substring(0, 16);
            return newname;
        }

        ///<summary>This API is used to Filter the wireless profile name to follow the standards
        ///</summary>
        /// <returns>string</returns>
        public static string FilterWirelessProfileName(string name)
        {
            name = name.Replace("\\", "").Replace("/", "").Replace(":", "").Replace("*", "").Replace("?", "").Replace("<", "").Replace(">", "").Replace("|", "").Replace("\"", "");
            if (name.Length > 32) name = name.Substring(0, 32);
            return name;
        }

        ///<summary>This API is used filter the number allowing only numbers to be part of the input
        ///</summary>
        /// <returns>string</returns>
        public static string FilterNumber(string number)
        {
            string newnumber = "";
            foreach (char c in number)
            {
                if (((c >= '0') && (c <= '9'))) newnumber += c;
            }
            if (newnumber.Length > 5) newnumber = newnumber.Substring(0, 5);
            return newnumber;
        }

        ///<summary>This API is used filter the IPAdress represented in string format
        ///</summary>
        /// <returns>string</returns>
        public static string FilterIpAddress(string number)
        {
            string newnumber = "";
            foreach (char c in number)
            {
                if (((c >= '0') && (c <= '9')) || (c == '.') || (c == ':')) newnumber += c;
            }
            if (newnumber.Length > 30) newnumber = newnumber.Substring(0, 30);
            return newnumber;
        }

        ///<summary>This API is used to filter the IP address in the textbox and keep the selection
        ///</summary>
        /// <returns>void</returns>
        public static void FilterIpAddress(TextBox textbox)
        {
            int selectionStart = textbox.SelectionStart;
            int selectionLength = textbox.SelectionLength;
            textbox.Text = FilterIpAddress(textbox.Text);
            textbox.SelectionStart = selectionStart;
            textbox.SelectionLength = selectionLength;
        }

        ///<summary>This API is used the Get the Tree Node with the specified Tag
        ///</summary>
        /// <returns>TreeNode</returns>
        public static TreeNode GetNodeWithTag(TreeNode root, object tag)
        {
            foreach (TreeNode node in root.Nodes)
                if (node.Tag == tag) return node;
            return null;
        }

        // The node of a whole tree that holds tag.
        public static TreeNode GetNodeWithTagRec(TreeView tree, object tag)
        {
            foreach (TreeNode node in tree.Nodes)
            {
                TreeNode found = (node.Tag == tag) ? node : GetNodeWithTagRec(node, tag);
                if (found != null) return found;
            }
            return null;
        }

        ///<summary>This API is used the Get the Tree Node with the specified Tag recursively
        ///</summary>
        /// <returns>TreeNode</returns>
        public static TreeNode GetNodeWithTagRec(TreeNode root, object tag)
        {
            foreach (TreeNode node in root.Nodes)
            {
                if (node.Tag == tag) return node;
                if (node.Nodes.Count > 0)
                {
                    TreeNode newTreeNode = GetNodeWithTagRec(node, tag);
                    if (newTreeNode != null) return newTreeNode;
                }
            }
            return null;
        }

        ///<summary>This API is used the check all the tree nodes
        ///</summary>
        /// <returns>void</returns>
        public static void CheckAllNodes(TreeNode root)
        {
            foreach (TreeNode node in root.Nodes)
                node.Checked = true;
        }

        ///<summary>This API is used the check all the tree nodes recursively
        ///</summary>
        /// <returns>void</returns>
        public static void CheckAllNodesRec(TreeNode root)
        {
            foreach (TreeNode node in root.Nodes)
            {
                node.Checked = true;
                CheckAllNodesRec(node);
            }
        }

        ///<summary>This API is used delete the checked all the tree nodes 
        ///</summary>
        /// <returns>void</returns>
        public static void DeleteCheckedNodes(TreeNode root)
        {
            System.Collections.ArrayList checkedNodesArray = new System.Collections.ArrayList();

            foreach (TreeNode node in root.Nodes)
                if (node.Checked) checkedNodesArray.Add(node);
            foreach (TreeNode node in checkedNodesArray)
                root.Nodes.Remove(node);
        }

        ///<summary>This API is used delete the checked all the tree nodes recursively
        ///</summary>
        /// <returns>void</returns>
        public static void DeleteCheckedNodesRec(TreeNode root)
        {
            System.Collections.ArrayList checkedNodesArray = new System.Collections.ArrayList();

            foreach (TreeNode node in root.Nodes)
                if (node.Checked) checkedNodesArray.Add(node);
            foreach (TreeNode node in checkedNodesArray)
                root.Nodes.Remove(node);
            foreach (TreeNode node in root.Nodes)
                DeleteCheckedNodesRec(node);
        }

        ///<summary>This API is used to convert bytes to hexa decimal
        ///</summary>
        /// <returns>string</returns>
        public static string BytesToHex(byte[] buf)
        {
            string hex = "";
            foreach (byte b in buf)
                hex += b.ToString("X02");
            return hex;
        }

        ///<summary>This API is used to convert Hexa Decimal String to Bytes
        ///</summary>
        /// <returns>byte[]</returns>
        public static byte[] HexToBytes(string hex)
        {
            hex = hex.ToUpper();
            bool highbyte = true;
            byte currentbyte = 0;
            System.Collections.ArrayList bytearr = new System.Collections.ArrayList();
            foreach (char c in hex)
            {
                if ((c >= '0') && (c <= '9')) currentbyte += (byte)(c - '0');
                else if ((c >= 'A') && (c <= 'F')) currentbyte += (byte)(c - 'A' + 10);
                else continue;
                if (highbyte)
                {
                    currentbyte *= 16;
                    highbyte = false;
                }
                else
                {
                    bytearr.Add(currentbyte);
                    currentbyte = 0;
                    highbyte = true;
                }
            }
            return (byte[])bytearr.ToArray(typeof(byte));
        }

        ///<summary>This API is used to Count the Number of Hexadecimal values in the string
        ///</summary>
        /// <returns>int</returns>
        public static int CountHexChars(string hex)
        {
            hex = hex.ToUpper();
            int result = 0;
            foreach (char c in hex)
            {
                if ((c >= '0') && (c <= '9')) result++;
                else if ((c >= 'A') && (c <= 'F')) result++;
            }
            return result;
        }

        ///<summary>This API is used to apply filters to hexa decimal string
        ///</summary>
        /// <returns>void</returns>
        public static void FilterHexStr(TextBox textbox)
        {
            int selectionStart = textbox.SelectionStart;
            int selectionLength = textbox.SelectionLength;
            textbox.Text = FilterHexStr(textbox.Text);
            textbox.SelectionStart = selectionStart;
            textbox.SelectionLength = selectionLength;
        }
        ///<summary>This API is used to apply filters to hexa decimal string
        ///</summary>
        /// <returns>string</returns>
        public static string FilterHexStr(string hex)
        {
            hex = hex.ToUpper();
            string result = "";
            foreach (char c in hex)
            {
                if ((c >= '0') && (c <= '9')) result += c;
                else if ((c >= 'A') && (c <= 'F')) result += c;
                else if ((c == '-') || (c == ' ')) result += c;
            }
            return result;
        }

        ///<summary>This API is used to Export the  MBconfig data of the system to a csv file.
        ///</summary>
        /// <returns>bool</returns>

        public static bool ExportMBCofig(AmtSystem system, string savepath)
        {
#if !SILVER_BULLET
            if ((system == null) || (system.State != AmtSystemObjState.Connected)) return false;
#endif
            StreamWriter sw = null;
            AmtHardwareBaseBoard Baseboard;

            try
            {

                sw = new StreamWriter(savepath, true);
                Baseboard = system.Assets.GetBaseBoard();
                if (Baseboard != null)
                {
                    sw.Write(Baseboard.SerialNumber);
                    sw.Write(", ");
                }
                else
                {
                    sw.Write(", , , ");
                }
                sw.Write(sw.NewLine);

                sw.Close();
            }
            catch
            {
                if (sw != null) sw.Close();
                System.Windows.Forms.MessageBox.Show(AMT_Info_Browser.Properties.Resources.Exportfailmsg,
                                AMT_Info_Browser.Properties.Resources.Errorexportexcelmsgtle);
                return false;
            }
            return true;
        }

        ///<summary>This API is used to Export the  configuration of the system to a csv file.
        ///</summary>
        /// <returns>bool</returns>
        public static bool ExportConfig(AmtSystem system, string savepath)
        {
#if !SILVER_BULLET
            if ((system == null) || (system.State != AmtSystemObjState.Connected)) return false;
#endif
            if (system.Assets == null)
            {
                return true;
            }

            string[] strHeader = { "Host Name", "CPU Info", "MB Manu", "MB Prod", "MB Version", "MB Serial No", "RAM", "HDD" };
            StreamWriter sw = null;
            try
            {


                if (File.Exists(savepath) == false)
                {

                    sw = new StreamWriter(savepath, false);
                    int cnt = strHeader.Length;
                    for (int i = 0; i < cnt; i++)
                    {
                        sw.Write((String)strHeader.GetValue(i));

                        if (i < cnt - 1)
                        {
                            sw.Write(", ");
                        }
                    }
                    sw.Write(sw.NewLine);
                    sw.Close();
                }

                sw = new StreamWriter(savepath, true);
                sw.Write(system.HostName);
                sw.Write(", ");

                AmtHardwareProcessor[] processors = system.Assets.GetProcessors();
                string strProcessors = null;
                if (processors != null)
                {
                    foreach (AmtHardwareProcessor proc in processors)
                    {
                        strProcessors = strProcessors + proc.Version.ToString() + " ";
                    }
                    sw.Write(strProcessors);
                    sw.Write(", ");
                }
                else
                {
                    sw.Write(", ");
                }

                AmtHardwareBaseBoard Baseboard = system.Assets.GetBaseBoard();
                if (Baseboard != null)
                {
                    sw.Write(Baseboard.Manufacturer);
                    sw.Write(", ");
                    sw.Write(Baseboard.Product);
                    sw.Write(", ");
                    sw.Write(Baseboard.Version);
                    sw.Write(", ");
                    sw.Write(Baseboard.SerialNumber);
                    sw.Write(", ");
                }
                else
                {
                    sw.Write(", , , , ");
                }
                AmtHardwareMemoryModule[] memory = system.Assets.GetMemoryModules();
                string strMemory = null;
                uint i1 = 1;
                if (memory != null)
                {
                    foreach (AmtHardwareMemoryModule mem in memory)
                    {
                        ulong LogestSize = mem.Size / 1024;
                        strMemory = strMemory + i1 + "-" + LogestSize + " MB ";
                        i1++;
                    }
                    sw.Write(strMemory);
                    sw.Write(", ");
                }
                else
                {
                    sw.Write(", ");
                }

                AmtHardwareMediaDevice[] drive = system.Assets.GetMediaDevices();
                string strDrive = null;
                if (drive != null)
                {
                    foreach (AmtHardwareMediaDevice HDrive in drive)
                    {
                        ulong j = HDrive.MaxMediaSize / 1048576;
                        strDrive = strDrive + j + " MB " + HDrive.ModelNumber;
                    }
                    sw.Write(strDrive);
                    sw.Write(", ");
                }
                else
                {
                    sw.Write(", ");
                }
                sw.Write(sw.NewLine);

                sw.Close();
            }
            catch
            {
                if (sw != null) sw.Close();
                System.Windows.Forms.MessageBox.Show(AMT_Info_Browser.Properties.Resources.Exportfailmsg,
                                AMT_Info_Browser.Properties.Resources.Errorexportexcelmsgtle);
                return false;
            }
            return true;
        }

        ///<summary>This API is used to Read NVRAM content 
        ///</summary>
        /// <returns>void</returns>
        public static void ReadFromNVRAM(AmtSystem computer)
        {
            AmtApplication application = null;
            application = computer.Storage.LocateApplication(ENTERPRISE_NAME, VENDOR_NAME, APPLICATION_NAME);
            if (null == application)
            {
                MessageBox.Show(Properties.Resources.NodataNVRAM, Properties.Resources.NOdatatle);
                return;
            }

            AmtStorageBlock[] block = computer.Storage.GetStorageBlocks(application);
            AmtStorageBlock rBlock = null;
            if (null != block)
            {
                foreach (AmtStorageBlock local_block in block)
                {
                    if (STORAGE_BLOCK_NAME == local_block.Name)
                    {
                        rBlock = local_block;
                        break;
                    }
                }
            }

            if (null == rBlock)
            {
                MessageBox.Show(Properties.Resources.NodataNVRAM, Properties.Resources.NOdatatle);
                return;
            }

            try
            {
                byte[] sBuf = new byte[rBlock.Size];
                sBuf = rBlock.ReadBlock();

                UInt32 FileNameLen = sBuf[0];
                byte[] lenFileName = new byte[FileNameLen];
                for (int i = 0; i < FileNameLen; i++)
                {
                    lenFileName[i] = sBuf[i + 1];
                }

                UInt32 FileLenth = (UInt32)(sBuf[FileNameLen + 1] | sBuf[FileNameLen + 2] << 8 |
                                         sBuf[FileNameLen + 3] << 16 | sBuf[FileNameLen + 4] << 24);
                byte[] lenFile = new byte[FileLenth];
                for (int i = 0; i < FileLenth; i++)
                {
                    lenFile[i] = sBuf[i + FileNameLen + 5];
                }

                SaveFileDialog dlg = new SaveFileDialog();
                dlg.Title = "Save to File";
                dlg.FileName = System.Text.Encoding.UTF8.GetString(lenFileName);
                dlg.Filter = "All files (*.*)|*.*";
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    FileStream myFs = new FileStream(dlg.FileName, FileMode.Create);
                    myFs.Write(lenFile, 0, (int)FileLenth);
                    myFs.Close();
                }
            }
            catch
            {
                MessageBox.Show(Properties.Resources.Readerrormsg, Properties.Resources.Readerrormsgtle);
            }
        }

        ///<summary>This API is used to erase the contents of NVRAM.
        ///</summary>
        /// <returns>void</returns>

        public static void EraseNRAM(AmtSystem computer)
        {
            AmtApplication[] application = computer.Storage.GetRegisteredApplications();
            if (null != application)
            {
                foreach (AmtApplication app in application)
                {
                    AmtCallStatus state = computer.Storage.RemoveApplication(app);
                    if (state != AmtCallStatus.SUCCESS)
                    {
                        MessageBox.Show(AMT_Info_Browser.Properties.Resources.Erasefailedmsg,
                                AMT_Info_Browser.Properties.Resources.Erasefailtle,
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                }
            }

            AmtEnterprise[] Enttetry = computer.Storage.GetEnterpriseEntries();
            if (null != Enttetry)
            {
                foreach (AmtEnterprise enty in Enttetry)
                {
                    AmtCallStatus state = computer.Storage.RemoveEnterpriseEntry(enty);
                    if (state != AmtCallStatus.SUCCESS)
                    {
                        MessageBox.Show(AMT_Info_Browser.Properties.Resources.Erasefailedmsg,
                                AMT_Info_Browser.Properties.Resources.Erasefailtle,
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                }
            }

            MessageBox.Show(AMT_Info_Browser.Properties.Resources.Erasesuccessmsg,
                                AMT_Info_Browser.Properties.Resources.Erasemsgtle);
        }

        ///<summary>This API is used to write the contents to NVRAM.
        ///</summary>
        /// <returns>void</returns>
        public static void WriteToNVRAM(AmtSystem computer)
        {
            uint AvailableSize = 0;
            AmtEnterprise ent = null;
            AmtApplication APP = null;
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Title = "Load from File";
            dlg.Filter = "All files (*.*)|*.*";
            FileStream myFs = null;
            if (DialogResult.OK != dlg.ShowDialog())
            {
                return;
            }
            char[] deli = { '\\', '\\' };
            string[] FileNameValues = dlg.FileName.Split(deli);

            // Retrieve the file name from the above array.
            String fileName = FileNameValues[FileNameValues.Length - 1];
            UInt32 StoreSize = 0;
            if (fileName.Length > 255)
            {
                MessageBox.Show(AMT_Info_Browser.Properties.Resources.Filenameerrormsg,
                                AMT_Info_Browser.Properties.Resources.Filenameerroetle,
                                MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            else
            {
                try
                {
                    myFs = new FileStream(dlg.FileName, FileMode.Open);
                }
                catch
                {
                    MessageBox.Show(AMT_Info_Browser.Properties.Resources.Fileopenerror,
                                AMT_Info_Browser.Properties.Resources.Fileopenerrortle);
                    return;
                }

                if (0 == myFs.Length)
                {
                    MessageBox.Show(AMT_Info_Browser.Properties.Resources.Fileemptymsg,
                                AMT_Info_Browser.Properties.Resources.Fileemptymsgtitle);
                    myFs.Close();
                }
                else
                {
                    StoreSize = (UInt32)myFs.Length + 4 + (UInt32)fileName.Length + 1;

                    if (StoreSize > STORAGE_BLOCK_SIZE)
                    {
                        MessageBox.Show(AMT_Info_Browser.Properties.Resources.Fileerrormsg,
                                AMT_Info_Browser.Properties.Resources.Fileerroemsgtle);
                        myFs.Close();
                    }
                    else
                    {
                        Cursor.Current = Cursors.WaitCursor;
                        APP = computer.Storage.LocateApplication(ENTERPRISE_NAME, VENDOR_NAME, APPLICATION_NAME);
                        if (null != APP)
                        {
                            AmtStorageBlock[] IsExist = computer.Storage.GetStorageBlocks(APP);
                            foreach (AmtStorageBlock local_block in IsExist)
                            {
                                local_block.Remove();
                            }
                        }

                        GlobalStorageAttributesType returnedAttributes = null;
                        returnedAttributes = computer.Storage.GetStorageAttributes();



                        AvailableSize = returnedAttributes.TotalStorage - returnedAttributes.TotalAllocatedStorage;

                        if (0 == AvailableSize)
                        {
                            MessageBox.Show(AMT_Info_Browser.Properties.Resources.NVRAMfullmsg,
                                AMT_Info_Browser.Properties.Resources.NVRAMfullmsgtle);
                            myFs.Close();
                            return;
                        }

                        try
                        {
                            if (StoreSize > AvailableSize)
                            {
                                MessageBox.Show(AMT_Info_Browser.Properties.Resources.NVRAMwriteerrormsg,
                                AMT_Info_Browser.Properties.Resources.NVRAMwriteerrormsgtle);
                                myFs.Close();
                                return;
                            }

                            UInt32 setStoreSize = 0;

                            if (0 == (StoreSize % 4096))
                            {
                                setStoreSize = StoreSize;
                            }
                            else
                            {
                                UInt32 factor = StoreSize / 4096;
                                setStoreSize = (factor * 4096) + 4096;
                            }

                            if (null == APP)
                            {
                                AmtEnterprise[] enty = computer.Storage.GetEnterpriseEntries();
                                foreach (AmtEnterprise localEnt in enty)
                                {
                                    if (ENTERPRISE_NAME == localEnt.Name)
                                    {
                                        ent = localEnt;
                                        break;
                                    }
                                }

                                if (null == ent)
                                {
                                    ent = computer.Storage.AddEnterpriseEntry(ENTERPRISE_NAME);
                                }
                                AmtStorageAlloc existALLOC = null;

                                AmtStorageAlloc[] allcs = computer.Storage.GetStorageAllocations();
                                if (null != allcs)
                                {
                                    foreach (AmtStorageAlloc loclAlloc in allcs)
                                    {
                                        if ((VENDOR_NAME == loclAlloc.SnrpEntryVendorName) &&
                                            (APPLICATION_NAME == loclAlloc.SnrpEntryApplicationName))
                                        {
                                            existALLOC = loclAlloc;
                                            break;
                                        }
                                    }
                                }
                                if (null == existALLOC)
                                {
                                    existALLOC = computer.Storage.AddStorageFpaclEntry(VENDOR_NAME, APPLICATION_NAME, STORAGE_BLOCK_SIZE);

                                }

                                AmtStorageBlock CreatedBlock = null;

                                computer.Storage.AllocateBlock(ENTERPRISE_NAME, VENDOR_NAME, APPLICATION_NAME,
                                    System.Guid.Empty, STORAGE_BLOCK_NAME, setStoreSize, out CreatedBlock);


                                APP = computer.Storage.LocateApplication(ENTERPRISE_NAME, VENDOR_NAME, APPLICATION_NAME);
                            }
                            AmtStorageBlock[] block = computer.Storage.GetStorageBlocks(APP);
                            foreach (AmtStorageBlock local_block in block)
                            {
                                local_block.Remove();
                            }


                            AmtStorageBlock rBlock;
                            computer.Storage.AllocateBlock(APP, STORAGE_BLOCK_NAME, setStoreSize, out rBlock);

                            byte[] buf = new byte[myFs.Length];
                            byte[] AllcoatedBuf = new byte[myFs.Length + 4 + (UInt32)fileName.Length + 1];
                            myFs.Read(buf, 0, (int)myFs.Length);

                            AllcoatedBuf[0] = (byte)fileName.Length;

                            char[] charArr = fileName.ToCharArray();
                            for (byte i = 0; i < (byte)fileName.Length; i++)
                            {
                                AllcoatedBuf[i + 1] = System.Convert.ToByte(charArr[i]);
                            }
                            AllcoatedBuf[fileName.Length + 1] = (byte)(myFs.Length & 0x000000FF);
                            AllcoatedBuf[fileName.Length + 2] = (byte)((myFs.Length & 0x0000FF00)>>8);
                            AllcoatedBuf[fileName.Length + 3] = (byte)((myFs.Length & 0x00FF0000)>>16);
                            AllcoatedBuf[fileName.Length + 4] = (byte)((myFs.Length & 0xFF000000)>>24);

                            int j = fileName.Length + 5;
                            for (; j < (UInt32)StoreSize; j++)
                            {
                                AllcoatedBuf[j] = buf[j - (fileName.Length + 5)];
                            }

                            if (AmtStorageWrapper.AmtStorageStatus.Success != rBlock.WriteBlock(AllcoatedBuf))
                            {
                                MessageBox.Show(AMT_Info_Browser.Properties.Resources.NVRAMwriteerrormsg2,
                                AMT_Info_Browser.Properties.Resources.NVRAMwriteerrormsgtle);
                            }
                            Cursor.Current = Cursors.Default;
                            myFs.Close();
                        }
                        catch
                        {
                            Cursor.Current = Cursors.Default;
                            if (myFs != null)
                            {
                                myFs.Close();
                            }
                            MessageBox.Show(AMT_Info_Browser.Properties.Resources.ErrorNVRAMmsg,
                                AMT_Info_Browser.Properties.Resources.ErrorNVRAMmsgtle);
                        }
                    }
                }
            }
        }

        ///<summary>This API is used to get the local system FQDN
        ///</summary>
        /// <returns>string</returns>
        public static string GetLocalFqdn()
        {
            if (GetLocalFqdnCache != null) return GetLocalFqdnCache;

            System.Net.NetworkInformation.NetworkInterface[] nicArr = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
            if (nicArr.Length == 0) { return null; }

            foreach (System.Net.NetworkInformation.NetworkInterface nic in nicArr)
            {
                string suffix = nic.GetIPProperties().DnsSuffix;
                if (suffix != null && suffix.Length > 0) { GetLocalFqdnCache = System.Net.Dns.GetHostName() + '.' + suffix; return GetLocalFqdnCache; }
            }
            return null;
        }

        ///<summary>This API is used to check whether the managed system is reachable on the network
        ///</summary>
        /// <returns>Boolean</returns>
        public static bool GetNetworkStatus(AmtSystem system)
        {
            // Use SendARP kernel mode function to retrieve the MAC address.
#region SendARP_Kernel_Mode
            byte[] macAddr = new byte[6];
            int macAddrLen = macAddr.Length;
            int nRetval = 0;
            Int32 dest = 0;

            #region New logic
            if (system.MeshServer != null)
                return true;

            // Resolve "HostName" and convert it into IP address
            System.Net.IPAddress hostIpAddress;
            if (System.Net.IPAddress.TryParse(system.HostName, out hostIpAddress) == false)
            {
                // The target is not an IP addresss, try to resolve it as a DNS name
                System.Net.IPHostEntry hostEntry = system.GetDnsEntry();
                if ((hostEntry != null) && (hostEntry.AddressList.Length > 0)) { hostIpAddress = hostEntry.AddressList[0]; }
            }

            // If we have a valid IP address, use it for ARP lookup
            if (hostIpAddress == null) { return false; }
            dest = BitConverter.ToInt32(hostIpAddress.GetAddressBytes(), 0);
            #endregion

            ArpEntryStruct arpEntry = getArpEntry(dest);
            uint nRet = DeleteIpNetEntry(ref arpEntry);

            for (int loop = 0; loop < ARP_RETRY; loop++)
            {
                nRetval = SendARP(dest, 0, macAddr, ref macAddrLen);
                if (nRetval == 0) break;
            }

            if (nRetval != 0)
            {
                MessageBox.Show(AMT_Info_Browser.Properties.Resources.Networkerrormsg,
                    AMT_Info_Browser.Properties.Resources.Networkerrormsgtle);
                return false;
            }
#endregion
            return true;
        }

        ///<summary>This API is used to Print assests and policy.
        ///</summary>
        /// <returns>void</returns>
        public static void PrintAssetsAndPolicy(bool printAssetsFlag, bool printPolicyFlag, string printHeader, TreeNode rootNode, PrintDialog printdialog, SaveFileDialog savefiledialog)
        {
            String strAssets = null;
            String strPolicy = null;

            strAssetsAndPoliciesToPrint = null;
            // Get the currently selected systems
            System.Collections.ArrayList systems = ISDUUtils.GetNodeTagsofTypeRec(rootNode, typeof(AmtSystem));
            if (null == systems) return;
            foreach (AmtSystem system in systems)
            {
                // Skip offline computers
                if (system.State != AmtSystemObjState.Connected) { continue; }

                // Write the System's Hostname
                strAssetsAndPoliciesToPrint = strAssetsAndPoliciesToPrint + HOST_NAME_HEADER + system.HostName + "\r\n";

                // Assets Changes
                if (printAssetsFlag)
                {
                    // Add asset information
                    strAssets = null;
                    AmtHardwareProcessor[] processors = system.Assets.GetProcessors();
                    strAssets += CPU_INFO_HEADER;
                    if (processors != null)
                    {
                        foreach (AmtHardwareProcessor proc in processors)
                        {
                            strAssets = strAssets + proc.Version.ToString() + "\r\n";
                        }
                    }

                    AmtHardwareBaseBoard Baseboard = system.Assets.GetBaseBoard();
                    if (Baseboard != null)
                    {
                        strAssets = strAssets + MB_MANUFAC_HEADER + Baseboard.Manufacturer.ToString() + "\r\n";
                        strAssets = strAssets + MB_PRODUCT_HEADER + Baseboard.Product.ToString() + "\r\n";
                        strAssets = strAssets + MB_VERSION_HEADER + Baseboard.Version.ToString() + "\r\n";
                        strAssets = strAssets + MB_SERIALNUMBER_HEADER + Baseboard.SerialNumber.ToString() + "\r\n";

                    }

                    uint i = 1;
                    AmtHardwareMemoryModule[] memory = system.Assets.GetMemoryModules();
                    strAssets += RAM_INFO_HEADER;
                    if (memory != null) foreach (AmtHardwareMemoryModule mem in memory)
                    {
                        ulong LogestSize = mem.Size / 1024;
                        strAssets = strAssets + i + "-" + LogestSize + " MB ";
                        i++;
                    }
                    strAssets += "\r\n";

                    i = 1;
                    AmtHardwareMediaDevice[] drive = system.Assets.GetMediaDevices();
                    strAssets += HARD_DISK_INFO_HEADER + "\r\n";
                    if (drive != null) foreach (AmtHardwareMediaDevice HDrive in drive)
                    {
                        ulong j = HDrive.MaxMediaSize / 1048576;
                        strAssets = strAssets + i + "-" + j + " MB " + HDrive.ModelNumber + "\r\n";
                        i++;
                    }
                    strAssetsAndPoliciesToPrint = strAssetsAndPoliciesToPrint + strAssets + "\r\n\r\n";
                }
                // Assets Changes

                if (printPolicyFlag)
                {
                    strPolicy = null;
                    // Add policy information
                    strPolicy += POLICY_HEADER;
                    CircuitBreakerPolicyInfoType[] policies = system.CircuitBreaker.GetCircuitBreakerPolicies();
                    int iPolicyCount = 0;
                    if (policies != null) foreach (CircuitBreakerPolicyInfoType policy in policies)
                    {
                        // Add the policy name
                        iPolicyCount++;
                        strPolicy += policy.Policy.PolicyName.ToString();
                        strPolicy += "\r\n";

                        // Add policy's  filters
                        strPolicy += FILTER_HEADER;

                        uint[] policyFilters = policy.Policy.FilterCreationHandles;
                        String strfilterList = null;
                        int iCount = 0;
                        if (null == policyFilters)
                        {
                            strPolicy += FILTERS_LIST_EMPTY;
                        }
                        else
                        {
                            foreach (uint handle in policyFilters)
                            {

                                CircuitBreakerFilterInfoType filter = system.CircuitBreaker.GetCircuitBreakerFilter(handle);

                                if (0 == filter.Filter.FilterName.CompareTo("NoPing"))
                                {

                                    iCount++;
                                    strfilterList = strfilterList + iCount + "." + filter.Filter.FilterName + " - Filter is used to block Ping commands";
                                }
                                else if (true == filter.Filter.FilterName.StartsWith("FltDrpTCP"))
                                {

                                    iCount++;
                                    strfilterList = strfilterList + iCount + "." + filter.Filter.FilterName + " - Filter is used to block the TCP port number " + filter.Filter.FilterName.Substring(9);
                                }
                                else if (true == filter.Filter.FilterName.StartsWith("FltDrpUDP"))
                                {

                                    iCount++;
                                    strfilterList = strfilterList + iCount + "." + filter.Filter.FilterName + " - Filter is used to block the UDP port number " + filter.Filter.FilterName.Substring(9);
                                }
                                else if (0 == filter.Filter.FilterName.CompareTo("PassThruLocal"))
                                {

                                    iCount++;
                                    strfilterList = strfilterList + iCount + "." + filter.Filter.FilterName + " - Filter is used to Pass thru local acess";
                                }
                                else
                                {
                                    iCount++;
                                    // Any new filters created from the UI will come through this path
                                    strfilterList = strfilterList + iCount + "." + filter.Filter.FilterName;
                                }
                                strfilterList += "\r\n";
                            }
                            strPolicy = strPolicy + "\r\n" + strfilterList;
                        }
                    }
                    if (0 == iPolicyCount)
                    {
                        strPolicy += POLICY_LIST_EMPTY;
                    }
                    strAssetsAndPoliciesToPrint = strAssetsAndPoliciesToPrint + strPolicy + "\r\n\r\n";
                }
            } //loop end for foreach (AmtSystem system in systems)
            if (null != strAssetsAndPoliciesToPrint)
            {
                strAssetsAndPoliciesToPrint = printHeader + strAssetsAndPoliciesToPrint;
            }
            else
            {
                MessageBox.Show(AMT_Info_Browser.Properties.Resources.Nodatamsg,
                                AMT_Info_Browser.Properties.Resources.Nodatamsgtle);
                return;
            }

            // Printing takes the pages off the text; the file gets the whole of it.
            string report = strAssetsAndPoliciesToPrint;
            if ((printdialog != null) && (printdialog.ShowDialog() == DialogResult.OK))
            {
                PrintDocument document = new PrintDocument();
                document.PrintPage +=new PrintPageEventHandler(PrintAssets_PrintPage);
                document.PrinterSettings = printdialog.PrinterSettings;
                document.Print();
            }

            if (savefiledialog != null)
            {
                //default is *.txt
                savefiledialog.Title = null;
                savefiledialog.DefaultExt = "txt";
                savefiledialog.FileName = "Report.txt";
                savefiledialog.Filter = "Text Files (*.txt)|*.txt";

                if (savefiledialog.ShowDialog() == DialogResult.OK)
                    System.IO.File.WriteAllText(savefiledialog.FileName, report);

            }
        }

        /// <Summary>
        /// Method to have the UI output consistnetly accross the OS platforms
        /// Calculates string block length fitting into the page and prints it 
        /// next page functionality is also supported.
        /// </Summary>

        private static void PrintAssets_PrintPage(object sender, PrintPageEventArgs e)
        {
            // Figure out the number of lines per page
            int charsFitted = 0, linesFilled = 0;
            e.Graphics.MeasureString(strAssetsAndPoliciesToPrint, TIMES_NEW_ROMAN_SIZE_10, e.MarginBounds.Size,
                     StringFormat.GenericTypographic, out charsFitted, out linesFilled);

            // Print the text
            e.Graphics.DrawString(strAssetsAndPoliciesToPrint, TIMES_NEW_ROMAN_SIZE_10, Brushes.Black, e.MarginBounds,
                    StringFormat.GenericTypographic);

            // Adjust the assets string remove what we have successfully printed
            strAssetsAndPoliciesToPrint = strAssetsAndPoliciesToPrint.Substring(charsFitted);

            // If we have more to do print another page
            e.HasMorePages = (strAssetsAndPoliciesToPrint.Length > 0);
        }

        ///<summary>This API is used call back method to Overide design of listview.
        ///</summary>
        public static void DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
        {
            Rectangle rect = e.Bounds;
            Brush brush = new SolidBrush(Color.FromArgb(254, 251, 196));
            Pen pen = new Pen(Color.Black);
            Graphics graphic = e.Graphics;
            rect.Height = rect.Height;
            rect.Width = rect.Width;
            graphic.FillRectangle(brush, rect);
            rect.Height = rect.Height;
            rect.Width = rect.Width;
            rect.Inflate(1, 1);
            rect.Height = rect.Height - 2;
            graphic.DrawRectangle(pen, rect);
            brush.Dispose();
            pen.Dispose();
            StringFormat strFormat = new StringFormat();
            try
            {
                strFormat.Alignment = StringAlignment.Center;

                using (Font headFont = new Font("Arial", 9, FontStyle.Bold))
                {
                   graphic.DrawString(e.Header.Text, headFont, Brushes.Black, e.Bounds, strFormat);

                }
            }
            finally
            {
                if(strFormat != null)
                {
                    strFormat.Dispose();
                }
            }
            
            graphic.Dispose();
        }

        ///<summary>This API is used to Overide design of list view.
        ///</summary>
        public static void DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
        {
            StringFormat strFormat = new StringFormat();
            try
            {
                switch (e.Header.TextAlign)
                {
                    case HorizontalAlignment.Center:
                        strFormat.Alignment = StringAlignment.Center;
                        break;
                    case HorizontalAlignment.Right:
                        strFormat.Alignment = StringAlignment.Far;
                        break;
                }

                Rectangle rect = e.Bounds;
                Brush brush = new SolidBrush(Color.FromArgb(230, 230, 230));
                Graphics graph = e.Graphics;
                if ((e.ItemIndex % 2) == 0)
                {
                    graph.FillRectangle(brush, rect);
                }
                brush.Dispose();

                // Get the item being drawn for event viewr
                ListViewItem item = e.Item;
                if ((item.GetType() == typeof(ListViewItem)) && (e.ColumnIndex == 0))
                {
                    int itemX = e.Bounds.X + 2;
                    ListViewItem listItem = (ListViewItem)item;
                    ManageabilityStack.AmtEvent evnt = (AmtEvent)listItem.Tag;
                    if (evnt != null)
                    {
                        int iconIndex = 1;
                        int textY = e.Bounds.Y + ((e.Bounds.Height / 2) - (e.SubItem.Font.Height / 2));
                        if (evnt.EventSeverity < 5) iconIndex = 0;
                        if (evnt.EventSeverity > 10) iconIndex = 2;
                        if (listItem.ListView.SmallImageList != null)
                        {
                            Image img = listItem.ListView.SmallImageList.Images[iconIndex];
                            int imgY = e.Bounds.Y + ((e.Bounds.Height / 2) - (img.Height / 2));
                            graph.DrawImage(img, itemX, imgY, img.Width, img.Height);
                            itemX += img.Width + 2;
                            using (Brush textBrush = new SolidBrush(e.SubItem.ForeColor))
                            {
                                graph.DrawString(e.SubItem.Text, e.SubItem.Font, textBrush, itemX, textY);
                            }
                            return;
                        }
                    }
                }
                // Render the text for non-event viewr things using the default way
                graph.DrawString(e.SubItem.Text, e.SubItem.Font, Brushes.Black, e.Bounds, strFormat);
                graph.Dispose();
            }
            finally
            {
                if(strFormat!=null)
                {
                    strFormat.Dispose();
                }
            }
        }

        ///<summary>This API is used to hit the report uri
        ///</summary>
        static public bool SendHTTPRequest()
        {
            try
            {
                System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();

                //creating the HTTP request
                HttpWebRequest httpRequest = (HttpWebRequest)System.Net.WebRequest.Create(ReportUri);

                //set the Method property of the request to POST.
                httpRequest.Method = "POST";

                string Postdata = String.Format("appid={0}&appver={1}&appev={2}", AppName, AppVersion, AppType);
                byte[] data = encoding.GetBytes(Postdata);

                // set Content-Type header to application/x-www-form-urlencoded
                httpRequest.ContentType = "application/x-www-form-urlencoded";

                // set Content-Length header to the size of data array
                httpRequest.ContentLength = data.Length;

                Stream postStream = null;
                try
                {
                    Uri webProxy = System.Net.WebRequest.DefaultWebProxy.GetProxy(ReportUri);

                    if (webProxy != ReportUri)
                    {
                        httpRequest.Proxy = System.Net.WebRequest.DefaultWebProxy;
                        httpRequest.Proxy.Credentials = System.Net.CredentialCache.DefaultCredentials;
                    }
                    // write the data byte array to the stream
                    postStream = httpRequest.GetRequestStream();
                }
                catch
                {

                }

                if (postStream != null)
                {
                    postStream.Write(data, 0, data.Length);

                    // close the stream
                    postStream.Close();

                    // reading the response back from the server
                    HttpWebResponse httpResponse = (HttpWebResponse)httpRequest.GetResponse();

                }
                return true;

            }
            catch (Exception)
            {
                return false;
            }

        }

        static public void UpdateUI(MainForm Object)
        {
              
        }

        public static string AppName = "ISDU";
        public static string AppVersion = "2.0.0";
        public static string AppType = "instantiation";
        // The program's config (appSettings ReportUri) may name another address.
        public static Uri ReportUri = new Uri(System.Configuration.ConfigurationManager.AppSettings["ReportUri"] ?? "http://reports.example/public/report.ashx");
        private static string strAssetsAndPoliciesToPrint = null;
        private static System.Drawing.Font TIMES_NEW_ROMAN_SIZE_10 = new System.Drawing.Font("TIMES NEW ROMAN", 12);

       
        public static int iRowCount = 0;

        private static string GetLocalFqdnCache = null;

        public static string[] PowerStatesShort = new string[]
        {
            "S0",
            "S1",
            "S2",
            "S3",
            "S4",
            "S5",
            "S4/S5",
            "OFF",
            "S1/S3",
            "S1/S4",
            "OFF",
            "ON",
            "OFF",
            "#13",
            "#14",
            "#15",
            "N/A"
        };

        #region "Private Constants"
        private const String HOST_NAME_HEADER = "Host Name: ";
        private const String CPU_INFO_HEADER = "CPU Info: ";
        private const String MB_MANUFAC_HEADER = "MB Manufacturer: ";
        private const String MB_PRODUCT_HEADER = "MB Product: ";
        private const String MB_VERSION_HEADER = "MB Version: ";
        private const String MB_SERIALNUMBER_HEADER = "MB Serial Number: ";
        private const String RAM_INFO_HEADER = "RAM: ";
        private const String HARD_DISK_INFO_HEADER = "DISK Drive: ";
        private const String POLICY_HEADER = "Policy Name: ";
        private const String FILTER_HEADER = "Filters in the policy: ";
        private const String POLICY_LIST_EMPTY = "No Policies are active.";
        private const String FILTERS_LIST_EMPTY = "No Filters are available.";

        // for Write to NVRAM
        private const String APPLICATION_NAME = "myApplication";
        private const String STORAGE_BLOCK_NAME = "myStorageBlock";
        private const String ENTERPRISE_NAME = "myEnterprise";
        private const String VENDOR_NAME = "myVendor";
        private const UInt32 MAX_PARTNER_STORAGE_SIZE = 196608;
        private const UInt16 MAX_NON_PARTNER_STORAGE_SIZE = 0;
        private const UInt32 STORAGE_BLOCK_SIZE = 196608; //192K
        private const UInt16 FILE_NAME_STORAGE_SIZE = 1;
        private const UInt16 FILE_SIZE_LEN = 4;
        private const UInt16 FILE_NAME_MAX_LEN = 255;
        #endregion
    }
}
