using System.Collections;
using System.Collections.Generic;

namespace Eltador.Gui.Uploads
{
    /// <summary>
    /// Orders the project rows by name with the given name comparer.
    /// </summary>
    public class ProjectViewModelComparer : IComparer
    {
        private readonly IComparer<string> _nameComparer;

        public ProjectViewModelComparer(IComparer<string> nameComparer)
        {
            _nameComparer = nameComparer;
        }

        public int Compare(object x, object y) =>
            _nameComparer.Compare(((UploadManagementProjectViewModel)x)?.Name, ((UploadManagementProjectViewModel)y)?.Name);
    }
}
