using System.Security.Cryptography.X509Certificates;
using SBSSLConstants;

namespace RentaRel.FTPS.Utilities
{
    /// <summary>Text for the secure FTP component's SSL error codes and certificate rejection reasons.</summary>
    public static class FTPSErrorCodeHelper
    {
        public static string GetSSLErrorReason(int errorCode)
        {
            switch (errorCode)
            {
                case SSLErrors.ERROR_SSL_HANDSHAKE_FAILED:
                    return "The SSL/TLS handshake failed.";
                case SSLErrors.ERROR_SSL_CERTIFICATE_REJECTED:
                    return "The server certificate was rejected.";
                case SSLErrors.ERROR_SSL_CONNECTION_CLOSED:
                    return "The connection was closed.";
                default:
                    return "Unknown SSL error " + errorCode + ".";
            }
        }

        /// <summary>The reason is the set of chain problems the certificate check found.</summary>
        public static string GetCertificateInvalidReason(int reason)
        {
            return reason == 0 ? "Unknown reason." : "Problems: " + (X509ChainStatusFlags)reason + ".";
        }
    }
}
