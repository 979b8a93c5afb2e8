/*
 * Downloads one S3 object to a local path with TransferUtility. It starts the transfer
 * asynchronously and polls it every 50 milliseconds so that a user stop can end the action early.
 * When the configured path is an existing folder, the object's file name is appended to it, and
 * PathAddBackslash supplies a separator matching the path's style. Progress updates pass the SDK's
 * percentage to the host. Errors at start or finish are reported and end the action with false.
 */
using System;
using System.IO;
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Transfer;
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

        public override bool OnExecute()
        {
            AWSCredentials credentials = new BasicAWSCredentials(AccessKey, SecretKey);
            RegionEndpoint regionEndpoint;
            try
            {
                regionEndpoint = RegionEndpoint.GetBySystemName(RegionEndPoint);
            }
            catch (Exception exception)
            {
                SendMessage(String.Format("Retrieving region end point failed with [{0}].", exception.Message),
                            MessageType.Error);
                return false;
            }

            IAmazonS3 client = new AmazonS3Client(credentials, regionEndpoint);
            var filePath = FilePath;
            var s3Key = S3Key;

            // A folder as the target keeps the key's own file name inside that folder.
            if (Directory.Exists(filePath))
            {
                // On Windows, folder C:\out and key logs/app/a.txt give C:\out\a.txt, since
                // Path.GetFileName keeps only the part after the last separator.
                filePath = PathAddBackslash(filePath) + Path.GetFileName(s3Key);
            }

            var downloadRequest = new TransferUtilityDownloadRequest
            {
                BucketName = ExpandProperty(PropertyBucketName),
                FilePath = filePath,
                Key = s3Key
            };

            // Subscribed before BeginDownload so progress from the very start reaches the host.
            downloadRequest.WriteObjectProgressEvent += RequestOnWriteObjectProgressEvent;

            SendMessage(
                String.Format("Started download of [{0}] from bucket [{1}] to [{2}].", downloadRequest.Key,
                              downloadRequest.BucketName, downloadRequest.FilePath), MessageType.Detail);
            using (client)
            using (var fileTransferUtility = new TransferUtility(client))
            {
                SendMessage(String.Format("Downloading [{0}] from bucket [{1}] in region [{2}]...",
                                          downloadRequest.Key, downloadRequest.BucketName,
                                          regionEndpoint.DisplayName), MessageType.Detail);
                IAsyncResult asyncResult;
                try
                {
                    // Starts the download in the background; an S3 error while starting returns
                    // false before the polling loop is entered.
                    asyncResult = fileTransferUtility.BeginDownload(downloadRequest, null, null);
                }
                catch (AmazonS3Exception exception)
                {
                    SendMessage(
                        String.Format("Download of [{0}] from bucket [{1}] in region [{2}] failed.",
                                      downloadRequest.Key, downloadRequest.BucketName,
                                      regionEndpoint.DisplayName), MessageType.Error);
                    SendMessage(String.Format("Download start failed with [{0}].", exception.Message), MessageType.Error);
                    return false;
                }

                while (!asyncResult.IsCompleted)
                {
                    // A stop reports the abort and returns at once; leaving the using blocks then
                    // disposes the transfer utility and the client.
                    if (ActionStoppedByUser)
                    {
                        SendMessage("Aborting download...", MessageType.Detail);
                        SendMessage(
                            String.Format("Download of [{0}] from bucket [{1}] in region [{2}] was aborted.",
                                          downloadRequest.Key, downloadRequest.BucketName,
                                          regionEndpoint.DisplayName), MessageType.Error);
                        SendMessage("Download was aborted by user.", MessageType.Error);
                        return false;
                    }
                    // The wait ends early when the transfer completes, so the loop adds at most
                    // about 50 milliseconds to a finished download.
                    asyncResult.AsyncWaitHandle.WaitOne(50);
                }

                try
                {
                    // Surfaces any error from the background download; only S3 errors are reported
                    // here, others reach Execute in the base class.
                    fileTransferUtility.EndDownload(asyncResult);
                }
                catch (AmazonS3Exception exception)
                {
                    SendMessage(
                        String.Format("Download of [{0}] from bucket [{1}] in region [{2}] failed.",
                                      downloadRequest.Key, downloadRequest.BucketName,
                                      regionEndpoint.DisplayName), MessageType.Error);
                    SendMessage(String.Format("Download end failed with [{0}].", exception.Message), MessageType.Error);
                    return false;
                }
            }

            Context.SendProgressMessage("Download complete", 100);
            SendMessage(String.Format("Download of [{0}] from bucket [{1}] to [{2}] succeeded!", downloadRequest.Key,
                                      downloadRequest.BucketName, downloadRequest.FilePath),
                        MessageType.Success);
            return true;
        }

        private void RequestOnWriteObjectProgressEvent(object sender, WriteObjectProgressArgs writeObjectProgressArgs)
        {
            try
            {
                // PercentDone is an integer from the SDK and is passed through unchanged; a
                // missing host context drops the update instead of disturbing the transfer.
                Context.SendProgressMessage(String.Format("Downloading [{0}]", writeObjectProgressArgs.FilePath), writeObjectProgressArgs.PercentDone);
            }
            catch (MissingContextException)
            {
            }
        }

        public override void OnValidate(ICustomActionValidateContext validationContext)
        {
            // Each check reads the raw stored value and runs on its own, so an empty bucket, path,
            // key and region produce four separate errors.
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
        /// Returns the path with trailing whitespace removed and exactly one trailing separator,
        /// choosing the alternate separator when the path already contains it.
        /// </summary>
        private String PathAddBackslash(String path)
        {
            var dirSeperator = Path.DirectorySeparatorChar.ToString();
            var altSeperator = Path.AltDirectorySeparatorChar.ToString();
            // Trimming first keeps C:\out followed by a space from becoming C:\out with a space
            // and then a backslash.
            path = path.TrimEnd();

            // If the path already ends with a separator then don't add one
            if (path.EndsWith(dirSeperator) || path.EndsWith(altSeperator))
            {
                return path;
            }

            // On Windows C:/data becomes C:/data/ while C:\data becomes C:\data\; where both
            // separators are the same character, this branch and the next give the same result.
            if (path.Contains(altSeperator))
            {
                return path + altSeperator;
            }

            return path + dirSeperator;
        }

    }
}
