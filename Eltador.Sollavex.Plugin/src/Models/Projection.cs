/*
 * Lists kinds of view projection, with Other for anything besides orthogonal and perspective.
 */
namespace Eltador.Sollavex.Plugin.Models;

public enum Projection
{
    Orthogonal = 0,
    Perspective = 1,
    Other = 2
}
