/*
 * Connects an FTPS session. Execute reads each setting from this action's own properties or, when
 * the global flags are set, from the shared options through FtpsOptionsHelper. It copies them onto
 * one connection object and calls Connect on it. While Execute runs, the object's events go to
 * handlers that log messages, hide the password in sent commands, report SSL errors and cancel
 * progress once a stop is signalled or OnTerminate has fired. At design time PropertiesChanged
 * keeps that object registered with the project object service under a name unique within its
 * category.
 */
#region Using Directives

using System;
using System.IO;
using System.Text.RegularExpressions;

using SBSimpleFTPS;

using RentaRel.CustomActionApi;

using RentaRel.FTPS.Utilities;
using RentaRel.FTPS.Events;
using RentaRel.FTPS.Actions;

#endregion

namespace RentaRel.FTPS.Actions
{
  internal sealed partial class FtpsConnectAction : StandardAction
  {
    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <b>FtpsConnectAction</b>.
    /// </summary>
    public FtpsConnectAction()
    {
      // Created once per action and reused by every Execute. PropertiesChanged replaces the
      // placeholder name and registers the object whenever its name differs from ConnectionName.
      _connectionObject = new FTPSObject( "No Name" );
      // The handler only sets _terminated, which ActionStoppedByUser reads so that
      // OnProgressChanged can cancel work already under way.
      OnTerminate += FTPSConnectAction_OnTerminate;
    }

    #endregion

    #region Overridden Methods

    /// <summary>
    /// Returns true only when Connect completes. A failed RuntimeValidate returns false before any
    /// handler is attached, and exceptions from reading settings or connecting are logged and also
    /// give false.
    /// </summary>
    public override bool Execute()
    {
      // Cleared on each run so that a termination from an earlier run does not cancel this one.
      _terminated = false;

      if ( !RuntimeValidate() )
        return false;

      // Subscribed before the settings are copied so messages raised while they are applied are
      // logged; removed again in the finally block, which also runs when a setting is refused.
      _connectionObject.ConnectionMessage += OnConnectionMessage;
      try
      {
        _connectionObject.MessageSent += OnMessageSent;
        _connectionObject.SslError += OnSslError;
        _connectionObject.ControlReceived += OnControlReceived;
        _connectionObject.ControlSent += OnControlSend;
        _connectionObject.ProgressChanged += OnProgressChanged;

        // Every getter read below expands or decrypts its value at this point. A bad setting, such
        // as a compression level of 12 or an unknown proxy type, throws inside this try and is
        // reported like a failed connection.
        try
        {
          _connectionObject.Server = Server;
          _connectionObject.Port = Port;
          _connectionObject.Username = Username;
          _connectionObject.Password = Password;
          _connectionObject.CertificateFile = CertFile;
          _connectionObject.CertificatePassword = CertPassword;
          _connectionObject.UseSSLSessionResumption = UseSSLSessionResumption;
          _connectionObject.UseCompression = UseCompression;
          _connectionObject.CompressionLevel = CompressionLevel;
          _connectionObject.ListenTimeout = ListenTimeout;
          _connectionObject.SocketTimeout = SocketTimeout;
          _connectionObject.TransferTimeout = TransferTimeout;
          _connectionObject.PassiveMode = PassiveMode;
          _connectionObject.ImplicitSsl = ImplicitSsl;
          _connectionObject.EncryptData = EncryptDataChannel;
          // The action stores an ASCII flag and the connection takes the opposite, so ASCII true
          // sets BinaryTransfer to false.
          _connectionObject.BinaryTransfer = !AsciiTransferMode;
          _connectionObject.AllowSelfSignedCerts = AllowSelfSigned;
          _connectionObject.AllowSsl2 = AllowSsl2;
          _connectionObject.AllowSsl3 = AllowSsl3;
          _connectionObject.AllowTls1 = AllowTls1;
          _connectionObject.AllowTls11 = AllowTls11;
          _connectionObject.AllowTls12 = AllowTls12;
          _connectionObject.AuthMode = AuthMode;
          _connectionObject.UseProxy = UseProxy;
      
          // Proxy details are only read when proxying is on, so ProxyType, which throws on an
          // unknown name, is never parsed otherwise.
          if ( UseProxy )
          {
            _connectionObject.ProxyHost = ProxyHost;
            _connectionObject.ProxyPort = ProxyPort;
            _connectionObject.ProxyUser = ProxyUsername;
            _connectionObject.ProxyPassword = ProxyPassword;
            _connectionObject.ProxyType = ProxyType;
          }

          _connectionObject.Connect();
          SendMessage( "FTPS Connection established successfully", MessageType.Success );
          return true;
        }
        catch ( EElFTPSUnacceptedReplyError )
        {
          // For this exception type the server's last reply is appended instead of the exception
          // message, so the log shows the server's own text.
          SendMessage( "Unable to connect to FTPS Server. " + _connectionObject.GetLastReply(), MessageType.Error );
          return false;
        }
        catch ( Exception Except )
        {
          SendMessage( "Unable to connect to FTPS Server. " + Except.Message, MessageType.Error );
          return false;
        }
      }
      finally
      {
        // Detached on every path, including after a failed connect, so the next Execute does not
        // add second subscriptions and log each event twice.
        _connectionObject.MessageSent -= OnMessageSent;
        _connectionObject.SslError -= OnSslError;
        _connectionObject.ControlReceived -= OnControlReceived;
        _connectionObject.ControlSent -= OnControlSend;
        _connectionObject.ProgressChanged -= OnProgressChanged;
        _connectionObject.ConnectionMessage -= OnConnectionMessage;
      }
    }

    /// <summary>
    /// Design-time check that reports problems through SendValidationError or the helper instead of
    /// returning a result. The proxy checks run only when UseProxy is set.
    /// </summary>
    public override void Validate()
    {
      // check that the server value is valid
      if ( UseGlobalSettings )
        FtpsOptionsHelper.ValidateServerSettings( ValidateContext );
      else if ( string.IsNullOrEmpty( GetString ( PropertyServer ) ) )
        SendValidationError( PropertyServer, "No FTPS server specified" );

      if ( !UseProxy )
        return;

      if ( UseGlobalProxy )
      {
        FtpsOptionsHelper.ValidateProxySettings( ValidateContext );
      }
      else
      {
        // Only the host is checked for an action-level proxy; an invalid proxy type is only caught
        // when Execute reads it.
        if ( string.IsNullOrEmpty( GetString( PropertyProxyHost ) ) )
          SendValidationError( "Proxy Host", "No proxy host specified" );
      }
    }

    /// <summary>
    /// Running the rename logic on load registers the connection object under the stored name as
    /// soon as the action is loaded.
    /// </summary>
    public override void Loaded()
    {
      PropertiesChanged();
    }

    /// <summary>
    /// Unregisters the object, renames it, makes the name unique in its category, writes the result
    /// back to ConnectionName and registers it again. Because of the write-back, a repeat call
    /// finds equal names and does nothing.
    /// </summary>
    public override void PropertiesChanged()
    {
      // has the connection name changed?
      if ( _connectionObject.Name != this.ConnectionName )
      {
        // unregister the old object
        DesignTimeContext.ProjectObjectService.UnRegisterObject( _connectionObject );
        _connectionObject.Name = ConnectionName;

        // An empty name takes a fixed default before the duplicate check, so the default also gets
        // prefixed if it is already taken.
        if ( string.IsNullOrEmpty( _connectionObject.Name ) )
          _connectionObject.Name = "Unamed Connection";

        // Prefixes until the name is unique: with 'Main' and 'Copy of Main' both registered,
        // 'Main' becomes 'Copy of Copy of Main'.
        while ( DesignTimeContext.ProjectObjectService.IsDuplicateObject( _connectionObject.Name, _connectionObject.Category ) )
          _connectionObject.Name = "Copy of " + _connectionObject.Name;

        // store the new name
        ConnectionName = _connectionObject.Name;

        // re-register under the new name
        DesignTimeContext.ProjectObjectService.RegisterObject( _connectionObject );
      }
    }

    #endregion

    #region Private Properties

    /// <summary>
    /// Not expanded, because PropertiesChanged compares it directly with the object's name and
    /// stores the de-duplicated name back through the setter.
    /// </summary>
    private string ConnectionName
    {
      get
      {
        return GetString( PropertyConnectionName );
      }

      set
      {
        SetProperty( PropertyConnectionName, value );
      }
    }

    /// <summary>
    /// The unboxing casts in this and the other flag and number getters throw if the stored value
    /// is missing or of another type.
    /// </summary>
    private bool DetailedLogging
    {
      get
      {
        return ( bool ) GetProperty( PropertyDetailedLogging );
      }
    }

    private bool LogNonFatalSslError
    {
      get
      {
        return ( bool ) GetProperty( PropertyLogNonFatalSsl );
      }
    }

    private int ListenTimeout
    {
      get
      {
        return ( int ) GetProperty( PropertyListenTimeout );
      }
    }

    private int SocketTimeout
    {
      get
      {
        return ( int ) GetProperty( PropertySocketTimeout );
      }
    }

    private int TransferTimeout
    {
      get
      {
        return ( int ) GetProperty( PropertyTransferTimeout );
      }
    }

    private bool UseCompression
    {
      get
      {
        return ( bool ) GetProperty( PropertyUseCompression );
      }
    }

    /// <summary>
    /// Only 0 to 9 is accepted; any other value throws.
    /// </summary>
    private byte CompressionLevel
    {
      get
      {
        byte result;

        // The value is checked through its string form, so a stored 5 or "5" passes, while "-1",
        // "12" or "abc" fail and throw.
        if ( byte.TryParse( GetProperty( PropertyCompressionLevel ).ToString(), out result ) && result <= 9 )
          return result;

        throw new FtpsOperationException( "Invalid compression level. Must be between 0 and 9 (inclusive)" );
      }
    }

    private bool UseGlobalSettings
    {
      get
      {
        return ( bool ) GetProperty( PropertyUseGlobalSettings );
      }
    }

    /// <summary>
    /// With UseGlobalSettings set, the shared option replaces this action's own value. The same
    /// switch governs each connection setting below, while the proxy settings switch on
    /// UseGlobalProxy.
    /// </summary>
    private string Server
    {
      get
      {
        if ( !UseGlobalSettings )
          return ExpandProperty( PropertyServer );
        else
          return FtpsOptionsHelper.GetStringPropertyExpanded( Context, "GlobalServer" );
      }
    }

    private int Port
    {
      get
      {
        // Convert.ToInt32 accepts a stored string as well as a number, unlike the direct int casts
        // used by the other integer getters.
        if ( !UseGlobalSettings )
          return Convert.ToInt32( GetProperty( PropertyPort ) );
        else
          return FtpsOptionsHelper.GetIntegerProperty( Context, "GlobalPort" );
      }
    }

    private string Username
    {
      get
      {
        if ( !UseGlobalSettings )
          return ExpandProperty( PropertyUsername );
        else
          return FtpsOptionsHelper.GetStringPropertyExpanded( Context, "GlobalUsername" );
      }
    }

    private string Password
    {
      get
      {
        string pass;

        if ( !UseGlobalSettings )
          pass = GetString( PropertyToken );
        else
          pass = FtpsOptionsHelper.GetStringProperty( Context, "GlobalToken" );

        // The stored token is decrypted first and expanded after, so an expression in the
        // plain-text password is resolved. The certificate and proxy passwords follow the same
        // order.
        pass = Context.DecryptString( pass );

        return ExpandExpression( pass );
      }
    }

    private string CertFile
    {
      get
      {
        // Trimmed so that a whitespace-only path counts as no certificate in RuntimeValidate.
        if ( !UseGlobalSettings )
          return ExpandProperty( PropertyCertFile ).Trim();
        else
          return FtpsOptionsHelper.GetStringPropertyExpanded( Context, "GlobalCertFile" ).Trim();
      }
    }

    private string CertPassword
    {
      get
      {
        string pass;

        if ( !UseGlobalSettings )
          pass = GetString( PropertyCertToken );
        else
          pass = FtpsOptionsHelper.GetStringProperty( Context, "GlobalCertToken" );

        pass = Context.DecryptString( pass );

        return ExpandExpression( pass );
      }
    }

    private bool UseSSLSessionResumption
    {
      get
      {
        return ( bool ) GetProperty( PropertyUseSSLSessionResumption );
      }
    }

    /// <summary>
    /// Passed to the connection as the raw stored number, with no range check here.
    /// </summary>
    private int AuthMode
    {
      get
      {
        if ( !UseGlobalSettings )
          return ( int ) GetProperty( PropertyAuthMode );
        else
          return FtpsOptionsHelper.GetIntegerProperty( Context, "GlobalAuthMode" );
      }
    }

    private bool PassiveMode
    {
      get
      {
        if ( !UseGlobalSettings )
          return ( bool ) GetProperty( PropertyPassiveMode );
        else
          return FtpsOptionsHelper.GetBooleanProperty( Context, "GlobalPassiveMode" );
      }
    }

    private bool ImplicitSsl
    {
      get
      {
        if ( !UseGlobalSettings )
          return ( bool ) GetProperty( PropertyImplicitSsl );
        else
          return FtpsOptionsHelper.GetBooleanProperty( Context, "GlobalImplicitSSL" );
      }
    }

    private bool EncryptDataChannel
    {
      get
      {
        if ( !UseGlobalSettings )
          return ( bool ) GetProperty( PropertyEncryptDataChannel );
        else
          return FtpsOptionsHelper.GetBooleanProperty( Context, "GlobalEncryptDataChannel" );
      }
    }

    private bool AsciiTransferMode
    {
      get
      {
        if ( !UseGlobalSettings )
          return ( bool ) GetProperty( PropertyAsciiTransferMode );
        else
          return FtpsOptionsHelper.GetBooleanProperty( Context, "GlobalAsciiTransferMode" );
      }
    }

    private bool AllowSelfSigned
    {
      get
      {
        if ( !UseGlobalSettings )
          return ( bool ) GetProperty( PropertyAllowSelfSigned );
        else
          return FtpsOptionsHelper.GetBooleanProperty( Context, "GlobalAllowSelfSigned" );
      }
    }

    private bool AllowSsl2
    {
      get
      {
        if ( !UseGlobalSettings )
          return ( bool ) GetProperty( PropertyAllowSsl2 );
        else
          return FtpsOptionsHelper.GetBooleanProperty( Context, "GlobalAllowSSL2" );
      }
    }

    private bool AllowSsl3
    {
      get
      {
        if ( !UseGlobalSettings )
          return ( bool ) GetProperty( PropertyAllowSsl3 );
        else
          return FtpsOptionsHelper.GetBooleanProperty( Context, "GlobalAllowSSL3" );
      }
    }

    private bool AllowTls1
    {
      get
      {
        if ( !UseGlobalSettings )
          return ( bool ) GetProperty( PropertyAllowTls1 );
        else
          return FtpsOptionsHelper.GetBooleanProperty( Context, "GlobalAllowTLS1" );
      }
    }

    private bool AllowTls11
    {
      get
      {
        if ( !UseGlobalSettings )
          return ( bool ) GetProperty( PropertyAllowTls11 );
        else
          return FtpsOptionsHelper.GetBooleanProperty( Context, "GlobalAllowTLS11" );
      }
    }

    private bool AllowTls12
    {
      get
      {
        if ( !UseGlobalSettings )
          return ( bool ) GetProperty( PropertyAllowTls12 );
        else
          return FtpsOptionsHelper.GetBooleanProperty( Context, "GlobalAllowTLS12" );
      }
    }

    /// <summary>
    /// This flag and UseGlobalProxy are always read from the action itself, never from the global
    /// options.
    /// </summary>
    private bool UseProxy
    {
      get
      {
        return ( bool ) GetProperty( PropertyUseProxy );
      }
    }

    private bool UseGlobalProxy
    {
      get
      {
        return ( bool ) GetProperty( PropertyUseGlobalProxy );
      }
    }

    private string ProxyHost
    {
      get
      {
        if ( !UseGlobalProxy )
          return ExpandProperty( PropertyProxyHost );
        else
          return FtpsOptionsHelper.GetStringPropertyExpanded( Context, "GlobalProxyHost" );
      }
    }

    /// <summary>
    /// Cast directly, so the action-level proxy port must be stored as an int.
    /// </summary>
    private int ProxyPort
    {
      get
      {
        if ( !UseGlobalProxy )
          return ( int ) GetProperty( PropertyProxyPort );
        else
          return FtpsOptionsHelper.GetIntegerProperty( Context, "GlobalProxyPort" );
      }
    }

    private string ProxyUsername
    {
      get
      {
        if ( !UseGlobalProxy )
          return ExpandProperty( PropertyProxyUsername );
        else
          return FtpsOptionsHelper.GetStringPropertyExpanded( Context, "GlobalProxyUsername" );
      }
    }

    /// <summary>
    /// The global branch reads the global proxy token, as the other proxy settings read theirs.
    /// </summary>
    private string ProxyPassword
    {
      get
      {
        string pass;

        if ( !UseGlobalProxy )
          pass = GetString( PropertyProxyToken );
        else
          pass = FtpsOptionsHelper.GetStringProperty( Context, "GlobalProxyToken" );

        pass = Context.DecryptString( pass );

        return ExpandExpression( pass );
      }
    }

    private FtpsProxyType ProxyType
    {
      get
      {
        string proxyType;

        if ( !UseGlobalProxy )
          proxyType = ExpandProperty( PropertyProxyType );
        else
          proxyType = FtpsOptionsHelper.GetStringPropertyExpanded( Context, "GlobalProxyType" );

        // Matching ignores case, so 'userpass' gives UserPass. Any other text, an empty one
        // included, throws, and Execute reports it as a connection failure.
        switch ( proxyType.ToUpper() )
        {
          case "NONE":
            return FtpsProxyType.None;

          case "USERSITE":
            return FtpsProxyType.UserSite;

          case "SITE":
            return FtpsProxyType.Site;

          case "OPEN":
            return FtpsProxyType.Open;

          case "USERPASS":
            return FtpsProxyType.UserPass;

          case "TRANSPARENT":
            return FtpsProxyType.Transparent;

          default:
            throw new FtpsOperationException( "Invalid proxy type '" + proxyType + "'" );
        }
      }
    }

    private bool UseGlobalSpeedLimits
    {
      get
      {
        return ( bool ) GetProperty( PropertyUseGlobalSpeedLimits );
      }
    }

    private bool UseIncomingLimit
    {
      get
      {
        return ( bool ) GetProperty( PropertyLimitIncoming );
      }
    }

    private int IncomingLimit
    {
      get
      {
        return ( int ) GetProperty( PropertyIncomingValue );
      }
    }

    private bool UseOutgoingLimit
    {
      get
      {
        return ( bool ) GetProperty( PropertyLimitOutgoing );
      }
    }

    private int OutgoingLimit
    {
      get
      {
        return ( int ) GetProperty( PropertyOutgoingValue );
      }
    }

    /// <summary>
    /// Accepts 'KB/s' or 'MB/s' in any case; any other unit throws. OutgoingUnit below applies the
    /// same rule.
    /// </summary>
    private SizeUnit IncomingUnit
    {
      get
      {
        string inVal = ExpandProperty( PropertyIncomingUnit );

        switch ( inVal.ToUpper() )
        {
          case "KB/S":
            return SizeUnit.Kilobytes;

          case "MB/S":
            return SizeUnit.Megabytes;

          default:
            throw new FtpsOperationException( "Invalid incoming speed unit '" + inVal + "'" );
        }
      }
    }

    private SizeUnit OutgoingUnit
    {
      get
      {
        string outVal = ExpandProperty( PropertyOutgoingUnit );

        switch ( outVal.ToUpper() )
        {
          case "KB/S":
            return SizeUnit.Kilobytes;

          case "MB/S":
            return SizeUnit.Megabytes;

          default:
            throw new FtpsOperationException( "Invalid outgoing speed unit '" + outVal + "'" );
        }
      }
    }

    private bool ActionStoppedByUser
    {
      get
      {
        // Stop() has been called or the user has clicked stop - just return true if so
        return Context.IsStopSignalled || _terminated;
      }
    }

    #endregion

    #region Private Methods

    private void OnControlReceived( object sender, ControlReceiveEventArgs e )
    {
      if ( DetailedLogging )
        SendMessage( "RECEIVE: " + e.Command, MessageType.Detailed );
    }

    private void OnControlSend( object sender, ControlSendEventArgs e )
    {
      // Returns before touching Password when detailed logging is off, since that getter decrypts
      // and expands on each read.
      if ( !DetailedLogging )
        return;

      // Password is escaped so that characters such as '.' or '+' match literally. A PASS command
      // carrying the current password is logged with it hidden, and any other command is logged
      // verbatim.
      Regex passRegex = new Regex (@"PASS\s" + Regex.Escape( Password ), RegexOptions.IgnoreCase);

      if ( passRegex.Match( e.Command ).Success )
        SendMessage( "SEND: PASS [Password Suppressed]", MessageType.Detailed );
      else
        SendMessage( "SEND: " + e.Command, MessageType.Detailed );
    }

    /// <summary>
    /// Library messages are logged at Detailed level whether or not DetailedLogging is set.
    /// </summary>
    private void OnMessageSent( object sender, MessageSentEventArgs e )
    {
      SendMessage( e.Message, MessageType.Detailed ); 
    }

    /// <summary>
    /// Setting Cancel lets the library abort the running operation once a stop is signalled or the
    /// action has been terminated.
    /// </summary>
    private void OnProgressChanged( object sender, ProgressChangedEventArgs e )
    {
      // check if the user wanted to interupt us...
      if ( ActionStoppedByUser )
        e.Cancel = true;
    }

    /// <summary>
    /// Fatal errors are always logged as errors. Non-fatal ones are logged as warnings only when
    /// LogNonFatalSslError is set, and are otherwise dropped.
    /// </summary>
    private void OnSslError( object sender, SslErrorEventArgs e )
    {
      if ( e.Fatal )
      {
        SendMessage( "A fatal " + ( e.Remote ? PropertyServer : "Client" ) + " side SSL error occured: " + FTPSErrorCodeHelper.GetSSLErrorReason( e.ErrorCode ), MessageType.Error );
        return;
      }

      if ( LogNonFatalSslError )
      {
        SendMessage( "A non-fatal " + ( e.Remote ? PropertyServer : "Client" ) + " side SSL error occured: " + FTPSErrorCodeHelper.GetSSLErrorReason( e.ErrorCode ), MessageType.Warning );
        return;
      }
    }

    /// <summary>
    /// Keeps the library's own message type rather than forcing Detailed.
    /// </summary>
    private void OnConnectionMessage( object sender, ConnectionMessageEventArgs e )
    {
      SendMessage( e.Message, e.Type );
    }

    private void FTPSConnectAction_OnTerminate( object sender, EventArgs e )
    {
      _terminated = true;
    }

    /// <summary>
    /// Performs actions relating to any runtime errors related to
    /// values set on the action.
    /// </summary>
    private bool RuntimeValidate()
    {
      // server value *should* be valid but just check to make 
      // sure the actions haven't been sabotaged...
      if ( string.IsNullOrEmpty( Server ) )
      {
        SendMessage( "Server value is empty", MessageType.Error );
        return false;
      }
  
      // check certificate file exists
      if ( ! string.IsNullOrEmpty( CertFile ) && !File.Exists ( CertFile ) )
      {
        // An empty path means no certificate and passes; only a non-empty path that is not an
        // existing file stops the run.
        SendMessage( "Certificate file '" + CertFile + "' does not exist", MessageType.Error );
        return false;
      }
      return true;
    }
    #endregion
  }
}
