/*
 * Deletes one remote directory over an already open FTPS connection, optionally with its contents.
 * OnValidate checks the unexpanded Directory property when the action is configured. OnExecute
 * expands the property, calls the connection, and turns each outcome into a message and a true or
 * false result.
 */
using System;
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;
using RentaRel.FTPS;
using SBSimpleFTPS;

namespace RentaRel.FTPS.Actions
{
  internal sealed class FtpsRemoveDirectoryAction : FtpsBaseAction
  {
    #region  Private members
    #region Get Plugin Properties

    private string Directory
    {
      get { return ExpandProperty(PropertyDirectory);  }
    }
    #endregion

    #endregion


    #region Implement abstract properties & methods
    public override string ActionName { get { return "FTPS Remove Directory"; } }


    public override bool OnExecute(FTPSObject connectionObject)
    {
      // Directory expands the property on every read, so the check and the later call each expand
      // it separately.
      if (string.IsNullOrEmpty(Directory))
      {
        SendMessage("Directory value is empty.", MessageType.Error);
        return false;
      }

      // The "recursive" flag is passed to the connection unchanged, so whether contents are
      // deleted is up to the FTPS library.
      var recursive = Properties.get_PropertyAsBoolean("recursive");

      try
      {
         connectionObject.RemoveDirectory(Directory, recursive);
         SendMessage("Removed directory successfully", MessageType.Success);
         return true;
      }
      catch (EElFTPSUnacceptedReplyError)
      {
        // For a rejected server reply, the server's last reply text is reported rather than the
        // exception message, since that text carries the server's reason.
        SendMessage("Remove directory failed. " + connectionObject.GetLastReply(), MessageType.Error);
        return false;
      }
      catch (Exception ex)
      {
        SendMessage("Remove directory failed. " + ex.Message, MessageType.Error);
        return false;
      }

    }

    public override void OnValidate(ICustomActionValidateContext validationContext)
    {
      // Validation reads the raw property text, so a value that only becomes empty after expansion
      // passes here and is caught in OnExecute instead.
      if (string.IsNullOrEmpty(GetString(PropertyDirectory)))
      {
        SendValidationError(PropertyDirectory, "No directory specified to remove.");
      }


    }
    #endregion

  }
}
