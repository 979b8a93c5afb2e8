using System;
using System.Linq;
using System.Text.RegularExpressions;
using RentaRel.FTPS.Extensions;

namespace RentaRel.FTPS.Utilities
{
    /// <summary>Remote path and file mask rules the actions share.</summary>
    public static class FTPSCommon
    {
        /// <summary>Backslashes become slashes; a folder ends with one slash, a file with none.</summary>
        public static string FormatRemotePath(string path, bool isDirectory)
        {
            var formatted = (path ?? string.Empty).Replace('\\', '/');
            if (isDirectory)
                return formatted.Length == 0 ? formatted : formatted.EnsureLast('/');
            return formatted.Length > 1 ? formatted.TrimEnd('/') : formatted;
        }

        /// <summary>The name after the last slash or backslash.</summary>
        public static string ExtractRemoteFileName(string remoteFile)
        {
            var at = remoteFile.LastIndexOfAny(new[] { '/', '\\' });
            return at < 0 ? remoteFile : remoteFile.Substring(at + 1);
        }

        /// <summary>The folder before the last separator, with slashes, or empty for a bare name.</summary>
        public static string ExtractRemoteFilePath(string remoteFile, bool trailingSlash)
        {
            var at = remoteFile.LastIndexOfAny(new[] { '/', '\\' });
            if (at < 0)
                return string.Empty;
            var path = remoteFile.Substring(0, at).Replace('\\', '/');
            return trailingSlash ? path.EnsureLast('/') : path;
        }

        /// <summary>True when the name fits one of the masks (separated by ';'), with * and ?, ignoring case.</summary>
        public static bool MatchesFileMask(string fileName, string mask)
        {
            return mask.Split(';').Select(m => m.Trim()).Where(m => m.Length > 0).Any(m =>
                Regex.IsMatch(fileName, "^" + Regex.Escape(m).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase));
        }
    }

    /// <summary>How an entry of the exclude list matches names.</summary>
    public enum ExcludeType
    {
        FileName,
        FileMask,
        RegEx
    }

    /// <summary>The connect action's authentication modes.</summary>
    public enum FtpsAuthenticationMode
    {
        Auto = 0,
        Tls = 1,
        Ssl = 2,
        TlsC = 3,
        TlsP = 4
    }

    /// <summary>A byte count in the largest unit that keeps it at one or more.</summary>
    public class SizeItem
    {
        public SizeItem(long bytes)
        {
            RawSize = bytes;
            Unit = bytes >= FtpsDataConstants.OneGb ? SizeUnit.Gigabytes
                : bytes >= FtpsDataConstants.OneMb ? SizeUnit.Megabytes
                : bytes >= FtpsDataConstants.OneKb ? SizeUnit.Kilobytes : SizeUnit.Bytes;
            var divisor = Unit == SizeUnit.Gigabytes ? FtpsDataConstants.OneGb
                : Unit == SizeUnit.Megabytes ? FtpsDataConstants.OneMb
                : Unit == SizeUnit.Kilobytes ? FtpsDataConstants.OneKb : 1;
            Size = Math.Round(bytes / (double)divisor, 2);
        }

        public long RawSize { get; }

        public double Size { get; }

        internal SizeUnit Unit { get; }

        public string UnitAsString => Unit == SizeUnit.Gigabytes ? "GB" : Unit == SizeUnit.Megabytes ? "MB" : Unit == SizeUnit.Kilobytes ? "KB" : "B";

        public override string ToString()
        {
            return Size + " " + UnitAsString;
        }
    }

    /// <summary>A transfer speed in bytes a second, in the largest unit that keeps it at one or more.</summary>
    public class SpeedItem
    {
        public SpeedItem(double bytesPerSecond)
        {
            var size = new SizeItem((long)bytesPerSecond);
            Speed = size.Size;
            UnitAsString = size.UnitAsString + "/s";
        }

        public double Speed { get; }

        public string UnitAsString { get; }
    }
}
