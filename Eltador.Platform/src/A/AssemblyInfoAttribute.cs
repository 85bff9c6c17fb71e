/*
 * Declares an attribute whose constructor accepts a string and discards it.
 */
namespace A
{
    internal class AssemblyInfoAttribute : System.Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
