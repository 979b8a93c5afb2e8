namespace RentaRel.FTPS.Utilities
{
    #region TElCertificateType
    /// <summary>
    /// This unit provides public constants and declarations.
    /// </summary>
    public enum FtpsCertificateType
    {
        // Defines the unknow certificate format
        Unknown = 0,
        // Defines the certificate in the DER format.
        DER = 1,
        // Defines the certificate in the PEM format.
        PEM = 2,
        // Defines the certificate in the PFX format.
        PFX = 3,
        // Defines the certificate in the SPC format.
        SPC = 4
    }
    #endregion

    #region FTPDifference
    /// <summary>
    /// Defines the type of difference between 2 FTP items
    /// </summary>
    public enum FTPDifference
    {
        /// <summary>
        /// Uninitialized
        /// </summary>
        Unknown,
        /// <summary>
        /// This indicates the item does not exist on one of the targets
        /// </summary>
        Orphaned,
        /// <summary>
        /// This indicates the item has changed since last comparison. The
        /// definition of a 'changed' item can be changed by the prefernces set 
        /// during the comparison. For example, if the ignore time difference is set and
        /// the only difference between the 2 items is a time difference then no changes
        /// will be flagged as changed
        /// </summary>
        Changed,
        /// <summary>
        /// This indicates the item is unchanged
        /// </summary>
        Unchanged
    }
    #endregion

    #region FTPItemType
    /// <summary>
    /// Defines the type of file system item
    /// </summary>
    public enum FTPItemType
    {
        /// <summary>
        /// Physical file
        /// </summary>
        File,
        /// <summary>
        /// Physical directory
        /// </summary>
        Directory
    }
    #endregion

    #region SizeUnit
    /// <summary>
    /// Holds a size unit
    /// </summary>
    internal enum SizeUnit
    {
        /// <summary>
        /// Bytes
        /// </summary>
        Bytes,

        /// <summary>
        /// Kilobytes
        /// </summary>
        Kilobytes,

        /// <summary>
        /// Megabytes
        /// </summary>
        Megabytes,

        /// <summary>
        /// Gigabytes
        /// </summary>
        Gigabytes,
    }
    #endregion

    #region FTPItemSource
    /// <summary>
    /// Records which side of a comparison an item came from.
    /// </summary>
    public enum FTPItemSource
    {
        Local,
        Remote
    }
    #endregion
}
