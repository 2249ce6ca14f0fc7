using System;
using System.Runtime.InteropServices;

namespace ManageabilityStack
{
    /// <summary>
    /// A computer's redirection sessions through the native redirection library (IMRSDK_x64.dll
    /// in a 64-bit process, IMRSDK.dll in a 32-bit one): serial-over-LAN, on the firmware's
    /// redirection port (16994, or RedirectionOverridePort on this computer where a tunnel
    /// reaches it), and IDE-R, which gives the computer a floppy and a CD read from files here.
    /// </summary>
    public class AmtRedirectorWrapper
    {
        // Refused: the firmware refused the session or the login; NotReached: no connection.
        public enum IMRResult { Success = 0, Refused = 1, NotReached = 2 }

        static class X64
        {
            const string Library = "IMRSDK_x64.dll";
            [DllImport(Library)] public static extern int Redirector_Version();
            [DllImport(Library)] public static extern IMRResult Redirector_Open(string host, int port, string user, string password, string type, out int session);
            [DllImport(Library)] public static extern IMRResult Redirector_Send(int session, byte[] data, int length);
            [DllImport(Library)] public static extern int Redirector_Receive(int session, byte[] buffer, int size, int timeout);
            [DllImport(Library)] public static extern IMRResult Redirector_Close(int session);
            [DllImport(Library)] public static extern IMRResult Redirector_OpenIder(string host, int port, string user, string password, string floppy, string cd, int start, out int session);
            [DllImport(Library)] public static extern IMRResult Redirector_IderStatistics(int session, out int transfer, out long sent, out long received);
            [DllImport(Library)] public static extern IMRResult Redirector_CloseIder(int session);
        }

        static class X86
        {
            const string Library = "IMRSDK.dll";
            [DllImport(Library)] public static extern int Redirector_Version();
            [DllImport(Library)] public static extern IMRResult Redirector_Open(string host, int port, string user, string password, string type, out int session);
            [DllImport(Library)] public static extern IMRResult Redirector_Send(int session, byte[] data, int length);
            [DllImport(Library)] public static extern int Redirector_Receive(int session, byte[] buffer, int size, int timeout);
            [DllImport(Library)] public static extern IMRResult Redirector_Close(int session);
            [DllImport(Library)] public static extern IMRResult Redirector_OpenIder(string host, int port, string user, string password, string floppy, string cd, int start, out int session);
            [DllImport(Library)] public static extern IMRResult Redirector_IderStatistics(int session, out int transfer, out long sent, out long received);
            [DllImport(Library)] public static extern IMRResult Redirector_CloseIder(int session);
        }

        // An IDE-R session's traffic: whether the computer's redirected drives are enabled, the bytes sent and received.
        public class IderStatistics { public bool data_transfer; public long data_sent, data_received; }

        private AmtSystem system;
        private int sol = -1, ider = -1;

        public AmtRedirectorWrapper(AmtSystem system) { this.system = system; }

        // Whether the native library is there to load.
        public static bool CheckRedirectionWrapper()
        {
            try { return (Utils.is64Bit() ? X64.Redirector_Version() : X86.Redirector_Version()) > 0; }
            catch (DllNotFoundException) { return false; }
            catch (EntryPointNotFoundException) { return false; }
        }

        private string Host { get { return (system.RedirectionOverridePort != 0) ? "127.0.0.1" : system.HostName; } }
        private int Port { get { return (system.RedirectionOverridePort != 0) ? system.RedirectionOverridePort : 16994; } }

        public IMRResult OpenSol()
        {
            if (sol >= 0) return IMRResult.Success;
            string host = Host;
            int port = Port;
            int session;
            IMRResult result = Utils.is64Bit() ? X64.Redirector_Open(host, port, system.Username, system.Password, "SOL ", out session) : X86.Redirector_Open(host, port, system.Username, system.Password, "SOL ", out session);
            if (result == IMRResult.Success) sol = session;
            return result;
        }

        public IMRResult SendSol(byte[] data)
        {
            if (sol < 0) return IMRResult.NotReached;
            return Utils.is64Bit() ? X64.Redirector_Send(sol, data, data.Length) : X86.Redirector_Send(sol, data, data.Length);
        }

        // The bytes received into buffer: 0 when none came within the timeout (milliseconds), -1 once the session ended.
        public int ReceiveSol(byte[] buffer, int timeout)
        {
            if (sol < 0) return -1;
            return Utils.is64Bit() ? X64.Redirector_Receive(sol, buffer, buffer.Length, timeout) : X86.Redirector_Receive(sol, buffer, buffer.Length, timeout);
        }

        public void CloseSol()
        {
            if (sol < 0) return;
            if (Utils.is64Bit()) X64.Redirector_Close(sol); else X86.Redirector_Close(sol);
            sol = -1;
        }
    
        // Redirects the image files (or drives) floppy and cdrom; start: 1 at once, 2 gracefully, 3 at the computer's next reset.
        public IMRResult OpenIder(string floppy, string cdrom, int start)
        {
            if (ider >= 0) return IMRResult.Success;
            int session;
            IMRResult result = Utils.is64Bit() ? X64.Redirector_OpenIder(Host, Port, system.Username, system.Password, floppy, cdrom, start, out session) : X86.Redirector_OpenIder(Host, Port, system.Username, system.Password, floppy, cdrom, start, out session);
            if (result == IMRResult.Success) ider = session;
            return result;
        }

        // The IDE-R session's statistics; null while none is open.
        public IderStatistics GetRedirectorStats()
        {
            if (ider < 0) return null;
            IderStatistics stats = new IderStatistics();
            int transfer;
            IMRResult result = Utils.is64Bit() ? X64.Redirector_IderStatistics(ider, out transfer, out stats.data_sent, out stats.data_received) : X86.Redirector_IderStatistics(ider, out transfer, out stats.data_sent, out stats.data_received);
            stats.data_transfer = transfer != 0;
            return (result == IMRResult.Success) ? stats : null;
        }

        public void CloseIder()
        {
            if (ider < 0) return;
            if (Utils.is64Bit()) X64.Redirector_CloseIder(ider); else X86.Redirector_CloseIder(ider);
            ider = -1;
        }
    }
}
