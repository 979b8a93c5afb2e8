/*
 * Supplies the shared plumbing for the S3 actions. It holds the host property names the actions
 * read and turns the stored access and secret keys into usable values. It also routes the host's
 * Execute and Validate calls into each subclass's OnExecute and OnValidate. Execute wraps
 * OnExecute so that any exception becomes an error message and a false result. A terminate event
 * from the host only sets Terminated; a stop during a running transfer is instead detected by
 * polling ActionStoppedByUser.
 */
using System;
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Transfer;
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.S3.Actions
{
    /// <summary>
    /// Base class for the S3 actions.
    /// </summary>
    public abstract class S3BaseAction : StandardAction
    {
        #region Property names

        /// <summary>
        /// Names under which the host stores each setting; subclasses pass them to GetString,
        /// ExpandProperty or the property store, so each must match the name the host uses.
        /// </summary>
        protected const string PropertyAccessKey = "AccessKey";
        protected const string PropertySecretKey = "SecretKey";
        protected const string PropertyRegionEndPoint = "RegionEndPoint";
        protected const string PropertyBucketName = "BucketName";
        protected const string PropertyCannedAcl = "CannedAcl";
        protected const string PropertyKeysToDelete = "KeysToDelete";
        protected const string PropertyFilePath = "FilePath";
        protected const string PropertyFolderPath = "FolderPath";
        protected const string PropertyS3Key = "S3Key";
        protected const string PropertyPrefix = "Prefix";
        protected const string PropertyPrefixKey = "PrefixKey";
        protected const string PropertyKeyPrefix = "KeyPrefix";
        protected const string PropertyConcurrentDownload = "ConcurrentDownload";
        protected const string PropertyOutputVariable = "OutputVariable";
        protected const string PropertyTimeout = "Timeout";
        protected const string PropertySearchOptions = "SearchOptions";
        protected const string PropertySearchPattern = "SearchPattern";
        protected const string PropertyStorageClass = "StorageClass";

        #endregion

        /// <summary>
        /// Gets the aws secret key.
        /// </summary>
        /// <value>The aws secret key.</value>
        public string SecretKey
        {
            get
            {
                // The stored value is decrypted first and expanded afterwards, so expressions
                // inside the secret are resolved on the plain text; every read of this property
                // repeats the whole chain.
                string secretKeyEncrypted = GetString(PropertySecretKey);
                string secretKeyDecrypted = Context.DecryptString(secretKeyEncrypted);
                string secretKeyExpanded = ExpandExpression(secretKeyDecrypted);
                return secretKeyExpanded;
            }
        }

        /// <summary>
        /// Gets the aws access key.
        /// </summary>
        /// <value>The aws access key.</value>
        public string AccessKey
        {
            get
            {
                // Same read, decrypt and expand chain as SecretKey, applied to the access key;
                // both feed BasicAWSCredentials in every subclass.
                string accessKeyEncrypted = GetString(PropertyAccessKey);
                string accessKeyDecrypted = Context.DecryptString(accessKeyEncrypted);
                string accessKeyExpanded = ExpandExpression(accessKeyDecrypted);
                return accessKeyExpanded;
            }
        }

        /// <summary>
        /// Gets a value stating whether or not the action was stopped by the user.
        /// </summary>
        protected bool ActionStoppedByUser
        {
            // Read live from the context on each access, so the download loops see a stop request
            // on their next poll.
            get { return Context.IsStopSignalled; }
        }

        protected S3BaseAction()
        {
            // Terminated starts false and the handler below sets it once the host raises
            // OnTerminate.
            Terminated = false;
            OnTerminate += OnTerminateHandler;
        }

        private void OnTerminateHandler(object sender, EventArgs eventArgs)
        {
            Terminated = true;
        }

        /// <summary>
        /// Executes the specified action synchronously.
        /// </summary>
        public sealed override bool Execute()
        {
            try
            {
                // Subclasses catch only the S3 exceptions they expect; anything else, such as a
                // file system or argument error, lands here and becomes an error message with a
                // false result instead of escaping to the host.
                return OnExecute();
            }
            catch (Exception exception)
            {
                SendMessage(String.Format("Upload end failed with an unexpected exception [{0}].", exception.Message),
                            MessageType.Error);
                return false;
            }
        }

         public sealed override void Validate()
        {
            // Hands the host's validate context to the subclass; OnValidate reports problems
            // through SendValidationError rather than a return value.
            OnValidate(ValidateContext);
        }
    }
}
