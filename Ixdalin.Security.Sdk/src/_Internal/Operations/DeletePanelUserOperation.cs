/*
 * Carries the number of the panel user a delete operation targets.
 */
namespace Ixdalin.Security.Sdk._Internal.Operations
{
    internal class DeletePanelUserOperation
    {
        public int UserNumber { get; set; }
    }
}
