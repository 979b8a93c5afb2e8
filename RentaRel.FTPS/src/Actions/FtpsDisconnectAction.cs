/*
 * Closes the connection object supplied by FtpsBaseAction and reports success. OnExecute returns
 * true whenever Disconnect does not throw, and OnValidate adds no checks of its own.
 */
#region Using Directives

using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;
using RentaRel.FTPS.Actions;

#endregion

namespace RentaRel.FTPS.Actions
{
  internal sealed class FtpsDisconnectAction : FtpsBaseAction
  {
    #region Overridden Methods

    public override string ActionName
    {
      get
      {
        return "FTPS Disconnect";
      }
    }

    public override bool OnExecute( FTPSObject connectionObject )
    {
      connectionObject.Disconnect();

      SendMessage( "Disconnected", MessageType.Success );

      return true;
    }

    public override void OnValidate( ICustomActionValidateContext validationContext )
    {
      // nothing to do... connection validated by framework
    }
    #endregion
}
}
