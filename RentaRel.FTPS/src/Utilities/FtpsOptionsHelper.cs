/*
 * Static helpers that read named values from an action's execute context, one of which also
 * expands the text through the context. Two validators send one validation error each when the
 * global server or the global proxy host property is null or empty. They only report the problem
 * and return normally.
 */
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.FTPS.Utilities
{
    /// <summary>Reads the global FTPS settings (Global...) through the context's properties.</summary>
    public static class FtpsOptionsHelper
    {
        public static string GetStringProperty(ICustomActionExecuteContext context, string name)
        {
            return context.Properties.PropertyAsString(name);
        }

        public static string GetStringPropertyExpanded(ICustomActionExecuteContext context, string name)
        {
            return context.ExpandExpression(GetStringProperty(context, name), false);
        }

        public static int GetIntegerProperty(ICustomActionExecuteContext context, string name)
        {
            return context.Properties.get_PropertyAsInteger(name);
        }

        public static bool GetBooleanProperty(ICustomActionExecuteContext context, string name)
        {
            return context.Properties.get_PropertyAsBoolean(name);
        }

        public static void ValidateServerSettings(ICustomActionValidateContext context)
        {
            // Only emptiness is checked here; the value is neither expanded nor tested for a
            // reachable server.
            if (string.IsNullOrEmpty(context.Properties.PropertyAsString("GlobalServer")))
                context.SendValidationErrorMessage("Global Server", "No global FTPS server specified");
        }

        public static void ValidateProxySettings(ICustomActionValidateContext context)
        {
            if (string.IsNullOrEmpty(context.Properties.PropertyAsString("GlobalProxyHost")))
                context.SendValidationErrorMessage("Global Proxy Host", "No global proxy host specified");
        }
    }
}
