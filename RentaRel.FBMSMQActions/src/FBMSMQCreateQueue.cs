/*
 * Creates a new queue from the Computer, QueueName, Private and Transactional properties, logs its
 * details, and can store its path and unique ID in host variables. OnExecute builds the path with
 * FBMSMQCommon.CreateQueuePath and calls MessageQueue.Create, then runs LogQueueInfo and
 * UpdateVariables in that order. A MessageQueueException from any of these steps is logged and
 * fails the step. Validation uses this action's own property names instead of the shared lookup
 * options.
 */
using System.Messaging;

using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.FBMSMQActions
{
	public class FBMSMQCreateQueue : ICustomAction
	{
		public void AbortAction( ICustomActionExecuteContext Context )
		{
            throw new System.Exception( "The method or operation is not implemented." );
        }

        public bool OnExecute( ICustomActionExecuteContext Context )
		{
			string Machine = FBMSMQCommon.ExpandProperty( Context, "Computer" );
			string Label = FBMSMQCommon.ExpandProperty( Context, "QueueName" );
			bool IsPrivate = Context.Properties.get_PropertyAsBoolean( "Private" );
			bool IsTransactional = Context.Properties.get_PropertyAsBoolean( "Transactional" );

			// For example, Computer "HOST", QueueName "jobs" and Private set give
			// "HOST\Private$\jobs".
			string Path = FBMSMQCommon.CreateQueuePath( Machine, Label, IsPrivate );

            try
            {
				MessageQueue newQueue = MessageQueue.Create( Path, IsTransactional );

                LogQueueInfo( Context, newQueue );

                UpdateVariables( Context, newQueue );
            }
            catch( MessageQueueException e )
            {
				Context.SendLogMessage( e.Message, StatusType.statusError );

				return false;
			}

			return true;
		}

		private void UpdateVariables( ICustomActionExecuteContext Context, MessageQueue newQueue )
		{
			// The raw property is tested before it is expanded, so an empty VariablePath skips the
			// assignment.
			if( !FBMSMQCommon.StringIsNullOrEmpty( Context.Properties.PropertyAsString( "VariablePath" ) ) )
			{
				string Path = FBMSMQCommon.ExpandProperty( Context, "VariablePath" );

				Context.SetVariable( Path, newQueue.Path );
			}

            // The Private flag is read again from the properties instead of being passed in; the
            // unique ID variable is set only for queues created as public.
            if( !Context.Properties.get_PropertyAsBoolean( "Private" ) )
            {
                if( !FBMSMQCommon.StringIsNullOrEmpty( Context.Properties.PropertyAsString( "VariableUniqueID" ) ) )
                {
					string UID = FBMSMQCommon.ExpandProperty( Context, "VariableUniqueID" );

					Context.SetVariable( UID, newQueue.Id.ToString() );
                }
            }
		}

        private void LogQueueInfo( ICustomActionExecuteContext Context, MessageQueue newQueue )
        {
			Context.SendLogMessage( string.Format( "Successfully created '{0}' queue on '{1}'", newQueue.QueueName, newQueue.MachineName ), StatusType.statusInformation );
			// Logs an empty line as a spacer between the summary line and the detail lines.
			Context.SendLogMessage( string.Empty, StatusType.statusInformation );
			Context.SendLogMessage( "Name: " + newQueue.QueueName, StatusType.statusInformation );
			Context.SendLogMessage( "Machine: " + newQueue.MachineName, StatusType.statusInformation );

            try
            {
				Context.SendLogMessage( "Transactional: " + newQueue.Transactional.ToString(), StatusType.statusInformation );
            }
            catch( MessageQueueException e )
            {
                // Reading Transactional can fail with UnsupportedFormatNameOperation; in that case
                // the line is left out. Any other queue error propagates to OnExecute, which logs
                // it and fails the step.
                if( e.MessageQueueErrorCode != MessageQueueErrorCode.UnsupportedFormatNameOperation )
                    throw e;
            }

			Context.SendLogMessage( "Path: " + newQueue.Path, StatusType.statusInformation );
			Context.SendLogMessage( "Unique ID: " + newQueue.Id.ToString(), StatusType.statusInformation );
        }

		public bool OnValidate( ICustomActionValidateContext Context )
		{
			bool Valid = true;

			// Both checks always run, so every missing field is reported in a single pass.
			if( FBMSMQCommon.StringIsNullOrEmpty( Context.Properties.PropertyAsString( "Computer" ) ) )
			{
				Context.SendValidationErrorMessage( "Computer", "The computer to create the queue on must be specified" );
				Valid = false;
            }

			if( FBMSMQCommon.StringIsNullOrEmpty( Context.Properties.PropertyAsString( "QueueName" ) ) )
			{
				Context.SendValidationErrorMessage( "Queue Name", "A name for the Queue must be specified" );
				Valid = false;
			}

			return Valid;
		}

		public bool SupportsAbort()
		{
			return false;
		}

	}
}
