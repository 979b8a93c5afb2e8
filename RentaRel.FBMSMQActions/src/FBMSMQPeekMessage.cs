/*
 * Reads the message at the front of a located queue without removing it. It logs the message's
 * label, body and priority, then passes the label and body to host variables, or writes a binary
 * body to a new file. OnExecute picks the formatter with FBMSMQCommon.CreateFormatter, finds the
 * queue, and waits for the peek while polling the stop signal before it decodes the body.
 * ReadBinaryBody unwraps the byte array that the send action's binary mode serializes. Failures
 * are logged and return false, and once the queue has been found it is closed in the finally
 * block.
 */
using System.Messaging;
using System.IO;

using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.FBMSMQActions
{
	public class FBMSMQPeekMessage : ICustomAction
	{
		public void AbortAction( ICustomActionExecuteContext Context )
		{
            throw new System.Exception( "The method or operation is not implemented." );
        }

        public bool OnExecute( ICustomActionExecuteContext Context )
        {
            int Timeout = Context.Properties.get_PropertyAsInteger( "TimeOut" );

            string LabelVariable = FBMSMQCommon.ExpandProperty( Context, "LabelVariable" );
            string BodyVariable = FBMSMQCommon.ExpandProperty( Context, "BodyVariable" );
            string MessageBodyBinaryFilename = FBMSMQCommon.ExpandProperty( Context, "MessageBodyBinaryFilename" );
            int BodyType = Context.Properties.get_PropertyAsInteger( "MessageBodyType" );

            MessageQueue queue;
            IMessageFormatter formatter = FBMSMQCommon.CreateFormatter( BodyType );

            try
            {
                queue = FBMSMQCommon.CreateQueueObject( Context );
            }
            catch( QueueNotFoundException e )
            {
                Context.SendLogMessage( "The queue could not be found", StatusType.statusError );

                return false;
            }

            try
            {
                queue.MessageReadPropertyFilter.Priority = true; // need to specifically tell it to peek at the priority
                // TimeSpan(0, Timeout, 0) means zero hours, Timeout minutes and zero seconds, so a
                // TimeOut of 2 waits up to two minutes.
                System.IAsyncResult PeekMsg = queue.BeginPeek( new System.TimeSpan( 0, Timeout, 0 ) );

                // Polling once a second lets a stop request end the step while the peek is still
                // pending; the finally block still closes the queue.
                while( !PeekMsg.IsCompleted )
                {
                    System.Threading.Thread.Sleep( 1000 );

                    if( Context.IsStopSignalled )
                        return false;
                }

                Message msg = queue.EndPeek( PeekMsg ); // throws exception if queue is empty

                msg.Formatter = formatter;

                // A binary body is decoded from the raw body stream back into the original bytes;
                // any other type uses the Body produced by the formatter.
                object Body = ( (MessageBodyType)BodyType == MessageBodyType.BinaryFile ) ? ReadBinaryBody( msg ) : msg.Body;

                Context.SendLogMessage( "Message:", StatusType.statusInformation );
                Context.SendLogMessage( "Message Label: " + msg.Label, StatusType.statusInformation );
                Context.SendLogMessage( "Message Body: " + Body.ToString(), StatusType.statusInformation );
                Context.SendLogMessage( "Message Priority: " + msg.Priority.ToString(), StatusType.statusInformation );

                if( !FBMSMQCommon.StringIsNullOrEmpty( LabelVariable ) )
                    Context.SetVariable( LabelVariable, msg.Label );

                switch( (MessageBodyType)BodyType )
                {
                    case MessageBodyType.PlainText:
                    // Unknown body types are read as plain text.
                    default:
                        if( !FBMSMQCommon.StringIsNullOrEmpty( BodyVariable ) )
                            Context.SetVariable( BodyVariable, msg.Body );
                        break;

                    case MessageBodyType.BinaryFile:
                        if( !FBMSMQCommon.StringIsNullOrEmpty( MessageBodyBinaryFilename ) )
                        {
                            // An existing file is never overwritten; the IOException is caught
                            // below, logged, and fails the step.
                            if( File.Exists( MessageBodyBinaryFilename ) )
                                throw new IOException( "File to write body to already exists" );

                            File.WriteAllBytes( MessageBodyBinaryFilename, (byte[])Body );
                        }
                        break;
                }
            }
            catch( MessageQueueException e )
            {
                // Any queue error, including a peek that ran out of time, is reported with this
                // message.
                Context.SendLogMessage( "No messages in the queue", StatusType.statusError );

                return false;
            }
            catch( System.Exception e )
            {
                Context.SendLogMessage( "An error occured while peeking at messages: " + e.Message, StatusType.statusError );
                
                return false;
            }
            finally
            {
                queue.Close();
            }

            return true;
        }
		
        private static byte[] ReadBinaryBody( Message msg )
        {
            // Rewinding makes the parse start at the first byte, even if the stream has been read
            // before.
            Stream stream = msg.BodyStream;
            stream.Position = 0;
            BinaryReader reader = new BinaryReader( stream );

            // serialization header followed by a single primitive byte array
            if( reader.ReadByte() != 0 )
                throw new InvalidDataException( "The message body is not a binary file" );
            // Skips the remaining 16 bytes of the 17-byte stream header whose first byte was
            // checked above.
            reader.ReadBytes( 16 );

            if( reader.ReadByte() != 15 )
                throw new InvalidDataException( "The message body is not a binary file" );
            // Skips four bytes; the Int32 that follows is the element count.
            reader.ReadInt32();
            int Length = reader.ReadInt32();

            // Length must be non-negative and must fit in what is left of the stream, so a
            // truncated or corrupt body is rejected rather than ReadBytes quietly returning fewer
            // bytes. Example: a 5-byte file follows 27 prefix bytes (1+16+1+4+4+1) and has a
            // Length of 5.
            if( reader.ReadByte() != 2 || Length < 0 || Length > stream.Length - stream.Position )
                throw new InvalidDataException( "The message body is not a binary file" );

            return reader.ReadBytes( Length );
        }

		public bool OnValidate( ICustomActionValidateContext Context )
		{
			return FBMSMQCommon.ValidateCommonOptions( Context );
		}
		
		public bool SupportsAbort()
		{
			return false;
		}
	}
}
