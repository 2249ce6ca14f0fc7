using ManageabilityStack;
using MeshInterface;

namespace MeshCommon
{
    /// <summary>
    /// Tunnels through a computer's mesh server to its firmware: a port on 127.0.0.1 that the
    /// server relays to the node's firmware port (16992 for administration, 16994 for
    /// serial-over-LAN; 16993 and 16995 under TLS; for the remote desktop, the standard VNC port
    /// 5900, which the viewer reaches straight). A tunnel to a node's port is made once and kept.
    /// </summary>
    public static class MeshTunnelHelper
    {
        public enum MeshTunnelType { Admin, SOL, KVM }

        // The tunnel's local port, 0 when none could be opened. The administration tunnel is
        // also where the computer is then connected.
        public static int SetupMeshTunnels(AmtSystem computer, MeshTunnelType type)
        {
            MeshSwarmServer server = computer.MeshServer as MeshSwarmServer;
            if (server == null || computer.MeshId == null) return 0;
            byte[] node = MeshUtils.HexToBytes(computer.MeshId);
            ushort port = (type == MeshTunnelType.KVM) ? (ushort)5900 : (ushort)(((type == MeshTunnelType.Admin) ? 16992 : 16994) + (computer.UseTls ? 1 : 0));
            MeshTcpTunnel tunnel = server.GetFullTunnel(node, port, true);
            if (tunnel == null) tunnel = server.StartFullTunnel(node, port, true, false, 0);
            else if (!tunnel.Start()) tunnel = null;
            if (tunnel == null) return 0;
            if (type == MeshTunnelType.Admin) { computer.HostName = "127.0.0.1"; computer.Port = tunnel.localport; }
            return tunnel.localport;
        }
    }
}
