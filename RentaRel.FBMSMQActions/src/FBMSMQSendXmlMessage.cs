/*
 * Builds an object of a type loaded from an assembly file, sets each of its public properties and
 * fields to an empty string, and sends it to a located queue. The send uses the queue's default
 * formatter, which for MessageQueue is the XML formatter. A missing assembly or type, a member
 * that cannot hold a string, or a send error is logged and fails the step.
 */
using System;
using System.Messaging;
using System.Reflection;

using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.FBMSMQActions
{
	public class FBMSMQSendXmlMessage : ICustomAction
	{
		public void AbortAction( ICustomActionExecuteContext Context )
		{
            throw new System.Exception( "The method or operation is not implemented." );
        }
		public bool OnExecute( ICustomActionExecuteContext Context )
		{
            MessageQueue queue;

            string AssemblyPath = FBMSMQCommon.ExpandProperty( Context, "AssemblyPath" );
            string ClassName = FBMSMQCommon.ExpandProperty( Context, "Type" );
            IStringsObject ParameterList = Context.Properties.get_PropertyAsStrings( "Values" );

            try
            {
                queue = FBMSMQCommon.CreateQueueObject( Context );
            }
            catch( QueueNotFoundException e )
            {
                Context.SendLogMessage( "Could not find message queue", StatusType.statusError );

                return false;
            }

            try
            {
                // Any failure from here on is logged and fails the step.
                Assembly assembly = Assembly.LoadFile( AssemblyPath );
                // The true argument makes a missing type throw instead of returning null.
                Type type = assembly.GetType( ClassName, true );
                // The type needs a public parameterless constructor; without one, CreateInstance
                // throws into the catch below.
                object obj = Activator.CreateInstance( type );

                PropertyInfo[] props = type.GetProperties();
                // Every public property is assigned, so a read-only property or one that is not a
                // string throws and fails the step.
                foreach( PropertyInfo prop in props )
                    prop.SetValue( obj, "", null );

                FieldInfo[] fields = type.GetFields();
                foreach( FieldInfo field in fields )
                    field.SetValue( obj, "" );

                queue.Send( obj );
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
