/*
 * Lists a remote directory through the connection that FtpsBaseAction supplies and gathers the
 * entries into one newline-separated text. OnExecute works out the path to list and the prefix
 * used for full paths, then fetches the listing. It sends each raw line through the library parser
 * into ParseEntry, which formats it according to FormatMode and appends it to _dirListing.
 * OnMessageSent feeds parsable messages into the same ParseEntry, so _dirListing and _currentPath
 * are shared by both paths and are reset at the start of each run. The finished text can be logged
 * and stored in a variable through Context.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;

using SBSimpleFTPS;

using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;

using RentaRel.FTPS.Actions;
using RentaRel.FTPS.Events;
using RentaRel.FTPS.Utilities;

#endregion

namespace RentaRel.FTPS.Actions
{
  internal sealed partial class FtpsListDirectoryAction : FtpsBaseAction
  {
    #region Properties

    private string RemoteDir
    {
      get
      {
        return ExpandProperty( PropertyRemoteDir );
      }
    }

    private string FileSpec 
    {
      get
      {
        return ExpandProperty( PropertyFileSpec );
      }
    }

    private string OutputVariable
    {
      get
      {
        return GetString( PropertyOutputVariable );
      }
    }

    private bool LogListing
    {
      get
      {
        return ( bool ) GetProperty( PropertyLogListing );
      }
    }

    private string FormatMode
    {
      get
      {
        return ExpandProperty( PropertyFormatMode );
      }
    }

    private string CustomFormat
    {
      get
      {
        return ExpandProperty( PropertyCustomFormat );
      }
    }

    #endregion

    #region Overridden Base Class Members

    public override string ActionName
    {
      get
      {
        return "FTPS List Directory";
      }
    }

    public override bool OnExecute( FTPSObject connectionObject )
    {
      string remotePath = string.Empty;
      _dirListing = string.Empty;
      _currentPath = string.Empty;

      // An empty custom format makes fmCustom fall back to the raw entry text in ParseEntry.
      _customFormatValid = !string.IsNullOrEmpty( CustomFormat );

      // get current remote path
      if ( !string.IsNullOrEmpty( RemoteDir) )
      {
        remotePath = FTPSCommon.FormatRemotePath( RemoteDir, true );
        // The prefix for path output is the current directory plus the relative remote directory,
        // e.g. "/home/" + "data/" gives "/home/data/"; an absolute remote directory stands alone.
        _currentPath = ( remotePath.StartsWith( "/" ) ? string.Empty : FTPSCommon.FormatRemotePath( connectionObject.GetCurrentDirectory(), true ) ) + remotePath;
      }
      else
        _currentPath = FTPSCommon.FormatRemotePath( connectionObject.GetCurrentDirectory(), true );

      // append the filespec (if present)
      if ( !string.IsNullOrEmpty( FileSpec ) )
        remotePath += FileSpec;
      
      try
      {
        SendMessage( "Listing directory " + remotePath, MessageType.Detailed );

        // get the listing
        string[] dirListing = connectionObject.GetFileList( remotePath ).ToArray();

        // parse the list so we can track progress using prettied names if selected
        foreach ( string file in dirListing )
        {
          TSBFTPFileInfo fileInfo = new TSBFTPFileInfo();
          // fileInfo is filled through the ref parameter. The raw line goes along too, since
          // several modes output it unchanged.
          TElSimpleFTPSClient.ParseFileListEntry( file, ref fileInfo );

          ParseEntry( fileInfo, file );
        }
      }
      catch ( EElFTPSUnacceptedReplyError )
      {
        SendMessage( "Directory Listing failed. " + connectionObject.GetLastReply(), MessageType.Error );
        return false;
      }
      catch ( Exception except )
      {
        // The extra hint is added only for the exact exception text of a 550 reply, and only when
        // a remote directory was given.
        SendMessage( "Directory Listing failed. " + except.Message, MessageType.Error );

        // check for missing path
        if ( string.Equals( except.Message, "Unaccepted server reply (error code is 550)" )
          && !string.IsNullOrEmpty( RemoteDir ) )
          SendMessage( "Check that remote directory specified is valid", MessageType.Error );

        return false;
      }

      // log the listing?
      if ( LogListing )
        SendMessage( _dirListing, MessageType.Detailed );

      // output to variable?
      if ( !string.IsNullOrEmpty( OutputVariable ) )
      {
        // A failure to store the variable is reported and fails the action.
        try
        {
          // The variable gets the same text that LogListing writes, for example 'a.txt' and
          // 'b.txt' joined by a newline in fmNames mode.
          Context.SetVariable( OutputVariable, _dirListing );
          SendMessage( "Directory listing saved to variable '{0}'", OutputVariable );
        }
        catch ( Exception except )
        {
          SendMessage( "Failed to save directory listing to variable '" + OutputVariable + "' " + except.Message, MessageType.Error );
          return false;
        }
      }

      SendMessage( "Directory Listing Successfull", MessageType.Success );

      return true;
    }

    public override void OnValidate( ICustomActionValidateContext validationContext )
    {
      // nothing to do... connection validated by framework
    }

    /// <summary>
    /// Messages that do parse are both appended to _dirListing and logged, so they join the same
    /// text as the entries parsed in OnExecute.
    /// </summary>
    protected override void OnMessageSent( object sender, MessageSentEventArgs e )
    {
      // try and parse the received listing into file info, entries that fail are ignored
      TSBFTPFileInfo fileInfo = new TSBFTPFileInfo();

      try
      {
        TElSimpleFTPSClient.ParseFileListEntry( e.Message, ref fileInfo );
        ParseEntry( fileInfo, e.Message );
        SendMessage( e.Message, MessageType.Detailed );
      }
      catch
      {
      }
   }

    #endregion

    #region Private Methods

    /// <summary>
    /// Chooses the text by FormatMode and appends it with a newline only between entries, so the
    /// result has no leading or trailing newline; an unknown mode keeps the raw line. In fmPaths
    /// with _currentPath '/home/data/', 'a.txt' becomes '/home/data/a.txt'.
    /// </summary>
    private void ParseEntry( TSBFTPFileInfo fileInfo, string rawEntry )
    {
      string parsed;

      switch ( FormatMode )
      {
        case "fmNames":
          parsed = fileInfo.FileName;
          break;
        
        case "fmPaths":
          parsed = _currentPath + fileInfo.FileName;
          break;
        
        case "fmCustom":
          if ( !_customFormatValid )
            parsed = rawEntry;
          else
            parsed = GetCustomFormatEntry( fileInfo );
          break;

        default:
          parsed = rawEntry;
          break;
      }

      if ( string.IsNullOrEmpty( _dirListing ) )
        _dirListing = parsed;
      else
        _dirListing += Environment.NewLine + parsed;
    }

    /// <summary>
    /// Each placeholder is replaced everywhere it occurs in the format, and placeholders absent
    /// from it are skipped. Dates and times use the current culture's short and long formats.
    /// </summary>
    private string GetCustomFormatEntry( TSBFTPFileInfo fileInfo )
    {
      string entry = CustomFormat;

      string type;

      // Maps the library's file type to a label for the type placeholder; unlisted types read
      // 'Unknown'.
      switch ( fileInfo.FileType )
      {
        case TElSimpleFTPSFileType.fileDirectory:
          type = "Directory";
          break;
        
        case TElSimpleFTPSFileType.fileNormal:
          type = "File";
          break;
        
        case TElSimpleFTPSFileType.fileSymlink:
          type = "Symbolic Link";
          break;
        
        case TElSimpleFTPSFileType.fileSpecial:
          type = "Special File";
          break;

        default:
          type = "Unknown";
          break;
      }

      // SizeItem supplies both the raw size and the formatted text for the two size placeholders.
      SizeItem size = new SizeItem( fileInfo.FileSize );

      entry = entry.Replace( PlaceholderName, fileInfo.FileName );  
      entry = entry.Replace( PlaceholderPath, _currentPath + fileInfo.FileName );  
      entry = entry.Replace( PlaceholderType, type );  
      entry = entry.Replace( PlaceholderDateShort, fileInfo.FileDate.ToShortDateString() );  
      entry = entry.Replace( PlaceholderDateLong, fileInfo.FileDate.ToLongDateString() );  
      entry = entry.Replace( PlaceholderTimeShort, fileInfo.FileDate.ToShortTimeString() );  
      entry = entry.Replace( PlaceholderTimeLong, fileInfo.FileDate.ToLongTimeString() );  
      entry = entry.Replace( PlaceholderSizeRaw, size.RawSize.ToString() );  
      entry = entry.Replace( PlaceholderSizePretty, size.ToString() );  

      return entry;
    }

    #endregion
  }
}
