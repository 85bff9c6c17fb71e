using System;

namespace Eltador.WebStandalone.Dto
{
    /// <summary>
    /// Moves a package uploaded without an account, named by its id and its owner's user id, into the user's account.
    /// </summary>
    public class MigrationRequest
    {
        public Guid ProjectGuid { get; set; }

        public string UserId { get; set; }
    }
}
