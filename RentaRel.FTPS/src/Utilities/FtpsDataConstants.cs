namespace RentaRel.FTPS.Utilities
{
    /// <summary>
    /// A collection of re-useable constants that prevent duplication scattered throughout the code
    /// </summary>
    internal static class FtpsDataConstants
    {
        /// <summary>
        /// A kilobyte
        /// </summary>
        public const int OneKb = 1024;

        /// <summary>
        /// A megabyte
        /// </summary>
        public const int OneMb = 1048576;

        /// <summary>
        /// A gigabyte
        /// </summary>
        public const int OneGb = 1073741824;
    }
}
