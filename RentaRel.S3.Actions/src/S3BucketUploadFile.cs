using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using RentaRel.CustomActionApi;
using Amazon;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Transfer;

namespace RentaRel.S3.Actions
{
    /// <summary>
    /// Uploads a file to an S3 bucket.
    /// </summary>
    public class S3BucketUploadFile : RentaRel.S3.Actions.S3BaseAction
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
        /// Gets the expanded local file path.
        /// </summary>
        public string FilePath
        {
            get
            {
                return ExpandProperty(PropertyFilePath);
            }
        }

        /// <summary>
        /// Gets the expanded S3 key.
        /// </summary>
        public string S3Key
        {
            get { return ExpandProperty(PropertyS3Key); }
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
            get { return "S3 Bucket Upload File"; }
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
            
            // The client to upload with.
            IAmazonS3 s3Client = new AmazonS3Client(credentials, regionEndPoint);

            // The request to perform.
            TransferUtilityUploadRequest request = new TransferUtilityUploadRequest()
            {    
                BucketName = BucketName,
                FilePath = FilePath,
                Key = S3Key,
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
            
            // Attach the progress event handler.
            request.UploadProgressEvent += RequestOnUploadProgressEvent;

            SendMessage(string.Format("Started upload of [{0}] to bucket [{1}] as [{2}] in region [{3}].",
                            request.FilePath,
                            request.BucketName,
                            request.Key,
                            regionEndPoint.DisplayName),
                        MessageType.Verbose);
            
            #endregion

            #region Upload
        
            using (s3Client)
            using (TransferUtility utility = new TransferUtility(s3Client))
            {
                SendMessage(string.Format("Uploading [{0}] to bucket [{1}]...", request.FilePath, request.BucketName), MessageType.Verbose);

                IAsyncResult uploadResult;

                try
                {
                    // The upload is started asynchronously so this thread stays free to poll for a
                    // user stop between waits.
                    uploadResult = utility.BeginUpload(request, null, null);
                }
                catch (AmazonS3Exception exception)
                {
                    SendMessage(string.Format("Upload of [{0}] to bucket [{1}] in region [{2}] failed.", request.FilePath, request.BucketName, regionEndPoint.DisplayName), MessageType.Error);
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

                            // The first in the list is the one.
                            MultipartUpload upload = uploads.FirstOrDefault(x => x.Key == request.Key);
                            // Only a multipart upload with exactly this key can be found; a file
                            // sent in a single request has no entry in this list.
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
                                    SendMessage(string.Format("Upload of [{0}] to bucket [{1}] in region [{2}] was aborted.", request.FilePath, request.BucketName, regionEndPoint.DisplayName), MessageType.Error);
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
                            SendMessage(string.Format("Upload of [{0}] to bucket [{1}] in region [{2}] failed to abort.", request.FilePath, request.BucketName, regionEndPoint.DisplayName), MessageType.Error);

                            return false;
                        }
                        catch (AmazonS3Exception exception)
                        {
                            SendMessage(string.Format("Upload of [{0}] to bucket [{1}] in region [{2}] failed.", request.FilePath, request.BucketName, regionEndPoint.DisplayName), MessageType.Error);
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
                    utility.EndUpload(uploadResult);
                }
                catch (AmazonS3Exception exception)
                {
                    SendMessage(string.Format("Upload of [{0}] to bucket [{1}] in region [{2}] failed.", request.FilePath, request.BucketName, regionEndPoint.DisplayName), MessageType.Error);
                    SendMessage(string.Format("Upload end failed with [{0}].", exception.Message), MessageType.Error);
                
                    return false;                
                }
            }
            
            #endregion

            // Flag complete.
            Context.SendProgressMessage("Upload complete", 100);
            SendMessage(string.Format("Upload of [{0}] to bucket [{1}] as [{2}] in region [{3}].",
                            request.FilePath,
                            request.BucketName,
                            request.Key,
                            regionEndPoint.DisplayName), 
                        MessageType.Success);

            return true;
        }
        
        /// <summary>
        /// Called when the progress of uploading the file has changed.
        /// </summary>
        /// <param name="sender">The sending object.</param>
        /// <param name="uploadProgressArgs">The object containing the event arguments.</param>
        private void RequestOnUploadProgressEvent(object sender, UploadProgressArgs uploadProgressArgs)
        {
            try
            {
                // Runs on a transfer worker thread; a missing context is ignored so a progress
                // update never fails the upload.
                Context.SendProgressMessage(string.Format("Uploading [{0}]", uploadProgressArgs.FilePath), uploadProgressArgs.PercentDone);           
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

            // The S3 key is not required here; OnExecute passes whatever the key expands to.
            if (string.IsNullOrEmpty(GetString(PropertyFilePath)))
            {
                SendValidationError("File path", "You must specify a file to upload.");
            }

            if (string.IsNullOrEmpty(GetString(PropertyRegionEndPoint)))
            {
                SendValidationError("Region end point", "You must specify a S3 end point to connect to.");
            }
        }
    }
}
