/*
 * Wraps an SBSimpleFTPS client so a project can connect with configured TLS, proxy and timeout
 * settings, run single file and directory commands, and mirror a folder tree in either direction.
 * The client is built lazily by the FTPSClient getter, and its callbacks are relayed to this
 * class's own events. Reset closes, unhooks and disposes the client, and the next access builds a
 * new one. Connect must run before the commands: it copies the public properties onto the client,
 * validates the server certificate against a Windows store and a per-connection memory store, then
 * opens and logs in. Mirror reads one side into a tree, marks differences through a visitor, sums
 * the changed file sizes for progress, then runs a second visitor that performs the transfers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SBSimpleFTPS;
using System.Collections;
using System.IO;
using System.Diagnostics;
using RentaRel.FTPS.Events;
using RentaRel.CustomActionApi.Interop;
using RentaRel.Collections.Tree;
using RentaRel.FTPS.Actions;
using RentaRel.FTPS.Utilities;
using RentaRel.FTPS.Logging;
using RentaRel.FTPS.Extensions;
using RentaRel.CustomActionApi;
using System.IO.Abstractions;
using SBCustomCertStorage;
using SBWinCertStorage;
using SBX509;
using SBSSLCommon;
using SBTypes;

namespace RentaRel.FTPS
{
    /// <summary>
    /// Dispose closes any live client and disposes the two certificate storages this object creates
    /// in its constructor.
    /// </summary>
    public sealed class FTPSObject : IProjectObject, IDisposable
    {
        /// <summary>
        /// Values written to the client's TransferType; Connect picks one of the two from
        /// BinaryTransfer.
        /// </summary>
        private const short TransferTypeText = 0;
        private const short TransferTypeBinary = 1;

        /// <summary>
        /// Each version is a distinct bit (1, 2, 4, 8, 16), so Connect can add the allowed ones
        /// into one mask. Each is added at most once, so the sum equals a bitwise OR.
        /// </summary>
        private const short VersionSsl2 = 1;
        private const short VersionSsl3 = 2;
        private const short VersionTls1 = 4;
        private const short VersionTls11 = 8;
        private const short VersionTls12 = 16;

        /// <summary>
        /// Connect's AuthMode switch maps each FtpsAuthenticationMode case to the constant of the
        /// same name, so these numbers need not follow the enum's order.
        /// </summary>
        private const short AuthCmdAuto = 0;
        private const short AuthCmdTls = 1;
        private const short AuthCmdSsl = 2;
        private const short AuthCmdTlsP = 3;
        private const short AuthCmdTlsC = 4;

        /// <summary>
        /// Compared against TElFTPFileInfo.FileType. The remote tree keeps files and, when
        /// recursing, directories, and it skips links and special entries. CalculateServerSkew
        /// matches only entries of the file type.
        /// </summary>
        private const int FileTypeDirectory = 1;
        private const int FileTypeFile = 2;
        private const int FileTypeLink = 3;
        private const int FileTypeSpecial = 4;

        /// <summary>
        /// Null until first access through FTPSClient and again after Reset. Most members reach it
        /// through the property so a client is created on demand. The validation callback uses the
        /// field directly, and it only runs while a client exists to raise it.
        /// </summary>
        private IElSimpleFTPSClient _ftpsClient;
        /// <summary>
        /// Local file system used for uploads, temp files and the local mirror tree; the name-only
        /// constructor passes a real FileSystem.
        /// </summary>
        private readonly IFileSystem _fileSystem;

        /// <summary>
        /// Holds certificates accepted during the current connection. Connect clears it before
        /// Open, and FTPSClientOnValidateCert consults it when the client's own check fails and
        /// adds each certificate it accepts.
        /// </summary>
        private readonly TElMemoryCertStorage _memoryCertStorage;
        /// <summary>
        /// Given to each default client as its CertStorage; configured for the system store with
        /// services access and no CRL.
        /// </summary>
        private readonly TElWinCertStorage _winCertStorage;
        /// <summary>
        /// Set once the certificate details have been sent, so later validation callbacks in the
        /// same connection only return a verdict; Connect clears it.
        /// </summary>
        private bool _certificateValidationLogged;

        /// <summary>
        /// Builds a default client tied to the Windows storage and hooks the relays on first use.
        /// After Reset nulls the field, the next access builds a new default client even when the
        /// constructor was given one.
        /// </summary>
        private IElSimpleFTPSClient FTPSClient
        {
            get
            {
                if (_ftpsClient != null)
                    return _ftpsClient;

                _ftpsClient = new ElSimpleFTPSClient
                {
                    CertStorage = _winCertStorage,
                };

                // Must follow the assignment above, because HookConnectionEvents subscribes on the
                // field.
                HookConnectionEvents();

                return _ftpsClient;
            }
        }

        /// <summary>
        /// Subscribes the relay handlers on the current field value; Reset runs the matching unhook
        /// on the same client before disposing it.
        /// </summary>
        private void HookConnectionEvents()
        {
            _ftpsClient.OnControlReceiveAsString += FTPSClient_OnControlReceived;
            _ftpsClient.OnControlSendAsString += FTPSClient_OnControlSent;
            _ftpsClient.OnProgress += FTPSClient_OnProgress;
            _ftpsClient.OnFileOperation += FTPSClient_OnFileOperation;
            _ftpsClient.OnFileOperationResult += FTPSClient_OnFileOperationResult;
            _ftpsClient.OnSSLError += FTPSClient_OnSSLError;

            _ftpsClient.OnCertificateValidate += FTPSClient_OnCertificateValidate;
        }

        /// <summary>
        /// Removes exactly the handlers HookConnectionEvents added.
        /// </summary>
        private void UnHookConnectionEvents()
        {
            _ftpsClient.OnControlReceiveAsString -= FTPSClient_OnControlReceived;
            _ftpsClient.OnControlSendAsString -= FTPSClient_OnControlSent;
            _ftpsClient.OnProgress -= FTPSClient_OnProgress;
            _ftpsClient.OnFileOperation -= FTPSClient_OnFileOperation;
            _ftpsClient.OnFileOperationResult -= FTPSClient_OnFileOperationResult;
            _ftpsClient.OnSSLError -= FTPSClient_OnSSLError;

            _ftpsClient.OnCertificateValidate -= FTPSClient_OnCertificateValidate;
        }

        /// <summary>
        /// Runs ListDirectory and copies each entry field by field into the older TSBFTPFileInfo
        /// shape, with Name becoming FileName; entry order is kept.
        /// </summary>
        public List<TSBFTPFileInfo> GetDirectoryListing_SBFTP(string path, string mask)
        {
            return ListDirectory(path, mask).Select(item =>
                new TSBFTPFileInfo
                {
                    EntryFormat = item.EntryFormat,
                    FileDate = item.FileDate,
                    FileName = item.Name,
                    FileSize = item.Size,
                    FileType = item.FileType,
                    RawData = item.RawData
                }).ToList();
        }

        /// <summary>
        /// Collects the text lines the client raises during GetFileList through a handler that is
        /// bound to this call's own list.
        /// </summary>
        public List<string> GetFileList(string path)
        {
            var text = new List<string>();
            TSBFTPSTextDataAsStringEvent addLine = (sender, line) => text.Add(line);
            // Subscribed before the request so no line raised during it is missed.
            FTPSClient.OnTextDataLineAsString += addLine;

            try
            {
                FTPSClient.GetFileList(path);
            }
            finally
            {
                // Removed in finally, so even a failed request leaves no handler behind, and a
                // later listing on the same client doesn't add lines to this list.
                FTPSClient.OnTextDataLineAsString -= addLine;
            }

            return text;
        }

        /// <summary>
        /// These read the current client's flags; if no client exists yet, the getter builds one
        /// first.
        /// </summary>
        public bool SupportsCRC => FTPSClient.ExtXCRCSupported;

        public bool SupportsMD5 => FTPSClient.ExtXMD5Supported;

        public bool SupportsSHA1 => FTPSClient.ExtXSHA1Supported;

        #region Public Properties

        /// <summary>
        /// Connection settings reach the client only inside Connect, so changes made after
        /// connecting take effect at the next Connect.
        /// </summary>
        public string Server { get; set; }

        public int Port { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public bool PassiveMode { get; set; }
        public bool BinaryTransfer { get; set; }
        public bool EncryptData { get; set; }
        /// <summary>
        /// The three timeouts are in seconds. Connect multiplies them by 1000, so a value of 60 is
        /// written to the client as 60000.
        /// </summary>
        public int TransferTimeout { get; set; }
        public int SocketTimeout { get; set; }
        public int ListenTimeout { get; set; }
        public bool UseCompression { get; set; }
        /// <summary>
        /// Used only when UseCompression is set and the server reports Mode Z support after login.
        /// </summary>
        public byte CompressionLevel { get; set; }
        /// <summary>
        /// Connect throws before opening unless at least one of the five Allow flags is true; all
        /// five default to false.
        /// </summary>
        public bool AllowSsl2 { get; set; }
        public bool AllowSsl3 { get; set; }
        public bool AllowTls1 { get; set; }
        public bool AllowTls11 { get; set; }
        public bool AllowTls12 { get; set; }
        public bool UseSSL { get; set; }
        public bool UseSSLSessionResumption { get; set; }
        public string CertificateFile { get; set; }
        public string CertificatePassword { get; set; }
        /// <summary>
        /// Matched against FtpsAuthenticationMode values; any other number makes Connect throw
        /// before opening.
        /// </summary>
        public int AuthMode { get; set; }
        /// <summary>
        /// A self-signed verdict, from either the Windows or the memory check, is accepted only
        /// when this is true.
        /// </summary>
        public bool AllowSelfSignedCerts { get; set; }
        public bool ImplicitSsl { get; set; }
        /// <summary>
        /// Proxy values are copied only when UseProxy is true; ProxyType is cast to short for the
        /// client.
        /// </summary>
        public bool UseProxy { get; set; }
        public string ProxyHost { get; set; }
        public int ProxyPort { get; set; }
        public string ProxyUser { get; set; }
        public string ProxyPassword { get; set; }
        public FtpsProxyType ProxyType { get; set; }

        public string Category => "FTPS";

        public string Name { get; set; }

        /// <summary>
        /// Must be set before Mirror or CreateFTPDifferencesTree, which read Logger.LoggingOptions
        /// directly.
        /// </summary>
        public IFTPSLogging Logger { get; set; }

        #endregion

        /// <summary>
        /// Relayed from the client's control channel text; the sender passed on is the client, not
        /// this object.
        /// </summary>
        public event EventHandler<ControlReceiveEventArgs> ControlReceived;

        public event EventHandler<ControlSendEventArgs> ControlSent;

        public event EventHandler<MessageSentEventArgs> MessageSent;

        /// <summary>
        /// ProgressChanged relays the client's per-transfer progress. ProgressStart and ProgressEnd
        /// are raised only by Mirror, carry the whole mirror's byte total and have this object as
        /// sender.
        /// </summary>
        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        public event EventHandler<ProgressChangedEventArgs> ProgressStart;

        public event EventHandler<ProgressChangedEventArgs> ProgressEnd;

        public event EventHandler<SslErrorEventArgs> SslError;

        /// <summary>
        /// Carries the status text produced through SendMessage while connecting and mirroring.
        /// </summary>
        public event EventHandler<ConnectionMessageEventArgs> ConnectionMessage;

        /// <summary>
        /// Subscribers may set Skip and Cancel; both are written back to the client's ref
        /// arguments.
        /// </summary>
        public event EventHandler<FileOperationArgs> FileOperation;

        public event EventHandler<FileOperationResultArgs> FileOperationResult;

        /// <summary>
        /// A null eldosClient makes the FTPSClient getter build a default client, which hooks its
        /// events itself; a given client is hooked here.
        /// </summary>
        public FTPSObject(IElSimpleFTPSClient eldosClient, IFileSystem fileSystem, string name)
        {
            _fileSystem = fileSystem;

            Name = name;

            // Starts empty with no CRL attached and fills as certificates are accepted during a
            // connection.
            _memoryCertStorage = new TElMemoryCertStorage
            {
                CRL = null
            };    

            // System store with the default provider and services access. Default clients receive
            // it through the FTPSClient getter.
            _winCertStorage = new TElWinCertStorage
                {
                    CRL = null,
                    AccessType = TSBStorageAccessType.atServices,
                    Provider = TSBStorageProviderType.ptDefault,
                    StorageType = TSBStorageType.stSystem
                };

            // Built after the storages, so a default client gets the Windows certificate storage.
            _ftpsClient = eldosClient ?? FTPSClient;
            if (eldosClient != null) HookConnectionEvents();

            // Defaults in seconds. UseSSL starts true, but no version flag is set, so callers must
            // allow one before Connect.
            ListenTimeout = 60;
            SocketTimeout = 60;
            TransferTimeout = 20;
            UseSSL = true;

            // Sets the library licence key before any connection is attempted.
            InitialiseFtps();
        }

        public FTPSObject(string name)
            : this(null, new FileSystem(), name)
        {
            
        }

        private void InitialiseFtps()
        {
            // A global call, so the key applies to the whole process and not only to this object's
            // client.
            SBUtils.__Global.SetLicenseKey("YOUR_SECUREBLACKBOX_LICENSE_KEY");
        }

        // Public dispose method.
        public void Dispose()
        {
            // Reset runs first, so the client is closed and unhooked before the storage it was
            // given is disposed.
            Reset();
            _memoryCertStorage?.Dispose();
            _winCertStorage?.Dispose();
        }

        // Public method for reset.
        public void Reset()
        {
            // Nothing to do when no client has been built or Reset already ran, so calling Reset
            // twice is harmless.
            if (_ftpsClient == null)
                return;

            // Close is inside try so the client is still unhooked, disposed and dropped if Close
            // throws.
            try
            {
                _ftpsClient.Close(true);
            }
            finally
            {
                UnHookConnectionEvents();
                _ftpsClient.Dispose();
                _ftpsClient = null;
            }
        }

        /// <summary>
        /// With no subscribers, the client's skip and cancel stay as passed. Otherwise the
        /// subscriber's values replace them in either direction.
        /// </summary>
        private void FTPSClient_OnFileOperation(object sender, TSBFtpFileOperation operation, string remotePath, string localPath, ref bool skip, ref bool cancel)
        {
            if (FileOperation == null)
                return;

            var e = new FileOperationArgs(operation, remotePath, localPath, skip, cancel);
            FileOperation(sender, e);
            skip = e.Skip;
            cancel = e.Cancel;
        }

        /// <summary>
        /// Passes on the client's error code and comment; only Cancel is written back.
        /// </summary>
        private void FTPSClient_OnFileOperationResult(object sender, TSBFtpFileOperation operation, string remotePath, string localPath, int errorCode, string comment, ref bool cancel)
        {
            if (FileOperationResult == null)
                return;

            var e = new FileOperationResultArgs(operation, remotePath, localPath, errorCode, comment, cancel);

            FileOperationResult(sender, e);
            cancel = e.Cancel;
        }

        void FTPSClient_OnControlReceived(object sender, string command)
        {
            if (ControlReceived == null)
                return;

            var e = new ControlReceiveEventArgs(command);
            ControlReceived(sender, e);
        }

        void FTPSClient_OnControlSent(object sender, string command)
        {
            if (ControlSent == null)
                return;

            var e = new ControlSendEventArgs(command);
            ControlSent(sender, e);
        }

        /// <summary>
        /// Cancel is only ever turned on here. If the client already passed true, a subscriber
        /// cannot clear it.
        /// </summary>
        private void FTPSClient_OnProgress(object sender, long total, long current, ref bool cancel)
        {
            if (ProgressChanged == null)
                return;

            var e = new ProgressChangedEventArgs(total, current);
            ProgressChanged(sender, e);
            if (!cancel)
                cancel = e.Cancel;
        }

        /// <summary>
        /// Raised by Mirror before any transfer, with current at 0; for example, a total of 350
        /// gives (350, 0).
        /// </summary>
        private void DoOnProgressStart(long total)
        {
            if (ProgressStart == null)
                return;

            var e = new ProgressChangedEventArgs(total, 0);
            ProgressStart(this, e);
        }

        /// <summary>
        /// Raised after the transfer phase, with current equal to total; for example (350, 350).
        /// </summary>
        private void DoOnProgressEnd(long total)
        {
            if (ProgressEnd == null)
                return;

            var e = new ProgressChangedEventArgs(total, total);
            ProgressEnd(this, e);
        }

        /// <summary>
        /// The error code and the fatal and remote flags pass through unchanged.
        /// </summary>
        private void FTPSClient_OnSSLError(object sender, int errorCode, bool fatal, bool remote)
        {
            if (SslError == null)
                return;
            var e = new SslErrorEventArgs(errorCode, fatal, remote);
            SslError(sender, e);
        }

        /// <summary>
        /// Replaces the client's verdict with FTPSClientOnValidateCert's result; the Reason ref is
        /// left as the client set it.
        /// </summary>
        private void FTPSClient_OnCertificateValidate(object Sender, TElX509Certificate X509Certificate, ref TSBCertificateValidity Validity, ref int Reason)
        {
            Validity = FTPSClientOnValidateCert(Sender, X509Certificate);
        }

        #region Connection

        /// <summary>
        /// Returns only cvOk or cvInvalid. It starts from the client's own check. If that is
        /// neither Ok nor SelfSigned, the certificate is checked again against the memory storage.
        /// A SelfSigned result from either check passes only when AllowSelfSignedCerts is set.
        /// Every accepted certificate is added to the memory storage.
        /// </summary>
        private TSBCertificateValidity FTPSClientOnValidateCert(object sender, TElX509Certificate certificate)
        {
            var ignoreErrors = false;

            var validity = TSBCertificateValidity.cvInvalid;
            var reason = 0;
            // InternalValidate fills validity and reason from the client's own check. If the
            // memory storage is consulted, its reason replaces this one.
            _ftpsClient.InternalValidate(ref validity, ref reason);

            var ignoreReason = string.Empty;

            if (validity != TSBCertificateValidity.cvOk && validity != TSBCertificateValidity.cvSelfSigned)
            {
                //not trusted root cert, try the memory repo.
                validity = _memoryCertStorage.Validate(certificate, ref reason, DateTime.Now);

                if (validity != TSBCertificateValidity.cvOk && validity != TSBCertificateValidity.cvSelfSigned)
                {
                    ignoreErrors = false;
                }
                else
                {
                    if (!AllowSelfSignedCerts && validity == TSBCertificateValidity.cvSelfSigned)
                    {
                        ignoreReason = "Certificate is invalid. Self-Signed certificates are not allowed";
                    }
                    else
                    {
                        ignoreErrors = true;
                    }
                }
            }
            else
            {
                if (!AllowSelfSignedCerts && validity == TSBCertificateValidity.cvSelfSigned)
                {
                    ignoreReason = "Certificate is invalid. Self-Signed certificates are not allowed";
                }
                else
                {
                    ignoreErrors = true;
                }
            }

            // The outcome settles here. An accepted certificate gets the valid message, and a
            // rejection without the self-signed message gets text built from the numeric reason.
            if (ignoreErrors)
            {
                ignoreReason = "Certificate is valid";
                // Added so that later checks in the same connection can match it in the memory
                // storage; Connect clears the storage before the next Open.
                _memoryCertStorage.Add(certificate, true);
            }
            else
            {
                if (string.IsNullOrEmpty(ignoreReason))
                {
                    ignoreReason = "Certificate is invalid. " + FTPSErrorCodeHelper.GetCertificateInvalidReason(reason);
                }
            }

            // After the first callback of a connection, the details are not sent again, but the
            // verdict is still computed each time.
            if (_certificateValidationLogged)
            {
                return ignoreErrors ? TSBCertificateValidity.cvOk : TSBCertificateValidity.cvInvalid;
            }

            SendMessage("Validating certificate....");
            SendMessage("Certificate received");

            // Issuer and subject lines show only the CN, C, O and L fields; a null field shows as
            // empty text after its label.
            var subLine = "Issuer: CN=" + certificate.IssuerName.CommonName + ", C=" + certificate.IssuerName.Country +
                ", O=" + certificate.IssuerName.Organization + ", L=" + certificate.IssuerName.Locality;

            SendMessage(subLine);

            subLine = "Subject: CN=" + certificate.SubjectName.CommonName + ", C=" + certificate.SubjectName.Country +
                ", O=" + certificate.SubjectName.Organization + ", L=" + certificate.SubjectName.Locality;

            SendMessage(subLine);

            SendMessage(ignoreReason);

            _certificateValidationLogged = true;

            return ignoreErrors ? TSBCertificateValidity.cvOk : TSBCertificateValidity.cvInvalid;
        }

        /// <summary>
        /// Returns false, changing nothing, when the client is already active. It returns true once
        /// logged in, whether or not compression could be enabled. It throws before any network
        /// call if no version is allowed, the certificate load fails or AuthMode is unknown.
        /// </summary>
        public bool Connect()
        {
            SendMessage("Connecting to FTPS Server...");

            if (FTPSClient.Active)
            {
                SendMessage("Already connected.");
                return false;
            }

            // Cleared for each connection so the first certificate check of this connection sends
            // its details.
            _certificateValidationLogged = false;

            FTPSClient.Address = Server;
            FTPSClient.Port = Port;
            FTPSClient.Username = Username;
            FTPSClient.Password = Password;
            FTPSClient.PassiveMode = PassiveMode;
            FTPSClient.UseSSL = UseSSL;
            FTPSClient.EncryptDataChannel = EncryptData;
            FTPSClient.UseSSLSessionResumption = UseSSLSessionResumption;

            SendMessage("Server: " + Server);
            SendMessage("Port: " + Port);
            SendMessage("User: " + Username);
            SendMessage("Passive Mode: " + PassiveMode);
            SendMessage("Encrypted Data Channel: " + EncryptData);

            FTPSClient.ListenTimeout = ListenTimeout * 1000;
            FTPSClient.SocketTimeout = SocketTimeout * 1000;
            FTPSClient.TransferTimeout = TransferTimeout * 1000;
            FTPSClient.TransferType = BinaryTransfer ? TransferTypeBinary : TransferTypeText;
            SendMessage("Transfer Mode: " + (BinaryTransfer ? "Binary" : "ASCII"));

            var versionTextBuilder = new StringBuilder();
            // Cleared first so versions from an earlier Connect on the same client don't linger.
            // For example, Tls11 plus Tls12 give 8 + 16 = 24 and the text "TLS1.1, TLS1.2".
            FTPSClient.Versions = 0;
            if (AllowSsl2)
            {
                FTPSClient.Versions += VersionSsl2;
                versionTextBuilder.Append("SSL2");
            }

            if (AllowSsl3)
            {
                FTPSClient.Versions += VersionSsl3;
                // A comma separator is added only once a name is already in the builder.
                versionTextBuilder.Append(versionTextBuilder.Length > 0 ? ", SSL3" : "SSL3");
            }

            if (AllowTls1)
            {
                FTPSClient.Versions += VersionTls1;
                versionTextBuilder.Append(versionTextBuilder.Length > 0 ? ", TLS1" : "TLS1");
            }

            if (AllowTls11)
            {
                FTPSClient.Versions += VersionTls11;
                versionTextBuilder.Append(versionTextBuilder.Length > 0 ? ", TLS1.1" : "TLS1.1");
            }

            if (AllowTls12)
            {
                FTPSClient.Versions += VersionTls12;
                versionTextBuilder.Append(versionTextBuilder.Length > 0 ? ", TLS1.2" : "TLS1.2");
            }

            if (FTPSClient.Versions == 0)
            {
                throw new FtpsOperationException("No SSL/TLS versions have been allowed.");
            }

            SendMessage("Allowed SSL/TLS versions: " + versionTextBuilder);

            // The handler throws on a failed load, and that exception leaves Connect through
            // LoadCertificate after the handler is removed and the helper disposed.
            if (!string.IsNullOrEmpty(CertificateFile))
            {
                using (var certificateHelper = new FTPSCertificateHelper(CertificateFile, CertificatePassword))
                {
                    try
                    {
                        certificateHelper.CertificateLoaded += CertificateHelper_CertificateLoaded;
                        SendMessage("Loading certificate...");
                        certificateHelper.LoadCertificate();
                    }
                    finally
                    {
                        certificateHelper.CertificateLoaded -= CertificateHelper_CertificateLoaded;
                    }
                }
            }

            switch (AuthMode)
            {
                case (int)FtpsAuthenticationMode.Auto://AUTO
                    FTPSClient.AuthCmd = AuthCmdAuto;
                    SendMessage("Authorisation Command: " + "Auto");
                    break;
                case (int)FtpsAuthenticationMode.Tls://TLS
                    FTPSClient.AuthCmd = AuthCmdTls;
                    SendMessage("Authorisation Command: " + "TLS");
                    break;
                case (int)FtpsAuthenticationMode.Ssl://SSL
                    FTPSClient.AuthCmd = AuthCmdSsl;
                    SendMessage("Authorisation Command: " + "SSL");
                    break;
                case (int)FtpsAuthenticationMode.TlsC://TLS-C
                    FTPSClient.AuthCmd = AuthCmdTlsC;                    
                    SendMessage("Authorisation Command: " + "TLS-C (clear data channel)");
                    break;
                case (int)FtpsAuthenticationMode.TlsP://TLS-P
                    FTPSClient.AuthCmd = AuthCmdTlsP;
                    SendMessage("Authorisation Command: " + "TLS-P (protected data channel)");
                    break;
                default:
                    throw new FtpsOperationException("Invalid authentication mode specified.");
            }

            // ImplicitSsl alone picks the SSL mode; the AuthCmd set above is written in either
            // mode.
            FTPSClient.SSLMode = ImplicitSsl ? TSBSSLMode.smImplicit : TSBSSLMode.smExplicit;
            SendMessage("SSL Mode: " + (ImplicitSsl ? "Implicit" : "Explicit"));

            if (UseProxy)
            {
                FTPSClient.ProxySettings.Host = ProxyHost;
                FTPSClient.ProxySettings.Port = ProxyPort;
                FTPSClient.ProxySettings.Username = ProxyUser;
                FTPSClient.ProxySettings.Password = ProxyPassword;
                FTPSClient.ProxySettings.ProxyType = (short)ProxyType;

                SendMessage("Using proxy...");
                SendMessage("Proxy Host: " + ProxyHost);
                SendMessage("Proxy Port: " + ProxyPort);
                SendMessage("Proxy User: " + ProxyUser);
                SendMessage("Proxy Type: " + ProxyType);
            }

            // Emptied before Open, so certificates accepted on an earlier connection are not
            // trusted for this one.
            _memoryCertStorage.Clear();

            SendMessage("Opening connection...");
            // A failed Open or Login closes the client and rethrows. The client object and its
            // hooks stay, so a later Connect reuses them.
            try
            {
                FTPSClient.Open();
            }
            catch
            {
                FTPSClient.Close(true);
                throw;
            }

            SendMessage("Performing user authorisation...");
            try
            {
                FTPSClient.Login();
            }
            catch
            {
                FTPSClient.Close(true);
                throw;
            }

            // Without UseCompression, Connect ends here after a successful login.
            if (!UseCompression)
                return true;

            SendMessage("Enabling compression...");

            // Read after Login. A server without Mode Z only gets a warning, and Connect still
            // returns true.
            if (FTPSClient.ModeZSupported)
            {
                FTPSClient.ModeZ = true;
                FTPSClient.ModeZLevel = CompressionLevel;
                SendMessage("Compression: Mode Z - Level " + CompressionLevel);
            }
            else
            {
                SendMessage("This FTPS Server does not support compression", MessageType.warning);
            }
            return true;
        }

        //Close the connection and cleanup
        public void Disconnect()
        {
            // Same as Reset: the client is disposed, not just closed, so the next call on this
            // object works with a new, unconnected client.
            Reset();
        }
        #endregion Connection

        #region Directory Operations
        //Change to a directory
        public void ChangeDirectory(string directory)
        {
            // Input checks in these commands throw FtpsOperationException before anything is sent
            // to the server.
            if (string.IsNullOrEmpty(directory))
            {
                throw new FtpsOperationException("Directory value cannot be empty.");
            }

            try
            {
                FTPSClient.Cwd(directory);
            }
            catch (Exception e)
            {
                // Any failure, including the library's reply errors, is rethrown as a plain
                // Exception that names the directory and keeps the original as InnerException.
                throw new Exception("Unable to change to directory [" + directory + "]", e);
            }
        }

        //change to the directory above the current one
        public void ChangeUpDirectory()
        {
            FTPSClient.CDUp();
        }

        //Check to see if connected to FTP server
        public bool CheckIfConnected()
        {
            // Reads Active through the getter, so after Disconnect this builds a new client and
            // returns that client's Active value.
            return FTPSClient.Active;
        }

        //Create a specified directory
        public void CreateDirectory(string directory)
        {
            if (string.IsNullOrEmpty(directory))
            {
                throw new FtpsOperationException("Directory value cannot be empty.");
            }

            FTPSClient.MakeDir(directory);
        }

        //Create a directory path
        public void CreateCompletePath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new FtpsOperationException("Path value cannot be empty.");
            }

            FTPSClient.CreateCompletePath(path);
        }

        //Delete a file from the server
        public void DeleteFile(string filename)
        {
            if (string.IsNullOrEmpty(filename))
            {
                throw new FtpsOperationException("Filename value cannot be empty.");
            }

            FTPSClient.Delete(filename);
        }

        //Download an specified file from server
        public void DownloadFile(string filename, Stream destinationFile)
        {
            if (string.IsNullOrEmpty(filename))
            {
                throw new FtpsOperationException("Filename value cannot be empty.");
            }

            if (destinationFile == null)
            {
                throw new FtpsOperationException("Destination filestream is null.");
            }

            FTPSClient.Receive(filename, destinationFile);
        }

        //Retrieve the current directory on the FTP site
        public string GetCurrentDirectory()
        {
            return FTPSClient.GetCurrentDir();
        }

        //returns the directory listing for the specified path
        public List<TElFTPFileInfo> ListDirectory(string path, string mask)
        {
            // The library fills an untyped ArrayList; the three trailing flags are passed as fixed
            // values on every call.
            var list = new ArrayList();
            FTPSClient.ListDirectory(path, list, mask, false, true, true);

            var items = new List<TElFTPFileInfo>();

            // The `as` cast turns any entry of another type into a null item rather than throwing,
            // so the count matches what the library returned.
            items.AddRange(list.Cast<object>().Select(item => item as TElFTPFileInfo));

            return items;
        }

        //Return last received Reply String;
        public string GetLastReply()
        {
            return FTPSClient.LastReceivedReply;
        }

        //Get Checksum of local file
        //chekMethod is 0 for CRC; 1 for SHA1; 2 for MD5
        public string GetLocalChecksum(string filename, short checkMethod)
        {
            if (string.IsNullOrEmpty(filename))
            {
                throw new FtpsOperationException("Filename value cannot be empty");
            }

            // Accepts 0 to 2 only; for example, 3 throws. The mirror's tree builders pass 0.
            if (checkMethod < 0 || checkMethod > 2)
            {
                throw new FtpsOperationException(string.Format("Invalid checksum method '{0}'", checkMethod));
            }

            return FTPSClient.GetLocalChecksum(filename, checkMethod, -1, -1);
        }

        //Get Checksum of a remote file
        //chekMethod is 0 for CRC; 1 for SHA1; 2 for MD5
        public string GetRemoteChecksum(string filename, short checkMethod)
        {
            if (string.IsNullOrEmpty(filename))
            {
                throw new FtpsOperationException("Filename value cannot be empty.");
            }

            if (checkMethod < 0 || checkMethod > 2)
            {
                throw new FtpsOperationException(string.Format("Invalid checksum method '{0}'", checkMethod));
            }

            return FTPSClient.GetRemoteChecksum(filename, checkMethod, -1, -1);
        }

        //Remove a specified directory from the server
        public void RemoveDirectory(string directory, bool recursive)
        {
            if (string.IsNullOrEmpty(directory))
            {
                throw new FtpsOperationException("Directory value cannot be empty.");
            }

            // With recursive set, all entries matching "*" are removed first, so RemoveDir gets an
            // emptied directory; otherwise the directory is removed as it is.
            if (recursive == true)
            {
                FTPSClient.RemoveFiles(directory, "*", false, true);
            }

            FTPSClient.RemoveDir(directory);
        }

        //Rename a file
        public void RenameFile(string sourceFile, string destinationFile)
        {
            if (string.IsNullOrEmpty(sourceFile))
            {
                throw new FtpsOperationException("Source file value cannot be empty.");
            }

            if (string.IsNullOrEmpty(destinationFile))
            {
                throw new FtpsOperationException("Destination file value cannot be empty.");
            }

            FTPSClient.Rename(sourceFile, destinationFile);
        }

        //Send a command to the server
        public short SendCommand(string command, short[] acceptCodes)
        {
            if (string.IsNullOrEmpty(command))
            {
                throw new FtpsOperationException("Command value cannot be empty");
            }

            // An empty accept-code array is rejected before anything is sent.
            if (acceptCodes.Length == 0)
            {
                throw new FtpsOperationException("At least once accept code is required");
            }

            return FTPSClient.SendCmd(command, acceptCodes);
        }

        public void UploadFile(string localFilePath, string remoteFilePath)
        {
            if(string.IsNullOrEmpty(localFilePath))
                throw new FtpsOperationException("Filename cannot be empty.");

            // Checking first means a missing file throws with its path in the message. The stream
            // is opened read-only and closed when UploadStream returns or throws, and the transfer
            // mode is overwrite.
            if (_fileSystem.File.Exists(localFilePath))
            {
                using (Stream fileStream = _fileSystem.File.Open(localFilePath, FileMode.Open, FileAccess.Read))
                {
                    FTPSClient.UploadStream(fileStream, remoteFilePath, TSBFileTransferMode.ftmOverwrite, 0);
                }
            }
            else
            {
                throw new FtpsOperationException("File '" + localFilePath + "' cannot be uploaded because it does not exist.");
            }
        }

        /// <summary>
        /// Runs inside Connect; throwing here aborts the connection attempt with the load failure
        /// reason. On success it raises MessageSent for any subscriber.
        /// </summary>
        private void CertificateHelper_CertificateLoaded(object sender, CertificateLoadedEventArgs e)
        {
            // A null argument is ignored, so nothing is raised.
            if (e == null) 
                return;

            if (e.Success)
            {
                string message = $"{e.CertificateType} certificate '{e.CertificateFile}' successfully loaded";
                MessageSent?.Invoke(this, new MessageSentEventArgs(message));
            }
            else
            {
                throw new FtpsOperationException(
                    $"Failed to load certificate file '{e.CertificateFile}' of type '{e.CertificateType}'. {e.FailureReason}");
            }
        }

        /// <summary>
        /// Uses the message type that ConnectionMessageEventArgs defaults to; the overload below
        /// sets one explicitly.
        /// </summary>
        private void SendMessage(string message)
        {
            OnSendMessage(new ConnectionMessageEventArgs(message));
        }

        private void SendMessage(string message, MessageType type)
        {
            OnSendMessage(new ConnectionMessageEventArgs(message, type));
        }

        private void OnSendMessage(ConnectionMessageEventArgs e)
        {
            // Invoked with the null-conditional operator, so messages are dropped when nobody
            // subscribes.
            ConnectionMessage?.Invoke(this, e);
        }

        //Send a NOOP to the server to keep it alive.
        public void SendNOOP()
        {
            FTPSClient.NOOP();
        }

        #endregion Directory Operations

        /// <summary>
        /// Without force, it tries a single Cwd to goalDirectory. With force, it walks from
        /// currentDir by CDUP and then per-segment Cwd, creating each missing segment. currentDir
        /// must be the server's actual working directory, because the CDUP count is derived from
        /// it. Every return is true; failures surface as exceptions.
        /// </summary>
        public bool ChangeToDirectory(string currentDir, string goalDirectory, bool force, out string newCurrentDir)
        {
            newCurrentDir = string.Empty;

            if (!force)
            {
                try
                {
                    ChangeDirectory(goalDirectory);
                    newCurrentDir = goalDirectory;
                    return true;
                }
                catch (EElFTPSUnacceptedReplyError e)
                {
                    if (e.ErrorCode != 550)
                    {
                        throw;
                    }

                    newCurrentDir = GetCurrentDirectory().EnsureLast("/");
                    return true;
                }
            }

            // Slashes are trimmed, and empty segments from doubled slashes are dropped. For
            // example, currentDir "/a/b/c" and goal "/a/x" give [a, b, c] and [a, x].
            var goal = goalDirectory.Trim('/');
            var cur = currentDir.Trim('/');
            var goalDirSplits = goal.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).ToList();

            var currentDirSplits = cur.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            var missingDirs = new List<string>();

            var i = 0;
            var matchString = string.Empty;

            for (; i < goalDirSplits.Count && i < currentDirSplits.Count; i++)
            {
                // Segments are compared ignoring case, so "A" and "a" count as the same directory.
                if (!string.Equals(goalDirSplits[i], currentDirSplits[i], StringComparison.InvariantCultureIgnoreCase))
                {
                    break;
                }
                matchString = matchString.EnsureLast('/') + goalDirSplits[i];
            }

            // In the example one leading segment matches, so cdUpCount is 3 - 1 = 2 and
            // missingDirs becomes [x].
            var matches = i;

            var cdUpCount = currentDirSplits.Count - matches;

            i = matches;

            for (; i < goalDirSplits.Count; i++)
            {
                missingDirs.Add(goalDirSplits[i]);
            }

            // All CDUPs run before any creation, leaving the server in the deepest shared
            // directory.
            for (var a = 0; a < cdUpCount; a++)
            {
                ChangeUpDirectory();
            }
            // newCurrentDir starts as the shared part and grows by each segment entered below; the
            // trailing slash is stripped at the end.
            newCurrentDir = matchString.EnsureLast('/');

            foreach (var missingDir in missingDirs)
            {
                // A reply error from MakeDir is ignored and the Cwd below still runs, so a
                // directory that already exists is simply entered.
                try
                {
                    if (!string.IsNullOrEmpty(missingDir))
                    {
                        CreateDirectory(missingDir);
                    }
                }
                catch (EElFTPSUnacceptedReplyError)
                {
                }

                try
                {
                    if (!string.IsNullOrEmpty(missingDir))
                    {
                        ChangeDirectory(missingDir);
                    }
                }
                catch (EElFTPSUnacceptedReplyError e)
                {
                    if (e.ErrorCode != 550)
                    {
                        throw;
                    }
                }
                newCurrentDir = newCurrentDir + missingDir.EnsureLast('/');
            }
                        
            newCurrentDir = newCurrentDir.EnsureLastNot('/');
            return true;
        }

        /// <summary>
        /// Same steps as RemoveDirectory, without the empty-name check.
        /// </summary>
        public void DeleteDir(string directory, bool recursive)
        {
            if (recursive == true)
            {
                FTPSClient.RemoveFiles(directory, "*", false, true);
            }
            FTPSClient.RemoveDir(directory);
        }

        public DateTime GetFileTime(string filename)
        {
            return FTPSClient.GetFileTime(filename);
        }

        public bool SetFileTime(string filename, DateTime lastEdited)
        {
            return FTPSClient.SetFileTime(filename, lastEdited);
        }

        public long GetFileSize(string filename)
        {
            return FTPSClient.GetFileSize(filename);
        }

        /// <summary>
        /// Same check as CheckIfConnected, through the same getter.
        /// </summary>
        public bool Connected()
        {
            return FTPSClient.Active;
        }

        /// <summary>
        /// Returns false only when the differences tree could not be built or evaluated, for
        /// example when CheckContinue stops it. Otherwise it transfers and returns true, and the
        /// result of the transfer phase is not reflected in the return value.
        /// </summary>
        public bool Mirror(MirrorParams mirrorParams)
        {
            var serverTimeSkew = TimeSpan.Zero;

            // Skew is measured only on request; otherwise it stays zero for every comparison.
            if(mirrorParams.CheckSkewTime)
                CalculateServerSkew(out serverTimeSkew);

            FTPItem rootItem;

            switch (mirrorParams.MirrorOperation)
            {
                case MirrorOperationType.LocalToRemote:
                    // The root is an unnamed directory whose source marks the side the tree is
                    // read from; SetTransferSize skips it.
                    rootItem = new FTPItem(string.Empty,string.Empty, 0, new DateTime(), FTPItemType.Directory, FTPItemSource.Local);
                    break;
                case MirrorOperationType.RemoteToLocal:
                    rootItem = new FTPItem(string.Empty, string.Empty, 0, new DateTime(), FTPItemType.Directory, FTPItemSource.Remote);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            var treeData = new TreeNode<FTPItem>(rootItem);

            var created = CreateFTPDifferencesTree(mirrorParams.MirrorOperation, 
                mirrorParams.MirrorOptions,
                mirrorParams.LocalDir, 
                mirrorParams.RemoteDir, 
                serverTimeSkew, 
                treeData,
                mirrorParams.CheckContinue,
                mirrorParams.ExcludeItem);

            if (!created)
            {
                return false;
            }

            var size = SetTransferSize(treeData);

            DoOnProgressStart(size);
            
            switch (mirrorParams.MirrorOperation)
            {
                case MirrorOperationType.LocalToRemote:
                    SendMessage("Uploading files...", MessageType.normal);
                    PerformMirrorToRemoteActions(treeData, mirrorParams.LocalDir, mirrorParams.RemoteDir,
                        mirrorParams.MirrorOptions, mirrorParams.CheckContinue, serverTimeSkew);
                    break;
                case MirrorOperationType.RemoteToLocal:
                    SendMessage("Downloading files...", MessageType.normal);
                    PerformMirrorToLocalActions(treeData, mirrorParams.LocalDir, mirrorParams.RemoteDir, mirrorParams.MirrorOptions,
                        mirrorParams.CheckContinue, _fileSystem);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            DoOnProgressEnd(size);
            return true;
        }

        /// <summary>
        /// The visitor lambda sets children to true on every node, so the walk descends everywhere.
        /// For example, changed files of 100 and 250 bytes plus an unchanged 400-byte file give
        /// 350.
        /// </summary>
        private long SetTransferSize(TreeNode<FTPItem> mirrorDifferences)
        {
            long size = 0;
            mirrorDifferences.Accept((TreeNode<FTPItem> node, out bool children) => 
            {
                children = true;
                if (node.IsRoot())
                    return true;

                if (node.Data.IsFile() && node.Data.Difference == FTPDifference.Changed)
                {
                    size += node.Data.Size;
                }
                return true;
            });

            return size;
        }

        /// <summary>
        /// Uploads the new temp file under its bare name into the server's working directory and
        /// reads back its listed date. Skew is local time minus server date minus upload time. For
        /// example, local 10:00:00, a listed 09:58:00 and a 5-second upload give 1 min 55 s. If the
        /// file isn't listed, the skew stays zero.
        /// </summary>
        private void CalculateServerSkew(out TimeSpan serverTimeSkew)
        {
            serverTimeSkew = new TimeSpan(0);
            var localTime = DateTime.Now;
            var serverTime = localTime;
            SendMessage("Calculating server time skew...");

            string tempUploadFile = _fileSystem.Path.GetTempFileName();
            var tempFilename = _fileSystem.Path.GetFileName(tempUploadFile);

            try
            {
       
                var startDate = DateTime.Now;
                UploadFile(tempUploadFile, tempFilename);
                try
                {
                    var endDate = DateTime.Now;

                    var elapsed = endDate - startDate;
                    List<TElFTPFileInfo> files;
                    try
                    {
                        // The first listing uses the file name as its mask; the loop below still
                        // picks the file by name in either listing.
                        files = ListDirectory(GetCurrentDirectory(), tempFilename);
                    }
                    catch (Exception)
                    {
                        // some servers are playing silly buggers with their responses to listing a single file. 
                        files = ListDirectory(GetCurrentDirectory(), "*");
                    }
                    
                    //We will use the datetime of the file we have just uploaded
                    //to create the time difference
                    foreach (var item in files)
                    {
                        // Only entries of the file type whose name matches ignoring case are used;
                        // the first match ends the search.
                        if (item.FileType == FileTypeFile && String.Compare(item.Name, tempFilename, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            serverTime = item.FileDate;

                            serverTimeSkew = localTime - serverTime;
                            serverTimeSkew = serverTimeSkew - elapsed;
                            break;
                        }
                    }
                    SendMessage($"Server skew is [{serverTimeSkew}]");
                }
                finally
                {
                    // The inner finally removes the remote copy once the upload has succeeded; the
                    // outer one removes the local temp file even when the upload itself fails.
                    DeleteFile(tempFilename);
                }
            }
            finally
            {
                if (_fileSystem.File.Exists(tempUploadFile))
                    _fileSystem.File.Delete(tempUploadFile);
            }
        }

        //Generate list of differences between local and remote
        public bool CreateFTPDifferencesTree(MirrorOperationType mirrorOperation, List<FTPMirrorOption> mirrorOptions, string localDir, string remoteDir,
                                   TimeSpan serverTimeSkew, TreeNode<FTPItem> mirrorDifferences, OnContinueRecursion<FTPItem> checkContinue,
                                    ExcludeCallback excludeItem)
        {
            // Two phases work on the same tree: the source side's listing is built into
            // mirrorDifferences, then a diff visitor compares it with the other side. Either phase
            // returning false sends an error message and returns false.
            bool createTree;
            var sw = new Stopwatch();

            // The stopwatch and tree logging depend on LogDifferences.
            if (Logger.LoggingOptions.LogDifferences)
                sw.Start();

            switch (mirrorOperation)
            {
                case MirrorOperationType.LocalToRemote:
                    SendMessage("Generating Local File List...", MessageType.normal);
                    createTree = CreateLocalTree(localDir, mirrorDifferences, mirrorOptions, excludeItem, checkContinue);
                    break;
                case MirrorOperationType.RemoteToLocal:
                    SendMessage("Generate Remote File List...", MessageType.normal);
                    createTree = CreateRemoteTree(remoteDir, mirrorDifferences, mirrorOptions, excludeItem, checkContinue);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            if (!createTree)
            {
                SendMessage("Generating Files List Failed.", MessageType.error);
                return false;
            }

            if (Logger.LoggingOptions.LogDifferences)
            {
                sw.Stop();
                Logger.LogTree(mirrorDifferences, false, checkContinue);
                SendMessage($"Generated file list in [{sw.ElapsedMilliseconds} milliseconds]", MessageType.normal);
            }

            // Restarted from zero, so the evaluation time reported below is timed on its own.
            sw.Restart();

            bool updateTree;

            switch (mirrorOperation)
            {
                case MirrorOperationType.LocalToRemote:
                    SendMessage("Evaluating remote differences...", MessageType.normal);
                    updateTree = UpdateTreeWithDifferencesToRemoteTree(mirrorDifferences, mirrorOptions, serverTimeSkew,
                        remoteDir, checkContinue);
                    break;
                case MirrorOperationType.RemoteToLocal:
                    SendMessage("Evaluating local differences...", MessageType.normal);
                    updateTree = UpdateTreeWithDifferencesToLocalTree(mirrorDifferences, mirrorOptions, serverTimeSkew,
                        localDir, checkContinue, _fileSystem);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            if (!updateTree)
            {
                SendMessage("Evaluating Difference Failed.", MessageType.error);
                return false;
            }
            if (Logger.LoggingOptions.LogDifferences)
                sw.Stop();

            // Sent whether or not LogDifferences is on; without it, the stopwatch is still running
            // and its current value is read.
            SendMessage($"Evaluated differences in [{sw.ElapsedMilliseconds} milliseconds]", MessageType.normal);

            if (Logger.LoggingOptions.LogDifferences)
                Logger.LogTree(mirrorDifferences, true, checkContinue);

            return true;
        }

        private bool CreateLocalTreeRecursively(string fullPathTo, string currentDir, TreeNode<FTPItem> currentNode,
                                        ExcludeCallback isExcluded, OnContinueRecursion<FTPItem> checkContinue, bool recurse, bool overwriteCRC)
        {
            // checkContinue sees each directory node before it is read; false aborts the whole
            // walk up through every caller.
            if (!checkContinue(currentNode))
            {
                return false;
            }

            // Joins the parent path and currentDir with the file system's separator; the root call
            // passes an empty currentDir, so the base directory itself is read.
            var dirWithBackslash = (fullPathTo.EnsureLast(_fileSystem.Path.DirectorySeparatorChar) + currentDir).EnsureLast(_fileSystem.Path.DirectorySeparatorChar);
            var dirInfo = _fileSystem.DirectoryInfo.FromDirectoryName(dirWithBackslash);
            
            //Read files at current directory
            foreach (var fileItem in dirInfo.EnumerateFiles())
            {
                // The exclude callback gets the bare name, not a path, for files and directories
                // alike.
                if (isExcluded(fileItem.Name))
                    continue;

                var item = new FTPItem
                {
                    Name = fileItem.Name,
                    ItemType = FTPItemType.File,
                    LastEdited = fileItem.LastWriteTime,
                    ItemSource = FTPItemSource.Local
                };

                var fullPath = dirWithBackslash.EnsureLast(_fileSystem.Path.DirectorySeparatorChar) + fileItem.Name;
                var fsFileInfo = _fileSystem.FileInfo.FromFileName(fullPath);
                // The size comes from a separate FileInfo for the file's full path.
                item.Size = fsFileInfo.Length;

                if (overwriteCRC)
                {
                    // Method 0 is computed only with OverwriteCRC, which reads every file in full.
                    item.CRC = GetLocalChecksum(fullPath, 0);
                }
                var node = new TreeNode<FTPItem>(item);
                currentNode.AddChild(node);
            }

            // Without recursion it returns before the sort, so the file nodes keep their
            // enumeration order.
            if (!recurse)
                return true;

            //Read directories
            foreach (var directoryInfo in dirInfo.EnumerateDirectories())
            {
                if (isExcluded(directoryInfo.Name))
                    continue;
                var itemName = directoryInfo.Name;

                var item = new FTPItem(itemName) {ItemType = FTPItemType.Directory, ItemSource = FTPItemSource.Local};

                var newTreeNode = new TreeNode<FTPItem>(item);

                // The subdirectory is walked before it is attached, so an aborted walk returns
                // without adding a partial node.
                if (!CreateLocalTreeRecursively(dirWithBackslash, directoryInfo.Name, newTreeNode, 
                    isExcluded, checkContinue, recurse: true, overwriteCRC: overwriteCRC))
                {
                    return false;
                }
                currentNode.AddChild(newTreeNode);
            }

            // Children are sorted by name ignoring case, files and directories together.
            currentNode.SortChildren((node1, node2) => string.Compare(node1.Data.Name, node2.Data.Name, StringComparison.InvariantCultureIgnoreCase));
            return true;
        }

        //Create local directory tree
        private bool CreateLocalTree(string localBaseDir, TreeNode<FTPItem> mirrorDifferences,
                                    List<FTPMirrorOption> mirrorOptions, ExcludeCallback excludeItem, OnContinueRecursion<FTPItem> checkContinue)
        {
            // An option list without these entries gives a single-level walk with no checksums.
            var overwriteCRC = mirrorOptions.Contains(FTPMirrorOption.OverwriteCRC);
            var recursive = mirrorOptions.Contains(FTPMirrorOption.Recursive);

            var currentDir = string.Empty;
            return CreateLocalTreeRecursively(localBaseDir, currentDir, mirrorDifferences, excludeItem, checkContinue, recursive, overwriteCRC);
        }

        private bool CreateRemoteTreeRecursively(string baseDir, string currentDir, TreeNode<FTPItem> mirrorDifferences,
                                        ExcludeCallback isExcluded, OnContinueRecursion<FTPItem> checkContinue, bool recurse, bool overwriteCRC)
        {
            if (!checkContinue(mirrorDifferences))
            {
                return false;
            }

            // Lists by path with "*". The path grows as currentDir + "/" + name, while the working
            // directory follows through Cwd and CDUP.
            var currentDirItems = ListDirectory(currentDir, "*"); //this is the only guaranteed way of getting a listing that works in all scenarios.

            //Directory contents
            foreach (var dirItem in currentDirItems)
            {
                // Dot entries are skipped so the walk never re-enters the current or parent
                // directory.
                if (dirItem.Name == "." || dirItem.Name == "..")
                    continue;

                var item = new TreeNode<FTPItem>(new FTPItem());

                item.Data.Name = dirItem.Name;

                switch (dirItem.FileType)
                {
                    // Links and special files are ignored entirely. Directories are only added
                    // when recursing, and the exclude check applies to files only.
                    case FileTypeLink:
                        continue;
                    case FileTypeSpecial:
                        continue;
                    case FileTypeFile:
                        if (isExcluded(dirItem.Name))
                            continue;
                        item.Data.Size = dirItem.Size;
                        item.Data.LastEdited = dirItem.FileDate;
                        if (overwriteCRC)
                            item.Data.CRC = GetRemoteChecksum(currentDir + "/" + dirItem.Name, 0);
                        item.Data.ItemType = FTPItemType.File;
                        mirrorDifferences.AddChild(item);
                        break;
                    case FileTypeDirectory:
                        if (recurse)
                        {
                            // Cwd by bare name relies on the server already being in currentDir.
                            // The finally CDUP returns to the parent whether the recursion
                            // completes, stops or throws, keeping the two in step.
                            ChangeDirectory(dirItem.Name);
                            try
                            {
                                var newDir = currentDir + "/" + dirItem.Name;
                                if (!CreateRemoteTreeRecursively(baseDir, newDir, item, isExcluded, checkContinue, 
                                    recurse: true, overwriteCRC: overwriteCRC))
                                {
                                    return false;
                                }
                            }
                            finally
                            {
                                SafeChangeUpDir();
                            }
                            // A directory node is typed and attached only after its subtree is
                            // complete; a stopped walk returns before this.
                            item.Data.ItemType = FTPItemType.Directory;
                            mirrorDifferences.AddChild(item);
                        }
                        break;

                    default:
                        continue;
                }
            }

            mirrorDifferences.SortChildren((node1, node2) => string.Compare(node1.Data.Name, node2.Data.Name, StringComparison.InvariantCultureIgnoreCase));
            return true;
        }

        //Create a remote directory tree
        private bool CreateRemoteTree(string remoteDir, TreeNode<FTPItem> mirrorDifferences,
                                    List<FTPMirrorOption> mirrorOptions, ExcludeCallback excludeItem, OnContinueRecursion<FTPItem> checkContinue)
        {
            var overwriteCRC = mirrorOptions.Contains(FTPMirrorOption.OverwriteCRC);
            var recursive = mirrorOptions.Contains(FTPMirrorOption.Recursive);

            // remoteDir is both base and start, and the relative Cwd calls expect the server's
            // working directory to be remoteDir.
            return CreateRemoteTreeRecursively(remoteDir, remoteDir, mirrorDifferences,
                excludeItem, checkContinue, recursive, overwriteCRC);
        }

        private void SafeChangeUpDir()
        {
            ChangeUpDirectory();
        }
      
        //Compare local list to remote.
        private bool UpdateTreeWithDifferencesToLocalTree(TreeNode<FTPItem> mirrorDifferences, List<FTPMirrorOption> mirrorOptions,
                                                    TimeSpan serverTimeSkew, string localDir, OnContinueRecursion<FTPItem> checkContinue,
                                                    IFileSystem localFileSystem)
        {
            // The visitor receives this object, the local file system, the options and the skew;
            // Accept's result becomes the evaluation phase's success flag.
            var visitor = new FTPLocalDiffVisitor(this, localFileSystem, mirrorOptions, serverTimeSkew, localDir, checkContinue);

            return mirrorDifferences.Accept(visitor);
        }

        //Compare Remote List to local
        private bool UpdateTreeWithDifferencesToRemoteTree(TreeNode<FTPItem> mirrorDifferences, List<FTPMirrorOption> mirrorOptions,
                                                        TimeSpan serverTimeSkew, string remoteDir, OnContinueRecursion<FTPItem> checkContinue)
        {
            // Receives this object, the options, the skew and the remote root; no file system is
            // passed, unlike the local comparison.
            var visitor = new FTPRemoteDiffVisitor(this, mirrorOptions, serverTimeSkew, remoteDir, checkContinue);

            return mirrorDifferences.Accept(visitor);
        }

        private void PerformMirrorToRemoteActions(TreeNode<FTPItem> mirrorDifferences, string localRootDir, string remoteRootDir,
                                                                        List<FTPMirrorOption> mirrorOptions, 
                                                                        OnContinueRecursion<FTPItem> checkContinue,
                                                                        TimeSpan serverSkewTime)
        {
            // Accept runs with RecursionMethod.childrenOnly, and its result is discarded here.
            var visitor = new FTPTreeVisitorMirrorToRemote(this, localRootDir, remoteRootDir, mirrorOptions, Logger, checkContinue, serverSkewTime);

            mirrorDifferences.Accept(visitor, RecursionMethod.childrenOnly);
        }

        private void PerformMirrorToLocalActions(TreeNode<FTPItem> mirrorDifferences, string localRootDir, string remoteRootDir,
                                                                        List<FTPMirrorOption> mirrorOptions, 
                                                                        OnContinueRecursion<FTPItem> checkContinue,
                                                                         IFileSystem localFileSystem)
        {
            var visitor = new FTPTreeVisitorMirrorToLocal(this, localRootDir, remoteRootDir, mirrorOptions, Logger, checkContinue, localFileSystem);

            mirrorDifferences.Accept(visitor, RecursionMethod.childrenOnly);
        }

        /// <summary>
        /// Groups Mirror's inputs; only ExcludeItem and CheckSkewTime can be changed after
        /// construction.
        /// </summary>
        public class MirrorParams
        {
            public MirrorParams(MirrorOperationType mirrorOperation, string localDir, string remoteDir, List<FTPMirrorOption> mirrorOptions,
                OnContinueRecursion<FTPItem> checkContinue, ExcludeCallback excludeItem, bool checkSkewTime)
            {
                MirrorOperation = mirrorOperation;
                LocalDir = localDir;
                RemoteDir = remoteDir;
                MirrorOptions = mirrorOptions;
                CheckContinue = checkContinue;
                ExcludeItem = excludeItem;
                CheckSkewTime = checkSkewTime;
            }

            /// <summary>
            /// Defaults: no options, so no recursion and no CRC; continue at every node; exclude
            /// nothing; no skew check.
            /// </summary>
            public MirrorParams(MirrorOperationType mirrorOperation, string localDir, string remoteDir)
                : this(mirrorOperation,localDir, remoteDir, new List<FTPMirrorOption>(), node => true, item => false, false)
            {
            }
            
            public MirrorOperationType MirrorOperation { get; }
            
            public string LocalDir { get;  }

            public string RemoteDir { get;  }

            public List<FTPMirrorOption>  MirrorOptions { get; }

            public OnContinueRecursion<FTPItem>  CheckContinue { get;  }

            public ExcludeCallback  ExcludeItem { get; set; }

            public bool CheckSkewTime { get; set; }
        }
    }
}
