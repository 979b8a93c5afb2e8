/*
 * Downloads every object under a key prefix in one bucket into an existing local folder, using the
 * SDK's TransferUtility in its begin/end asynchronous form. The action thread starts the transfer
 * and polls every 50 milliseconds until it completes or the user signals a stop. Meanwhile the
 * progress event forwards a percentage and the current file to the host. Using blocks own the
 * client and the transfer utility, so every return inside them disposes both. Start, abort and
 * finish each catch S3 errors separately and return false with messages naming prefix, bucket and
 * region.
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
    public class S3BucketDownloadDirectory : S3BaseAction
    {
        public string RegionEndPoint
        {
            get { return ExpandProperty(PropertyRegionEndPoint); }
        }

        public string BucketName
        {
            get { return ExpandProperty(PropertyBucketName); }
        }

        public string FolderPath
        {
            get { return ExpandProperty(PropertyFolderPath); }
        }

        public string PrefixKey
        {
            get { return ExpandProperty(PropertyPrefixKey); }
        }

        /// <summary>
        /// Read through the property store's typed boolean getter rather than expanded as text, on
        /// every access.
        /// </summary>
        public bool ConcurrentDownload { get { return Context.Properties.get_PropertyAsBoolean(PropertyConcurrentDownload); } } 

        public override string ActionName
        {
            get { return "S3 Bucket Download Directory"; }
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
            var folderPath = FolderPath;
            var prefixKey = PrefixKey;

            // The local folder must already exist; the client is disposed by hand here because the
            // using block that takes ownership of it has not started yet.
            if (!Directory.Exists(folderPath))
            {
                SendMessage(String.Format("The directory [{0}] does not exist.", folderPath), MessageType.Error);
                client.Dispose();
                return false;
            }

            // S3Directory takes the prefix key, so the objects whose keys start with it are
            // written below LocalDirectory.
            var downloadRequest = new TransferUtilityDownloadDirectoryRequest
            {
                BucketName = ExpandProperty(PropertyBucketName),
                LocalDirectory = folderPath,
                S3Directory = prefixKey
            };

            // Subscribed before the transfer begins so the first progress callbacks reach the
            // host.
            downloadRequest.DownloadedDirectoryProgressEvent += RequestOnDownloadedDirectoryProgressEvent;

            SendMessage(
                String.Format("Started download of [{0}] from bucket [{1}] to [{2}].", downloadRequest.S3Directory,
                              downloadRequest.BucketName, downloadRequest.LocalDirectory), MessageType.Detail);
            // Both using blocks dispose in reverse order on every return inside them: the utility
            // first, then the client.
            using (client)
            using (var fileTransferUtility = new TransferUtility(client))
            {
                SendMessage(String.Format("Downloading [{0}] from bucket [{1}] in region [{2}]...",
                                          downloadRequest.S3Directory, downloadRequest.BucketName,
                                          regionEndpoint.DisplayName), MessageType.Detail);
                IAsyncResult asyncResult;
                try
                {
                    // Returns at once while the download runs in the background, to be collected
                    // by EndDownloadDirectory below; an S3 error thrown while starting is reported
                    // as a start failure.
                    asyncResult = fileTransferUtility.BeginDownloadDirectory(downloadRequest, null, null);
                }
                catch (AmazonS3Exception exception)
                {
                    SendMessage(
                        String.Format("Download of [{0}] from bucket [{1}] in region [{2}] failed.",
                                      downloadRequest.S3Directory, downloadRequest.BucketName,
                                      regionEndpoint.DisplayName), MessageType.Error);
                    SendMessage(String.Format("Download start failed with [{0}].", exception.Message), MessageType.Error);
                    return false;
                }

                // Waits in 50-millisecond slices so a stop signal is noticed within about that
                // delay, even while a large file is in transit.
                while (!asyncResult.IsCompleted)
                {
                    // After a stop the method returns false whether the abort finishes or throws
                    // an S3 error.
                    if (ActionStoppedByUser)
                    {
                        try
                        {
                            SendMessage("Aborting download...", MessageType.Detail);
                            // The transfer has no cancel call: disposing its client makes its next
                            // request fail, so it ends after the file in progress, and it is waited
                            // for so nothing is still downloading once the action returns.
                            client.Dispose();
                            asyncResult.AsyncWaitHandle.WaitOne();
                            SendMessage(
                                String.Format("Download of [{0}] from bucket [{1}] in region [{2}] was aborted.",
                                              downloadRequest.S3Directory, downloadRequest.BucketName,
                                              regionEndpoint.DisplayName), MessageType.Error);
                            SendMessage("Download was aborted by user.", MessageType.Error);
                            return false;
                        }
                        catch (AmazonS3Exception exception)
                        {
                            SendMessage(
                                String.Format("Download of [{0}] from bucket [{1}] in region [{2}] failed.",
                                              downloadRequest.S3Directory, downloadRequest.BucketName,
                                              regionEndpoint.DisplayName), MessageType.Error);
                            SendMessage(String.Format("Download abort failed with [{0}].", exception.Message),
                                        MessageType.Error);
                        }
                        // Reached only when the abort itself raised an S3 error, which the
                        // messages above have already reported.
                        return false;
                    }
                    asyncResult.AsyncWaitHandle.WaitOne(50);
                }

                try
                {
                    // Rethrows any error the background download hit; an S3 error is reported as
                    // an end failure, anything else reaches Execute in the base class.
                    fileTransferUtility.EndDownloadDirectory(asyncResult);
                }
                catch (AmazonS3Exception exception)
                {
                    SendMessage(
                        String.Format("Download of [{0}] from bucket [{1}] in region [{2}] failed.",
                                      downloadRequest.S3Directory, downloadRequest.BucketName,
                                      regionEndpoint.DisplayName), MessageType.Error);
                    SendMessage(String.Format("Download end failed with [{0}].", exception.Message), MessageType.Error);
                    return false;
                }
            }

            Context.SendProgressMessage("Download complete", 100);
            SendMessage(String.Format("Download of [{0}] from bucket [{1}] to [{2}] succeeded!", downloadRequest.S3Directory,
                                      downloadRequest.BucketName, downloadRequest.LocalDirectory),
                        MessageType.Success);
            return true;
        }

        /// <summary>
        /// Forwards each progress update from the directory transfer to the host's progress
        /// display.
        /// </summary>
        private void RequestOnDownloadedDirectoryProgressEvent(object sender, DownloadDirectoryProgressArgs downloadDirectoryProgressArgs)
        {
            // A MissingContextException from the host is swallowed, so losing one progress update
            // does not disturb the download.
            try
            {
                // Worked example: 512 of 2048 bytes gives 25.0, sent as 25; a TotalBytes of 0 (only
                // empty objects) leaves nothing to transfer, so it counts as 100.
                double percentage = downloadDirectoryProgressArgs.TotalBytes == 0 ? 100 :
                                    (double)downloadDirectoryProgressArgs.TransferredBytes/
                                    downloadDirectoryProgressArgs.TotalBytes*100;
                // The cast truncates, so 99.9 percent shows as 99 until a later update or the 100
                // sent after completion.
                Context.SendProgressMessage(String.Format("Downloading [{0}]", downloadDirectoryProgressArgs.CurrentFile),
                                            (int) percentage);
            }
            catch (MissingContextException)
            {
            }
        }

        public override void OnValidate(ICustomActionValidateContext validationContext)
        {
            // The four checks run independently on the raw stored values, so several errors can be
            // reported in one validation.
            var bucketName = GetString(PropertyBucketName);
            if (String.IsNullOrEmpty(bucketName))
            {
                SendValidationError("Bucket name", "You must specify a bucket name.");
            }

            var folderPath = GetString(PropertyFolderPath);
            if (String.IsNullOrEmpty(folderPath))
            {
                SendValidationError("Folder path", "You must specify a folder location where to download the file to.");
            }

            var key = GetString(PropertyPrefixKey);
            if (String.IsNullOrEmpty(key))
            {
                SendValidationError("Prefix Key", "You must specify a S3 prefix key for the folder to download from the bucket.");
            }

            var region = GetString(PropertyRegionEndPoint);
            if (String.IsNullOrEmpty(region))
            {
                SendValidationError("Region end point", "You must specify a S3 end point to connect to.");
            }
        }
    }
}
