/*
 * Certificate checks used by the network services; despite the class name, both methods accept a
 * certificate only when no problem is reported.
 */
namespace Pelrania
{
    //ネットワーク用証明書。
    public class TrustAllCertificatePolicy : System.Net.ICertificatePolicy
    {
        public bool CheckValidationResult(System.Net.ServicePoint sp, System.Security.Cryptography.X509Certificates.X509Certificate cert, System.Net.WebRequest req, int problem)
        {
            return problem == 0;
        }

        public static bool ServerCertificateValidation(object sender, System.Security.Cryptography.X509Certificates.X509Certificate cert, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        {
            // Any SslPolicyErrors flag, such as a name mismatch, rejects.
            return errors == System.Net.Security.SslPolicyErrors.None;
        }
    }
}
