/*
 * Lists the account's buckets through a client built for the configured region and reports one
 * line per bucket with its creation date and name. The full list is fetched and the client
 * disposed before anything is reported, so an S3 error ends the action with false and lists
 * nothing. When an output variable name is set, the same lines are also joined into one string and
 * stored in that host variable.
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
    public class S3BucketList : S3BaseAction
    {
        public string RegionEndPoint
        {
            get { return ExpandProperty(PropertyRegionEndPoint); }
        }

        /// <summary>
        /// Read with GetString rather than ExpandProperty, so the variable name is used as stored,
        /// without expression expansion.
        /// </summary>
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
            // ListBuckets takes no bucket filter; the region only selects the endpoint the request
            // is sent to.
            var listRequest = new ListBucketsRequest();

            SendMessage(String.Format("Started listing buckets in [{0}].", regionEndpoint.DisplayName), MessageType.Detail);

            SendMessage(String.Format("Listing buckets in [{0}]...", regionEndpoint.DisplayName), MessageType.Detail);


            List<S3Bucket> buckets = new List<S3Bucket>();
            try
            {
                var response = client.ListBuckets(listRequest);
                // Copied into a local list so the client can be disposed in the finally before the
                // report is built.
                buckets.AddRange(response.Buckets);
            }
            catch (AmazonS3Exception exception)
            {
                SendMessage(String.Format("Listing buckets in [{0}] failed.", regionEndpoint.DisplayName), MessageType.Error);
                SendMessage(String.Format("Listing failed with [{0}].", exception.Message), MessageType.Error);
                return false;
            }
            finally
            {
                client.Dispose();
            }

            StringBuilder stringBuilder = new StringBuilder();
            SendMessage(String.Format("Listing for [{0}] - [CreationDate] [BucketName]", regionEndpoint.DisplayName));
            foreach (S3Bucket bucket in buckets)
            {
                var message = String.Format("[{0}] - [{1}]", bucket.CreationDate, bucket.BucketName);
                // Each line ends with a newline, so two buckets give two lines and a trailing
                // newline, and no buckets give an empty string.
                stringBuilder.Append(message + "\n");
                SendMessage(message, MessageType.Detail);
            }

            // OutputVariable calls GetString on each use, here twice; an empty name skips storing
            // the listing.
            if (!String.IsNullOrEmpty(OutputVariable ))
            {
                Context.SetVariable(OutputVariable, stringBuilder.ToString());
            }
            SendMessage(String.Format("Listing of buckets for [{0}] succeeded!", regionEndpoint.DisplayName), MessageType.Success);

            return true;
        }

        public override void OnValidate(ICustomActionValidateContext validationContext)
        {
            var region = GetString(PropertyRegionEndPoint);
            if (String.IsNullOrEmpty(region))
            {
                SendValidationError("Region end point", "You must specify a S3 end point to connect to.");
            }
        }
    }
}
