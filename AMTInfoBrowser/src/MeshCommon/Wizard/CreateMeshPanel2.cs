using System;
using System.Drawing;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using MeshInterface;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace MeshCommon.Wizard
{
    /// <summary>
    /// A new mesh: a certificate made here (RSA 2048, self-signed, named after the mesh), whose
    /// key hash is the mesh's identifier, and its policy (the name, every permission), pushed to
    /// the mesh server, which keeps the mesh with the user as its administrator. The certificate
    /// with its private key goes to the user's certificate store and to the session, which then
    /// reads the admin credentials that the mesh's computers seal for it. With the local
    /// installer option, this computer's agent installer for the new mesh is saved too.
    /// </summary>
    public class CreateMeshPanel2 : InstallerPanel
    {
        private TextBox nameTextBox = new TextBox { Bounds = new Rectangle(12, 56, 436, 20) };
        private CheckBox localInstallerCheckBox = new CheckBox { Text = "Save this computer's agent installer for the mesh", Bounds = new Rectangle(12, 86, 436, 22), Visible = false };

        public bool ShowLocalInstallerOption { set { localInstallerCheckBox.Visible = value; } }

        public CreateMeshPanel2() : base("The new mesh's name:", "localagent.install")
        {
            meshComboBox.Visible = false;
            Controls.AddRange(new Control[] { nameTextBox, localInstallerCheckBox });
        }

        public override bool Finish()
        {
            string name = nameTextBox.Text.Trim();
            MeshSwarmServer server = Wizard.Server;
            if (name.Length == 0) return Refuse("The mesh needs a name.");
            if (server == null) return Refuse("Log in to a mesh server first.");
            X509Certificate2 cert = MakeCertificate(name);
            PolicyInfoBlock policy = new PolicyInfoBlock { PolicyID = MeshUtils.GetKeyHash(cert), Serial = 1, Name = name, WebPermissionFlags1 = 1023, Certificate = new X509Certificate2(cert.RawData) };
            server.PolicyPasswords[policy.PolicyIdHex] = cert;
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Add(cert);
            store.Close();
            server.PushPolicy(policy);
            return !localInstallerCheckBox.Checked || Save(policy);
        }

        private static X509Certificate2 MakeCertificate(string name)
        {
            SecureRandom random = new SecureRandom();
            RsaKeyPairGenerator keys = new RsaKeyPairGenerator();
            keys.Init(new KeyGenerationParameters(random, 2048));
            AsymmetricCipherKeyPair pair = keys.GenerateKeyPair();
            X509V3CertificateGenerator generator = new X509V3CertificateGenerator();
            X509Name subject = new X509Name("CN=" + name.Replace(",", " "));
            generator.SetSerialNumber(BigInteger.ProbablePrime(120, random));
            generator.SetIssuerDN(subject);
            generator.SetSubjectDN(subject);
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.AddYears(20));
            generator.SetPublicKey(pair.Public);
            Org.BouncyCastle.X509.X509Certificate certificate = generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", pair.Private, random));
            Pkcs12Store pfx = new Pkcs12StoreBuilder().Build();
            pfx.SetKeyEntry(name, new AsymmetricKeyEntry(pair.Private), new[] { new X509CertificateEntry(certificate) });
            MemoryStream stream = new MemoryStream();
            pfx.Save(stream, "mesh".ToCharArray(), random);
            return new X509Certificate2(stream.ToArray(), "mesh", X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
        }
    }
}
