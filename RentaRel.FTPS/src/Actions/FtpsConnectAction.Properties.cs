/*
 * Names the property keys of the FTPS Connect action and keeps its connection object and
 * termination flag. The keys are grouped as server and login, certificate, TLS session and
 * compression, timeouts, transfer modes, allowed protocol versions, proxy and speed limits. Every
 * key's value equals its constant name without the Property prefix.
 */
namespace RentaRel.FTPS.Actions
{
  internal sealed partial class FtpsConnectAction
  {
    #region Property names

    /// <summary>
    /// ConnectionName, DetailedLogging and LogNonFatalSsl have the same values as the keys of the
    /// same names in FtpsBaseAction.
    /// </summary>
    private const string PropertyConnectionName = "ConnectionName";
    private const string PropertyDetailedLogging = "DetailedLogging";
    private const string PropertyLogNonFatalSsl = "LogNonFatalSsl";
    private const string PropertyServer = "Server";
    private const string PropertyPort = "Port";
    private const string PropertyUsername = "Username";
    private const string PropertyToken = "Token";
    private const string PropertyCertFile = "CertFile";
    private const string PropertyCertToken = "CertToken";
    /// <summary>
    /// Settings, proxy and speed limits each have their own UseGlobal switch.
    /// </summary>
    private const string PropertyUseGlobalSettings = "UseGlobalSettings";
    private const string PropertyUseSSLSessionResumption = "UseSSLSessionResumption";
    private const string PropertyUseCompression = "UseCompression";
    private const string PropertyCompressionLevel = "CompressionLevel";
    private const string PropertyListenTimeout = "ListenTimeout";
    private const string PropertySocketTimeout = "SocketTimeout";
    private const string PropertyTransferTimeout = "TransferTimeout";
    private const string PropertyAuthMode = "AuthMode";
    private const string PropertyPassiveMode = "PassiveMode";
    private const string PropertyImplicitSsl = "ImplicitSsl";
    private const string PropertyEncryptDataChannel = "EncryptDataChannel";
    private const string PropertyAsciiTransferMode = "AsciiTransferMode";
    private const string PropertyAllowSelfSigned = "AllowSelfSigned";
    /// <summary>
    /// One switch per protocol version, from SSL 2 through TLS 1.2.
    /// </summary>
    private const string PropertyAllowSsl2 = "AllowSsl2";
    private const string PropertyAllowSsl3 = "AllowSsl3";
    private const string PropertyAllowTls1 = "AllowTls1";
    private const string PropertyAllowTls11 = "AllowTls11";
    private const string PropertyAllowTls12 = "AllowTls12";
    private const string PropertyUseProxy = "UseProxy";
    private const string PropertyUseGlobalProxy = "UseGlobalProxy";
    private const string PropertyProxyHost = "ProxyHost";
    private const string PropertyProxyPort = "ProxyPort";
    private const string PropertyProxyUsername = "ProxyUsername";
    private const string PropertyProxyToken = "ProxyToken";
    private const string PropertyProxyType = "ProxyType";
    private const string PropertyUseGlobalSpeedLimits = "UseGlobalSpeedLimits";
    /// <summary>
    /// Incoming and outgoing limits are each a switch, a value and a unit.
    /// </summary>
    private const string PropertyLimitIncoming = "LimitIncoming";
    private const string PropertyIncomingValue = "IncomingValue";
    private const string PropertyIncomingUnit = "IncomingUnit";
    private const string PropertyLimitOutgoing = "LimitOutgoing";
    private const string PropertyOutgoingValue = "OutgoingValue";
    private const string PropertyOutgoingUnit = "OutgoingUnit";

    #endregion

    /// <summary>Registered under the connection name while the action is loaded, then shared with later actions.</summary>
    private readonly FTPSObject _connectionObject;

    /// <summary>
    /// Separate from FtpsBaseAction's private flag of the same name.
    /// </summary>
    private bool _terminated;

    public override string ActionName
    {
      // The fixed display name of the action.
      get { return "FTPS Connect"; }
    }
  }
}
