/*
 * Deletes a list of keys from one bucket in a single DeleteObjects request and reports each key
 * the service confirms as deleted. The keys come from a list-valued host property, and each is
 * expanded as an expression before it is added. Per-key failures arrive as a
 * DeleteObjectsException and are listed one by one. Any other S3 error is reported as a whole, and
 * both cases end the action with false. Validation checks that bucket and region are set and that
 * the list holds between 1 and 1000 keys.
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
    public class S3BucketDeleteObject : S3BaseAction
    {
        #region Properties

        public string RegionEndPoint
        {
            get { return ExpandProperty(PropertyRegionEndPoint); }
        }

        public string BucketName
        {
            get { return ExpandProperty(PropertyBucketName); }
        }

        public IStringsObject KeysToDelete
        {
            // Read from the property store as a COM strings object; each access makes a new call,
            // so OnExecute reads it once into a local.
            get { return Context.Properties.get_PropertyAsStrings(PropertyKeysToDelete); }
        }

        #endregion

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
            var deleteRequest = new DeleteObjectsRequest
                                 {
                                     BucketName = ExpandProperty(PropertyBucketName)
                                 };

            IStringsObject keysToDelete = KeysToDelete;
            // The index runs from 0 to Count − 1; with stored keys a and b the request carries two
            // objects, each added after expression expansion.
            for (int index = 0; index < keysToDelete.Count; index++)
            {
                deleteRequest.AddKey(ExpandExpression(keysToDelete[index]));
            }

            SendMessage(String.Format("Started deletion of [{0}] keys from bucket [{1}] in region [{2}].", deleteRequest.Objects.Count,
                                      deleteRequest.BucketName, regionEndpoint.DisplayName), MessageType.Detail);
            try
            {
                DeleteObjectsResponse response = client.DeleteObjects(deleteRequest);
                // Only the keys the response lists as deleted are reported; the loop makes no
                // comparison with the requested keys.
                foreach (DeletedObject deletedObject in response.DeletedObjects)
                {
                    SendMessage(String.Format("Deleted [{0}].", deletedObject.Key), MessageType.Detail);
                }
            }
            catch (DeleteObjectsException exception)
            {
                // Placed before the general AmazonS3Exception handler so that partial failures are
                // reported key by key; each DeleteError carries the key and the service's message.
                foreach (DeleteError error in exception.Response.DeleteErrors)
                {
                    SendMessage(String.Format("Deletion of [{0}] failed with [{1}].", error.Key, error.Message), MessageType.Error);
                }
                return false;
            }
            catch (AmazonS3Exception exception)
            {
                SendMessage(String.Format("Deletion of keys from [{0}] in region [{1}] failed.", deleteRequest.BucketName, regionEndpoint.DisplayName),
                          MessageType.Error);
                SendMessage(String.Format("Deletion failed with [{0}].", exception.Message), MessageType.Error);
                return false;
            }
            finally
            {
                client.Dispose();
            }

            Context.SendProgressMessage("Deletion complete", 100);
            SendMessage(String.Format("Deletion of keys from [{0}] in region [{1}] succeeded!", deleteRequest.BucketName, regionEndpoint.DisplayName),
                         MessageType.Success);

            return true;
        }

        public override void OnValidate(ICustomActionValidateContext validationContext)
        {
            // Checks the raw stored text, not the expanded value, so an expression passes as long
            // as its text is non-empty.
            var bucketName = GetString(PropertyBucketName);
            if (String.IsNullOrEmpty(bucketName))
            {
                SendValidationError("Bucket name", "You must specify a bucket name.");
            }

            // Reads the list through the validate context passed in rather than through Context.
            IStringsObject keysToDeleteObject = validationContext.Properties.get_PropertyAsStrings(PropertyKeysToDelete);
            if (keysToDeleteObject.Count <= 0)
            {
                SendValidationError("Keys to delete", "You must specify keys to delete from the bucket.");
            }

            // S3 accepts at most 1000 keys in one DeleteObjects request, and OnExecute sends all
            // keys in one request; 1001 keys trigger this error, while 0 trigger the one above.
            if (keysToDeleteObject.Count > 1000)
            {
                SendValidationError("Keys to delete", "You must specify no more than 1000 keys to delete from the bucket.");
            }

            var region = GetString(PropertyRegionEndPoint);
            if (String.IsNullOrEmpty(region))
            {
                SendValidationError("Region end point", "You must specify a S3 end point to connect to.");
            }
        }
    }
}
