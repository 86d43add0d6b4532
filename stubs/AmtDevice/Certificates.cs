// Stand-in written for this project: the certificates of the AMT stand-in (a self-signed TLS
// certificate kept in the state folder, client certificates for tests, the client EKU check).
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace AmtDevice
{
    public static class Certificates
    {
        private const string ServerAuth = "1.3.6.1.5.5.7.3.1", ClientAuth = "1.3.6.1.5.5.7.3.2";
        private const string AmtClient = "2.16.840.1.113741.1.2.1", AmtClientLocal = "2.16.840.1.113741.1.2.2";

        // Reuses device.pfx from the state folder while it is issued to the same name; device.crt is its public part in PEM.
        public static X509Certificate2 DeviceCertificate(string stateDir, string name)
        {
            string pfx = Path.Combine(stateDir, "device.pfx"), crt = Path.Combine(stateDir, "device.crt");
            if (File.Exists(pfx) && File.Exists(crt))
            {
                X509Certificate2 kept = X509CertificateLoader.LoadPkcs12FromFile(pfx, null);
                if (kept.GetNameInfo(X509NameType.SimpleName, false) == name)
                    return kept;
            }
            using (X509Certificate2 created = Create(name, true, ServerAuth))
            {
                File.WriteAllBytes(pfx, created.Export(X509ContentType.Pkcs12));
                File.WriteAllText(crt, created.ExportCertificatePem() + "\n");
            }
            return X509CertificateLoader.LoadPkcs12FromFile(pfx, null);
        }

        public static string MakeClientCertificate(string stateDir, string name, string password)
        {
            string file = Path.Combine(stateDir, name + ".pfx");
            using (X509Certificate2 created = Create(name, false, ClientAuth, AmtClient))
                File.WriteAllBytes(file, created.ExportPkcs12(Pkcs12ExportPbeParameters.Pkcs12TripleDesSha1, password));
            return file;
        }

        public static bool IsAmtClient(X509Certificate2 certificate)
        {
            bool accepted = certificate.Extensions.OfType<X509EnhancedKeyUsageExtension>()
                .Any(e => e.EnhancedKeyUsages.Cast<Oid>().Any(o => o.Value is AmtClient or AmtClientLocal));
            Program.Log($"TLS client certificate {certificate.Subject} " + (accepted ? "accepted" : "refused (no AMT client EKU)"));
            return accepted;
        }

        private static X509Certificate2 Create(string name, bool dnsName, params string[] usages)
        {
            using RSA rsa = RSA.Create(2048);
            var request = new CertificateRequest("CN=" + name, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var oids = new OidCollection();
            foreach (string usage in usages)
                oids.Add(new Oid(usage));
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(oids, false));
            if (dnsName)
            {
                var san = new SubjectAlternativeNameBuilder();
                san.AddDnsName(name);
                request.CertificateExtensions.Add(san.Build());
            }
            return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(5));
        }
    }
}
