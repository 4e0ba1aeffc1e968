/*
 * Marks a collection that hands workspaces to the main view model.
 */
namespace RefresherCore.Interfaces
{
    public interface IWorkspaceCollection
    {
    }
}
