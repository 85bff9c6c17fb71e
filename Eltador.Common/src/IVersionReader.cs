/*
 * Exposes two version lookups: the renderer's and the product's.
 */
namespace Eltador;

public interface IVersionReader
{
    string ReadRendererVersion();
    string ReadProductVersion();
}
