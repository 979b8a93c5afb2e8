/*
 * Property keys and state for listing a server folder, either logged or written in a custom
 * format.
 */
namespace RentaRel.FTPS.Actions
{
  internal sealed partial class FtpsListDirectoryAction
  {
    private const string PropertyRemoteDir = "RemoteDir";
    private const string PropertyFileSpec = "FileSpec";
    private const string PropertyLogListing = "LogListing";
    private const string PropertyFormatMode = "FormatMode";
    private const string PropertyCustomFormat = "CustomFormat";

    #region Custom format placeholders

    /// <summary>
    /// Bracketed tokens that a custom format may contain; [Size] and [SizeRaw] are distinct tokens.
    /// </summary>
    private const string PlaceholderName = "[Name]";
    private const string PlaceholderPath = "[Path]";
    private const string PlaceholderType = "[Type]";
    private const string PlaceholderDateShort = "[DateShort]";
    private const string PlaceholderDateLong = "[DateLong]";
    private const string PlaceholderTimeShort = "[TimeShort]";
    private const string PlaceholderTimeLong = "[TimeLong]";
    private const string PlaceholderSizeRaw = "[SizeRaw]";
    private const string PlaceholderSizePretty = "[Size]";

    #endregion

    private string _dirListing;
    private string _currentPath;
    private bool _customFormatValid;
  }
}
