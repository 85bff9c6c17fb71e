using System.IO;
using System.Threading.Tasks;

namespace Eltador.Gui.Feedback
{
    /// <summary>
    /// Reads what is left of a stream into memory.
    /// </summary>
    internal static class StreamExtensions
    {
        public static async Task<byte[]> ReadToEndAsync(this Stream stream)
        {
            using (var memory = new MemoryStream())
            {
                await stream.CopyToAsync(memory);
                return memory.ToArray();
            }
        }
    }
}
