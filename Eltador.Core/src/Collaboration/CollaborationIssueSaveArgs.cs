/*
 * Carries an issue together with the username and comment for saving it.
 */
namespace Eltador.Collaboration
{
    public struct CollaborationIssueSaveArgs
    {
        public ICollaborationIssue Issue { get; set; }
        public string Username { get; set; }
        public string Comment { get; set; }
    }
}
