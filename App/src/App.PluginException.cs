/*
 * An exception type that passes only a message to Exception.
 */
using System;

namespace App
{
    public class PluginException : Exception
    {
        public PluginException(string message) : base(message)
        {

        }
    }
}
