/*
 * Event data pairing a head-mounted display type with whether it is now active; both values are
 * fixed at construction.
 */
using System;

namespace Eltador.RendererApi
{
    public class HmdUsageChangeEventArgs : EventArgs
    {
        public HmdType HmdType { get; }
        public bool IsActive { get; }

        public HmdUsageChangeEventArgs(HmdType hmdType, bool isActive)
        {
            this.HmdType = hmdType;
            this.IsActive = isActive;
        }
    }
}
