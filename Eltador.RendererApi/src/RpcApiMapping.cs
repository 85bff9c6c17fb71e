/*
 * Plain holder of three strings, Guid, Category and Name, with no behavior of its own.
 */
using GlmSharp;
using System;
using System.Runtime.InteropServices;

namespace Eltador.RendererApi
{
    public class RpcApiMapping
    {
        public string Guid;
        public string Category;
        public string Name;
    }
}
