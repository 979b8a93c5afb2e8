/*
 * Loads an X.509 certificate file into an SBX509 TElX509Certificate. DetectX509Certificate guesses
 * the format from the file's bytes and extension. FTPSCertificateHelper then calls the matching
 * load method and reports success or a failure text through the CertificateLoaded event instead of
 * throwing. Detect reads the file through the detector's IFileSystem, while LoadCertificate opens
 * it a second time with System.IO.File. The Certificate object lives as long as the helper and is
 * released by Dispose.
 */
using System;
using System.IO;
using System.IO.Abstractions;
using RentaRel.FTPS.Events;
using SBX509;

namespace RentaRel.FTPS.Utilities
{
    /// <summary>Loads a certificate file of any of the formats FtpsCertificateType names.</summary>
    public sealed class FTPSCertificateHelper : IDisposable
    {
        private readonly string _fileName;
        private readonly string _password;
        private readonly IDetectX509Certificate _detector;

        public FTPSCertificateHelper(string fileName, string password)
            : this(fileName, password, new DetectX509Certificate(new FileSystem()))
        {
        }

        public FTPSCertificateHelper(string fileName, string password, IDetectX509Certificate detector)
        {
            _fileName = fileName;
            _password = password;
            _detector = detector;
        }

        public event EventHandler<CertificateLoadedEventArgs> CertificateLoaded;

        public TElX509Certificate Certificate { get; } = new TElX509Certificate();

        /// <summary>Detects the format, loads the certificate and reports the outcome through CertificateLoaded.</summary>
        public void LoadCertificate()
        {
            // Detection runs outside the try, so a file that cannot be read throws from here and
            // is not reported through CertificateLoaded.
            var type = (FtpsCertificateType)_detector.Detect(_fileName);
            string failure = null;
            try
            {
                using (var stream = File.OpenRead(_fileName))
                {
                    int result;
                    switch (type)
                    {
                        // DER loading returns no code, so it counts as success unless it throws.
                        // The PEM, PFX and SPC loaders return a code, and anything other than 0 is
                        // treated as a failure.
                        case FtpsCertificateType.DER:
                            _detector.LoadFromStream(Certificate, stream);
                            result = 0;
                            break;
                        case FtpsCertificateType.PEM:
                            result = _detector.LoadFromStreamPEM(Certificate, stream, _password);
                            break;
                        case FtpsCertificateType.PFX:
                            result = _detector.LoadFromStreamPFX(Certificate, stream, _password);
                            break;
                        case FtpsCertificateType.SPC:
                            result = _detector.LoadFromStreamSPC(Certificate, stream);
                            break;
                        // Unknown gets -1, so the check below reports "Unknown certificate
                        // format." rather than "Error code -1.".
                        default:
                            result = -1;
                            break;
                    }
                    if (result != 0)
                        failure = type == FtpsCertificateType.Unknown ? "Unknown certificate format." : "Error code " + result + ".";
                }
            }
            catch (Exception e)
            {
                // Exceptions from opening or loading become the failure text, so the event still
                // fires once with success false.
                failure = e.Message;
            }

            // Success is exactly failure == null. With no subscriber the outcome is dropped, and a
            // caller can only inspect Certificate.
            CertificateLoaded?.Invoke(this, new CertificateLoadedEventArgs(failure == null, type, _fileName, failure));
        }

        public void Dispose()
        {
            Certificate.Dispose();
        }
    }

    /// <summary>Tells a certificate file's format from its content and loads it.</summary>
    public class DetectX509Certificate : IDetectX509Certificate
    {
        private readonly IFileSystem _fileSystem;

        public DetectX509Certificate(IFileSystem fileSystem)
        {
            _fileSystem = fileSystem;
        }

        /// <summary>
        /// The order of checks decides ties. Text containing "-----BEGIN" wins first, so a .pfx
        /// file holding PEM text counts as PEM. Next the extension picks PFX or SPC, and only then
        /// does the first byte pick DER. Files under two bytes are Unknown. Example: a binary
        /// "server.P12" gives PFX, while a binary "cert.cer" whose first byte is 0x30 gives DER.
        /// </summary>
        public int Detect(string fileName)
        {
            var data = _fileSystem.File.ReadAllBytes(fileName);
            if (data.Length < 2)
                return (int)FtpsCertificateType.Unknown;
            if (System.Text.Encoding.ASCII.GetString(data).Contains("-----BEGIN"))
                return (int)FtpsCertificateType.PEM;
            // GetExtension keeps the dot, and lowercasing lets ".PFX" or ".P12" match.
            var extension = _fileSystem.Path.GetExtension(fileName).ToLowerInvariant();
            if (extension == ".pfx" || extension == ".p12")
                return (int)FtpsCertificateType.PFX;
            if (extension == ".spc" || extension == ".p7b")
                return (int)FtpsCertificateType.SPC;
            // DER data starts with an ASN.1 SEQUENCE.
            return data[0] == 0x30 ? (int)FtpsCertificateType.DER : (int)FtpsCertificateType.Unknown;
        }

        public void LoadFromStream(TElX509Certificate certificate, Stream stream, int count = 0)
        {
            certificate.LoadFromStream(stream, count);
        }

        public int LoadFromStreamPEM(TElX509Certificate certificate, Stream stream, string passPhrase, int count = 0)
        {
            return certificate.LoadFromStreamPEM(stream, passPhrase, count);
        }

        public int LoadFromStreamPFX(TElX509Certificate certificate, Stream stream, string password, int count = 0)
        {
            return certificate.LoadFromStreamPFX(stream, password, count);
        }

        public int LoadFromStreamSPC(TElX509Certificate certificate, Stream stream, int count = 0)
        {
            return certificate.LoadFromStreamSPC(stream, count);
        }
    }
}
