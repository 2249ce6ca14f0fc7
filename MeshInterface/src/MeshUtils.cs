/*
 * Static helpers shared across the program: CMS signing, verification and encryption with X.509
 * certificates, raw RSA and SHA-256 hashing, hex and base64 conversions, an HTTP(S) fetch with
 * retries, pass phrase rules and generation, display strings for node state, log file writing, a
 * reversible identity encoding, subnet arithmetic and endpoint parsing. Several helpers share the
 * static CryptoRandom generator and the lock-guarded pools of BinaryWriter, MemoryStream,
 * StringBuilder and byte buffers near the end. A pooled object is taken with a Get method and
 * handed back with the matching Recycle method once its contents have been copied out, as
 * SignMsgEx, LoadURL and HashFile do.
 */
using System;
using System.Text;
using System.IO;
using System.Web;
using System.Net;
using System.Collections;
using System.Net.Security;
using System.Xml.Schema;
using System.Windows.Forms;
using System.Threading;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Net.NetworkInformation;
using Microsoft.Win32;

namespace MeshInterface
{
    /// <summary>
    /// Every member is static apart from the nested DropDownItem type, so the class is used without
    /// creating an instance.
    /// </summary>
    public class MeshUtils
    {
        /// <summary>
        /// Pairs a display string with an integer handle and an arbitrary tag for list or combo
        /// controls; ToString returns Text, so such controls show Text while Handle and Tag travel
        /// with the item.
        /// </summary>
        public class DropDownItem
        {
            public override string ToString() { return Text; }
            public string Text = null;
            public object Tag = null;
            public int Handle = 0;

            public DropDownItem() { }
            public DropDownItem(string Text, int Handle, object Tag)
            {
                this.Text = Text;
                this.Handle = Handle;
                this.Tag = Tag;
            }
        }


        /// <summary>
        /// One cryptographic generator shared by GetRandomInt, GetRandomLong, EncodeMeshId and
        /// GetRandomAlphaNumeric, and through GetRandomInt by GetRandomAmtPassword.
        /// </summary>
        public static RNGCryptoServiceProvider CryptoRandom = new RNGCryptoServiceProvider();
        /// <summary>
        /// Reads four random bytes as an Int32, so any value can come back, negatives included;
        /// callers that need a non-negative number mask the sign bit, as GetRandomAmtPassword does
        /// with &amp; 0x7FFFFFFF.
        /// </summary>
        public static int GetRandomInt()
        {
            byte[] resultBuf = new byte[4];
            CryptoRandom.GetBytes(resultBuf);
            return BitConverter.ToInt32(resultBuf, 0);
        }
        /// <summary>
        /// Same as GetRandomInt over eight bytes, covering the full signed 64-bit range.
        /// </summary>
        public static long GetRandomLong()
        {
            byte[] resultBuf = new byte[8];
            CryptoRandom.GetBytes(resultBuf);
            return BitConverter.ToInt64(resultBuf, 0);
        }

        // Mono Detection
        static bool MonoDetected = false;
        static bool MonoActive = false;
        /// <summary>
        /// Looks up the Mono.Runtime type only on the first call and returns the cached answer from
        /// MonoActive afterwards; LoadURL uses it to decide whether to set a cache policy.
        /// </summary>
        public static bool IsMono()
        {
            if (MonoDetected == true) return MonoActive;

            MonoActive = (Type.GetType("Mono.Runtime") != null);
            MonoDetected = true;
            return MonoActive;
        }

        // Check if we are running under NT administrator rights
        public static bool IsAdministrator()
        {
            // Builds a principal from the current Windows identity and tests membership in the
            // built-in Administrators role.
            System.Security.Principal.WindowsPrincipal currentPrincipal =
                    new System.Security.Principal.WindowsPrincipal(System.Security.Principal.WindowsIdentity.GetCurrent());
            return currentPrincipal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Signs the certificate hash followed by the message.
        /// </summary>
        /// <param name="signerCert"> sign with cert priv key</param>
        /// <returns>encoded pkcs#7 sig msg</returns>
        public static byte[] SignMsgEx(byte[] msg, X509Certificate2 signerCert)
        {
            // The signed content starts with the 32-byte SHA-256 of the signer's raw certificate,
            // so a receiver can split it at byte 32 into the certificate hash and the message.
            byte[] hash = GetCertHash(signerCert);
            BinaryWriter bw = GetBinaryWriter();
            // GetCertHash returns a SHA-256 digest, which is exactly 32 bytes, so the fixed count
            // writes the whole hash.
            bw.Write(hash, 0, 32);
            bw.Write(msg, 0, msg.Length);
            // The pooled writer's stream is copied with ToArray before recycling, because
            // RecycleBinaryWriter truncates it to zero length.
            byte[] r = SignMsg(((MemoryStream)bw.BaseStream).ToArray(), signerCert);
            RecycleBinaryWriter(bw);
            return r;
        }

        /// <summary>
        /// Signs a message, adds signer's endEntity cert to signedCms(self-contained),
        /// returns encoded pkcs#7 sig msg.
        /// User must have priv key access to cert specified.
        /// </summary>
        public static byte[] SignMsg(byte[] msg, X509Certificate2 signerCert)
        {
            // The content is embedded in the CMS message rather than detached, which is what lets
            // VerifyMsg recover it from ContentInfo.Content.
            ContentInfo contentInfo = new ContentInfo(msg);
            SignedCms signedCms = new SignedCms(contentInfo);
            CmsSigner cmsSigner = new CmsSigner(signerCert);
            // Only the signer's own certificate is embedded, not its chain; VerifyMsg reads it
            // back from SignerInfos[0].
            cmsSigner.IncludeOption = X509IncludeOption.EndCertOnly;
            // The true argument requests silent signing, with no prompt for key access.
            try { signedCms.ComputeSignature(cmsSigner, true); }
            catch (CryptographicException)
            {
                // This is for Mono.
                byte[] ep = signerCert.Export(X509ContentType.Pfx, "temp");
                // Round-trips the certificate through a PFX export and import with an exportable
                // key, then signs once more; a second CryptographicException is passed on to the
                // caller.
                X509Certificate2 signerCert2 = new X509Certificate2(ep, "temp", X509KeyStorageFlags.Exportable);
                cmsSigner = new CmsSigner(signerCert2);
                cmsSigner.IncludeOption = X509IncludeOption.EndCertOnly;
                signedCms.ComputeSignature(cmsSigner, true);
            }
            return signedCms.Encode();
        }

        /// <summary>
        /// Returns true if the signature verifies, this function throws exception if another error occured.
        /// </summary>
        public static bool VerifyMsg(byte[] encodedSignedCms, out byte[] origMsg, out X509Certificate2 cert)
        {
            SignedCms signedCms = new SignedCms();
            // Decoding errors and signature mismatches both surface as CryptographicException and
            // map to false with both outputs null; other exception types still propagate.
            try
            {
                // CheckSignature(true) below verifies the signature only, not the signer's
                // certificate chain, so any trust decision has to be made from the certificate
                // this method returns.
                signedCms.Decode(encodedSignedCms);
                // Throws exception on invalid sig
                signedCms.CheckSignature(true);
            }
            catch (CryptographicException)
            {
                origMsg = null;
                cert = null;
                return false;
            }

            // SignMsg produces a single signer, so index 0 is that signer for messages made here.
            origMsg = signedCms.ContentInfo.Content;
            // The signer's certificate, whatever other certificates the message carries
            cert = signedCms.SignerInfos[0].Certificate;
            return true;
        }

        /// <summary>
        /// Uses the pub key from cert(see note), to encrypt msg.
        /// subsequent parties will need recipient's cert w/ prv key to decrypt.
        /// Note: user can provide any cert w/ valid pub key including self-signed,
        /// however, sender best practice is to provide a cert that includes a trust chain 
        /// back to a common root in order for the receiver to verify the recipient.
        /// </summary>
        /// <returns>cipher text</returns>
        public static byte[] EncryptMsg(byte[] msg, X509Certificate2 recipientCert)
        {
            // The recipient is identified by issuer name and serial number, so decryption needs a
            // certificate with that issuer and serial plus its private key.
            ContentInfo contentInfo = new ContentInfo(msg);
            EnvelopedCms envelopedCms = new EnvelopedCms(contentInfo);
            CmsRecipient cmsRecipient = new CmsRecipient(SubjectIdentifierType.IssuerAndSerialNumber, recipientCert);
            envelopedCms.Encrypt(cmsRecipient);
            return envelopedCms.Encode();
        }

        /// <summary>
        /// Decrypt the encrypted "encoded" message using the private key associated with the recipient cert.
        /// </summary>
        /// <returns>original msg</returns>
        public static byte[] DecryptMsg(byte[] encodedEnvelopedCms)
        {
            // Only the first recipient entry is tried; Decrypt looks up the matching certificate
            // with its private key in the certificate stores and throws a CryptographicException
            // when none is found, which this method lets through.
            EnvelopedCms envelopedCms = new EnvelopedCms();
            envelopedCms.Decode(encodedEnvelopedCms);
            envelopedCms.Decrypt(envelopedCms.RecipientInfos[0]);
            return envelopedCms.ContentInfo.Content;
        }


        /// <summary>
        /// Uppercase hex digits indexed by a nibble value from 0 to 15.
        /// </summary>
        static char[] hexlookup = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };

        /// <summary>
        /// Writes two uppercase characters per byte, high nibble first: { 0x0A, 0xFF } gives
        /// "0AFF"; a null array gives an empty string.
        /// </summary>
        public static string BytesToHex(byte[] data)
        {
            if (data == null) return "";

            int i = 0, o = 0;
            int l = data.Length;
            char[] block = new char[l * 2];
            while (i < l)
            {
                byte b = data[i++];
                // b / 16 is the high nibble and b % 16 the low nibble, e.g. 0xA7 gives 10 and 7,
                // written as "A7".
                block[o++] = hexlookup[b / 16];
                block[o++] = hexlookup[b % 16];
            }

            return new string(block, 0, block.Length);
        }

        /// <summary>
        /// Inserts a space after every spacing-th byte, including after the last byte when the
        /// length is a multiple: bytes 01 02 03 04 05 with spacing 2 give "0102 0304 05". spacing
        /// must be at least 1, since the length is divided by it.
        /// </summary>
        public static string BytesToHex(byte[] data, int spacing)
        {
            int i = 0, o = 0;
            int l = data.Length;
            // Two characters per byte plus one space per complete group: 5 bytes with spacing 2
            // need 10 + 2 = 12 characters.
            char[] block = new char[l * 2 + (l / spacing)];
            while (i < l)
            {
                byte b = data[i++];
                block[o++] = hexlookup[b / 16];
                block[o++] = hexlookup[b % 16];
                if ((i % spacing) == 0) block[o++] = ' ';
            }

            return new string(block, 0, block.Length);
        }

        /// <summary>
        /// Upper-cases the input, skips every character that is not a hex digit and pairs the
        /// remaining digits high nibble first: "0a:1f" yields { 0x0A, 0x1F }. A trailing unpaired
        /// digit is dropped, and null gives null.
        /// </summary>
        public static byte[] HexToBytes(string hex)
        {
            if (hex == null) return null;

            hex = hex.ToUpper();
            bool high = true;
            byte b = 0;
            ArrayList r = new ArrayList();
            foreach (char c in hex)
            {
                // The digit is added into b; on the first digit of a pair the multiply by 16 then
                // moves it into the high nibble, and on the second the byte is complete and
                // stored.
                if ((c >= '0') && (c <= '9')) { b += (byte)(c - '0'); }
                else if ((c >= 'A') && (c <= 'F')) { b += (byte)(c - 'A' + 10); }
                else continue;

                if (high)
                {
                    b *= 16;
                    high = false;
                }
                else
                {
                    r.Add(b);
                    b = 0;
                    high = true;
                }
            }
            // The ArrayList holds boxed bytes, so ToArray with typeof(byte) is needed to get a
            // byte[] back.
            return (byte[])r.ToArray(typeof(byte));
        }

        /// <summary>
        /// These overloads pass null for the post body and credentials, which means a GET without
        /// Digest credentials.
        /// </summary>
        public static byte[] LoadURL(bool usetls, string hostname, int port, string directiveObj, X509CertificateCollection certificates)
        {
            return LoadURL(usetls, hostname, port, directiveObj, null, certificates, null);
        }

        public static byte[] LoadURL(bool usetls, string hostname, int port, string directiveObj, byte[] postData, X509CertificateCollection certificates)
        {
            return LoadURL(usetls, hostname, port, directiveObj, postData, certificates, null);
        }

        /// <summary>
        /// Returns the full response body, or null for an empty hostname, for a request that failed
        /// three times with IOException, or for any WebException or IOException while fetching the
        /// response.
        /// </summary>
        public static byte[] LoadURL(bool usetls, string hostname, int port, string directiveObj, byte[] postData, X509CertificateCollection certificates, NetworkCredential credentials)
        {
            if (hostname == null || hostname.Length == 0) return null;

            try
            {
                HttpWebRequest webRequest = null;
                // Only IOExceptions raised while creating and sending the request are retried, at
                // most three times; the response phase gets a single try.
                int attempts = 3;
                string URL;
                if (usetls == true) { URL = "https://" + hostname + ":" + port + "/" + directiveObj; }
                else { URL = "http://" + hostname + ":" + port + "/" + directiveObj; }
                while (attempts > 0)
                {
                    attempts--;
                    try
                    {
                        //Create the web request
                        webRequest = (HttpWebRequest)WebRequest.Create(URL);
                        if (credentials != null)
                        {
                            CredentialCache myCache = new CredentialCache();
                            // Credentials are registered for the Digest scheme only, so a server
                            // asking for another scheme receives none.
                            myCache.Add(new Uri(URL), "Digest", credentials);
                            webRequest.Credentials = myCache;
                        }
                        if (certificates != null) webRequest.ClientCertificates = certificates;
                        // With PreAuthenticate, once a request to this URI has authenticated,
                        // later requests send the authorization header up front.
                        webRequest.PreAuthenticate = true;
                        // A connection group name of "*" keeps these connections apart from
                        // requests that use the default group.
                        webRequest.ConnectionGroupName = "*";

                        // The cache policy is left alone under Mono; elsewhere caching is turned
                        // off so every call reaches the server.
                        if (IsMono() != true)
                        {
                            webRequest.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                        }

                        // Both branches use a 30-second timeout; ports above 16000 additionally
                        // bypass any configured proxy.
                        if (port > 16000)
                        {
                            webRequest.Timeout = 30000;
                            webRequest.Proxy = null;
                        }
                        else
                        {
                            webRequest.Timeout = 30000;
                        }

                        // A non-null postData switches to POST and writes the body within the
                        // attempt, so an IOException while writing retries the whole request.
                        if (postData != null)
                        {
                            byte[] postBytes = postData;
                            webRequest.Method = "POST";
                            webRequest.ContentType = "application/octet";
                            webRequest.ContentLength = (long)postBytes.Length;
                            webRequest.Referer = "";
                            Stream requestStream = webRequest.GetRequestStream();
                            requestStream.Write(postBytes, 0, postBytes.Length);
                            requestStream.Close();
                        }
                        // -1 marks success and ends the loop; three failures leave attempts at 0,
                        // which the check below turns into null. For instance a failure then a
                        // success goes 3, 2, -1.
                        attempts = -1;
                    }
                    catch (System.IO.IOException) { }
                }

                if (attempts == 0 || webRequest == null)
                {
                    return null;
                }

                // Get the web response
                HttpWebResponse webResponse = null;
                try
                {
                    // HTTP error statuses raise a WebException from GetResponse, which is returned
                    // as null just like a connection failure.
                    webResponse = (HttpWebResponse)webRequest.GetResponse();
                }
                catch (System.Net.WebException)
                {
                    return null;
                }
                if (webResponse == null)
                {
                    return null;
                }

                Stream webResponseStream = webResponse.GetResponseStream();
                // With a known Content-Length the body goes straight into an exact-size buffer,
                // reading until Read returns 0.
                if (webResponse.ContentLength > 0)
                {
                    // HTTP Length is set.
                    byte[] webResponseBuffer = new byte[webResponse.ContentLength];
                    int toread = (int)webResponse.ContentLength, pos = 0, r = webResponseStream.Read(webResponseBuffer, pos, toread);
                    while (r != 0) { pos += r; toread -= r; r = webResponseStream.Read(webResponseBuffer, pos, toread); }
                    webResponse.Close();
                    return webResponseBuffer;
                }
                else
                {
                    // HTTP Length is not set, read slow and make a buffer
                    MemoryStream buffer = GetMemoryStream();
                    // Without a length, the body is copied in 65535-byte chunks from a pooled
                    // buffer into a pooled stream; ToArray takes a copy before both go back to
                    // their pools.
                    byte[] tmp = GetByteArray();
                    int r = webResponseStream.Read(tmp, 0, tmp.Length);
                    while (r != 0) { buffer.Write(tmp, 0, r); r = webResponseStream.Read(tmp, 0, tmp.Length); }
                    byte[] webResponseBuffer = buffer.ToArray();
                    RecycleMemoryStream(buffer);
                    RecycleByteArray(tmp);
                    webResponse.Close();
                    return webResponseBuffer;
                }
            }
            catch (System.Net.WebException)
            {
                return null;
            }
            catch (System.IO.IOException)
            {
                return null;
            }
        }

        /// <summary>
        /// Null equals only null; otherwise the lengths must match and each position must match
        /// ignoring case, so order matters: { "a", "B" } equals { "A", "b" } but not { "b", "a" }.
        /// </summary>
        private static bool SameStringArrays(string[] sa1, string[] sa2)
        {
            if (sa1 == null && sa2 == null) return true;
            if ((sa1 == null && sa2 != null) || (sa1 != null && sa2 == null))
                return false;
            if (sa1.Length != sa2.Length)
                return false;

            for (int i = 0; i < sa1.Length; i++)
                if (string.Compare(sa1[i], sa2[i], true) != 0)
                    return false;
            return true;
        }


        /// <summary>
        /// Picks a display name from a distinguished-name string: the text after the first "CN=" up
        /// to the next comma, else the "O=" value, else "Unknown". For example "CN=Node1, O=Org"
        /// gives "Node1".
        /// </summary>
        static string GetCertificateString(string certDataStr)
        {
            string CertName = "";
            int startIdx = certDataStr.IndexOf("CN=");
            if (startIdx >= 0)
            {
                CertName = certDataStr.Substring(startIdx + 3);
                startIdx = CertName.IndexOf(",");
                if (startIdx > 0)
                    CertName = CertName.Substring(0, startIdx);

                return CertName;
            }

            startIdx = certDataStr.IndexOf("O=");
            if (startIdx >= 0)
            {
                CertName = certDataStr.Substring(startIdx + 2);
                // A quoted organization value such as O="Org, Inc." keeps its embedded comma
                // because it is cut at the closing quote instead of at a comma.
                if (CertName[0] == '"')
                {
                    CertName = CertName.Substring(1);
                    int firstQuote = CertName.IndexOf("\"");
                    if (firstQuote >= 0)
                    {
                        CertName = CertName.Substring(0, firstQuote);
                    }
                }
                else
                {
                    startIdx = CertName.IndexOf(",");
                    if (startIdx > 0)
                        CertName = CertName.Substring(0, startIdx);
                }

                return CertName;
            }
            return "Unknown";
        }

        /// <summary>
        /// Applies the distinguished-name parsing above to the certificate's Subject.
        /// </summary>
        public static string GetCertificateString(X509Certificate2 cert)
        {
            return GetCertificateString(cert.Subject);
        }

        /// <summary>
        /// Collects every CN value of the subject in order, each running to the next comma or the
        /// end: "CN=a, CN=b, O=c" gives { "a", "b" }, as the search restarts in the text after each
        /// "CN=".
        /// </summary>
        public static string[] GetCertificateCommonNames(X509Certificate2 cert)
        {
            string certDataStr = cert.Subject;
            ArrayList names = new ArrayList();
            int startIdx = certDataStr.IndexOf("CN=");
            while (startIdx >= 0)
            {
                certDataStr = certDataStr.Substring(startIdx + 3);
                startIdx = certDataStr.IndexOf(",");
                if (startIdx > 0)
                    names.Add(certDataStr.Substring(0, startIdx));
                else
                    names.Add(certDataStr);

                startIdx = certDataStr.IndexOf("CN=");
            }
            return (string[])names.ToArray(typeof(string));
        }

        /// <summary>
        /// Streams the file through SHA-256 in 65535-byte pooled chunks and returns the 32-byte
        /// digest; FileShare.ReadWrite lets it read files other processes hold open for writing.
        /// </summary>
        public static byte[] HashFile(FileInfo file)
        {
            using (SHA256Managed sha512 = new SHA256Managed())
            using (FileStream fs = new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                byte[] buffer = GetByteArray();
                int read = fs.Read(buffer, 0, buffer.Length);
                while (read > 0)
                {
                    sha512.TransformBlock(buffer, 0, read, null, 0);
                    read = fs.Read(buffer, 0, buffer.Length);
                }
                // TransformFinalBlock with zero bytes finalizes the digest so that Hash becomes
                // readable.
                sha512.TransformFinalBlock(buffer, 0, 0);
                fs.Close();
                RecycleByteArray(buffer);
                return sha512.Hash;
            }
        }


        /// <summary>
        /// SHA-256 over the public key bytes only, so it is the same for any certificate carrying
        /// the same key, while GetCertHash covers the whole encoded certificate.
        /// </summary>
        public static byte[] GetKeyHash(X509Certificate2 cert)
        {
            using (SHA256Managed sha512 = new SHA256Managed())
            {
                return sha512.ComputeHash(cert.GetPublicKey());
            }
        }
        /// <summary>
        /// 32-byte SHA-256 over the certificate's raw encoded bytes; SignMsgEx puts it in front of
        /// the message it signs.
        /// </summary>
        public static byte[] GetCertHash(X509Certificate2 cert)
        {
            using (SHA256Managed sha512 = new SHA256Managed())
            {
                return sha512.ComputeHash(cert.GetRawCertData());
            }
        }

        // Check two byte array to see if they are the same.
        public static bool ByteArrayCompare(byte[] a1, byte[] a2)
        {
            // Two nulls are equal and a single null is not; otherwise the loop stops at the first
            // differing byte.
            if (a1 == null && a2 == null) return true;
            if (a1 != null && a2 == null) return false;
            if (a2 != null && a1 == null) return false;
            if (a1.Length != a2.Length) return false;
            for (int i = 0; i < a1.Length; i++) if (a1[i] != a2[i]) return false;
            return true;
        }

        //  performs a bitwise comparison of two byte arrays
        //  passing this test indicates that each byte array has the same length and contains the same content
        public static bool CryptoByteArrayCompare(byte[] a1, byte[] a2)
        {
            if (a1 == null && a2 == null) return true;
            if (a1 != null && a2 == null) return false;
            if (a2 != null && a1 == null) return false;
            if (a1.Length != a2.Length) return false;

            // Unlike ByteArrayCompare the loop visits every byte without an early exit;
            // allIdentical becomes true as soon as any pair differs, so its negation is the
            // equality result.
            bool allIdentical = false;
            for (int i = 0; i < a1.Length; i++)
            {
                allIdentical |= (a1[i] != a2[i]);
            }
            return !allIdentical;
        }


        /// <summary>
        /// Encrypts with the certificate's RSA public key using PKCS#1 v1.5 padding (false selects
        /// it instead of OAEP); the data must fit in one RSA block, and the cast requires the key
        /// to be an RSACryptoServiceProvider.
        /// </summary>
        public static byte[] CertEncrypt(X509Certificate2 cert, byte[] data)
        {
            RSACryptoServiceProvider rsa = (RSACryptoServiceProvider)cert.PublicKey.Key;
            return rsa.Encrypt(data, false);
        }

        /// <summary>
        /// Returns null when the certificate has no private key; otherwise decrypts with the same
        /// PKCS#1 v1.5 padding CertEncrypt uses.
        /// </summary>
        public static byte[] CertDecrypt(X509Certificate2 cert, byte[] data)
        {
            if (cert.HasPrivateKey == false) return null;
            RSACryptoServiceProvider rsa = (RSACryptoServiceProvider)cert.PrivateKey;
            return rsa.Decrypt(data, false);
        }

        // Create a RSA signature
        public static byte[] CertRsaSign(X509Certificate2 cert, byte[] data)
        {
            // Signs a SHA-1 digest of data with the private key; returns null when no private key
            // is attached.
            if (cert.HasPrivateKey == false) return null;
            RSACryptoServiceProvider rsa = (RSACryptoServiceProvider)cert.PrivateKey;
            return rsa.SignData(data, new SHA1CryptoServiceProvider());
        }

        // Check a RSA signature
        public static bool CertRsaVerify(X509Certificate2 cert, byte[] data, byte[] signature)
        {
            // Checks the signature against the public key with the same SHA-1 digest CertRsaSign
            // uses, returning false on a mismatch.
            RSACryptoServiceProvider rsa = (RSACryptoServiceProvider)cert.PublicKey.Key;
            return rsa.VerifyData(data, new SHA1CryptoServiceProvider(), signature);
        }

        // Return the text between t1 and t2 and move "startPoint" to the start of that text. Useful for state machines.
        public static string FetchBetween(string source, string t1, string t2, ref int startPoint)
        {
            // Example: source "a[bc]d[e]" with t1 "[" and t2 "]" from startPoint 0 gives "bc" and
            // startPoint 2; calling again from 2 gives "e" and startPoint 7. A null result leaves
            // startPoint unchanged.
            if (source == null) return null;
            int p1 = source.IndexOf(t1, startPoint);
            if (p1 < 0) return null;
            int p2 = source.IndexOf(t2, p1 + t1.Length);
            if (p2 < 0) return null;
            startPoint = p1 + t1.Length;
            // p2 - t1.Length - p1 is the distance from the end of t1 to the start of t2.
            return source.Substring(p1 + t1.Length, p2 - t1.Length - p1);
        }

        // Serialize and unserialize an object using binary serialization.
        public static byte[] SerializeBinary(object o)
        {
            if (o == null) return null;
            // BinaryFormatter writes into a pooled stream; ToArray copies the bytes out before the
            // stream is truncated and recycled.
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bformat = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            MemoryStream fs = GetMemoryStream();
            bformat.Serialize(fs, o);
            byte[] buf = fs.ToArray();
            RecycleMemoryStream(fs);
            return buf;
        }

        /// <summary>
        /// Any exception during deserialization is caught and reported as null, the same value
        /// returned for null input.
        /// </summary>
        public static object UnserializeBinary(byte[] buf)
        {
            if (buf == null) return null;
            try
            {
                MemoryStream fs = GetMemoryStream();
                // The bytes are written into the pooled stream and it is rewound, since
                // Deserialize reads from the current position.
                fs.Write(buf, 0, buf.Length);
                fs.Seek(0, SeekOrigin.Begin);
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bformat = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                object o = bformat.Deserialize(fs);
                RecycleMemoryStream(fs);
                return o;
            }
            catch (Exception) { return null; }
        }

        // Filter non-printable characters out of a AMT string.
        public static string FilterStr(string s)
        {
            if (s == null) return null;
            if (s.IndexOf('\0') >= 0) s = s.Substring(0, s.IndexOf('\0'));
            s = s.Replace("(R)", "" + '\x00ae').Replace("(C)", "" + '\x00a9').Trim();
            if (s.EndsWith("...")) { s = s.Substring(0, s.Length - 3) + "…"; }
            return s;
        }

        /// <summary>
        /// Divides by 1024 with integer truncation until the value is below 2048, so each unit
        /// shows up to 2047: 3,000,000 becomes 2929, still at least 2048, then 2, giving "2
        /// Mbytes"; 2047 stays "2047 bytes".
        /// </summary>
        public static string GetKiloLongString(ulong m)
        {
            if (m < 2048) return string.Format("{0} bytes", m);
            m = m / 1024;
            if (m < 2048) return string.Format("{0} Kbytes", m);
            m = m / 1024;
            if (m < 2048) return string.Format("{0} Mbytes", m);
            m = m / 1024;
            if (m < 2048) return string.Format("{0} Gbytes", m);
            m = m / 1024;
            return string.Format("{0} Tbytes", m);
        }

        /// <summary>
        /// Same steps as GetKiloLongString with one-letter units, so 3,000,000 gives "2M".
        /// </summary>
        public static string GetKiloShortString(ulong m)
        {
            if (m < 2048) return string.Format("{0}b", m);
            m = m / 1024;
            if (m < 2048) return string.Format("{0}K", m);
            m = m / 1024;
            if (m < 2048) return string.Format("{0}M", m);
            m = m / 1024;
            if (m < 2048) return string.Format("{0}G", m);
            m = m / 1024;
            return string.Format("{0}T", m);
        }

        // Return the Intel AMT state string.
        public static string GetIntelAmtState(NodeInfoBlock nodeInfo)
        {
            // Returns "" when MeInfo is null. provisioningstate 0 and 1 name the pre and in
            // phases; 2 picks by provisioningmode 0 to 3, adding " with TLS" to mode 1 when
            // TlsEnabled; other values keep "Unknown Provisioning". ", Mesh Active" is added when
            // guest user and password are both set, and the text follows a fixed label and
            // MeInfo.Version.
            if (nodeInfo.MeInfo == null) return "";
            string meState = "Unknown Provisioning";
            if (nodeInfo.MeInfo.provisioningstate == 0) meState = "Pre-Provisioning";
            else if (nodeInfo.MeInfo.provisioningstate == 1) meState = "In-Provisioning";
            else if (nodeInfo.MeInfo.provisioningstate == 2)
            {
                if (nodeInfo.MeInfo.provisioningmode == 0) meState = "None";
                else if (nodeInfo.MeInfo.provisioningmode == 1)
                {
                    meState = "Enterprise";
                    if (nodeInfo.MeInfo.TlsEnabled) meState += " with TLS";
                }
                else if (nodeInfo.MeInfo.provisioningmode == 2) meState = "SMB";
                else if (nodeInfo.MeInfo.provisioningmode == 3) meState = "Remote Assist";
            }
            if (nodeInfo.MeInfo.GuestUser != null && nodeInfo.MeInfo.GuestPassword != null) meState += ", Mesh Active";
            return string.Format("Intel® AMT {0}, {1}", nodeInfo.MeInfo.Version, meState);
        }

        // Return the Intel AMT provisioning state string.
        public static string GetIntelAmtProvisioningState(NodeInfoBlock nodeInfo)
        {
            // Same decision tree as GetIntelAmtState without the label and version: state 2, mode
            // 1, TLS enabled and guest credentials set give "Enterprise with TLS, Mesh Active".
            if (nodeInfo.MeInfo == null) return "";
            string meState = "Unknown Provisioning";
            if (nodeInfo.MeInfo.provisioningstate == 0) meState = "Pre-Provisioning";
            else if (nodeInfo.MeInfo.provisioningstate == 1) meState = "In-Provisioning";
            else if (nodeInfo.MeInfo.provisioningstate == 2)
            {
                if (nodeInfo.MeInfo.provisioningmode == 0) meState = "None";
                else if (nodeInfo.MeInfo.provisioningmode == 1)
                {
                    meState = "Enterprise";
                    if (nodeInfo.MeInfo.TlsEnabled) meState += " with TLS";
                }
                else if (nodeInfo.MeInfo.provisioningmode == 2) meState = "SMB";
                else if (nodeInfo.MeInfo.provisioningmode == 3) meState = "Remote Assist";
            }
            if (nodeInfo.MeInfo.GuestUser != null && nodeInfo.MeInfo.GuestPassword != null) meState += ", Mesh Active";
            return meState;
        }

        public static string GetReflectorState(NodeInfoBlock nodeInfo)
        {
            if (nodeInfo.MeReflector == null) return "";
            // A port of 0 counts as not offered, giving four texts: no ports, TLS only, HTTP only,
            // or both; "" when no reflector information exists.
            if ((nodeInfo.MeReflector.HttpPort == 0) && (nodeInfo.MeReflector.TlsPort == 0)) return "Intel® AMT Reflector - No ports.";
            else if (nodeInfo.MeReflector.HttpPort == 0) return string.Format("Intel® AMT Reflector - TLS {0}.", nodeInfo.MeReflector.TlsPort);
            else if (nodeInfo.MeReflector.TlsPort == 0) return string.Format("Intel® AMT Reflector - HTTP {0}.", nodeInfo.MeReflector.HttpPort);
            else return string.Format("Intel® AMT Reflector HTTP {0}/TLS {1}.", nodeInfo.MeReflector.HttpPort, nodeInfo.MeReflector.TlsPort);
        }

        public static string GetIntelAmtShortState(NodeInfoBlock nodeInfo)
        {
            // Abbreviated labels of the same decision tree after the version; version "6.0" with
            // state 2 and mode 2 gives "6.0, SMB".
            if (nodeInfo.MeInfo == null) return "";
            string meState = "Unknown";
            if (nodeInfo.MeInfo.provisioningstate == 0) meState = "Pre";
            else if (nodeInfo.MeInfo.provisioningstate == 1) meState = "In";
            else if (nodeInfo.MeInfo.provisioningstate == 2)
            {
                if (nodeInfo.MeInfo.provisioningmode == 0) meState = "None";
                else if (nodeInfo.MeInfo.provisioningmode == 1)
                {
                    meState = "Ent";
                    if (nodeInfo.MeInfo.TlsEnabled) meState += "/TLS";
                }
                else if (nodeInfo.MeInfo.provisioningmode == 2) meState = "SMB";
                else if (nodeInfo.MeInfo.provisioningmode == 3) meState = "Assist";
            }
            if (nodeInfo.MeInfo.GuestUser != null && nodeInfo.MeInfo.GuestPassword != null) meState += ", Active";
            return string.Format("{0}, {1}", nodeInfo.MeInfo.Version, meState);
        }

        public static bool CheckPassPhrase(string passPhrase)
        {
            // Accepts 8 to 63 characters, each in 0x20 to 0x7E and none of ':', ',' or '"', and
            // needs at least one digit, lowercase letter, uppercase letter and symbol. "Passw0rd!"
            // passes; "Password1" fails for lack of a symbol.
            if ((passPhrase.Length < 8) || (passPhrase.Length > 63)) return false;
            bool allPrintable = true;
            bool containsNum = false;
            bool containsOther = false;
            bool containsLower = false;
            bool containsUpper = false;
            foreach (char c in passPhrase)
            {
                if ((c < 0x20) || (c > 0x7E) || (c == ':') || (c == ',') || (c == '"')) { allPrintable = false; }
                if ((c >= '0') && (c <= '9')) { containsNum = true; }
                // Symbols are the printable non-alphanumerics except space and '_': ! to /, : to
                // @, [ to ^, the backtick, and { to ~. A ':' or '"' still sets this flag but has
                // already cleared allPrintable.
                if ((c > 0x20 && c < '0') || (c > '9' && c < 'A') || (c > 'Z' && c < '_') || (c == '`') || (c > 'z' && c < 0x7F)) containsOther = true;
                if ((c >= 'a') && (c <= 'z')) { containsLower = true; }
                if ((c >= 'A') && (c <= 'Z')) { containsUpper = true; }
            }
            return allPrintable && containsNum && containsOther && containsLower && containsUpper;
        }

        /// <summary>
        /// Empty scores 0; otherwise up to 5 length points (above 5, 7, 9, 10 and 11), 1 when every
        /// character is allowed, 2 each for a digit and a symbol, 1 each for lowercase and
        /// uppercase, at most 12. "Passw0rd!" scores 2+1+2+2+1+1 = 9. Unlike CheckPassPhrase there
        /// is no length cap.
        /// </summary>
        public static int CheckPassPhraseStrength(string passPhrase)
        {
            int score = 0;
            if (passPhrase.Length == 0) return 0;
            if (passPhrase.Length > 5) score++;
            if (passPhrase.Length > 7) score++;
            if (passPhrase.Length > 9) score++;
            if (passPhrase.Length > 10) score++;
            if (passPhrase.Length > 11) score++;

            bool allPrintable = true;
            bool containsNum = false;
            bool containsOther = false;
            bool containsLower = false;
            bool containsUpper = false;
            foreach (char c in passPhrase)
            {
                if ((c < 0x20) || (c > 0x7E) || (c == ':') || (c == ',') || (c == '"')) { allPrintable = false; }
                if ((c >= '0') && (c <= '9')) { containsNum = true; }
                if ((c > 0x20 && c < '0') || (c > '9' && c < 'A') || (c > 'Z' && c < '_') || (c == '`') || (c > 'z' && c < 0x7F)) containsOther = true;
                if ((c >= 'a') && (c <= 'z')) { containsLower = true; }
                if ((c >= 'A') && (c <= 'Z')) { containsUpper = true; }
            }

            if (allPrintable == true) score++;

            if (containsNum == true) score = score + 2;
            if (containsOther == true) score = score + 2;
            if (containsLower == true) score++;
            if (containsUpper == true) score++;

            return score;
        }

        public static string GetRandomAmtPassword()
        {
            // Masking the sign bit keeps the modulo non-negative, so % 6 gives 0 to 5 and the
            // random part is 10 to 15 characters long.
            int randomLen = 10 + ((GetRandomInt() & 0x7FFFFFFF) % 6);
            StringBuilder r = new StringBuilder(randomLen + 1);
            // A fixed first character (code 0x40) comes before the random part, so the whole
            // password is randomLen + 1 characters, 11 to 16.
            r.Append((char)0x40);
            for (int pos = 0; pos < randomLen; pos++)
            {
                // % 63 gives 0 to 62; values below 10 and below 36 use the digit and uppercase
                // offsets, and values from 36 up are offset by 0x3D.
                int c = (GetRandomInt() & 0x7FFFFFFF) % 63;
                if (c < 10) { r.Append((char)(0x30 + c)); } // 0-9
                else if (c < 36) { r.Append((char)(0x37 + c)); } // A-Z
                else { r.Append((char)(0x3D + c)); }
            }
            return r.ToString();
        }

        // Get a short power state string for a node.
        static string[] PowerStates = { "Unknown", "Power on/NA", "Sleeping", "Sleeping", "Sleeping", "Hibernating", "Power off" };
        /// <summary>
        /// Adds "*" when the state is not confident. In the IntelAmt connection state, node.power
        /// indexes PowerStates and values above 6 give ""; the agent, ARP and multicast states have
        /// fixed labels, "Fetching..." without the marker, and any other state gives "".
        /// </summary>
        public static string GetStatePowerString(NodeTrak node)
        {
            string confidence = "";
            if (node.stateConfidence == false) confidence = "*";
            switch (node.state)
            {
                case LinkTrak.ConnectionState.AgentRunning: return "Power on" + confidence;
                case LinkTrak.ConnectionState.IntelAmt:
                    if ((int)node.power > 6) return "";
                    return PowerStates[(int)node.power] + confidence;
                case LinkTrak.ConnectionState.Arp: return "Present" + confidence;
                case LinkTrak.ConnectionState.GotMulticast: return "Fetching...";
            }
            return "";
        }

        /// <summary>
        /// Indexes here do not line up with PowerStates: 0 is "Power on" here but "Unknown" there.
        /// States outside 0 to 6, negatives included, give "Unknown".
        /// </summary>
        static string[] PowerStates2 = { "Power on", "Sleeping", "Sleeping", "Sleeping", "Hibernating", "Power off", "Present" };
        public static string GetStatePowerString2(int state)
        {
            if (state >= 0 && state <= 6) return PowerStates2[state];
            return "Unknown";
        }

        // Return a short OS name from a OsDesc string
        public static string GetNiceOsStringShort(NodeTrak node)
        {
            // Only OsDesc values starting with "Windows NT 5.1." or "Windows NT 6.1." get a short
            // name; any other description is returned unchanged.
            string osstr = node.NodeInfo.ComputerInfo.OsDesc;
            if (osstr.StartsWith("Windows NT 5.1.")) return "WinXP";
            else if (osstr.StartsWith("Windows NT 6.1.")) return "Win7";
            return osstr;
        }

        // Return a long OS name from a OsDesc string
        public static string GetNiceOsStringLong(NodeTrak node)
        {
            // Same prefixes as GetNiceOsStringShort with long names; other descriptions pass
            // through unchanged.
            string osstr = node.NodeInfo.ComputerInfo.OsDesc;
            if (osstr.StartsWith("Windows NT 5.1.")) return "Microsoft® Windows XP";
            else if (osstr.StartsWith("Windows NT 6.1.")) return "Microsoft® Windows 7";
            return osstr;
        }


        public static string TraslateErrorCode(MeshErrorCodes code)
        {
            // Only BADCREDENTIALS and NOROUTE have their own messages; every other code gives
            // "Unknown error".
            switch (code)
            {
                case MeshErrorCodes.BADCREDENTIALS: return "Invalid username / password";
                case MeshErrorCodes.NOROUTE: return "No route to target host";
            }
            return "Unknown error";
        }

        // Upgrade the application settings from a previous version
        public static void UpdateProperties()
        {
            MeshInterface.Properties.Settings.Default.Upgrade();
        }

        // Escape base64 so it can be used as a URL argument
        public static string UrlEscapeBase64(string base64str)
        {
            // '+' and '/' become '@' and '$', neither of which is in the base64 alphabet, so
            // UrlUnEscapeBase64 restores the string exactly; '=' padding is left as it is.
            char[] b64 = base64str.ToCharArray();
            for (int i = 0; i < b64.Length; i++)
            {
                if (b64[i] == '+') { b64[i] = '@'; continue; }
                if (b64[i] == '/') { b64[i] = '$'; continue; }
            }
            return new string(b64);
        }

        // Unescape base64 that was used as a URL argument
        public static string UrlUnEscapeBase64(string base64str)
        {
            // Exact inverse of UrlEscapeBase64: '@' back to '+' and '$' back to '/'.
            char[] b64 = base64str.ToCharArray();
            for (int i = 0; i < b64.Length; i++)
            {
                if (b64[i] == '@') { b64[i] = '+'; continue; }
                if (b64[i] == '$') { b64[i] = '/'; continue; }
            }
            return new string(b64);
        }

        // Detect if this machine is on the corporate intranet
        public static bool IsIntelIntranet()
        {
            // Returns true as soon as any adapter's DNS suffix ends with the suffix below;
            // adapters without a suffix are skipped, and no match gives false.
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (adapter.GetIPProperties().DnsSuffix != null)
                {
                    if (adapter.GetIPProperties().DnsSuffix.EndsWith(".corp.example") == true) return true;
                }
            }
            return false;
        }

        public static string[] DecodeIntelAmtCredentials(NodeInfoBlock node, PolicyInfoBlock policy, string meshpassword)
        {
            // Missing inputs or a node that trusts a different policy ID throw instead of
            // returning null; null is kept for failed decryption or malformed plaintext.
            if ((policy == null) || (node == null) || (node.MeAdminCredentials == null) || (node.TrustedPolicy == null)) throw new Exception("Invalid parameters");
            if (MeshUtils.ByteArrayCompare(node.TrustedPolicy, policy.PolicyID) == false) throw new Exception("Mesh policy does not match node trusted policy");

            // Load the certificate
            X509Certificate2 signerCert = new X509Certificate2();
            // The admin certificate is loaded from the policy's PFX bytes and unlocked with
            // meshpassword; a wrong password makes Import throw to the caller.
            signerCert.Import(policy.MeshAdminPrivateCert, meshpassword, X509KeyStorageFlags.Exportable);
            RSACryptoServiceProvider signerRsa = (RSACryptoServiceProvider)signerCert.PrivateKey;

            // Decrypt the value using the Mesh Admin Private Cert
            byte[] decryptedbuf = null;
            // true selects OAEP padding; any decryption failure leaves decryptedbuf null, so the
            // method returns null.
            try { decryptedbuf = signerRsa.Decrypt(node.MeAdminCredentials, true); }
            catch (Exception) { }
            if (decryptedbuf == null) return null;

            string credentials = Encoding.UTF8.GetString(decryptedbuf);
            // The plaintext holds two NUL-terminated fields: dropping the final character and
            // splitting on NUL must leave exactly two parts, so "user\0secret\0" gives { "user",
            // "secret" }.
            string username = credentials.Substring(0, credentials.Length - 1);
            string[] tmp = username.Split(new char[] { '\0' });
            if (tmp.Length != 2) return null;
            return tmp;
        }


        public static T Deserialize<T>(byte[] data)
        {
            // Copies the first Marshal.SizeOf(T) bytes of data into unmanaged memory and marshals
            // them into a T, so data must hold at least that many bytes and T needs a marshalable
            // layout; the block is freed afterwards.
            int size = System.Runtime.InteropServices.Marshal.SizeOf(typeof(T));
            IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
            System.Runtime.InteropServices.Marshal.Copy(data, 0, ptr, size);
            T obj = (T)System.Runtime.InteropServices.Marshal.PtrToStructure(ptr, typeof(T));
            System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);
            return obj;
        }

        public static byte[] Serialize<T>(T msg)
        {
            // Marshals msg into a fresh unmanaged block and copies it into a byte array of exactly
            // Marshal.SizeOf(T) bytes; fDeleteOld is false because the new block holds no earlier
            // structure.
            int size = System.Runtime.InteropServices.Marshal.SizeOf(typeof(T));
            byte[] buf = new byte[size];
            IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
            System.Runtime.InteropServices.Marshal.StructureToPtr(msg, ptr, false);
            System.Runtime.InteropServices.Marshal.Copy(ptr, buf, 0, size);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);
            return buf;
        }

        // Check if a inputs is a valid Mesh message sequence
        public static bool CheckMeshMessageFormat(byte[] data, int off, int len)
        {
            // Walks messages that each begin with a 4-byte header whose bytes 2 and 3 hold the
            // total length, header included. The range passes only when the lengths end exactly at
            // len: with len 10, lengths 4 then 6 pass, while 4 then 8 overshoot and fail.
            if ((data == null) || (data.Length - off < 4) || (len < 4)) return false;
            int pos = off;
            while (true)
            {
                if ((len - (pos - off)) == 0) return true;
                if ((len - (pos - off)) < 4) return false;
                // ToUInt16 reads host byte order, so NetworkToHostOrder reinterprets the field as
                // big-endian: bytes 0x00, 0x0A give 10.
                ushort msglen = (ushort)IPAddress.NetworkToHostOrder((short)BitConverter.ToUInt16(data, pos + 2));
                // A length under 4 would not get past the header and could loop forever, so it is
                // rejected.
                if (msglen < 4 || ((pos + msglen) > data.Length)) return false;
                pos += msglen;
            }
        }

        // Protect a string
        public static string Protect(string secret, string entropy)
        {
            // Encrypts the UTF-8 secret with the Windows data protection API for the current user,
            // with entropy as extra input, and hex-encodes it; UnProtect needs the same user and
            // entropy. Any failure returns "".
            try
            {
                return MeshUtils.BytesToHex(ProtectedData.Protect(Encoding.UTF8.GetBytes(secret), Encoding.UTF8.GetBytes(entropy), DataProtectionScope.CurrentUser));
            }
            catch (Exception) { return ""; }
        }

        // Unprotect a string
        public static string UnProtect(string hex, string entropy)
        {
            // Reverses Protect; a different entropy, another user or malformed hex all end in the
            // catch and return "".
            try
            {
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(MeshUtils.HexToBytes(hex), Encoding.UTF8.GetBytes(entropy), DataProtectionScope.CurrentUser));
            }
            catch (Exception) { return ""; }
        }


        /// <summary>
        /// Lock-guarded stacks of reusable objects: each Get pops one or allocates when empty, and
        /// each Recycle resets the length and pushes it back, so a caller must not touch an object
        /// after recycling it.
        /// </summary>
        static Stack<BinaryWriter> BinaryWriteRecycleList = new Stack<BinaryWriter>();
        static Stack<MemoryStream> MemoryStreamRecycleList = new Stack<MemoryStream>();
        static Stack<StringBuilder> StringBuilderRecycleList = new Stack<StringBuilder>();
        static Stack<byte[]> ByteArrayRecycleList = new Stack<byte[]>();
        /// <summary>
        /// Counts byte arrays allocated because the pool was empty, that is how many buffers the
        /// pool has created so far.
        /// </summary>
        static int ByteArrayRecycleListCount = 0;

        // Get an object from a recycle list. If non are available, allocate a new one.

        public static BinaryWriter GetBinaryWriter()
        {
            lock (BinaryWriteRecycleList)
            {
                // New writers wrap a MemoryStream with 32000 bytes of capacity and UTF-8 string
                // encoding; RecycleBinaryWriter depends on BaseStream being a MemoryStream.
                if (BinaryWriteRecycleList.Count == 0) return new BinaryWriter(new System.IO.MemoryStream(32000), System.Text.Encoding.UTF8);
                return BinaryWriteRecycleList.Pop();
            }
        }
        public static MemoryStream GetMemoryStream()
        {
            lock (MemoryStreamRecycleList)
            {
                if (MemoryStreamRecycleList.Count == 0) return new System.IO.MemoryStream(32000);
                return MemoryStreamRecycleList.Pop();
            }
        }
        public static StringBuilder GetStringBuilder()
        {
            lock (StringBuilderRecycleList)
            {
                if (StringBuilderRecycleList.Count == 0) return new StringBuilder(16000);
                return StringBuilderRecycleList.Pop();
            }
        }
        public static byte[] GetByteArray()
        {
            lock (ByteArrayRecycleList)
            {
                // Counting and allocating under the same lock keeps the counter equal to the
                // number of new arrays.
                if (ByteArrayRecycleList.Count == 0) ByteArrayRecycleListCount++;
                // Buffers are 65535 bytes; HashFile and LoadURL read up to buffer.Length, so the
                // size only sets their chunk size.
                if (ByteArrayRecycleList.Count == 0) return new byte[65535];
                return ByteArrayRecycleList.Pop();
            }
        }

        // Put an object back into the recycle list.
        public static void RecycleBinaryWriter(BinaryWriter obj)
        {
            // SetLength(0) also moves the position back to 0, so the next GetBinaryWriter starts
            // with an empty stream.
            lock (BinaryWriteRecycleList)
            {
                ((MemoryStream)obj.BaseStream).SetLength(0);
                BinaryWriteRecycleList.Push(obj);
            }
        }
        public static void RecycleMemoryStream(MemoryStream obj)
        {
            lock (MemoryStreamRecycleList)
            {
                // Truncating to zero keeps the allocated capacity for the next user while
                // discarding the old contents.
                obj.SetLength(0);
                MemoryStreamRecycleList.Push(obj);
            }
        }
        public static void RecycleStringBuilder(StringBuilder obj)
        {
            lock (StringBuilderRecycleList)
            {
                // Setting Length to 0 empties the builder but keeps its capacity.
                obj.Length = 0;
                StringBuilderRecycleList.Push(obj);
            }
        }
        public static void RecycleByteArray(byte[] obj)
        {
            lock (ByteArrayRecycleList)
            {
                // Arrays are pooled without clearing, so a later caller can find old data in parts
                // it has not written; null is ignored.
                if (obj != null) ByteArrayRecycleList.Push(obj);
            }
        }

        // Log to a file
        private static object LogFileLock = new object();
        /// <summary>
        /// Defaults to the executable's folder; LogToFile falls back to the temp directory when
        /// writing here fails.
        /// </summary>
        public static string LogFilePath = Application.StartupPath;
        /// <summary>
        /// Appends "local time - message" with CRLF to filename + ".txt", serialized by
        /// LogFileLock. A file over 10,000,000 bytes is first renamed to the first free name.N.txt
        /// (name.1.txt, then name.2.txt), so the new line starts a fresh file. Failures in both
        /// locations are swallowed.
        /// </summary>
        public static void LogToFile(string filename, string message)
        {
            lock (LogFileLock)
            {
                FileInfo file = null;
                string fullpath = System.IO.Path.Combine(LogFilePath, filename);
                try
                {
                    file = new FileInfo(fullpath + ".txt");
                    if (file.Exists && file.Length > 10000000)
                    {
                        int i = 1;
                        while (System.IO.File.Exists(fullpath + "." + i.ToString() + ".txt")) { i++; }
                        file.MoveTo(fullpath + "." + i.ToString() + ".txt");
                    }
                    System.IO.File.AppendAllText(fullpath + ".txt", DateTime.Now.ToString() + " - " + message + "\r\n", Encoding.UTF8);
                }
                catch (Exception)
                {
                    // A null file tells the block below to retry in the temp directory.
                    file = null;
                }

                // If the write failed, write in our temp directory
                if (file == null)
                {
                    // GetTempPath ends with a directory separator, so plain concatenation forms a
                    // valid path.
                    fullpath = System.IO.Path.GetTempPath() + filename;
                    try
                    {
                        file = new FileInfo(fullpath + ".txt");
                        if (file.Exists && file.Length > 10000000)
                        {
                            int i = 1;
                            while (System.IO.File.Exists(fullpath + "." + i.ToString() + ".txt")) { i++; }
                            file.MoveTo(fullpath + "." + i.ToString() + ".txt");
                        }
                        System.IO.File.AppendAllText(fullpath + ".txt", DateTime.Now.ToString() + " - " + message + "\r\n", Encoding.UTF8);
                    }
                    catch (Exception)
                    {
                        file = null;
                    }
                }
            }
        }

        // Encode a identity
        public static string EncodeMeshId(int identity, string siteIdentifierKey)
        {
            try
            {
                // Output is the first two characters of siteIdentifierKey, version '1', then
                // base64 of 7 bytes: 3 random bytes and the 4 identity bytes XORed with the first
                // 4 bytes of SHA-256(random bytes + whole key in UTF-8). Seven bytes make 12
                // base64 characters, so results are 15 characters, and the random prefix makes
                // each encoding differ.
                if (siteIdentifierKey == null) return null;
                // A key shorter than two characters makes Substring throw, which the catch turns
                // into null.
                string siteKey = siteIdentifierKey.Substring(0, 2);
                // GetBytes uses the machine's byte order, which DecodeMeshId reads back the same
                // way with ToInt32.
                byte[] ident = BitConverter.GetBytes(identity);
                byte[] rand = new byte[3];
                CryptoRandom.GetBytes(rand);

                byte[] key = null;
                using (SHA256Managed sha = new SHA256Managed())
                {
                    // The key is the hash of the random bytes followed by the site key.
                    byte[] site = Encoding.UTF8.GetBytes(siteIdentifierKey);
                    sha.TransformBlock(rand, 0, rand.Length, null, 0);
                    sha.TransformFinalBlock(site, 0, site.Length);
                    key = sha.Hash;

                }
                byte[] xident = new byte[3 + 4]; // 3 random bytes + 4 bytes identifier. Version 1 only.
                xident[0] = rand[0];
                xident[1] = rand[1];
                xident[2] = rand[2];
                xident[3] = (byte)(key[0] ^ ident[0]);
                xident[4] = (byte)(key[1] ^ ident[1]);
                xident[5] = (byte)(key[2] ^ ident[2]);
                xident[6] = (byte)(key[3] ^ ident[3]);
                string base64 = Convert.ToBase64String(xident);
                return string.Format("{0}1{1}", siteKey, base64);
            }
            catch (Exception)
            {
                return null;
            }
        }

        // Decode a identity
        public static int DecodeMeshId(string identity, string siteIdentifierKey)
        {
            try
            {
                // Returns 0 when the two-character prefix or the version differs; otherwise
                // rebuilds the key from the 3 leading random bytes and the full site key and XORs
                // it off. Malformed base64, short input or a null key also give 0.
                if (siteIdentifierKey == null) return 0;
                string siteKey = siteIdentifierKey.Substring(0, 2);
                if (identity.Substring(0, 2) != siteKey) return 0; // Not the right key
                if (identity[2] != '1') return 0; // Version must be "1"
                byte[] xident = Convert.FromBase64String(identity.Substring(3));

                byte[] rand = new byte[3];
                rand[0] = xident[0];
                rand[1] = xident[1];
                rand[2] = xident[2];
                byte[] key = null;
                using (SHA256Managed sha = new SHA256Managed())
                {
                    byte[] site = Encoding.UTF8.GetBytes(siteIdentifierKey);
                    sha.TransformBlock(rand, 0, rand.Length, null, 0);
                    sha.TransformFinalBlock(site, 0, site.Length);
                    key = sha.Hash;
                }

                byte[] ident = new byte[4];
                ident[0] = (byte)(key[0] ^ xident[3]);
                ident[1] = (byte)(key[1] ^ xident[4]);
                ident[2] = (byte)(key[2] ^ xident[5]);
                ident[3] = (byte)(key[3] ^ xident[6]);

                return BitConverter.ToInt32(ident, 0);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        // Return the subnet masks given a bit-length of the host part. For example, call with 12 will return {255,255,240,0} = 11111111.11111111.11110000.00000000
        public static System.Net.IPAddress CreateIpSubnetMaskByHostBitLength(int hostpartLength)
        {
            byte[] tmpBytes = new byte[4];
            int bitlen = hostpartLength;
            int netpartLength = 32 - bitlen;
            // A host part above 30 bits leaves a network part under 2 and returns null. For 12:
            // network part 20, so bytes 0 and 1 are full (8 and 16 fit in 20), byte 2 gets 20 - 16
            // = 4 ones, "11110000" = 240, and byte 3 is 0.
            if (netpartLength < 2)
                return null;

            for (int i = 0; i < 4; i++)
            {
                if (i * 8 + 8 <= netpartLength)
                    tmpBytes[i] = (byte)255;
                else if (i * 8 > netpartLength)
                    tmpBytes[i] = (byte)0;
                else
                {
                    int oneLen = netpartLength - i * 8;
                    // Builds the partial byte as a binary string of oneLen ones padded with zeros
                    // to eight digits, then parses it in base 2.
                    string binStr = string.Empty.PadLeft(oneLen, '1').PadRight(8, '0');
                    tmpBytes[i] = Convert.ToByte(binStr, 2);
                }
            }
            return new System.Net.IPAddress(tmpBytes);
        }

        // Return the subnet masks given a bit-length of the net part. For example, call with 24 will return {255,255,255,0} = 11111111.11111111.11111111.00000000
        public static System.Net.IPAddress CreateIpSubnetMaskByNetBitLength(int netpartLength) {
            // A network length n gives a host length 32 - n, so 24 becomes 8.
            return CreateIpSubnetMaskByHostBitLength(32 - netpartLength);
        }

        // Return the subnet mask (in IPAddress format) for the amounts of hosts on this network. For example, call with 5000 will return a IPAddress with {255,255,224,0} = 11111111.11111111.11100000.00000000
        public static System.Net.IPAddress CreateIpSubnetMaskByHostNumber(int numberOfHosts)
        {
            // The host part is the bit length of numberOfHosts + 1: 5001 needs 13 binary digits,
            // leaving a 19-bit network part.
            return CreateIpSubnetMaskByHostBitLength(Convert.ToString(numberOfHosts + 1, 2).Length);
        }

        // Return the network address given an IP address and a subnet.
        public static IPAddress GetNetworkAddress(System.Net.IPAddress address, System.Net.IPAddress subnetMask)
        {
            byte[] ipAdressBytes = address.GetAddressBytes();
            byte[] subnetMaskBytes = subnetMask.GetAddressBytes();
            if (ipAdressBytes.Length != subnetMaskBytes.Length)
                return null;

            byte[] broadcastAddress = new byte[ipAdressBytes.Length];
            for (int i = 0; i < broadcastAddress.Length; i++)
            {
                broadcastAddress[i] = (byte)(ipAdressBytes[i] & subnetMaskBytes[i]);
            }
            return new IPAddress(broadcastAddress);
        }

        // Return true if address2 is part of the subnet determined by address and subnet mask.
        public static bool IsInSameSubnet(System.Net.IPAddress address2, System.Net.IPAddress address, System.Net.IPAddress subnetMask)
        {
            // Masks both addresses with the same mask and compares the resulting network
            // addresses.
            IPAddress network1 = GetNetworkAddress(address, subnetMask);
            IPAddress network2 = GetNetworkAddress(address2, subnetMask);
            return network1.Equals(network2);
        }

        static RegistryKey GetUserAppDataRegistryKey = null;
        public static RegistryKey GetUserAppDataRegistry()
        {
            // Caches the key after the first call. It takes the path of the per-user application
            // data key, replaces the last, version part with "AllVersions" and drops the hive
            // name, so HKEY_CURRENT_USER\Software\Vendor\App\<version> becomes
            // Software\Vendor\App\AllVersions, created under the current user hive.
            if (GetUserAppDataRegistryKey != null) return GetUserAppDataRegistryKey;
            string rkeypath = Application.UserAppDataRegistry.Name;
            string[] rkeyparts = rkeypath.Split(new char[] { '\\' });
            rkeyparts[rkeyparts.Length - 1] = "AllVersions";
            // Joining from index 1 skips the first part, the hive name, because CreateSubKey on
            // Registry.CurrentUser expects a path relative to that hive.
            rkeypath = String.Join("\\", rkeyparts, 1, rkeyparts.Length - 1);
            GetUserAppDataRegistryKey = Registry.CurrentUser.CreateSubKey(rkeypath);
            return GetUserAppDataRegistryKey;
        }

        public static System.Net.IPEndPoint ParseEndpoint(string str)
        {
            IPAddress ip;
            ushort port;
            int i = str.IndexOf(":");
            if (i == -1) // No ":", must be a IPv4 address or host with no port
            {
                if (System.Net.IPAddress.TryParse(str, out ip) == false)
                {
                    // Try to resolve the hostname
                    IPHostEntry entry = null;
                    try { entry = System.Net.Dns.GetHostEntry(str); }
                    catch (Exception) { return null; }
                    if (entry.AddressList.Length == 0) return null;
                    ip = entry.AddressList[0];
                }
                return new IPEndPoint(ip, 0);
            } else if (i == 0) // Starts with ":", must be a port number with no IP
            {
                // Parsing as ushort limits the port to 0 to 65535; anything else returns null.
                if (ushort.TryParse(str.Substring(1), out port) == false) return null;
                return new IPEndPoint(IPAddress.Any, port);
            }
            else // Must contain ":", but not at the start
            {
                if (System.Net.IPAddress.TryParse(str.Substring(0, i), out ip) == false)
                {
                    // Try to resolve the hostname
                    IPHostEntry entry = null;
                    try { entry = System.Net.Dns.GetHostEntry(str.Substring(0, i)); }
                    catch (Exception) { return null; }
                    if (entry.AddressList.Length == 0) return null;
                    ip = entry.AddressList[0];
                }
                if (ushort.TryParse(str.Substring(i + 1), out port) == false) return null;
                return new IPEndPoint(ip, port);
            }
        }

        public static string GetRandomAlphaNumeric(int len)
        {
            StringBuilder str = GetStringBuilder();
            // Each random byte modulo 62 picks a digit, uppercase or lowercase letter; the pooled
            // StringBuilder is copied to a string before it is recycled.
            byte[] randomBuf = new byte[len];
            CryptoRandom.GetBytes(randomBuf);
            for (int pos = 0; pos < len; pos++)
            {
                int c = randomBuf[pos] % 62;
                if (c < 10) { str.Append((char)(0x30 + c)); } // 0-9
                else if (c < 36) { str.Append((char)(0x37 + c)); } // A-Z
                else { str.Append((char)(0x3D + c)); } // a-z
            }
            string s = str.ToString();
            RecycleStringBuilder(str);
            return s;
        }

    }
}
