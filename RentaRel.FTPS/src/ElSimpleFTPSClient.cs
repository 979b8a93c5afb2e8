/*
 * Exposes the TElSimpleFTPSClient component through the IElSimpleFTPSClient interface. It does
 * this by subclassing the component and implementing each interface member shown here explicitly,
 * as a one-line forward to base. The class keeps no state of its own. Every property read or
 * write, method call and event subscription lands on the inherited component, so a value set
 * through the interface is exactly the value the base class later works with. Because the
 * implementations are explicit, they can be reached only through an IElSimpleFTPSClient reference;
 * code holding the concrete type sees the base class's own members instead. Any required call
 * order, such as configuring settings before Open or Login, comes from the base component, since
 * nothing here reorders, checks or defaults anything.
 */
using System;
using SBSimpleFTPS;

namespace RentaRel.FTPS
{

    /// <summary>
    /// Public interface for the Inner ElSimpleFTPSClient (access to protected members needed for the wrapper.
    /// </summary>
    public class ElSimpleFTPSClient : TElSimpleFTPSClient, IElSimpleFTPSClient
    {
        /// <summary>
        /// Chains to the parameterless base constructor and adds no setup, so a new instance starts
        /// with exactly the defaults TElSimpleFTPSClient gives it. Because the class derives from
        /// the base, the instance can also be passed wherever a TElSimpleFTPSClient is expected.
        /// </summary>
        public ElSimpleFTPSClient() : base()
        {
            
        }

        #region Implementation of IElSimpleFTPSClient
        /// <see cref="TElSimpleFTPSClient.GetCipherSuites"/>
        bool IElSimpleFTPSClient.GetCipherSuites(short Index)
        {
            // The short Index goes to the base unchanged and its flag comes straight back. Because
            // base is used rather than this, the call binds to TElSimpleFTPSClient's
            // implementation even if a further subclass overrides a virtual member of that name.
            return base.GetCipherSuites(Index);
        }

        /// <see cref="TElSimpleFTPSClient.SetCipherSuites"/>
        void IElSimpleFTPSClient.SetCipherSuites(short Index, bool Value)
        {
            // Writes the enable flag directly into the base component. Nothing is cached in this
            // class, so a later GetCipherSuites call with the same Index reads back whatever the
            // base stored, not a local copy.
            base.SetCipherSuites(Index, Value);
        }

        /// <see cref="TElSimpleFTPSClient.GetCipherSuitePriority"/>
        int IElSimpleFTPSClient.GetCipherSuitePriority(short Index)
        {
            // Reads the priority the base holds for one suite index. It works together with the
            // enable flags above: the flag decides whether a suite is offered, and this value is
            // what the base keeps for ordering it.
            return base.GetCipherSuitePriority(Index);
        }

        /// <see cref="TElSimpleFTPSClient.SetCipherSuitePriority"/>
        void IElSimpleFTPSClient.SetCipherSuitePriority(short Index, int Value)
        {
            // Passes both the index and the int priority through as given. Any range or
            // duplicate-priority rule is whatever the base setter applies, because this forward
            // does not inspect either value.
            base.SetCipherSuitePriority(Index, Value);
        }

        /// <see cref="TElSimpleFTPSClient.GetCompressionAlgorithms"/>
        bool IElSimpleFTPSClient.GetCompressionAlgorithms(short Index)
        {
            // Same per-index flag pattern as the cipher suites, applied to compression algorithms.
            // The flag is read from the base for the given short index.
            return base.GetCompressionAlgorithms(Index);
        }

        /// <see cref="TElSimpleFTPSClient.SetCompressionAlgorithms"/>
        void IElSimpleFTPSClient.SetCompressionAlgorithms(short Index, bool Value)
        {
            // Stores the compression flag on the base. The algorithm actually chosen can then be
            // read from the read-only CompressionAlgorithm property further down.
            base.SetCompressionAlgorithms(Index, Value);
        }

        /// <see cref="TElSimpleFTPSClient.Abort"/>
        void IElSimpleFTPSClient.Abort()
        {
            // Forwards the abort request immediately, with no locking or state change here.
            // Whatever the base does to an operation in progress is what the interface caller
            // gets.
            base.Abort();
        }

        /// <see cref="TElSimpleFTPSClient.Acct"/>
        void IElSimpleFTPSClient.Acct(string AcctInfo)
        {
            // AcctInfo is sent to the base as a string unchanged. It is separate from the
            // AccountInfo property below, which only stores a value, whereas this is a method
            // call.
            base.Acct(AcctInfo);
        }

        /// <see cref="TElSimpleFTPSClient.Allocate"/>
        void IElSimpleFTPSClient.Allocate(int Size)
        {
            // The int Size is forwarded unchanged. This layer does no sign or bounds check, so
            // zero or negative values reach the base as they are.
            base.Allocate(Size);
        }

        /// <see cref="TElSimpleFTPSClient.Assign"/>
        void IElSimpleFTPSClient.Assign(TElSimpleFTPSClient Source)
        {
            // Source is typed as the base class, so an ElSimpleFTPSClient or any other
            // TElSimpleFTPSClient can be passed. The copying is done entirely by the base Assign.
            base.Assign(Source);
        }

        /// <see cref="TElSimpleFTPSClient.CDUp"/>
        void IElSimpleFTPSClient.CDUp()
        {
            base.CDUp();
        }

        /// <see cref="TElSimpleFTPSClient.ClearCommandChannel()"/>
        void IElSimpleFTPSClient.ClearCommandChannel()
        {
            // The parameterless overload and the bool overload below map to separate base
            // overloads. This class picks no default for graceful closure.
            base.ClearCommandChannel();
        }

        /// <see cref="TElSimpleFTPSClient.ClearCommandChannel(bool)"/>
        void IElSimpleFTPSClient.ClearCommandChannel(bool GracefulSSLClosure)
        {
            // GracefulSSLClosure is passed through as given. Callers choose between the two
            // overloads, and this forward supplies nothing when a value is left out.
            base.ClearCommandChannel(GracefulSSLClosure);
        }

        /// <see cref="TElSimpleFTPSClient.Interrupt"/>
        void IElSimpleFTPSClient.Interrupt()
        {
            base.Interrupt();
        }

        /// <see cref="TElSimpleFTPSClient.Close"/>
        void IElSimpleFTPSClient.Close(bool Silent)
        {
            // The Silent flag reaches the base unchanged, so whether errors during closing surface
            // to the caller is decided by the base Close.
            base.Close(Silent);
        }

        /// <see cref="TElSimpleFTPSClient.Cwd"/>
        void IElSimpleFTPSClient.Cwd(string APath)
        {
            // APath is forwarded as given, with no normalisation or quoting here. Quoting of
            // parameters is governed by the QuoteParameters and QuoteParamChar properties set on
            // the same base object.
            base.Cwd(APath);
        }

        /// <see cref="TElSimpleFTPSClient.Delete"/>
        void IElSimpleFTPSClient.Delete(string AFilename)
        {
            base.Delete(AFilename);
        }

        /// <see cref="TElSimpleFTPSClient.GetCurrentDir"/>
        string IElSimpleFTPSClient.GetCurrentDir()
        {
            // Returns the base's string directly. Nothing in this class caches the directory, so
            // each call goes back to the base component.
            return base.GetCurrentDir();
        }

        /// <see cref="TElSimpleFTPSClient.GetServerSystem"/>
        string IElSimpleFTPSClient.GetServerSystem()
        {
            return base.GetServerSystem();
        }

        /// <see cref="TElSimpleFTPSClient.MLSD()"/>
        void IElSimpleFTPSClient.MLSD()
        {
            // The six MLSD overloads cover two path choices (none or a given Path) and three
            // result targets (none, a TElStringList or an ArrayList). Each one maps to the base
            // overload with the same parameter list.
            base.MLSD();
        }

        /// <see cref="TElSimpleFTPSClient.MLSD(SBStringList.TElStringList)"/>
        void IElSimpleFTPSClient.MLSD(SBStringList.TElStringList ResultList)
        {
            // ResultList is handed to the base as the same object. This forward neither creates
            // nor clears it, so the caller owns the list and sees whatever the base puts into it.
            base.MLSD(ResultList);
        }

        /// <see cref="TElSimpleFTPSClient.MLSD(System.Collections.ArrayList)"/>
        void IElSimpleFTPSClient.MLSD(System.Collections.ArrayList ResultList)
        {
            // This is the ArrayList form of the list-filling overload. The list object passes
            // through by reference, as in the TElStringList version.
            base.MLSD(ResultList);
        }

        /// <see cref="TElSimpleFTPSClient.MLSD(string)"/>
        void IElSimpleFTPSClient.MLSD(string Path)
        {
            // Path is forwarded without any result list. Any output then reaches the caller only
            // through what the base itself does, for example raising the data events wired below.
            base.MLSD(Path);
        }

        /// <see cref="TElSimpleFTPSClient.MLSD(string, SBStringList.TElStringList)"/>
        void IElSimpleFTPSClient.MLSD(string Path, SBStringList.TElStringList ResultList)
        {
            base.MLSD(Path, ResultList);
        }

        /// <see cref="TElSimpleFTPSClient.MLSD(string, System.Collections.ArrayList)"/>
        void IElSimpleFTPSClient.MLSD(string Path, System.Collections.ArrayList ResultList)
        {
            // This combines an explicit Path with a caller-owned ArrayList. The argument order
            // matches the base overload exactly, so no reordering happens here.
            base.MLSD(Path, ResultList);
        }

        /// <see cref="TElSimpleFTPSClient.MLST"/>
        bool IElSimpleFTPSClient.MLST(string Path, TElFTPFileInfo FileInfo)
        {
            // FileInfo is a caller-supplied object that the base may fill in. The bool result
            // comes straight from the base.
            return base.MLST(Path, FileInfo);
        }

        /// <see cref="TElSimpleFTPSClient.CreateCompletePath"/>
        void IElSimpleFTPSClient.CreateCompletePath(string Path)
        {
            // Path goes to the base unchanged. Compare this with MakeDir below, which forwards to
            // a different base method for a single directory.
            base.CreateCompletePath(Path);
        }

        /// <see cref="TElSimpleFTPSClient.NOOP"/>
        void IElSimpleFTPSClient.NOOP()
        {
            // This is a pure forward with no arguments and no result. It is useful on an open
            // session because it touches nothing else in this class.
            base.NOOP();
        }

        /// <see cref="TElSimpleFTPSClient.DirectoryExists"/>
        bool IElSimpleFTPSClient.DirectoryExists(string Path)
        {
            // The existence check is answered entirely by the base. This layer adds no caching, so
            // two calls in a row each go to the base.
            return base.DirectoryExists(Path);
        }

        /// <see cref="TElSimpleFTPSClient.FileExists"/>
        bool IElSimpleFTPSClient.FileExists(string AFilename)
        {
            return base.FileExists(AFilename);
        }

        /// <see cref="TElSimpleFTPSClient.GetFileSize"/>
        long IElSimpleFTPSClient.GetFileSize(string AFilename)
        {
            // The size is returned as a long, so file sizes above the int range pass through
            // without truncation in this layer.
            return base.GetFileSize(AFilename);
        }

        /// <see cref="TElSimpleFTPSClient.GetFileTime"/>
        DateTime IElSimpleFTPSClient.GetFileTime(string AFilename)
        {
            // Returns the DateTime exactly as the base produces it. No time-zone conversion
            // happens here.
            return base.GetFileTime(AFilename);
        }

        /// <see cref="TElSimpleFTPSClient.SetFileTime"/>
        bool IElSimpleFTPSClient.SetFileTime(string AFilename, DateTime NewDate)
        {
            // NewDate goes to the base unchanged and its bool result is returned. The
            // ExtMFMTSupported and ExtMDTMSupported flags below come from the same base object.
            return base.SetFileTime(AFilename, NewDate);
        }

        /// <see cref="TElSimpleFTPSClient.GetRemoteChecksum"/>
        string IElSimpleFTPSClient.GetRemoteChecksum(string AFileName, short CheckMethod, long StartPoint, long EndPoint)
        {
            // The remote checksum is asked of the base with CheckMethod and the
            // StartPoint..EndPoint range forwarded unchanged. It takes the same parameters as
            // GetLocalChecksum, so one method and range can be applied on both sides.
            return base.GetRemoteChecksum(AFileName, CheckMethod, StartPoint, EndPoint);
        }

        /// <see cref="TElSimpleFTPSClient.GetLocalChecksum"/>
        string IElSimpleFTPSClient.GetLocalChecksum(string AFileName, short CheckMethod, long StartPoint, long EndPoint)
        {
            // Mirrors the remote call for a local file. Both return strings from the base, so the
            // two results can be compared directly as strings.
            return base.GetLocalChecksum(AFileName, CheckMethod, StartPoint, EndPoint);
        }

        /// <see cref="TElSimpleFTPSClient.GetNameList()"/>
        void IElSimpleFTPSClient.GetNameList()
        {
            // Each listing overload here maps one-to-one onto the base overload with the same
            // parameters. Without a result list, output reaches the caller only through what the
            // base does, such as raising the data events below.
            base.GetNameList();
        }

        /// <see cref="TElSimpleFTPSClient.GetNameList(string)"/>
        void IElSimpleFTPSClient.GetNameList(string Parameters)
        {
            base.GetNameList(Parameters);
        }

        /// <see cref="TElSimpleFTPSClient.GetFileList()"/>
        void IElSimpleFTPSClient.GetFileList()
        {
            base.GetFileList();
        }

        /// <see cref="TElSimpleFTPSClient.GetFileList(string)"/>
        void IElSimpleFTPSClient.GetFileList(string Parameters)
        {
            // Parameters is a raw string handed to the base unchanged. Nothing here splits or
            // validates it.
            base.GetFileList(Parameters);
        }

        /// <see cref="TElSimpleFTPSClient.GetFileList(string, SBStringList.TElStringList)"/>
        void IElSimpleFTPSClient.GetFileList(string Parameters, SBStringList.TElStringList ResultList)
        {
            // The caller-owned TElStringList passes through as the same object, so the caller
            // reads the listing from it after the call returns.
            base.GetFileList(Parameters, ResultList);
        }

        /// <see cref="TElSimpleFTPSClient.GetFileList(string, System.Collections.ArrayList)"/>
        void IElSimpleFTPSClient.GetFileList(string Parameters, System.Collections.ArrayList ResultList)
        {
            // This is the ArrayList variant of the listing call. The list is not created or
            // cleared here.
            base.GetFileList(Parameters, ResultList);
        }

        /// <see cref="TElSimpleFTPSClient.ListDirectory(string, System.Collections.ArrayList, string, bool, bool, bool)"/>
        void IElSimpleFTPSClient.ListDirectory(string Path, System.Collections.ArrayList Listing, string Mask, bool CaseSensitive, bool IncludeFiles, bool IncludeDirectories)
        {
            // All six arguments pass straight to the base, including the mask, case sensitivity
            // and the file and directory filters. This overload takes no Recursive flag.
            base.ListDirectory(Path, Listing, Mask, CaseSensitive, IncludeFiles, IncludeDirectories);
        }

        /// <see cref="TElSimpleFTPSClient.ListDirectory(string, System.Collections.ArrayList, string, bool, bool, bool, bool)"/>
        void IElSimpleFTPSClient.ListDirectory(string Path, System.Collections.ArrayList Listing, string Mask, bool CaseSensitive, bool IncludeFiles, bool IncludeDirectories, bool Recursive)
        {
            // Identical to the previous overload plus Recursive, which is forwarded as given.
            // Listing is used by reference, so entries the base adds appear in the caller's list.
            base.ListDirectory(Path, Listing, Mask, CaseSensitive, IncludeFiles, IncludeDirectories, Recursive);
        }

        /// <see cref="TElSimpleFTPSClient.Open"/>
        void IElSimpleFTPSClient.Open()
        {
            // Opens the connection using whatever settings were placed on the base beforehand
            // through the setters below, such as Address, Port, UseSSL and SSLMode. This class
            // adds no checks of its own before delegating.
            base.Open();
        }

        /// <see cref="TElSimpleFTPSClient.InternalValidate"/>
        void IElSimpleFTPSClient.InternalValidate(ref SBX509.TSBCertificateValidity Validity, ref int Reason)
        {
            // Both arguments are passed by ref straight into the base. Any values the base assigns
            // to Validity or Reason are written into the caller's own variables, with no copy in
            // between.
            base.InternalValidate(ref Validity, ref Reason);
        }

        /// <see cref="TElSimpleFTPSClient.EstablishSSLSession"/>
        void IElSimpleFTPSClient.EstablishSSLSession()
        {
            // Forwards the TLS session setup with no arguments. The negotiated results can then be
            // read from CipherSuite, CompressionAlgorithm and Version.
            base.EstablishSSLSession();
        }

        /// <see cref="TElSimpleFTPSClient.Login"/>
        string IElSimpleFTPSClient.Login()
        {
            // Returns the base's string result unchanged. Credentials come from the Username,
            // Password and AccountInfo values already set on the base.
            return base.Login();
        }

        /// <see cref="TElSimpleFTPSClient.MakeDir"/>
        void IElSimpleFTPSClient.MakeDir(string Path)
        {
            // Creates a single directory through the base. CreateCompletePath above goes to a
            // different base method.
            base.MakeDir(Path);
        }

        /// <see cref="TElSimpleFTPSClient.MountStruct"/>
        void IElSimpleFTPSClient.MountStruct(string Path)
        {
            base.MountStruct(Path);
        }

        /// <see cref="TElSimpleFTPSClient.Receive(string)"/>
        void IElSimpleFTPSClient.Receive(string Filename)
        {
            // There are four Receive overloads: with or without a destination Stream, and with or
            // without a StartPos..EndPos range. Each matches a base overload with the same
            // parameters.
            base.Receive(Filename);
        }

        /// <see cref="TElSimpleFTPSClient.Receive(string, Stream)"/>
        void IElSimpleFTPSClient.Receive(string Filename, System.IO.Stream Stream)
        {
            // Stream passes through as the same object. Opening, positioning and disposing it
            // remain the caller's job, since nothing here touches it.
            base.Receive(Filename, Stream);
        }

        /// <see cref="TElSimpleFTPSClient.Receive(string, long, long)"/>
        void IElSimpleFTPSClient.Receive(string Filename, long StartPos, long EndPos)
        {
            // StartPos and EndPos go to the base unchanged. Any handling of an inverted or
            // negative range is whatever the base applies.
            base.Receive(Filename, StartPos, EndPos);
        }

        /// <see cref="TElSimpleFTPSClient.Receive(string, Stream, long, long)"/>
        void IElSimpleFTPSClient.Receive(string Filename, System.IO.Stream Stream, long StartPos, long EndPos)
        {
            // Combines the caller's Stream with an explicit byte range. The arguments are
            // forwarded in the same order the base overload declares them.
            base.Receive(Filename, Stream, StartPos, EndPos);
        }

        /// <see cref="TElSimpleFTPSClient.Reinitialize"/>
        void IElSimpleFTPSClient.Reinitialize()
        {
            base.Reinitialize();
        }

        /// <see cref="TElSimpleFTPSClient.RemoveDir"/>
        void IElSimpleFTPSClient.RemoveDir(string Path)
        {
            base.RemoveDir(Path);
        }

        /// <see cref="TElSimpleFTPSClient.Rename"/>
        void IElSimpleFTPSClient.Rename(string SourceFile, string DestFile)
        {
            // SourceFile and DestFile keep their order: the first is the existing name and the
            // second is the new one.
            base.Rename(SourceFile, DestFile);
        }

        /// <see cref="TElSimpleFTPSClient.RenegotiateCiphers"/>
        void IElSimpleFTPSClient.RenegotiateCiphers()
        {
            // Requests renegotiation from the base. Its outcome may show up through the
            // OnCiphersNegotiated and OnRenegotiationRequest events wired further down.
            base.RenegotiateCiphers();
        }

        /// <see cref="TElSimpleFTPSClient.SendCmd(string, short[])"/>
        short IElSimpleFTPSClient.SendCmd(string Command, short[] AcceptCodes)
        {
            // AcceptCodes is an array, so the base receives the same array object rather than a
            // copy. The short reply code comes straight back.
            return base.SendCmd(Command, AcceptCodes);
        }

        /// <see cref="TElSimpleFTPSClient.SendCmd(string, short[], short[])"/>
        short IElSimpleFTPSClient.SendCmd(string Command, short[] AcceptCodes, short[] IntermediateAcceptCodes)
        {
            // Adds a second array of intermediate codes. Both arrays are shared with the base by
            // reference, just as in the two-argument overload.
            return base.SendCmd(Command, AcceptCodes, IntermediateAcceptCodes);
        }

        /// <see cref="TElSimpleFTPSClient.Send(System.IO.Stream, string, long, long, bool, long)"/>
        void IElSimpleFTPSClient.Send(System.IO.Stream Stream, string FileName, long StartPos, long EndPos, bool Append, long RestartFrom)
        {
            // This is the fullest Send overload. The stream range, the Append flag and RestartFrom
            // all reach the base untouched.
            base.Send(Stream, FileName, StartPos, EndPos, Append, RestartFrom);
        }

        /// <see cref="TElSimpleFTPSClient.Send(System.IO.Stream, string, long)"/>
        void IElSimpleFTPSClient.Send(System.IO.Stream Stream, string FileName, long RestartFrom)
        {
            // Only RestartFrom is supplied. The stream-range and append values are left to
            // whatever the base overload uses for them.
            base.Send(Stream, FileName, RestartFrom);
        }

        /// <see cref="TElSimpleFTPSClient.Send(System.IO.Stream, string)"/>
        void IElSimpleFTPSClient.Send(System.IO.Stream Stream, string FileName)
        {
            // This is the shortest Send form. The Stream comes before FileName here, unlike the
            // Receive overloads, where the remote name comes first.
            base.Send(Stream, FileName);
        }

        /// <see cref="TElSimpleFTPSClient.DownloadFile(string, string)"/>
        void IElSimpleFTPSClient.DownloadFile(string RemoteFileName, string LocalFileName)
        {
            // Arguments are in remote-then-local order, which is the reverse of UploadFile.
            // Swapping them at a call site would compile, because both are strings.
            base.DownloadFile(RemoteFileName, LocalFileName);
        }

        /// <see cref="TElSimpleFTPSClient.DownloadFile(string, string, SBTypes.TSBFileTransferMode)"/>
        void IElSimpleFTPSClient.DownloadFile(string RemoteFileName, string LocalFileName, SBTypes.TSBFileTransferMode Mode)
        {
            // Adds the transfer Mode. It is still remote name first, then local name.
            base.DownloadFile(RemoteFileName, LocalFileName, Mode);
        }

        /// <see cref="TElSimpleFTPSClient.DownloadFile(string, string, SBTypes.TSBFileTransferMode, long)"/>
        void IElSimpleFTPSClient.DownloadFile(string RemoteFileName, string LocalFileName, SBTypes.TSBFileTransferMode Mode, long RestartFrom)
        {
            // Adds RestartFrom as a long offset. The value is forwarded unchanged.
            base.DownloadFile(RemoteFileName, LocalFileName, Mode, RestartFrom);
        }

        /// <see cref="TElSimpleFTPSClient.UploadFile(string, string)"/>
        void IElSimpleFTPSClient.UploadFile(string LocalFileName, string RemoteFileName)
        {
            // Arguments are in local-then-remote order, the mirror of DownloadFile. The compiler
            // cannot catch a swap, since both parameters are strings.
            base.UploadFile(LocalFileName, RemoteFileName);
        }

        /// <see cref="TElSimpleFTPSClient.UploadFile(string, string, SBTypes.TSBFileTransferMode)"/>
        void IElSimpleFTPSClient.UploadFile(string LocalFileName, string RemoteFileName, SBTypes.TSBFileTransferMode Mode)
        {
            base.UploadFile(LocalFileName, RemoteFileName, Mode);
        }

        /// <see cref="TElSimpleFTPSClient.UploadFile(string, string, SBTypes.TSBFileTransferMode, long)"/>
        void IElSimpleFTPSClient.UploadFile(string LocalFileName, string RemoteFileName, SBTypes.TSBFileTransferMode Mode, long RestartFrom)
        {
            // This is the upload form with a Mode and a RestartFrom offset. Both are forwarded
            // unchanged in base order.
            base.UploadFile(LocalFileName, RemoteFileName, Mode, RestartFrom);
        }

        /// <see cref="TElSimpleFTPSClient.DownloadStream"/>
        void IElSimpleFTPSClient.DownloadStream(string RemoteFileName, System.IO.Stream LocalStream, SBTypes.TSBFileTransferMode Mode, long RestartFrom)
        {
            // The remote name comes first, then the caller's Stream, which is not opened, rewound
            // or closed here.
            base.DownloadStream(RemoteFileName, LocalStream, Mode, RestartFrom);
        }

        /// <see cref="TElSimpleFTPSClient.UploadStream"/>
        void IElSimpleFTPSClient.UploadStream(System.IO.Stream LocalStream, string RemoteFileName, SBTypes.TSBFileTransferMode Mode, long RestartFrom)
        {
            // The stream comes first, then the remote name, mirroring DownloadStream. Mode and
            // RestartFrom pass through as given.
            base.UploadStream(LocalStream, RemoteFileName, Mode, RestartFrom);
        }

        /// <see cref="TElSimpleFTPSClient.DownloadFiles"/>
        void IElSimpleFTPSClient.DownloadFiles(string RemotePath, string RemoteMask, string LocalPath, SBTypes.TSBFileTransferMode Mode, bool CaseSensitive, SBTypes.TSBCaseConversion CaseConversion, bool Recursive)
        {
            // This bulk download has seven parameters and no CopyMode. Each parameter, including
            // case conversion and recursion, goes to the base unchanged.
            base.DownloadFiles(RemotePath, RemoteMask, LocalPath, Mode, CaseSensitive, CaseConversion, Recursive);
        }

        /// <see cref="TElSimpleFTPSClient.DownloadFiles"/>
        void IElSimpleFTPSClient.DownloadFiles(string RemotePath, string RemoteMask, string LocalPath, SBTypes.TSBFileTransferMode Mode, SBTypes.TSBFileCopyMode CopyMode, bool CaseSensitive, SBTypes.TSBCaseConversion CaseConversion, bool Recursive)
        {
            // Same as the seven-parameter overload, with CopyMode inserted after Mode in both the
            // interface and the base signature.
            base.DownloadFiles(RemotePath, RemoteMask, LocalPath, Mode, CopyMode, CaseSensitive, CaseConversion, Recursive);
        }

        /// <see cref="TElSimpleFTPSClient.UploadFiles"/>
        void IElSimpleFTPSClient.UploadFiles(string LocalPath, string LocalMask, string RemotePath, SBTypes.TSBFileTransferMode Mode, bool CaseSensitive, SBTypes.TSBCaseConversion CaseConversion, bool Recursive)
        {
            // This bulk upload takes local path and mask first, then the remote path, which is the
            // reverse of DownloadFiles.
            base.UploadFiles(LocalPath, LocalMask, RemotePath, Mode, CaseSensitive, CaseConversion, Recursive);
        }

        /// <see cref="TElSimpleFTPSClient.UploadFiles"/>
        void IElSimpleFTPSClient.UploadFiles(string LocalPath, string LocalMask, string RemotePath, SBTypes.TSBFileTransferMode Mode, SBTypes.TSBFileCopyMode CopyMode, bool CaseSensitive, SBTypes.TSBCaseConversion CaseConversion, bool Recursive)
        {
            // The upload form with a CopyMode, inserted in the same position as in the
            // DownloadFiles overload.
            base.UploadFiles(LocalPath, LocalMask, RemotePath, Mode, CopyMode, CaseSensitive, CaseConversion, Recursive);
        }

        /// <see cref="TElSimpleFTPSClient.RemoveFile"/>
        void IElSimpleFTPSClient.RemoveFile(string Filename)
        {
            base.RemoveFile(Filename);
        }

        /// <see cref="TElSimpleFTPSClient.RemoveFiles"/>
        void IElSimpleFTPSClient.RemoveFiles(string Path, string Mask, bool CaseSensitive, bool Recursive)
        {
            // Removal is done by path and mask. CaseSensitive and Recursive are forwarded as
            // given, so the matching rules are those of the base.
            base.RemoveFiles(Path, Mask, CaseSensitive, Recursive);
        }

        /// <see cref="TElSimpleFTPSClient.RemoveFiles(SBStringList.TElStringList)"/>
        void IElSimpleFTPSClient.RemoveFiles(SBStringList.TElStringList List)
        {
            // Removes by an explicit TElStringList. The list object is shared with the base, not
            // copied.
            base.RemoveFiles(List);
        }

        /// <see cref="TElSimpleFTPSClient.RemoveFiles(string[])"/>
        void IElSimpleFTPSClient.RemoveFiles(string[] List)
        {
            // The string array form. The array reference passes straight to the base overload.
            base.RemoveFiles(List);
        }

        /// <see cref="TElSimpleFTPSClient.CipherSuite"/>
        short IElSimpleFTPSClient.CipherSuite
        {
            // This is read-only through the interface because there is no setter. The value is
            // whatever the base reports, typically after a session has been set up.
            get { return base.CipherSuite; }
        }

        /// <see cref="TElSimpleFTPSClient.CompressionAlgorithm"/>
        short IElSimpleFTPSClient.CompressionAlgorithm
        {
            get { return base.CompressionAlgorithm; }
        }

        /// <see cref="TElSimpleFTPSClient.Version"/>
        short IElSimpleFTPSClient.Version
        {
            // The singular Version is a read-only value from the base. The plural Versions further
            // down is settable, so the two are different properties.
            get { return base.Version; }
        }

        /// <see cref="TElSimpleFTPSClient.Active"/>
        bool IElSimpleFTPSClient.Active
        {
            // A read-only view of the base's Active flag. The interface gives no way to set it
            // directly.
            get { return base.Active; }
        }

        /// <see cref="TElSimpleFTPSClient.LastReceivedReply"/>
        string IElSimpleFTPSClient.LastReceivedReply
        {
            // Returns the base's last reply string. Because it is a single value, a later
            // command's reply replaces what an earlier one left.
            get { return base.LastReceivedReply; }
        }

        /// <see cref="TElSimpleFTPSClient.ModeZSupported"/>
        bool IElSimpleFTPSClient.ModeZSupported
        {
            // This and the Ext...Supported flags that follow are read-only booleans taken straight
            // from the base. Setting UseFEATCmd below only stores a value on the same object, and
            // nothing here derives these flags.
            get { return base.ModeZSupported; }
        }

        /// <see cref="TElSimpleFTPSClient.ExtMLSTSupported"/>
        bool IElSimpleFTPSClient.ExtMLSTSupported
        {
            get { return base.ExtMLSTSupported; }
        }

        /// <see cref="TElSimpleFTPSClient.ExtMDTMSupported"/>
        bool IElSimpleFTPSClient.ExtMDTMSupported
        {
            get { return base.ExtMDTMSupported; }
        }

        /// <see cref="TElSimpleFTPSClient.ExtMFMTSupported"/>
        bool IElSimpleFTPSClient.ExtMFMTSupported
        {
            get { return base.ExtMFMTSupported; }
        }

        /// <see cref="TElSimpleFTPSClient.ExtSIZESupported"/>
        bool IElSimpleFTPSClient.ExtSIZESupported
        {
            get { return base.ExtSIZESupported; }
        }

        /// <see cref="TElSimpleFTPSClient.ExtRESTSupported"/>
        bool IElSimpleFTPSClient.ExtRESTSupported
        {
            get { return base.ExtRESTSupported; }
        }

        /// <see cref="TElSimpleFTPSClient.ExtXCRCSupported"/>
        bool IElSimpleFTPSClient.ExtXCRCSupported
        {
            get { return base.ExtXCRCSupported; }
        }

        /// <see cref="TElSimpleFTPSClient.ExtXMD5Supported"/>
        bool IElSimpleFTPSClient.ExtXMD5Supported
        {
            get { return base.ExtXMD5Supported; }
        }

        /// <see cref="TElSimpleFTPSClient.ExtXSHA1Supported"/>
        bool IElSimpleFTPSClient.ExtXSHA1Supported
        {
            get { return base.ExtXSHA1Supported; }
        }

        /// <see cref="TElSimpleFTPSClient.ExtOPTSUTF8Supported"/>
        bool IElSimpleFTPSClient.ExtOPTSUTF8Supported
        {
            get { return base.ExtOPTSUTF8Supported; }
        }

        /// <see cref="TElSimpleFTPSClient.ExtHOSTSupported"/>
        bool IElSimpleFTPSClient.ExtHOSTSupported
        {
            get { return base.ExtHOSTSupported; }
        }

        /// <see cref="TElSimpleFTPSClient.LocalNewLineConvention"/>
        byte[] IElSimpleFTPSClient.LocalNewLineConvention
        {
            // Neither the getter nor the setter copies the byte array, so the interface hands over
            // whatever reference the base property returns or accepts.
            get { return base.LocalNewLineConvention; }
            set { base.LocalNewLineConvention = value; }
        }

        /// <see cref="TElSimpleFTPSClient.UsingIPv6"/>
        bool IElSimpleFTPSClient.UsingIPv6
        {
            // This read-only UsingIPv6 is separate from the settable UseIPv6 further down. This
            // class does not tie the two together.
            get { return base.UsingIPv6; }
        }

        /// <see cref="TElSimpleFTPSClient.WebTunnelResult"/>
        int IElSimpleFTPSClient.WebTunnelResult
        {
            // An int result read from the base, with no setter. It sits alongside the
            // UseWebTunneling settings further down.
            get { return base.WebTunnelResult; }
        }

        /// <see cref="TElSimpleFTPSClient.RemoteHost"/>
        string IElSimpleFTPSClient.RemoteHost
        {
            // RemoteHost and RemoteIP are both read-only strings from the base. This class does
            // not link either one to the settable Address property.
            get { return base.RemoteHost; }
        }

        /// <see cref="TElSimpleFTPSClient.RemoteIP"/>
        string IElSimpleFTPSClient.RemoteIP
        {
            get { return base.RemoteIP; }
        }

        /// <see cref="TElSimpleFTPSClient.TotalBytesSent"/>
        long IElSimpleFTPSClient.TotalBytesSent
        {
            // These four long counters are read-only. Nothing here resets them; any reset is up to
            // the base.
            get { return base.TotalBytesSent; }
        }

        /// <see cref="TElSimpleFTPSClient.TotalBytesReceived"/>
        long IElSimpleFTPSClient.TotalBytesReceived
        {
            get { return base.TotalBytesReceived; }
        }

        /// <see cref="TElSimpleFTPSClient.TotalDataBytesSent"/>
        long IElSimpleFTPSClient.TotalDataBytesSent
        {
            get { return base.TotalDataBytesSent; }
        }

        /// <see cref="TElSimpleFTPSClient.TotalDataBytesReceived"/>
        long IElSimpleFTPSClient.TotalDataBytesReceived
        {
            get { return base.TotalDataBytesReceived; }
        }

        /// <summary>
        /// Read-only access to the base's command socket object. Without a setter, callers can work
        /// with the object that is returned but cannot replace it through the interface.
        /// </summary>
        SBSocket.TElSocket IElSimpleFTPSClient.Socket
        {
            get { return base.Socket; }
        }

        /// <summary>
        /// Like Socket, this is read-only and returns whatever object the base holds at the time of
        /// the call.
        /// </summary>
        SBSocket.TElSocket IElSimpleFTPSClient.DataSocket
        {
            get { return base.DataSocket; }
        }

        /// <summary>
        /// Gives read-only access to the settings object. Changes made to that object go to the
        /// instance the base returned.
        /// </summary>
        SBSocket.TElSocketSettings IElSimpleFTPSClient.SocketSettings
        {
            get { return base.SocketSettings; }
        }

        /// <see cref="TElSimpleFTPSClient.Address"/>
        string IElSimpleFTPSClient.Address
        {
            // Plain pass-through in both directions. This class does not validate or trim the host
            // string.
            get { return base.Address; }
            set { base.Address = value; }
        }

        /// <see cref="TElSimpleFTPSClient.AuthCmd"/>
        short IElSimpleFTPSClient.AuthCmd
        {
            // AuthCmd is a short code stored on the base unchanged. Its meaning and valid range
            // are defined by the base component.
            get { return base.AuthCmd; }
            set { base.AuthCmd = value; }
        }

        /// <see cref="TElSimpleFTPSClient.Port"/>
        int IElSimpleFTPSClient.Port
        {
            // The int port is forwarded as given. This layer adds no 1–65535 check.
            get { return base.Port; }
            set { base.Port = value; }
        }

        /// <see cref="TElSimpleFTPSClient.Username"/>
        string IElSimpleFTPSClient.Username
        {
            get { return base.Username; }
            set { base.Username = value; }
        }

        /// <see cref="TElSimpleFTPSClient.Password"/>
        string IElSimpleFTPSClient.Password
        {
            // The password is written directly to the base. It is not stored or cleared by this
            // class.
            get { return base.Password; }
            set { base.Password = value; }
        }

        /// <see cref="TElSimpleFTPSClient.VirtualHostName"/>
        string IElSimpleFTPSClient.VirtualHostName
        {
            get { return base.VirtualHostName; }
            set { base.VirtualHostName = value; }
        }

        /// <see cref="TElSimpleFTPSClient.AccountInfo"/>
        string IElSimpleFTPSClient.AccountInfo
        {
            get { return base.AccountInfo; }
            set { base.AccountInfo = value; }
        }

        /// <see cref="TElSimpleFTPSClient.PassiveMode"/>
        bool IElSimpleFTPSClient.PassiveMode
        {
            // This flag goes straight into the base. AdjustPasvAddress below is a separate flag on
            // the same object.
            get { return base.PassiveMode; }
            set { base.PassiveMode = value; }
        }

        /// <see cref="TElSimpleFTPSClient.SRPUsername"/>
        string IElSimpleFTPSClient.SRPUsername
        {
            // SRPUsername and SRPPassword are separate from Username and Password. Both pairs live
            // on the same base instance.
            get { return base.SRPUsername; }
            set { base.SRPUsername = value; }
        }

        /// <see cref="TElSimpleFTPSClient.SRPPassword"/>
        string IElSimpleFTPSClient.SRPPassword
        {
            get { return base.SRPPassword; }
            set { base.SRPPassword = value; }
        }

        /// <see cref="TElSimpleFTPSClient.TransferType"/>
        short IElSimpleFTPSClient.TransferType
        {
            // TransferType is a short stored on the base. The Mode arguments taken by the upload
            // and download methods are a separate enum type.
            get { return base.TransferType; }
            set { base.TransferType = value; }
        }

        /// <see cref="TElSimpleFTPSClient.UseIPv6"/>
        bool IElSimpleFTPSClient.UseIPv6
        {
            get { return base.UseIPv6; }
            set { base.UseIPv6 = value; }
        }

        /// <see cref="TElSimpleFTPSClient.UseSSL"/>
        bool IElSimpleFTPSClient.UseSSL
        {
            // Sets whether TLS is used. This works together with SSLMode and EncryptDataChannel,
            // all of which are read by the same base object.
            get { return base.UseSSL; }
            set { base.UseSSL = value; }
        }

        /// <see cref="TElSimpleFTPSClient.ModeZ"/>
        bool IElSimpleFTPSClient.ModeZ
        {
            get { return base.ModeZ; }
            set { base.ModeZ = value; }
        }

        /// <see cref="TElSimpleFTPSClient.ModeZLevel"/>
        byte IElSimpleFTPSClient.ModeZLevel
        {
            // ModeZLevel is a byte, so the type limits it to 0–255. Any tighter range is up to the
            // base.
            get { return base.ModeZLevel; }
            set { base.ModeZLevel = value; }
        }

        /// <see cref="TElSimpleFTPSClient.Versions"/>
        short IElSimpleFTPSClient.Versions
        {
            // This is the settable plural Versions, a short, as opposed to the read-only singular
            // Version above.
            get { return base.Versions; }
            set { base.Versions = value; }
        }

        /// <see cref="TElSimpleFTPSClient.CertStorage"/>
        SBCustomCertStorage.TElCustomCertStorage IElSimpleFTPSClient.CertStorage
        {
            // Two separate storages are exposed here: CertStorage and ClientCertStorage below.
            // Each is assigned to the base by reference.
            get { return base.CertStorage; }
            set { base.CertStorage = value; }
        }

        /// <see cref="TElSimpleFTPSClient.ClientCertStorage"/>
        SBCustomCertStorage.TElCustomCertStorage IElSimpleFTPSClient.ClientCertStorage
        {
            get { return base.ClientCertStorage; }
            set { base.ClientCertStorage = value; }
        }

        /// <see cref="TElSimpleFTPSClient.SSLMode"/>
        SBSSLCommon.TSBSSLMode IElSimpleFTPSClient.SSLMode
        {
            get { return base.SSLMode; }
            set { base.SSLMode = value; }
        }

        /// <see cref="TElSimpleFTPSClient.EncryptDataChannel"/>
        bool IElSimpleFTPSClient.EncryptDataChannel
        {
            // Forwarded as a bool. It is separate from UseSSL, so both can be set independently
            // through the interface.
            get { return base.EncryptDataChannel; }
            set { base.EncryptDataChannel = value; }
        }

        /// <see cref="TElSimpleFTPSClient.FTPBufferSize"/>
        int IElSimpleFTPSClient.FTPBufferSize
        {
            // The int buffer size reaches the base unchanged, with no minimum enforced here.
            get { return base.FTPBufferSize; }
            set { base.FTPBufferSize = value; }
        }

        /// <see cref="TElSimpleFTPSClient.ProxySettings"/>
        TElFTPProxySettings IElSimpleFTPSClient.ProxySettings
        {
            // A reference to the settings object is stored on the base.
            // UseProxySettingsForDataChannel further down is a separate flag.
            get { return base.ProxySettings; }
            set { base.ProxySettings = value; }
        }

        /// <see cref="TElSimpleFTPSClient.TransferTimeout"/>
        int IElSimpleFTPSClient.TransferTimeout
        {
            // TransferTimeout and SocketTimeout are two separate int settings, each forwarded
            // unchanged. The units are those of the base.
            get { return base.TransferTimeout; }
            set { base.TransferTimeout = value; }
        }

        /// <see cref="TElSimpleFTPSClient.SocketTimeout"/>
        int IElSimpleFTPSClient.SocketTimeout
        {
            get { return base.SocketTimeout; }
            set { base.SocketTimeout = value; }
        }

        /// <see cref="TElSimpleFTPSClient.Extensions"/>
        SBSSLCommon.TElClientSSLExtensions IElSimpleFTPSClient.Extensions
        {
            // Read-only, but it returns the base's extensions object, which callers can then work
            // with.
            get { return base.Extensions; }
        }

        /// <see cref="TElSimpleFTPSClient.PeerExtensions"/>
        SBSSLCommon.TElCustomSSLExtensions IElSimpleFTPSClient.PeerExtensions
        {
            // A read-only view of the extensions the base holds for the peer. It is available
            // alongside the OnExtensionsReceived event.
            get { return base.PeerExtensions; }
        }

        /// <see cref="TElSimpleFTPSClient.CommandSocketBinding"/>
        SBSocket.TElClientSocketBinding IElSimpleFTPSClient.CommandSocketBinding
        {
            // The command and data socket bindings are separate properties. Each binding object is
            // passed to the base by reference.
            get { return base.CommandSocketBinding; }
            set { base.CommandSocketBinding = value; }
        }

        /// <see cref="TElSimpleFTPSClient.DataSocketBinding"/>
        SBSocket.TElClientSocketBinding IElSimpleFTPSClient.DataSocketBinding
        {
            get { return base.DataSocketBinding; }
            set { base.DataSocketBinding = value; }
        }

        /// <see cref="TElSimpleFTPSClient.FileSystemAdapter"/>
        SBCustomFSAdapter.TElCustomFileSystemAdapter IElSimpleFTPSClient.FileSystemAdapter
        {
            // Setting this replaces the adapter object the base uses. The setter forwards the
            // reference unchanged.
            get { return base.FileSystemAdapter; }
             set { base.FileSystemAdapter = value; }
        }

        /// <see cref="TElSimpleFTPSClient.PortKnock"/>
        SBPortKnock.TElPortKnock IElSimpleFTPSClient.PortKnock
        {
            // Stores a port-knock object on the base by reference. The getter returns the base's
            // current value.
            get { return base.PortKnock; }
            set { base.PortKnock = value; }
        }

        /// <see cref="TElSimpleFTPSClient.TransferKeepAliveInterval"/>
        int IElSimpleFTPSClient.TransferKeepAliveInterval
        {
            // An int interval forwarded in both directions without conversion.
            get { return base.TransferKeepAliveInterval; }
            set { base.TransferKeepAliveInterval = value; }
        }

        /// <see cref="TElSimpleFTPSClient.ListenTimeout"/>
        int IElSimpleFTPSClient.ListenTimeout
        {
            get { return base.ListenTimeout; }
            set { base.ListenTimeout = value; }
        }

        /// <see cref="TElSimpleFTPSClient.UseSIZECmd"/>
        bool IElSimpleFTPSClient.UseSIZECmd
        {
            // UseSIZECmd and UseFEATCmd are plain flags on the base. The related Ext...Supported
            // values above are read-only, and this class does not set them.
            get { return base.UseSIZECmd; }
            set { base.UseSIZECmd = value; }
        }

        /// <see cref="TElSimpleFTPSClient.UseFEATCmd"/>
        bool IElSimpleFTPSClient.UseFEATCmd
        {
            get { return base.UseFEATCmd; }
            set { base.UseFEATCmd = value; }
        }

        /// <see cref="TElSimpleFTPSClient.AdjustPasvAddress"/>
        bool IElSimpleFTPSClient.AdjustPasvAddress
        {
            get { return base.AdjustPasvAddress; }
            set { base.AdjustPasvAddress = value; }
        }

        /// <see cref="TElSimpleFTPSClient.UseSSLSessionResumption"/>
        bool IElSimpleFTPSClient.UseSSLSessionResumption
        {
            // A bool passed through to the base. It is separate from the
            // RenegotiationAttackPreventionMode enum below.
            get { return base.UseSSLSessionResumption; }
            set { base.UseSSLSessionResumption = value; }
        }

        /// <see cref="TElSimpleFTPSClient.RenegotiationAttackPreventionMode"/>
        SBSSLCommon.TSBRenegotiationAttackPreventionMode IElSimpleFTPSClient.RenegotiationAttackPreventionMode
        {
            get { return base.RenegotiationAttackPreventionMode; }
            set { base.RenegotiationAttackPreventionMode = value; }
        }

        /// <see cref="TElSimpleFTPSClient.IncomingSpeedLimit"/>
        int IElSimpleFTPSClient.IncomingSpeedLimit
        {
            // IncomingSpeedLimit and OutgoingSpeedLimit are independent int settings. Zero and
            // negative values are not filtered here.
            get { return base.IncomingSpeedLimit; }
            set { base.IncomingSpeedLimit = value; }
        }

        /// <see cref="TElSimpleFTPSClient.OutgoingSpeedLimit"/>
        int IElSimpleFTPSClient.OutgoingSpeedLimit
        {
            get { return base.OutgoingSpeedLimit; }
            set { base.OutgoingSpeedLimit = value; }
        }

        /// <see cref="TElSimpleFTPSClient.ConcurrentConnections"/>
        int IElSimpleFTPSClient.ConcurrentConnections
        {
            // ConcurrentConnections and MinSizeForConcurrentDownload are read by the base
            // together. This layer forwards each on its own without cross-checking them.
            get { return base.ConcurrentConnections; }
            set { base.ConcurrentConnections = value; }
        }

        /// <see cref="TElSimpleFTPSClient.MinSizeForConcurrentDownload"/>
        long IElSimpleFTPSClient.MinSizeForConcurrentDownload
        {
            get { return base.MinSizeForConcurrentDownload; }
            set { base.MinSizeForConcurrentDownload = value; }
        }

        /// <see cref="TElSimpleFTPSClient.Options"/>
        int IElSimpleFTPSClient.Options
        {
            // Options is a plain int, and SSLOptions below is a short. Both are stored on the base
            // as given, so combining flags is up to the caller.
            get { return base.Options; }
            set { base.Options = value; }
        }

        /// <see cref="TElSimpleFTPSClient.SSLOptions"/>
        short IElSimpleFTPSClient.SSLOptions
        {
            get { return base.SSLOptions; }
            set { base.SSLOptions = value; }
        }

        /// <see cref="TElSimpleFTPSClient.QuoteParameters"/>
        SBTypes.TSBParamQuoteMode IElSimpleFTPSClient.QuoteParameters
        {
            // QuoteParameters and QuoteParamChar are set separately. This class does not check
            // that the character fits the chosen mode.
            get { return base.QuoteParameters; }
            set { base.QuoteParameters = value; }
        }

        /// <see cref="TElSimpleFTPSClient.QuoteParamChar"/>
        char IElSimpleFTPSClient.QuoteParamChar
        {
            get { return base.QuoteParamChar; }
            set { base.QuoteParamChar = value; }
        }

        /// <see cref="TElSimpleFTPSClient.SocksAuthentication"/>
        int IElSimpleFTPSClient.SocksAuthentication
        {
            // The Socks settings that follow are independent pass-throughs. UseSocks is a separate
            // flag, and this class never sets it on its own when the server or port changes.
            get { return base.SocksAuthentication; }
            set { base.SocksAuthentication = value; }
        }

        /// <see cref="TElSimpleFTPSClient.SocksPassword"/>
        string IElSimpleFTPSClient.SocksPassword
        {
            get { return base.SocksPassword; }
            set { base.SocksPassword = value; }
        }

        /// <see cref="TElSimpleFTPSClient.SocksPort"/>
        int IElSimpleFTPSClient.SocksPort
        {
            get { return base.SocksPort; }
            set { base.SocksPort = value; }
        }

        /// <see cref="TElSimpleFTPSClient.SocksResolveAddress"/>
        bool IElSimpleFTPSClient.SocksResolveAddress
        {
            get { return base.SocksResolveAddress; }
            set { base.SocksResolveAddress = value; }
        }

        /// <see cref="TElSimpleFTPSClient.SocksServer"/>
        string IElSimpleFTPSClient.SocksServer
        {
            get { return base.SocksServer; }
            set { base.SocksServer = value; }
        }

        /// <see cref="TElSimpleFTPSClient.SocksUserCode"/>
        string IElSimpleFTPSClient.SocksUserCode
        {
            get { return base.SocksUserCode; }
            set { base.SocksUserCode = value; }
        }

        /// <see cref="TElSimpleFTPSClient.SocksVersion"/>
        int IElSimpleFTPSClient.SocksVersion
        {
            get { return base.SocksVersion; }
            set { base.SocksVersion = value; }
        }

        /// <see cref="TElSimpleFTPSClient.UseSocks"/>
        bool IElSimpleFTPSClient.UseSocks
        {
            get { return base.UseSocks; }
            set { base.UseSocks = value; }
        }

        /// <see cref="TElSimpleFTPSClient.UseWebTunneling"/>
        bool IElSimpleFTPSClient.UseWebTunneling
        {
            // UseWebTunneling is a flag, and the WebTunnel address, port, authentication and
            // credential properties next to it are stored separately on the base.
            get { return base.UseWebTunneling; }
            set { base.UseWebTunneling = value; }
        }

        /// <see cref="TElSimpleFTPSClient.WebTunnelAddress"/>
        string IElSimpleFTPSClient.WebTunnelAddress
        {
            get { return base.WebTunnelAddress; }
            set { base.WebTunnelAddress = value; }
        }

        /// <see cref="TElSimpleFTPSClient.WebTunnelAuthentication"/>
        int IElSimpleFTPSClient.WebTunnelAuthentication
        {
            get { return base.WebTunnelAuthentication; }
            set { base.WebTunnelAuthentication = value; }
        }

        /// <see cref="TElSimpleFTPSClient.WebTunnelPassword"/>
        string IElSimpleFTPSClient.WebTunnelPassword
        {
            get { return base.WebTunnelPassword; }
            set { base.WebTunnelPassword = value; }
        }

        /// <see cref="TElSimpleFTPSClient.WebTunnelPort"/>
        int IElSimpleFTPSClient.WebTunnelPort
        {
            get { return base.WebTunnelPort; }
            set { base.WebTunnelPort = value; }
        }

        /// <see cref="TElSimpleFTPSClient.WebTunnelUserId"/>
        string IElSimpleFTPSClient.WebTunnelUserId
        {
            get { return base.WebTunnelUserId; }
            set { base.WebTunnelUserId = value; }
        }

        /// <see cref="TElSimpleFTPSClient.WebTunnelRequestHeaders"/> 
        SBStringList.TElStringList IElSimpleFTPSClient.WebTunnelRequestHeaders
        {
            // There is no setter, but the returned TElStringList is the base's own object, so
            // headers can be added to it through the interface.
            get { return base.WebTunnelRequestHeaders; }
        }

        /// <see cref="TElSimpleFTPSClient.WebTunnelResponseHeaders"/> 
        SBStringList.TElStringList IElSimpleFTPSClient.WebTunnelResponseHeaders
        {
            // Read-only response headers from the base, read from the same object that the base
            // holds.
            get { return base.WebTunnelResponseHeaders; }
        }

        /// <see cref="TElSimpleFTPSClient.WebTunnelResponseBody"/>
        string IElSimpleFTPSClient.WebTunnelResponseBody
        {
            // The response body string comes from the base after tunnelling, together with the
            // WebTunnelResult code above.
            get { return base.WebTunnelResponseBody; }
        }

        /// <see cref="TElSimpleFTPSClient.UseProxySettingsForDataChannel"/>
        bool IElSimpleFTPSClient.UseProxySettingsForDataChannel
        {
            get { return base.UseProxySettingsForDataChannel; }
            set { base.UseProxySettingsForDataChannel = value; }
        }

        /// <see cref="TElSimpleFTPSClient.PreserveExistingFileTimes"/>
        bool IElSimpleFTPSClient.PreserveExistingFileTimes
        {
            // The flags that follow each map one-to-one onto base properties. They are read by the
            // base during bulk and single-file transfers.
            get { return base.PreserveExistingFileTimes; }
            set { base.PreserveExistingFileTimes = value; }
        }

        /// <see cref="TElSimpleFTPSClient.CopyEmptyDirs"/>
        bool IElSimpleFTPSClient.CopyEmptyDirs
        {
            get { return base.CopyEmptyDirs; }
            set { base.CopyEmptyDirs = value; }
        }

        /// <see cref="TElSimpleFTPSClient.DeleteFailedDownloads"/>
        bool IElSimpleFTPSClient.DeleteFailedDownloads
        {
            get { return base.DeleteFailedDownloads; }
            set { base.DeleteFailedDownloads = value; }
        }

        /// <see cref="TElSimpleFTPSClient.RemoteCharset"/>
        string IElSimpleFTPSClient.RemoteCharset
        {
            // The charset name is forwarded as a string. This layer does not check it against
            // known encodings.
            get { return base.RemoteCharset; }
            set { base.RemoteCharset = value; }
        }

        /// <see cref="TElSimpleFTPSClient.DNS"/>
        SBSocket.TElDNSSettings IElSimpleFTPSClient.DNS
        {
            // Stores the DNS settings object on the base by reference. It relates to the
            // OnDNSResolve and OnDNSKey events below.
            get { return base.DNS; }
            set { base.DNS = value; }
        }

        /// <see cref="TElSimpleFTPSClient.OperationErrorHandling"/>
        SBTypes.TSBOperationErrorHandling IElSimpleFTPSClient.OperationErrorHandling
        {
            // The error-handling enum is passed through unchanged. It affects how the base reacts
            // when an operation fails.
            get { return base.OperationErrorHandling; }
            set { base.OperationErrorHandling = value; }
        }

        /// <see cref="TElSimpleFTPSClient.Tag"/>
        object IElSimpleFTPSClient.Tag
        {
            // Tag is an arbitrary object that the base keeps for callers. Nothing in this class
            // reads it.
            get { return base.Tag; }
            set { base.Tag = value; }
        }

        /// <see cref="TElSimpleFTPSClient.IsDisposed"/>
        bool IElSimpleFTPSClient.IsDisposed
        {
            // Read-only. Because all calls delegate to the same base object, this flag describes
            // that object.
            get { return base.IsDisposed; }
        }

        /// <see cref="TElSimpleFTPSClient.Container"/>
        System.ComponentModel.IContainer IElSimpleFTPSClient.Container
        {
            get { return base.Container; }
        }

        /// <summary>
        /// Each event accessor adds or removes the handler directly on the base event. This class
        /// keeps no handler list of its own, so subscriptions made through the interface and
        /// through the base type end up in the same place.
        /// </summary>
        event TSBFTPSTextDataEvent IElSimpleFTPSClient.OnTextDataLine
        {
            add { base.OnTextDataLine += value; }
            remove { base.OnTextDataLine -= value; }
        }

        event TSBFTPSTextDataAsStringEvent IElSimpleFTPSClient.OnTextDataLineAsString
        {
            add { base.OnTextDataLineAsString += value; }
            remove { base.OnTextDataLineAsString -= value; }
        }

        event TSBFTPSBinaryDataEvent IElSimpleFTPSClient.OnBinaryData
        {
            add { base.OnBinaryData += value; }
            remove { base.OnBinaryData -= value; }
        }

        /// <summary>
        /// Certificate validation handlers attach to the base event. This sits alongside the
        /// InternalValidate method above, which uses ref parameters.
        /// </summary>
        event SBX509.TSBCertificateValidateEvent IElSimpleFTPSClient.OnCertificateValidate
        {
            add { base.OnCertificateValidate += value; }
            remove { base.OnCertificateValidate -= value; }
        }

        event SBSSLClient.TSBCertificateNeededExEvent IElSimpleFTPSClient.OnCertificateNeededEx
        {
            add { base.OnCertificateNeededEx += value; }
            remove { base.OnCertificateNeededEx -= value; }
        }

        event SBUtils.TNotifyEvent IElSimpleFTPSClient.OnCiphersNegotiated
        {
            add { base.OnCiphersNegotiated += value; }
            remove { base.OnCiphersNegotiated -= value; }
        }

        /// <summary>
        /// TLS error handlers go straight to the base event, with no filtering in between.
        /// </summary>
        event SBSSLCommon.TSBErrorEvent IElSimpleFTPSClient.OnSSLError
        {
            add { base.OnSSLError += value; }
            remove { base.OnSSLError -= value; }
        }

        event SBSSLClient.TSBCertificateStatusEvent IElSimpleFTPSClient.OnCertificateStatus
        {
            add { base.OnCertificateStatus += value; }
            remove { base.OnCertificateStatus -= value; }
        }

        event SBSSLCommon.TSBExtensionsReceivedEvent IElSimpleFTPSClient.OnExtensionsReceived
        {
            add { base.OnExtensionsReceived += value; }
            remove { base.OnExtensionsReceived -= value; }
        }

        event SBSSLCommon.TSBExtensionsPreparedEvent IElSimpleFTPSClient.OnExtensionsPrepared
        {
            add { base.OnExtensionsPrepared += value; }
            remove { base.OnExtensionsPrepared -= value; }
        }

        event SBSSLClient.TSBClientKeyNeededEvent IElSimpleFTPSClient.OnKeyNeeded
        {
            add { base.OnKeyNeeded += value; }
            remove { base.OnKeyNeeded -= value; }
        }

        event TSBFTPSRenegotiationRequestEvent IElSimpleFTPSClient.OnRenegotiationRequest
        {
            add { base.OnRenegotiationRequest += value; }
            remove { base.OnRenegotiationRequest -= value; }
        }

        /// <summary>
        /// Progress handlers are attached to the base event as given. This class does not throttle
        /// them.
        /// </summary>
        event SBUtils.TSBProgressEvent IElSimpleFTPSClient.OnProgress
        {
            add { base.OnProgress += value; }
            remove { base.OnProgress -= value; }
        }

        /// <summary>
        /// The four control-channel events have byte-based and string-based variants. Each accessor
        /// forwards only to the base event of the same name.
        /// </summary>
        event TSBFTPSTextDataEvent IElSimpleFTPSClient.OnControlSend
        {
            add { base.OnControlSend += value; }
            remove { base.OnControlSend -= value; }
        }

        event TSBFTPSTextDataEvent IElSimpleFTPSClient.OnControlReceive
        {
            add { base.OnControlReceive += value; }
            remove { base.OnControlReceive -= value; }
        }

        event TSBFTPSTextDataAsStringEvent IElSimpleFTPSClient.OnControlSendAsString
        {
            add { base.OnControlSendAsString += value; }
            remove { base.OnControlSendAsString -= value; }
        }

        event TSBFTPSTextDataAsStringEvent IElSimpleFTPSClient.OnControlReceiveAsString
        {
            add { base.OnControlReceiveAsString += value; }
            remove { base.OnControlReceiveAsString -= value; }
        }

        /// <summary>
        /// The created, logged-in and destroyed inner-client events share one delegate type but are
        /// three separate base events.
        /// </summary>
        event TSBFTPSInnerClientEvent IElSimpleFTPSClient.OnInnerClientCreated
        {
            add { base.OnInnerClientCreated += value; }
            remove { base.OnInnerClientCreated -= value; }
        }

        event TSBFTPSInnerClientEvent IElSimpleFTPSClient.OnInnerClientLoggedIn
        {
            add { base.OnInnerClientLoggedIn += value; }
            remove { base.OnInnerClientLoggedIn -= value; }
        }

        event TSBFTPSInnerClientEvent IElSimpleFTPSClient.OnInnerClientDestroyed
        {
            add { base.OnInnerClientDestroyed += value; }
            remove { base.OnInnerClientDestroyed -= value; }
        }

        event SBDNSSECTypes.TSBDNSKeyNeededEvent IElSimpleFTPSClient.OnDNSKeyNeeded
        {
            add { base.OnDNSKeyNeeded += value; }
            remove { base.OnDNSKeyNeeded -= value; }
        }

        event SBDNSSECTypes.TSBDNSKeyValidateEvent IElSimpleFTPSClient.OnDNSKeyValidate
        {
            add { base.OnDNSKeyValidate += value; }
            remove { base.OnDNSKeyValidate -= value; }
        }

        event SBSocket.TSBDNSResolveEvent IElSimpleFTPSClient.OnDNSResolve
        {
            add { base.OnDNSResolve += value; }
            remove { base.OnDNSResolve -= value; }
        }

        /// <summary>
        /// OnFileOperation and OnFileOperationResult are separate base events, each forwarded on
        /// its own.
        /// </summary>
        event TElFTPFileOperationEvent IElSimpleFTPSClient.OnFileOperation
        {
            add { base.OnFileOperation += value; }
            remove { base.OnFileOperation -= value; }
        }

        event TElFTPFileOperationResultEvent IElSimpleFTPSClient.OnFileOperationResult
        {
            add { base.OnFileOperationResult += value; }
            remove { base.OnFileOperationResult -= value; }
        }

        /// <summary>
        /// Handlers attach straight to the base event. This class does not rename anything itself.
        /// </summary>
        event TSBFTPSFileNameChangeNeededEvent IElSimpleFTPSClient.OnFileNameChangeNeeded
        {
            add { base.OnFileNameChangeNeeded += value; }
            remove { base.OnFileNameChangeNeeded -= value; }
        }

        /// <summary>
        /// Forwards to the base Free. Once freed, IsDisposed above reports the base object's state.
        /// </summary>
        void IElSimpleFTPSClient.Free()
        {
            base.Free();
        }
        #endregion
    }
}
