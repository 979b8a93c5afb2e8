/*
 * Declares a contract for a secure FTP client that spans connection and SSL session setup,
 * directory navigation and listing, single and bulk transfers, deletion, checksums and many
 * connection settings. It also carries events and members that component and remoting base classes
 * supply. Several members take or return types from the SB namespaces, so the contract is not
 * independent of that library. Assign even takes the concrete TElSimpleFTPSClient. Default
 * parameter values declared here apply only to calls made through this interface type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.IO;
using SBUtils;
using SBTypes;
using SBStringList;
using SBSimpleFTPS;
using SBCustomCertStorage;
using SBSSLCommon;
using SBSocket;
using SBX509;
using SBCustomFSAdapter;
using SBSSLTypes;
using SBDNSSECTypes;
using SBPortKnock;
using SBSSLClient;

namespace RentaRel.FTPS
{
  /// <summary>
  /// A predicate over a single item string; it returns a bool and has no other inputs.
  /// </summary>
  public delegate bool ExcludeCallback(string item);

  /// <summary>
  /// No implementation is shown here, so every behavioural rule lives in the implementing class;
  /// only signatures, defaults and overload shapes are fixed by this declaration.
  /// </summary>
  public interface IElSimpleFTPSClient
  {
    // Properties
    bool GetCipherSuites(short Index);
    /// <summary>
    /// Cipher suites, their priorities and compression algorithms are addressed by a short index
    /// through getter and setter method pairs rather than indexers, since C# interfaces cannot
    /// declare named indexed properties.
    /// </summary>
    void SetCipherSuites(short Index, bool Value);
    int GetCipherSuitePriority(short Index);
    void SetCipherSuitePriority(short Index, int Value);
    bool GetCompressionAlgorithms(short Index);
    void SetCompressionAlgorithms(short Index, bool Value);

    // Methods
    void Destroy();

    void Abort();

    void Acct(string AcctInfo);

    void Allocate(int Size);

    /// <summary>
    /// Takes the concrete client class rather than IElSimpleFTPSClient, so a caller holding only
    /// the interface cannot pass another interface instance.
    /// </summary>
    void Assign(TElSimpleFTPSClient Source);

    void CDUp();

    void ClearCommandChannel();

    /// <summary>
    /// The parameterless overload leaves the GracefulSSLClosure choice to the implementation.
    /// </summary>
    void ClearCommandChannel(bool GracefulSSLClosure);
    void Interrupt();

    /// <summary>
    /// Close() through this interface passes Silent as true, because C# takes the default from the
    /// static type at the call site, not from the implementing class.
    /// </summary>
    void Close(bool Silent = true);

    void Cwd(string APath);

    void Delete(string AFilename);

    string GetCurrentDir();

    string GetServerSystem();

    void MLSD();

    void MLSD(TElStringList ResultList);

    void MLSD(ArrayList ResultList);

    void MLSD(string Path);

    void MLSD(string Path, TElStringList ResultList);

    void MLSD(string Path, ArrayList ResultList);

    /// <summary>
    /// Unlike the MLSD overloads, this returns a bool and fills the caller-supplied FileInfo object
    /// instead of returning a new one.
    /// </summary>
    bool MLST(string Path, TElFTPFileInfo FileInfo);

    void CreateCompletePath(string Path);

    void NOOP();

    bool DirectoryExists(string Path);
    bool FileExists(string AFilename);

    long GetFileSize(string AFilename);

    DateTime GetFileTime(string AFilename);

    bool SetFileTime(string AFilename, DateTime NewDate);

    /// <summary>
    /// Omitting the range passes -1 for both StartPoint and EndPoint; for example
    /// GetRemoteChecksum(name, method) sends (name, method, -1, -1).
    /// </summary>
    string GetRemoteChecksum(string AFileName, short CheckMethod, long StartPoint = -1, long EndPoint = -1);

    /// <summary>
    /// Has the same parameter shape and defaults as GetRemoteChecksum, but for a local file name.
    /// </summary>
    string GetLocalChecksum(string AFileName, short CheckMethod, long StartPoint = -1, long EndPoint = -1);

    // Methods

    void GetNameList();

    void GetNameList(string Parameters);

    void GetFileList();

    void GetFileList(string Parameters);

    void GetFileList(string Parameters, TElStringList ResultList);

    void GetFileList(string Parameters, ArrayList ResultList);

    void ListDirectory(string Path, System.Collections.ArrayList Listing, string Mask, bool CaseSensitive, bool IncludeFiles, bool IncludeDirectories);

    /// <summary>
    /// Identical to the previous overload plus a Recursive flag, so the six-argument call leaves
    /// recursion to the implementation.
    /// </summary>
    void ListDirectory(string Path, System.Collections.ArrayList Listing, string Mask, bool CaseSensitive, bool IncludeFiles, bool IncludeDirectories, bool Recursive);

    void Open();

    /// <summary>
    /// Both arguments are ref, so the implementation can both read and overwrite the validity and
    /// reason the caller holds.
    /// </summary>
    void InternalValidate(ref TSBCertificateValidity Validity, ref int Reason);

    void EstablishSSLSession();

    /// <summary>
    /// Login returns a string, while Open and EstablishSSLSession return nothing.
    /// </summary>
    string Login();

    void MakeDir(string Path);

    void MountStruct(string Path);

    void Receive(string Filename);

    void Receive(string Filename, System.IO.Stream Stream);

    void Receive(string Filename, long StartPos, long EndPos);

    void Receive(string Filename, System.IO.Stream Stream, long StartPos, long EndPos);

    void Reinitialize();

    void RemoveDir(string Path);

    void Rename(string SourceFile, string DestFile);

    void RenegotiateCiphers();

    short SendCmd(string Command, short[] AcceptCodes);

    /// <summary>
    /// Adds a second list of codes for intermediate replies; both overloads return the reply code
    /// as a short.
    /// </summary>
    short SendCmd(string Command, short[] AcceptCodes, short[] IntermediateAcceptCodes);

    /// <summary>
    /// With the default RestartFrom of 0, a five-argument call Send(s, name, 0, 100, false) binds
    /// here. A three-argument call Send(s, name, 10) binds to the next overload, because this one
    /// needs at least five arguments.
    /// </summary>
    void Send(System.IO.Stream Stream, string FileName, long StartPos, long EndPos, bool Append, long RestartFrom = 0);
    void Send(System.IO.Stream Stream, string FileName, long RestartFrom);

    void Send(System.IO.Stream Stream, string FileName);

    void DownloadFile(string RemoteFileName, string LocalFileName);

    void DownloadFile(string RemoteFileName, string LocalFileName, TSBFileTransferMode Mode);

    void DownloadFile(string RemoteFileName, string LocalFileName, TSBFileTransferMode Mode, long RestartFrom);

    void UploadFile(string LocalFileName, string RemoteFileName);

    void UploadFile(string LocalFileName, string RemoteFileName, TSBFileTransferMode Mode);

    void UploadFile(string LocalFileName, string RemoteFileName, TSBFileTransferMode Mode, long RestartFrom);
    /// <summary>
    /// The stream variants have no shorter overloads, so Mode and RestartFrom must always be given.
    /// </summary>
    void DownloadStream(string RemoteFileName, Stream LocalStream, TSBFileTransferMode Mode, long RestartFrom);

    void UploadStream(Stream LocalStream, string RemoteFileName, TSBFileTransferMode Mode, long RestartFrom);

    void DownloadFiles(string RemotePath, string RemoteMask, string LocalPath, TSBFileTransferMode Mode, bool CaseSensitive, TSBCaseConversion CaseConversion, bool Recursive);

    /// <summary>
    /// Adds a TSBFileCopyMode argument; the shorter overload leaves the copy mode to the
    /// implementation.
    /// </summary>
    void DownloadFiles(string RemotePath, string RemoteMask, string LocalPath, TSBFileTransferMode Mode, TSBFileCopyMode CopyMode, bool CaseSensitive, TSBCaseConversion CaseConversion, bool Recursive);

    void UploadFiles(string LocalPath, string LocalMask, string RemotePath, TSBFileTransferMode Mode, bool CaseSensitive, TSBCaseConversion CaseConversion, bool Recursive);

    void UploadFiles(string LocalPath, string LocalMask, string RemotePath, TSBFileTransferMode Mode, TSBFileCopyMode CopyMode, bool CaseSensitive, TSBCaseConversion CaseConversion, bool Recursive);

    void RemoveFile(string Filename);

    void RemoveFiles(string Path, string Mask, bool CaseSensitive, bool Recursive);

    void RemoveFiles(TElStringList List);

    /// <summary>
    /// RemoveFiles accepts a path with mask, a TElStringList, or a plain string array.
    /// </summary>
    void RemoveFiles(string[] List);

    // Properties

    // from TSBSimpleFTPS.pas
    short CipherSuite { get; }

    short CompressionAlgorithm { get; }

    short Version { get; }

    bool Active { get; }

    string LastReceivedReply { get; }

    bool ModeZSupported { get; }

    /// <summary>
    /// The extension flags are get-only, so callers can read what is reported as supported but
    /// cannot set it through this interface.
    /// </summary>
    bool ExtMLSTSupported { get; }
    bool ExtMDTMSupported { get; }
    bool ExtMFMTSupported { get; }
    bool ExtSIZESupported { get; }
    bool ExtRESTSupported { get; }
    bool ExtXCRCSupported { get; }
    bool ExtXMD5Supported { get; }
    bool ExtXSHA1Supported { get; }
    bool ExtOPTSUTF8Supported { get; }
    bool ExtHOSTSupported { get; }

    /// <summary>
    /// A byte array rather than a string, so callers can set any byte sequence as the local
    /// newline.
    /// </summary>
    byte[] LocalNewLineConvention { get; set; }

    bool UsingIPv6 { get; }

    int WebTunnelResult { get; }
    string RemoteHost { get; }
    string RemoteIP { get; }

    /// <summary>
    /// The byte counters are long, so large transfer totals do not overflow as an int would.
    /// </summary>
    long TotalBytesSent { get; }
    long TotalBytesReceived { get; }
    long TotalDataBytesSent { get; }
    long TotalDataBytesReceived { get; }

    TElSocket Socket { get; }
    TElSocket DataSocket { get; }
    TElSocketSettings SocketSettings { get; }
    string Address { get; set; }
    short AuthCmd { get; set; }
    int Port { get; set; }
    string Username { get; set; }
    string Password { get; set; }
    string VirtualHostName { get; set; }
    string AccountInfo { get; set; }
    bool PassiveMode { get; set; }
    string SRPUsername { get; set; }
    string SRPPassword { get; set; }
    short TransferType { get; set; }
    bool UseIPv6 { get; set; }
    bool UseSSL { get; set; }
    bool ModeZ { get; set; }
    byte ModeZLevel { get; set; }
    short Versions { get; set; }

    TElCustomCertStorage CertStorage { get; set; }
    TElCustomCertStorage ClientCertStorage { get; set; }

    TSBSSLMode SSLMode { get; set; }

    bool EncryptDataChannel { get; set; }

    int FTPBufferSize { get; set; }

    TElFTPProxySettings ProxySettings { get; set; }
    int TransferTimeout { get; set; }
    int SocketTimeout { get; set; }

    TElClientSSLExtensions Extensions { get; }
    TElCustomSSLExtensions PeerExtensions { get; }
    TElClientSocketBinding CommandSocketBinding { get; set; }
    TElClientSocketBinding DataSocketBinding { get; set; }
    TElCustomFileSystemAdapter FileSystemAdapter { get; set; }
    TElPortKnock PortKnock { get; set; }
    int TransferKeepAliveInterval { get; set; }
    int ListenTimeout { get; set; }
    bool UseSIZECmd { get; set; }
    bool UseFEATCmd { get; set; }
    bool AdjustPasvAddress { get; set; }
    bool UseSSLSessionResumption { get; set; }
    TSBRenegotiationAttackPreventionMode RenegotiationAttackPreventionMode { get; set; }
    int IncomingSpeedLimit { get; set; }
    int OutgoingSpeedLimit { get; set; }
    int ConcurrentConnections { get; set; }
    long MinSizeForConcurrentDownload { get; set; }
    /// <summary>
    /// Options is a plain int, so any combination of flag values must be built by the caller.
    /// </summary>
    int Options { get; set; }
    short SSLOptions { get; set; }
    TSBParamQuoteMode QuoteParameters { get; set; }
    char QuoteParamChar { get; set; }
    int SocksAuthentication { get; set; }
    string SocksPassword { get; set; }
    int SocksPort { get; set; }
    bool SocksResolveAddress { get; set; }
    string SocksServer { get; set; }
    string SocksUserCode { get; set; }
    int SocksVersion { get; set; }
    bool SocksUseIPv6 { get; set; }
    bool UseSocks { get; set; }
    bool UseWebTunneling { get; set; }
    string WebTunnelAddress { get; set; }
    int WebTunnelAuthentication { get; set; }
    string WebTunnelPassword { get; set; }
    int WebTunnelPort { get; set; }
    string WebTunnelUserId { get; set; }
    TElStringList WebTunnelRequestHeaders { get; }
    TElStringList WebTunnelResponseHeaders { get; }
    string WebTunnelResponseBody { get; }
    bool UseProxySettingsForDataChannel { get; set; }
    bool PreserveExistingFileTimes { get; set; }
    bool CopyEmptyDirs { get; set; }
    bool DeleteFailedDownloads { get; set; }
    string RemoteCharset { get; set; }
    TElDNSSettings DNS{ get; set; }
    TSBOperationErrorHandling OperationErrorHandling{ get; set; }
    /// <summary>
    /// Tag is an untyped object slot; readers must cast it back themselves.
    /// </summary>
    object Tag { get; set; }

    // Events
    event TSBFTPSTextDataEvent OnTextDataLine;

    /// <summary>
    /// Text lines are offered both as a raw event and as a string event; subscribers choose one or
    /// both.
    /// </summary>
    event TSBFTPSTextDataAsStringEvent OnTextDataLineAsString;

    event TSBFTPSBinaryDataEvent OnBinaryData;

    event TSBCertificateValidateEvent OnCertificateValidate;

    event TSBCertificateNeededExEvent OnCertificateNeededEx;

    event TNotifyEvent OnCiphersNegotiated;

    event TSBErrorEvent OnSSLError;

    event TSBCertificateStatusEvent OnCertificateStatus;

    event TSBExtensionsReceivedEvent OnExtensionsReceived;

    event TSBExtensionsPreparedEvent OnExtensionsPrepared;

    event TSBClientKeyNeededEvent OnKeyNeeded;

    event TSBFTPSRenegotiationRequestEvent OnRenegotiationRequest;

    event TSBProgressEvent OnProgress;

    event TSBFTPSTextDataEvent OnControlSend;

    event TSBFTPSTextDataEvent OnControlReceive;

    event TSBFTPSTextDataAsStringEvent OnControlSendAsString;

    event TSBFTPSTextDataAsStringEvent OnControlReceiveAsString;

    event TSBFTPSInnerClientEvent OnInnerClientCreated;
 
    event TSBFTPSInnerClientEvent OnInnerClientLoggedIn;
 
    event TSBFTPSInnerClientEvent OnInnerClientDestroyed;

    event TSBDNSKeyNeededEvent OnDNSKeyNeeded;

    event TSBDNSKeyValidateEvent OnDNSKeyValidate;

    event TSBDNSResolveEvent OnDNSResolve;

    event TElFTPFileOperationEvent OnFileOperation;

    event TElFTPFileOperationResultEvent OnFileOperationResult;

    event TSBFTPSFileNameChangeNeededEvent OnFileNameChangeNeeded;

    // component inherited Methods
    void DestroyUnmanaged();
    /// <summary>
    /// Free, Dispose and DestroyUnmanaged are separate members, so an implementation can release
    /// resources in more than one way.
    /// </summary>
    void Free();
    void Dispose();
    /// <summary>
    /// Redeclaring ToString adds no duty for implementers, since the inherited public
    /// object.ToString already satisfies it.
    /// </summary>
    string ToString();

    // component inherited Properties
    Boolean IsDisposed { get; }
    /// <summary>
    /// Site, Container, IsDisposed and the Disposed event match members of
    /// System.ComponentModel.Component, so a class deriving from Component meets them without
    /// writing them.
    /// </summary>
    ISite Site { get; set; }
    IContainer Container { get; }

    // component inherited Events
    event EventHandler Disposed;

    // MarshalByRefObject inherited methods
    Object GetLifetimeService();

    Object InitializeLifetimeService();
    /// <summary>
    /// These lifetime and remoting members match ones on MarshalByRefObject, so a class derived
    /// from it meets them through inheritance.
    /// </summary>
    System.Runtime.Remoting.ObjRef CreateObjRef(Type requestedType);
  }
}
