using System.Linq;
using SBX509;
using System.IO;
using System.IO.Abstractions;

namespace RentaRel.FTPS.Utilities
{
    /// <summary>
    /// Detects the type of certificate from its stream, load detected
    /// certificate in stream.
    /// </summary>
    public interface IDetectX509Certificate
    {
        /// <summary>
        /// Detects the type of certificate from the passed filename.
        /// </summary>
        /// <param name="fileName">Name of the file containing the certificate to be detected.</param>
        /// <returns><see cref="TElCertificateType"/> of certificate if successful or detected, or <see cref="TElCertificateType.ctUnknown"/> if unsuccessful or not detected.</returns>
        int Detect(string fileName);
        /// <summary>
        /// Load the certificate as per detected type and fill in passed in reference.
        /// </summary>
        /// <param name="certificate">Certificate to be filled from the stream.</param>
        /// <param name="stream">Stream containing certificate to be filled.</param>
        void LoadFromStream(TElX509Certificate certificate, Stream stream, int count = 0);
        /// <summary>
        /// Returns an int status code from the PEM load; passPhrase is used for the load.
        /// </summary>
        int LoadFromStreamPEM(TElX509Certificate certificate, Stream stream, string passPhrase, int count = 0);
        /// <summary>
        /// PFX variant that takes a password for the load.
        /// </summary>
        int LoadFromStreamPFX(TElX509Certificate certificate, Stream stream, string password, int count = 0);
        /// <summary>
        /// SPC variant with no password; count has the same default of 0 as the other loaders.
        /// </summary>
        int LoadFromStreamSPC(TElX509Certificate certificate, Stream stream, int count = 0);
    }
}
