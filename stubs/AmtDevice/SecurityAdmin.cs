// Stand-in for a management firmware: its user accounts beside the administrator and the
// redirection interfaces that are enabled.
using System.Collections.Generic;
using System.Linq;

namespace AmtDeviceStandIn
{
    public class SecurityAdminHandler
    {
        public class UserAccount { public string Name, Password; public uint[] Realms; }

        public Dictionary<uint, UserAccount> Users = new Dictionary<uint, UserAccount>();
        public bool SerialOverLAN = true, IdeRedirection = true;
        private uint nextHandle = 1;

        public SecurityAdminHandler() { Users[nextHandle++] = new UserAccount { Name = "operator", Password = "Op3rator!", Realms = new uint[] { 5, 6 } }; }

        public uint EnumerateUserAclEntries(out uint[] Handles) { lock (Users) Handles = Users.Keys.ToArray(); return 0; }

        public uint GetUserAclEntry(uint Handle, out string Username, out uint[] Realms)
        {
            UserAccount u;
            lock (Users) Users.TryGetValue(Handle, out u);
            Username = u?.Name;
            Realms = u?.Realms;
            return (u == null) ? 1u : 0u;
        }

        // A name must be new and a password given.
        public uint AddUserAclEntry(string Username, string Password, uint[] Realms, out uint Handle)
        {
            Handle = 0;
            lock (Users)
            {
                if (string.IsNullOrEmpty(Username) || string.IsNullOrEmpty(Password) || Users.Values.Any(u => u.Name == Username)) return 1;
                Users[Handle = nextHandle++] = new UserAccount { Name = Username, Password = Password, Realms = Realms ?? new uint[0] };
            }
            return 0;
        }

        // The administrator's account: a name and a password of eight characters or more. The
        // device takes it (AmtDevice.User and Password).
        public System.Action<string, string> SetAdmin;
        public uint SetAdminAclEntry(string Username, string Password)
        {
            if (string.IsNullOrEmpty(Username) || Password == null || Password.Length < 8) return 1;
            SetAdmin(Username, Password);
            return 0;
        }

        public uint RemoveUserAclEntry(uint Handle) { lock (Users) return Users.Remove(Handle) ? 0u : 1u; }

        public uint GetEnabledInterfaces(out bool SerialOverLAN, out bool IdeRedirection) { SerialOverLAN = this.SerialOverLAN; IdeRedirection = this.IdeRedirection; return 0; }
        public uint SetEnabledInterfaces(bool SerialOverLAN, bool IdeRedirection) { this.SerialOverLAN = SerialOverLAN; this.IdeRedirection = IdeRedirection; return 0; }

        // Changes take effect when they are made.
        public uint CommitChanges() { return 0; }
    }
}
