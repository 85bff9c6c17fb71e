/*
 * Lists the roles a relation member can take; None is the zero default.
 */
namespace Eltador.SiteContext.DataTypes
{
    public enum RelationRole
    {
        None,
        Street,
        House,
        Inner,
        Outer,
        Outline,
        Part,
    }
}
