/*
 * Deletes one S3 bucket in the same sequence as bucket creation. It builds credentials from the
 * decrypted keys, looks up the region and sends a single DeleteBucket request through a client for
 * that region. It then reports success or the error. A failed region lookup or an S3 error from
 * the call reports the problem and returns false. The client is disposed in every outcome of the
 * request.
 */
using System;
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.S3.Actions
{
    public class S3BucketDelete : S3BaseAction
    {
        public string RegionEndPoint
        {
            get { return ExpandProperty(PropertyRegionEndPoint); }
        }

        public string BucketName
        {
            get { return ExpandProperty(PropertyBucketName); }
        }

        public override string ActionName
        {
            get { return "S3 Bucket Delete"; }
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
            // UseClientRegion sends the request to the region chosen by RegionEndPoint.
            var deleteRequest = new DeleteBucketRequest
                                 {
                                     BucketName = ExpandProperty(PropertyBucketName),
                                     UseClientRegion = true
                                 };
            
            SendMessage(String.Format("Started deletion of [{0}] in region [{1}].", deleteRequest.BucketName, regionEndpoint.DisplayName),
                        MessageType.Detail);

            SendMessage(String.Format("Deleting [{0}]...", deleteRequest.BucketName), MessageType.Detail);
            try
            {
               // An S3 error is reported with the bucket, the region and the service message; the
               // finally disposes the client on both paths.
               client.DeleteBucket(deleteRequest);
            }
            catch (AmazonS3Exception exception)
            {
                SendMessage(String.Format("Deletion of [{0}] in region [{1}] failed.", deleteRequest.BucketName, regionEndpoint.DisplayName),
                          MessageType.Error);
                SendMessage(String.Format("Deletion failed with [{0}].", exception.Message), MessageType.Error);
                return false;
            }
            finally
            {
                client.Dispose();
            }

           

            Context.SendProgressMessage("Download complete", 100);
            SendMessage(String.Format("Deletion of [{0}] in region [{1}] succeeded!", deleteRequest.BucketName, regionEndpoint.DisplayName),
                         MessageType.Success);

            return true;
        }

        public override void OnValidate(ICustomActionValidateContext validationContext)
        {
            // No validation errors are raised; an empty bucket or region name fails only when the
            // action runs.
            return;
        }
    }
}
