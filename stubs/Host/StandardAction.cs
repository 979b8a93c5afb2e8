// Stand-in for the host build tool's base class of actions: property access, messages and the
// contexts the host hands to an action. The real host is not available here.
using System;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.CustomActionApi
{
    public abstract class StandardAction
    {
        /// <summary>Set by the host before it calls Loaded, Validate or Execute.</summary>
        public HostContext Host { get; set; }

        public abstract string ActionName { get; }

        public event EventHandler OnTerminate;

        protected bool Terminated { get; set; }

        public ICustomActionExecuteContext Context
        {
            get
            {
                if (Host == null)
                    throw new MissingContextException("The action has no execute context.");
                return Host;
            }
        }

        public ICustomActionValidateContext ValidateContext => (ICustomActionValidateContext)Context;

        public ICustomActionDesignTimeContext DesignTimeContext => (ICustomActionDesignTimeContext)Context;

        public IPropertyStore Properties => Context.Properties;

        public virtual void Loaded() { }

        public virtual void PropertiesChanged() { }

        public virtual void Validate()
        {
            OnValidate(ValidateContext);
        }

        public virtual void OnValidate(ICustomActionValidateContext validationContext) { }

        public virtual bool Execute()
        {
            return OnExecute();
        }

        public virtual bool OnExecute()
        {
            return true;
        }

        /// <summary>Called by the host when the user stops the run.</summary>
        public void Terminate()
        {
            OnTerminate?.Invoke(this, EventArgs.Empty);
        }

        protected string GetString(string name)
        {
            return Properties.PropertyAsString(name);
        }

        protected object GetProperty(string name)
        {
            return Host.PropertyStore.Get(name);
        }

        protected T GetProperty<T>(string name)
        {
            return (T)Convert.ChangeType(GetProperty(name) ?? default(T), typeof(T));
        }

        protected void SetProperty(string name, object value)
        {
            Host.PropertyStore.Set(name, value);
        }

        protected string ExpandExpression(string expression)
        {
            return Context.ExpandExpression(expression, false);
        }

        protected string ExpandProperty(string name)
        {
            return ExpandExpression(GetString(name));
        }

        protected void SendMessage(string message)
        {
            SendMessage(message, MessageType.Info);
        }

        protected void SendMessage(string message, MessageType messageType)
        {
            Host.SendMessage(message, messageType);
        }

        protected void SendMessage(string format, params object[] args)
        {
            SendMessage(string.Format(format, args), MessageType.Info);
        }

        /// <summary>The file set a property names: "FOLDER" or "FOLDER|MASK", every matching file below the folder.</summary>
        protected Collections.FileSet GetFileSet(string fileSet)
        {
            return string.IsNullOrEmpty(fileSet) ? null : new Collections.FileSet(fileSet);
        }

        protected void SendError(string message)
        {
            SendMessage(message, MessageType.Error);
        }

        protected void SendWarning(string message)
        {
            SendMessage(message, MessageType.Warning);
        }

        protected void Success(string message)
        {
            SendMessage(message, MessageType.Success);
        }

        protected void SendValidationError(string field, string message)
        {
            ValidateContext.SendValidationErrorMessage(field, message);
        }
    }
}
