// Stand-in for the host build tool's action API: the types its actions are written against.
// The host itself is not available here; this declares what the packages call and no more.
using System;

namespace RentaRel.CustomActionApi
{
    /// <summary>Kinds of message an action shows in the host's log.</summary>
    public enum MessageType
    {
        Info,
        Detail,
        Detailed,
        Verbose,
        Debug,
        Courier,
        Success,
        Ok,
        Warning,
        Error,
        normal = Info,
        warning = Warning,
        error = Error
    }

    /// <summary>Kinds of log message of the older ICustomAction interface.</summary>
    public enum StatusType
    {
        statusInformation,
        statusWarning,
        statusError
    }

    /// <summary>Thrown when an action reaches for a context that the host has not given it.</summary>
    public class MissingContextException : Exception
    {
        public MissingContextException(string message) : base(message) { }
    }

    /// <summary>The older action interface: the host calls OnValidate and OnExecute with its contexts.</summary>
    public interface ICustomAction
    {
        bool OnExecute(Interop.ICustomActionExecuteContext Context);
        bool OnValidate(Interop.ICustomActionValidateContext Context);
        bool SupportsAbort();
        void AbortAction(Interop.ICustomActionExecuteContext Context);
    }

    /// <summary>An object that actions of one project share by name, such as a connection.</summary>
    public interface IProjectObject
    {
        string Name { get; }
        string Category { get; }
    }

    /// <summary>A logger that writes messages to the running action's log.</summary>
    public interface ICustomActionLogger
    {
        void LogMessage(string message, MessageType type);
    }
}

namespace RentaRel.CustomActionApi.Interop
{
    /// <summary>The host's register of project objects.</summary>
    public interface IProjectObjectService
    {
        void RegisterObject(IProjectObject projectObject);
        void UnRegisterObject(IProjectObject projectObject);
        bool IsDuplicateObject(string name, string category);
        IProjectObject AquireProjectObject(string name, string category);
        void ReleaseObject(IProjectObject projectObject);
    }

    /// <summary>What a running action reaches of the host.</summary>
    public interface ICustomActionExecuteContext
    {
        IPropertyStore Properties { get; }
        bool IsStopSignalled { get; }
        IProjectObjectService ProjectObjectService { get; }
        string DecryptString(string value);
        string ExpandExpression(string expression, bool quoteStrings);
        void SetVariable(string name, object value);
        void SendLogMessage(string message, StatusType type);
        void SendProgressMessage(string message, int percent);
        void StartMessageGroup(string groupName);
        void EndMessageGroup();
    }

    /// <summary>What an action reaches of the host while it is edited.</summary>
    public interface ICustomActionDesignTimeContext
    {
        IProjectObjectService ProjectObjectService { get; }
    }

    public partial interface ICustomActionValidateContext
    {
        void SendValidationErrorMessage(string field, string message);
    }

    public partial interface IPropertyStore
    {
        string PropertyAsString(string Name);
    }

    public partial interface IStringsObject
    {
        /// <summary>For an item "name=value", the value.</summary>
        string get_ValuesFromIndex(int Index);
    }
}
