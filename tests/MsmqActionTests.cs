/*
 * Runs each MSMQ action through TestHost against queues the tests create themselves, then checks
 * the queue contents, the session variables and the printed output. A static constructor sets
 * RENTAREL_MSMQ_ROOT to a new temporary folder once, before any test in the class runs. Each test
 * instance draws its own random queue name, so tests never share a queue. Helpers build property
 * stores that address that queue either by machine and name or by full path. Others create the
 * queue, send ActiveX-formatted text and read back labels without removing anything.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Messaging;
using RentaRel.CustomActionApi;
using RentaRel.FBMSMQActions;
using Xunit;

namespace RentaRel.Tests
{
    /// <summary>MSMQ actions against the folder-backed System.Messaging stand-in.</summary>
    public class MsmqActionTests
    {
        /// <summary>
        /// A static constructor runs once before the first instance is built, so every test in this
        /// class sees the same folder value.
        /// </summary>
        static MsmqActionTests()
        {
            Environment.SetEnvironmentVariable("RENTAREL_MSMQ_ROOT", TestHost.TempFolder());
        }

        private readonly TestHost _host = new TestHost();
        /// <summary>
        /// The name is "q" plus the first 10 hex digits of a GUID, such as "q3f9a0c1b2d". xUnit
        /// builds a new instance for each test, so each test gets a fresh name.
        /// </summary>
        private readonly string _name = "q" + Guid.NewGuid().ToString("N").Substring(0, 10);

        /// <summary>
        /// Addresses the queue by machine and queue name; "." is the local machine in MSMQ path
        /// syntax.
        /// </summary>
        private static PropertyStore ByName(string name, string machine = ".")
        {
            return new PropertyStore().Set("MachineName", machine).Set("QueueName", name);
        }

        /// <summary>
        /// The validation theory below shows that with IsPathSpecified set, Queue Path is required
        /// in place of Queue Name and Machine Name.
        /// </summary>
        private static PropertyStore ByPath(string path, bool direct = false)
        {
            return new PropertyStore().Set("IsPathSpecified", true).Set("UseDirectFormat", direct).Set("QueuePath", path);
        }

        /// <summary>
        /// Private queues get the path ".\private$\name" and public queues ".\name"; the
        /// transactional flag is passed straight to Create.
        /// </summary>
        private MessageQueue Queue(bool isPrivate = true, bool transactional = false)
        {
            return MessageQueue.Create(isPrivate ? @".\private$\" + _name : @".\" + _name, transactional);
        }

        /// <summary>
        /// The body is written with ActiveXMessageFormatter, so any code reading it back must set
        /// the same formatter before reading Body.
        /// </summary>
        private static void SendText(MessageQueue queue, string label, string body, MessagePriority priority = MessagePriority.Normal)
        {
            queue.Send(new Message(body, new ActiveXMessageFormatter()) { Label = label, Priority = priority });
        }

        /// <summary>
        /// GetMessageEnumerator2 walks the messages without removing them, so this can run after an
        /// action to see what is left. The order is the queue's own: the peek test shows the higher
        /// priority first.
        /// </summary>
        private static string[] Labels(MessageQueue queue)
        {
            var labels = new List<string>();
            var enumerator = queue.GetMessageEnumerator2();
            while (enumerator.MoveNext())
                labels.Add(enumerator.Current.Label);
            return labels.ToArray();
        }

        /// <summary>
        /// TimeOut 0 means no waiting. MessageBodyType 0 puts a text body into BODY; 1 writes the
        /// body to the given file. With no file the filename is set to an empty string.
        /// </summary>
        private PropertyStore PeekOrReceive(string file = null)
        {
            return ByName(_name).Set("TimeOut", 0).Set("LabelVariable", "LABEL").Set("BodyVariable", "BODY")
                .Set("MessageBodyType", file == null ? 0 : 1).Set("MessageBodyBinaryFilename", file ?? "");
        }

        [Fact]
        public void CreateQueue_creates_a_public_queue_and_sets_its_path_and_id()
        {
            // Computer is "localhost" and Private is not set, so a public transactional queue is
            // requested.
            Assert.True(_host.Run<FBMSMQCreateQueue>(new PropertyStore().Set("Computer", "localhost").Set("QueueName", _name)
                .Set("VariablePath", "PATH").Set("VariableUniqueID", "ID").Set("Transactional", true)), _host.Output);
            // Single fails the test if no public queue, or more than one, has this name.
            var queue = MessageQueue.GetPublicQueues(new MessageQueueCriteria { MachineName = "." }).Single(q => q.QueueName == _name);
            // The returned path keeps the computer name as it was given ("localhost\" + name), not
            // ".".
            Assert.Equal(@"localhost\" + _name, _host.Session.Variables["PATH"]);
            Assert.Equal(queue.Id.ToString(), _host.Session.Variables["ID"]);
            Assert.True(queue.Transactional);
        }

        [Fact]
        public void CreateQueue_of_a_private_queue_sets_no_unique_id()
        {
            Assert.True(_host.Run<FBMSMQCreateQueue>(new PropertyStore().Set("Computer", ".").Set("QueueName", _name)
                .Set("Private", true).Set("VariablePath", "PATH").Set("VariableUniqueID", "ID")), _host.Output);
            // The reported private path is spelled "Private$" with a capital P, unlike the path
            // the Queue helper builds.
            Assert.Equal(@".\Private$\" + _name, _host.Session.Variables["PATH"]);
            Assert.False(_host.Session.Variables.ContainsKey("ID"));
            // Creating the same private queue a second time fails the step and prints the queue
            // error text.
            Assert.False(_host.Run<FBMSMQCreateQueue>(new PropertyStore().Set("Computer", ".").Set("QueueName", _name).Set("Private", true)));
            Assert.Contains("A queue with the same path name already exists.", _host.Output);
        }

        [Fact]
        public void DeleteQueue_deletes_the_queue_found_by_name()
        {
            Queue();
            Assert.True(_host.Run<FBMSMQDeleteQueue>(ByName(_name)), _host.Output);
            // Private queue names carry a "private$\" prefix, so the name is matched with EndsWith
            // rather than equality.
            Assert.DoesNotContain(MessageQueue.GetPrivateQueuesByMachine("."), q => q.QueueName.EndsWith(_name));
        }

        [Fact]
        public void ClearQueue_removes_the_messages_and_keeps_the_queue()
        {
            var queue = Queue();
            SendText(queue, "a", "1");
            SendText(queue, "b", "2");
            Assert.True(_host.Run<FBMSMQClearQueue>(ByPath(queue.Path)), _host.Output);
            Assert.Empty(Labels(queue));
        }

        [Fact]
        public void SendMessage_sends_plain_text_with_label_and_priority()
        {
            var queue = Queue(false);
            // Priority 6 is MessagePriority.VeryHigh in the System.Messaging enum (Lowest = 0 up
            // to Highest = 7), which the assertion below expects.
            Assert.True(_host.Run<FBMSMQSendMessage>(ByName(_name).Set("MessageLabel", "hello").Set("MessageBody", "text body").Set("MessagePriority", 6)), _host.Output);
            // BeginReceive with TimeSpan.Zero followed by EndReceive removes one message without
            // waiting for new ones.
            var message = queue.EndReceive(queue.BeginReceive(TimeSpan.Zero));
            // The formatter has to be set before Body is read, or the text cannot be turned back
            // into a string.
            message.Formatter = new ActiveXMessageFormatter();
            Assert.Equal(new object[] { "hello", MessagePriority.VeryHigh, "text body" }, new[] { message.Label, message.Priority, message.Body });
        }

        [Fact]
        public void SendMessage_to_a_transactional_queue_uses_a_single_transaction()
        {
            // A private, transactional queue; only the printed text is checked below, not the
            // transaction itself.
            Queue(true, true);
            Assert.True(_host.Run<FBMSMQSendMessage>(ByName(_name).Set("MessageLabel", "tx").Set("MessageBody", "x")), _host.Output);
            Assert.Contains("Sending message to transactional queue", _host.Output);
        }

        [Fact]
        public void SendXmlMessage_sends_the_created_object_with_the_xml_formatter()
        {
            var queue = Queue();
            // The type comes from the System.Messaging assembly itself, so the action can load it
            // from a path that always exists.
            Assert.True(_host.Run<FBMSMQSendXmlMessage>(ByPath(queue.Path).Set("AssemblyPath", typeof(MessageQueueCriteria).Assembly.Location)
                .Set("Type", typeof(MessageQueueCriteria).FullName)), _host.Output);
            var message = queue.EndReceive(queue.BeginReceive(TimeSpan.Zero));
            message.Formatter = new XmlMessageFormatter { TargetTypes = new[] { typeof(MessageQueueCriteria) } };
            Assert.Equal("", ((MessageQueueCriteria)message.Body).MachineName);
            // An unknown type name in the same assembly fails the step with the send error.
            Assert.False(_host.Run<FBMSMQSendXmlMessage>(ByPath(queue.Path).Set("AssemblyPath", typeof(MessageQueueCriteria).Assembly.Location)
                .Set("Type", "No.Such.Type")));
            Assert.Contains("[statusError] An error occured while sending the message:", _host.Output);
        }

        [Fact]
        public void PeekMessage_reads_the_highest_priority_and_leaves_it()
        {
            var queue = Queue();
            // The low-priority message goes in first and the high one second, so reading "second"
            // proves the peek went by priority rather than arrival.
            SendText(queue, "first", "low", MessagePriority.Low);
            SendText(queue, "second", "high", MessagePriority.High);
            Assert.True(_host.Run<FBMSMQPeekMessage>(PeekOrReceive()), _host.Output);
            Assert.Equal("second", _host.Session.Variables["LABEL"]);
            Assert.Equal("high", _host.Session.Variables["BODY"]);
            // Both messages are still there after the peek, with the higher priority first.
            Assert.Equal(new[] { "second", "first" }, Labels(queue));
        }

        [Fact]
        public void ReceiveMessage_writes_a_binary_body_to_the_file_and_removes_the_message()
        {
            var queue = Queue();
            var folder = TestHost.TempFolder();
            File.WriteAllBytes(Path.Combine(folder, "in.bin"), new byte[] { 0, 1, 2, 250 });
            // UseDirectFormat is true here and MessageBodyType 1 takes the body from the file, so
            // these four bytes travel as the message body.
            Assert.True(_host.Run<FBMSMQSendMessage>(ByPath(queue.Path, true).Set("MessageLabel", "file").Set("MessageBodyType", 1)
                .Set("MessageBodyBinaryFilename", Path.Combine(folder, "in.bin"))), _host.Output);
            // The output file does not exist yet; another test shows that an existing file makes
            // the step fail.
            Assert.True(_host.Run<FBMSMQReceiveMessage>(PeekOrReceive(Path.Combine(folder, "out.bin"))), _host.Output);
            Assert.Equal(new byte[] { 0, 1, 2, 250 }, File.ReadAllBytes(Path.Combine(folder, "out.bin")));
            Assert.Equal("file", _host.Session.Variables["LABEL"]);
            // Receive removes the message, so the queue is empty afterwards.
            Assert.Empty(Labels(queue));
        }

        [Fact]
        public void WaitforMessage_finds_the_label_and_removes_only_when_asked()
        {
            var queue = Queue();
            SendText(queue, "other", "0");
            SendText(queue, "wanted", "body");
            // The label is asked for as "WANTED" while the message carries "wanted", so this
            // passes only if the label match ignores case.
            var wait = ByName(_name).Set("MessageLabel", "WANTED").Set("MessageBodyVariable", "BODY").Set("Timeout", 1);
            Assert.True(_host.Run<FBMSMQWaitforMessage>(wait), _host.Output);
            Assert.Equal("body", _host.Session.Variables["BODY"]);
            // Without RemoveMessage, both messages stay in their original order.
            Assert.Equal(new[] { "other", "wanted" }, Labels(queue));
            // With RemoveMessage true, only the matching message goes and "other" stays.
            Assert.True(_host.Run<FBMSMQWaitforMessage>(wait.Set("RemoveMessage", true)), _host.Output);
            Assert.Equal(new[] { "other" }, Labels(queue));
        }

        [Fact]
        public void A_queue_that_is_not_found_fails_the_step()
        {
            // No queue was created with this name, so the lookup fails.
            Assert.False(_host.Run<FBMSMQPeekMessage>(PeekOrReceive()));
            Assert.Contains("[statusError] The queue could not be found", _host.Output);
        }

        [Fact]
        public void The_name_search_takes_the_public_queue_before_the_private_one()
        {
            // A private and a public queue share the same name, so the name search has to choose
            // between them.
            Queue(true);
            Queue(false);
            // The machine is given as "localhost", which is also how the found public queue is
            // printed.
            Assert.True(_host.Run<FBMSMQClearQueue>(ByName(_name, "localhost")), _host.Output);
            Assert.Contains(@"Found Public Queue: localhost\" + _name, _host.Output);
        }

        [Fact]
        public void Another_machine_is_unreachable()
        {
            Queue(false);
            // Any machine name other than the local one is reported as unreachable.
            Assert.False(_host.Run<FBMSMQClearQueue>(ByName(_name, "elsewhere")));
            Assert.Contains("The remote computer is not available.", _host.Output);
        }

        [Fact]
        public void An_empty_queue_gives_no_message_and_a_wait_times_out()
        {
            Queue();
            // With TimeOut 0, an empty queue fails at once with "No messages in the queue".
            Assert.False(_host.Run<FBMSMQReceiveMessage>(PeekOrReceive()));
            Assert.Contains("[statusError] No messages in the queue", _host.Output);
            // A wait with Timeout 0 for a label that never arrives fails with a time-out error.
            Assert.False(_host.Run<FBMSMQWaitforMessage>(ByName(_name).Set("MessageLabel", "never").Set("Timeout", 0)));
            Assert.Contains("An error occured waiting for messages: Time out", _host.Output);
        }

        [Fact]
        public void An_existing_body_file_is_not_overwritten()
        {
            var queue = Queue();
            // A byte array written with BinaryMessageFormatter, so the body counts as binary and
            // the file check is the only thing that can fail.
            queue.Send(new Message(new byte[] { 9 }, new BinaryMessageFormatter()) { Label = "bin" });
            var file = Path.Combine(TestHost.TempFolder(), "exists.bin");
            File.WriteAllText(file, "keep");
            // The target file already holds "keep"; the step fails and the file is left unchanged.
            Assert.False(_host.Run<FBMSMQPeekMessage>(PeekOrReceive(file)));
            Assert.Contains("File to write body to already exists", _host.Output);
            Assert.Equal("keep", File.ReadAllText(file));
        }

        [Fact]
        public void A_body_that_is_not_a_binary_file_is_refused()
        {
            var queue = Queue();
            // A text body sent with the ActiveX formatter cannot be written out as a binary file.
            SendText(queue, "text", "not binary");
            Assert.False(_host.Run<FBMSMQReceiveMessage>(PeekOrReceive(Path.Combine(TestHost.TempFolder(), "x.bin"))));
            Assert.Contains("The message body is not a binary file", _host.Output);
        }

        /// <summary>
        /// Each row gives byPath, queue name, machine, label, body type, the expected reported
        /// fields and the expected result. Row two reports only the empty label yet stays valid.
        /// Row three reports the missing binary filename yet stays valid. Row four checks only
        /// Queue Path because byPath is true.
        /// </summary>
        [Theory]
        [InlineData(false, "", "", "", 0, "Message Label|Queue Name|Machine Name", false)]
        [InlineData(false, "q", ".", "", 0, "Message Label", true)]
        [InlineData(false, "q", ".", "l", 1, "Binary Filename", true)]
        [InlineData(true, "q", ".", "l", 0, "Queue Path", false)]
        public void SendMessage_validation_reports_every_empty_field_but_only_queue_fields_decide(bool byPath, string queueName, string machine, string label, int bodyType, string fields, bool valid)
        {
            var store = new PropertyStore().Set("IsPathSpecified", byPath).Set("QueueName", queueName).Set("MachineName", machine)
                .Set("MessageLabel", label).Set("MessageBodyType", bodyType);
            // Calls OnValidate directly with a HostContext instead of running the step, so only
            // validation output is produced.
            Assert.Equal(valid, new FBMSMQSendMessage().OnValidate(new HostContext(_host.Session, store)));
            // "[Validation error] " is 19 characters long, so the substring keeps the field name
            // up to the first colon; "[Validation error] Queue Name: ..." gives "Queue Name".
            var reported = _host.Output.Split('\n').Where(l => l.StartsWith("[Validation error] ")).Select(l => l.Substring(19, l.IndexOf(':') - 19));
            Assert.Equal(fields.Split('|'), reported.ToArray());
        }
    }
}
