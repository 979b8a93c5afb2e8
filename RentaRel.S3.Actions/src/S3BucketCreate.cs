/*
 * Creates one S3 bucket. It builds credentials from the decrypted keys, resolves the configured
 * region and sends a PutBucket request with an optional canned ACL, reporting each step to the
 * host. A region lookup failure or an S3 error ends the action with false after an error message.
 * The client is disposed whether the request succeeds or fails.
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
    public class S3BucketCreate : S3BaseAction
    {
        public string RegionEndPoint
        {
            get { return ExpandProperty(PropertyRegionEndPoint); }
        }

        public string BucketName
        {
            get { return ExpandProperty(PropertyBucketName); }
        }

        public string CannedAcl
        {
            get { return ExpandProperty(PropertyCannedAcl); }
        }

        public override string ActionName
        {
            get { return "S3 Bucket Create"; }
        }

        public override bool OnExecute()
        {
            AWSCredentials credentials = new BasicAWSCredentials(AccessKey, SecretKey);
            RegionEndpoint regionEndpoint;
            try
            {
                // Any exception from resolving the region name is reported and stops the action
                // before a client exists, so nothing needs disposing on this path.
                regionEndpoint = RegionEndpoint.GetBySystemName(RegionEndPoint);
            }
            catch (Exception exception)
            {
                SendMessage(String.Format("Retrieving region end point failed with [{0}].", exception.Message),
                            MessageType.Error);
                return false;
            }

            IAmazonS3 client = new AmazonS3Client(credentials, regionEndpoint);
            // UseClientRegion makes the request create the bucket in the region the client was
            // built for, so RegionEndPoint decides where the bucket lives.
            var putRequest = new PutBucketRequest
                                 {
                                     BucketName = ExpandProperty(PropertyBucketName),
                                     UseClientRegion = true
                                 };
            var acl = S3CannedACL.FindValue(CannedAcl);
            // NoACL stands for no choice; only another value is put on the request, otherwise the
            // service default applies.
            if (acl != S3CannedACL.NoACL)
            {
                putRequest.CannedACL = acl;
            }

            SendMessage(String.Format("Started creation of [{0}] in region [{1}].", putRequest.BucketName, regionEndpoint.DisplayName),
                        MessageType.Detail);

            SendMessage(String.Format("Creating [{0}]...", putRequest.BucketName), MessageType.Detail);
            try
            {
                // Only AmazonS3Exception is handled here; other exceptions propagate, still run
                // the finally below, and are reported by Execute in the base class.
                client.PutBucket(putRequest);
            }
            catch (AmazonS3Exception exception)
            {
                SendMessage(String.Format("Creation of [{0}] in region [{1}] failed.", putRequest.BucketName, regionEndpoint.DisplayName),
                          MessageType.Error);
                SendMessage(String.Format("Creation failed with [{0}].", exception.Message), MessageType.Error);
                return false;
            }
            finally
            {
                client.Dispose();
            }



            Context.SendProgressMessage("Download complete", 100);
            SendMessage(String.Format("Creation of [{0}] in region [{1}] succeeded!", putRequest.BucketName, regionEndpoint.DisplayName),
                         MessageType.Success);

            return true;
        }

        public override void OnValidate(ICustomActionValidateContext validationContext)
        {
            // Raises no validation errors, so an empty bucket or region name shows up only at run
            // time, through the region lookup or the service.
            return;
        }
    }
}
