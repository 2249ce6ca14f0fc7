// Stand-in for the WS-Management client of the outside WS-Management / CIM library: where a
// device's WS-Management service is and the credentials that reach it. The typed CIM classes
// that go through it are added with their callers; stubs/AmtDevice answers them.
using System;
using System.Net;

namespace Intel.Manageability.WSManagement
{
    public class WsManClient
    {
        public Uri Address;
        public NetworkCredential Credentials;

        public WsManClient(Uri address, NetworkCredential credentials) { Address = address; Credentials = credentials; }
    }
}
