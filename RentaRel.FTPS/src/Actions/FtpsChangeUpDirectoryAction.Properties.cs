/*
 * Keeps the LogAfterChange property key for the change-up-directory action.
 */
namespace RentaRel.FTPS.Actions {
    internal sealed partial class FtpsChangeUpDirectoryAction {
        private const string PropertyLogAfterChange = "LogAfterChange";
    }
}
