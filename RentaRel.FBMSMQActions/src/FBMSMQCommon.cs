/*
 * Shared helpers for the queue actions: property expansion, queue path building and lookup,
 * validation of the lookup options, and the choice of message formatter. CreateQueueObject is the
 * common entry point. It either opens a queue from an explicit path or searches a machine's public
 * queues and then its private queues by name, and it reports a failed search with
 * QueueNotFoundException, which each action that uses it catches. ValidateCommonOptions checks the
 * same properties that CreateQueueObject reads, so the two must change together.
 */
using System.Messaging;
using System.IO;

using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.FBMSMQActions
{
	class FBMSMQCommon
	{
		internal static string ExpandProperty( ICustomActionExecuteContext Context, string Property )
		{
			// Reads the raw string property and passes it through the host's expression expansion,
			// so callers always work with the expanded value.
			return Context.ExpandExpression( Context.Properties.PropertyAsString( Property ), false );
		}
		internal static string CreateQueuePath( string Computer, string Label, bool IsPrivate )
		{
			// Example: computer "SRV" and label "orders" give "SRV\Private$\orders" when private
			// and "SRV\orders" otherwise.
			if( IsPrivate )
				return string.Format( @"{0}\Private$\{1}", Computer, Label );
			else
				return string.Format( @"{0}\{1}", Computer, Label );
		}
        internal static bool StringIsNullOrEmpty( string Value )
        {
            return Value == null || Value.Length == 0;
        }
        internal static MessageQueue CreateQueueObject( ICustomActionExecuteContext Context )
        {
            // IsPathSpecified chooses between opening a queue from an explicit path and searching
            // a machine by name; UseDirectFormat only matters in the path branch.
            bool IsPathSpecified = Context.Properties.get_PropertyAsBoolean( "IsPathSpecified" );
            bool UseDirectFormat = Context.Properties.get_PropertyAsBoolean( "UseDirectFormat" );
            string Path;

            if( IsPathSpecified )
            {
                Path = ExpandProperty( Context, "QueuePath" );

                // Example: the path "SRV\private$\orders" becomes
                // "FormatName:DIRECT=OS:SRV\private$\orders", so the queue is addressed by a
                // direct format name.
                if( UseDirectFormat )
                    Path = string.Format( @"FormatName:DIRECT=OS:{0}", Path );

                MessageQueue Queue = new MessageQueue( Path );

                if( Queue == null )
                    throw new QueueNotFoundException();

                return Queue;
            }

            string Machine = ExpandProperty( Context, "MachineName" );
            string Label = ExpandProperty( Context, "QueueName" );

            MessageQueueCriteria Criteria = new MessageQueueCriteria();
            Criteria.MachineName = Machine;

            // search public queues; without a directory service (a workgroup machine) the
            // search fails, and only the private queues are searched
            MessageQueue[] PublicQueues;
            try
            {
                PublicQueues = MessageQueue.GetPublicQueues( Criteria );
            }
            catch( MessageQueueException )
            {
                PublicQueues = new MessageQueue[0];
            }

            // Names are compared without regard to case, and the first matching public queue wins,
            // so a private queue with the same name is never reached.
            foreach( MessageQueue Queue in PublicQueues )
            {
                if( string.Compare( Queue.QueueName, Label, true ) == 0 )
                {
                    Context.SendLogMessage( "Found Public Queue: " + Queue.Path, StatusType.statusInformation );

                    return Queue;
                }
            }

            // not found, search private queues
            MessageQueue[] PrivateQueues = MessageQueue.GetPrivateQueuesByMachine( Machine );

            foreach( MessageQueue Queue in PrivateQueues )
            {
                // Private queue names come back with a "private$\" prefix, so the label gets the
                // same prefix before the case-insensitive compare; label "orders" is matched
                // against "private$\orders".
                if( string.Compare( Queue.QueueName, string.Format( @"private$\{0}", Label ), true ) == 0 )
                {
                    Context.SendLogMessage( "Found Private Queue: " + Queue.Path, StatusType.statusInformation );

                    return Queue;
                }
            }

            throw new QueueNotFoundException();
        }

        internal static bool ValidateCommonOptions( ICustomActionValidateContext Context )
        {
            bool Valid = true;

            // Only the properties of the selected lookup branch are required. Every missing one is
            // reported, not just the first, and any one of them makes the result false. The raw,
            // unexpanded values are checked.
            if( Context.Properties.get_PropertyAsBoolean( "IsPathSpecified" ) )
            {
                if( FBMSMQCommon.StringIsNullOrEmpty( Context.Properties.PropertyAsString( "QueuePath" ) ) )
                {
                    Context.SendValidationErrorMessage( "Queue Path", "The path to the queue must be specified" );
                    Valid = false;
                }
            }
            else
            {
                if( FBMSMQCommon.StringIsNullOrEmpty( Context.Properties.PropertyAsString( "QueueName" ) ) )
                {
                    Context.SendValidationErrorMessage( "Queue Name", "The name of the queue must be specified" );
                    Valid = false;
                }

                if( FBMSMQCommon.StringIsNullOrEmpty( Context.Properties.PropertyAsString( "MachineName" ) ) )
                {
                    Context.SendValidationErrorMessage( "Machine Name", "The name of the machine the queue is located on must be specified" );
                    Valid = false;
                }
            }

            return Valid;
        }
        internal static IMessageFormatter CreateFormatter( int BodyType )
        {
            // A value outside the enum, such as 7, falls through to the ActiveX formatter, the
            // same as plain text.
            switch( (MessageBodyType)BodyType )
            {
                case MessageBodyType.PlainText:
                    return new ActiveXMessageFormatter();

                case MessageBodyType.BinaryFile:
                    return new BinaryMessageFormatter();
            }

            return new ActiveXMessageFormatter();
        }
	}

	/// <summary>
	/// Thrown by CreateQueueObject when no queue matches; the actions catch it on its own to log
	/// that the queue could not be found.
	/// </summary>
	public class QueueNotFoundException : System.ApplicationException
	{
	}
}
