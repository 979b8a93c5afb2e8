// Stand-in for the secure FTP component's supporting types (licence, certificates, storages,
// socket and SSL settings) that the FTPS package names. The commercial component is not served
// by any registry; these are written from the package's own calls. Members that only the
// pass-through wrapper ElSimpleFTPSClient names are plain values so that it compiles.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace SBUtils
{
    public delegate void TNotifyEvent(object Sender);

    public delegate void TSBProgressEvent(object Sender, long Total, long Current, ref bool Cancel);

    public static class __Global
    {
        /// <summary>No key is accepted: this stand-in has none to check against.</summary>
        public static void SetLicenseKey(string Key)
        {
            LicenseKey = Key;
        }

        internal static string LicenseKey { get; private set; }

        /// <summary>Only a test's own call marks the component licensed.</summary>
        internal static bool Licensed { get; set; }
    }
}

namespace SBTypes
{
    public enum TSBFileTransferMode { ftmOverwrite, ftmSkip, ftmAppendToEnd, ftmResume, ftmOverwriteIfDiffSize, ftmOverwriteIfNewer }
    public enum TSBFileCopyMode { fcmCopy, fcmCopyAndDeleteImmediately, fcmCopyAndDeleteOnCompletion }
    public enum TSBCaseConversion { ccNone, ccLowercase, ccUppercase }
    public enum TSBParamQuoteMode { pqmNone, pqmWithSpace, pqmAll }
    public enum TSBOperationErrorHandling { oehTryAllItems, oehStopOnFailure, oehIgnoreErrors }
}

namespace SBStringList
{
    public class TElStringList : List<string>
    {
    }
}

namespace SBSocket
{
    public delegate void TSBDNSResolveEvent(object Sender, string HostName, string Address);
    public class TElSocket { }
    public class TElSocketSettings { }
    public class TElClientSocketBinding { }
    public class TElDNSSettings { }
}

namespace SBSSLCommon
{
    public enum TSBSSLMode { smExplicit, smImplicit }
    public enum TSBRenegotiationAttackPreventionMode { rapmCompatible, rapmStrict, rapmAuto }
    public delegate void TSBErrorEvent(object Sender, int ErrorCode, bool Fatal, bool Remote);
    public delegate void TSBExtensionsReceivedEvent(object Sender);
    public delegate void TSBExtensionsPreparedEvent(object Sender);
    public class TElCustomSSLExtensions { }
    public class TElClientSSLExtensions : TElCustomSSLExtensions { }
}

namespace SBSSLClient
{
    public delegate void TSBClientKeyNeededEvent(object Sender);
    public delegate void TSBCertificateStatusEvent(object Sender);
    public delegate void TSBCertificateNeededExEvent(object Sender);
}

namespace SBSSLTypes
{
    /// <summary>Bits of the client's Versions.</summary>
    public static class SSLVersions
    {
        public const short sbSSL2 = 1;
        public const short sbSSL3 = 2;
        public const short sbTLS1 = 4;
        public const short sbTLS11 = 8;
        public const short sbTLS12 = 16;
    }
}

namespace SBSSLConstants
{
    /// <summary>Codes raised through OnSSLError.</summary>
    public static class SSLErrors
    {
        public const int ERROR_SSL_HANDSHAKE_FAILED = 1;
        public const int ERROR_SSL_CERTIFICATE_REJECTED = 2;
        public const int ERROR_SSL_CONNECTION_CLOSED = 3;
    }
}

namespace SBDNSSECTypes
{
    public delegate void TSBDNSKeyNeededEvent(object Sender);
    public delegate void TSBDNSKeyValidateEvent(object Sender);
}

namespace SBPortKnock
{
    public class TElPortKnock { }
}

namespace SBCustomFSAdapter
{
    public class TElCustomFileSystemAdapter { }
}

namespace SBX509
{
    public enum TSBCertificateValidity { cvOk, cvSelfSigned, cvInvalid, cvStorageError, cvChainUnvalidated }

    public delegate void TSBCertificateValidateEvent(object Sender, TElX509Certificate X509Certificate, ref TSBCertificateValidity Validity, ref int Reason);

    /// <summary>The parts of a certificate name that the package reads.</summary>
    public class TElNameInfo
    {
        private readonly X500DistinguishedName _name;

        internal TElNameInfo(X500DistinguishedName name)
        {
            _name = name;
        }

        private string Part(string key)
        {
            foreach (var part in _name.Decode(X500DistinguishedNameFlags.UseNewLines).Split('\n'))
            {
                var at = part.IndexOf('=');
                if (at > 0 && part.Substring(0, at).Trim() == key)
                    return part.Substring(at + 1).Trim();
            }
            return string.Empty;
        }

        public string CommonName => Part("CN");
        public string Country => Part("C");
        public string Organization => Part("O");
        public string Locality => Part("L");
    }

    public class TElX509Certificate : IDisposable
    {
        public TElX509Certificate()
        {
        }

        public TElX509Certificate(X509Certificate2 certificate)
        {
            Certificate = certificate;
        }

        public X509Certificate2 Certificate { get; private set; }

        public TElNameInfo IssuerName => new TElNameInfo(Certificate.IssuerName);

        public TElNameInfo SubjectName => new TElNameInfo(Certificate.SubjectName);

        public bool SelfSigned => Certificate.SubjectName.RawData.SequenceEqual(Certificate.IssuerName.RawData);

        private static byte[] Read(Stream stream, int count)
        {
            var memory = new MemoryStream();
            if (count > 0)
            {
                var buffer = new byte[count];
                memory.Write(buffer, 0, stream.Read(buffer, 0, count));
            }
            else
            {
                stream.CopyTo(memory);
            }
            return memory.ToArray();
        }

        /// <summary>Loads a DER certificate; throws when the data is none.</summary>
        public void LoadFromStream(Stream stream, int count = 0)
        {
            Certificate = new X509Certificate2(Read(stream, count));
        }

        /// <summary>Loads the first certificate of PEM text; returns 0, or a non-zero code on failure.</summary>
        public int LoadFromStreamPEM(Stream stream, string passPhrase, int count = 0)
        {
            var text = Encoding.ASCII.GetString(Read(stream, count));
            const string begin = "-----BEGIN CERTIFICATE-----", end = "-----END CERTIFICATE-----";
            var start = text.IndexOf(begin, StringComparison.Ordinal);
            var stop = text.IndexOf(end, StringComparison.Ordinal);
            if (start < 0 || stop < start)
                return 1;
            try
            {
                Certificate = new X509Certificate2(Convert.FromBase64String(text.Substring(start + begin.Length, stop - start - begin.Length)));
                return 0;
            }
            catch (Exception)
            {
                return 2;
            }
        }

        /// <summary>Loads a PKCS#12 (PFX) file; returns 0, or a non-zero code on failure.</summary>
        public int LoadFromStreamPFX(Stream stream, string password, int count = 0)
        {
            try
            {
                Certificate = new X509Certificate2(Read(stream, count), password);
                return 0;
            }
            catch (Exception)
            {
                return 3;
            }
        }

        /// <summary>Loads the first certificate of a PKCS#7 (SPC) file; returns 0, or a non-zero code.</summary>
        public int LoadFromStreamSPC(Stream stream, int count = 0)
        {
            try
            {
                var collection = new X509Certificate2Collection();
                collection.Import(Read(stream, count));
                if (collection.Count == 0)
                    return 4;
                Certificate = collection[0];
                return 0;
            }
            catch (Exception)
            {
                return 4;
            }
        }

        public void Dispose()
        {
            Certificate?.Dispose();
        }
    }
}

namespace SBCustomCertStorage
{
    using SBX509;

    public class TElCustomCertStorage : IDisposable
    {
        public object CRL { get; set; }

        public virtual void Dispose()
        {
        }
    }

    /// <summary>Certificates accepted in this session.</summary>
    public class TElMemoryCertStorage : TElCustomCertStorage
    {
        private readonly List<X509Certificate2> _certificates = new List<X509Certificate2>();

        public int Count => _certificates.Count;

        /// <summary>
        /// CopyPrivateKey is ignored: the stored entry is the same X509Certificate2 object, with
        /// whatever key it already carries, whereas the component copies the private key only when
        /// asked.
        /// </summary>
        public void Add(TElX509Certificate certificate, bool CopyPrivateKey)
        {
            _certificates.Add(certificate.Certificate);
        }

        public void Clear()
        {
            _certificates.Clear();
        }

        /// <summary>A certificate held here is valid while it is in date; any other is invalid.</summary>
        public TSBCertificateValidity Validate(TElX509Certificate certificate, ref int Reason, DateTime ValidityMoment)
        {
            if (!_certificates.Any(c => c.Thumbprint == certificate.Certificate.Thumbprint))
            {
                Reason = (int)X509ChainStatusFlags.PartialChain;
                return TSBCertificateValidity.cvInvalid;
            }
            if (ValidityMoment < certificate.Certificate.NotBefore || ValidityMoment > certificate.Certificate.NotAfter)
            {
                Reason = (int)X509ChainStatusFlags.NotTimeValid;
                return TSBCertificateValidity.cvInvalid;
            }
            return TSBCertificateValidity.cvOk;
        }
    }
}

namespace SBWinCertStorage
{
    public enum TSBStorageAccessType { atCurrentService, atCurrentUser, atCurrentUserGroupPolicy, atLocalMachine, atLocalMachineEnterprise, atLocalMachineGroupPolicy, atServices, atUsers }
    public enum TSBStorageProviderType { ptDefault, ptBaseDSS, ptBaseRSA }
    public enum TSBStorageType { stSystem, stRegistry, stLDAP, stMemory, stFile }

    /// <summary>The system's trusted certificates: validation builds a chain against them.</summary>
    public class TElWinCertStorage : SBCustomCertStorage.TElCustomCertStorage
    {
        public TSBStorageAccessType AccessType { get; set; }
        public TSBStorageProviderType Provider { get; set; }
        public TSBStorageType StorageType { get; set; }
    }
}
