/*
 * Deletes a queue found through FBMSMQCommon.CreateQueueObject, using the found queue's path, and
 * logs the deletion as a warning. Lookup and delete failures are logged and return false, and the
 * queue object is closed whether or not the delete succeeded.
 */
using System.Messaging;

using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.FBMSMQActions
{
	public class FBMSMQDeleteQueue : ICustomAction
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
                queue = FBMSMQCommon.CreateQueueObject( Context );
            }
            catch( QueueNotFoundException e )
            {
                Context.SendLogMessage( "The queue could not be found", StatusType.statusError );

                return false;
            }

            try
            {
                // Deletion goes through the static MessageQueue.Delete by path, so the found queue
                // object only supplies the path here.
                MessageQueue.Delete( queue.Path );

                Context.SendLogMessage( string.Format( "Queue '{0}' has been deleted", queue.Path ), StatusType.statusWarning );
            }
            catch( System.Exception e )
            {
                Context.SendLogMessage( e.Message, StatusType.statusError );
                return false;
            }
            finally
            {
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
