using System.IO;
using System.Timers;
using RentaRel.CustomActionApi;
using RentaRel.FTPS.Logging;
using RentaRel.Collections.Tree;
using RentaRel.FTPS.Utilities;
using SBX509;
using SBSSLConstants;
using SBSimpleFTPS;
using SBSocket;
using SBStringList;
using SBTypes;
using SBUtils;
using SBCustomCertStorage;
using SBSSLCommon;
using SBCustomFSAdapter;

namespace RentaRel.FTPS
{
    /// <summary>
    /// Mirror direction
    /// </summary>
    public enum MirrorOperationType
    {
        /// <summary>
        /// Local -> Remote
        /// </summary>
        LocalToRemote,
        /// <summary>
        /// Remote -> Local
        /// </summary>
        RemoteToLocal
    }
    /// <summary>
    /// Option flags collected into a list and passed to the difference tree builder.
    /// </summary>
    public enum FTPMirrorOption
    {
        MirrorEmptyDirectories,
        Recursive,
        MirrorDateTime,
        DeleteOrphans,
        /// <summary>
        /// The three Overwrite options select which attributes mark a file for overwrite: checksum,
        /// size or date.
        /// </summary>
        OverwriteCRC,
        OverwriteSize,
        OverwriteDate
    }

    /// <summary>
    /// File info constants
    /// </summary>
    public static class FTPSFileInfoFile
    {
        /// <summary>
        /// Directory retrieved in listing
        /// </summary>
        public const int FTPFileInfoDirectory = 1;
        /// <summary>
        /// File retrieved in listing
        /// </summary>
        public const int FTPFileInfoFile = 2;

        /// <summary>
        /// Symbolic link retrieved in listing
        /// </summary>
        public const int FTPFileInfoSymLink = 3;
        /// <summary>
        /// Device retrieved in listing
        /// </summary>
        public const int FTPFileInfoSpecialFile = 4;
    }

    /// <summary>
    /// Proxy types
    /// </summary>
    public enum FtpsProxyType
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0,
        /// <summary>
        /// USER user@site
        /// </summary>
        UserSite = 1,
        /// <summary>
        /// SITE site (passive connection)
        /// </summary>
        Site = 2,
        /// <summary>
        /// OPEN site (active connection)
        /// </summary>
        Open = 3,
        /// <summary>
        /// USER user(proxy pass site pass) (active connection)
        /// </summary>
        UserPass = 4,
        /// <summary>
        /// transparent, active connection (same as UserPass, but proxy server should be setup as transparent proxy)
        /// </summary>
        Transparent = 5
    }
    /// <summary>
    /// File info types
    /// </summary>
    public enum FtpsFileInfoType
    {
        /// <summary>
        /// Unknown (non-listed)
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Directory
        /// </summary>
        Directory = 1,
        /// <summary>
        /// File
        /// </summary>
        File = 2,
        /// <summary>
        /// Symbolic link
        /// </summary>
        SymbolicLink = 3,
        /// <summary>
        /// Device
        /// </summary>
        Special = 4
    }
}
