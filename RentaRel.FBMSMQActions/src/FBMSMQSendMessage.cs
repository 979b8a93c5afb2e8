/*
 * Defines the body types that all the message actions share, and sends one message built from host
 * properties to a located queue. OnExecute expands the label, body and priority, and picks the
 * ActiveX formatter for plain text or the binary formatter for a file's bytes. It then finds the
 * queue with FBMSMQCommon.CreateQueueObject, builds the message, and sends it in a single internal
 * transaction when the queue reports itself as transactional. Binary bodies are byte arrays
 * serialized by the binary formatter, the layout that the peek, receive and wait actions decode.
 * Failures after the lookup are logged and return false, and the queue is closed in the finally
 * block.
 */
using System.Messaging;
using System.IO;

using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.FBMSMQActions
{
    /// <summary>
    /// The actions cast the integer MessageBodyType property straight to this enum and compare it
    /// against these values, so renumbering them changes how existing property values are read.
    /// </summary>
    public enum MessageBodyType
    {
        PlainText = 0,
        BinaryFile = 1
    }

	public class FBMSMQSendMessage : ICustomAction
	{
		public void AbortAction( ICustomActionExecuteContext Context )
		{
            throw new System.Exception( "The method or operation is not implemented." );
        }

        public bool OnExecute( ICustomActionExecuteContext Context )
        {
            string MessageLabel = FBMSMQCommon.ExpandProperty( Context, "MessageLabel" );
            string MessageBody = FBMSMQCommon.ExpandProperty( Context, "MessageBody" );
            int MessagePriority = Context.Properties.get_PropertyAsInteger( "MessagePriority" );
            MessageBodyType MessageBodyType = (MessageBodyType)Context.Properties.get_PropertyAsInteger( "MessageBodyType" );

            IMessageFormatter formatter;
            // Uses the same mapping as FBMSMQCommon.CreateFormatter: unknown values fall back to
            // the ActiveX formatter.
            switch( MessageBodyType )
            {
                case MessageBodyType.PlainText:
                    formatter = new ActiveXMessageFormatter();
                    break;
                case MessageBodyType.BinaryFile:
                    formatter = new BinaryMessageFormatter();
                    break;
                default:
                    formatter = new ActiveXMessageFormatter();
                    break;
            }

            MessageQueue queue;

            // do some stuff to find it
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
                queue.Formatter = formatter;

                Message msg;

                switch( MessageBodyType )
                {
                    case MessageBodyType.PlainText:
                    default:
                        msg = new Message( MessageBody, formatter );
                        msg.Label = MessageLabel;
                        // The integer property is cast to MessagePriority, where 0 is Lowest and 7
                        // is Highest.
                        msg.Priority = (MessagePriority)MessagePriority;
                        break;

                    case MessageBodyType.BinaryFile:
                        msg = CreateBinaryMessage( Context, MessageLabel, MessagePriority, formatter );
                        break;
                }
                
                bool IsTransactional = false;

                try
                {
                    // A queue opened by format name, as the DIRECT path in CreateQueueObject does,
                    // cannot report this property and raises UnsupportedFormatNameOperation. That
                    // case is sent without a transaction, and any other error propagates to the
                    // outer catch.
                    IsTransactional = queue.Transactional;
                }
                catch( MessageQueueException e )
                {
                    if( e.MessageQueueErrorCode == MessageQueueErrorCode.UnsupportedFormatNameOperation )
                        IsTransactional = false;
                    else
                        throw e;
                }

                if( IsTransactional )
                {
                    Context.SendLogMessage( "Sending message to transactional queue: " + queue.Path + " (single internal transaction)", StatusType.statusInformation );

                    // The Single transaction type wraps this one send in its own internal
                    // transaction, as a transactional queue requires.
                    queue.Send( msg, MessageQueueTransactionType.Single );
                }
                else
                {
                    Context.SendLogMessage( "Sending message to queue: " + queue.Path, StatusType.statusInformation );
                
                    queue.Send( msg );
                }
            }
            catch( System.Exception e )
            {
                Context.SendLogMessage( "An error occured while sending the message: " + e.Message, StatusType.statusError );

                return false;
            }
            finally
            {
                queue.Close();
            }

			return true;
		}

        private Message CreateBinaryMessage( ICustomActionExecuteContext Context, string messageLabel, int messagePriority, IMessageFormatter formatter )
        {
            string Filename = FBMSMQCommon.ExpandProperty( Context, "MessageBodyBinaryFilename" );

            // A missing file throws here; OnExecute catches it, logs it, and fails the step.
            if( !File.Exists( Filename ) )
                throw new FileNotFoundException( "The binary file could not be found" );
            
            // The whole file is read into memory and becomes the byte[] body, which the binary
            // formatter serializes.
            byte[] ContentBody = File.ReadAllBytes( Filename );

            return new Message( ContentBody, formatter )
            {
                Label = messageLabel,
                Priority = (MessagePriority)messagePriority
            };
        }

        public bool OnValidate( ICustomActionValidateContext Context )
        {
            if( FBMSMQCommon.StringIsNullOrEmpty( Context.Properties.PropertyAsString( "MessageLabel" ) ) )
                Context.SendValidationErrorMessage( "Message Label", "The label of the message must be specified" );

            // The binary filename is required only when the body type is BinaryFile.
            if( Context.Properties.get_PropertyAsInteger( "MessageBodyType" ) == (int)MessageBodyType.BinaryFile &&
                FBMSMQCommon.StringIsNullOrEmpty( Context.Properties.PropertyAsString( "MessageBodyBinaryFilename" ) ) )
            {
                Context.SendValidationErrorMessage( "Binary Filename", "The binary file to send must be specified" );
            }

            return FBMSMQCommon.ValidateCommonOptions( Context );
        }
		
		public bool SupportsAbort()
		{
			return true;
		}
	}
}
