/*
 * Manages a device's remote access setup: the remote servers, the policies that say when a tunnel
 * to them is opened, and two user-initiated connection switches. Every operation picks a back end
 * with the same test: the WSMan client when it exists and CoreVersion is at least 5.0, otherwise
 * the MEI service passed to the constructor. Results of the Get methods are held in per-instance
 * caches, which later changes either drop or overwrite so the next Get reads the device again.
 * FetchCache fills all the caches in one pass. On the WSMan path, server and policy objects from
 * the Get methods carry the references that later remove, update and add calls need, so those
 * calls expect objects obtained from a Get.
 */
using System;
using System.Net;
using System.Collections;
using System.Diagnostics;

namespace ManageabilityStack
{
	
	/// <summary>
	/// Needs the AmtSystem for the back-end test, LimitedFeatures, the WSMan client and certificate
	/// store lookups; the MEI service is called only when the WSMan test fails.
	/// </summary>
	public class AmtRemoteAccessAdmin
	{
		private AmtSystem system;
		/// <summary>
		/// Dispose releases this and sets it to null, so MEI-path calls rely on Dispose not having
		/// been called.
		/// </summary>
		private RemoteAccessAdminService service;
		/// <summary>
		/// Only FetchCache sets this, and only when none of its calls throws; ClearCache resets it.
		/// It does not follow the individual caches, which other calls can drop.
		/// </summary>
		private bool cached = false;
		public bool IsCached() { return cached; }

		/// <summary>
		/// Describes one remote server, filled from MEI results, from WSMan objects, or by callers
		/// for Add and Update. Each non-default constructor sets at most one of ServerName and
		/// ServerAddress, and at most one form of authentication.
		/// </summary>
		[System.Serializable]
		public class AmtRemoteAccessServer
		{
			/// <summary>
			/// On MEI this is the handle from enumeration. On WSMan it is the number that
			/// GetHandleFromString parses from the server's Name. The MEI AddRemoteServer writes
			/// the new handle back here.
			/// </summary>
			public uint Handle;
			public string ServerName;
			public System.Net.IPAddress ServerAddress;
			public string ServerCommonName;
			public ushort Port;
			public uint MutualAuthCertHandle;
			/// <summary>
			/// No constructor sets this. AddRemoteServer and UpdateRemoteServer use its Endpoint on
			/// the WSMan path; when it is null, AddRemoteServer looks the certificate up by
			/// MutualAuthCertHandle instead.
			/// </summary>
			public AmtSecurityAdmin.AmtStoredCert MutualAuthCert;
			public string Username;
			public string Password;

			/// <summary>
			/// Only GetRemoteServers on the WSMan path sets this. Its ElementProvidingContext is
			/// the server object that RemoveRemoteServer deletes and AddRemoteAccessPolicy links
			/// to, and its ElementInContext is the credential object that UpdateRemoteServer edits.
			/// </summary>
			public Intel.Manageability.Cim.Typed.AMT_RemoteAccessCredentialContext wsmanContext;

			public AmtRemoteAccessServer() { }
			/// <summary>
			/// Reads the MEI choice types by checking the runtime type of each item. A string
			/// address becomes ServerName, and an IpAddressType becomes ServerAddress plus the
			/// common name. A MutualAuthType supplies the certificate handle, and a UserNamePwdType
			/// supplies the credentials.
			/// </summary>
			public AmtRemoteAccessServer(uint handle, MpsAddressType address, ushort port, AuthType auth)
			{
				Handle = handle;
				if (address.Item.GetType() == typeof(string)) ServerName = (string)address.Item;
				if (address.Item.GetType() == typeof(IpAddressType)) 
				{
					IpAddressType addr = (IpAddressType)address.Item;
					// IPAddress.Parse throws FormatException if the text returned is not an
					// address.
					ServerAddress = System.Net.IPAddress.Parse(addr.Ip.Item);
					ServerCommonName = addr.CN;
				}

				if (auth.Item.GetType() == typeof(MutualAuthType))
				{
					MutualAuthType mat = (MutualAuthType)auth.Item;
					MutualAuthCertHandle = mat.TlsCertHandle;
				}
				else if (auth.Item.GetType() == typeof(UserNamePwdType))
				{
					UserNamePwdType unpt = (UserNamePwdType)auth.Item;
					Username = unpt.UserName;
					Password = unpt.Password;
				}
				Port = port;
			}
			public AmtRemoteAccessServer(uint handle, string serverName, ushort port, string username, string password)
			{
				Handle = handle;
				ServerName = serverName;
				Port = port;
				Username = username;
				Password = password;
			}
			public AmtRemoteAccessServer(uint handle, System.Net.IPAddress serverAddress, string commonName, ushort port, string username, string password)
			{
				Handle = handle;
				ServerAddress = serverAddress;
				ServerCommonName = commonName;
				Port = port;
				Username = username;
				Password = password;
			}
			public AmtRemoteAccessServer(uint handle, string serverName, ushort port, uint mutualAuthCertHandle)
			{
				Handle = handle;
				ServerName = serverName;
				Port = port;
				MutualAuthCertHandle = mutualAuthCertHandle;
			}
			public AmtRemoteAccessServer(uint handle, System.Net.IPAddress serverAddress, string commonName, ushort port, uint mutualAuthCertHandle)
			{
				Handle = handle;
				ServerAddress = serverAddress;
				ServerCommonName = commonName;
				Port = port;
				MutualAuthCertHandle = mutualAuthCertHandle;
			}
			public MpsAddressType Address
			{
				get
				{
					if (ServerAddress != null)
					{
						IpAddressType a = new IpAddressType();
						a.Ip = new NodeAddressType();
						a.Ip.Item = ServerAddress.ToString();
						a.Ip.ItemElementName = (ServerAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6) ? EventItemChoiceType.IPv6Address : EventItemChoiceType.IPv4Address;
						a.CN = ServerCommonName;
						MpsAddressType addr = new MpsAddressType();
						addr.Item = a;
						return addr;
					}
					else
					{
						MpsAddressType addr = new MpsAddressType();
						addr.Item = ServerName;
						return addr;
					}
				}
			}
			/// <summary>
			/// Sends username and password only when both strings are non-null. Otherwise it sends
			/// the certificate handle, so a server with a username but a null password goes out as
			/// mutual authentication.
			/// </summary>
			public AuthType Authentication 
			{ 
				get
				{
					if (Username != null && Password != null)
					{
						UserNamePwdType a = new UserNamePwdType();
						a.UserName = this.Username; 
						a.Password = this.Password;
						AuthType auth = new AuthType();
						auth.Item = a;
						return auth;
					}
					else
					{
						MutualAuthType mt = new MutualAuthType();
						mt.TlsCertHandle = MutualAuthCertHandle;
						AuthType auth = new AuthType();
						auth.Item = mt;
						return auth;
					}
				}
			}
		}

		/// <summary>
		/// These numbers go to the device unchanged as the trigger, cast to uint on MEI and to
		/// ushort on WSMan. The WSMan read also casts the device's trigger back into this enum.
		/// </summary>
		public enum AmtRemoteAccessTrigger
		{
			USERINITIATED = 0, 
			ALERT = 1, 
			PERIODIC = 2
		}
		/// <summary>
		/// One policy: the trigger that starts a tunnel, how long the tunnel lives, which server
		/// handles it may use, and, for periodic triggers, the timer carried in the extra data
		/// bytes.
		/// </summary>
		public class AmtRemoteAccessPolicy
		{
			/// <summary>
			/// On MEI this is the device's policy handle. On WSMan it is set to the rule's Trigger
			/// value, so policies are told apart by trigger there.
			/// </summary>
			public uint Handle;
			public uint TunnelLifeTime;
			public AmtRemoteAccessTrigger Trigger;
			/// <summary>
			/// Handles of AmtRemoteAccessServer entries; on WSMan, AddRemoteAccessPolicy maps them
			/// back to server references.
			/// </summary>
			public uint[] Servers;
			public uint PeriodicTimer;

			public Intel.Manageability.Cim.Typed.AMT_RemoteAccessPolicyRule WsmanRef;

			/// <summary>
			/// The data bytes are read only for PERIODIC triggers, as a big-endian integer of four
			/// or eight bytes. Any other length, or null data, leaves PeriodicTimer at zero.
			/// </summary>
			public AmtRemoteAccessPolicy(uint handle, uint tunnelLifeTime, AmtRemoteAccessTrigger trigger, uint[] servers, byte[] data)
			{
				Handle = handle;
				TunnelLifeTime = tunnelLifeTime;
				Trigger = trigger;
				Servers = servers;
				if (Trigger == AmtRemoteAccessTrigger.PERIODIC && data != null)
				{
					if (data.Length == 4)
					{
						// BitConverter reads in host order and NetworkToHostOrder swaps the bytes
						// back. On a little-endian host, the bytes 00 00 00 3C read as 0x3C000000
						// and become 60.
						this.PeriodicTimer = (uint)System.Net.IPAddress.NetworkToHostOrder(System.BitConverter.ToInt32(data, 0));
					}
					else if (data.Length == 8)
					{
						// The eight-byte form is read the same way as a long, and the cast to uint
						// keeps the low 32 bits of the result.
						this.PeriodicTimer = (uint)System.Net.IPAddress.NetworkToHostOrder(System.BitConverter.ToInt64(data, 0));
					}
				}
			}
			/// <summary>
			/// Reverses the constructor's parsing. PeriodicTimer is a uint, which converts
			/// implicitly to long but not to int, so the long overload of HostToNetworkOrder is
			/// chosen. A periodic policy therefore yields eight big-endian bytes: 60 gives 00 00 00
			/// 00 00 00 00 3C. Other triggers send an empty array.
			/// </summary>
			public byte[] GetData()
			{
				if (Trigger == AmtRemoteAccessTrigger.PERIODIC) return System.BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder(PeriodicTimer));
				return new byte[0];
			}
		}

		/// <summary>
		/// Null means not loaded yet, while an empty array is a loaded, empty result. Server and
		/// policy changes set these back to null.
		/// </summary>
		private AmtRemoteAccessServer[] RemoteServersCache = null;
		private AmtRemoteAccessPolicy[] RemoteAccessPoliciesCache = null;
		/// <summary>
		/// Both arrays are indexed by source, 0 or 1. The first holds each switch's last known
		/// state; the second records whether that state is loaded. WSMan reads and ClearCache
		/// replace both arrays together.
		/// </summary>
		private bool[] UserInitiatedInterfaceConfigurationCache = new bool[2];
		private bool[] UserInitiatedInterfaceConfigurationCacheSet = new bool[2];

		public AmtRemoteAccessAdmin(AmtSystem system, RemoteAccessAdminService service)
		{
			this.system = system;
			this.service = service;
		}
		/// <summary>
		/// Releases only the MEI service; the caches and the WSMan client are left as they are.
		/// </summary>
		public void Dispose()
		{
			if (service != null) service.Dispose();
			service = null;
		}
		/// <summary>
		/// Makes every following Get go to the device by dropping both lists and marking both
		/// switch states as not loaded.
		/// </summary>
		public void ClearCache()
		{
			this.cached = false;
			RemoteServersCache = null;
			RemoteAccessPoliciesCache = null;
			UserInitiatedInterfaceConfigurationCache = new bool[2];
			UserInitiatedInterfaceConfigurationCacheSet = new bool[2];
		}
		/// <summary>
		/// Warms all caches by calling each Get once. Return statuses are ignored and exceptions
		/// are swallowed, so cached becomes true whenever no call throws, even if some call
		/// reported a failure.
		/// </summary>
		public void FetchCache()
		{
			try
			{	
				AmtRemoteAccessServer[] servers;
				GetRemoteServers(out servers);

				AmtRemoteAccessPolicy[] policies;
				GetRemoteAccessPolicies(out policies);

				bool enabled;
				GetUserInitiatedInterfaceConfiguration(0, out enabled);
				GetUserInitiatedInterfaceConfiguration(1, out enabled);
				this.cached = true;
			}
			catch (System.Exception) { }
		}
		/// <summary>
		/// Lists the remote servers, from the cache when it is loaded; under LimitedFeatures an
		/// empty list is cached without contacting the device. On WSMan it walks each credential
		/// context, which ties a server object to either a username/password object or a
		/// certificate. On MEI it enumerates the handles and reads each server. Entries that fail
		/// to read are skipped rather than failing the whole call.
		/// </summary>
		public AmtCallStatus GetRemoteServers(out AmtRemoteAccessServer[] remoteServers)
		{
			// The cached array is returned as the same instance, so changes a caller makes to its
			// elements show up in later calls.
			if (RemoteServersCache != null) { remoteServers = RemoteServersCache; return AmtCallStatus.SUCCESS; }

			if (system.LimitedFeatures)
			{
				RemoteServersCache = remoteServers = new AmtRemoteAccessServer[0];
				return AmtCallStatus.SUCCESS;
			}

			// This stays null on the failure returns below, so callers must check the status
			// before using it.
			remoteServers = null;

			// Use WSMan
			if (system.WsMan != null && system.CoreVersion >= 5.0f)
			{
				// Get the Credential Context
				System.Collections.ObjectModel.Collection<Intel.Manageability.Cim.Typed.AMT_RemoteAccessCredentialContext> l1 = null;
				// A failed enumeration is reported through WsmanException and returns
				// FAILED_WEB_CALL without touching the cache.
				try { l1 = Intel.Manageability.Cim.Typed.AMT_RemoteAccessCredentialContext.Enumerate(system.WsMan.Client); }
				catch (System.Exception e) { if (system != null && system.WsMan != null) system.WsMan.WsmanException(e); return AmtCallStatus.FAILED_WEB_CALL; }

				// Enumerate the endpoints
				ArrayList serverList = new ArrayList();
				if (l1 != null && l1.Count > 0)
				{
					foreach (Intel.Manageability.Cim.Typed.AMT_RemoteAccessCredentialContext itemm in l1)
					{
						AmtRemoteAccessServer server = null;
						Intel.Manageability.Cim.Typed.AMT_ManagementPresenceRemoteSAP mpserver = null;
						Intel.Manageability.Cim.Typed.AMT_MPSUsernamePassword user = null;
						Intel.Manageability.Cim.Typed.AMT_PublicKeyCertificate cert = null;

						// A failure reading one entry is logged through WsmanException, and that
						// entry is skipped.
						try
						{
							mpserver = new Intel.Manageability.Cim.Typed.AMT_ManagementPresenceRemoteSAP(system.WsMan.Client);
							mpserver.Get(itemm.ElementProvidingContext);
							// The credential kind is chosen by looking for the class name in the
							// reference's ResourceURI; a URI that matches neither leaves both user
							// and cert null.
							if (itemm.ElementInContext.referenceParameters.ResourceURI.Contains("AMT_MPSUsernamePassword")) // USERNAME
							{
								user = new Intel.Manageability.Cim.Typed.AMT_MPSUsernamePassword(system.WsMan.Client);
								user.Get(itemm.ElementInContext);
							}
							else if (itemm.ElementInContext.referenceParameters.ResourceURI.Contains("AMT_PublicKeyCertificate")) // MUTUAL AUTH
							{
								cert = new Intel.Manageability.Cim.Typed.AMT_PublicKeyCertificate(system.WsMan.Client);
								cert.Get(itemm.ElementInContext);
							}
						}
						catch (System.Exception e) { if (system != null && system.WsMan != null) system.WsMan.WsmanException(e); continue; }

						// With no CN, AccessInfo is kept as a name. With a CN, it is read as an
						// IP address; an entry whose AccessInfo is not one is skipped.
						System.Net.IPAddress accessAddress = null;
						if (mpserver.CNExist && !System.Net.IPAddress.TryParse(mpserver.AccessInfo, out accessAddress)) continue;
						if (mpserver.CNExist == false)
						{
							// With no user object, the entry is treated as certificate-based, and
							// the certificate handle is parsed from its InstanceID the same way as
							// the server handle. A missing RemoteID becomes a null Username, and a
							// missing Secret becomes an empty Password.
							if (user == null) server = new AmtRemoteAccessServer(GetHandleFromString(mpserver.Name), mpserver.AccessInfo, mpserver.Port, GetHandleFromString(cert.InstanceID));
							else server = new AmtRemoteAccessServer(GetHandleFromString(mpserver.Name), mpserver.AccessInfo, mpserver.Port, (user.RemoteIDExist ? user.RemoteID : null), (user.SecretExist) ? user.Secret : string.Empty);
						}
						else
						{
							if (user == null) server = new AmtRemoteAccessServer(GetHandleFromString(mpserver.Name), accessAddress, mpserver.CN, mpserver.Port, GetHandleFromString(cert.InstanceID));
							else server = new AmtRemoteAccessServer(GetHandleFromString(mpserver.Name), accessAddress, mpserver.CN, mpserver.Port, (user.RemoteIDExist ? user.RemoteID : null), (user.SecretExist) ? user.Secret : string.Empty);
						}
						// Keeping the credential context on the object is what lets later remove,
						// update and policy calls find the WSMan references.
						if (server != null) { server.wsmanContext = itemm; serverList.Add(server); }
					}
				}

				// Package the output answer
				RemoteServersCache = remoteServers = (AmtRemoteAccessServer[])serverList.ToArray(typeof(AmtRemoteAccessServer));
				// Returns SUCCESS even when entries were skipped or none were found; the partial
				// list is what gets cached.
				return AmtCallStatus.SUCCESS;
			}
			else // Use MEI
			{
				uint[] handles;
				// A failed enumeration returns its status with remoteServers null and nothing
				// cached.
				AmtCallStatus status = (AmtCallStatus)service.EnumerateMpServers(out handles);
				if (status != AmtCallStatus.SUCCESS) return status;

				ArrayList serverList = new ArrayList();
				if (handles != null)
				{
					MpsAddressType serverAddress;
					ushort serverPort;
					AuthType serverAuth;
					foreach (uint handle in handles)
					{
						status = (AmtCallStatus)service.GetMpServer(handle, out serverAddress, out serverPort, out serverAuth);
						// A server whose GetMpServer call fails is left out silently, and the loop
						// still caches what it read.
						if (status == AmtCallStatus.SUCCESS) serverList.Add(new AmtRemoteAccessServer(handle, serverAddress, serverPort, serverAuth));
					}
				}
				RemoteServersCache = remoteServers = (AmtRemoteAccessServer[])serverList.ToArray(typeof(AmtRemoteAccessServer));
				return AmtCallStatus.SUCCESS;
			}
		}
		/// <summary>
		/// Pulls the number from the end of a WSMan name or instance ID: everything up to and
		/// including the last colon is dropped, then everything up to and including the last space.
		/// For "Server:Name 12", the first loop leaves "Name 12", the second leaves "12", and the
		/// result is 12. uint.Parse throws if what remains is not a plain unsigned number.
		/// </summary>
		public uint GetHandleFromString(string str)
		{
			int i = str.IndexOf(":");
			while (i >= 0)
			{
				str = str.Substring(i + 1);
				i = str.IndexOf(":");
			}
			i = str.IndexOf(" ");
			while (i >= 0)
			{
				str = str.Substring(i + 1);
				i = str.IndexOf(" ");
			}
			return uint.Parse(str);
		}
		/// <summary>
		/// Deletes a server obtained from a prior Get. On WSMan it deletes the object referenced by
		/// wsmanContext, so a hand-built server without a context ends in the exception path and
		/// returns FAILED_WEB_CALL. On MEI it uses the handle. The server cache is cleared only on
		/// success.
		/// </summary>
		public AmtCallStatus RemoveRemoteServer(AmtRemoteAccessServer server)
		{
			if (system.WsMan != null && system.CoreVersion >= 5.0f)
			{
				// Use WSMan
				try
				{
					system.WsMan.Client.Delete(server.wsmanContext.ElementProvidingContext);
					RemoteServersCache = null;
					return AmtCallStatus.SUCCESS;
				}
				catch (System.Exception e) { if (system != null && system.WsMan != null) system.WsMan.WsmanException(e); return AmtCallStatus.FAILED_WEB_CALL; }
			}
			else
			{
				// Use MEI
				AmtCallStatus status = (AmtCallStatus)service.RemoveMpServer(server.Handle);
				if (status == AmtCallStatus.SUCCESS) RemoteServersCache = null;
				return status;
			}
		}
		/// <summary>
		/// Creates a server on the device. On WSMan, a non-empty Username selects method 2 with
		/// that username and password. Otherwise method 1 is used, which needs a certificate
		/// reference, taken from MutualAuthCert or looked up in the store by MutualAuthCertHandle.
		/// The access info is the IP address text when ServerAddress is set, otherwise ServerName.
		/// </summary>
		public AmtCallStatus AddRemoteServer(AmtRemoteAccessServer server)
		{
			if (system.WsMan != null && system.CoreVersion >= 5.0f)
			{
				try
				{
					// Use WSMan
					Intel.Manageability.Cim.Typed.AMT_RemoteAccessService obj = new Intel.Manageability.Cim.Typed.AMT_RemoteAccessService(system.WsMan.Client);

					string accessInfo = null;
					ushort infoFormat;
					uint authMethod;
					Intel.Manageability.Cim.CimReference mutualAuthCert = null;
					string remoteID = null;
					string secret = null;
					string commonName = null;
					Intel.Manageability.Cim.CimReference output;

					// An empty common name is sent as null rather than as an empty string.
					if (server.ServerCommonName != null && server.ServerCommonName.Length > 0) commonName = server.ServerCommonName;
					if ((server.Username != null) && (server.Username.Length > 0))
					{
						// If there is a username, use username/password authentication
						authMethod = 2; // User name
						remoteID = server.Username;
						secret = server.Password;
					}
					else
					{
						// Otherwise, use TLS authentication
						authMethod = 1; // TLS
						if (server.MutualAuthCert != null)
						{
							mutualAuthCert = server.MutualAuthCert.Endpoint;
						}
						else
						{
							// Looking for certificate endpoint
							AmtSecurityAdmin.AmtStoredCert[] certs;
							AmtCallStatus s1 = system.SecurityAdmin.CertStoreGetCertificates(out certs);
							if (s1 != AmtCallStatus.SUCCESS) return AmtCallStatus.FAILED_WEB_CALL;
							// If several stored certificates share the handle, the last one in the
							// list is used. No match returns FAILED_WEB_CALL before anything is
							// sent.
							foreach (AmtSecurityAdmin.AmtStoredCert c in certs) { if (c.Handle == server.MutualAuthCertHandle) mutualAuthCert = c.Endpoint; }
							if (mutualAuthCert == null) return AmtCallStatus.FAILED_WEB_CALL;
						}
					}

					// The format code follows the address: 3 for an IPv4 address, 4 for IPv6, and
					// 201 with the name when no address is set.
					if (server.ServerAddress != null) { infoFormat = 3; if (server.ServerAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6) infoFormat = 4; accessInfo = server.ServerAddress.ToString(); }
					else { infoFormat = 201; accessInfo = server.ServerName; } // 201 = FQDN

					// Add server
					AmtCallStatus s2 = (AmtCallStatus)obj.AddMpServer(accessInfo, infoFormat, server.Port, authMethod, mutualAuthCert, remoteID, secret, commonName, out output);

					// The cache is cleared whatever AddMpServer returned.
					RemoteServersCache = null;
					return s2;
				}
				catch (System.Exception e) { if (system != null && system.WsMan != null) system.WsMan.WsmanException(e); return AmtCallStatus.FAILED_WEB_CALL; }
			}
			else
			{
				// Use MEI
				AmtCallStatus status = (AmtCallStatus)service.AddMpServer(server.Address, server.Port, server.Authentication, out server.Handle);
				// On MEI, the out argument writes the new handle into server.Handle, and the cache
				// is cleared even if the add failed.
				RemoteServersCache = null;
				return status;
			}
		}
		/// <summary>
		/// Changes an existing server in place, so on the WSMan path it needs the wsmanContext from
		/// GetRemoteServers. The address, common name and port are written first. The credentials
		/// are then updated only when the kind stays the same: username to username, or certificate
		/// to certificate.
		/// </summary>
		public AmtCallStatus UpdateRemoteServer(AmtRemoteAccessServer server)
		{
			if (system.WsMan != null && system.CoreVersion >= 5.0f)
			{
				// Use WSMan
				Debug.Assert(server.wsmanContext != null);
				try
				{
					// Update MPS server info
					Intel.Manageability.Cim.Typed.AMT_ManagementPresenceRemoteSAP mpserver = new Intel.Manageability.Cim.Typed.AMT_ManagementPresenceRemoteSAP(system.WsMan.Client);
					mpserver.Get(server.wsmanContext.ElementProvidingContext);
					// A non-empty ServerName takes precedence and is written with format 201.
					// Otherwise ServerAddress must be set, and the common name is written with it.
					if (!string.IsNullOrEmpty(server.ServerName))
					{
						mpserver.InfoFormat = 201;
						mpserver.AccessInfo = server.ServerName;
					}
					else
					{
						Debug.Assert(!string.IsNullOrEmpty(server.ServerCommonName));
						mpserver.InfoFormat = 3;
						if (server.ServerAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6) mpserver.InfoFormat = 4;
						mpserver.AccessInfo = server.ServerAddress.ToString();
						mpserver.CN = server.ServerCommonName;
					}
					mpserver.Port = server.Port;
					// This Put happens before the credential check below, so when NOT_PERMITTED is
					// returned the new address and port are already stored on the device.
					mpserver.Put();

					// Update the user/password or mutual auth info
					if (!string.IsNullOrEmpty(server.Username) && server.wsmanContext.ElementInContext.GetReferenceType() == typeof(Intel.Manageability.Cim.Typed.AMT_MPSUsernamePassword))
					{
						Intel.Manageability.Cim.Typed.AMT_MPSUsernamePassword user = new Intel.Manageability.Cim.Typed.AMT_MPSUsernamePassword(system.WsMan.Client);
						user.Get(server.wsmanContext.ElementInContext);
						user.RemoteID = server.Username;
						user.Secret = server.Password;
						user.Put();
					}
					else if (string.IsNullOrEmpty(server.Username) && server.wsmanContext.ElementInContext.GetReferenceType() == typeof(Intel.Manageability.Cim.Typed.AMT_PublicKeyCertificate))
					{
						// Points the context at the certificate behind MutualAuthCert's endpoint
						// and saves the context. MutualAuthCert must be set; otherwise the
						// exception path returns FAILED_WEB_CALL.
						Intel.Manageability.Cim.Typed.AMT_PublicKeyCertificate cert = new Intel.Manageability.Cim.Typed.AMT_PublicKeyCertificate(system.WsMan.Client);
						cert.Get(server.MutualAuthCert.Endpoint);
						server.wsmanContext.ElementInContext = cert.Reference;
						server.wsmanContext.Put();
					}
					else
					{
						// Reached when the request would move between username and certificate
						// authentication; the server cache is not cleared on this return.
						AmtDebugForm.LogEvent(this, AmtDebugForm.EventType.Warning, "Unable to change MPS authentication modes.");
						return AmtCallStatus.NOT_PERMITTED;
					}

					RemoteServersCache = null;
					return AmtCallStatus.SUCCESS;
				}
				catch (System.Exception e) { if (system != null && system.WsMan != null) system.WsMan.WsmanException(e); return AmtCallStatus.FAILED_WEB_CALL; }
			}
			else
			{
				// The MEI update sends the full address and authentication choices rebuilt by the
				// Address and Authentication properties.
				AmtCallStatus status = (AmtCallStatus)service.UpdateMpServer(server.Handle, server.Address, server.Port, server.Authentication);
				if (status == AmtCallStatus.SUCCESS) RemoteServersCache = null;
				return status;
			}
		}

		/// <summary>
		/// Lists policies, cached the same way as the server list. On WSMan, each association
		/// object links one policy rule to one server, so the associations are folded into one
		/// AmtRemoteAccessPolicy per trigger value that collects the server handles. On MEI, each
		/// handle is read as a whole policy.
		/// </summary>
		public AmtCallStatus GetRemoteAccessPolicies(out AmtRemoteAccessPolicy[] remotePolicies)
		{
			if (RemoteAccessPoliciesCache != null) { remotePolicies = RemoteAccessPoliciesCache; return AmtCallStatus.SUCCESS; }

			if (system.LimitedFeatures)
			{
				RemoteAccessPoliciesCache = remotePolicies = new AmtRemoteAccessPolicy[0];
				return AmtCallStatus.SUCCESS;
			}

			remotePolicies = null;
			ArrayList accessPolicyList = new ArrayList();
			if (system.WsMan != null && system.CoreVersion >= 5.0f)
			{
				// Use WSMan
				// Get all policies from the remote access service
				System.Collections.ObjectModel.Collection<Intel.Manageability.Cim.Typed.AMT_RemoteAccessPolicyAppliesToMPS> n = null;
				try { n = Intel.Manageability.Cim.Typed.AMT_RemoteAccessPolicyAppliesToMPS.Enumerate(system.WsMan.Client); }
				catch (System.Exception e) { if (system != null && system.WsMan != null) system.WsMan.WsmanException(e); return AmtCallStatus.FAILED_WEB_CALL; }
				if (n != null && n.Count > 0)
				{
					foreach (Intel.Manageability.Cim.Typed.AMT_RemoteAccessPolicyAppliesToMPS o in n)
					{
						Intel.Manageability.Cim.Typed.AMT_RemoteAccessPolicyRule policyRule = null;
						Intel.Manageability.Cim.Typed.AMT_ManagementPresenceRemoteSAP mpserver = null;
						// A failure reading one association is logged and that association is
						// skipped; the method still returns SUCCESS with the rest.
						try
						{
							policyRule = new Intel.Manageability.Cim.Typed.AMT_RemoteAccessPolicyRule(system.WsMan.Client);
							policyRule.Get(o.PolicySet);
							mpserver = new Intel.Manageability.Cim.Typed.AMT_ManagementPresenceRemoteSAP(system.WsMan.Client);
							mpserver.Get(o.ManagedElement);

							// Find a existing policy in the policy list if it exists.
							int policyIndex = -1;
							// Matches on Handle, which holds the rule's Trigger on this path. Two
							// associations with trigger 1 and server names ending in " 3" and " 5"
							// give one policy with Handle 1 and Servers {3, 5}.
							for (int i = 0; i < accessPolicyList.Count; i++) { if (((AmtRemoteAccessPolicy)accessPolicyList[i]).Handle == policyRule.Trigger) policyIndex = i; }

							if (policyIndex >= 0)
							{
								// An existing policy object already exists, add this new server to the list.
								AmtRemoteAccessPolicy ap = (AmtRemoteAccessPolicy)accessPolicyList[policyIndex];
								// Arrays have a fixed size, so the server list grows by copying
								// into a new array one element longer.
								uint[] servers = new uint[ap.Servers.Length + 1];
								ap.Servers.CopyTo(servers, 0);
								servers[servers.Length - 1] = GetHandleFromString(mpserver.Name);
								ap.Servers = servers;
							}
							else
							{
								// Create a new policy object and add this server
								AmtRemoteAccessPolicy ap = new AmtRemoteAccessPolicy(policyRule.Trigger, policyRule.TunnelLifeTime, (AmtRemoteAccessTrigger)policyRule.Trigger, new uint[] {GetHandleFromString(mpserver.Name)}, policyRule.ExtendedDataExist ? policyRule.ExtendedData : new byte[0]);
								// Only the rule from the first association with a given trigger is
								// kept as WsmanRef, and that rule is what RemoveRemoteAccessPolicy
								// deletes.
								ap.WsmanRef = policyRule;
								accessPolicyList.Add(ap);
							}
						}
						catch (System.Exception e) { if (system != null && system.WsMan != null) system.WsMan.WsmanException(e); }
					}
				}
			}
			else
			{
				uint[] handles;
				AmtCallStatus status = (AmtCallStatus)service.EnumerateRemoteAccessPolicies(out handles);
				if (status != AmtCallStatus.SUCCESS) return status;

				// Policies whose GetRemoteAccessPolicy call fails are left out of the list.
				foreach (uint handle in handles)
				{
					uint tunnelLifeTime;
					uint trigger;
					uint[] serverList;
					byte[] data;
					status = (AmtCallStatus)service.GetRemoteAccessPolicy(handle, out tunnelLifeTime, out trigger, out serverList, out data);
					if (status == AmtCallStatus.SUCCESS) accessPolicyList.Add(new AmtRemoteAccessPolicy(handle, tunnelLifeTime, (AmtRemoteAccessTrigger)trigger, serverList, data));
				}
			}
			// Both paths end here and cache the list, partial or not.
			RemoteAccessPoliciesCache = remotePolicies = (AmtRemoteAccessPolicy[])accessPolicyList.ToArray(typeof(AmtRemoteAccessPolicy));
			return AmtCallStatus.SUCCESS;
		}
		/// <summary>
		/// Removes a policy obtained from a prior Get: on WSMan by deleting the rule referenced by
		/// WsmanRef, on MEI by handle. The cache is cleared only on success.
		/// </summary>
		public AmtCallStatus RemoveRemoteAccessPolicy(AmtRemoteAccessPolicy policy)
		{
			if (system.WsMan != null && system.CoreVersion >= 5.0f)
			{
				// Use WSMan
				try
				{
					system.WsMan.Client.Delete(policy.WsmanRef.Reference);
					RemoteAccessPoliciesCache = null;
					return AmtCallStatus.SUCCESS;
				}
				catch (System.Exception e) { if (system != null && system.WsMan != null) system.WsMan.WsmanException(e); return AmtCallStatus.FAILED_WEB_CALL; }
			}
			else
			{
				// Use MEI
				AmtCallStatus status = (AmtCallStatus)service.RemoveRemoteAccessPolicy(policy.Handle);
				if (status == AmtCallStatus.SUCCESS) RemoteAccessPoliciesCache = null;
				return status;
			}
		}
		/// <summary>
		/// Creates a policy. On WSMan, the handles in policy.Servers are turned into server
		/// references through GetRemoteServers, so the servers must already appear in that list. On
		/// MEI the handles are sent as they are, and the new handle is written back into
		/// policy.Handle.
		/// </summary>
		public AmtCallStatus AddRemoteAccessPolicy(AmtRemoteAccessPolicy policy)
		{
			if (system.WsMan != null && system.CoreVersion >= 5.0f)
			{
				// Use WSMan
				try
				{
					// Get the servers and find the remote access servers handles in the MEI and WSMan lists.
					AmtRemoteAccessServer[] remoteServers;
					AmtCallStatus status = GetRemoteServers(out remoteServers);
					if (status != AmtCallStatus.SUCCESS) return status;
					ArrayList remoteAccessPolicyServers = new ArrayList();
					// Handles with no matching server are dropped without error, so the rule can
					// end up with fewer servers than policy.Servers lists.
					foreach (uint handle in policy.Servers) { foreach (AmtRemoteAccessServer remoteServer in remoteServers) { if (remoteServer.Handle == handle) remoteAccessPolicyServers.Add(remoteServer.wsmanContext.ElementProvidingContext); } }

					// Build the WSMan service object
					Intel.Manageability.Cim.Typed.AMT_RemoteAccessService obj = new Intel.Manageability.Cim.Typed.AMT_RemoteAccessService(system.WsMan.Client);
					Intel.Manageability.Cim.CimReference output;
					status = (AmtCallStatus)obj.AddRemoteAccessPolicyRule((ushort)policy.Trigger, policy.TunnelLifeTime, policy.GetData(), (Intel.Manageability.Cim.CimReference[])remoteAccessPolicyServers.ToArray(typeof(Intel.Manageability.Cim.CimReference)), out output);

					// On failure the policy cache is left as it was.
					if (status != AmtCallStatus.SUCCESS) return status;
					RemoteAccessPoliciesCache = null;
					return status;
				}
				catch (System.Exception e) { if (system != null && system.WsMan != null) system.WsMan.WsmanException(e); return AmtCallStatus.FAILED_WEB_CALL; }
			}
			else
			{
				// Use MEI
				AmtCallStatus status = (AmtCallStatus)service.AddRemoteAccessPolicy((uint)policy.Trigger, policy.TunnelLifeTime, policy.Servers, policy.GetData(), out policy.Handle);
				if (status == AmtCallStatus.SUCCESS) RemoteAccessPoliciesCache = null;
				return status;
			}
		}
		/// <summary>
		/// On WSMan, if the remove fails nothing changes. If the add then fails, the rule stays
		/// removed and the add's status is returned. On MEI the policy is updated by handle, and
		/// the cache is cleared whatever the status.
		/// </summary>
		public AmtCallStatus UpdateRemoteAccessPolicy(AmtRemoteAccessPolicy policy)
		{
			// This function works in both MEI and WSMan
			if (system.WsMan != null && system.CoreVersion >= 5.0f)
			{
				// Use WSMan - WSMan doesn't update policies, so remove and re-add.
				try
				{
					AmtCallStatus status = RemoveRemoteAccessPolicy(policy);
					if (status != AmtCallStatus.SUCCESS) return status;
					status = AddRemoteAccessPolicy(policy);
					return status;
				}
				catch (System.Exception e) { if (system != null && system.WsMan != null) system.WsMan.WsmanException(e); return AmtCallStatus.FAILED_WEB_CALL; }
			}
			else
			{
				AmtCallStatus status = (AmtCallStatus)service.UpdateRemoteAccessPolicy(policy.Handle, policy.TunnelLifeTime, policy.Servers, policy.GetData());
				RemoteAccessPoliciesCache = null;
				return status;
			}
		}

		/// <summary>
		/// Asks the device to close an open remote access connection; no cache is read or changed.
		/// </summary>
		public AmtCallStatus CloseRemoteAccessConnection()
		{
			if (system.WsMan != null && system.CoreVersion >= 5.0f)
			{
				// Use WSMan
				try 
				{
					Intel.Manageability.Cim.Typed.AMT_RemoteAccessService obj = new Intel.Manageability.Cim.Typed.AMT_RemoteAccessService(system.WsMan.Client);
					return (AmtCallStatus)obj.CloseRemoteAccessConnection(); 
				}
				catch (System.Exception e) { if (system != null && system.WsMan != null) system.WsMan.WsmanException(e); return AmtCallStatus.FAILED_WEB_CALL; }
			}
			else
			{
				// Use MEI
				return (AmtCallStatus)service.CloseRemoteAccessConnection();
			}
		}

		/// <summary>
		/// Sets one of the two user-initiated switches, with source 0 or 1. On WSMan one state
		/// request sets both switches, so the other switch's current value is read first and
		/// combined with the new one.
		/// </summary>
		public AmtCallStatus EnableUserInitiatedInterface(uint source, bool enabled)
		{
			if (source >= 2 || system.LimitedFeatures) return AmtCallStatus.NOT_PERMITTED;

			if (system.WsMan != null && system.CoreVersion >= 5.0f)
			{
				// Use WSMan
				bool d0, d1;
				// If reading the other switch fails, its out value is false, and that false is
				// what gets sent.
				if (source == 0) d0 = enabled; else GetUserInitiatedInterfaceConfiguration(0, out d0);
				if (source == 1) d1 = enabled; else GetUserInitiatedInterfaceConfiguration(1, out d1);

				// The state is 32768, plus 1 when switch 0 is on and plus 2 when switch 1 is on.
				// Switch 0 on with switch 1 off gives 32769, and both on gives 32771.
				// GetUserInitiatedInterfaceConfiguration decodes the same four values.
				ushort requestedState = 32768;
				if (d0 == true && d1 == false)	requestedState = 32769;
				if (d0 == false && d1 == true)	requestedState = 32770;
				if (d0 == true && d1 == true)	requestedState = 32771;
				try 
				{ 
					Intel.Manageability.Cim.CimReference output = null; 
					Intel.Manageability.Cim.Typed.AMT_UserInitiatedConnectionService obj = new Intel.Manageability.Cim.Typed.AMT_UserInitiatedConnectionService(system.WsMan.Client); 
					// A failed request returns its status and leaves the cache flags as they were.
					AmtCallStatus status = (AmtCallStatus)obj.RequestStateChange(requestedState, null, out output);
					if (status != AmtCallStatus.SUCCESS) return status;
					// Both switches are read again on the next Get.
					UserInitiatedInterfaceConfigurationCacheSet = new bool[] { false, false }; 
					return status;
				}
				catch (System.Exception e) { if (system != null && system.WsMan != null) system.WsMan.WsmanException(e); return AmtCallStatus.FAILED_WEB_CALL; }
			}
			else
			{
				// Use MEI
				AmtCallStatus status = (AmtCallStatus)service.EnableUserInitiatedInterface(source, enabled);
				// MEI sets one switch at a time, so only that source's cache entry is updated, and
				// only on success.
				if (status == AmtCallStatus.SUCCESS)
				{
					UserInitiatedInterfaceConfigurationCache[source] = enabled;
					UserInitiatedInterfaceConfigurationCacheSet[source] = true;
				}
				return status;
			}
		}

		/// <summary>
		/// Reads one switch, 0 or 1, from the cache when that source is loaded. Under
		/// LimitedFeatures, an unloaded switch reports enabled without asking the device, and
		/// nothing is cached. On WSMan a single state value holds both switches, so one read loads
		/// both cache entries.
		/// </summary>
		public AmtCallStatus GetUserInitiatedInterfaceConfiguration(uint source, out bool enabled)
		{
			if (source >= 2) { enabled = false; return AmtCallStatus.NOT_PERMITTED; }
			if (UserInitiatedInterfaceConfigurationCacheSet[source]) { enabled = UserInitiatedInterfaceConfigurationCache[source]; return AmtCallStatus.SUCCESS; }
			if (system.LimitedFeatures) { enabled = true; return AmtCallStatus.SUCCESS; }
			
			enabled = false;
			if (system.WsMan != null && system.CoreVersion >= 5.0f)
			{
				// Use WSMan
				try 
				{
					// Only the first service instance is read. A null or empty result returns
					// FAILED_WEB_CALL with enabled false.
					System.Collections.ObjectModel.Collection<Intel.Manageability.Cim.Typed.AMT_UserInitiatedConnectionService> l1 = Intel.Manageability.Cim.Typed.AMT_UserInitiatedConnectionService.Enumerate(system.WsMan.Client);
					if (l1 != null && l1.Count > 0) 
					{
						if (l1[0].EnabledState == 32768) // False, False
						{
							UserInitiatedInterfaceConfigurationCache = new bool[2];
							UserInitiatedInterfaceConfigurationCacheSet = new bool[] { true, true }; 
						}
						else if (l1[0].EnabledState == 32769) // True, False
						{
							UserInitiatedInterfaceConfigurationCache = new bool[] { true, false };
							UserInitiatedInterfaceConfigurationCacheSet = new bool[] { true, true }; 
						}
						else if (l1[0].EnabledState == 32770) // False, True
						{
							UserInitiatedInterfaceConfigurationCache = new bool[] { false, true };
							UserInitiatedInterfaceConfigurationCacheSet = new bool[] { true, true }; 
						}
						else if (l1[0].EnabledState == 32771) // True, True
						{
							UserInitiatedInterfaceConfigurationCache = new bool[] { true, true }; 
							UserInitiatedInterfaceConfigurationCacheSet = new bool[] { true, true }; 
						}
						// For a state outside the four known values, the arrays stay as they were,
						// and the answer comes from whatever they held.
						enabled = UserInitiatedInterfaceConfigurationCache[source]; 
						return AmtCallStatus.SUCCESS;
					}
					return AmtCallStatus.FAILED_WEB_CALL;
				}
				catch (System.Exception e) { if (system != null && system.WsMan != null) system.WsMan.WsmanException(e); return AmtCallStatus.FAILED_WEB_CALL; } 
			}
			else
			{
				// Use MEI
				if (source >= 2) return AmtCallStatus.NOT_PERMITTED;
				// MEI reads one source at a time and caches only that entry, and only on success.
				AmtCallStatus status = (AmtCallStatus)service.GetUserInitiatedInterfaceConfiguration(source, out enabled);
				if (status == AmtCallStatus.SUCCESS)
				{
					UserInitiatedInterfaceConfigurationCache[source] = enabled;
					UserInitiatedInterfaceConfigurationCacheSet[source] = true;
				}
				return status;
			}
		}

	}
}
