using System;

namespace ManageabilityStack
{
    /// <summary>
    /// What is kept of a computer between runs and in a saved list (XML and SOAP serialisable):
    /// where it is, who logs in and, only when the user asked for it, the password. A switchbox
    /// entry stands for no computer of its own and is not listed.
    /// </summary>
    [Serializable]
    public class AmtSerialSystemSettings
    {
        public string Hostname;
        public int Port;
        public string Username;
        public string Password;
        public bool RememberPassword;
        public bool UseTls;
        public bool Switchbox;

        public AmtSerialSystemSettings() { }

        public AmtSerialSystemSettings(AmtSystem computer)
        {
            Hostname = computer.HostName;
            Port = computer.Port;
            Username = computer.Username;
            RememberPassword = computer.RememberPassword;
            if (RememberPassword) Password = computer.Password;
            UseTls = computer.UseTls;
        }

        public AmtSystem GetSystem() { return new AmtSystem(Hostname, Port, Username, Password, RememberPassword, false) { UseTls = UseTls }; }
    }
}
