// Stand-in for the WS-Management client of the outside WS-Management / CIM library: each call is
// one XML request POSTed to the device's WS-Management address with the system's credentials,
// answered by stubs/AmtDevice:
//   <Get Class=C/>, <Enumerate Class=C/>        -> <Instance>s
//   <Put Class=C><Instance/></Put>, <Create ...> -> <Reference>
//   <Invoke Class=C Method=M><Property/>...</Invoke> -> <Result ReturnValue=n><Property/>...</Result>
//   <Delete><Reference/></Delete>
// An instance is <Instance Class=C><Property Name=P>value</Property>...</Instance>; an array
// property repeats its element. A refused call is an HTTP error; a call that the device could not
// carry out (HTTP 500) is thrown as a WSManException.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Intel.Manageability.Cim;

namespace Intel.Manageability.WSManagement
{
    public class WsManClient
    {
        public Uri Address;
        public NetworkCredential Credentials;

        public WsManClient(Uri address, NetworkCredential credentials) { Address = address; Credentials = credentials; }

        public XElement Call(XElement request)
        {
            HttpWebRequest web = (HttpWebRequest)WebRequest.Create(Address);
            web.Method = "POST";
            web.Credentials = Credentials;
            web.ContentType = "application/xml; charset=utf-8";
            byte[] body = Encoding.UTF8.GetBytes(request.ToString());
            using (Stream s = web.GetRequestStream()) s.Write(body, 0, body.Length);
            try
            {
                using (WebResponse response = web.GetResponse())
                using (Stream s = response.GetResponseStream()) return XElement.Load(s);
            }
            catch (WebException e) when (e.Response is HttpWebResponse && ((HttpWebResponse)e.Response).StatusCode == HttpStatusCode.InternalServerError)
            {
                throw new Exceptions.WSManException(new Exceptions.Fault("s:Receiver", "InternalError", ((HttpWebResponse)e.Response).StatusDescription, request.Name.LocalName + " " + (string)request.Attribute("Class")), e);
            }
        }

        public void Delete(CimReference reference) { Call(new XElement("Delete", reference.ToXml())); }
    }
}
