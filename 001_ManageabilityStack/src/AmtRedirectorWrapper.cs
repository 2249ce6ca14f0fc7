using System;
using System.Runtime.InteropServices;

namespace ManageabilityStack
{
    /// <summary>
    /// A computer's redirection sessions through the native redirection library (IMRSDK_x64.dll
    /// in a 64-bit process, IMRSDK.dll in a 32-bit one): serial-over-LAN, on the firmware's
    /// redirection port (16994, or RedirectionOverridePort on this computer where a tunnel
    /// reaches it).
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
        }

        static class X86
        {
            const string Library = "IMRSDK.dll";
            [DllImport(Library)] public static extern int Redirector_Version();
            [DllImport(Library)] public static extern IMRResult Redirector_Open(string host, int port, string user, string password, string type, out int session);
            [DllImport(Library)] public static extern IMRResult Redirector_Send(int session, byte[] data, int length);
            [DllImport(Library)] public static extern int Redirector_Receive(int session, byte[] buffer, int size, int timeout);
            [DllImport(Library)] public static extern IMRResult Redirector_Close(int session);
        }

        private AmtSystem system;
        private int sol = -1;

        public AmtRedirectorWrapper(AmtSystem system) { this.system = system; }

        // Whether the native library is there to load.
        public static bool CheckRedirectionWrapper()
        {
            try { return (Utils.is64Bit() ? X64.Redirector_Version() : X86.Redirector_Version()) > 0; }
            catch (DllNotFoundException) { return false; }
            catch (EntryPointNotFoundException) { return false; }
        }

        public IMRResult OpenSol()
        {
            if (sol >= 0) return IMRResult.Success;
            string host = (system.RedirectionOverridePort != 0) ? "127.0.0.1" : system.HostName;
            int port = (system.RedirectionOverridePort != 0) ? system.RedirectionOverridePort : 16994;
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
    }
}
