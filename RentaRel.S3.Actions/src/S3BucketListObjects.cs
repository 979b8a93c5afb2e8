/*
 * Lists the objects of one bucket, optionally limited to a key prefix, and reports each with its
 * last-modified time, storage class, size and key. Requests are paged ten keys at a time. Each
 * request continues from the marker the previous response returned, until the service reports the
 * listing as no longer truncated. All pages are gathered before any item is reported, and the
 * lines can also be stored as one newline-joined string in a host variable.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.S3.Actions
{
    public class S3BucketListObjects : S3BaseAction
    {
        public string RegionEndPoint
        {
            get { return ExpandProperty(PropertyRegionEndPoint); }
        }

        public string BucketName
        {
            get { return ExpandProperty(PropertyBucketName); }
        }

        public string S3Prefix
        {
            get { return ExpandProperty(PropertyPrefix); }
        }

        public string OutputVariable { get { return GetString(PropertyOutputVariable); } } 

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
            // MaxKeys of 10 caps each page, so 25 matching objects take three requests returning
            // 10, 10 and 5.
            var listRequest = new ListObjectsRequest
                                  {
                                      BucketName = ExpandProperty(PropertyBucketName),
                                      MaxKeys = 10
                                  };

            // The prefix is set only when non-empty, so an empty value lists the whole bucket;
            // S3Prefix is expanded again on each read.
            if (!String.IsNullOrEmpty(S3Prefix))
            {
                listRequest.Prefix = S3Prefix;
            }

            SendMessage(String.Format("Started listing items in bucket [{0}].", listRequest.BucketName), MessageType.Detail);

            SendMessage(
                String.Format("Listing items in bucket [{0}] in region [{1}]...", listRequest.BucketName,
                              regionEndpoint.DisplayName), MessageType.Detail);


            List<S3Object> items = new List<S3Object>();
            try
            {
                ListObjectsResponse response;
                do
                {
                    response = client.ListObjects(listRequest);
                    // The marker is copied before the loop condition is tested, so the next
                    // request starts from the point the current response names.
                    listRequest.Marker = response.NextMarker;
                    items.AddRange(response.S3Objects);
                } while (response.IsTruncated);
            }
            catch (AmazonS3Exception exception)
            {
                // An S3 error on any page discards the pages already gathered and ends the action
                // with false; the finally disposes the client either way.
                SendMessage(
                    String.Format("Listing items in bucket [{0}] in region [{1}] failed.", listRequest.BucketName,
                                  regionEndpoint.DisplayName), MessageType.Error);
                SendMessage(String.Format("Listing failed with [{0}].", exception.Message), MessageType.Error);
                return false;
            }
            finally
            {
                client.Dispose();
            }
            StringBuilder stringBuilder = new StringBuilder();
            SendMessage(String.Format("Listing for [{0}] - [LastModified] [StorageClass] [Size] [Key]", listRequest.BucketName));
            foreach (S3Object item in items)
            {
                // Each item becomes one message line and is also appended, followed by a newline,
                // to the text for the output variable.
                var message = String.Format("[{0}] - [{1}] - [{2}] - [{3}]", item.LastModified, item.StorageClass, item.Size, item.Key);
                stringBuilder.Append(message + "\n");
                SendMessage(message, MessageType.Detail);
            }

            // The variable name comes from GetString without expansion; an empty name leaves the
            // listing only in the messages.
            if (!String.IsNullOrEmpty(OutputVariable) )
            {
                Context.SetVariable(OutputVariable, stringBuilder.ToString());
            }

            SendMessage(String.Format("Listing of items from bucket [{0}] succeeded!", listRequest.BucketName), MessageType.Success);

            return true;
        }
        public override void OnValidate(ICustomActionValidateContext validationContext)
        {
            // Only bucket and region are required; the prefix and the output variable may be left
            // empty.
            var bucketName = GetString(PropertyBucketName);
            if (String.IsNullOrEmpty(bucketName))
            {
                SendValidationError("Bucket name", "You must specify a bucket name.");
            }

            var region = GetString(PropertyRegionEndPoint);
            if (String.IsNullOrEmpty(region))
            {
                SendValidationError("Region end point", "You must specify a S3 end point to connect to.");
            }
        }
    }
}
