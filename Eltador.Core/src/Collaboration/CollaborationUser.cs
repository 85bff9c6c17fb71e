/*
 * Collaboration user whose Id is fixed and whose name, email and avatar can be refreshed from
 * another instance.
 */
using System;

namespace Eltador.Collaboration
{
    public class CollaborationUser
    {
        public int Id { get; }

        public virtual string Name { get; private set; }

        public string Email { get; private set; }

        public Guid Avatar { get; private set; }

        public CollaborationUser(int id, string name, string email, Guid avatar)
        {
            Id = id;
            Name = name;
            Email = email;
            Avatar = avatar;
        }

        /// <summary>
        /// Takes every value except Id from the template; a template with a different Id throws
        /// before anything changes.
        /// </summary>
        public void Update(CollaborationUser template)
        {
            if (template.Id != Id)
            {
                throw new ArgumentException("User data update cannot change the user ID.");
            }

            Name = template.Name;
            Email = template.Email;
            Avatar = template.Avatar;
        }
    }
}
