/*
 * Runs the FTPS custom actions end to end against a local FTPS server whose home folder this
 * process can also reach on disk, so tests arrange remote files by writing them there directly and
 * check results by reading them back. Each test instance gets its own remote subfolder under Home
 * and its own local temp folder. Connect opens the "Test" connection and changes into that
 * subfolder, so relative remote paths in later steps land inside it. Every step goes through Run
 * into the host session, and tests assert on the step's result and on the host output, which grows
 * across all steps of one test. Dispose disconnects "Test" after every test.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using RentaRel.CustomActionApi;
using Xunit;

namespace RentaRel.Tests
{
    /// <summary>
    /// FTPS actions against the proftpd that the test command starts (127.0.0.1:2121, explicit
    /// TLS), each in a folder of its own, connected first as a run script does. Every test begins
    /// behind the component's licence check by marking it licensed itself.
    /// </summary>
    [Collection("FTPS")]
    public class FtpsActionTests : IDisposable
    {
        /// <summary>
        /// The environment variable wins; otherwise the folder is found four levels above the test
        /// assembly's folder, so it depends on the build output layout. It must be the server's
        /// root for the test user, because expected remote paths such as "/" + _dir + "/a/b" are
        /// built from it.
        /// </summary>
        private static readonly string Home = Environment.GetEnvironmentVariable("RENTAREL_FTPS_HOME")
            ?? Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.servers/ftps/home"));

        /// <summary>
        /// xUnit builds a new instance for each test, so each test has its own session variables,
        /// connections and output; within one test, Output holds the text of every earlier step
        /// too, so a Contains check can match a line from a previous step.
        /// </summary>
        private readonly TestHost _host = new TestHost();
        /// <summary>
        /// "t" plus the first 10 of the 32 hex digits of a GUID in "N" format (no hyphens), which
        /// keeps tests from sharing a remote folder.
        /// </summary>
        private readonly string _dir = "t" + Guid.NewGuid().ToString("N").Substring(0, 10);
        /// <summary>
        /// Local side of transfers and mirrors: download target, upload source and mirror source or
        /// destination.
        /// </summary>
        private readonly string _local = TestHost.TempFolder();

        /// <summary>
        /// The licence flag is static state shared by all tests; the licence test sets it to false,
        /// so every test sets it back before running any step.
        /// </summary>
        public FtpsActionTests()
        {
            SBUtils.__Global.Licensed = true;
            // Remote("") yields Home plus _dir, so the test's server folder exists before Connect
            // changes into it.
            Directory.CreateDirectory(Remote(""));
        }

        /// <summary>
        /// Runs after every test, including ones that never connected; the disconnect result is not
        /// asserted, so teardown cannot fail a test.
        /// </summary>
        public void Dispose()
        {
            // The flag is set again so that the disconnect is not refused after the licence test
            // left it false.
            SBUtils.__Global.Licensed = true;
            Run("FtpsDisconnectAction", Step());
        }

        /// <summary>
        /// Maps a path relative to the test's folder onto the server's disk; "" gives the folder
        /// itself.
        /// </summary>
        private string Remote(string path)
        {
            return Path.Combine(Home, _dir, path);
        }

        /// <summary>
        /// Every step uses the connection name "Test", the key under which the session keeps the
        /// open connection (it is read back under that name with kind "FTPS" further down).
        /// </summary>
        private static PropertyStore Step()
        {
            return new PropertyStore().Set("ConnectionName", "Test");
        }

        /// <summary>
        /// AllowSelfSigned is needed here: a test row below shows that turning it off gives
        /// "Self-Signed certificates are not allowed".
        /// </summary>
        private static PropertyStore ConnectStep()
        {
            return Step().Set("Server", "127.0.0.1").Set("Port", 2121).Set("Username", "rentarel").Set("Token", "rentarel")
                .Set("AllowSelfSigned", true);
        }

        /// <summary>
        /// The action name is appended to the actions namespace as given, so names cased like
        /// "FTPSUploadFilesAction" must match the class exactly.
        /// </summary>
        private bool Run(string action, PropertyStore properties)
        {
            return _host.Session.RunStep(HostSession.CreateAction("RentaRel.FTPS", "RentaRel.FTPS.Actions." + action), properties);
        }

        /// <summary>Connects and enters this test's folder.</summary>
        private void Connect()
        {
            // The host output is passed as the assert message so a failed step shows its log.
            Assert.True(Run("FtpsConnectAction", ConnectStep()), _host.Output);
            // The folder is relative, so it resolves against the login folder, the server root.
            Assert.True(Run("FtpsChangeDirectoryAction", Step().Set("Directory", _dir)), _host.Output);
        }

        /// <summary>
        /// Creates missing parent folders first, and returns the full path so callers can change
        /// the file's timestamp.
        /// </summary>
        private string Put(string path, string content)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Remote(path)));
            File.WriteAllText(Remote(path), content);
            return Remote(path);
        }

        [Fact]
        public void Connect_is_refused_while_the_component_is_not_licensed()
        {
            // Turning the licence off lasts only for this test; Dispose and the next constructor
            // set it back.
            SBUtils.__Global.Licensed = false;
            Assert.False(Run("FtpsConnectAction", ConnectStep()));
            Assert.Contains("[Error] Unable to connect to FTPS Server. The secure FTP component is not licensed", _host.Output);
        }

        [Fact]
        public void Connect_over_tls_lets_later_steps_use_the_connection_until_disconnect()
        {
            // DetailedLogging makes the connect step log the protocol, which is where the
            // certificate subject and the masked PASS line come from.
            Assert.True(Run("FtpsConnectAction", ConnectStep().Set("DetailedLogging", true)), _host.Output);
            Assert.Contains("Subject: CN=127.0.0.1", _host.Output);
            // Single checks that the password line is logged exactly once and only in masked form.
            Assert.Single(_host.Output.Split('\n').Where(l => l.Contains("SEND: PASS [Password Suppressed]")));
            Assert.Contains("[Success] FTPS Connection established successfully", _host.Output);
            Assert.True(Run("FtpsCheckIfConnectedAction", Step()), _host.Output);
            Assert.True(Run("FtpsNoopAction", Step()), _host.Output);
            Assert.True(Run("FtpsDisconnectAction", Step()), _host.Output);
            // After the disconnect the same connection name no longer counts as connected, so the
            // check step fails.
            Assert.False(Run("FtpsCheckIfConnectedAction", Step()));
            Assert.Contains("Test connection is not connected", _host.Output);
            // Reconnect lets the check step connect again with the settings of the earlier connect
            // and succeed.
            Assert.True(Run("FtpsCheckIfConnectedAction", Step().Set("Reconnect", true)), _host.Output);
            Assert.Contains("Successfully reconnected", _host.Output);
        }

        [Theory]
        [InlineData("AllowSelfSigned", false, "Self-Signed certificates are not allowed")]
        [InlineData("AllowTls12", false, "No SSL/TLS versions have been allowed.")]
        [InlineData("AuthMode", 9, "Invalid authentication mode specified.")]
        [InlineData("Username", "nobody", "Unable to connect to FTPS Server. 530 Login incorrect.")]
        [InlineData("CertFile", "/no/such/cert.pem", "Certificate file '/no/such/cert.pem' does not exist")]
        [InlineData("CompressionLevel", "high", "Invalid compression level")]
        [InlineData("ProxyType", "bogus", "Invalid proxy type 'bogus'")]
        public void Connect_fails_on_a_refused_setting(string property, object value, string message)
        {
            // Each row changes one setting of a working connect. UseProxy is true only for the
            // ProxyType row, so a proxy type is checked only there; ProxyHost is set in every row.
            Assert.False(Run("FtpsConnectAction", ConnectStep().Set(property, value).Set("UseProxy", property == "ProxyType").Set("ProxyHost", "127.0.0.1")));
            Assert.True(_host.Output.Contains(message), _host.Output);
        }

        [Fact]
        public void Connect_loads_the_certificate_file_and_reports_its_format()
        {
            // The server's certificate file sits one folder above Home.
            var certificate = Path.Combine(Home, "..", "server.crt");
            Assert.True(Run("FtpsConnectAction", ConnectStep().Set("CertFile", certificate)), _host.Output);
            Assert.Contains("PEM certificate '" + certificate + "' successfully loaded", _host.Output);
            // The PEM markers are present but the body is not base64, so the load must fail.
            File.WriteAllText(Path.Combine(_local, "bad.pem"), "-----BEGIN CERTIFICATE-----\nnot base64\n-----END CERTIFICATE-----");
            // A second connection name keeps this failing connect apart from the already open
            // "Test" connection.
            Assert.False(Run("FtpsConnectAction", ConnectStep().Set("ConnectionName", "Other").Set("CertFile", Path.Combine(_local, "bad.pem"))));
            Assert.Contains("Failed to load certificate file", _host.Output);
        }

        [Fact]
        public void Connect_with_global_settings_reads_the_global_values()
        {
            // Server is set empty, so the connect can only succeed by using the Global values; the
            // global proxy settings are given as well so that the proxy password can be checked.
            var store = Step().Set("UseGlobalSettings", true).Set("GlobalServer", "127.0.0.1").Set("GlobalPort", 2121)
                .Set("GlobalUsername", "rentarel").Set("GlobalToken", "rentarel").Set("GlobalAllowSelfSigned", true)
                .Set("GlobalAllowTLS12", true).Set("GlobalPassiveMode", true).Set("GlobalEncryptDataChannel", true).Set("Server", "")
                .Set("UseProxy", true).Set("UseGlobalProxy", true).Set("GlobalProxyHost", "127.0.0.1").Set("GlobalProxyType", "None").Set("GlobalProxyToken", "proxy-token");
            Assert.True(Run("FtpsConnectAction", store), _host.Output);
            // The session returns the connection object by name and kind, which shows that the
            // global proxy token was stored as its ProxyPassword.
            Assert.Equal("proxy-token", ((RentaRel.FTPS.FTPSObject)_host.Session.AquireProjectObject("Test", "FTPS")).ProxyPassword);
        }

        [Fact]
        public void Folder_actions_change_report_create_and_remove_folders()
        {
            Connect();
            // A backslash path creates both nested folders on the server.
            Assert.True(Run("FtpsCreateDirectoryAction", Step().Set("Directory", "a\\b")), _host.Output);
            Assert.True(Directory.Exists(Remote("a/b")));
            // Creating an existing folder fails unless NoFailIfDirExists is set, as the next step
            // shows.
            Assert.False(Run("FtpsCreateDirectoryAction", Step().Set("Directory", "a/b")));
            Assert.True(Run("FtpsCreateDirectoryAction", Step().Set("Directory", "a/b").Set("NoFailIfDirExists", true)), _host.Output);
            Assert.True(Run("FtpsChangeDirectoryAction", Step().Set("Directory", "a/b")), _host.Output);
            Assert.True(Run("FtpsGetRemoteDirectoryAction", Step().Set("OutputVariable", "DIR")), _host.Output);
            // The remote folder is reported as an absolute server path from the root, without a
            // trailing slash.
            Assert.Equal("/" + _dir + "/a/b", _host.Session.Variables["DIR"]);
            // With LogAfterChange the new folder, one level up, is logged with the "[Courier]"
            // prefix.
            Assert.True(Run("FtpsChangeUpDirectoryAction", Step().Set("LogAfterChange", true)), _host.Output);
            Assert.Contains("[Courier] /" + _dir + "/a", _host.Output);
            Put("a/b/file.txt", "x");
            // "b" resolves against the current folder a; removing it fails while it holds a file
            // unless Recursive is set.
            Assert.False(Run("FtpsRemoveDirectoryAction", Step().Set("Directory", "b")));
            Assert.True(Run("FtpsRemoveDirectoryAction", Step().Set("Directory", "b").Set("Recursive", true)), _host.Output);
            Assert.False(Directory.Exists(Remote("a/b")));
        }

        [Fact]
        public void ChangeDirectory_to_a_missing_folder_fails_with_the_server_reply()
        {
            Connect();
            // A missing folder makes the step fail, and the server's reply text appears in the
            // output.
            Assert.False(Run("FtpsChangeDirectoryAction", Step().Set("Directory", "missing")));
            Assert.Contains("Directory change failed.", _host.Output);
        }

        [Fact]
        public void ListDirectory_lists_names_paths_or_a_custom_format()
        {
            Connect();
            Put("list/one.txt", "1");
            Put("list/two.log", "22");
            // FileSpec "*.txt" with fmNames keeps one.txt and drops two.log.
            Assert.True(Run("FtpsListDirectoryAction", Step().Set("RemoteDir", "list").Set("FileSpec", "*.txt").Set("FormatMode", "fmNames").Set("OutputVariable", "L")), _host.Output);
            // proftpd names the entries of a listing with a mask as the mask's folder gives them.
            Assert.Equal("list/one.txt", _host.Session.Variables["L"]);
            // The custom format replaces [Name], [SizeRaw] and [Type] for each entry: one.txt is 1
            // byte and two.log is 2 bytes.
            Assert.True(Run("FtpsListDirectoryAction", Step().Set("RemoteDir", "list").Set("FormatMode", "fmCustom").Set("CustomFormat", "[Name]:[SizeRaw]:[Type]").Set("OutputVariable", "L")), _host.Output);
            // Entries are separated by Environment.NewLine; the order the server lists them in is
            // not fixed, so lines are sorted before comparing.
            Assert.Equal(new[] { "one.txt:1:File", "two.log:2:File" }, ((string)_host.Session.Variables["L"]).Split(new[] { Environment.NewLine }, StringSplitOptions.None).OrderBy(l => l));
            // With an absolute folder and fmPaths each entry is a full server path.
            Assert.True(Run("FtpsListDirectoryAction", Step().Set("RemoteDir", "/" + _dir + "/list").Set("FormatMode", "fmPaths").Set("OutputVariable", "L")), _host.Output);
            Assert.Contains("/" + _dir + "/list/one.txt", ((string)_host.Session.Variables["L"]).Split(new[] { Environment.NewLine }, StringSplitOptions.None));
        }

        [Fact]
        public void DeleteFile_and_RenameFile_change_the_remote_files()
        {
            Connect();
            Put("old.txt", "o");
            Put("gone.txt", "g");
            // Source and destination are relative to the test folder.
            Assert.True(Run("FtpsRenameFileAction", Step().Set("SourceFile", "old.txt").Set("DestFile", "new.txt")), _host.Output);
            Assert.True(Run("FtpsDeleteFileAction", Step().Set("RemoteFile", "gone.txt")), _host.Output);
            // After the rename and the delete only new.txt is left in the folder on disk.
            Assert.Equal(new[] { "new.txt" }, Directory.GetFiles(Remote("")).Select(Path.GetFileName));
            // Deleting the now missing file fails, and the server's 550 reply is logged.
            Assert.False(Run("FtpsDeleteFileAction", Step().Set("RemoteFile", "gone.txt")));
            Assert.Contains("Delete file failed. 550", _host.Output);
        }

        [Fact]
        public void DownloadFile_writes_the_file_and_keeps_an_existing_one_unless_told()
        {
            Connect();
            Put("sub/data.bin", "downloaded");
            // The download keeps the remote file's name inside DestDirectory.
            Assert.True(Run("FtpsDownloadFileAction", Step().Set("RemoteFile", "sub/data.bin").Set("DestDirectory", _local)), _host.Output);
            Assert.Equal("downloaded", File.ReadAllText(Path.Combine(_local, "data.bin")));
            // A second download to the same place fails because the file now exists there.
            Assert.False(Run("FtpsDownloadFileAction", Step().Set("RemoteFile", "sub/data.bin").Set("DestDirectory", _local)));
            // SpecifyNewName with NewName avoids that clash by saving under another name.
            Assert.True(Run("FtpsDownloadFileAction", Step().Set("RemoteFile", "sub/data.bin").Set("DestDirectory", _local)
                .Set("SpecifyNewName", true).Set("NewName", "renamed.bin")), _host.Output);
            Assert.True(File.Exists(Path.Combine(_local, "renamed.bin")));
        }

        [Fact]
        public void DownloadFiles_takes_the_files_that_match_the_mask_or_regex()
        {
            Connect();
            Put("many/a.txt", "a");
            Put("many/b.txt", "b");
            Put("many/c.log", "c");
            var target = Path.Combine(_local, "new");
            // CreateIfMissing lets the step create the local target folder first.
            Assert.True(Run("FtpsDownloadFilesAction", Step().Set("RemoteDir", "many").Set("FileSpec", "*.txt").Set("LocalDir", target).Set("CreateIfMissing", true)), _host.Output);
            Assert.Equal(new[] { "a.txt", "b.txt" }, Directory.GetFiles(target).Select(Path.GetFileName).OrderBy(n => n));
            // With RegexFileSpec the spec is a regular expression, so "^c\\." matches c.log only.
            Assert.True(Run("FtpsDownloadFilesAction", Step().Set("RemoteDir", "many").Set("FileSpec", "^c\\.").Set("RegexFileSpec", true).Set("LocalDir", target)), _host.Output);
            Assert.True(File.Exists(Path.Combine(target, "c.log")));
            // Running the mask again fails because a.txt and b.txt already exist locally.
            Assert.False(Run("FtpsDownloadFilesAction", Step().Set("RemoteDir", "many").Set("FileSpec", "*.txt").Set("LocalDir", target)));
            Assert.Contains("already exists", _host.Output);
            Put("many/d.txt", "d");
            // A local folder named d.txt makes writing that file fail even with OverwriteExisting.
            Directory.CreateDirectory(Path.Combine(target, "d.txt"));
            // IgnoreFailures turns that failure into a warning, and the step still succeeds.
            Assert.True(Run("FtpsDownloadFilesAction", Step().Set("RemoteDir", "many").Set("FileSpec", "*.txt").Set("LocalDir", target)
                .Set("OverwriteExisting", true).Set("IgnoreFailures", true)), _host.Output);
            Assert.Contains("[Warning] Failed to download file 'd.txt'.", _host.Output);
            Directory.CreateDirectory(Remote("none"));
            // An empty remote folder succeeds by default and is only reported.
            Assert.True(Run("FtpsDownloadFilesAction", Step().Set("RemoteDir", "none").Set("LocalDir", target)), _host.Output);
            Assert.Contains("No files to download", _host.Output);
            // FailIfZeroFiles turns the same empty result into an error and a failed step.
            Assert.False(Run("FtpsDownloadFilesAction", Step().Set("RemoteDir", "none").Set("LocalDir", target).Set("FailIfZeroFiles", true)));
            Assert.Contains("[Error] Zero files downloaded", _host.Output);
        }

        [Fact]
        public void UploadFiles_sends_a_file_list_with_new_names_and_a_file_set_with_its_folders()
        {
            Connect();
            File.WriteAllText(Path.Combine(_local, "up.txt"), "list");
            Directory.CreateDirectory(Path.Combine(_local, "set", "deep"));
            File.WriteAllText(Path.Combine(_local, "set", "top.txt"), "top");
            File.WriteAllText(Path.Combine(_local, "set", "deep", "low.txt"), "low");
            // FileList entries have the form "local path|remote name"; a missing local file is
            // reported but does not fail the step.
            Assert.True(Run("FTPSUploadFilesAction", Step().Set("FileList", new System.Collections.Generic.List<string> { Path.Combine(_local, "up.txt") + "|renamed.txt", "/no/such/file" })), _host.Output);
            Assert.Equal("list", File.ReadAllText(Remote("renamed.txt")));
            Assert.Contains("does not exist.", _host.Output);
            // UploadFiles false switches to FileSet, "folder|mask", which sends matching files
            // with their subfolders rebuilt on the server.
            Assert.True(Run("FTPSUploadFilesAction", Step().Set("UploadFiles", false).Set("FileSet", Path.Combine(_local, "set") + "|*.txt")), _host.Output);
            Assert.Equal("top", File.ReadAllText(Remote("top.txt")));
            Assert.Equal("low", File.ReadAllText(Remote("deep/low.txt")));
            File.Delete(Remote("top.txt"));
            // A remote folder in place of top.txt makes that upload fail with a 550 reply.
            Directory.CreateDirectory(Remote("top.txt"));
            Assert.True(Run("FTPSUploadFilesAction", Step().Set("UploadFiles", false).Set("FileSet", Path.Combine(_local, "set") + "|*.txt").Set("IgnoreFailures", true)), _host.Output);
            Assert.Contains("[Warning] Failed to upload file '" + Path.Combine(_local, "set", "top.txt") + "'. 550", _host.Output);
            // FailIfNoUploads fails the step when nothing was sent, here because the only file is
            // missing.
            Assert.False(Run("FTPSUploadFilesAction", Step().Set("FileList", new System.Collections.Generic.List<string> { "/no/such/file" }).Set("FailIfNoUploads", true)));
            Assert.Contains("No files were uploaded", _host.Output);
        }

        [Fact]
        public void GetFileDate_and_GetFileSize_put_the_values_into_variables()
        {
            Connect();
            var file = Put("sized.txt", new string('x', 2048));
            // The fixed write time is what the date step must report back.
            File.SetLastWriteTime(file, new DateTime(2024, 5, 6, 7, 8, 0));
            Assert.True(Run("FtpsGetFileDateAction", Step().Set("RemoteFile", "sized.txt").Set("OutputVariable", "D").Set("OutputFormat", "DateTime")), _host.Output);
            // The listing's date is the file's local time, as MDTM gives it, in any time zone.
            Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 0).ToString(System.Globalization.CultureInfo.InvariantCulture), _host.Session.Variables["D"]);
            Assert.True(Run("FtpsGetFileSizeAction", Step().Set("RemoteFile", "sized.txt").Set("OutputVariable", "S")), _host.Output);
            // The default size text is scaled: 2048 bytes / 1024 gives "2 KB".
            Assert.Equal("2 KB", _host.Session.Variables["S"]);
            // RawFileSize gives the plain byte count instead.
            Assert.True(Run("FtpsGetFileSizeAction", Step().Set("RemoteFile", "sized.txt").Set("OutputVariable", "S").Set("RawFileSize", true)), _host.Output);
            Assert.Equal("2048", _host.Session.Variables["S"]);
            // A missing remote file fails the size step with the message below.
            Assert.False(Run("FtpsGetFileSizeAction", Step().Set("RemoteFile", "nothing.txt")));
            Assert.Contains("No file information found for remote file nothing.txt", _host.Output);
        }

        [Theory]
        [InlineData("CRC", "CBF43926")]
        [InlineData("MD5", null)]
        [InlineData("SHA1", null)]
        public void GetRemoteChecksum_matches_the_local_file(string method, string expected)
        {
            Connect();
            var bytes = Encoding.ASCII.GetBytes("123456789");
            // The name holds a space, so the checksum step has to pass it to the server in one
            // piece.
            File.WriteAllBytes(Remote("my sum.txt"), bytes);
            // For MD5 and SHA1 the expected value is the uppercase hex hash of the same nine bytes
            // computed locally; the CRC row gives its value directly.
            expected = expected ?? string.Concat((method == "MD5" ? (HashAlgorithm)MD5.Create() : SHA1.Create()).ComputeHash(bytes).Select(b => b.ToString("X2")));
            Assert.True(Run("FtpsGetRemoteChecksumAction", Step().Set("RemoteFile", "my sum.txt").Set("ChecksumMethod", method).Set("OutputVariable", "C")), _host.Output);
            // Case is ignored because the hex case of the reply is not fixed.
            Assert.Equal(expected, (string)_host.Session.Variables["C"], StringComparer.OrdinalIgnoreCase);
        }

        [Fact]
        public void SendCommand_accepts_only_the_listed_reply_codes()
        {
            Connect();
            // AcceptedResponse is a comma list; the non-numeric "x" is reported, but PWD's 257 is
            // on the list, so the step succeeds.
            Assert.True(Run("FtpsSendCommandAction", Step().Set("Command", "PWD").Set("AcceptedResponse", "257,x").Set("OutputVariable", "R")), _host.Output);
            Assert.Contains("Invalid response code. 'x' is not numeric", _host.Output);
            // The output variable holds the full reply line, including the current folder.
            Assert.StartsWith("257 \"/" + _dir + "\"", (string)_host.Session.Variables["R"]);
            // CWD to a missing folder replies 550, which is not accepted, so the step fails.
            Assert.False(Run("FtpsSendCommandAction", Step().Set("Command", "CWD nowhere").Set("AcceptedResponse", "250")));
            Assert.Contains("Return code is 550", _host.Output);
        }

        /// <summary>
        /// Operation 0 mirrors the local folder to the server and 1 the server to the local folder,
        /// as the mirror tests use them; the remote folder is absolute under the test folder, and
        /// orphans are deleted.
        /// </summary>
        private PropertyStore MirrorStep(int operation)
        {
            return Step().Set("LocalDirectory", _local).Set("RemoteDirectory", "/" + _dir + "/m").Set("MirrorOperation", operation)
                .Set("Recursive", true).Set("OverwriteSize", true).Set("DeleteOrphans", true);
        }

        [Fact]
        public void Mirror_to_the_server_copies_changes_and_deletes_orphans()
        {
            Connect();
            Directory.CreateDirectory(Path.Combine(_local, "sub"));
            File.WriteAllText(Path.Combine(_local, "same.txt"), "same");
            File.WriteAllText(Path.Combine(_local, "sub", "new.txt"), "new");
            File.WriteAllText(Path.Combine(_local, "skip.tmp"), "excluded");
            File.WriteAllText(Path.Combine(_local, "skip.log"), "excluded");
            Put("m/same.txt", "same");
            Put("m/orphan.txt", "orphan");
            // "File Mask=" exclude entries keep .tmp and .log files from being sent.
            Assert.True(Run("FtpsMirrorAction", MirrorStep(0).Set("ExcludeItems", new System.Collections.Generic.List<string> { "File Mask=*.tmp", "File Mask=*.log" })), _host.Output);
            // Only the unchanged file and the new nested file remain: the orphan is deleted and
            // the excluded files never arrive.
            Assert.Equal(new[] { "same.txt", "sub/new.txt" }, Directory.GetFiles(Remote("m"), "*", SearchOption.AllDirectories)
                .Select(f => f.Substring(Remote("m").Length + 1)).OrderBy(f => f));
            Assert.Contains("[Success] FTP Mirror completed successfully", _host.Output);
        }

        [Fact]
        public void Mirror_options_copy_empty_folders_and_dates_and_find_changes_by_checksum()
        {
            Connect();
            Directory.CreateDirectory(Remote("m"));
            Directory.CreateDirectory(Path.Combine(_local, "empty"));
            var file = Path.Combine(_local, "f.txt");
            File.WriteAllText(file, "one");
            File.SetLastWriteTime(file, new DateTime(2023, 1, 2, 3, 4, 5));
            // Size checks are off and the checksum is on; "one" and "two" are both 3 bytes, so
            // only the checksum can find the change.
            var options = MirrorStep(0).Set("MirrorEmptyDirs", true).Set("MirrorDate", true).Set("OverwriteCRC", true)
                .Set("OverwriteSize", false).Set("SkipCheckSkewTime", true);
            Assert.True(Run("FtpsMirrorAction", options), _host.Output);
            // The skew line is still logged with SkipCheckSkewTime set.
            Assert.Contains("Server skew is", _host.Output);
            Assert.True(Directory.Exists(Remote("m/empty")));
            // MirrorDate copies the local write time to the server copy, allowed to be off by up
            // to 5 seconds.
            Assert.InRange((File.GetLastWriteTime(Remote("m/f.txt")) - new DateTime(2023, 1, 2, 3, 4, 5)).Duration(), TimeSpan.Zero, TimeSpan.FromSeconds(5));
            File.WriteAllText(file, "two");
            Assert.True(Run("FtpsMirrorAction", options), _host.Output);
            Assert.Equal("two", File.ReadAllText(Remote("m/f.txt")));
        }

        [Fact]
        public void Mirror_to_the_local_folder_downloads_the_server_tree()
        {
            Connect();
            Put("m/a.txt", "a");
            Put("m/d/b.txt", "b");
            File.WriteAllText(Path.Combine(_local, "local-only.txt"), "x");
            // LogFiles logs each transfer as "Downloading /...", which the downloads counter
            // counts in the whole output.
            var options = MirrorStep(1).Set("OverwriteDate", true).Set("MirrorDate", true).Set("OverwriteCRC", true).Set("LogFiles", true);
            Func<int> downloads = () => _host.Output.Split('\n').Count(l => l.Contains("Downloading /"));
            Assert.True(Run("FtpsMirrorAction", options), _host.Output);
            Assert.Equal("b", File.ReadAllText(Path.Combine(_local, "d", "b.txt")));
            // DeleteOrphans removes the local file that has no server counterpart.
            Assert.False(File.Exists(Path.Combine(_local, "local-only.txt")));
            Assert.Equal(2, downloads());
            // A second run with nothing changed downloads nothing, so the count stays at 2.
            Assert.True(Run("FtpsMirrorAction", options), _host.Output);
            Assert.Equal(2, downloads());
            // A same-size change with the same date is found only by its checksum.
            File.SetLastWriteTime(Put("m/d/b.txt", "c"), File.GetLastWriteTime(Path.Combine(_local, "d", "b.txt")));
            // The changed file has the same size and date as the local one, so it is downloaded
            // again only because of OverwriteCRC.
            Assert.True(Run("FtpsMirrorAction", options), _host.Output);
            Assert.Equal("c", File.ReadAllText(Path.Combine(_local, "d", "b.txt")));
            Put("m/d/other.dat", "not included");
            // With the include filter only *.txt files are taken, so other.dat is not downloaded.
            Assert.True(Run("FtpsMirrorAction", options.Set("UseIncludeFilter", true).Set("IncludeFilter", "*.txt")), _host.Output);
            Assert.True(File.Exists(Path.Combine(_local, "d", "b.txt")));
            Assert.False(File.Exists(Path.Combine(_local, "d", "other.dat")));
        }

        [Fact]
        public void Diff_reports_whether_the_server_differs_from_the_local_folder()
        {
            Connect();
            File.WriteAllText(Path.Combine(_local, "f.txt"), "same");
            Put("m/f.txt", "same");
            // Diff only reports: the step succeeds whether or not the folders differ.
            Assert.True(Run("FTPSDiffAction", MirrorStep(0)), _host.Output);
            Assert.Contains("FTPS no differences found.", _host.Output);
            Put("m/f.txt", "different");
            // A difference is logged as an error line while the step still returns true.
            Assert.True(Run("FTPSDiffAction", MirrorStep(0)), _host.Output);
            Assert.Contains("[Error] FTPS differences found.", _host.Output);
        }

        [Theory]
        [InlineData("FtpsConnectAction", "Server")]
        [InlineData("FtpsChangeDirectoryAction", "Connection Name|Directory")]
        [InlineData("FtpsCreateDirectoryAction", "Connection Name|New Directory")]
        [InlineData("FtpsRemoveDirectoryAction", "Connection Name|Directory")]
        [InlineData("FtpsDeleteFileAction", "Connection Name|Remote File")]
        [InlineData("FtpsRenameFileAction", "Connection Name|Source File|Destination File")]
        [InlineData("FtpsDownloadFileAction", "Connection Name|Remote File|Destination Directory")]
        [InlineData("FtpsDownloadFilesAction", "Connection Name|Local Directory")]
        [InlineData("FTPSUploadFilesAction", "Connection Name|Upload Files")]
        [InlineData("FtpsGetFileDateAction", "Connection Name|Remote File")]
        [InlineData("FtpsGetFileSizeAction", "Connection Name|Remote File")]
        [InlineData("FtpsGetRemoteChecksumAction", "Connection Name|Remote File|Checksum Method")]
        [InlineData("FtpsSendCommandAction", "Connection Name|Command|Accepted Response Codes")]
        [InlineData("FtpsMirrorAction", "Connection Name|Local Directory|Remote Directory")]
        [InlineData("FTPSDiffAction", "Connection Name|Local Directory|Remote Directory")]
        public void Empty_required_fields_give_validation_errors(string action, string fields)
        {
            // An empty property store leaves every required field empty, and the step fails.
            Assert.False(Run(action, new PropertyStore()));
            // Each "[Validation error] " prefix is 19 characters, and the field label runs up to
            // the first colon: "[Validation error] Remote File: ..." has its colon at 30, so
            // Substring(19, 11) gives "Remote File".
            var reported = _host.Output.Split('\n').Where(l => l.StartsWith("[Validation error] ")).Select(l => l.Substring(19, l.IndexOf(':') - 19));
            // The labels must appear in exactly the listed order.
            Assert.Equal(fields.Split('|'), reported.ToArray());
        }
    }
}
