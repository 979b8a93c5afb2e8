/*
 * Renames one remote file over an open FTPS connection, from the expanded source name to the
 * expanded destination name. OnValidate flags missing raw property values at configuration time.
 * OnExecute checks that both values are still non-empty after expansion, then makes a single
 * rename call. Each outcome becomes a message and a true or false result.
 */
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;
using RentaRel.FTPS;
using SBSimpleFTPS;

namespace RentaRel.FTPS.Actions
{
  internal sealed class FtpsRenameFileAction : FtpsBaseAction
  {
    #region  Private members
    #region Get Plugin Properties

    private string SourceFile
    {
      get { return ExpandProperty(PropertySourceFile); }
    }

    private string DestinationFile
    {
      get { return ExpandProperty(PropertyDestFile); }
    }

    #endregion

    #endregion

    #region Implement abstract properties & methods

    public override string ActionName { get { return "FTPS Rename File"; } }


    public override bool OnExecute(FTPSObject connectionObject)
    {

      // Both names are checked before any server call, so an empty value never reaches the
      // connection.
      if ( string.IsNullOrEmpty(SourceFile) )
      {
        SendMessage("Source file value is empty", MessageType.Error);
        return false;
      }

      if ( string.IsNullOrEmpty(DestinationFile) )
      {
        SendMessage("Destination file value is empty", MessageType.Error);
        return false;
      }

      try
      {
        // Only two exception types are caught below. Any other exception propagates out of
        // OnExecute to the caller.
        connectionObject.RenameFile(SourceFile, DestinationFile);
        SendMessage("File renamed successfully", MessageType.Success);
        return true;
      }
      catch (EElFTPSUnacceptedReplyError)
      {
        // A rejected server reply is reported with the server's last reply text, which explains
        // why the rename was refused.
        SendMessage("File rename failed. " + connectionObject.GetLastReply(), MessageType.Error);
        return false;
      }
      catch (FtpsOperationException ftpex)
      {
        SendMessage("File rename failed. " + ftpex.Message, MessageType.Error);
        return false;
      }
    }

    public override void OnValidate(ICustomActionValidateContext validationContext)
    {
      // Both checks always run, so a configuration missing both names gets two validation errors
      // rather than stopping at the first.
      var sourceFile = GetString(PropertySourceFile);
      var destFile = GetString(PropertyDestFile);

      if ( string.IsNullOrEmpty( sourceFile ) )
      {
        SendValidationError("Source File", "No source file specified");
      }
 
      if ( string.IsNullOrEmpty(destFile) )
      {
        SendValidationError("Destination File", "No destination file specified");
      }
  
    }
    #endregion
  }
}
