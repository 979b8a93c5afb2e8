using System;
using System.Collections.Generic;
using System.Linq;
using RentaRel.CustomActionApi;
using Amazon;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Transfer;

namespace RentaRel.S3.Actions
{
    /// <summary>
    /// Uploads a folder to an S3 bucket.
    /// </summary>
    public class S3BucketUploadDirectory : RentaRel.S3.Actions.S3BaseAction
    {
        /// <summary>
        /// Gets the expanded S3 region end point.
        /// </summary>
        public string RegionEndPoint
        {
            // Each read expands the property again, so OnExecute can see a different value on each
            // access if the expansion changes between reads.
            get { return ExpandProperty(PropertyRegionEndPoint); }
        }

        /// <summary>
        /// Gets the name of the expanded bucket.
        /// </summary>
        public string BucketName
        {
            get { return ExpandProperty(PropertyBucketName); }
        }

        /// <summary>
        /// Gets the expanded local folder path.
        /// </summary>
        public string FolderPath
        {
            get
            {
                return ExpandProperty(PropertyFolderPath);
            }
        }

        /// <summary>
        /// Gets the expanded S3 key prefix.
        /// </summary>
        public string KeyPrefix
        {
            get { return ExpandProperty(PropertyKeyPrefix); }
        }

        /// <summary>
        /// Gets the timeout in milliseconds.
        /// </summary>
        public int TimeoutMilliseconds
        {
            // Read raw as an integer without expansion; zero or a negative value leaves the
            // transfer utility's default timeout in place.
            get { return Context.Properties.get_PropertyAsInteger(PropertyTimeout); }
        }

        /// <summary>
        /// Gets the expanded S3 canned ACL.
        /// </summary>
        public string CannedAcl
        {
            get { return ExpandProperty(PropertyCannedAcl); }
        }
        
        /// <summary>
        /// Gets the expanded search options.
        /// </summary>
        public string SearchOptions
        {
            get { return ExpandProperty(PropertySearchOptions); }
        }

        /// <summary>
        /// Gets the expanded search pattern.
        /// </summary>
        public string SearchPattern
        {
            get { return ExpandProperty(PropertySearchPattern); }
        }
        
        /// <summary>
        /// Gets the expanded S3 storage class.
        /// </summary>
        public string StorageClass
        {
            get { return ExpandProperty(PropertyStorageClass); }
        }

        /// <summary>
        /// Gets the name of the action.
        /// </summary>
        public override string ActionName
        {
            // This string is the name the build tool shows for the action.
            get { return "S3 Bucket Upload Directory"; }
        }
        
        /// <summary>
        /// Execute the action.
        /// </summary>
        /// <returns>True on success false on failure.</returns>
        public override bool OnExecute()
        {
            #region Initialization
        
            // The credentials to connect with.
            var credentials = new Amazon.Runtime.BasicAWSCredentials(AccessKey, SecretKey);

            // The region to connect to.
            RegionEndpoint regionEndPoint;
            
            // Get the region.
            try
            {
                // An empty or unrecognised system name makes the run stop here with an error
                // before any client is created.
                regionEndPoint = RegionEndpoint.GetBySystemName(RegionEndPoint);
            }
            catch (Exception ex)
            {
                SendMessage(string.Format("Retrieving region end point failed with [{0}].", ex.Message), MessageType.Error);
                return false;
            }

            // The storage class.
            S3StorageClass s3StorageClass;

            // Get the storage class.
            try
            {
                // A storage class name that FindValue cannot map makes the run stop here before
                // any client is created.
                s3StorageClass = S3StorageClass.FindValue(StorageClass);
            }
            catch (Exception ex)
            {
                SendMessage(string.Format("Retrieving storage class failed with [{0}].", ex.Message), MessageType.Error);
                return false;
            }

            // The search option.
            var searchOption = System.IO.SearchOption.TopDirectoryOnly;

            // Check to see if it should search all directories.
            if (SearchOptions.Equals("All Directories"))
            {
                // Only the exact, case-sensitive text "All Directories" turns on recursion; any
                // other value searches the top folder only.
                searchOption = System.IO.SearchOption.AllDirectories;            
            }
            
            // The client to upload with.
            IAmazonS3 s3Client = new AmazonS3Client(credentials, regionEndPoint);

            // The request to perform.
            TransferUtilityUploadDirectoryRequest request = new TransferUtilityUploadDirectoryRequest()
            {    
                BucketName = BucketName,
                Directory = FolderPath,
                KeyPrefix = KeyPrefix,
                SearchOption = searchOption,
                StorageClass = s3StorageClass,
            };

            // Set the timeout.
            if (TimeoutMilliseconds > 0)
            {
                // The timeout is only applied when positive; 30000 becomes a 30-second TimeSpan.
                request.Timeout = TimeSpan.FromMilliseconds(TimeoutMilliseconds);
            }

            // Set the canned ACL.
            S3CannedACL s3CannedAcl = S3CannedACL.FindValue(CannedAcl);
            if (s3CannedAcl != S3CannedACL.NoACL)
            {
                // NoACL is treated as "not chosen", so the request keeps the bucket's default
                // access setting.
                request.CannedACL = s3CannedAcl;
            }

            // Set the search pattern.
            if (!string.IsNullOrEmpty(SearchPattern))
            {
                // An empty pattern leaves the request's own default pattern in place instead of
                // sending an empty filter.
                request.SearchPattern = SearchPattern;
            }

            // Attach the progress event handler.
            request.UploadDirectoryFileRequestEvent += RequestOnUploadDirectoryFileRequestEvent;
            // These handlers run on the transfer's worker threads, not on the thread that polls
            // below.
            request.UploadDirectoryProgressEvent += RequestOnUploadDirectoryProgressEvent;

            SendMessage(string.Format("Started upload of [{0}] to bucket [{1}] as [{2}] in region [{3}].",
                            request.Directory,
                            request.BucketName,
                            request.KeyPrefix,
                            regionEndPoint.DisplayName),
                        MessageType.Verbose);
            
            #endregion

            #region Upload
        
            using (s3Client)
            using (TransferUtility utility = new TransferUtility(s3Client))
            {
                SendMessage(string.Format("Uploading [{0}] to bucket [{1}]...", request.Directory, request.BucketName), MessageType.Verbose);

                IAsyncResult uploadResult;

                try
                {
                    // The upload is started asynchronously so this thread stays free to poll for a
                    // user stop between waits.
                    uploadResult = utility.BeginUploadDirectory(request, null, null);
                }
                catch (AmazonS3Exception exception)
                {
                    SendMessage(string.Format("Upload of [{0}] to bucket [{1}] in region [{2}] failed.", request.Directory, request.BucketName, regionEndPoint.DisplayName), MessageType.Error);
                    SendMessage(string.Format("Upload start failed with [{0}].", exception.Message), MessageType.Error);
               
                    return false;
                }

                // Polls until the transfer finishes; the user-stop check runs once per wait of up
                // to 50 ms.
                while (!uploadResult.IsCompleted)
                {
                    // Check for cancellation.
                    if (ActionStoppedByUser)
                    {
                        try
                        {
                            SendMessage("Aborting upload...", MessageType.Verbose);
                        
                            // Find the uploadID running.
                            // NOTE: No way to get the upload id unless we use a lower level command.
                            SendMessage("Searching for upload id...", MessageType.Verbose);

                            // Get a list of upload entities.
                            List<MultipartUpload> uploads = s3Client.ListMultipartUploads(new ListMultipartUploadsRequest()
                            {
                                BucketName = request.BucketName
                            }).MultipartUploads;

                            // The first in the list is the one; each file's key starts with the key prefix.
                            MultipartUpload upload = uploads.FirstOrDefault(x => x.Key.StartsWith(request.KeyPrefix));
                            if (upload != null)
                            {
                                SendMessage("Upload found stopping upload...", MessageType.Verbose);

                                AbortMultipartUploadResponse response = s3Client.AbortMultipartUpload(new AbortMultipartUploadRequest()
                                {
                                    BucketName = request.BucketName,
                                    Key = upload.Key,
                                    UploadId = upload.UploadId
                                });

                                // A NotFound response means the upload had already ended, so that
                                // case falls through to the "failed to abort" report.
                                if (response.HttpStatusCode != System.Net.HttpStatusCode.NotFound)
                                {
                                    SendMessage(string.Format("Upload of [{0}] to bucket [{1}] in region [{2}] was aborted.", request.Directory, request.BucketName, regionEndPoint.DisplayName), MessageType.Error);
                                    SendMessage("Upload was aborted by user.", MessageType.Error);

                                    return false; 
                                }
                            }
                            else
                            {
                                SendMessage("Upload was not found.", MessageType.Error);
                            }       
                            
                            // Reached when no matching upload was found or the abort returned
                            // NotFound; the stop still ends the run, and disposing the client on
                            // the way out fails the transfer's next request.
                            SendMessage(string.Format("Upload of [{0}] to bucket [{1}] in region [{2}] failed to abort.", request.Directory, request.BucketName, regionEndPoint.DisplayName), MessageType.Error);

                            return false;
                        }
                        catch (AmazonS3Exception exception)
                        {
                            SendMessage(string.Format("Upload of [{0}] to bucket [{1}] in region [{2}] failed.", request.Directory, request.BucketName, regionEndPoint.DisplayName), MessageType.Error);
                            SendMessage(string.Format("Upload abort failed with [{0}].", exception.Message), MessageType.Error);
                        
                            return false;
                        }
                    }

                    // Don't want to spin the CPU.
                    uploadResult.AsyncWaitHandle.WaitOne(50);                   
                }

                // In all cases check to see if it was completed successfully.
                try
                {
                    // Rethrows any failure from the worker thread, so a transfer that finished
                    // with an error is still reported as failed.
                    utility.EndUploadDirectory(uploadResult);
                }
                catch (AmazonS3Exception exception)
                {
                    SendMessage(string.Format("Upload of [{0}] to bucket [{1}] in region [{2}] failed.", request.Directory, request.BucketName, regionEndPoint.DisplayName), MessageType.Error);
                    SendMessage(string.Format("Upload end failed with [{0}].", exception.Message), MessageType.Error);
                
                    return false;                
                }
            }
            
            #endregion

            // Flag complete.
            Context.SendProgressMessage("Upload complete", 100);
            SendMessage(string.Format("Upload of [{0}] to bucket [{1}] as [{2}] in region [{3}].",
                            request.Directory,
                            request.BucketName,
                            request.KeyPrefix,
                            regionEndPoint.DisplayName), 
                        MessageType.Success);

            return true;
        }

        /// <summary>
        /// Called when a file in the directory is being uploaded.
        /// </summary>
        /// <param name="sender">The sending object.</param>
        /// <param name="uploadDirectoryFileRequestArgs">The object containing the event arguments.</param>
        private void RequestOnUploadDirectoryFileRequestEvent(object sender, UploadDirectoryFileRequestArgs uploadDirectoryFileRequestArgs)
        {
            // Reports the local path of each file as the utility begins sending it.
            SendMessage(string.Format("Uploading [{0}].", uploadDirectoryFileRequestArgs.UploadRequest.FilePath), MessageType.Verbose);
        }

        /// <summary>
        /// Called when the progress of copying the directory has changed.
        /// </summary>
        /// <param name="sender">The sending object.</param>
        /// <param name="uploadDirectoryProgressArgs">The object containing the event arguments.</param>
        private void RequestOnUploadDirectoryProgressEvent(object sender, UploadDirectoryProgressArgs uploadDirectoryProgressArgs)
        {
            try
            {
                // Percentage of bytes sent across the whole folder; 512 of 2048 bytes gives 25. A
                // TotalBytes of zero (only empty files) leaves nothing to send, so it counts as 100.
                double progress = uploadDirectoryProgressArgs.TotalBytes == 0 ? 100 : ((double)uploadDirectoryProgressArgs.TransferredBytes / uploadDirectoryProgressArgs.TotalBytes) * 100;
                // The cast truncates, so 99.9 is reported as 99; the final 100 is sent after the
                // upload ends.
                Context.SendProgressMessage(string.Format("Uploading [{0}]", uploadDirectoryProgressArgs.CurrentFile), (int)progress);           
            }
            catch (MissingContextException)
            {
            }
        }

        /// <summary>
        /// Validate the current state of the action. Reports errors messages that will be displayed to the user.
        /// </summary> 
        /// <param name="validationContext"><see cref="ICustomActionValidateContext"/> interface for accessing properties. Also includes methods to report validation errors.</param>
        public override void OnValidate(RentaRel.CustomActionApi.Interop.ICustomActionValidateContext validationContext)
        {
            // Checks the unexpanded stored value, so a value that expands to an empty string still
            // passes validation.
            if (string.IsNullOrEmpty(GetString(PropertyBucketName)))
            {
                SendValidationError("Bucket name", "You must specify a bucket name.");
            }

            if (string.IsNullOrEmpty(GetString(PropertyFolderPath)))
            {
                SendValidationError("File path", "You must specify a folder to upload.");
            }

            // The key prefix is required here, unlike the file upload, because the abort lookup
            // matches on it.
            if (string.IsNullOrEmpty(GetString(PropertyKeyPrefix)))
            {
                SendValidationError("Key Prefix", "You must specify a key prefix to upload.");
            }

            if (string.IsNullOrEmpty(GetString(PropertyRegionEndPoint)))
            {
                SendValidationError("Region end point", "You must specify a S3 end point to connect to.");
            }
        }
    }
}
