/*
 * Runs each S3 action through TestHost against a local S3-compatible server, then checks the
 * results with a plain AmazonS3Client using the same credentials and region. A static constructor
 * fills in a default endpoint only when none is set. Each test gets its own random bucket name.
 * Most tests first create that bucket through the S3BucketCreate action, so a failure there shows
 * up in nearly every test. Put and Get write and read objects directly, bypassing the actions. The
 * validation theory runs each action with an empty store and checks which required fields are
 * reported, in order.
 */
using System;
using System.IO;
using System.Linq;
using Amazon;
using Amazon.S3;
using Amazon.S3.Model;
using RentaRel.CustomActionApi;
using RentaRel.S3.Actions;
using Xunit;

namespace RentaRel.Tests
{
    /// <summary>S3 actions against the s3rver that the test command starts (AWS_ENDPOINT_URL_S3).</summary>
    public class S3ActionTests
    {
        static S3ActionTests()
        {
            // The endpoint is only set when the variable is empty, so whatever starts the server
            // can pick another one.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL_S3")))
                Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_S3", "http://127.0.0.1:4568");
        }

        private readonly TestHost _host = new TestHost();
        /// <summary>
        /// "test-" plus 12 lower-case hex digits, which keeps the name lower case as S3 bucket
        /// names require.
        /// </summary>
        private readonly string _bucket = "test-" + Guid.NewGuid().ToString("N").Substring(0, 12);

        /// <summary>
        /// Without a bucket, the store suits actions that work across buckets, such as listing
        /// them.
        /// </summary>
        private static PropertyStore Store(string bucket = null)
        {
            var store = new PropertyStore().Set("AccessKey", "S3RVER").Set("SecretKey", "S3RVER").Set("RegionEndPoint", "us-east-1");
            return bucket == null ? store : store.Set("BucketName", bucket);
        }

        /// <summary>
        /// The client talks to the server directly, so setup and checks don't depend on the actions
        /// under test.
        /// </summary>
        private static AmazonS3Client Client()
        {
            return new AmazonS3Client("S3RVER", "S3RVER", RegionEndpoint.USEast1);
        }

        private void CreateBucket()
        {
            Assert.True(_host.Run<S3BucketCreate>(Store(_bucket)), _host.Output);
        }

        private void Put(string key, string content)
        {
            Client().PutObject(new PutObjectRequest { BucketName = _bucket, Key = key, ContentBody = content });
        }

        private string Get(string key)
        {
            // The response and the reader are both disposed; ReadToEnd returns the whole object as
            // a string.
            using (var response = Client().GetObject(_bucket, key))
            using (var reader = new StreamReader(response.ResponseStream))
                return reader.ReadToEnd();
        }

        [Fact]
        public void BucketCreate_creates_the_bucket()
        {
            CreateBucket();
            Assert.Contains(Client().ListBuckets().Buckets, b => b.BucketName == _bucket);
        }

        [Fact]
        public void BucketDelete_removes_the_bucket()
        {
            CreateBucket();
            Assert.True(_host.Run<S3BucketDelete>(Store(_bucket)), _host.Output);
            Assert.DoesNotContain(Client().ListBuckets().Buckets, b => b.BucketName == _bucket);
        }

        [Fact]
        public void BucketList_puts_the_buckets_into_the_variable()
        {
            CreateBucket();
            Assert.True(_host.Run<S3BucketList>(Store().Set("OutputVariable", "BUCKETS")), _host.Output);
            // Each bucket appears in the variable as its name in brackets followed by a newline.
            Assert.Contains("[" + _bucket + "]\n", (string)_host.Session.Variables["BUCKETS"]);
        }

        [Fact]
        public void BucketUploadFile_stores_the_file_under_its_key()
        {
            CreateBucket();
            var file = Path.Combine(TestHost.TempFolder(), "up.txt");
            File.WriteAllText(file, "uploaded content");
            // The key carries a "docs/" prefix, and the object is read back under exactly that
            // key.
            Assert.True(_host.Run<S3BucketUploadFile>(Store(_bucket).Set("FilePath", file).Set("S3Key", "docs/up.txt").Set("StorageClass", "STANDARD")), _host.Output);
            Assert.Equal("uploaded content", Get("docs/up.txt"));
        }

        [Fact]
        public void BucketUploadDirectory_uploads_matching_files_of_all_folders_under_the_prefix()
        {
            CreateBucket();
            var folder = TestHost.TempFolder();
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "a.txt"), "a");
            File.WriteAllText(Path.Combine(folder, "skip.log"), "no");
            File.WriteAllText(Path.Combine(folder, "sub", "b.txt"), "b");
            // "All Directories" takes files from subfolders too, and "*.txt" leaves out skip.log.
            // Each key is the prefix, a slash, then the relative path with forward slashes, so
            // sub\b.txt becomes "site/sub/b.txt".
            Assert.True(_host.Run<S3BucketUploadDirectory>(Store(_bucket).Set("FolderPath", folder).Set("KeyPrefix", "site")
                .Set("SearchOptions", "All Directories").Set("SearchPattern", "*.txt").Set("StorageClass", "STANDARD")), _host.Output);
            // Sorting makes the comparison independent of the order the server lists objects in.
            var keys = Client().ListObjects(_bucket).S3Objects.Select(o => o.Key).OrderBy(k => k).ToArray();
            Assert.Equal(new[] { "site/a.txt", "site/sub/b.txt" }, keys);
            Assert.Equal("b", Get("site/sub/b.txt"));
        }

        [Fact]
        public void BucketListObjects_pages_through_all_objects_with_the_prefix()
        {
            CreateBucket();
            // Twelve keys, "p/00" to "p/11", plus one key outside the prefix. The count checks
            // that every matching object is listed and nothing else.
            for (var i = 0; i < 12; i++)
                Put("p/" + i.ToString("00"), "x");
            Put("other", "x");
            Assert.True(_host.Run<S3BucketListObjects>(Store(_bucket).Set("Prefix", "p/").Set("OutputVariable", "OBJECTS")), _host.Output);
            var lines = ((string)_host.Session.Variables["OBJECTS"]).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(12, lines.Length);
            Assert.All(lines, l => Assert.Contains("[p/", l));
        }

        [Fact]
        public void BucketDownloadFile_into_a_folder_keeps_the_key_file_name()
        {
            CreateBucket();
            Put("deep/name.txt", "downloaded");
            var folder = TestHost.TempFolder();
            // FilePath is an existing folder, so the file takes the last segment of the key:
            // "deep/name.txt" becomes name.txt in that folder.
            Assert.True(_host.Run<S3BucketDownloadFile>(Store(_bucket).Set("S3Key", "deep/name.txt").Set("FilePath", folder)), _host.Output);
            Assert.Equal("downloaded", File.ReadAllText(Path.Combine(folder, "name.txt")));
        }

        [Fact]
        public void BucketDownloadDirectory_downloads_the_keys_under_the_prefix()
        {
            CreateBucket();
            Put("dir/one.txt", "1");
            Put("dir/sub/two.txt", "2");
            Put("elsewhere.txt", "3");
            var folder = TestHost.TempFolder();
            // Prefix "dir" maps dir/one.txt to one.txt and dir/sub/two.txt to sub\two.txt under
            // the folder; keys outside the prefix are not downloaded.
            Assert.True(_host.Run<S3BucketDownloadDirectory>(Store(_bucket).Set("PrefixKey", "dir").Set("FolderPath", folder)), _host.Output);
            Assert.Equal("1", File.ReadAllText(Path.Combine(folder, "one.txt")));
            Assert.Equal("2", File.ReadAllText(Path.Combine(folder, "sub", "two.txt")));
            Assert.False(File.Exists(Path.Combine(folder, "elsewhere.txt")));
        }

        [Fact]
        public void BucketDownloadDirectory_stopped_by_the_user_ends_the_transfer_before_it_returns()
        {
            CreateBucket();
            for (var i = 0; i < 20; i++)
                Put("dir/" + i.ToString("00"), "x");
            var folder = TestHost.TempFolder();
            // The stop flag is set before the step runs, so the action sees the stop request
            // straight away.
            _host.Session.StopSignalled = true;
            Assert.False(_host.Run<S3BucketDownloadDirectory>(Store(_bucket).Set("PrefixKey", "dir").Set("FolderPath", folder)));
            Assert.Contains("Download was aborted by user.", _host.Output);
            // The two-second pause gives any transfer still running time to write files, so an
            // empty folder afterwards shows the transfer really ended before the step returned.
            System.Threading.Thread.Sleep(2000);
            Assert.Empty(Directory.GetFiles(folder));
        }

        [Fact]
        public void BucketDeleteObject_deletes_the_listed_keys_only()
        {
            CreateBucket();
            Put("a", "1");
            Put("b", "2");
            Put("c", "3");
            // KeysToDelete is passed as a List<string>; only the two listed keys go and "b" stays.
            Assert.True(_host.Run<S3BucketDeleteObject>(Store(_bucket).Set("KeysToDelete", new System.Collections.Generic.List<string> { "a", "c" })), _host.Output);
            Assert.Equal(new[] { "b" }, Client().ListObjects(_bucket).S3Objects.Select(o => o.Key).ToArray());
        }

        [Theory]
        [InlineData(typeof(S3BucketDeleteObject), "Bucket name|Keys to delete|Region end point")]
        [InlineData(typeof(S3BucketDownloadFile), "Bucket name|File path|S3 key|Region end point")]
        [InlineData(typeof(S3BucketDownloadDirectory), "Bucket name|Folder path|Prefix Key|Region end point")]
        [InlineData(typeof(S3BucketList), "Region end point")]
        [InlineData(typeof(S3BucketListObjects), "Bucket name|Region end point")]
        [InlineData(typeof(S3BucketUploadFile), "Bucket name|File path|Region end point")]
        [InlineData(typeof(S3BucketUploadDirectory), "Bucket name|File path|Key Prefix|Region end point")]
        public void Empty_required_fields_give_validation_errors_and_the_step_fails(Type action, string fields)
        {
            // Runs the action with an empty store. Each row lists the fields expected in the
            // validation errors, in order. Note that the upload-directory row expects "File path",
            // not "Folder path".
            Assert.False(_host.Session.RunStep(Activator.CreateInstance(action), new PropertyStore()));
            var reported = _host.Output.Split('\n').Where(l => l.StartsWith("[Validation error] "))
                .Select(l => l.Substring(19, l.IndexOf(':') - 19)).ToArray();
            Assert.Equal(fields.Split('|'), reported);
        }

        [Fact]
        public void DeleteObject_refuses_more_than_1000_keys()
        {
            // 1001 keys, "k0" to "k1000", one more than the limit; the bucket is never created,
            // and the check only looks at the limit message.
            var keys = Enumerable.Range(0, 1001).Select(i => "k" + i).ToList();
            Assert.False(_host.Run<S3BucketDeleteObject>(Store(_bucket).Set("KeysToDelete", keys)));
            Assert.Contains("no more than 1000 keys", _host.Output);
        }

        [Fact]
        public void An_empty_region_stops_before_any_request()
        {
            var store = Store(_bucket);
            // The region is a %NAME% reference to a session variable that holds an empty string.
            store.Set("RegionEndPoint", "%NO_SUCH_VARIABLE_EMPTY%");
            _host.Session.Variables["NO_SUCH_VARIABLE_EMPTY"] = "";
            Assert.False(_host.Run<S3BucketCreate>(store));
            Assert.Contains("Retrieving region end point failed", _host.Output);
            // No "Creating [" line means the step stopped before it began creating the bucket.
            Assert.DoesNotContain("Creating [", _host.Output);
        }

        [Fact]
        public void DownloadDirectory_into_a_missing_folder_fails()
        {
            CreateBucket();
            // The "missing" subfolder is never created, so the target folder does not exist.
            var missing = Path.Combine(TestHost.TempFolder(), "missing");
            Assert.False(_host.Run<S3BucketDownloadDirectory>(Store(_bucket).Set("PrefixKey", "dir").Set("FolderPath", missing)));
            Assert.Contains("The directory [" + missing + "] does not exist.", _host.Output);
        }

        [Fact]
        public void A_failed_request_reports_the_server_error()
        {
            // The bucket was never created, so the delete fails. The message names the region by
            // its display name for us-east-1 and includes the server's error text.
            Assert.False(_host.Run<S3BucketDelete>(Store(_bucket)));
            Assert.Contains("Deletion of [" + _bucket + "] in region [US East (N. Virginia)] failed.", _host.Output);
            Assert.Contains("Deletion failed with [The specified bucket does not exist", _host.Output);
        }
    }
}
