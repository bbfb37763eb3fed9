// Stand-in for XadesNetLib, which NuGet does not serve: only the members the program calls.
using System.Security.Cryptography.X509Certificates;

namespace XadesNetLib.Utils.Certificates
{
    public enum CertificateStore { Personal }

    public static class CertificatesHelper
    {
        /// <summary>
        /// The certificates of the current user's personal store.
        /// </summary>
        public static X509Certificate2Collection GetCertificatesFrom(CertificateStore store)
        {
            using (var x509Store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                x509Store.Open(OpenFlags.ReadOnly);
                return x509Store.Certificates;
            }
        }
    }
}
