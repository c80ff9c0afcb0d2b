// Stand-in for Managed DirectX's Microsoft.DirectX.DirectSound.Device: there is no sound card
// behind it; it only keeps the cooperative level it was given.
using System;

namespace Microsoft.DirectX.DirectSound
{
    public enum CooperativeLevel
    {
        Normal = 1,
        Priority = 2,
        WritePrimary = 3,
    }

    public class Device : IDisposable
    {
        private IntPtr owner;
        private CooperativeLevel level = CooperativeLevel.Normal;

        public Device()
        {
        }

        public void SetCooperativeLevel(IntPtr owner, CooperativeLevel level)
        {
            this.owner = owner;
            this.level = level;
        }

        public void Dispose()
        {
        }
    }
}
