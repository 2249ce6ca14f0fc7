using System;
using System.Collections.ObjectModel;
using Intel.Manageability.Cim;
using Intel.Manageability.Cim.Typed;

namespace ManageabilityStack
{
    /// <summary>
    /// The firmware's accounts and security settings: the user access list (kept in a cache until
    /// changed), the enabled redirection interfaces, the certificate store, and the commit that
    /// firmware before 3.0 needs before a change takes effect.
    /// </summary>
    public class AmtSecurityAdmin
    {
        /// <summary>
        /// One user account: its name, its password (only when it is written; the firmware never
        /// gives one back) and the realms, the groups of calls, that it may make.
        /// </summary>
        public class AmtUserAcl
        {
            public uint Handle;
            public string Username;
            public string Password;
            public uint[] Realms;

            public AmtUserAcl() { }
            public AmtUserAcl(string username, string password, uint[] realms) { Username = username; Password = password; Realms = realms; }
        }

        public class EnabledInterfaces
        {
            public bool SerialOverLAN;
            public bool IdeRedirection;
        }

        /// <summary>
        /// A certificate in the firmware's store, and the reference by which WS-Management calls
        /// name it.
        /// </summary>
        public class AmtStoredCert
        {
            public uint Handle;
            public CimReference Endpoint;
        }

        private AmtSystem system;
        private SecurityAdministrationService service;
        private AmtUserAcl[] UserAclCache = null;

        public AmtSecurityAdmin(SecurityAdministrationService service, AmtSystem system)
        {
            this.service = service;
            this.system = system;
        }

        public bool IsCached() { return UserAclCache != null; }
        public void ClearCache() { UserAclCache = null; }

        public void FetchCache()
        {
            AmtUserAcl[] entries;
            try { GetUserAclEntries(out entries); } catch (Exception) { }
        }

        public AmtCallStatus GetUserAclEntries(out AmtUserAcl[] entries)
        {
            entries = UserAclCache;
            if (entries != null) return AmtCallStatus.SUCCESS;
            uint[] handles;
            AmtCallStatus status = (AmtCallStatus)service.EnumerateUserAclEntries(out handles);
            if (status != AmtCallStatus.SUCCESS) return status;
            AmtUserAcl[] list = new AmtUserAcl[handles.Length];
            for (int i = 0; i < handles.Length; i++)
            {
                list[i] = new AmtUserAcl { Handle = handles[i] };
                status = (AmtCallStatus)service.GetUserAclEntry(handles[i], out list[i].Username, out list[i].Realms);
                if (status != AmtCallStatus.SUCCESS) return status;
            }
            UserAclCache = entries = list;
            return AmtCallStatus.SUCCESS;
        }

        /// <summary>
        /// Replaces every user account with the given ones, then commits.
        /// </summary>
        public AmtCallStatus ResetUserAclEntries(AmtUserAcl[] entries)
        {
            AmtUserAcl[] current;
            AmtCallStatus status = GetUserAclEntries(out current);
            UserAclCache = null;
            if (status != AmtCallStatus.SUCCESS) return status;
            foreach (AmtUserAcl entry in current)
            {
                status = (AmtCallStatus)service.RemoveUserAclEntry(entry.Handle);
                if (status != AmtCallStatus.SUCCESS) return status;
            }
            foreach (AmtUserAcl entry in entries)
            {
                status = (AmtCallStatus)service.AddUserAclEntry(entry.Username, entry.Password, entry.Realms, out entry.Handle);
                if (status != AmtCallStatus.SUCCESS) return status;
            }
            return CommitChanges();
        }

        public EnabledInterfaces GetEnabledInterfaces()
        {
            EnabledInterfaces i = new EnabledInterfaces();
            service.GetEnabledInterfaces(out i.SerialOverLAN, out i.IdeRedirection);
            return i;
        }

        public AmtCallStatus SetEnabledInterfaces(EnabledInterfaces i) { return (AmtCallStatus)service.SetEnabledInterfaces(i.SerialOverLAN, i.IdeRedirection); }

        public AmtCallStatus CommitChanges() { return (AmtCallStatus)service.CommitChanges(); }

        // The administrator's account name and password.
        public AmtCallStatus SetAdminAclEntry(string username, string password) { return (AmtCallStatus)service.SetAdminAclEntry(username, password); }

        /// <summary>
        /// The certificates in the firmware's store, read over WS-Management.
        /// </summary>
        public AmtCallStatus CertStoreGetCertificates(out AmtStoredCert[] certs)
        {
            certs = null;
            if (system.WsMan == null) return AmtCallStatus.CALL_SKIPPED;
            try
            {
                Collection<AMT_PublicKeyCertificate> list = AMT_PublicKeyCertificate.Enumerate(system.WsMan.Client);
                certs = new AmtStoredCert[list.Count];
                for (int i = 0; i < certs.Length; i++)
                {
                    string id = list[i].InstanceID;
                    certs[i] = new AmtStoredCert { Handle = uint.Parse(id.Substring(id.LastIndexOf(' ') + 1)), Endpoint = list[i].Reference };
                }
                return AmtCallStatus.SUCCESS;
            }
            catch (Exception e) { system.WsMan.WsmanException(e); return AmtCallStatus.FAILED_WEB_CALL; }
        }
    }
}
