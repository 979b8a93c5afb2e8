/*
 * Sends one raw command over an open FTPS connection and succeeds only if the server's reply code
 * is in a configured list. The list is parsed from a comma-separated property into short values,
 * logged, and handed to the connection, which raises EElFTPSUnacceptedReplyError for any other
 * code. On success the reply text is logged and, if an output variable name is set, stored in that
 * variable.
 */
using System;
using System.Collections.Generic;
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;
using RentaRel.FTPS;
using SBSimpleFTPS;

namespace RentaRel.FTPS.Actions
{
  internal sealed class FtpsSendCommandAction : FtpsBaseAction
  {
    #region  Private members
    #region Get Plugin Properties

    private string Command
    {
      get { return ExpandProperty(PropertyCommand);  }
    }

    private string AcceptedResponse
    {
      get { return ExpandProperty(PropertyAcceptedResponse); }
    }


    private string OutputVariable
    {
      get { return GetString(PropertyOutputVariable); }
    }


    #endregion
    #endregion


    #region Implement abstract properties & methods
    public override string ActionName { get { return "FTPS Send Command"; } }


    public override bool OnExecute(FTPSObject connectionObject)
    {
      if ( string.IsNullOrEmpty(Command) )
      {
        SendMessage("Command value is empty", MessageType.Error);
        return false;
      }

      if ( string.IsNullOrEmpty(AcceptedResponse) )
      {
        SendMessage("Accepted Response is empty", MessageType.Error);
        return false;
      }

      // Parsing happens once here, so any warnings about non-numeric entries appear a single time
      // before the command is sent.
      var responseCodes = GetResponseCodes();

      // The property can be non-empty yet yield no usable codes, for example ",abc". The action
      // stops before sending anything in that case.
      if ( responseCodes.Count == 0 )
      {
        SendMessage("No valid accept codes specified", MessageType.Info);
        return false;
      }


      SendMessage("Sending command '{0}'", Command);
      SendMessage("Accepted response codes: " + ResponseCodesAsString(responseCodes), MessageType.Info);


      try
      {
        // The accepted codes go to the connection as an array. The reply code is compared there,
        // not in this method.
        short retCode = connectionObject.SendCommand(Command, responseCodes.ToArray());
        var retString = connectionObject.GetLastReply();

        SendMessage("Response Code: " + retCode, MessageType.Info);
        SendMessage("Response Message: "+ retString, MessageType.Info);

        // Saving the reply is best effort. A failure inside SaveOutputToVariable is reported but
        // does not change the true result.
        SaveOutputToVariable(retString);

        SendMessage("Command sent successfully", MessageType.Success);
        return true;
      }
      catch (EElFTPSUnacceptedReplyError eex )
      {
        // ErrorCode from the exception is logged so the user can see which unlisted code the
        // server returned.
        SendMessage("Return code is " + eex.ErrorCode, MessageType.Error);
        SendMessage("Send command failed. Return code was not in list of accepted return codes.", MessageType.Error);
        return false;
      }
      catch (Exception ex)
      {
        SendMessage("Send command failed. " + ex.Message, MessageType.Error);
        return false;
      }
    }

    public override void OnValidate(ICustomActionValidateContext validationContext)
    {
      if ( string.IsNullOrEmpty(GetString(PropertyCommand)) )
      {
        SendValidationError(PropertyCommand, "No command specified");
      }

      if ( string.IsNullOrEmpty(GetString(PropertyAcceptedResponse)) )
      {
         SendValidationError("Accepted Response Codes", "No accepted response codes specified");
      }
    }
    #endregion
    #region Private Methods

      /// <summary>
      /// Splits AcceptedResponse on commas, skips empty pieces, and keeps each piece that parses as
      /// a short. For example "200, 250,,abc" yields [200, 250] plus one warning for "abc". The
      /// space before 250 is accepted because short.TryParse allows surrounding white space by
      /// default.
      /// </summary>
      private List<short> GetResponseCodes()
      {
        var result = new List<short>();
        var codes = AcceptedResponse.Split(',');
        foreach ( var code in codes )
        {
          if ( string.IsNullOrEmpty(code) )
            continue;

          short val;
          if ( short.TryParse(code, out val) )
          {
            result.Add(val);
          }
          else
          {
            SendMessage("Invalid response code. '" + code + "' is not numeric", MessageType.Warning);
          }
        }

        return result;
      }


      /// <summary>
      /// Joins the codes with ", " for the log. [200, 250] gives "200, 250", and an empty list
      /// gives an empty string.
      /// </summary>
      private string ResponseCodesAsString(List<short> responseCodes)
      {
        var result = string.Empty;
        foreach ( var i in responseCodes )
        {

          if ( string.IsNullOrEmpty(result) )
            result = i.ToString();
          else
            result = result + ", " + i;
        }


        return result;
      }

      /// <summary>
      /// The variable name comes from GetString, not ExpandProperty, so it is used exactly as
      /// typed. An empty name means the reply is simply not saved.
      /// </summary>
      private void SaveOutputToVariable(string responseString)
      {
        if ( !string.IsNullOrEmpty(OutputVariable) )
        {
          try
          {
            Context.SetVariable(OutputVariable, responseString);
            SendMessage("Saved command output to variable '{0}'", OutputVariable);
          }
          catch (Exception ex)
          {
            SendMessage("Unable to save output to variable. " + ex.Message, MessageType.Error);
          }
        }
      }
    #endregion

  }
}
