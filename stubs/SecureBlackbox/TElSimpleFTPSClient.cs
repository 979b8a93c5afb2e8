// Stand-in for the secure FTP component's client (the commercial component is not served by any
// registry). What FTPSObject and the actions reach does real FTP/FTPS work by handing on to
// FluentFTP; members that only the pass-through wrapper ElSimpleFTPSClient names are plain
// values or throw NotSupportedException. The component refuses to open a connection until it is
// licensed, and no key licenses it: only a test's own call can.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using FluentFTP;
using FluentFTP.Exceptions;
using SBCustomCertStorage;
using SBSSLCommon;
using SBStringList;
using SBTypes;
using SBX509;

namespace SBSimpleFTPS
{
    /// <summary>
    /// Imitates the secure FTP client on top of one FluentFTP FtpClient that Open builds from the
    /// settings, connects and keeps in _client until Close or Dispose drops it. Commands pass
    /// through Run and Translate, which turn FluentFTP failures into this component's EElFTPSError
    /// types. The Log hook and Execute keep LastReceivedReply current and remember the last 4xx or
    /// 5xx reply, so a refusal is reported instead of a later QUIT. Listings, checksums and
    /// transfers are built here from FluentFTP results. The Ext...Supported flags read only the
    /// FEAT reply that Open collects.
    /// </summary>
    public delegate void TSBFTPSTextDataEvent(object Sender, byte[] TextLine);
    public delegate void TSBFTPSTextDataAsStringEvent(object Sender, string TextLine);
    public delegate void TSBFTPSBinaryDataEvent(object Sender, byte[] Data);
    public delegate void TSBFTPSInnerClientEvent(object Sender, TElSimpleFTPSClient Client);
    public delegate void TSBFTPSRenegotiationRequestEvent(object Sender, bool Safe, ref bool Allow);
    public delegate void TSBFTPSFileNameChangeNeededEvent(object Sender, ref string FileName, ref bool Cancel);
    public delegate void TElFTPFileOperationEvent(object Sender, TSBFtpFileOperation Operation, string RemotePath, string LocalPath, ref bool Skip, ref bool Cancel);
    public delegate void TElFTPFileOperationResultEvent(object Sender, TSBFtpFileOperation Operation, string RemotePath, string LocalPath, int ErrorCode, string Comment, ref bool Cancel);

    public enum TSBFtpFileOperation { fopDownloadFile, fopUploadFile, fopRemoveFile, fopMakeDir, fopRemoveDir }

    public static class TSBSimpleFTPEntryType
    {
        public const int fetUnknown = 0;
        public const int fetDirectory = 1;
        public const int fetFile = 2;
        public const int fetSymlink = 3;
        public const int fetSpecial = 4;
    }

    public static class TElSimpleFTPSFileType
    {
        public const int fileUnknown = 0;
        public const int fileDirectory = 1;
        public const int fileNormal = 2;
        public const int fileSymlink = 3;
        public const int fileSpecial = 4;
    }

    /// <summary>One parsed line of a text listing.</summary>
    public class TSBFTPFileInfo
    {
        public int EntryFormat { get; set; }
        public DateTime FileDate { get; set; }
        public string FileName { get; set; }
        public long FileSize { get; set; }
        public int FileType { get; set; }
        public string RawData { get; set; }
    }

    /// <summary>One entry of ListDirectory.</summary>
    public class TElFTPFileInfo
    {
        public int EntryFormat { get; set; }
        public DateTime FileDate { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public long Size { get; set; }
        public int FileType { get; set; }
        public string RawData { get; set; }
    }

    public class TElFTPProxySettings
    {
        public string Host { get; set; }
        public int Port { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public short ProxyType { get; set; }
    }

    public class EElFTPSError : Exception
    {
        public EElFTPSError(string message) : base(message) { }
        public EElFTPSError(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>The server answered with a code the caller did not accept.</summary>
    public class EElFTPSUnacceptedReplyError : EElFTPSError
    {
        public EElFTPSUnacceptedReplyError(int code)
            : base(string.Format("Unaccepted server reply (error code is {0})", code))
        {
            ErrorCode = code;
            SupplErrorCode = code;
        }

        public int ErrorCode { get; }
        public int SupplErrorCode { get; }
    }

    public class EElFTPSLicenseError : EElFTPSError
    {
        public EElFTPSLicenseError()
            : base("The secure FTP component is not licensed: no valid licence key has been set, so it does not connect.") { }
    }

    public class TElSimpleFTPSClient : Component
    {
        private FtpClient _client;
        private X509Certificate2 _serverCertificate;
        private string _lastRefusal;
        private readonly List<string> _features = new List<string>();
        private static readonly Regex UnixLine = new Regex(
            @"^([-dlbcps])\S{9}\S*\s+\d+\s+\S+\s+\S+\s+(\d+)\s+(\w{3}\s+\d{1,2}\s+(?:\d{1,2}:\d{2}|\d{4}))\s+(.+)$");

        #region Settings

        public string Address { get; set; }
        public int Port { get; set; } = 21;
        public string Username { get; set; }
        public string Password { get; set; }
        public bool PassiveMode { get; set; } = true;
        public bool UseSSL { get; set; }
        public bool EncryptDataChannel { get; set; } = true;
        public bool UseSSLSessionResumption { get; set; }
        public int ListenTimeout { get; set; }
        public int SocketTimeout { get; set; }
        public int TransferTimeout { get; set; }
        public short TransferType { get; set; } = 1;
        public short Versions { get; set; }
        public short AuthCmd { get; set; }
        public TSBSSLMode SSLMode { get; set; }
        public TElFTPProxySettings ProxySettings { get; set; } = new TElFTPProxySettings();
        /// <summary>
        /// Open never reads CertStorage or ClientCertStorage, so no client certificate is offered
        /// and trust comes only from OnCertificateValidate or the system store. The library's
        /// client uses these storages in its TLS handshake.
        /// </summary>
        public TElCustomCertStorage CertStorage { get; set; }
        public TElCustomCertStorage ClientCertStorage { get; set; }
        public byte ModeZLevel { get; set; }

        /// <summary>MODE Z transfers are not available through this stand-in.</summary>
        public bool ModeZ
        {
            // Reading always gives false, and setting true throws. The library's client can
            // negotiate MODE Z compressed transfers.
            get { return false; }
            set
            {
                if (value)
                    throw new NotSupportedException("MODE Z transfers are not available.");
            }
        }

        #endregion

        #region State

        public bool Active => _client != null && _client.IsConnected;
        public string LastReceivedReply { get; private set; } = string.Empty;
        public bool ModeZSupported => Feature("MODE Z");
        public bool ExtMLSTSupported => Feature("MLST");
        public bool ExtMDTMSupported => Feature("MDTM");
        public bool ExtMFMTSupported => Feature("MFMT");
        public bool ExtSIZESupported => Feature("SIZE");
        public bool ExtRESTSupported => Feature("REST");
        public bool ExtXCRCSupported => Feature("XCRC");
        public bool ExtXMD5Supported => Feature("XMD5");
        public bool ExtXSHA1Supported => Feature("XSHA1");
        public bool ExtOPTSUTF8Supported => Feature("UTF8");
        public bool ExtHOSTSupported => Feature("HOST");
        public string RemoteHost => Address;

        private bool Feature(string name)
        {
            return _features.Any(f => f == name || f.StartsWith(name + " ", StringComparison.Ordinal));
        }

        #endregion

        #region Events

        /// <summary>
        /// Only OnCertificateValidate, OnSSLError, OnProgress, OnControlSendAsString,
        /// OnControlReceiveAsString, OnTextDataLineAsString, OnFileOperation and
        /// OnFileOperationResult are ever raised in this stub. The library's client also raises the
        /// byte-form, handshake, key, DNS and inner-client events declared here.
        /// </summary>
        public event TSBFTPSTextDataEvent OnTextDataLine;
        public event TSBFTPSTextDataAsStringEvent OnTextDataLineAsString;
        public event TSBFTPSBinaryDataEvent OnBinaryData;
        public event TSBCertificateValidateEvent OnCertificateValidate;
        public event SBSSLClient.TSBCertificateNeededExEvent OnCertificateNeededEx;
        public event SBUtils.TNotifyEvent OnCiphersNegotiated;
        public event TSBErrorEvent OnSSLError;
        public event SBSSLClient.TSBCertificateStatusEvent OnCertificateStatus;
        public event TSBExtensionsReceivedEvent OnExtensionsReceived;
        public event TSBExtensionsPreparedEvent OnExtensionsPrepared;
        public event SBSSLClient.TSBClientKeyNeededEvent OnKeyNeeded;
        public event TSBFTPSRenegotiationRequestEvent OnRenegotiationRequest;
        public event SBUtils.TSBProgressEvent OnProgress;
        public event TSBFTPSTextDataEvent OnControlSend;
        public event TSBFTPSTextDataEvent OnControlReceive;
        public event TSBFTPSTextDataAsStringEvent OnControlSendAsString;
        public event TSBFTPSTextDataAsStringEvent OnControlReceiveAsString;
        public event TSBFTPSInnerClientEvent OnInnerClientCreated;
        public event TSBFTPSInnerClientEvent OnInnerClientLoggedIn;
        public event TSBFTPSInnerClientEvent OnInnerClientDestroyed;
        public event SBDNSSECTypes.TSBDNSKeyNeededEvent OnDNSKeyNeeded;
        public event SBDNSSECTypes.TSBDNSKeyValidateEvent OnDNSKeyValidate;
        public event SBSocket.TSBDNSResolveEvent OnDNSResolve;
        public event TElFTPFileOperationEvent OnFileOperation;
        public event TElFTPFileOperationResultEvent OnFileOperationResult;
        public event TSBFTPSFileNameChangeNeededEvent OnFileNameChangeNeeded;

        #endregion

        #region Connection

        /// <summary>Connects, secures the channel as the settings say and logs in.</summary>
        public void Open()
        {
            if (!SBUtils.__Global.Licensed)
                throw new EElFTPSLicenseError();
            // Any nonzero ProxyType throws here. The library's client can connect through the FTP
            // proxy these settings describe.
            if (ProxySettings.ProxyType != 0)
                throw new NotSupportedException("Connecting through an FTP proxy is not available.");

            var client = new FtpClient(Address, Port) { Credentials = new NetworkCredential(Username, Password) };
            client.Config.EncryptionMode = !UseSSL ? FtpEncryptionMode.None
                : SSLMode == TSBSSLMode.smImplicit ? FtpEncryptionMode.Implicit : FtpEncryptionMode.Explicit;
            // TLS-C (4) keeps the data channel clear, TLS-P (3) protects it.
            client.Config.DataConnectionEncryption = AuthCmd == 3 || (AuthCmd != 4 && EncryptDataChannel);
            client.Config.SslProtocols = Protocols();
            client.Config.DataConnectionType = PassiveMode ? FtpDataConnectionType.PASV : FtpDataConnectionType.PORT;
            if (SocketTimeout > 0)
                client.Config.ConnectTimeout = client.Config.ReadTimeout = SocketTimeout;
            if (ListenTimeout > 0)
                client.Config.DataConnectionConnectTimeout = ListenTimeout;
            if (TransferTimeout > 0)
                client.Config.DataConnectionReadTimeout = TransferTimeout;
            var type = TransferType == 0 ? FtpDataType.ASCII : FtpDataType.Binary;
            client.Config.UploadDataType = client.Config.DownloadDataType = client.Config.ListingDataType = type;
            // The commands are reported as sent, so the action can hide the password itself.
            client.Config.LogPassword = client.Config.LogUserName = client.Config.LogHost = true;
            client.ValidateCertificate += ValidateCertificate;
            client.LegacyLogger = Log;

            try
            {
                client.Connect();
            }
            catch (Exception e)
            {
                client.Dispose();
                if (e is AuthenticationException || e.InnerException is AuthenticationException)
                    OnSSLError?.Invoke(this, SBSSLConstants.SSLErrors.ERROR_SSL_HANDSHAKE_FAILED, true, false);
                throw Translate(e);
            }

            _client = client;
            Execute(TransferType == 0 ? "TYPE A" : "TYPE I");
            _features.Clear();
            var features = client.Execute("FEAT");
            if (features.Success)
                _features.AddRange((features.InfoMessages ?? string.Empty).Split('\n').Select(l => l.Trim().ToUpperInvariant()).Where(l => l.Length > 0));
        }

        /// <summary>Open has logged in already; this reports the server's answer to it.</summary>
        public string Login()
        {
            // Calling this a second time sends nothing to the server. The library's Login sends
            // the credentials itself after the connection is opened.
            if (!Active)
                throw new EElFTPSError("Not connected.");
            return LastReceivedReply;
        }

        public void Close(bool Silent = true)
        {
            if (_client == null)
                return;
            try
            {
                _client.Disconnect();
            }
            catch (Exception) when (Silent)
            {
            }
            finally
            {
                _client.Dispose();
                _client = null;
            }
        }

        private SslProtocols Protocols()
        {
            var protocols = SslProtocols.None;
#pragma warning disable 618
            if ((Versions & SBSSLTypes.SSLVersions.sbSSL2) != 0) protocols |= SslProtocols.Ssl2;
            if ((Versions & SBSSLTypes.SSLVersions.sbSSL3) != 0) protocols |= SslProtocols.Ssl3;
#pragma warning restore 618
            if ((Versions & SBSSLTypes.SSLVersions.sbTLS1) != 0) protocols |= SslProtocols.Tls;
            if ((Versions & SBSSLTypes.SSLVersions.sbTLS11) != 0) protocols |= SslProtocols.Tls11;
            if ((Versions & SBSSLTypes.SSLVersions.sbTLS12) != 0) protocols |= SslProtocols.Tls12;
            return protocols;
        }

        private void ValidateCertificate(FluentFTP.Client.BaseClient.BaseFtpClient control, FtpSslValidationEventArgs e)
        {
            _serverCertificate = new X509Certificate2(e.Certificate);
            var validity = TSBCertificateValidity.cvInvalid;
            var reason = 0;
            if (OnCertificateValidate != null)
                OnCertificateValidate(this, new TElX509Certificate(_serverCertificate), ref validity, ref reason);
            else
                InternalValidate(ref validity, ref reason);
            e.Accept = validity == TSBCertificateValidity.cvOk;
            if (!e.Accept)
                OnSSLError?.Invoke(this, SBSSLConstants.SSLErrors.ERROR_SSL_CERTIFICATE_REJECTED, true, false);
        }

        /// <summary>Checks the server's certificate against the system's trusted certificates.</summary>
        public void InternalValidate(ref TSBCertificateValidity Validity, ref int Reason)
        {
            using (var chain = new X509Chain())
            {
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                if (chain.Build(_serverCertificate))
                {
                    Validity = TSBCertificateValidity.cvOk;
                    Reason = 0;
                    return;
                }
                var flags = chain.ChainStatus.Aggregate(X509ChainStatusFlags.NoError, (all, s) => all | s.Status);
                Reason = (int)flags;
                var selfSigned = new TElX509Certificate(_serverCertificate).SelfSigned;
                var others = flags & ~(X509ChainStatusFlags.UntrustedRoot | X509ChainStatusFlags.PartialChain);
                Validity = selfSigned && others == X509ChainStatusFlags.NoError ? TSBCertificateValidity.cvSelfSigned : TSBCertificateValidity.cvInvalid;
            }
        }

        private static readonly Regex Timing = new Regex(@"\s\[\d+ms\]$");

        private void Log(FtpTraceLevel level, string message)
        {
            if (message.StartsWith("Command:  ", StringComparison.Ordinal))
                OnControlSendAsString?.Invoke(this, Timing.Replace(message.Substring(10), string.Empty));
            else if (message.StartsWith("Response: ", StringComparison.Ordinal))
            {
                LastReceivedReply = Timing.Replace(message.Substring(10), string.Empty);
                if (LastReceivedReply.StartsWith("4", StringComparison.Ordinal) || LastReceivedReply.StartsWith("5", StringComparison.Ordinal))
                    _lastRefusal = LastReceivedReply;
                OnControlReceiveAsString?.Invoke(this, LastReceivedReply);
            }
        }

        #endregion

        #region Commands

        private FtpClient Client
        {
            get
            {
                if (!Active)
                    throw new EElFTPSError("Not connected.");
                return _client;
            }
        }

        private Exception Translate(Exception e)
        {
            for (var inner = e; inner != null; inner = inner.InnerException)
            {
                if (inner is FtpCommandException command && int.TryParse(command.CompletionCode, out var code))
                {
                    // The refused reply, not the QUIT that may have followed it.
                    if (_lastRefusal != null && _lastRefusal.StartsWith(command.CompletionCode, StringComparison.Ordinal))
                        LastReceivedReply = _lastRefusal;
                    return new EElFTPSUnacceptedReplyError(code);
                }
            }
            return e is EElFTPSError || e is IOException ? e : new EElFTPSError(e.Message, e);
        }

        private T Run<T>(Func<T> operation)
        {
            try
            {
                return operation();
            }
            catch (EElFTPSError)
            {
                throw;
            }
            catch (Exception e) when (!(e is OperationCanceledException))
            {
                throw Translate(e);
            }
        }

        private FtpReply Execute(string command)
        {
            var reply = Run(() => Client.Execute(command));
            var last = reply.Code + " " + reply.Message;
            LastReceivedReply = string.IsNullOrEmpty(reply.InfoMessages) ? last : reply.InfoMessages.TrimEnd('\n') + "\n" + last;
            return reply;
        }

        /// <summary>Sends a command; a reply that is not 2xx or 3xx is refused.</summary>
        private FtpReply Command(string command)
        {
            var reply = Execute(command);
            if (!reply.Success)
                throw new EElFTPSUnacceptedReplyError(int.Parse(reply.Code));
            return reply;
        }

        public short SendCmd(string Command, short[] AcceptCodes)
        {
            var code = short.Parse(Execute(Command).Code);
            if (!AcceptCodes.Contains(code))
                throw new EElFTPSUnacceptedReplyError(code);
            return code;
        }

        public string GetCurrentDir()
        {
            var message = Command("PWD").Message;
            var start = message.IndexOf('"');
            var end = message.IndexOf('"', start + 1);
            return start >= 0 && end > start ? message.Substring(start + 1, end - start - 1).Replace("\"\"", "\"") : message;
        }

        private string Absolute(string path)
        {
            if (!string.IsNullOrEmpty(path) && path.StartsWith("/", StringComparison.Ordinal))
                return path;
            var current = GetCurrentDir().TrimEnd('/');
            return string.IsNullOrEmpty(path) || path == "." ? (current.Length == 0 ? "/" : current) : current + "/" + path;
        }

        public void Cwd(string APath) { Command("CWD " + APath); }
        public void CDUp() { Command("CDUP"); }
        public void MakeDir(string Path) { Command("MKD " + Path); }
        public void RemoveDir(string Path) { Command("RMD " + Path); }
        public void Delete(string AFilename) { Command("DELE " + AFilename); }
        public void NOOP() { Command("NOOP"); }

        public void Rename(string SourceFile, string DestFile)
        {
            Command("RNFR " + SourceFile);
            Command("RNTO " + DestFile);
        }

        /// <summary>Makes each missing folder of the path; the last one must be new.</summary>
        public void CreateCompletePath(string Path)
        {
            var parts = Path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            var current = Path.StartsWith("/", StringComparison.Ordinal) ? "/" : string.Empty;
            for (var i = 0; i < parts.Length; i++)
            {
                current += parts[i];
                if (i == parts.Length - 1)
                    MakeDir(current);
                else
                    Execute("MKD " + current); // a folder that is there already answers 550
                current += "/";
            }
        }

        public long GetFileSize(string AFilename)
        {
            return long.Parse(Command("SIZE " + AFilename).Message.Trim());
        }

        public DateTime GetFileTime(string AFilename)
        {
            return ParseTime(Command("MDTM " + AFilename).Message.Trim());
        }

        public bool SetFileTime(string AFilename, DateTime NewDate)
        {
            return Execute("MFMT " + NewDate.ToUniversalTime().ToString("yyyyMMddHHmmss") + " " + AFilename).Success;
        }

        private static DateTime ParseTime(string text)
        {
            var utc = DateTime.ParseExact(text.Substring(0, 14), "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);
            return DateTime.SpecifyKind(utc, DateTimeKind.Utc).ToLocalTime();
        }

        /// <summary>0 is CRC32, 1 MD5 and 2 SHA1, through XCRC, XMD5 and XSHA1.</summary>
        public string GetRemoteChecksum(string AFileName, short CheckMethod, long StartPoint = -1, long EndPoint = -1)
        {
            var command = CheckMethod == 0 ? "XCRC " : CheckMethod == 1 ? "XMD5 " : "XSHA1 ";
            var range = StartPoint >= 0 ? " " + StartPoint + (EndPoint >= 0 ? " " + EndPoint : string.Empty) : string.Empty;
            var words = Command(command + "\"" + AFileName + "\"" + range).Message.Trim().Split(' ');
            return words[words.Length - 1].ToUpperInvariant();
        }

        /// <summary>The same checksums as GetRemoteChecksum, of a local file.</summary>
        public string GetLocalChecksum(string AFileName, short CheckMethod, long StartPoint = -1, long EndPoint = -1)
        {
            byte[] data = File.ReadAllBytes(AFileName);
            var start = StartPoint >= 0 ? (int)StartPoint : 0;
            var end = EndPoint >= 0 ? (int)Math.Min(EndPoint, data.Length) : data.Length;
            data = data.Skip(start).Take(end - start).ToArray();
            byte[] hash;
            if (CheckMethod == 0)
            {
                var crc = 0xFFFFFFFFu;
                foreach (var b in data)
                {
                    crc ^= b;
                    for (var k = 0; k < 8; k++)
                        crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
                }
                hash = BitConverter.GetBytes(~crc).Reverse().ToArray();
            }
            else
            {
                using (HashAlgorithm algorithm = CheckMethod == 1 ? (HashAlgorithm)MD5.Create() : SHA1.Create())
                    hash = algorithm.ComputeHash(data);
            }
            return string.Concat(hash.Select(b => b.ToString("X2")));
        }

        #endregion

        #region Listings

        private static Regex MaskPattern(string mask, bool caseSensitive)
        {
            return new Regex("^" + Regex.Escape(string.IsNullOrEmpty(mask) ? "*" : mask).Replace(@"\*", ".*").Replace(@"\?", ".") + "$",
                caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase);
        }

        public void ListDirectory(string Path, ArrayList Listing, string Mask, bool CaseSensitive, bool IncludeFiles, bool IncludeDirectories)
        {
            var mask = MaskPattern(Mask, CaseSensitive);
            var items = Run(() => Client.GetListing(Absolute(Path)));
            foreach (var item in items)
            {
                var type = item.Type == FtpObjectType.Directory ? TElSimpleFTPSFileType.fileDirectory
                    : item.Type == FtpObjectType.File ? TElSimpleFTPSFileType.fileNormal
                    : item.Type == FtpObjectType.Link ? TElSimpleFTPSFileType.fileSymlink : TElSimpleFTPSFileType.fileUnknown;
                if (!mask.IsMatch(item.Name) || type == TElSimpleFTPSFileType.fileNormal && !IncludeFiles
                    || type == TElSimpleFTPSFileType.fileDirectory && !IncludeDirectories)
                    continue;
                Listing.Add(new TElFTPFileInfo
                {
                    Name = item.Name,
                    Path = item.FullName,
                    Size = item.Size,
                    FileDate = DateTime.SpecifyKind(item.Modified, DateTimeKind.Utc).ToLocalTime(),
                    FileType = type,
                    RawData = item.Input
                });
            }
        }

        /// <summary>LIST: each line of the answer goes to OnTextDataLineAsString.</summary>
        public void GetFileList(string Parameters)
        {
            var lines = Run(() => Client.ExecuteDownloadText(string.IsNullOrEmpty(Parameters) ? "LIST" : "LIST " + Parameters));
            LastReceivedReply = Client.LastReply.Code + " " + Client.LastReply.Message;
            // FluentFTP puts a heading line before the lines of the answer.
            foreach (var line in lines.Skip(lines.Count > 0 && lines[0] == "Lines captured:" ? 1 : 0).Where(l => l.Length > 0))
                OnTextDataLineAsString?.Invoke(this, line);
        }

        /// <summary>Reads one line of a Unix style listing; a line of another form keeps type unknown.</summary>
        public static void ParseFileListEntry(string Entry, ref TSBFTPFileInfo FileInfo)
        {
            FileInfo.RawData = Entry;
            var match = UnixLine.Match(Entry.TrimEnd('\r'));
            if (!match.Success)
            {
                FileInfo.FileName = Entry;
                FileInfo.FileType = TElSimpleFTPSFileType.fileUnknown;
                return;
            }
            FileInfo.EntryFormat = 1;
            var kind = match.Groups[1].Value;
            FileInfo.FileType = kind == "d" ? TElSimpleFTPSFileType.fileDirectory : kind == "-" ? TElSimpleFTPSFileType.fileNormal
                : kind == "l" ? TElSimpleFTPSFileType.fileSymlink : TElSimpleFTPSFileType.fileSpecial;
            FileInfo.FileSize = long.Parse(match.Groups[2].Value);
            var name = match.Groups[4].Value;
            FileInfo.FileName = kind == "l" && name.Contains(" -> ") ? name.Substring(0, name.IndexOf(" -> ", StringComparison.Ordinal)) : name;
            var date = Regex.Replace(match.Groups[3].Value, @"\s+", " ");
            var culture = System.Globalization.CultureInfo.InvariantCulture;
            DateTime parsed;
            if (DateTime.TryParseExact(date, new[] { "MMM d HH:mm", "MMM d H:mm" }, culture, System.Globalization.DateTimeStyles.None, out parsed))
            {
                // Without a year the date is in the last twelve months.
                parsed = parsed.AddYears(DateTime.Now.Year - parsed.Year);
                FileInfo.FileDate = parsed > DateTime.Now.AddDays(1) ? parsed.AddYears(-1) : parsed;
            }
            else if (DateTime.TryParseExact(date, "MMM d yyyy", culture, System.Globalization.DateTimeStyles.None, out parsed))
            {
                FileInfo.FileDate = parsed;
            }
        }

        #endregion

        #region Transfers

        private Action<FtpProgress> Progress(long total)
        {
            return progress =>
            {
                var cancel = false;
                if (total < 0 && progress.Progress > 0)
                    total = (long)(progress.TransferredBytes * 100 / progress.Progress);
                OnProgress?.Invoke(this, total, progress.TransferredBytes, ref cancel);
                if (cancel)
                    throw new OperationCanceledException("The transfer was cancelled.");
            };
        }

        public void Receive(string Filename, Stream Stream)
        {
            var path = Absolute(Filename);
            if (!Run(() => Client.DownloadStream(Stream, path, 0, Progress(-1))))
                throw new EElFTPSUnacceptedReplyError(int.Parse(Client.LastReply.Code ?? "550"));
        }

        public void UploadStream(Stream LocalStream, string RemoteFileName, TSBFileTransferMode Mode, long RestartFrom)
        {
            var exists = Mode == TSBFileTransferMode.ftmSkip ? FtpRemoteExists.Skip
                : Mode == TSBFileTransferMode.ftmAppendToEnd ? FtpRemoteExists.AddToEnd
                : Mode == TSBFileTransferMode.ftmResume ? FtpRemoteExists.Resume : FtpRemoteExists.Overwrite;
            var total = LocalStream.CanSeek ? LocalStream.Length : -1;
            var status = Run(() => Client.UploadStream(LocalStream, Absolute(RemoteFileName), exists, false, Progress(total)));
            if (status == FtpStatus.Failed)
                throw new EElFTPSUnacceptedReplyError(int.Parse(Client.LastReply.Code ?? "550"));
        }

        /// <summary>Removes the matching files, and with Recursive the folders below and their contents.</summary>
        public void RemoveFiles(string Path, string Mask, bool CaseSensitive, bool Recursive)
        {
            var listing = new ArrayList();
            ListDirectory(Path, listing, "*", CaseSensitive, true, true);
            var mask = MaskPattern(Mask, CaseSensitive);
            foreach (TElFTPFileInfo item in listing)
            {
                var isFolder = item.FileType == TElSimpleFTPSFileType.fileDirectory;
                if (isFolder && !Recursive || !isFolder && !mask.IsMatch(item.Name))
                    continue;
                if (isFolder)
                    RemoveFiles(item.Path, Mask, CaseSensitive, true);
                var operation = isFolder ? TSBFtpFileOperation.fopRemoveDir : TSBFtpFileOperation.fopRemoveFile;
                bool skip = false, cancel = false;
                OnFileOperation?.Invoke(this, operation, item.Path, string.Empty, ref skip, ref cancel);
                if (cancel)
                    return;
                if (skip)
                    continue;
                var reply = Execute((isFolder ? "RMD " : "DELE ") + item.Path);
                OnFileOperationResult?.Invoke(this, operation, item.Path, string.Empty, reply.Success ? 0 : int.Parse(reply.Code), reply.Message, ref cancel);
                if (!reply.Success)
                    throw new EElFTPSUnacceptedReplyError(int.Parse(reply.Code));
                if (cancel)
                    return;
            }
        }

        #endregion

        #region Members only the wrapper names

        /// <summary>
        /// CipherSuite, CompressionAlgorithm and Version are fixed at zero. The library reports the
        /// cipher suite, compression and protocol version negotiated for the live session.
        /// </summary>
        public short CipherSuite => 0;
        public short CompressionAlgorithm => 0;
        public short Version => 0;
        public byte[] LocalNewLineConvention { get; set; } = { 13, 10 };
        public bool UsingIPv6 => false;
        public int WebTunnelResult => 0;
        public string RemoteIP => Address;
        /// <summary>
        /// All four byte counters stay zero because no traffic is counted. The library's client
        /// totals the bytes sent and received on the control and data channels.
        /// </summary>
        public long TotalBytesSent => 0;
        public long TotalBytesReceived => 0;
        public long TotalDataBytesSent => 0;
        public long TotalDataBytesReceived => 0;
        /// <summary>
        /// Socket and DataSocket are always null. The library exposes its socket objects here.
        /// </summary>
        public SBSocket.TElSocket Socket => null;
        public SBSocket.TElSocket DataSocket => null;
        public SBSocket.TElSocketSettings SocketSettings { get; } = new SBSocket.TElSocketSettings();
        public string VirtualHostName { get; set; }
        public string AccountInfo { get; set; }
        public string SRPUsername { get; set; }
        public string SRPPassword { get; set; }
        public bool UseIPv6 { get; set; }
        public int FTPBufferSize { get; set; }
        public TElClientSSLExtensions Extensions { get; } = new TElClientSSLExtensions();
        public TElCustomSSLExtensions PeerExtensions => null;
        public SBSocket.TElClientSocketBinding CommandSocketBinding { get; set; }
        public SBSocket.TElClientSocketBinding DataSocketBinding { get; set; }
        public SBCustomFSAdapter.TElCustomFileSystemAdapter FileSystemAdapter { get; set; }
        public SBPortKnock.TElPortKnock PortKnock { get; set; }
        public int TransferKeepAliveInterval { get; set; }
        public bool UseSIZECmd { get; set; } = true;
        public bool UseFEATCmd { get; set; } = true;
        public bool AdjustPasvAddress { get; set; } = true;
        public TSBRenegotiationAttackPreventionMode RenegotiationAttackPreventionMode { get; set; }
        public int IncomingSpeedLimit { get; set; }
        public int OutgoingSpeedLimit { get; set; }
        public int ConcurrentConnections { get; set; }
        public long MinSizeForConcurrentDownload { get; set; }
        public int Options { get; set; }
        public short SSLOptions { get; set; }
        public TSBParamQuoteMode QuoteParameters { get; set; }
        public char QuoteParamChar { get; set; }
        public int SocksAuthentication { get; set; }
        public string SocksPassword { get; set; }
        public int SocksPort { get; set; }
        public bool SocksResolveAddress { get; set; }
        public string SocksServer { get; set; }
        public string SocksUserCode { get; set; }
        public int SocksVersion { get; set; }
        public bool SocksUseIPv6 { get; set; }
        public bool UseSocks { get; set; }
        public bool UseWebTunneling { get; set; }
        public string WebTunnelAddress { get; set; }
        public int WebTunnelAuthentication { get; set; }
        public string WebTunnelPassword { get; set; }
        public int WebTunnelPort { get; set; }
        public string WebTunnelUserId { get; set; }
        public TElStringList WebTunnelRequestHeaders { get; } = new TElStringList();
        public TElStringList WebTunnelResponseHeaders { get; } = new TElStringList();
        public string WebTunnelResponseBody => string.Empty;
        public bool UseProxySettingsForDataChannel { get; set; }
        public bool PreserveExistingFileTimes { get; set; }
        public bool CopyEmptyDirs { get; set; }
        public bool DeleteFailedDownloads { get; set; }
        public string RemoteCharset { get; set; }
        public SBSocket.TElDNSSettings DNS { get; set; }
        public TSBOperationErrorHandling OperationErrorHandling { get; set; }
        public bool IsDisposed { get; private set; }
        public object Tag { get; set; }

        /// <summary>
        /// These six methods ignore their arguments; the getters always give false or 0 and the
        /// setters change nothing. The library uses them to enable and rank cipher suites and
        /// compression algorithms for the handshake.
        /// </summary>
        public bool GetCipherSuites(short Index) { return false; }
        public void SetCipherSuites(short Index, bool Value) { }
        public int GetCipherSuitePriority(short Index) { return 0; }
        public void SetCipherSuitePriority(short Index, int Value) { }
        public bool GetCompressionAlgorithms(short Index) { return false; }
        public void SetCompressionAlgorithms(short Index, bool Value) { }

        private static Exception Unsupported() { return new NotSupportedException("Not available in this stand-in."); }

        public void Destroy() { Dispose(); }
        public void DestroyUnmanaged() { }
        public void Free() { Dispose(); }
        /// <summary>
        /// Each of these throws NotSupportedException, though the library's client carries out the
        /// named operation, such as MLSD listings, existence checks and file downloads and uploads.
        /// </summary>
        public void Abort() { throw Unsupported(); }
        public void Acct(string AcctInfo) { throw Unsupported(); }
        public void Allocate(int Size) { throw Unsupported(); }
        public void Assign(TElSimpleFTPSClient Source) { throw Unsupported(); }
        public void ClearCommandChannel() { throw Unsupported(); }
        public void ClearCommandChannel(bool GracefulSSLClosure) { throw Unsupported(); }
        public void Interrupt() { throw Unsupported(); }
        public string GetServerSystem() { throw Unsupported(); }
        public void MLSD() { throw Unsupported(); }
        public void MLSD(TElStringList ResultList) { throw Unsupported(); }
        public void MLSD(ArrayList ResultList) { throw Unsupported(); }
        public void MLSD(string Path) { throw Unsupported(); }
        public void MLSD(string Path, TElStringList ResultList) { throw Unsupported(); }
        public void MLSD(string Path, ArrayList ResultList) { throw Unsupported(); }
        public bool MLST(string Path, TElFTPFileInfo FileInfo) { throw Unsupported(); }
        public bool DirectoryExists(string Path) { throw Unsupported(); }
        public bool FileExists(string AFilename) { throw Unsupported(); }
        public void GetNameList() { throw Unsupported(); }
        public void GetNameList(string Parameters) { throw Unsupported(); }
        public void GetFileList() { throw Unsupported(); }
        public void GetFileList(string Parameters, TElStringList ResultList) { throw Unsupported(); }
        public void GetFileList(string Parameters, ArrayList ResultList) { throw Unsupported(); }
        public void ListDirectory(string Path, ArrayList Listing, string Mask, bool CaseSensitive, bool IncludeFiles, bool IncludeDirectories, bool Recursive) { throw Unsupported(); }
        public void EstablishSSLSession() { throw Unsupported(); }
        public void MountStruct(string Path) { throw Unsupported(); }
        public void Receive(string Filename) { throw Unsupported(); }
        public void Receive(string Filename, long StartPos, long EndPos) { throw Unsupported(); }
        public void Receive(string Filename, Stream Stream, long StartPos, long EndPos) { throw Unsupported(); }
        public void Reinitialize() { throw Unsupported(); }
        public void RenegotiateCiphers() { throw Unsupported(); }
        public short SendCmd(string Command, short[] AcceptCodes, short[] IntermediateAcceptCodes) { throw Unsupported(); }
        public void Send(Stream Stream, string FileName, long StartPos, long EndPos, bool Append, long RestartFrom = 0) { throw Unsupported(); }
        public void Send(Stream Stream, string FileName, long RestartFrom) { throw Unsupported(); }
        public void Send(Stream Stream, string FileName) { throw Unsupported(); }
        public void DownloadFile(string RemoteFileName, string LocalFileName) { throw Unsupported(); }
        public void DownloadFile(string RemoteFileName, string LocalFileName, TSBFileTransferMode Mode) { throw Unsupported(); }
        public void DownloadFile(string RemoteFileName, string LocalFileName, TSBFileTransferMode Mode, long RestartFrom) { throw Unsupported(); }
        public void UploadFile(string LocalFileName, string RemoteFileName) { throw Unsupported(); }
        public void UploadFile(string LocalFileName, string RemoteFileName, TSBFileTransferMode Mode) { throw Unsupported(); }
        public void UploadFile(string LocalFileName, string RemoteFileName, TSBFileTransferMode Mode, long RestartFrom) { throw Unsupported(); }
        public void DownloadStream(string RemoteFileName, Stream LocalStream, TSBFileTransferMode Mode, long RestartFrom) { throw Unsupported(); }
        public void DownloadFiles(string RemotePath, string RemoteMask, string LocalPath, TSBFileTransferMode Mode, bool CaseSensitive, TSBCaseConversion CaseConversion, bool Recursive) { throw Unsupported(); }
        public void DownloadFiles(string RemotePath, string RemoteMask, string LocalPath, TSBFileTransferMode Mode, TSBFileCopyMode CopyMode, bool CaseSensitive, TSBCaseConversion CaseConversion, bool Recursive) { throw Unsupported(); }
        public void UploadFiles(string LocalPath, string LocalMask, string RemotePath, TSBFileTransferMode Mode, bool CaseSensitive, TSBCaseConversion CaseConversion, bool Recursive) { throw Unsupported(); }
        public void UploadFiles(string LocalPath, string LocalMask, string RemotePath, TSBFileTransferMode Mode, TSBFileCopyMode CopyMode, bool CaseSensitive, TSBCaseConversion CaseConversion, bool Recursive) { throw Unsupported(); }
        public void RemoveFile(string Filename) { throw Unsupported(); }
        public void RemoveFiles(TElStringList List) { throw Unsupported(); }
        public void RemoveFiles(string[] List) { throw Unsupported(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !IsDisposed)
            {
                Close(true);
                IsDisposed = true;
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
