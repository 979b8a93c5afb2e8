/*
 * Keeps the Directory key in an instance field that hides an inherited member.
 */
namespace RentaRel.FTPS.Actions {
    internal sealed partial class FtpsChangeDirectoryAction {
        private new readonly string PropertyDirectory = "Directory";
    }
}
