/*
 * Property keys for downloading one file to a local folder, optionally under a new name, plus the
 * time the download started.
 */
using System;

namespace RentaRel.FTPS.Actions
{
    sealed partial class FtpsDownloadFileAction
    {
        private const string PropertyDestDirectory = "DestDirectory";
        private const string PropertyNewName = "NewName";
        private const string PropertyOverwriteExisting = "OverwriteExisting";
        private const string PropertySpecifyNewName = "SpecifyNewName";

        private DateTime _downloadStart;
    }
}
