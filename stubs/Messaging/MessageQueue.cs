// Stand-in for System.Messaging's MessageQueue: queues on this machine kept as folders (under
// RENTAREL_MSMQ_ROOT, by default rentarel-msmq in the temp folder), messages as files, read in
// priority then arrival order. The local machine is ".", "localhost" or this machine's name; any
// other machine is unreachable.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace System.Messaging
{
    public enum MessageQueueTransactionType
    {
        None,
        Automatic,
        Single
    }

    public class MessageQueueCriteria
    {
        public string MachineName { get; set; }
    }

    public class MessagePropertyFilter
    {
        public bool Priority { get; set; }
    }

    public class MessageQueue : IDisposable
    {
        private const string DirectPrefix = "FormatName:DIRECT=OS:";
        private const string PrivatePrefix = @"private$\";
        private static readonly object StampLock = new object();
        private static long _lastStamp;

        private readonly string _machine;
        private readonly string _name;
        private readonly bool _isPrivate;
        private readonly bool _isFormatName;

        public MessageQueue(string path)
        {
            Path = path;
            var rest = path;
            if (rest.StartsWith(DirectPrefix, StringComparison.OrdinalIgnoreCase))
            {
                _isFormatName = true;
                rest = rest.Substring(DirectPrefix.Length);
            }

            var parts = rest.Split('\\');
            if (parts.Length == 3 && string.Equals(parts[1], "private$", StringComparison.OrdinalIgnoreCase))
                _isPrivate = true;
            else if (parts.Length != 2)
                throw new MessageQueueException(MessageQueueErrorCode.IllegalQueuePathName);
            _machine = parts[0];
            _name = parts[parts.Length - 1];
            if (_machine.Length == 0 || _name.Length == 0)
                throw new MessageQueueException(MessageQueueErrorCode.IllegalQueuePathName);
        }

        public string Path { get; }

        public IMessageFormatter Formatter { get; set; } = new XmlMessageFormatter();

        /// <summary>
        /// Its Priority flag is never read: every received message carries its priority, while in
        /// System.Messaging priority is not retrieved by default and reading Message.Priority then
        /// throws InvalidOperationException.
        /// </summary>
        public MessagePropertyFilter MessageReadPropertyFilter { get; } = new MessagePropertyFilter();

        public string QueueName => _isPrivate ? PrivatePrefix + StoredName : StoredName;

        public string MachineName
        {
            get
            {
                CheckMachine(_machine);
                return Environment.MachineName;
            }
        }

        public Guid Id => new Guid(ReadProperties()[0]);

        public bool Transactional
        {
            get
            {
                // A direct format name does not say what the queue is, as with the real service.
                if (_isFormatName)
                    throw new MessageQueueException(MessageQueueErrorCode.UnsupportedFormatNameOperation);
                return bool.Parse(ReadProperties()[1]);
            }
        }

        private string StoredName => File.Exists(PropertiesFile) ? ReadProperties()[2] : _name;

        private string Folder => QueueFolder(_isPrivate, _name);

        private string PropertiesFile => System.IO.Path.Combine(Folder, "queue.properties");

        public static string Root
        {
            get
            {
                var root = Environment.GetEnvironmentVariable("RENTAREL_MSMQ_ROOT");
                return string.IsNullOrEmpty(root) ? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "rentarel-msmq") : root;
            }
        }

        private static string QueueFolder(bool isPrivate, string name)
        {
            return System.IO.Path.Combine(Root, isPrivate ? "private" : "public", name.ToLowerInvariant());
        }

        private static void CheckMachine(string machine)
        {
            if (machine != "." && !string.Equals(machine, "localhost", StringComparison.OrdinalIgnoreCase)
                && !string.Equals(machine, Environment.MachineName, StringComparison.OrdinalIgnoreCase))
                throw new MessageQueueException(MessageQueueErrorCode.RemoteMachineNotAvailable);
        }

        private string[] ReadProperties()
        {
            CheckExists();
            return File.ReadAllLines(PropertiesFile);
        }

        private void CheckExists()
        {
            CheckMachine(_machine);
            if (!File.Exists(PropertiesFile))
                throw new MessageQueueException(MessageQueueErrorCode.QueueNotFound);
        }

        public static MessageQueue Create(string path, bool transactional)
        {
            var queue = new MessageQueue(path);
            if (queue._isFormatName)
                throw new MessageQueueException(MessageQueueErrorCode.UnsupportedFormatNameOperation);
            CheckMachine(queue._machine);
            if (File.Exists(queue.PropertiesFile))
                throw new MessageQueueException(MessageQueueErrorCode.QueueExists);
            Directory.CreateDirectory(queue.Folder);
            File.WriteAllLines(queue.PropertiesFile, new[] { Guid.NewGuid().ToString(), transactional.ToString(), queue._name });
            return queue;
        }

        public static void Delete(string path)
        {
            var queue = new MessageQueue(path);
            queue.CheckExists();
            Directory.Delete(queue.Folder, true);
        }

        public static MessageQueue[] GetPublicQueues(MessageQueueCriteria criteria)
        {
            return QueuesOn(criteria.MachineName, false);
        }

        public static MessageQueue[] GetPrivateQueuesByMachine(string machineName)
        {
            return QueuesOn(machineName, true);
        }

        private static MessageQueue[] QueuesOn(string machine, bool isPrivate)
        {
            CheckMachine(machine);
            var folder = System.IO.Path.Combine(Root, isPrivate ? "private" : "public");
            if (!Directory.Exists(folder))
                return new MessageQueue[0];
            return Directory.GetDirectories(folder)
                .Where(d => File.Exists(System.IO.Path.Combine(d, "queue.properties")))
                .Select(d => File.ReadAllLines(System.IO.Path.Combine(d, "queue.properties"))[2])
                .Select(name => new MessageQueue(isPrivate ? machine + @"\" + PrivatePrefix + name : machine + @"\" + name))
                .ToArray();
        }

        public void Send(object obj)
        {
            Send(obj, MessageQueueTransactionType.None);
        }

        /// <summary>
        /// The transaction type is ignored, so each send is written at once whatever the queue's
        /// Transactional setting, unlike System.Messaging, which sends within the requested
        /// transaction.
        /// </summary>
        public void Send(object obj, MessageQueueTransactionType transactionType)
        {
            CheckExists();
            var message = obj as Message ?? new Message(obj, Formatter);
            message.Serialize(Formatter);
            while (true)
            {
                // Priority 7 first, then arrival order: file names sort in that order.
                long stamp;
                lock (StampLock)
                    stamp = _lastStamp = Math.Max(_lastStamp + 1, DateTime.UtcNow.Ticks);
                var file = System.IO.Path.Combine(Folder, string.Format("{0}-{1:D20}.msg", 7 - (int)message.Priority, stamp));
                try
                {
                    using (var stream = new FileStream(file, FileMode.CreateNew))
                        message.WriteTo(stream);
                    return;
                }
                catch (IOException) when (File.Exists(file))
                {
                }
            }
        }

        public void Purge()
        {
            CheckExists();
            foreach (var file in MessageFiles())
                File.Delete(file);
        }

        internal IEnumerable<string> MessageFiles()
        {
            CheckExists();
            return Directory.GetFiles(Folder, "*.msg").OrderBy(f => f, StringComparer.Ordinal);
        }

        internal Message ReadMessage(string file)
        {
            try
            {
                using (var stream = File.OpenRead(file))
                    return Message.ReadFrom(stream, Formatter);
            }
            catch (IOException)
            {
                return null; // received by someone else meanwhile
            }
        }

        private Message TakeFirst(bool remove)
        {
            foreach (var file in MessageFiles())
            {
                if (!remove)
                {
                    var peeked = ReadMessage(file);
                    if (peeked != null)
                        return peeked;
                    continue;
                }

                var taken = file + ".taken";
                try
                {
                    File.Move(file, taken);
                }
                catch (IOException)
                {
                    continue;
                }
                var message = ReadMessage(taken);
                File.Delete(taken);
                return message;
            }
            return null;
        }

        private IAsyncResult Begin(TimeSpan timeout, bool remove)
        {
            CheckExists();
            var deadline = DateTime.UtcNow + timeout;
            return Task.Run(() =>
            {
                while (true)
                {
                    var message = TakeFirst(remove);
                    if (message != null || DateTime.UtcNow >= deadline)
                        return message;
                    Thread.Sleep(50);
                }
            });
        }

        private static Message End(IAsyncResult asyncResult)
        {
            var message = ((Task<Message>)asyncResult).GetAwaiter().GetResult();
            if (message == null)
                throw new MessageQueueException(MessageQueueErrorCode.IOTimeout);
            return message;
        }

        public IAsyncResult BeginPeek(TimeSpan timeout)
        {
            return Begin(timeout, false);
        }

        public Message EndPeek(IAsyncResult asyncResult)
        {
            return End(asyncResult);
        }

        public IAsyncResult BeginReceive(TimeSpan timeout)
        {
            return Begin(timeout, true);
        }

        public Message EndReceive(IAsyncResult asyncResult)
        {
            return End(asyncResult);
        }

        public MessageEnumerator GetMessageEnumerator2()
        {
            CheckExists();
            return new MessageEnumerator(this);
        }

        /// <summary>
        /// Nothing is held open here, so closing does nothing, while the real MessageQueue.Close
        /// frees the queue's handles and resources.
        /// </summary>
        public void Close()
        {
        }

        public void Dispose()
        {
            Close();
        }
    }

    /// <summary>Walks a queue's messages as they stand at each step, so new ones show up.</summary>
    public class MessageEnumerator
    {
        private readonly MessageQueue _queue;
        private string _file;
        private Message _current;

        internal MessageEnumerator(MessageQueue queue)
        {
            _queue = queue;
        }

        public Message Current
        {
            get
            {
                if (_current == null)
                    throw new InvalidOperationException("The enumerator is not on a message.");
                return _current;
            }
        }

        public bool MoveNext()
        {
            foreach (var file in _queue.MessageFiles().Where(f => _file == null || string.CompareOrdinal(f, _file) > 0))
            {
                var message = _queue.ReadMessage(file);
                if (message == null)
                    continue;
                _file = file;
                _current = message;
                return true;
            }
            _current = null;
            return false;
        }

        public void Reset()
        {
            _file = null;
            _current = null;
        }

        /// <summary>
        /// Returns nothing, while System.Messaging's RemoveCurrent returns the removed message; the
        /// next MoveNext here goes on from the deleted file's name.
        /// </summary>
        public void RemoveCurrent()
        {
            if (_current == null)
                throw new InvalidOperationException("The enumerator is not on a message.");
            File.Delete(_file);
            _current = null;
        }

        /// <summary>Holds no handle here; leaves the enumerator before its first message.</summary>
        public void Close()
        {
            Reset();
        }
    }

    public enum MessageQueueErrorCode
    {
        IOTimeout,
        QueueNotFound,
        QueueExists,
        IllegalQueuePathName,
        RemoteMachineNotAvailable,
        UnsupportedFormatNameOperation
    }

    public class MessageQueueException : Exception
    {
        public MessageQueueException(MessageQueueErrorCode code)
            : base(Describe(code))
        {
            MessageQueueErrorCode = code;
        }

        public MessageQueueErrorCode MessageQueueErrorCode { get; }

        private static string Describe(MessageQueueErrorCode code)
        {
            switch (code)
            {
                case MessageQueueErrorCode.IOTimeout:
                    return "Timeout for the requested operation has expired.";
                case MessageQueueErrorCode.QueueNotFound:
                    return "The queue does not exist or you do not have sufficient permissions to perform the operation.";
                case MessageQueueErrorCode.QueueExists:
                    return "A queue with the same path name already exists.";
                case MessageQueueErrorCode.IllegalQueuePathName:
                    return "Invalid queue path name.";
                case MessageQueueErrorCode.RemoteMachineNotAvailable:
                    return "The remote computer is not available.";
                default:
                    return "The operation is not supported for a WORKGROUP installation computer or for this format name.";
            }
        }
    }
}
