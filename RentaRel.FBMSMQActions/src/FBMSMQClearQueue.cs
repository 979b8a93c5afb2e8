/*
 * Empties a located message queue as one custom action step. OnExecute finds the queue through
 * FBMSMQCommon.CreateQueueObject, purges its messages and reports the outcome to the context log,
 * returning false on failure. Validation reuses the shared queue-location checks.
 */
using System;
using System.Messaging;

using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.FBMSMQActions
{
	public class FBMSMQClearQueue : ICustomAction
	{
		public void AbortAction( ICustomActionExecuteContext Context )
		{
            throw new System.Exception( "The method or operation is not implemented." );
        }

        public bool OnExecute( ICustomActionExecuteContext Context )
        {
            MessageQueue queue;

            try
            {
                // If the lookup fails, the step ends before a queue object exists, so the finally
                // below never runs against an unassigned queue.
                queue = FBMSMQCommon.CreateQueueObject( Context );
            }
            catch( QueueNotFoundException e )
            {
                Context.SendLogMessage( "The queue could not be found", StatusType.statusError );

                return false;
            }

            try
            {
                queue.Purge();
            }
            catch( System.Exception e )
            {
                Context.SendLogMessage( "An error occured while clearing the queue: " + e.Message, StatusType.statusError );

                return false;
            }
            finally
            {
                // Runs after a successful purge and after a failed one, so the queue object is
                // released either way.
                queue.Close();
            }
            
            return true;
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
