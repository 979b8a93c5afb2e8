// Stand-in for System.Messaging's Message and formatters: the binary formatter writes real
// BinaryFormatter output, the ActiveX formatter round-trips strings, the XML formatter uses
// XmlSerializer.
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Xml.Serialization;

namespace System.Messaging
{
    public enum MessagePriority
    {
        Lowest = 0,
        VeryLow = 1,
        Low = 2,
        Normal = 3,
        AboveNormal = 4,
        High = 5,
        VeryHigh = 6,
        Highest = 7
    }

    public class Message
    {
        private object _body;
        private bool _hasBody;

        public Message()
        {
        }

        public Message(object body, IMessageFormatter formatter)
        {
            Body = body;
            Formatter = formatter;
        }

        public string Label { get; set; } = string.Empty;

        public MessagePriority Priority { get; set; } = MessagePriority.Normal;

        public IMessageFormatter Formatter { get; set; }

        public Stream BodyStream { get; set; } = new MemoryStream();

        public object Body
        {
            get { return _hasBody ? _body : Formatter.Read(this); }
            set
            {
                _body = value;
                _hasBody = true;
            }
        }

        internal void Serialize(IMessageFormatter queueFormatter)
        {
            if (_hasBody)
                (Formatter ?? queueFormatter).Write(this, _body);
        }

        internal void WriteTo(Stream stream)
        {
            var writer = new BinaryWriter(stream);
            writer.Write(Label ?? string.Empty);
            writer.Write((int)Priority);
            var body = new MemoryStream();
            BodyStream.Position = 0;
            BodyStream.CopyTo(body);
            writer.Write(body.Length > int.MaxValue ? -1 : (int)body.Length);
            writer.Write(body.ToArray());
            writer.Flush();
        }

        internal static Message ReadFrom(Stream stream, IMessageFormatter formatter)
        {
            var reader = new BinaryReader(stream);
            var message = new Message { Label = reader.ReadString(), Priority = (MessagePriority)reader.ReadInt32(), Formatter = formatter };
            message.BodyStream = new MemoryStream(reader.ReadBytes(reader.ReadInt32()));
            return message;
        }
    }

    public interface IMessageFormatter : ICloneable
    {
        bool CanRead(Message message);
        object Read(Message message);
        void Write(Message message, object obj);
    }

    public class BinaryMessageFormatter : IMessageFormatter
    {
        public bool CanRead(Message message)
        {
            return message.BodyStream.Length > 0;
        }

        public object Read(Message message)
        {
            message.BodyStream.Position = 0;
            return new BinaryFormatter().Deserialize(message.BodyStream);
        }

        public void Write(Message message, object obj)
        {
            var stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, obj);
            stream.Position = 0;
            message.BodyStream = stream;
        }

        public object Clone()
        {
            return new BinaryMessageFormatter();
        }
    }

    public class ActiveXMessageFormatter : IMessageFormatter
    {
        public bool CanRead(Message message)
        {
            return message.BodyStream.Length % 2 == 0;
        }

        public object Read(Message message)
        {
            var bytes = new byte[message.BodyStream.Length];
            message.BodyStream.Position = 0;
            message.BodyStream.Read(bytes, 0, bytes.Length);
            return Encoding.Unicode.GetString(bytes);
        }

        public void Write(Message message, object obj)
        {
            // Only strings are written here, unlike System.Messaging's ActiveXMessageFormatter,
            // which also writes primitive types, byte arrays and streams; Read below therefore
            // always decodes the body as UTF-16 text.
            if (!(obj is string text))
                throw new NotSupportedException("Only strings are written by this formatter.");
            message.BodyStream = new MemoryStream(Encoding.Unicode.GetBytes(text));
        }

        public object Clone()
        {
            return new ActiveXMessageFormatter();
        }
    }

    public class XmlMessageFormatter : IMessageFormatter
    {
        public Type[] TargetTypes { get; set; } = new Type[0];

        public bool CanRead(Message message)
        {
            // True whenever any target type is set, without looking at the body, whereas
            // System.Messaging's XmlMessageFormatter returns true only when the body's root
            // element matches one of the target types.
            return TargetTypes.Length > 0;
        }

        public object Read(Message message)
        {
            if (TargetTypes.Length == 0)
                throw new InvalidOperationException("Target type names or target types must be set to read XML messages.");
            message.BodyStream.Position = 0;
            return new XmlSerializer(TargetTypes[0], TargetTypes).Deserialize(message.BodyStream);
        }

        public void Write(Message message, object obj)
        {
            var stream = new MemoryStream();
            new XmlSerializer(obj.GetType()).Serialize(stream, obj);
            stream.Position = 0;
            message.BodyStream = stream;
        }

        public object Clone()
        {
            return new XmlMessageFormatter { TargetTypes = TargetTypes };
        }
    }
}
