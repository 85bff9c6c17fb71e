namespace Eltador.Collaboration
{
    /// <summary>
    /// The order in which a provider returns the issues it loads.
    /// </summary>
    public interface ICollaborationIssuesSortOption
    {
    }
}
