using System;
using System.IO;
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.S3.Actions
{
    public class S3BucketDownloadFile : S3BaseAction
    {

        public string RegionEndPoint
        {
            get { return ExpandProperty(PropertyRegionEndPoint); }
        }

        public string BucketName
        {
            get { return ExpandProperty(PropertyBucketName); }
        }

        public string FilePath
        {
            get { return ExpandProperty(PropertyFilePath); }
        }

        public string S3Key
        {
            get { return ExpandProperty(PropertyS3Key); }
        }

        public override string ActionName
        {
            get { return "S3 Bucket Download File"; }
        }

        private void RequestOnWriteObjectProgressEvent(object sender, WriteObjectProgressArgs writeObjectProgressArgs)
        {
            try
            {
                // PercentDone is passed on as is; a missing context drops the update silently.
                Context.SendProgressMessage(String.Format("Downloading [{0}]", writeObjectProgressArgs.FilePath), writeObjectProgressArgs.PercentDone);
            }
            catch (MissingContextException)
            {
            }
        }

        public override void OnValidate(ICustomActionValidateContext validationContext)
        {
            var bucketName = GetString(PropertyBucketName);
            if (String.IsNullOrEmpty(bucketName))
            {
                SendValidationError("Bucket name", "You must specify a bucket name.");
            }

            var filePath = GetString(PropertyFilePath);
            if (String.IsNullOrEmpty(filePath))
            {
                SendValidationError("File path", "You must specify a file location where to download the file to.");
            }

            var key = GetString(PropertyS3Key);
            if (String.IsNullOrEmpty(key))
            {
                SendValidationError("S3 key", "You must specify a S3 key for the file to download from the bucket.");
            }

            var region = GetString(PropertyRegionEndPoint);
            if (String.IsNullOrEmpty(region))
            {
                SendValidationError("Region end point", "You must specify a S3 end point to connect to.");
            }
        }

        /// <summary>
        /// Appends one trailing separator, matching the style the path already uses: "a/b" becomes
        /// "a/b/", "a\b" becomes "a\b\".
        /// </summary>
        private String PathAddBackslash(String path)
        {
            var dirSeperator = Path.DirectorySeparatorChar.ToString();
            var altSeperator = Path.AltDirectorySeparatorChar.ToString();
            // Only trailing whitespace is trimmed, so a path ending in "\ " still counts as ending
            // with a separator.
            path = path.TrimEnd();

            // If the path already ends with a separator then don't add one
            if (path.EndsWith(dirSeperator) || path.EndsWith(altSeperator))
            {
                return path;
            }

            if (path.Contains(altSeperator))
            {
                return path + altSeperator;
            }

            return path + dirSeperator;
        }

    }
}
