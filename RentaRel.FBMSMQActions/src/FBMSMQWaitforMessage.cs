/*
 * Waits until a message with a given label appears in a located queue, then logs it, passes its
 * body to a host variable or a new file, and can remove it. OnExecute scans the queue with a
 * dynamic enumerator and checks each message with CompareMessage. When a pass finds nothing, it
 * rewinds, sleeps a second and checks IsTimeOut. The wait ends on a match, a timeout, an error or
 * the host's stop signal, and only a match returns true.
 */
using System;
using System.IO;
using System.Messaging;

using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.FBMSMQActions
{
	public class FBMSMQWaitforMessage : ICustomAction
	{
		public void AbortAction( ICustomActionExecuteContext Context )
		{
			// waitfor doesnt run in a thread
		}

        /// <summary>
        /// CompareMessage handles comparing the message against the required label.
        /// </summary>
        private bool CompareMessage( ICustomActionExecuteContext Context, Message Msg )
        {
            // With an empty MessageLabel nothing ever matches, so the wait can only end by timeout
            // or stop. The label is expanded again on every call.
            bool Found = false;

            String LabelExpression = FBMSMQCommon.ExpandProperty( Context, "MessageLabel" );

            // Label
            if( !FBMSMQCommon.StringIsNullOrEmpty( LabelExpression ) )
                Found = string.Compare( Msg.Label, LabelExpression, true ) == 0;

            return Found;
        }

		private bool IsTimeOut( DateTime startTime, int TimeoutPeriod )
		{
			// A CompareTo result above -1 means now is at or after the start plus the period. With
			// a Timeout of 5 the check turns true once five minutes have passed, and a Timeout of
			// 0 ends the wait after the first empty pass.
			return DateTime.Now.CompareTo( startTime.AddMinutes( TimeoutPeriod ) ) > -1;
		}

        public bool OnExecute( ICustomActionExecuteContext Context )
        {
            MessageQueue queue;
            // Starts as null so the finally block can tell whether an enumerator was created
            // before an error.
            MessageEnumerator Enumerator = null;

            int TimeoutPeriod = Context.Properties.get_PropertyAsInteger( "Timeout" );
            bool RemoveMessage = Context.Properties.get_PropertyAsBoolean( "RemoveMessage" );
            string MessageLabel = FBMSMQCommon.ExpandProperty( Context, "MessageLabel" );
            string MessageBodyVariable = FBMSMQCommon.ExpandProperty( Context, "MessageBodyVariable" );
            int BodyType = Context.Properties.get_PropertyAsInteger( "MessageBodyType" );

            try
            {
                queue = FBMSMQCommon.CreateQueueObject( Context );
            }
            catch( QueueNotFoundException e )
            {
                Context.SendLogMessage( "Could not find message queue", StatusType.statusError );

                return false;
            }

            /*
             *  GetMessageEnumerator2 GetMessageEnumerator
             * http://stackoverflow.com/questions/2561705/fifo-processing-in-msmq
             */
            try
            {
                Message Msg;
                DateTime startTime = DateTime.Now;

                // setup the message formatter
                IMessageFormatter formatter = FBMSMQCommon.CreateFormatter( BodyType );
                queue.Formatter = formatter;

                // The enumerator is dynamic, so later passes can reach messages that arrive after
                // it was created.
                Enumerator = queue.GetMessageEnumerator2();

                while( !Context.IsStopSignalled )
                {
                    // MoveNext without a timeout returns false once it reaches the end of the
                    // messages present, so each pass is a single sweep.
                    while( Enumerator.MoveNext() )
                    {
                        Msg = Enumerator.Current;

                        Msg.Formatter = formatter;

                        if( CompareMessage( Context, Msg ) )
                        {
                            // A binary body is unwrapped by ReadBinaryBody; any other type uses
                            // the formatter's Body.
                            object Body = ( (MessageBodyType)BodyType == MessageBodyType.BinaryFile ) ? ReadBinaryBody( Msg ) : Msg.Body;

                            Context.SendLogMessage( "Message Received", StatusType.statusInformation );
                            Context.SendLogMessage( "Message Label: " + Msg.Label, StatusType.statusInformation );
                            Context.SendLogMessage( "Message Body: " + Body.ToString(), StatusType.statusInformation );

                            switch( (MessageBodyType)BodyType )
                            {
                                case MessageBodyType.PlainText:
                                // Unknown body types are read as plain text.
                                default:
                                    // The raw property is checked before it is expanded; the
                                    // variable receives the body's string form.
                                    if( !FBMSMQCommon.StringIsNullOrEmpty( Context.Properties.PropertyAsString( "MessageBodyVariable" ) ) )
                                        Context.SetVariable( FBMSMQCommon.ExpandProperty( Context, "MessageBodyVariable" ), Body.ToString() );
                                    break;

                                case MessageBodyType.BinaryFile:
                                    // Binary mode reads MessageBodyFilename, not the
                                    // MessageBodyBinaryFilename used by the peek and receive
                                    // actions, and it never overwrites an existing file.
                                    if( !FBMSMQCommon.StringIsNullOrEmpty( Context.Properties.PropertyAsString( "MessageBodyFilename" ) ) )
                                    {
                                        string Filename = FBMSMQCommon.ExpandProperty( Context, "MessageBodyFilename" );

                                        if( File.Exists( Filename ) )
                                            throw new IOException( "File to write body to already exists" );

                                        File.WriteAllBytes( Filename, (byte[])Body );
                                    }
                                    break;
                            }

                            // RemoveCurrent takes the matched message off the queue; without it
                            // the message stays for other readers.
                            if( RemoveMessage )
                                Enumerator.RemoveCurrent();

                            return true;
                        } // found
                    }

                    // not found, reset and sleep
                    Enumerator.Reset();
                    // The Reset above makes the next pass start at the front and re-examine every
                    // message; this sleep spaces the passes one second apart.
                    System.Threading.Thread.Sleep( 1000 );

                    // check if timed out
                    if( IsTimeOut( startTime, TimeoutPeriod ) )
                        throw new TimeoutException( "Time out" );
                }

            }
            catch( System.Exception e )
            {
                Context.SendLogMessage( "An error occured waiting for messages: " + e.Message, StatusType.statusError );
                
                return false;
            }
            finally
            {
                // The enumerator is closed before its queue, and only if it was created.
                if( Enumerator != null )
                    Enumerator.Close();
                queue.Close();
            }

            // Reached only when the stop signal ends the outer loop; this counts as failure and is
            // not logged.
            return false;
        }
		
        private static byte[] ReadBinaryBody( Message msg )
        {
            Stream stream = msg.BodyStream;
            // Rewinding makes the parse start at the first byte of the body.
            stream.Position = 0;
            BinaryReader reader = new BinaryReader( stream );

            // serialization header followed by a single primitive byte array
            if( reader.ReadByte() != 0 )
                throw new InvalidDataException( "The message body is not a binary file" );
            // Skips the 16 header bytes that follow the leading record byte.
            reader.ReadBytes( 16 );

            if( reader.ReadByte() != 15 )
                throw new InvalidDataException( "The message body is not a binary file" );
            reader.ReadInt32();
            int Length = reader.ReadInt32();

            // The count must be non-negative and must fit in the bytes that remain. Example: a
            // 5-byte payload follows 27 prefix bytes (1+16+1+4+4+1) and carries a count of 5.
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
